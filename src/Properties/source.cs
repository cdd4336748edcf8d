using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Synorix.NesTracker.Properties;
using Synorix.NesTracker.Song;
using WaveLib;
using System.Diagnostics;
using Synorix.Audio;
using System.Runtime.InteropServices;

namespace Synorix.NesTracker.Properties {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Synorix.NesTracker.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static System.Drawing.Icon Icon1 {
            get {
                object obj = ResourceManager.GetObject("Icon1", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static byte[] nesengine {
            get {
                object obj = ResourceManager.GetObject("nesengine", resourceCulture);
                return ((byte[])(obj));
            }
        }
    }
}

namespace Synorix.NesTracker {
    public delegate void NoteEventHandler(object sender, NoteEventArgs e);

    public class NoteEventArgs {
        public int ChannelNum;
        public Synorix.NesTracker.Song.PatternCell PatternCell;

        public NoteEventArgs(int channelNum, Synorix.NesTracker.Song.PatternCell cell) {
            this.ChannelNum = channelNum;
            this.PatternCell = cell;
        }
    }
}

namespace Synorix.NesTracker.Song {
    public struct NotePitch {
        private enum NoteTypes { Empty = 500, NoteOff = 501 }
        private int note;
        private int octave;

        // The note of this pitch. E.g 0 to 11 if C- to B-
        public int Note {
            get { return note; }
            set {
                note = value;
                while (note > 11) {
                    note -= 12;
                    Octave++;
                }
                while (note < 0) {
                    note += 12;
                    Octave--;
                }
            }
        }

        // The octave of this pitch, e.g 0,1,2,3 from a range of 0-9
        public int Octave {
            get { return octave; }
            set {
                octave = value;
                if (octave > 9) {
                    octave = 9;
                    note = 11;
                }
                if (octave < 0) {
                    octave = 0;
                    note = 0; 
                }
            }
        }

        internal const int MaxNote = 200;

        // Artificial numbers
        public static readonly NotePitch NoteOff = new NotePitch((int)NoteTypes.NoteOff);
        public static readonly NotePitch Empty = new NotePitch((int)NoteTypes.Empty);


        public int Number {
            get { if (IsEmpty()) { return 500; } if (IsNoteOff()) { return 501; } return note + octave * 12; }
        }

        public bool IsValid() {
            if (IsEmpty() || IsNoteOff()) { return true; }
            if (Number >= 0 && Number <= MaxNote) { return true; }
            return false;
        }


        public NotePitch(int number) {
            octave = 0;
            note = number;
            if (number == (int)NoteTypes.Empty || number == (int)NoteTypes.NoteOff) { return; }
            if (number > MaxNote || number < 0) { throw new ArgumentOutOfRangeException("number", number, "Note number is out of range."); }
            Note = number % 12;
            Octave = number / 12;
        }

        public void Transpose(int semitones) {
            if (IsEmpty() || IsNoteOff())
                return;

            Note += semitones;
        }


        private static readonly string[] NoteNames = new string[] {
			"C-", "C#", "D-", "D#", "E-", "F-", "F#", "G-", "G#", "A-", "A#", "B-"
		};

        public override string ToString() {
            if (IsEmpty()) { return "...";  }
            if (IsNoteOff()) { return "==="; }
            return NoteNames[note] + octave;
        }

        // Whether this note is empty
        public bool IsEmpty() { return note == (int)NoteTypes.Empty; }

        // Whether this note is a note off command (a key was just released)
        public bool IsNoteOff() { return note == (int)NoteTypes.NoteOff; }

        // (Re)set this note to empty
        public void SetEmpty() { note = (int)NoteTypes.Empty; }
    }
}

namespace Synorix.NesTracker.Synth {
    internal class LFO {
        private const int Max_Depth = 15;
        private const int Max_Rate = 15;

        private static readonly int[] _table = new int[]{
			-8, -16, -8, 0, 8, 16, 8, 0
		};

        private int _rate;
        private int _depth;
        private float _position;


        public int Tick() {
            _position += (_rate / 8.0f);

            while (_position >= _table.Length)
                _position -= _table.Length;

            int result = _table[(int)_position] * _depth >> 4;
            return result;
        }

        public int Rate {
            set {
                _rate = value;
                if (_rate < 0)
                    _rate = 0;
                else if (_rate > Max_Rate)
                    _rate = Max_Rate;
            }
        }

        public int Depth {
            set {
                _depth = value;
                if (_depth < 0)
                    _depth = 0;
                else if (_depth > Max_Depth)
                    _depth = Max_Depth;
            }
        }

        public bool Active {
            get {
                return _depth > 0 && _rate > 0;
            }
        }

        public void Reset() {
            _position = 0;
        }
    }
}

namespace Synorix.NesTracker.Synth {
    internal class Synth {
        private int _mixingRate = 44100;
        private Filter lowPassFilter;
        private Filter highPassFilter;

        public bool Filter = true;
        private SoundChip _soundChip;

        private PlayerState _playerState;
        private SequencePlayer _sequencePlayer;
        private int _framesTilNextRow;
        private int[] _delays = new int[5];
        private Project _project;

        public event EventHandler NewRow;
        private WaveWriter _waveWriter;
        private bool _recording = false;

        private PatternCell _bufferedCell = null;
        public Sequence PlayingSequence { get { return _sequencePlayer.Sequence; } }

        public Synth() {
            lowPassFilter = new Filter(44100, true);
            lowPassFilter.SetParams(9000, 1.0);

            highPassFilter = new Filter(44100, false);
            highPassFilter.SetParams(30, 1.0);
        }


        // 44100 or 22050
        public int MixingRate {
            get { return _mixingRate; }
            set {
                switch (value) {
                    case 44100:
                    case 22050:
                        _mixingRate = value;
                        _soundChip = new SoundChip(this, _project.Instruments, _mixingRate);
                        lowPassFilter = new Filter(_mixingRate, true);
                        lowPassFilter.SetParams(9000, 1.0);
                        highPassFilter = new Filter(_mixingRate, false);
                        highPassFilter.SetParams(30, 1.0);
                        break;
                    default:
                        throw new ArgumentException("mixing rate can only be set to 22050 or 44100.");
                }
            }
        }

        public void StartRecording() {
            _waveWriter = new WaveWriter { Filename = "NesTrackerOutput.wav" };
            _recording = true;
        }

        public void StopRecording() {
            if (!_recording)
                return;
            _recording = false;
            _waveWriter.CreateWaveFile();
        }

        public void ToggleMute(int channel) {
            _soundChip.ToggleMute(channel);
        }

        public void ToggleSolo(int channel) {
            _soundChip.ToggleSolo(channel);
        }

        public bool[] MutedChannels {
            get { return _soundChip.MutedChannels; }
        }

        public void SetSample(int index, DmcSample s) {
            if (s == null)
                return;
            _soundChip.SetDmcSample(index, s);
        }

        public void SetProject(Project proj) {
            _project = proj;
            _soundChip = new SoundChip(this, _project.Instruments, _mixingRate);
        }

        public int CurrentPatternNumber {
            get { if (!Playing) { return -1; } return _sequencePlayer.CurrentPatternNumber; }
        }

        public int CurrentRow {
            get { if (!Playing) { return -1; } return _playerState.RowNumber; }
        }

        public int CurrentSpeed {
            get { return _playerState.Speed; }
        }

        public int CurrentOrder {
            get { return _playerState.Order; }
        }

        public Pattern CurrentPattern {
            get { return _playerState.Pattern; }
        }


        public bool Playing {
            get { return _sequencePlayer != null; }
        }

        public void StopChannel(int chan) {
            _soundChip.Stop(chan);
        }

        public void Play(Sequence seq) {
            _sequencePlayer = new SequencePlayer(seq, _project.Patterns, _project.initialSpeed);
            if (_sequencePlayer != null) {
                _sequencePlayer.LoopPlayback = _loopPlayback;
            }
            _framesTilNextRow = 0;
        }

        public void StopPlaying() {
            _sequencePlayer = null;
            if (_soundChip != null)
                _soundChip.Stop();
        }

        public void PrevOrder() {
            GoToOrder(_playerState.Order - 1);
        }

        public void NextOrder() {
            GoToOrder(_playerState.Order + 1);
        }

        private bool _loopPlayback = true;
        public bool LoopPlayback {
            set {
                _loopPlayback = value;
                if (_sequencePlayer != null) {
                    _sequencePlayer.LoopPlayback = _loopPlayback;
                }
            }
        }

        public void GoToOrder(int order) {
            _sequencePlayer.GoToOrder(order);
        }

        public void GoToRow(int row) {
            _sequencePlayer.GoToRow(row);
        }

        // Start playing the instrument for a channel
        private int _bufferedPlayChannel = -1;
        public void StartInstrument(int chan, PatternCell cell) {
            _bufferedCell = cell;
            _bufferedPlayChannel = chan;
        }

        public void NextFrame() {
            if (_bufferedCell != null) {
                _soundChip.LoadCell(_bufferedPlayChannel, _bufferedCell);
                _bufferedCell = null;
            }
            if (_sequencePlayer != null) {
                if (!_sequencePlayer.Playing) {
                    StopPlaying();
                    return;
                }

                if (--_framesTilNextRow <= 0)
                    NextRow();

                for (int i = 0; i < _delays.Length; i++) {
                    if (_delays[i]-- == 0)
                        _soundChip.LoadCell(i, _playerState.RowCells[i]);
                }
            }
        }

        private void NextRow() {
            _playerState = _sequencePlayer.NextRow();

            _delays = _playerState.Delays;
            _framesTilNextRow = _playerState.Speed;

            if (NewRow != null) {
                NewRow(this, new EventArgs());
            }
        }


        private readonly double[] gainTable = { 0.0, 0.5 / 6.0, 1.0 / 6.0, 2.0 / 6.0, 4.0 / 6.0, 1, 8.0 / 6.0, 12.0 / 6.0, 16.0 / 6.0 };
        private double _gain = 1;
        public int Gain {
            set {
                _gain = gainTable[value];
            }
        }

        public BufferFillEventHandler BufferFiller { get { return new BufferFillEventHandler(Mix); } }

        public void Mix(IntPtr data, int size) {
            int count = _mixingRate == 44100 ? size / 4 : size / 8;
            double[] buffer = new double[count];
            byte[] waveBuffer = new byte[size];

            if (_soundChip == null) {
                Marshal.Copy(waveBuffer, 0, data, size);
                return;
            }

            _soundChip.Mix(ref buffer);

            // Apply weak low-pass and high-pass to the whole sound output, like the NES does, only gentler.
            if (Filter) {
                ApplyFilter(ref buffer);
            }

            GainVolume(ref buffer);

            if (_recording) {
                _waveWriter.WriteBuffer(buffer);
            }

            for (int i = 0; i < buffer.Length; i++) {
                short val = (short)Math.Max(-32768.0, Math.Min(32767.0, buffer[i] * 32768.0));

                byte lo = BitConverter.GetBytes(val)[0];
                byte hi = BitConverter.GetBytes(val)[1];

                if (_mixingRate == 44100) {    // 2 channels
                    waveBuffer[i * 4 + 0] = lo;
                    waveBuffer[i * 4 + 1] = hi;
                    waveBuffer[i * 4 + 2] = lo;
                    waveBuffer[i * 4 + 3] = hi;
                } else {
                    waveBuffer[i * 8 + 0] = lo;
                    waveBuffer[i * 8 + 1] = hi;
                    waveBuffer[i * 8 + 2] = lo;
                    waveBuffer[i * 8 + 3] = hi;
                    waveBuffer[i * 8 + 4] = lo;
                    waveBuffer[i * 8 + 5] = hi;
                    waveBuffer[i * 8 + 6] = lo;
                    waveBuffer[i * 8 + 7] = hi;
                }
            }

            Marshal.Copy(waveBuffer, 0, data, size);
        }

        private void ApplyFilter(ref double[] buffer) {
            for (int i = 0; i < buffer.Length; i++) {
                buffer[i] = highPassFilter.Process(buffer[i]);
                buffer[i] = lowPassFilter.Process(buffer[i]);
            }
        }

        private void GainVolume(ref double[] buffer) {
            for (int i = 0; i < buffer.Length; i++) {
                buffer[i] *= _gain;
            }
        }
    }
}

namespace Synorix.NesTracker.Song {
    internal delegate void SoundProgramEventHandler(object sender, SoundProgramEventArgs e);
    internal delegate void SampleEventHandler(object sender, SampleEventArgs e);

    public enum InstrumentCommand {
        Empty = 0,
        Wait = 1,
        NoteOn = 2,
        SetVolume = 3,
        FadeOut = 4,
        FadeIn = 5,
        Glide = 6,
        AddPitch = 7,
        SubPitch = 8,
        LoopStart = 9,
        LoopEnd = 10,
        VibeRate = 11,
        VibeDepth = 12,
        MAX = 13
    }
}

namespace Synorix.NesTracker.Song {
    #region IPackable

    interface IPackable {
        void Unpack(BinaryReader reader);
        void Pack(BinaryWriter writer);
    }
    #endregion
}

namespace Synorix.NesTracker.Song {
    class PatternIndex : DataCell {
        public const int Empty = -1;
        public const int LoopStart = -100;
        const int Max = 99;
        const int Min = -1;
        int _index;

        public PatternIndex() : this(-1) { }
        public PatternIndex(int onlyPattern) {
            _index = onlyPattern;
        }

        public override int GenericValue {
            get { return _index; }
            set {
                _index = value;
                if (_index > Max)
                    _index = Max;
                if (_index < Min)
                    _index = Min;
            }
        }

        public override int[] SubCellWidths {
            get { return new int[] { 1, 1 }; }
        }

        public override void Init() {
            _index = Empty;
        }

        public override bool Input(int subCell, Keys k) {
            if (k == Keys.OemPeriod) {
                _index = -1;
                return true;
            }
            else if (k == Keys.L) {
                _index = LoopStart;
                return true;
            }

            int num = -1;
            if ((int)k >= (int)Keys.NumPad0) {
                num = (int)k - (int)Keys.NumPad0;
            }
            else if ((int)k >= (int)Keys.D0) {
                num = (int)k - (int)Keys.D0;
            }

            if (num < 10 && num >= 0) {
                if (_index < 0) {
                    _index = 0;
                }
                if (subCell == 0) {
                    _index = _index % 10 + num * 10;
                }
                else {
                    _index = _index / 10 * 10 + num;
                }
                Trace.Assert(_index >= 0 && _index < 100);
                return true;
            }

            return false;
        }

        public override bool IsEmpty { get { return _index == Empty; } }

        public override object Clone() {
            PatternIndex p = new PatternIndex();
            p._index = this._index;
            return p;
        }

        public override string ToString() {
            if (IsEmpty)
                return "--";
            if (_index == LoopStart)
                return "LP";
            return string.Format("{0:d2}", _index);
        }

        #region IPackable Members

        public override void Unpack(BinaryReader reader) {
            _index = reader.ReadInt16();
        }

        public override void Pack(BinaryWriter writer) {
            writer.Write((Int16)_index);
        }

        #endregion
    }
}

namespace Synorix.NesTracker.Data {
    public abstract class Cell {
        protected SubCell[] _subCells;

        public SubCell this[int index] {
            get { return _subCells[index]; }
            set { _subCells[index] = value; }
        }

        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            for (int j = 0; j < _subCells.Length; j++) {
                sb.Append(_subCells[j].ToString());
                sb.Append(' ');
            }
            return sb.ToString();
        }
    }

    public class PatternCell : Cell {
        public PatternCell() {
            _subCells = new SubCell[] {
				new SubCell.NoteOctave(),
				new SubCell.Instrument(),new SubCell.Volume(),new SubCell.Delay()
			};
        }
    }


    public class SpeedSetting : Cell {

        public SpeedSetting() {
            _subCells = new SubCell[] {
				new SubCell.Speed()
			};
        }
    }
}
namespace Synorix.Audio {
    public interface IAudioMachine {
        void Mix(ref double[] buffer);
        void SetInputDevice(IAudioMachine machine);
    }
}
namespace Synorix.NesTracker {
    internal static class Constants {
        internal const double NesFrameSequencerClockSpeed = 59.999;
        internal const double NesCpuClockSpeed = 1.79E+06;
        internal const int WaveOutSampleRate = 44100;
        public const int MaxBaseOctave = 7;
        public const int InstrumentCount = 16;
        public const int PatternCount = 100;
        public const int DmcSampleCount = 8;
        public const int MaxLengthSongName = 27;
        public const int MaxLengthComposerName = 27;
        public const int MaxLengthCopyright = 27;
        public const int MaxSongSpeed = 15;
        public const int MaxRowHighlightMajor = 63;
        public const int MaxRowHighlightMinor = 63;
    }
}

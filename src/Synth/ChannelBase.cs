using System;
using Synorix.NesTracker.Song;

namespace Synorix.NesTracker.Synth
{
    /// <summary>
    /// A sound channel: holds the pitch and volume state and runs the instrument's command list
    /// once per frame; subclasses render the waveform in Mix.
    /// </summary>
    internal abstract class ChannelBase
    {
        /// <summary>
        /// Commands run in one frame at most, so a loop without a Wait cannot hang the audio thread.
        /// </summary>
        private const int MaxCommandsPerFrame = 256;

        protected int wavePosition;
        protected double wavePeriodCounter;
        protected NotePitch note;
        protected LFO _lfo = new LFO();

        protected int Volume;
        protected int t_chanVolume;
        protected Instrument t_instrument;
        protected int t_seqPos;
        protected int t_seqDelay;

        private int _period;
        private int _endPeriod;
        private int _glideSpeed;
        private int _loopStart;
        private int _loopsLeft = 1;
        private int _fadeStep;
        private int _fadeRate;
        private int _fadeTimer;

        public ChannelBase()
        {
            Stopped = true;
            HighMixingQuality = true;
        }

        public bool HighMixingQuality { get; set; }

        public bool Muted { get; set; }

        private bool _stopped;
        private double _periodIncrement;

        /// <summary>
        /// A channel with no instrument yet stays stopped.
        /// </summary>
        protected bool Stopped
        {
            get { return _stopped || t_instrument == null; }
            private set { _stopped = value; }
        }

        /// <summary>
        /// Output samples per waveform step, kept above zero: the channels' mixing loops add it
        /// until their counter is positive, and whole-number division gives 0 for the highest
        /// square pitches.
        /// </summary>
        protected double PeriodIncrement
        {
            get { return _periodIncrement; }
            set { _periodIncrement = Math.Max(value, 0.05); }
        }

        protected virtual int Duty { get; set; }

        protected virtual int MaxPeriod
        {
            get { return 2047; }
        }

        /// <summary>
        /// Whole CPU cycles per output sample, doubled at lower mixing quality.
        /// </summary>
        protected int ClockRatio
        {
            get
            {
                int ratio = (int)(Constants.NesCpuClockSpeed / Constants.WaveOutSampleRate);
                return HighMixingQuality ? ratio : ratio * 2;
            }
        }

        protected int Period
        {
            get { return _period; }
        }

        /// <summary>
        /// The period the pitch moves to. Setting it starts a new note: the instrument restarts,
        /// and a stopped channel jumps straight to the new period.
        /// </summary>
        protected int EndPeriod
        {
            get { return _endPeriod; }
            set
            {
                _endPeriod = value;
                t_seqPos = 0;
                t_seqDelay = 0;
                _loopStart = 0;
                _loopsLeft = 1;
                _fadeStep = 0;
                _glideSpeed = 0;
                _lfo = new LFO();
                if (Stopped)
                    SetPeriod(value);
                Stopped = false;
            }
        }

        public Instrument Instrument
        {
            set { t_instrument = value; }
        }

        /// <summary>
        /// The cell volume 0-8, scaled so that (Volume * t_chanVolume) >> 12 runs 0-15.
        /// </summary>
        public int ChannelVolume
        {
            set { t_chanVolume = value << 9; }
        }

        /// <summary>
        /// Sets the square channels' period: CPU clock / (16 * frequency) - 1, A-4 = 440 Hz.
        /// </summary>
        public virtual NotePitch Note
        {
            set
            {
                note = value;
                EndPeriod = NotePeriod(note, 16);
            }
        }

        protected static int NotePeriod(NotePitch n, int stepsPerCycle)
        {
            double f = 440 * Math.Pow(2, (n.Number - 57) / 12.0);
            return (int)(Constants.NesCpuClockSpeed / (stepsPerCycle * f) - 1);
        }

        public abstract int[] Mix(int samples);

        protected abstract void SetPeriodIncrement();

        public void Stop()
        {
            Stopped = true;
        }

        public void ToggleMute()
        {
            Muted = !Muted;
        }

        protected virtual void NoteOn(int duty)
        {
            Duty = duty;
            Volume = 15;
            Stopped = false;
        }

        protected virtual void SetPeriod(int period)
        {
            _period = Math.Max(0, Math.Min(MaxPeriod, period));
            SetPeriodIncrement();
        }

        /// <summary>
        /// Moves Period toward EndPeriod: by the glide speed when a Glide command set one, else at
        /// once.
        /// </summary>
        protected void GlidePitch()
        {
            int d = _endPeriod - Period;
            if (_glideSpeed > 0 && Math.Abs(d) > _glideSpeed)
                d = Math.Sign(d) * _glideSpeed;
            if (d != 0)
                SetPeriod(Period + d);
        }

        protected virtual void DoVibrato()
        {
            if (_lfo.Active)
                SetPeriod(Period + _lfo.Tick());
        }

        /// <summary>
        /// Runs the instrument's commands up to the next Wait, then applies fade, glide and
        /// vibrato.
        /// </summary>
        public virtual void NextFrame()
        {
            if (Stopped)
                return;

            if (t_seqDelay > 0)
                t_seqDelay--;

            InstrumentElement[] list = t_instrument.CommandList;
            for (int n = 0; t_seqDelay == 0 && t_seqPos < list.Length && n < MaxCommandsPerFrame; n++)
            {
                InstrumentElement e = list[t_seqPos++];
                if (e.IsEmpty)
                    continue;
                switch (e.Cmd)
                {
                    case InstrumentCommand.NoteOn:
                        NoteOn(e.Arg);
                        break;
                    case InstrumentCommand.Wait:
                        t_seqDelay = e.Arg;
                        break;
                    case InstrumentCommand.SetVolume:
                        Volume = e.Arg;
                        break;
                    case InstrumentCommand.FadeOut:
                    case InstrumentCommand.FadeIn:
                        _fadeStep = e.Cmd == InstrumentCommand.FadeOut ? -1 : 1;
                        _fadeRate = _fadeTimer = e.Arg;
                        break;
                    case InstrumentCommand.Glide:
                        // Period units per frame.
                        _glideSpeed = e.Arg * 2;
                        break;
                    case InstrumentCommand.AddPitch:
                        _endPeriod -= e.Arg;
                        break;
                    case InstrumentCommand.SubPitch:
                        _endPeriod += e.Arg;
                        break;
                    case InstrumentCommand.LoopStart:
                        // Arg is the number of passes through the body; 0 loops forever.
                        _loopStart = t_seqPos;
                        _loopsLeft = e.Arg;
                        break;
                    case InstrumentCommand.LoopEnd:
                        if (_loopsLeft != 1)
                        {
                            if (_loopsLeft > 1)
                                _loopsLeft--;
                            t_seqPos = _loopStart;
                        }
                        break;
                    case InstrumentCommand.VibeRate:
                        _lfo.Rate = e.Arg;
                        break;
                    case InstrumentCommand.VibeDepth:
                        _lfo.Depth = e.Arg;
                        break;
                }
            }

            if (_fadeStep != 0 && --_fadeTimer <= 0)
            {
                _fadeTimer = _fadeRate;
                Volume = Math.Max(0, Math.Min(15, Volume + _fadeStep));
                if (Volume == 0 || Volume == 15)
                    _fadeStep = 0;
            }
            GlidePitch();
            DoVibrato();
        }
    }
}

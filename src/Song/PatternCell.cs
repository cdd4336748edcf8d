using System.IO;
using System.Windows.Forms;

namespace Synorix.NesTracker.Song
{
	/// <summary>
	/// A cell of a note channel: note, instrument (-1 none, 0-15 shown as A-P), volume (-1 none,
	/// 0-8) and delay (0 none, 1-9 frames), shown as "C-4 A 8 |".
	/// </summary>
	public class PatternCell : DataCell
	{
		/// <summary>
		/// The key left free by the keyboard scale that enters a note-off.
		/// </summary>
		public const Keys NoteOffKey = Keys.D1;

		private NotePitch _note = NotePitch.Empty;
		private int _instrument = -1;
		private int _volume = -1;
		private int _delay = 0;

		public NotePitch Note
		{
			get { return _note; }
			set { _note = value; }
		}

		public int Instrument
		{
			get { return _instrument; }
			set { _instrument = value; }
		}

		public int Volume
		{
			get { return _volume; }
			set { _volume = value; }
		}

		public int Delay
		{
			get { return _delay; }
			set { _delay = value; }
		}

		public bool HasNote { get { return !_note.IsEmpty(); } }
		public bool HasInstrument { get { return _instrument >= 0; } }
		public bool HasVolume { get { return _volume >= 0; } }

		/// <summary>
		/// A volume with no note beside it.
		/// </summary>
		public bool IsolatedVolume { get { return HasVolume && !HasNote; } }

		public void ClearVolume()
		{
			_volume = -1;
		}

		public void Transpose(int semitones)
		{
			_note.Transpose(semitones);
		}

		/// <summary>
		/// The volume where one stands, else the note's number.
		/// </summary>
		public override int GenericValue
		{
			get { return HasVolume || !HasNote ? _volume : _note.Number; }
			set
			{
				if (HasNote && !HasVolume)
					_note = new NotePitch(Clamp(value, 0, NotePitch.MaxNote));
				else
					_volume = Clamp(value, 0, 8);
			}
		}

		public override int[] SubCellWidths
		{
			get { return new int[] { 3, 2, 2, 2 }; }
		}

		public override void Init()
		{
			_note = NotePitch.Empty;
			_instrument = -1;
			_volume = -1;
			_delay = 0;
		}

		public override bool Input(int subCell, Keys k)
		{
			bool clear = k == Keys.OemPeriod;
			int digit = Digit(k);
			switch (subCell)
			{
				case 0:
					int index = PatternEditor.KeyboardScale.IndexOf((char)k);
					if (clear)
						_note = NotePitch.Empty;
					else if (k == NoteOffKey)
						_note = NotePitch.NoteOff;
					else if (index >= 0 && k >= Keys.D0 && k <= Keys.Z)
					{
						_note = new NotePitch(NesTracker.BaseOctave * 12 + index);
						if (NesTracker.CurrentInstrumentNumber >= 0)
							_instrument = NesTracker.CurrentInstrumentNumber;
					}
					else
						return false;
					if (!clear)
						NesTracker.PlayNote(this);
					return true;
				case 1:
					if (clear)
						_instrument = -1;
					else if (k >= Keys.A && k <= Keys.P)
						_instrument = k - Keys.A;
					else
						return false;
					return true;
				case 2:
					if (clear)
						_volume = -1;
					else if (digit >= 0 && digit <= 8)
						_volume = digit;
					else
						return false;
					return true;
				default:
					if (clear)
						_delay = 0;
					else if (digit >= 0)
						_delay = digit;
					else
						return false;
					return true;
			}
		}

		public override bool IsEmpty
		{
			get { return !HasNote && !HasInstrument && !HasVolume && _delay == 0; }
		}

		public override object Clone()
		{
			return MemberwiseClone();
		}

		public override string ToString()
		{
			return _note.ToString()
				+ (HasInstrument ? " " + (char)('A' + _instrument) : " .")
				+ (HasVolume ? " " + _volume : " .")
				+ (_delay > 0 ? " " + _delay : " |");
		}

		public override void Unpack(BinaryReader reader)
		{
			_note = new NotePitch(reader.ReadInt16());
			_instrument = reader.ReadSByte();
			_volume = reader.ReadSByte();
			_delay = reader.ReadByte();
		}

		public override void Pack(BinaryWriter writer)
		{
			writer.Write((short)_note.Number);
			writer.Write((sbyte)_instrument);
			writer.Write((sbyte)_volume);
			writer.Write((byte)_delay);
		}

		private static int Clamp(int value, int min, int max)
		{
			return value < min ? min : value > max ? max : value;
		}
	}
}

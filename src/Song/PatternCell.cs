/*
 * Stores one row of a note channel as four fields, each with its own "none" value, and edits them
 * key by key through four subcells of widths 3, 2, 2 and 2. Entering a note takes the octave and
 * current instrument from NesTracker and plays the cell at once. GenericValue lets block commands
 * change either the volume or the note, and Pack and Unpack store the cell as five bytes.
 */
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

		public NotePitch Note
		{
			get { return _note; }
			set { _note = value; }
		}

		public int Instrument { get; set; } = -1;

		public int Volume { get; set; } = -1;

		public int Delay { get; set; }

		public bool HasNote { get { return !_note.IsEmpty(); } }
		public bool HasInstrument { get { return Instrument >= 0; } }
		public bool HasVolume { get { return Volume >= 0; } }

		/// <summary>
		/// A volume with no note beside it.
		/// </summary>
		public bool IsolatedVolume { get { return HasVolume && !HasNote; } }

		public void ClearVolume()
		{
			Volume = -1;
		}

		public void Transpose(int semitones)
		{
			_note.Transpose(semitones);
		}

		/// <summary>
		/// The volume where one stands, else the note's number. A note-off is left as it is.
		/// </summary>
		public override int GenericValue
		{
			// For example, a cell with a note and volume 5 yields 5, a note alone yields its
			// number, and with neither present Volume's -1 comes back.
			get { return HasVolume || !HasNote ? Volume : _note.Number; }
			set
			{
				// A note-off without a volume has no number to change.
				if (_note.IsNoteOff() && !HasVolume)
					return;
				// A note without a volume gets its pitch clamped to 0..MaxNote; anything else, an
				// empty cell included, gets a volume, so 11 becomes 8.
				if (HasNote && !HasVolume)
					_note = new NotePitch(Clamp(value, 0, NotePitch.MaxNote));
				else
					Volume = Clamp(value, 0, 8);
			}
		}

		public override int[] SubCellWidths
		{
			get { return new int[] { 3, 2, 2, 2 }; }
		}

		public override void Init()
		{
			_note = NotePitch.Empty;
			Instrument = -1;
			Volume = -1;
			Delay = 0;
		}

		public override bool Input(int subCell, Keys k)
		{
			bool clear = k == Keys.OemPeriod;
			int digit = Digit(k);
			switch (subCell)
			{
				case 0:
					// The key's character is looked up in the keyboard scale, and the range check
					// below keeps keys other than digits and letters from matching.
					int index = PatternEditor.KeyboardScale.IndexOf((char)k);
					if (clear)
						_note = NotePitch.Empty;
					else if (k == NoteOffKey)
						_note = NotePitch.NoteOff;
					else if (index >= 0 && k >= Keys.D0 && k <= Keys.Z)
					{
						// The note is a semitone count from the base octave, so octave 3 and scale
						// position 2 give 38. The instrument is stamped only when one is chosen.
						_note = new NotePitch(NesTracker.BaseOctave * 12 + index);
						if (NesTracker.CurrentInstrumentNumber >= 0)
							Instrument = NesTracker.CurrentInstrumentNumber;
					}
					else
						return false;
					// Notes and note-offs sound at once, but clearing stays silent. Returning true
					// moves the cursor down.
					if (!clear)
						NesTracker.PlayNote(this);
					return true;
				case 1:
					if (clear)
						Instrument = -1;
					else if (k >= Keys.A && k <= Keys.P)
						Instrument = k - Keys.A;
					else
						return false;
					return true;
				case 2:
					if (clear)
						Volume = -1;
					else if (digit >= 0 && digit <= 8)
						Volume = digit;
					else
						return false;
					return true;
				// A delay takes any digit, and 0 is the same as none.
				default:
					if (clear)
						Delay = 0;
					else if (digit >= 0)
						Delay = digit;
					else
						return false;
					return true;
			}
		}

		public override bool IsEmpty
		{
			get { return !HasNote && !HasInstrument && !HasVolume && Delay == 0; }
		}

		public override object Clone()
		{
			return MemberwiseClone();
		}

		public override string ToString()
		{
			return _note.ToString()
				+ (HasInstrument ? " " + (char)('A' + Instrument) : " .")
				+ (HasVolume ? " " + Volume : " .")
				+ (Delay > 0 ? " " + Delay : " |");
		}

		/// <summary>
		/// The field order and sizes must match Pack: a short note, then a signed instrument and
		/// volume, then a byte delay.
		/// </summary>
		public override void Unpack(BinaryReader reader)
		{
			_note = new NotePitch(reader.ReadInt16());
			Instrument = reader.ReadSByte();
			Volume = reader.ReadSByte();
			Delay = reader.ReadByte();
		}

		public override void Pack(BinaryWriter writer)
		{
			writer.Write((short)_note.Number);
			writer.Write((sbyte)Instrument);
			writer.Write((sbyte)Volume);
			writer.Write((byte)Delay);
		}

		private static int Clamp(int value, int min, int max)
		{
			return value < min ? min : value > max ? max : value;
		}
	}
}

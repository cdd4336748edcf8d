using System;
using System.IO;
using System.Windows.Forms;

namespace Synorix.NesTracker.Song
{
	/// <summary>
	/// One command of an instrument's list, shown as its name and a hex argument: "NoteOn    2".
	/// A letter picks the command whose name starts with it, pressed again the next such one; a
	/// hex digit sets the argument; '.' empties the element.
	/// </summary>
	internal class InstrumentElement : DataCell
	{
		private const int NameWidth = 9;

		private InstrumentCommand _cmd = InstrumentCommand.Empty;
		private int _arg;

		public InstrumentElement() { }

		public InstrumentElement(InstrumentCommand cmd, int arg)
		{
			_cmd = cmd;
			_arg = arg;
		}

		public InstrumentCommand Cmd
		{
			get { return _cmd; }
		}

		public int Arg
		{
			get { return _arg; }
		}

		public override bool IsEmpty
		{
			get { return _cmd == InstrumentCommand.Empty; }
		}

		public override int GenericValue
		{
			get { return _arg; }
			set { _arg = value < 0 ? 0 : value > 15 ? 15 : value; }
		}

		public override int[] SubCellWidths
		{
			get { return new int[] { NameWidth, 1 }; }
		}

		public override void Init()
		{
			_cmd = InstrumentCommand.Empty;
			_arg = 0;
		}

		public override bool Input(int subCell, Keys k)
		{
			if (k == Keys.OemPeriod)
			{
				Init();
				return true;
			}
			if (subCell == 0)
			{
				if (k < Keys.A || k > Keys.Z)
					return false;
				// Steps from the current command to the next one whose name starts with the letter.
				for (int i = 1; i < (int)InstrumentCommand.MAX; ++i)
				{
					InstrumentCommand c = (InstrumentCommand)(((int)_cmd + i - 1) % ((int)InstrumentCommand.MAX - 1) + 1);
					if (c.ToString()[0] == (char)k)
					{
						_cmd = c;
						return false;
					}
				}
				return false;
			}
			int digit = Digit(k);
			if (digit < 0 && k >= Keys.A && k <= Keys.F)
				digit = k - Keys.A + 10;
			if (digit < 0 || IsEmpty)
				return false;
			_arg = digit;
			return true;
		}

		public override object Clone()
		{
			return MemberwiseClone();
		}

		public override string ToString()
		{
			if (IsEmpty)
				return new string('.', NameWidth + 1);
			return _cmd.ToString().PadRight(NameWidth) + _arg.ToString("X");
		}

		public override void Unpack(BinaryReader reader)
		{
			byte b = reader.ReadByte();
			_cmd = (InstrumentCommand)(b & 0x0F);
			_arg = b >> 4;
		}

		public override void Pack(BinaryWriter writer)
		{
			writer.Write((byte)((int)_cmd | (_arg << 4)));
		}
	}
}

using System.IO;
using System.Windows.Forms;

namespace Synorix.NesTracker.Song
{
	/// <summary>
	/// A cell of the speed column: a digit sets the speed (frames per row), 0 is a cut that ends
	/// the pattern, shown as "=".
	/// </summary>
	public class SpeedSetting : DataCell
	{
		private const int Empty = -1;
		private const int Cut = 0;

		private int _speed = Empty;

		public int Speed
		{
			get { return _speed; }
		}

		public bool IsCut
		{
			get { return _speed == Cut; }
		}

		public override bool IsEmpty
		{
			get { return _speed == Empty; }
		}

		/// <summary>
		/// The speed; the block commands keep it within 1-9, so they never make a cut.
		/// </summary>
		public override int GenericValue
		{
			get { return _speed; }
			set { _speed = value < 1 ? 1 : value > 9 ? 9 : value; }
		}

		public override int[] SubCellWidths
		{
			get { return new int[] { 1 }; }
		}

		public override void Init()
		{
			_speed = Empty;
		}

		public override bool Input(int subCell, Keys k)
		{
			int digit = Digit(k);
			if (k == Keys.OemPeriod)
				_speed = Empty;
			else if (digit >= 0)
				_speed = digit;
			else
				return false;
			return true;
		}

		public override object Clone()
		{
			return MemberwiseClone();
		}

		public override string ToString()
		{
			return IsEmpty ? "." : IsCut ? "=" : _speed.ToString();
		}

		public override void Unpack(BinaryReader reader)
		{
			_speed = reader.ReadSByte();
		}

		public override void Pack(BinaryWriter writer)
		{
			writer.Write((sbyte)_speed);
		}
	}
}

using System;
using System.IO;
using System.Windows.Forms;

namespace Synorix.NesTracker.Song
{
	/// <summary>
	/// One editable cell of a CellGrid. Its text (ToString) is as many characters as its
	/// SubCellWidths add up to, one run of characters per subcell.
	/// </summary>
	public abstract class DataCell : IPackable, ICloneable
	{
		/// <summary>
		/// The number that the interpolate and increment block commands change.
		/// </summary>
		public abstract int GenericValue { get; set; }

		public abstract int[] SubCellWidths { get; }

		/// <summary>
		/// Empties the cell.
		/// </summary>
		public abstract void Init();

		/// <summary>
		/// Hands a key to one subcell; true when the key was taken and the cursor moves down.
		/// </summary>
		public abstract bool Input(int subCell, Keys k);

		public abstract bool IsEmpty { get; }

		public abstract object Clone();

		public abstract void Unpack(BinaryReader reader);

		public abstract void Pack(BinaryWriter writer);

		/// <summary>
		/// The digit of a number key (top row or numpad), or -1.
		/// </summary>
		protected static int Digit(Keys k)
		{
			if (k >= Keys.D0 && k <= Keys.D9)
				return k - Keys.D0;
			if (k >= Keys.NumPad0 && k <= Keys.NumPad9)
				return k - Keys.NumPad0;
			return -1;
		}
	}
}

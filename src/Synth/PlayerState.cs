using Synorix.NesTracker.Song;

namespace Synorix.NesTracker.Synth
{
	/// <summary>
	/// One row handed from the sequence player to the synth, with the position of the next row.
	/// </summary>
	internal class PlayerState
	{
		public PlayerState(PatternCell[] rowCells, int speed, int order, int row, Pattern pattern)
		{
			RowCells = rowCells;
			Speed = speed;
			Order = order;
			RowNumber = row;
			Pattern = pattern;
			// Frames each channel waits before its cell is loaded.
			Delays = new int[5];
			for (int i = 0; i < Delays.Length; i++)
			{
				if (rowCells[i] != null)
					Delays[i] = rowCells[i].Delay;
			}
		}

		public PatternCell[] RowCells { get; private set; }
		public int Speed { get; private set; }
		public int Order { get; private set; }
		public int RowNumber { get; private set; }
		public Pattern Pattern { get; private set; }
		public int[] Delays { get; private set; }
	}
}

namespace Synorix.NesTracker.Song
{
	/// <summary>
	/// The order list: one column of pattern numbers, with "--" ending the song and an "LP" entry
	/// marking where it loops back to.
	/// </summary>
	internal class Sequence : CellGrid
	{
		public const int DefaultSize = 128;

		public Sequence()
		{
			channels = new DataCell[][] { new PatternIndex[DefaultSize] };
			for (int i = 0; i < DefaultSize; ++i)
				channels[0][i] = new PatternIndex();
			channels[0][0] = new PatternIndex(0);
		}

		/// <summary>
		/// A sequence that plays one pattern once.
		/// </summary>
		public static Sequence CreateSinglePatternSequence(int pattern)
		{
			Sequence s = new Sequence();
			s.channels[0][0] = new PatternIndex(pattern);
			return s;
		}

		/// <summary>
		/// The entry at the order; past the end the song has ended.
		/// </summary>
		public int GetValueAt(int order)
		{
			lock (DataLock)
			{
				if (order >= Length)
					return PatternIndex.Empty;
				return channels[0][order].GenericValue;
			}
		}

		/// <summary>
		/// The order of the "LP" entry, else 0.
		/// </summary>
		public int GetLoopStart()
		{
			for (int i = 0; i < Length; ++i)
				if (GetValueAt(i) == PatternIndex.LoopStart)
					return i;
			return 0;
		}
	}
}

namespace Synorix.NesTracker
{
	/// <summary>
	/// Edits the order list: one column of pattern numbers, played from top to bottom.
	/// </summary>
	internal class SequenceEditor : Editor
	{
		public SequenceEditor()
			: base(1, new Song.Sequence())
		{
			// A second grid is assigned so the editor builds its back buffer and draws.
			Data = new Song.Sequence();
		}
	}
}

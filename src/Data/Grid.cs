namespace Synorix.NesTracker.Data
{
	/// <summary>
	/// Named tracks of cells, each of the same number of rows.
	/// </summary>
	abstract class Grid
	{
		protected readonly string[] _trackNames;
		protected Cell[][] _tracks;

		protected Grid(string[] trackNames)
		{
			_trackNames = trackNames;
		}

		public int TrackCount
		{
			get { return _tracks.Length; }
		}

		public int RowCount
		{
			get { return _tracks[0].Length; }
		}
	}
}

namespace Synorix.NesTracker.Song
{
	/// <summary>
	/// The song's names, initial speed and the pattern editor's row highlights.
	/// </summary>
	internal class ProjectHeader
	{
		public string SongName = "";
		public string ComposerName = "";
		public string Copyright = "";
		public int InitialSpeed = 6;
		public int RowHighlightMajor = 16;
		public int RowHighlightMinor = 4;
	}
}

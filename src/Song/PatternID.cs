namespace Synorix.NesTracker.Song
{
	/// <summary>
	/// The special values of an order list entry, as PatternIndex stores them.
	/// </summary>
	internal enum PatternID
	{
		End = PatternIndex.Empty,
		Nop = -2,
		Skip = PatternIndex.LoopStart
	}
}

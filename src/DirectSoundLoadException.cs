using System;

namespace Synorix.NesTracker
{
	/// <summary>
	/// The sound output could not be opened.
	/// </summary>
	public class DirectSoundLoadException : Exception
	{
	}
}

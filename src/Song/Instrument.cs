namespace Synorix.NesTracker.Song
{
	/// <summary>
	/// A sound program: one column of InstrumentElement commands that a channel runs from the
	/// start at each new note. A new instrument only starts the note.
	/// </summary>
	internal class Instrument : CellGrid
	{
		public const int DefaultSize = 32;

		private readonly Project _project;

		public Instrument(Project project)
		{
			_project = project;
			channels = new DataCell[][] { new InstrumentElement[DefaultSize] };
			for (int i = 0; i < DefaultSize; ++i)
				channels[0][i] = new InstrumentElement();
			channels[0][0] = new InstrumentElement(InstrumentCommand.NoteOn, 2);
		}

		/// <summary>
		/// The instrument's index in its project.
		/// </summary>
		public int Number
		{
			get { return _project.GetIndexOfInstrument(this); }
		}

		public InstrumentElement[] CommandList
		{
			get { return (InstrumentElement[])channels[0]; }
		}
	}
}

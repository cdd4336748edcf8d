using System.IO;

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

		public override void Unpack(BinaryReader reader)
		{
			int length = reader.ReadInt32();
			for (int i = 0; i < length; ++i)
			{
				InstrumentElement e = new InstrumentElement();
				e.Unpack(reader);
				if (i < Length)
					channels[0][i] = e;
			}
			for (int i = length; i < Length; ++i)
				channels[0][i].Init();
		}

		public override void Pack(BinaryWriter writer)
		{
			writer.Write(Length);
			foreach (DataCell e in channels[0])
				e.Pack(writer);
		}
	}
}

using System;
using System.IO;


namespace Synorix.NesTracker.Song
{
	class Project : IPackable
	{
        private string _fileName = "";

        private int _fileFormatMajor;
		private int _fileFormatMinor;
		private Version _createdWithTrackerVersion;
		private Pattern[] _patterns;
		private Instrument[] _instruments;
		private DmcSample[] _samples;
        private Sequence _sequence;
        private ProjectHeader _header;

		/// <summary>
		/// Needs a seekable stream, because every section is located by absolute position. It reads
		/// exactly as many patterns, instruments and samples as the constructor allocated, in array
		/// order.
		/// </summary>
		public void Unpack(BinaryReader reader)
		{
			string id = new string(reader.ReadChars(4));
			if (id != "NEST")
				throw new FileLoadException("Not a NesTracker file!");

			_fileFormatMajor = reader.ReadInt32();
			_fileFormatMinor = reader.ReadInt32();
			_createdWithTrackerVersion = new Version(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
			
			// Bytes 4 to 23 hold the two format numbers and the three version parts, and the
			// header block starts at 32.
			reader.BaseStream.Seek(32, SeekOrigin.Begin);

			id = new string(reader.ReadChars(4));
			if (id != "head")
				throw new FileLoadException("Header not found!");
			_header.SongName = reader.ReadString();
			reader.BaseStream.Seek(64, SeekOrigin.Begin);
			_header.ComposerName = reader.ReadString();
			reader.BaseStream.Seek(96, SeekOrigin.Begin);
			// Three ints sit at 96, 100 and 104: the initial speed, then the major and minor row
			// highlight.
			_header.InitialSpeed = reader.ReadInt32();
			RowHighlightMajor = reader.ReadInt32();
			RowHighlightMinor = reader.ReadInt32();

			reader.BaseStream.Seek(160, SeekOrigin.Begin);

			// These are the offsets Pack patches in at the end, in this order: order list,
			// patterns, instruments, samples.
			int offset1 = reader.ReadInt32();
			int offset2 = reader.ReadInt32();
			int offset3 = reader.ReadInt32();
			int offset4 = reader.ReadInt32();
			
			reader.BaseStream.Seek(offset1, SeekOrigin.Begin);
			id = new string(reader.ReadChars(4));
			if (id != "orde")
				throw new FileLoadException("Order list not found!");
			_sequence.Unpack(reader);

			reader.BaseStream.Seek(offset2, SeekOrigin.Begin);
			id = new string(reader.ReadChars(4));
			if (id != "patt")
				throw new FileLoadException("Patterns not found!");
			for (int i = 0; i < _patterns.Length; ++i)
			{
				_patterns[i].Unpack(reader);
			}

			reader.BaseStream.Seek(offset3, SeekOrigin.Begin);
			id = new string(reader.ReadChars(4));
			if (id != "inst")
				throw new FileLoadException("Instruments not found!");
            for (int i = 0; i < _instruments.Length; ++i)
            {
                _instruments[i].Unpack(reader);
            }

			reader.BaseStream.Seek(offset4, SeekOrigin.Begin);
			id = new string(reader.ReadChars(4));
			if (id != "samp")
				throw new FileLoadException("Samples not found!");
            for (int i = 0; i < _samples.Length; ++i)
            {
                _samples[i].Unpack(reader);
            }

			if (_fileFormatMajor > 0 || _fileFormatMinor >= 9)
			{
				reader.BaseStream.Seek(108, SeekOrigin.Begin);
				_header.Copyright = reader.ReadString();
			}

			// In formats up to 0.9 (major at most 0 and minor at most 9), the fifth column held an
			// instrument number. It is replaced by the argument of that instrument's last NoteOn
			// command, used as a sample index. For example, instrument 3 whose last NoteOn has Arg
			// 2 becomes 2 if sample 2 has data, and -1 otherwise.
			if (_fileFormatMajor <= 0 && _fileFormatMinor <= 9)
			{
				foreach (Pattern pattern in _patterns)
				{
					for (int row = 0; row < pattern.Length; row++)
					{
						PatternCell pc = pattern.GetCell(4,row);
						if (pc.HasInstrument)
						{
							// Stays 0 if the instrument has no NoteOn command.
							int jsrPtr = 0;
							foreach (InstrumentElement e in _instruments[pc.Instrument].CommandList)
							{
								if (e.Cmd == InstrumentCommand.NoteOn)
									jsrPtr = e.Arg;
							}
							if (_samples[jsrPtr].Length > 0)
								pc.Instrument = jsrPtr;
							else
								pc.Instrument = -1;
						}
					}
				}
			}
		}

		/// <summary>
		/// Always stamps format 1.1 and the running assembly's version. Sections are written from
		/// byte 256 onward. Their start positions are then patched into the table at 160 and the
		/// writer returns to the end, so the writer must be seekable.
		/// </summary>
		public void Pack(BinaryWriter writer)
		{
			writer.Write(new char[] { 'N', 'E', 'S', 'T' });
			writer.Write((int)1);
			writer.Write((int)1);
            
			Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
			writer.Write(v.Major);
			writer.Write(v.Minor);
			writer.Write(v.Build);

			writer.Seek(32, SeekOrigin.Begin);
			writer.Write(new char[] { 'h', 'e', 'a', 'd' });
			writer.Write(_header.SongName);
			writer.Seek(64, SeekOrigin.Begin);
			writer.Write(_header.ComposerName);
			writer.Seek(96, SeekOrigin.Begin);
			writer.Write(_header.InitialSpeed);
			writer.Write(RowHighlightMajor);
			writer.Write(RowHighlightMinor);
			writer.Seek(108, SeekOrigin.Begin);
			writer.Write(_header.Copyright);

			writer.Seek(256, SeekOrigin.Begin);
			int offset1 = (int)writer.BaseStream.Position;
			writer.Write(new char[] { 'o', 'r', 'd', 'e' });
			_sequence.Pack(writer);

			int offset2 = (int)writer.BaseStream.Position;
			writer.Write(new char[] { 'p', 'a', 't', 't' });
			int i;
			for (i = 0; i < _patterns.Length; ++i)
			{
				_patterns[i].Pack(writer);
			}

			int offset3 = (int)writer.BaseStream.Position;
			writer.Write(new char[] { 'i', 'n', 's', 't' });
			int j;
			for (j = 0; j < _instruments.Length; ++j)
			{
                _instruments[j].Pack(writer);
			}

			int offset4 = (int)writer.BaseStream.Position;
			writer.Write(new char[] { 's', 'a', 'm', 'p' });
			for (int k = 0; k < _samples.Length; ++k)
			{
				_samples[k].Pack(writer);
			}

			writer.Seek(160, SeekOrigin.Begin);
			writer.Write(offset1);
			writer.Write(offset2);
			writer.Write(offset3);
			writer.Write(offset4);
			writer.Seek(0, SeekOrigin.End);
		}
        
        public int initialSpeed
        {
			get { return _header.InitialSpeed; }
        }
        
		public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        internal ProjectHeader Header
        {
            get { return _header; }
        }

		public Pattern[] Patterns
        {
            get { return _patterns; }
        }

        public Instrument[] Instruments
        {
            get { return _instruments; }
        }

        public Sequence Sequence
        {
            get { return _sequence; }
        }

        public DmcSample[] Samples
        {
            get { return _samples; }
        }

        public int RowHighlightMinor
        {
            get
            {
                return _header.RowHighlightMinor;
            }
            set
            {
                _header.RowHighlightMinor = value;
            }
        }

        public int RowHighlightMajor
        {
            get
            {
                return _header.RowHighlightMajor;
            }
            set
            {
                _header.RowHighlightMajor = value;
            }
        }


		/// <summary>
		/// Each instrument is given a reference to this project when it is built.
		/// </summary>
		public Project()
		{
            _header = new ProjectHeader();

			_patterns = new Pattern[100];
			for (int i = 0; i < _patterns.Length; ++i)
			{
				_patterns[i] = new Pattern();
			}

			_instruments = new Instrument[16];
			for (int i = 0; i < _instruments.Length; ++i)
			{
				_instruments[i] = new Instrument(this);
			}

			_samples = new DmcSample[8];
            for (int i = 0; i < _samples.Length; ++i)
            {
                _samples[i] = new DmcSample();
            }

			_sequence = new Sequence();
		}

		public Pattern GetPatternAtOrder(int order)
		{
			// A negative sequence entry yields null instead of a pattern.
			int patternIndex = _sequence.GetValueAt(order);
			if (patternIndex >= 0)
				return _patterns[patternIndex];
			else
				return null;
		}

		public int GetIndexOfInstrument(Instrument inst)
		{
			// Uses Array.IndexOf's default equality and returns -1 when the instrument is not in
			// this project.
			int index = Array.IndexOf<Instrument>(_instruments, inst);
			return index;
		}
    }
}

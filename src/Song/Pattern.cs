/*
 * Holds one pattern as a grid of six columns of 64 rows: five columns of note cells and a sixth
 * column of speed settings, all kept in the inherited channels array. The editing operations walk
 * a rectangle whose X and Width select columns and whose Y and Height select rows. Each takes
 * CellGrid.DataLock so its edits do not interleave with other holders of that lock. Pack and
 * Unpack form a pair. Pack writes -1 for an empty pattern, or else a marker, the column and row
 * counts and every cell column by column. Unpack reads that layout back after resetting the grid
 * with Init.
 */
using System.Drawing;
using System.IO;

namespace Synorix.NesTracker.Song
{
	public class Pattern : CellGrid
	{
		public const int DefaultSize = 64;

		/// <summary>
		/// Init installs this same array object as channels[5], so writes through either reference
		/// are seen by both. Init also replaces it, so a caller holding an earlier array will not
		/// see later loads.
		/// </summary>
		private SpeedSetting[] _speedSettings;

		public Pattern()
			: base()
		{
			lock (CellGrid.DataLock)
			{
				Init();
			}
		}

        public SpeedSetting[] SpeedSettings
        {
			get { return _speedSettings; }
        }

		/// <summary>
		/// Builds a fresh grid and discards all previous cells. Columns 0 to 4 are typed
		/// PatternCell[] inside a DataCell[][], so only PatternCell objects can be stored in them.
		/// </summary>
		private void Init()
		{
			int size = DefaultSize;
            _speedSettings = new SpeedSetting[size];
			
			channels = new DataCell[][] 
			{
				new PatternCell[size],
				new PatternCell[size],
				new PatternCell[size],
                new PatternCell[size],
                new PatternCell[size],
                _speedSettings
			};

			for (int i = 0; i < size; ++i)
			{
				channels[0][i] = new PatternCell();
				channels[1][i] = new PatternCell();
                channels[2][i] = new PatternCell();
                channels[3][i] = new PatternCell();
                channels[4][i] = new PatternCell();
                _speedSettings[i] = new SpeedSetting();
			}
		}

		public PatternCell GetCell(int chan, int row)
		{
			lock (CellGrid.DataLock)
			{
				// This is an exact type test. Column 5 holds SpeedSetting objects, so asking for
				// it returns null instead of throwing.
				if (channels[chan][row].GetType() == typeof(PatternCell))
					return (PatternCell)channels[chan][row];
				else
					return null;
			}
		}

		public override int TotalWidth
		{
			get { return 55; }
		}

		public void Transpose(Rectangle selection, int semitones)
		{
			lock (CellGrid.DataLock)
			{
				// Rectangle.Right and Bottom are exclusive, so a selection with X=1 and Width=2
				// touches columns 1 and 2. Cells that are not PatternCell are skipped by the as
				// cast.
				for (int c = selection.Left; c < selection.Right; ++c)
				{
					for (int r = selection.Top; r < selection.Bottom; ++r)
					{
						(channels[c][r] as PatternCell)?.Transpose(semitones);
					}
				}
			}
		}

		public override void IncrementValues(Rectangle selection, int amount)
		{
			lock (CellGrid.DataLock)
			{
				for (int c = selection.X; c < selection.Right; ++c)
				{
					for (int r = selection.Y; r < selection.Bottom; ++r)
					{
						PatternCell pc = channels[c][r] as PatternCell;
						// Cells with neither a volume nor a note are left untouched, even if they
						// hold other data.
						if (pc != null && (pc.HasVolume || pc.HasNote))
							pc.GenericValue += amount;
					}
				}
			}
		}

		internal void ClearIsolatedVolumes(Rectangle selection)
		{
			lock (CellGrid.DataLock)
			{
				for (int c = selection.Left; c < selection.Right; ++c)
				{
					for (int r = selection.Top; r < selection.Bottom; ++r)
					{
						PatternCell pc = channels[c][r] as PatternCell;
						if (pc != null && pc.IsolatedVolume)
							pc.ClearVolume();
					}
				}
			}
		}

        public SpeedSetting GetSpeedUpdate(int row)
        {
			lock (CellGrid.DataLock)
			{
				return _speedSettings[row];
			}
        }

		internal void SetInstrument(Rectangle selection, int inst)
		{
			lock (CellGrid.DataLock)
			{
				for (int c = selection.Left; c < selection.Right; ++c)
				{
					for (int r = selection.Top; r < selection.Bottom; ++r)
					{
						PatternCell pc = channels[c][r] as PatternCell;
						if (pc != null && pc.HasInstrument)
							pc.Instrument = inst;
					}
				}
			}
		}

		public override void Unpack(BinaryReader reader)
		{
			// Reset first, so an empty pattern (marker -1) or a short one leaves default cells in
			// every row that is not read.
			Init();

			int id = reader.ReadInt32();
			if (id == -1)
				return;

			int channelCount = reader.ReadInt32();
			int rows = reader.ReadInt32();

			if (channelCount != 6)
				throw new System.IO.FileLoadException("Incorrect number of channels in pattern!");

			// Rows beyond the 64 allocated would not fit. Fewer rows are accepted, and the
			// remaining rows keep their Init defaults.
			if (rows < 0 || rows > channels[0].Length)
				throw new System.IO.FileLoadException("Incorrect number of rows in pattern!");

			for (int j = 0; j <= 4; ++j)
			{
				for (int i = 0; i < rows; ++i)
				{
					channels[j][i] = new PatternCell();
					channels[j][i].Unpack(reader);
				}
			}
            for (int i = 0; i < rows; ++i)
            {
                // channels[5] is _speedSettings, so this fills the array that SpeedSettings
                // returns.
                channels[5][i] = new SpeedSetting();
				channels[5][i].Unpack(reader);
            }
		}

		public override void Pack(BinaryWriter writer)
		{
			if (IsEmpty)
			{
				writer.Write(-1);
				return;
			}

			writer.Write(1);
			// Given Init, these are always 6 and 64, which are the values Unpack checks.
			writer.Write(channels.Length);
			writer.Write(channels[0].Length);

			for (int i = 0; i < channels.Length; ++i)
			{
                foreach (DataCell pc in channels[i])
				{
					pc.Pack(writer);
				}
			}
		}

		public bool IsEmpty
		{
			get 
			{
				for (int i = 0; i < channels.Length; ++i)
				{
					// Uses the length of column 0 for every column, since Init gives all columns
					// that length.
					for (int j = 0; j < channels[0].Length; ++j)
					{
						if (!channels[i][j].IsEmpty)
							return false;
					}
				}
				return true;
			}
		}
		
	}
}

using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Synorix.NesTracker.Song
{
	/// <summary>
	/// Columns (channels) of DataCells that the Editor shows and edits. Rectangles are given in
	/// columns (X, Width) and rows (Y, Height). Every change locks DataLock, which the synth's
	/// thread shares while it reads the song.
	/// </summary>
	public abstract class CellGrid : IPackable
	{
		public static readonly object DataLock = new object();

		protected DataCell[][] channels;

		public int NumChannels
		{
			get { return channels.Length; }
		}

		public int Length
		{
			get { return channels[0].Length; }
		}

		public virtual int TotalWidth
		{
			get { return GetRowString(0).Length; }
		}

		/// <summary>
		/// Reads a one-column grid (the order list, an instrument): its row count, then its cells;
		/// rows past the count are emptied.
		/// </summary>
		public virtual void Unpack(BinaryReader reader)
		{
			int length = reader.ReadInt32();
			for (int i = 0; i < length; ++i)
			{
				DataCell cell = (DataCell)channels[0][0].Clone();
				cell.Unpack(reader);
				if (i < Length)
					channels[0][i] = cell;
			}
			for (int i = length; i < Length; ++i)
				channels[0][i].Init();
		}

		public virtual void Pack(BinaryWriter writer)
		{
			writer.Write(Length);
			foreach (DataCell cell in channels[0])
				cell.Pack(writer);
		}

		/// <summary>
		/// The text of a row: each cell followed by one separating space.
		/// </summary>
		public string GetRowString(int row)
		{
			lock (DataLock)
			{
				StringBuilder sb = new StringBuilder();
				for (int c = 0; c < channels.Length; ++c)
				{
					sb.Append(channels[c][row].ToString());
					sb.Append(' ');
				}
				return sb.ToString();
			}
		}

		public int[] GetSubCellWidths(int col)
		{
			return channels[col][0].SubCellWidths;
		}

		public bool Input(Keys k, int col, int row, int subCell)
		{
			lock (DataLock)
			{
				return channels[col][row].Input(subCell, k);
			}
		}

		/// <summary>
		/// Copies of the cells in the area, indexed [column][row]: the clipboard.
		/// </summary>
		public DataCell[][] GetPortion(Rectangle area)
		{
			lock (DataLock)
			{
				area = Clip(area);
				DataCell[][] portion = new DataCell[area.Width][];
				for (int c = 0; c < area.Width; ++c)
				{
					portion[c] = new DataCell[area.Height];
					for (int r = 0; r < area.Height; ++r)
						portion[c][r] = (DataCell)channels[area.X + c][area.Y + r].Clone();
				}
				return portion;
			}
		}

		public void Clear(Rectangle area)
		{
			lock (DataLock)
			{
				area = Clip(area);
				for (int c = area.Left; c < area.Right; ++c)
					for (int r = area.Top; r < area.Bottom; ++r)
						channels[c][r].Init();
			}
		}

		/// <summary>
		/// Pastes the portion with its top left at the point. Insert pushes the rows below down
		/// first; mix fills only empty cells; else the cells are overwritten. A column whose cells
		/// are of another kind than the portion's, and what falls past the grid, is left out.
		/// </summary>
		public void Paste(DataCell[][] portion, Point at, bool insert, bool mix)
		{
			if (portion == null)
				return;
			lock (DataLock)
			{
				for (int c = 0; c < portion.Length && at.X + c < NumChannels; ++c)
				{
					DataCell[] column = channels[at.X + c];
					if (portion[c].Length == 0 || column[0].GetType() != portion[c][0].GetType())
						continue;
					if (insert)
						for (int r = Length - 1; r >= at.Y + portion[c].Length; --r)
							column[r] = column[r - portion[c].Length];
					for (int r = 0; r < portion[c].Length && at.Y + r < Length; ++r)
					{
						if (!mix || column[at.Y + r].IsEmpty)
							column[at.Y + r] = (DataCell)portion[c][r].Clone();
					}
				}
			}
		}

		/// <summary>
		/// Each column's values slide evenly from the area's first row to its last, where both
		/// hold a value.
		/// </summary>
		public void InterpolateValues(Rectangle area)
		{
			lock (DataLock)
			{
				area = Clip(area);
				for (int c = area.Left; c < area.Right; ++c)
				{
					DataCell first = channels[c][area.Top];
					DataCell last = channels[c][area.Bottom - 1];
					if (area.Height < 3 || first.IsEmpty || last.IsEmpty)
						continue;
					int from = first.GenericValue;
					int to = last.GenericValue;
					for (int r = 1; r < area.Height - 1; ++r)
						channels[c][area.Top + r].GenericValue = from + (to - from) * r / (area.Height - 1);
				}
			}
		}

		public virtual void IncrementValues(Rectangle area, int amount)
		{
			lock (DataLock)
			{
				area = Clip(area);
				for (int c = area.Left; c < area.Right; ++c)
					for (int r = area.Top; r < area.Bottom; ++r)
						if (!channels[c][r].IsEmpty)
							channels[c][r].GenericValue += amount;
			}
		}

		/// <summary>
		/// Spreads the area to twice its length: each row is followed by an empty one.
		/// </summary>
		public void Stretch(Rectangle area)
		{
			lock (DataLock)
			{
				area = Clip(area);
				DataCell[][] portion = GetPortion(area);
				for (int c = 0; c < portion.Length; ++c)
				{
					for (int r = 0; r < portion[c].Length * 2 && area.Top + r < Length; ++r)
					{
						DataCell cell = (DataCell)portion[c][r / 2].Clone();
						if (r % 2 == 1)
							cell.Init();
						channels[area.X + c][area.Top + r] = cell;
					}
				}
			}
		}

		/// <summary>
		/// Keeps every other row of the area, closed up to half its length; the rest is emptied.
		/// </summary>
		public void Shrink(Rectangle area)
		{
			lock (DataLock)
			{
				area = Clip(area);
				for (int c = area.Left; c < area.Right; ++c)
				{
					for (int r = 0; r < area.Height; ++r)
					{
						if (r * 2 < area.Height)
							channels[c][area.Top + r] = channels[c][area.Top + r * 2];
						else
						{
							channels[c][area.Top + r] = (DataCell)channels[c][area.Top + r].Clone();
							channels[c][area.Top + r].Init();
						}
					}
				}
			}
		}

		/// <summary>
		/// Pushes the column down one row from the given row, which becomes empty; the last row
		/// falls off.
		/// </summary>
		public void InsertRow(int col, int row)
		{
			lock (DataLock)
			{
				DataCell[] column = channels[col];
				DataCell last = column[column.Length - 1];
				Array.Copy(column, row, column, row + 1, column.Length - row - 1);
				last.Init();
				column[row] = last;
			}
		}

		/// <summary>
		/// Pulls the column up one row over the given row; the last row becomes empty.
		/// </summary>
		public void DeleteRow(int col, int row)
		{
			lock (DataLock)
			{
				DataCell[] column = channels[col];
				DataCell removed = column[row];
				Array.Copy(column, row + 1, column, row, column.Length - row - 1);
				removed.Init();
				column[column.Length - 1] = removed;
			}
		}

		private Rectangle Clip(Rectangle area)
		{
			return Rectangle.Intersect(area, new Rectangle(0, 0, NumChannels, Length));
		}
	}
}

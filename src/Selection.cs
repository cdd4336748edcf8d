/*
 * Tracks a rectangle of grid cells, with X as channel and Y as row, whose edges are inclusive.
 * SetBeginning moves the top-left corner while keeping the far edges, and SetEnd moves the right
 * and bottom edges; the channel and bar helpers toggle to a wider range on a repeated call.
 */
using System.Drawing;
using Synorix.NesTracker.Song;

namespace Synorix.NesTracker
{
	internal class Selection
	{
		private Rectangle _selection;

		private Editor _editor;
		public Selection(Editor editor)
		{
			_editor = editor;
		}

		public void SelectChannel(int chan)
		{
			// A second call on a channel that is already fully selected widens the selection to
			// every channel.
			if (_selection == new Rectangle(chan, 0, 1, Data.Length))
			{
				_selection = new Rectangle(0, 0, Data.NumChannels, Data.Length);
			}
			else
			{
				_selection = new Rectangle(chan, 0, 1, Data.Length);
			}
		}

		public void SelectNextBar(int x, int y, int barLength)
		{
			Rectangle wratch = _selection;
			SetTop(y);

			_selection.X = x;
			_selection.Width = 1;
			_selection.Height = barLength;

			// Repeating the same bar selection leaves the rectangle unchanged, so the height grows
			// to cover the rest of the song and is then clipped below.
			if (_selection == wratch)
				_selection.Height = 1000; // some random bignum to force-select the rest of the song

			// clip
			if (_selection.Bottom >= _editor.Data.Length)
			{
				_selection.Height = _editor.Data.Length - _selection.Y;
			}
		}

		public void SetBeginning(int x, int y)
		{
			SetLeft(x);
			SetTop(y);
		}

		public void SetEnd(int x, int y)
		{
			SetRight(x);
			SetBottom(y);
		}

		public void Clear()
		{
			_selection.Width = _selection.Height = 0;
		}

		public Rectangle Area
		{
			get { return _selection; }
		}

		private void SetTop(int newtop)
		{
			// Keeps the bottom edge fixed: with Y=4 and Height=3 (rows 4-6), newtop 2 gives Height
			// 5, covering rows 2-6. A top past the bottom collapses the selection to one row.
			_selection.Height = _selection.Y - newtop + _selection.Height;
			_selection.Y = newtop;
			if (_selection.Height <= 0)
				_selection.Height = 1;
		}

		private void SetLeft(int newleft)
		{
			_selection.Width = _selection.X - newleft + _selection.Width;
			_selection.X = newleft;
			if (_selection.Width <= 0)
				_selection.Width = 1;
		}

		private void SetRight(int newright)
		{
			_selection.Width = newright - _selection.X + 1; // these must be inclusive
			if (_selection.Width <= 0)
			{
				_selection.Width = 1;
				_selection.X = newright;
			}
		}

		public void SetBottom(int newbottom)
		{
			_selection.Height = newbottom - _selection.Y + 1;
			if (_selection.Height <= 0)
			{
				_selection.Height = 1;
				_selection.Y = newbottom;
			}
		}

		private Synorix.NesTracker.Song.CellGrid Data
		{
			get { return _editor.Data; }
		}
	}
}

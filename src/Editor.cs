/*
 * Implements a keyboard-driven grid editor control that draws a CellGrid's rows as monospaced
 * text, with a cursor, a selection and a play line on top. Key presses pass first through
 * ProcessCmdKey, which handles Alt/Ctrl selection, clipboard and value commands. They then reach
 * OnKeyDown, which applies insert/delete, passes plain keys to the grid's Input, moves the cursor
 * and scrolls. All drawing goes to an offscreen bitmap in DrawBackBuffer, and OnPaint only copies
 * that bitmap at a vertical offset. Cell geometry is measured once from row 0's text in
 * SetupFontMetrics, so every row is laid out like row 0.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Diagnostics;
using System.ComponentModel;

using Synorix.NesTracker.Song;

namespace Synorix.NesTracker
{
	internal class Editor : System.Windows.Forms.Control
	{
		private const int MaxChar = 128;
	
		/// <summary>
		/// Only Y is used: it is the first visible row index, set by ScrollToCursor and read as a
		/// row offset in OnPaint.
		/// </summary>
		private Point scroll = new Point();
		protected Point Scroll { get { return scroll; } }

		/// <summary>
		/// Set once a Shift movement has anchored one selection corner, so that later Shift moves
		/// only drag the other corner. It is cleared when Shift is released, in OnKeyUp.
		/// </summary>
		private bool selectionPenDown = false;
	
		#region key handling

		/// <summary>
		/// Returning true for every key means arrows, Tab and similar keys reach OnKeyDown instead
		/// of being used for focus navigation.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			// always intercept arrow keys
			return true;
		}

		/// <summary>
		/// Characters are taken too, so under Mono a letter that is a menu mnemonic (F, O, H)
		/// reaches the editor and does not open the menu; Alt with the letter still does.
		/// </summary>
		protected override bool IsInputChar(char charCode)
		{
			return true;
		}
	
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// don't allow key presses while scrolling with cursor
			if (ScrollWithCursor) return;
		
			DoKeyEditing(e.KeyData);

			// Only unmodified keys are offered to the grid as cell input. When Input reports that
			// it took the key, the cursor moves down one row before the movement keys and the
			// bounds checks run.
			if ((e.KeyData & (Keys.Shift|Keys.Control|Keys.Alt)) == 0)
				if (Data.Input(e.KeyData, CursorColumn, CursorRow, SubCellPosition))
					cursorPos.Y++;


			// Movement runs after editing, so a cursor advance from input is also clamped by
			// CheckCursorBounds and then scrolled into view.
			DoMovementKeyEntry(e.KeyData);
			ScrollToCursor();

			// The backbuffer must be redrawn before Refresh, since OnPaint only copies it.
			DrawBackBuffer();
			Refresh();
		}
		/// <summary>
		/// Runs before OnKeyDown. Alt commands are handled here and then repainted by calling
		/// OnKeyDown with the same keys. Because those keys carry a modifier, OnKeyDown skips cell
		/// input and the movement switch matches nothing, so only the clamp, the scroll and the
		/// redraw take effect.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			bool callOnKeyDown = false;

			switch (keyData)
			{
				#region selection commands
				case (Keys.L|Keys.Alt):
					_selection.SelectChannel(CursorColumn);
					callOnKeyDown = true;
					break;
				case (Keys.U|Keys.Alt):
					_selection.Clear();
					callOnKeyDown = true;
					break;
				case (Keys.B|Keys.Alt):
					_selection.SetBeginning(CursorColumn, CursorRow);
					callOnKeyDown = true;
					break;
				case (Keys.E|Keys.Alt):
					_selection.SetEnd(CursorColumn, CursorRow);
					callOnKeyDown = true;
					break;
				case (Keys.D|Keys.Alt):
					_selection.SelectNextBar(CursorColumn, CursorRow, rowHighlightMajor);
					callOnKeyDown = true;
					break;
				#endregion

				#region clipboard commands
				case (Keys.C|Keys.Control):
				case (Keys.C|Keys.Alt):
					_clipBoard = Data.GetPortion(_selection.Area);
					callOnKeyDown = true;
					break;
				case (Keys.X|Keys.Control):
				case (Keys.X|Keys.Alt):
					_clipBoard = Data.GetPortion(_selection.Area);
					Data.Clear(_selection.Area);
					callOnKeyDown = true;
					break;
				// Clears the selection without copying it, unlike cut.
				case (Keys.Z|Keys.Alt):
					Data.Clear(_selection.Area);
					callOnKeyDown = true;
					break;
				case (Keys.O|Keys.Alt):
					Data.Paste(_clipBoard, cursorPos, false, false);
					callOnKeyDown = true;
					break;
				case (Keys.V|Keys.Control):
				case (Keys.P|Keys.Alt):
					Data.Paste(_clipBoard, cursorPos, true, false);
					callOnKeyDown = true;
					break;
				case (Keys.M|Keys.Alt):
					Data.Paste(_clipBoard, cursorPos, false, true);
					callOnKeyDown = true;
					break;
				#endregion
				#region 'shortcut' commands
				case (Keys.K|Keys.Alt):
					Data.InterpolateValues(SelectionArea);
					callOnKeyDown = true;
					break;
				case (Keys.I|Keys.Alt):
					Data.IncrementValues(SelectionArea, 1);
					callOnKeyDown = true;
					break;
				case (Keys.J|Keys.Alt):
					Data.IncrementValues(SelectionArea, -1);
					callOnKeyDown = true;
					break;
				case (Keys.F|Keys.Alt):
					Data.Stretch(SelectionArea);
					callOnKeyDown = true;
					break;
				case (Keys.G|Keys.Alt):
					Data.Shrink(SelectionArea);
					callOnKeyDown = true;
					break;
				#endregion
				#region don't handle
				case (Keys.W|Keys.Control):
				case (Keys.H|Keys.Alt):
				case (Keys.N|Keys.Alt):
				case (Keys.Q|Keys.Alt):
				case (Keys.R|Keys.Alt):
				case (Keys.S|Keys.Alt):
				case (Keys.T|Keys.Alt):
				case (Keys.V|Keys.Alt):
				case (Keys.W|Keys.Alt):
				case (Keys.Y|Keys.Alt):
					// don't handle these - these are processed when invoking the menu commands
					break;
					#endregion
			}


			// Ctrl combinations set the flag but are not Alt, so they go to the base handler like
			// any other key and get their repaint from the regular KeyDown when the base does not
			// consume them.
			if (callOnKeyDown && ((keyData & Keys.Alt) == Keys.Alt))
			{
				// fake a KeyDown event to repaint the control
				OnKeyDown(new KeyEventArgs(keyData));
				return true;
			}
			else
			{
				// handles Alt and F10 combinations
				return base.ProcessCmdKey(ref msg, keyData);
			}
	
		}


		/// <summary>
		/// Virtual so a derived editor can add keys. Insert and Delete act only on the cursor's
		/// column and row.
		/// </summary>
		protected virtual void DoKeyEditing(Keys k)
		{
			switch(k)
			{
				case Keys.Insert:
					Data.InsertRow(CursorColumn, CursorRow);
					break;
				case Keys.Delete:
					Data.DeleteRow(CursorColumn, CursorRow);
					break;
			}
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			if (e.KeyData == Keys.ShiftKey)
			selectionPenDown = false;
		
			base.OnKeyUp (e);
		}

		/// <summary>
		/// Moves the cursor for navigation keys and carries sub-cell overflow into the neighbouring
		/// column, then clamps. With Shift held, it also extends the selection between the old and
		/// new positions.
		/// </summary>
		private void DoMovementKeyEntry(Keys k)
		{
			Point moveFrom = cursorPos;
			bool selecting = (k & Keys.Shift) == Keys.Shift;
		
			switch(k & ~Keys.Shift)
			{
				case Keys.Up:
					cursorPos.Y--;
					break;
				case Keys.Down:
					cursorPos.Y++;
					break;
				// Plain Left/Right step between the sub-cells of one cell; with Shift they jump
				// whole columns instead.
				case Keys.Left:
					if (selecting)
						cursorPos.X--;
					else
						subCellPos--;
					break;
				case Keys.Right:
					if (selecting)
						cursorPos.X++;
					else
						subCellPos++;
					break;
				case Keys.PageUp:
					cursorPos.Y -= rowHighlightMajor;
					break;
				case Keys.PageDown:
					cursorPos.Y += rowHighlightMajor;
					break;
				case Keys.Tab:
					if (selecting)
						cursorPos.X--;
					else
						cursorPos.X++;
					break;
				case Keys.Home:
					// Home pressed when already at column 0, sub-cell 0 also jumps to the first
					// row. End likewise jumps to the last row once the cursor is on the last
					// column.
					if (cursorPos.X == 0 && subCellPos == 0)
					cursorPos.Y = 0;

					cursorPos.X = 0;
					subCellPos = 0;
					break;
				case Keys.End:
					if (cursorPos.X == Data.NumChannels-1)
					cursorPos.Y = Data.Length-1;
				
					cursorPos.X = Data.NumChannels-1;
					subCellPos = 0;
					break;
			}
		
			// if tabbing, discard entering subcells
			if ((k ^ Keys.Tab) == 0)
				subCellPos = 0;


			// Sub-cell overflow wraps into the adjacent column. Example with _maxSubCell 3: at
			// column 2, sub-cell 0, Left gives -1, so the cursor goes to column 1, sub-cell 3. At
			// column 0 the column becomes -1 and the sub-cell stays -1; CheckCursorBounds then
			// clamps both to 0.
			if (subCellPos < 0)
			{
				cursorPos.X--;
				if (cursorPos.X >= 0)
				subCellPos = _maxSubCell;
			}
			else if (subCellPos > _maxSubCell)
			{
				cursorPos.X++;
				if (cursorPos.X < Data.NumChannels)
				subCellPos = 0;
			}

			CheckCursorBounds();
		

			// Shift+Tab moves the cursor but never changes the selection. Moving right or down
			// anchors the start at the old position and drags the end. Moving left or up anchors
			// the end and drags the start.
			if (selecting && ((k & Keys.Tab) != Keys.Tab))
			{
				if (cursorPos.X > moveFrom.X || cursorPos.Y > moveFrom.Y)
				{
					if (!selectionPenDown)
						Selection.SetBeginning(moveFrom.X, moveFrom.Y);

					Selection.SetEnd(cursorPos.X, cursorPos.Y);
					selectionPenDown = true;
				}
				else if (cursorPos.X < moveFrom.X || cursorPos.Y < moveFrom.Y)
				{
					if (!selectionPenDown)
						Selection.SetEnd(moveFrom.X, moveFrom.Y);

					Selection.SetBeginning(cursorPos.X, cursorPos.Y);
					selectionPenDown = true;
				}
			}
		}

		/// <summary>
		/// Scrolls only as far as needed. Example: Height 200 and CharHeight 16 give 12 rows, minus
		/// one, so 11. With scroll.Y 0 the bottom row is 11, so a cursor on row 14 sets scroll.Y to
		/// 3.
		/// </summary>
		private void ScrollToCursor()
		{
			int rows = (int)((float)Height/CharHeight) - 1;
		
			int bottom = scroll.Y + rows;

			if (cursorPos.Y > bottom)
				scroll.Y += cursorPos.Y - bottom;

			if (cursorPos.Y < scroll.Y)
				scroll.Y = cursorPos.Y;
		}

		/// <summary>
		/// Assumes at least one channel and one row, since the upper clamps set NumChannels-1 and
		/// Length-1.
		/// </summary>
		private void CheckCursorBounds()
		{
			if (cursorPos.X < 0) cursorPos.X = 0;
			if (cursorPos.Y < 0) cursorPos.Y = 0;

			if (cursorPos.X >= Data.NumChannels)
				cursorPos.X = Data.NumChannels-1;

			if (cursorPos.Y >= Data.Length)
				cursorPos.Y = Data.Length-1;

			if (subCellPos > _maxSubCell)
				subCellPos = _maxSubCell;

			if (subCellPos < 0)
				subCellPos = 0;
		}

		#endregion

		/// <summary>
		/// Skips the redraw when the position is unchanged. A negative position leaves the play
		/// line undrawn, because DrawBackBuffer draws it only for 0 or more.
		/// </summary>
		public void ShowPlayCursor(int position)
		{
			if (position == _playPosition)
				return;

			_playPosition = position;

			DrawBackBuffer();
			Refresh();
		}

		#region formatting

		/// <summary>
		/// Measures the full width and height of row 0 with a three-character row-number prefix,
		/// matching the format DrawCellText uses.
		/// </summary>
		RectangleF GetDisplayArea()
		{
			CreateGraphics().Dispose();
		
			string initString = "00 " + Data.GetRowString(0);
			return MeasureDisplayStringArea(initString, 0, initString.Length);
		}

		void SetupFontMetrics()
		{
			ForeColor = SystemColors.ControlText;
			BackColor = SystemColors.Control;
			// The explicit call makes sure the pens and brushes exist even when the assignments
			// above did not change the colours.
			OnForeColorChanged(new EventArgs());

			string initString = "00 " + Data.GetRowString(0);
			RectangleF displayArea = GetDisplayArea();

			CharHeight = displayArea.Height;
			CellWidth = 0;
			subCellRects = new RectangleF[Data.GetSubCellWidths(0).Length];

			// Sub-cell rectangles start after the three prefix characters and follow each other by
			// character width: widths 3, 2, 2 give ranges starting at 3, 6 and 8. CellWidth is
			// their summed width plus one measured character, so column n starts n cell widths
			// from the first sub-cell.
			int charOffset = 3;
			for(int i=0;i<subCellRects.Length;++i)
			{
				int charWidth = Data.GetSubCellWidths(0)[i];
				subCellRects[i] = MeasureDisplayStringArea(initString, charOffset, charWidth);
				charOffset += charWidth;
				CellWidth += subCellRects[i].Width;
			}
			CellWidth += MeasureDisplayStringArea("*", 0, 1).Width;
		}

		/// <summary>
		/// Measures where characters begin to begin+length-1 fall when the text is drawn in the
		/// control's font. The 1000 by 1000 layout box only needs to be larger than one row.
		/// </summary>
		RectangleF MeasureDisplayStringArea(string text, int begin, int length)
		{
			Graphics gfx = CreateGraphics();
			RectangleF layoutRect = new RectangleF(0, 0, 1000, 1000);
		
			StringFormat format = new StringFormat();
			format.SetMeasurableCharacterRanges(new CharacterRange[] {new CharacterRange(begin,length)} );
			Region[] regions = gfx.MeasureCharacterRanges(text, Font, layoutRect, format);

			RectangleF bounds = regions[0].GetBounds(gfx);
			regions[0].Dispose();
			format.Dispose();
			gfx.Dispose();
			return bounds;
		}

		#endregion

		#region rendering

		/// <summary>
		/// Translucent fills, at alpha 64 or 96 out of 255, so the text stays readable under the
		/// cursor, the selection and the unfocused tint.
		/// </summary>
		private readonly SolidBrush _cursorBrush = new SolidBrush( Color.FromArgb(64, 0, 0, 255) );
		private readonly SolidBrush selectionBrush = new SolidBrush( Color.FromArgb(64, 255, 0, 255) );
		private readonly SolidBrush _unfocusedBrush = new SolidBrush( Color.FromArgb(96, 64, 64, 64) );

		internal int RowHighlightMinor
		{
			set
			{
				rowHighlightMinor = value;
				DrawBackBuffer();
				Refresh();
			}
		}
		/// <summary>
		/// Also the PageUp/PageDown step and the bar size used by Alt+D.
		/// </summary>
		internal int RowHighlightMajor
		{
			set
			{
				rowHighlightMajor = value;
				DrawBackBuffer();
				Refresh();
			}
		}

		protected int rowHighlightMajor = 16;
		protected int rowHighlightMinor = 4;
	
		/// <summary>
		/// With ScrollWithCursor the play row is pinned ten rows from the top, so play position 30
		/// gives a start of -20 rows. Otherwise the buffer is shifted up by scroll.Y rows.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (backbuffer == null)
				return;
		
			Graphics gfx = e.Graphics;
		
			int paintStartY = ScrollWithCursor ? 10 - _playPosition : -scroll.Y;

			gfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
			gfx.DrawImage(backbuffer, 0, paintStartY*CharHeight, _backbufferWidth, _backbufferHeight);
		}
	
	
		/// <summary>
		/// Order matters: text and row tints come first, then the selection, then the cursor or the
		/// gray tint, and the play line last so it lies over everything.
		/// </summary>
		private void DrawBackBuffer()
		{
			if (backbuffer == null) return;
		
			Graphics gfx = Graphics.FromImage(backbuffer);
		
			gfx.Clear(BackColor);
		
			DrawCellText(gfx);
			DrawSelection(gfx);
		
			if (Focused)
				DrawCursor(gfx);
			else
				// fill to gray tint
				gfx.FillRectangle(_unfocusedBrush, 0, 0, backbuffer.Width, backbuffer.Height);

			if (_playPosition >= 0)
				DrawPlayCursor(gfx);

		
			gfx.Dispose();
		}
	
		private void DrawCellText(Graphics gfx)
		{
			for(int r=0;r<Data.Length;++r)
			{
				string text = string.Format("{0:d2} ", r) + Data.GetRowString(r);
			
				DrawString(text, r, 0, gfx);

				// Major is tested first, so a row matching both uses only the major tint. With 16
				// and 4, rows 0 and 16 are major and rows 4, 8 and 12 are minor.
				if ((r % rowHighlightMajor) == 0)
					gfx.FillRectangle(_rowMajorBrush, 
						new RectangleF(0, r*CharHeight + subCellRects[0].Y, _backbufferWidth, CharHeight)
						);
				else if ((r % rowHighlightMinor) == 0)
					gfx.FillRectangle(_rowMinorBrush, 
						new RectangleF(0, r*CharHeight + subCellRects[0].Y, _backbufferWidth, CharHeight)
						);
			}
		}

		private void DrawString(string s, int row, int col, Graphics gfx)
		{
			PointF loc = new PointF(0, row*CharHeight);
			gfx.DrawString(s, Font, _textBrush, loc);
		}
	
		private SolidBrush _rowMajorBrush;
		private SolidBrush _rowMinorBrush;
		private SolidBrush _textBrush;
		private Pen _cursorPen;

		/// <summary>
		/// Disposes the previous set before creating new ones; the null test on the pen covers the
		/// first call, when none exist yet. Row tints reuse the text colour at alpha 48 and 24.
		/// </summary>
		protected override void OnForeColorChanged(EventArgs e)
		{
			if (_cursorPen != null)
			{
				_cursorPen.Dispose();
				_textBrush.Dispose();
				_rowMajorBrush.Dispose();
				_rowMinorBrush.Dispose();
			}
			_cursorPen = new Pen(ForeColor);
			_textBrush = new SolidBrush(ForeColor);
			_rowMajorBrush = new SolidBrush( Color.FromArgb(48, ForeColor.R, ForeColor.G, ForeColor.B) );
			_rowMinorBrush =  new SolidBrush( Color.FromArgb(24, ForeColor.R, ForeColor.G, ForeColor.B) );
			base.OnForeColorChanged(e);
		}

		private void DrawCursor(Graphics gfx)
		{
			// In column 5 the first sub-cell rectangle is used whatever subCellPos holds.
			int subCell = cursorPos.X == 5 ? 0 : subCellPos;
			RectangleF rect = subCellRects[subCell];
		
			rect.Y += cursorPos.Y*CharHeight;
			rect.X += cursorPos.X*CellWidth;
		
			gfx.FillRectangle(_cursorBrush, rect.X, rect.Y, rect.Width, rect.Height);
			gfx.DrawRectangle(_cursorPen, rect.X, rect.Y, rect.Width, rect.Height);

		}

		private void DrawSelection(Graphics gfx)
		{
			// The selection is kept in cells. It is scaled by CellWidth and CharHeight and offset
			// by the first sub-cell's position.
			gfx.FillRectangle(selectionBrush, 
				new RectangleF(
				subCellRects[0].Left + CellWidth*SelectionArea.X,
				SelectionArea.Y*CharHeight + subCellRects[0].Y,
				SelectionArea.Width*CellWidth,
				SelectionArea.Height*CharHeight));
		}

		private void DrawPlayCursor(Graphics gfx)
		{
			PointF start = new PointF(0, _playPosition*CharHeight);
			PointF stop = new PointF(_backbufferWidth, _playPosition*CharHeight);

			gfx.DrawLine(Pens.Red, start, stop);
		}

		#endregion

		#region accessors

		public Point CursorPosition { get { return cursorPos; } }
		protected Selection Selection { get { return _selection;} }
	
		#endregion

		#region construction

		/// <summary>
		/// The font must be set before SetupFontMetrics, which measures with it. No backbuffer is
		/// made here; the Data setter creates it.
		/// </summary>
		internal Editor(int maxSubCell, CellGrid data)
		{
			Font = new Font("Courier New", 14.0f, GraphicsUnit.Pixel);
	
			Trace.Assert(data != null);
		
			_cellGrid = data;
			_maxSubCell = maxSubCell;
			_selection = new Selection(this);
			
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);

			SetupFontMetrics();
		}

		#endregion

		#region cell parsing


		protected int SubCellPosition { get { return subCellPos; } }
		protected int subCellPos;
		private readonly int _maxSubCell;

		private Point cursorPos = new System.Drawing.Point();


		public int CursorRow { get { return cursorPos.Y; } }
		public int CursorColumn { get { return cursorPos.X; } }

	
	
		#endregion

		#region member access

		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]
		public CellGrid Data
		{
			get { return _cellGrid; }
			// Assigning the same grid does nothing. A new grid disposes the old bitmap and sizes a
			// new one to one measured row wide and one row height per grid row tall, each plus 8
			// pixels.
			set
			{
				if (_cellGrid == value)
					return;

				_cellGrid = value;

				Trace.Assert(_cellGrid != null);

				RectangleF r = GetDisplayArea();
				
				_backbufferWidth = (int)r.Width + 8;
				_backbufferHeight = (int)(r.Height*Data.Length) + 8;
				if (backbuffer != null) backbuffer.Dispose();
				backbuffer = new Bitmap(_backbufferWidth, _backbufferHeight, PixelFormat.Format32bppPArgb);
				
				DrawBackBuffer();
				Refresh();
			}
		}
		#endregion

		#region locals
		/// <summary>
		/// When true, keyboard input is ignored and painting follows the play position instead of
		/// the scroll.
		/// </summary>
		public bool ScrollWithCursor = false;

		private Bitmap backbuffer = null;
		private int _backbufferWidth = 0;
		private int _backbufferHeight = 0;
		private float CharHeight = 10.0f;
		private float CellWidth = 10.0f;

		private int _playPosition = -1;
	
		private RectangleF[] subCellRects;

		private Selection _selection;
		protected CellGrid _cellGrid;
		#endregion

		#region form-level message handling
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
		}

	
		/// <summary>
		/// Focus changes force a redraw because DrawBackBuffer picks between the cursor and the
		/// gray tint by Focused.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			DrawBackBuffer();
			Refresh();

			base.OnGotFocus (e);
		}
	
		protected override void OnLostFocus(EventArgs e)
		{
			DrawBackBuffer();
			Refresh();

			base.OnLostFocus (e);
		}

		/// <summary>
		/// Clicking gives the control focus, which redraws it without the gray tint.
		/// </summary>
		protected override void OnClick(EventArgs e)
		{
			Focus();
			base.OnClick (e);
		}
		#endregion


		#region clipboard
		/// <summary>
		/// Cells copied by copy or cut. It is null until the first copy and is passed to Paste
		/// unchanged.
		/// </summary>
		Song.DataCell[][] _clipBoard;
	
		#endregion

		#region selection

		protected Rectangle SelectionArea { get { return _selection.Area; } }

		#endregion
	}
}

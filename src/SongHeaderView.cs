/*
 * Lays out six labelled rows, three text boxes and three number boxes, and ties them to a
 * ProjectHeader. Setting Header copies its values into the controls and then raises both highlight
 * events. After that, any control edit copies all six values back into the header. Each highlight
 * event is also raised when its own number box changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Synorix.NesTracker.Song;

namespace Synorix.NesTracker
{
	/// <summary>
	/// Edits the song's header: name, composer, copyright, initial speed and the row highlights.
	/// Every edit is written straight into the ProjectHeader that was set.
	/// </summary>
	internal class SongHeaderView : UserControl
	{
		private TextBox txtSongName;
		private TextBox txtComposer;
		private TextBox txtCopyright;
		private NumericUpDown numSpeed;
		private NumericUpDown numRowMajor;
		private NumericUpDown numRowMinor;

		public event EventHandler RowMajorChanged;
		public event EventHandler RowMinorChanged;

		private ProjectHeader _header;
		/// <summary>
		/// This is set while the Header setter fills the controls. Each fill raises Field_Changed,
		/// which would otherwise copy the controls not yet loaded back over the new header.
		/// </summary>
		private bool filling;

		public SongHeaderView()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.txtSongName = AddTextBox("Song name", 0, Constants.MaxLengthSongName);
			this.txtComposer = AddTextBox("Composer", 1, Constants.MaxLengthComposerName);
			this.txtCopyright = AddTextBox("Copyright", 2, Constants.MaxLengthCopyright);
			this.numSpeed = AddNumber("Speed", 3, Constants.MaxSongSpeed);
			this.numRowMajor = AddNumber("Row major", 4, Constants.MaxRowHighlightMajor);
			this.numRowMinor = AddNumber("Row minor", 5, Constants.MaxRowHighlightMinor);
			this.Size = new Size(314, 218);
		}

		private void AddLabel(string text, int row)
		{
			Label label = new Label();
			label.AutoSize = true;
			// Rows sit 30 pixels apart, and each label sits 3 pixels lower than its field, so row
			// 3 puts the label at 101 and the field at 98.
			label.Location = new Point(6, 11 + row * 30);
			label.Text = text;
			this.Controls.Add(label);
		}

		private TextBox AddTextBox(string text, int row, int maxLength)
		{
			AddLabel(text, row);
			TextBox box = new TextBox();
			box.Location = new Point(106, 8 + row * 30);
			box.Size = new Size(196, 22);
			box.MaxLength = maxLength;
			box.TextChanged += new EventHandler(Field_Changed);
			this.Controls.Add(box);
			return box;
		}

		private NumericUpDown AddNumber(string text, int row, int max)
		{
			AddLabel(text, row);
			NumericUpDown number = new NumericUpDown();
			number.Location = new Point(106, 8 + row * 30);
			number.Size = new Size(60, 22);
			// Every number starts at 1, and the maximum comes from the Constants value passed in.
			number.Minimum = 1;
			number.Maximum = max;
			number.ValueChanged += new EventHandler(Field_Changed);
			this.Controls.Add(number);
			return number;
		}

		/// <summary>
		/// The header being edited; setting it shows its values and raises both highlight events.
		/// </summary>
		public ProjectHeader Header
		{
			get { return _header; }
			set
			{
				_header = value;
				filling = true;
				txtSongName.Text = value.SongName;
				txtComposer.Text = value.ComposerName;
				txtCopyright.Text = value.Copyright;
				SetNumber(numSpeed, value.InitialSpeed);
				SetNumber(numRowMajor, value.RowHighlightMajor);
				SetNumber(numRowMinor, value.RowHighlightMinor);
				filling = false;
				// A new header brings its own row highlights.
				if (RowMajorChanged != null)
				{
					RowMajorChanged(this, EventArgs.Empty);
				}
				if (RowMinorChanged != null)
				{
					RowMinorChanged(this, EventArgs.Empty);
				}
			}
		}

		private static void SetNumber(NumericUpDown number, int value)
		{
			// The value is clamped into the box's range because NumericUpDown throws on a value
			// outside it. A header speed of 0 shows as 1 and is stored as 1 at the next edit.
			number.Value = Math.Max(number.Minimum, Math.Min(number.Maximum, value));
		}

		private void Field_Changed(object sender, EventArgs e)
		{
			if (filling || _header == null)
			{
				return;
			}
			_header.SongName = txtSongName.Text;
			_header.ComposerName = txtComposer.Text;
			_header.Copyright = txtCopyright.Text;
			_header.InitialSpeed = (int)numSpeed.Value;
			_header.RowHighlightMajor = (int)numRowMajor.Value;
			_header.RowHighlightMinor = (int)numRowMinor.Value;
			if (sender == numRowMajor && RowMajorChanged != null)
			{
				RowMajorChanged(this, EventArgs.Empty);
			}
			if (sender == numRowMinor && RowMinorChanged != null)
			{
				RowMinorChanged(this, EventArgs.Empty);
			}
		}
	}
}

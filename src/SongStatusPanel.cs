using System;
using System.Drawing;
using System.Windows.Forms;

namespace Synorix.NesTracker
{
	/// <summary>
	/// Shows the pattern being edited, the base octave and, while playing, where playback is.
	/// Also holds the output gain and the loop switch.
	/// </summary>
	internal class SongStatusPanel : UserControl
	{
		private Label lblEditing;
		private Label lblOctave;
		private Label lblRow;
		private Label lblOrder;
		private Label lblPattern;
		private Label lblSpeed;
		private Label lblGain;
		private NumericUpDown numGain;
		private CheckBox chkLoop;

		public SongStatusPanel()
		{
			InitializeComponent();
			DisablePlaybackData();
			// Hooked only now: the handlers reach the synth, which does not exist yet while the
			// form is being built.
			this.numGain.ValueChanged += new EventHandler(this.numGain_ValueChanged);
			this.chkLoop.CheckedChanged += new EventHandler(this.chkLoop_CheckedChanged);
		}

		private void InitializeComponent()
		{
			this.lblEditing = AddLabel(8, 8);
			this.lblOctave = AddLabel(8, 32);
			this.lblRow = AddLabel(200, 8);
			this.lblOrder = AddLabel(200, 32);
			this.lblPattern = AddLabel(380, 8);
			this.lblSpeed = AddLabel(380, 32);
			this.lblGain = AddLabel(8, 66);
			this.numGain = new NumericUpDown();
			this.chkLoop = new CheckBox();
			// 
			// lblGain
			// 
			this.lblGain.Text = "Gain";
			// 
			// numGain
			// 
			this.numGain.Location = new Point(60, 63);
			this.numGain.Minimum = 0;
			this.numGain.Maximum = 8;
			this.numGain.Value = 5;
			this.numGain.Size = new Size(50, 22);
			// 
			// chkLoop
			// 
			this.chkLoop.AutoSize = true;
			this.chkLoop.Checked = true;
			this.chkLoop.Location = new Point(200, 64);
			this.chkLoop.Text = "Loop";
			// 
			// SongStatusPanel
			// 
			this.Controls.Add(this.numGain);
			this.Controls.Add(this.chkLoop);
			this.Size = new Size(581, 100);
		}

		private Label AddLabel(int x, int y)
		{
			Label label = new Label();
			label.AutoSize = true;
			label.Location = new Point(x, y);
			this.Controls.Add(label);
			return label;
		}

		public int EditingPattern
		{
			set { lblEditing.Text = "Editing: " + value.ToString("d2"); }
		}

		public int BaseOctave
		{
			set { lblOctave.Text = "Octave:  " + value; }
		}

		public int PlayingRow
		{
			set { lblRow.Text = "Row:   " + value.ToString("d2"); }
		}

		public int PlayingOrder
		{
			set { lblOrder.Text = "Order: " + value.ToString("d2"); }
		}

		public int PlayingPattern
		{
			set { lblPattern.Text = "Pattern: " + value.ToString("d2"); }
		}

		public int PlayingSpeed
		{
			set { lblSpeed.Text = "Speed:   " + value; }
		}

		/// <summary>
		/// Blanks the playback fields when nothing is playing.
		/// </summary>
		public void DisablePlaybackData()
		{
			lblRow.Text = "Row:   --";
			lblOrder.Text = "Order: --";
			lblPattern.Text = "Pattern: --";
			lblSpeed.Text = "Speed:   --";
		}

		/// <summary>
		/// Hands the gain and loop shown here to the synth, as after a latency change.
		/// </summary>
		public void ApplySettings()
		{
			numGain_ValueChanged(this, EventArgs.Empty);
			chkLoop_CheckedChanged(this, EventArgs.Empty);
		}

		private void numGain_ValueChanged(object sender, EventArgs e)
		{
			NesTracker.SetGain((int)numGain.Value);
		}

		private void chkLoop_CheckedChanged(object sender, EventArgs e)
		{
			NesTracker.LoopPlayback = chkLoop.Checked;
		}
	}
}

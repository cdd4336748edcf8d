/*
 * Holds the instrument and sample arrays handed in by SetPrograms and SetSamples and edits them in
 * place. The instrument tab shows the current instrument in the Editor. The samples tab writes the
 * selected slot's loaded file, oversampling and loop back into the sample array, and reports each
 * change through SampleChanged with the slot number. Whenever the code itself moves a control, the
 * filling flag is set, so that control's change handler neither writes back nor recurses.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Synorix.NesTracker.Song;

namespace Synorix.NesTracker
{
	/// <summary>
	/// The instrument tab picks the current instrument (A-P) and edits its command list; the
	/// samples tab loads WAV files into the DMC slots and sets their oversampling and loop.
	/// </summary>
	internal class InstrumentPanel : UserControl
	{
		private TabControl tabControl1;
		private TabPage tabInstruments;
		private TabPage tabSamples;
		private ComboBox cmbInstrument;
		private Label lblInstrument;
		private Label lblHint;
		private Editor instrumentEditor;
		private ListBox lstSamples;
		private Button btnLoad;
		private Label lblOversampling;
		private NumericUpDown numOversampling;
		private CheckBox chkLoop;
		private OpenFileDialog openFileDialog1;

		// Assigned (not added to) by the form.
		public SampleEventHandler SampleChanged;

		private Instrument[] _instruments;
		private DmcSample[] _samples;
		private int _currentInstrument = -1;
		/// <summary>
		/// True while the code sets controls itself, and the change handlers return early then.
		/// </summary>
		private bool filling;

		public InstrumentPanel()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.tabControl1 = new TabControl();
			this.tabInstruments = new TabPage();
			this.tabSamples = new TabPage();
			this.lblInstrument = new Label();
			this.cmbInstrument = new ComboBox();
			this.lblHint = new Label();
			this.instrumentEditor = new Editor(1, new Instrument(null));
			this.lstSamples = new ListBox();
			this.btnLoad = new Button();
			this.lblOversampling = new Label();
			this.numOversampling = new NumericUpDown();
			this.chkLoop = new CheckBox();
			this.openFileDialog1 = new OpenFileDialog();
			this.tabControl1.SuspendLayout();
			this.tabInstruments.SuspendLayout();
			this.tabSamples.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabInstruments);
			this.tabControl1.Controls.Add(this.tabSamples);
			this.tabControl1.Dock = DockStyle.Fill;
			// 
			// tabInstruments
			// 
			this.tabInstruments.Controls.Add(this.lblInstrument);
			this.tabInstruments.Controls.Add(this.cmbInstrument);
			this.tabInstruments.Controls.Add(this.lblHint);
			this.tabInstruments.Controls.Add(this.instrumentEditor);
			this.tabInstruments.Text = "Instruments";
			// 
			// lblInstrument
			// 
			this.lblInstrument.AutoSize = true;
			this.lblInstrument.Location = new Point(6, 9);
			this.lblInstrument.Text = "Instrument";
			// 
			// cmbInstrument
			// 
			this.cmbInstrument.DropDownStyle = ComboBoxStyle.DropDownList;
			for (char c = 'A'; c < 'A' + Constants.InstrumentCount; ++c)
			{
				this.cmbInstrument.Items.Add(c.ToString());
			}
			this.cmbInstrument.Location = new Point(90, 6);
			this.cmbInstrument.Size = new Size(50, 21);
			this.cmbInstrument.SelectedIndexChanged += new EventHandler(this.cmbInstrument_SelectedIndexChanged);
			// 
			// lblHint
			// 
			this.lblHint.AutoSize = true;
			this.lblHint.Location = new Point(6, 34);
			this.lblHint.Text = "A-Z: command (again: next)  0-F: arg  .: clear";
			// 
			// instrumentEditor
			// 
			this.instrumentEditor.BackColor = Color.LemonChiffon;
			this.instrumentEditor.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.instrumentEditor.Location = new Point(6, 56);
			this.instrumentEditor.Size = new Size(288, 380);
			// 
			// tabSamples
			// 
			this.tabSamples.Controls.Add(this.lstSamples);
			this.tabSamples.Controls.Add(this.btnLoad);
			this.tabSamples.Controls.Add(this.lblOversampling);
			this.tabSamples.Controls.Add(this.numOversampling);
			this.tabSamples.Controls.Add(this.chkLoop);
			this.tabSamples.Text = "Samples";
			// 
			// lstSamples
			// 
			this.lstSamples.Location = new Point(6, 6);
			this.lstSamples.Size = new Size(288, 150);
			this.lstSamples.SelectedIndexChanged += new EventHandler(this.lstSamples_SelectedIndexChanged);
			// 
			// btnLoad
			// 
			this.btnLoad.Location = new Point(6, 164);
			this.btnLoad.Size = new Size(100, 24);
			this.btnLoad.Text = "Load WAV...";
			this.btnLoad.Click += new EventHandler(this.btnLoad_Click);
			// 
			// lblOversampling
			// 
			this.lblOversampling.AutoSize = true;
			this.lblOversampling.Location = new Point(6, 200);
			this.lblOversampling.Text = "Oversampling";
			// 
			// numOversampling
			// 
			this.numOversampling.Location = new Point(100, 197);
			this.numOversampling.Minimum = 1;
			this.numOversampling.Maximum = 6;
			this.numOversampling.Size = new Size(50, 20);
			this.numOversampling.ValueChanged += new EventHandler(this.numOversampling_ValueChanged);
			// 
			// chkLoop
			// 
			this.chkLoop.AutoSize = true;
			this.chkLoop.Location = new Point(170, 198);
			this.chkLoop.Text = "Loop";
			this.chkLoop.CheckedChanged += new EventHandler(this.chkLoop_CheckedChanged);
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.Filter = "Wave files|*.wav";
			// 
			// InstrumentPanel
			// 
			this.Controls.Add(this.tabControl1);
			this.Size = new Size(314, 482);
			this.tabControl1.ResumeLayout(false);
			this.tabInstruments.ResumeLayout(false);
			this.tabInstruments.PerformLayout();
			this.tabSamples.ResumeLayout(false);
			this.tabSamples.PerformLayout();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// The instrument that notes are entered with, 0-15, or -1 for none.
		/// </summary>
		public int CurrentInstrumentNumber
		{
			get { return _currentInstrument; }
			set
			{
				_currentInstrument = value;
				filling = true;
				// With filling set, the combo box's handler does not set this property again, and
				// -1 clears the combo's selection.
				cmbInstrument.SelectedIndex = value;
				filling = false;
				if (_instruments != null)
				{
					// Any value below 0 puts instrument 0 in the editor, so the editor still has a
					// grid to show when no instrument is chosen.
					instrumentEditor.Data = _instruments[Math.Max(value, 0)];
				}
			}
		}

		public void SetPrograms(Instrument[] instruments)
		{
			_instruments = instruments;
			// Reassigning the same number puts the new array's instrument into the editor.
			CurrentInstrumentNumber = _currentInstrument;
		}

		public void SetSamples(DmcSample[] samples)
		{
			_samples = samples;
			filling = true;
			lstSamples.Items.Clear();
			for (int i = 0; i < samples.Length; ++i)
			{
				lstSamples.Items.Add(SampleText(i));
			}
			// Slot 0 is selected under filling, so the list handler is skipped and ShowSample is
			// called once directly.
			lstSamples.SelectedIndex = 0;
			filling = false;
			ShowSample();
			// Every slot is reported, so a listener picks up the whole new set and not just the
			// selected one.
			for (int i = 0; i < samples.Length; ++i)
			{
				OnSampleChanged(i);
			}
		}

		public void FocusInstrumentsTab()
		{
			tabControl1.SelectedTab = tabInstruments;
			instrumentEditor.Focus();
		}

		public void FocusSamplesTab()
		{
			tabControl1.SelectedTab = tabSamples;
			lstSamples.Focus();
		}

		public void NextInstrument()
		{
			// The result is clamped to 0..InstrumentCount-1, so from -1 (none) both NextInstrument
			// and PrevInstrument land on 0.
			CurrentInstrumentNumber = Math.Min(_currentInstrument + 1, Constants.InstrumentCount - 1);
		}

		public void PrevInstrument()
		{
			CurrentInstrumentNumber = Math.Max(_currentInstrument - 1, 0);
		}

		private int Slot
		{
			get { return lstSamples.SelectedIndex; }
		}

		private string SampleText(int slot)
		{
			return (char)('A' + slot) + ": " + _samples[slot].Name;
		}

		private void OnSampleChanged(int slot)
		{
			if (SampleChanged != null)
			{
				SampleChanged(this, new SampleEventArgs(_samples[slot], slot));
			}
		}

		// Shows the chosen slot's settings without writing them back.
		private void ShowSample()
		{
			filling = true;
			numOversampling.Value = _samples[Slot].Oversampling;
			chkLoop.Checked = _samples[Slot].Loop;
			filling = false;
		}

		private void cmbInstrument_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!filling)
			{
				CurrentInstrumentNumber = cmbInstrument.SelectedIndex;
			}
		}

		private void lstSamples_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!filling && Slot >= 0)
			{
				ShowSample();
			}
		}

		private void btnLoad_Click(object sender, EventArgs e)
		{
			if (_samples == null || Slot < 0 || openFileDialog1.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			// The new sample replaces the slot's object, so the list text is rebuilt and the
			// controls are reshown from it before listeners are told.
			_samples[Slot] = new DmcSample(openFileDialog1.FileName);
			filling = true;
			lstSamples.Items[Slot] = SampleText(Slot);
			filling = false;
			ShowSample();
			OnSampleChanged(Slot);
		}

		private void numOversampling_ValueChanged(object sender, EventArgs e)
		{
			if (!filling && _samples != null)
			{
				_samples[Slot].Oversampling = (int)numOversampling.Value;
				OnSampleChanged(Slot);
			}
		}

		private void chkLoop_CheckedChanged(object sender, EventArgs e)
		{
			if (!filling && _samples != null)
			{
				_samples[Slot].Loop = chkLoop.Checked;
				OnSampleChanged(Slot);
			}
		}
	}
}

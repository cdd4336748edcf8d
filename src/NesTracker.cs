// NesTracker.cs

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Synorix.NesTracker.Song;
using Synorix.NesTracker.Synth;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Reflection;

namespace Synorix.NesTracker
{
	/// <summary>
	/// The main form. This class is a little overly complex because it handles a lot 
	/// of UI and it has to manage both the editor and the synthesizer.
	/// 
	/// <remarks>I think you should be able to use the "dock" feature in Visual Studio to 
	/// see the layout of the Windows Form so it might be easier to change it.</remarks>
	/// </summary>
	public class NesTracker : Form
	{
		private System.ComponentModel.IContainer components;
		private InstrumentPanel soundProgramPanelX;
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem newToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
		private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
		private PatternEditor patternEditor1;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem aboutNesTrackerToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem guideToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
		private SongHeaderView songHeader1;
		private System.Windows.Forms.Panel panelRight;
		private System.Windows.Forms.Panel panelLeft;
		private SongStatusPanel songStatusPanel1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label lblSquare2;
		private System.Windows.Forms.Label lblTriangle;
		private System.Windows.Forms.Label lblSquare1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label lblDmc;
		private System.Windows.Forms.Label lblNoise;
		private SequenceEditor orderListEditor1;
		private System.Windows.Forms.ToolStripMenuItem optionsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem filterToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem4;
		private System.Windows.Forms.ToolStripMenuItem saveAsNSFToolStripMenuItem;
		private System.Windows.Forms.SaveFileDialog saveFileDialog2;
		private System.Windows.Forms.ToolStripMenuItem keyCommandReferenceToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem quickStartToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem changeLogToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem latencyToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem msToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem msToolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem msToolStripMenuItem2;

		/// <summary>
		/// Audio output device that pulls samples from the current synth through its buffer-fill
		/// callback. CreateSynth replaces it, and Stop disposes it and sets it to null.
		/// </summary>
		private WaveLib.WaveOutPlayer _waveOut;
		/// <summary>
		/// The synth is replaced whenever the latency changes, so other code reads this field at
		/// each use rather than keeping its own reference.
		/// </summary>
		private Synth.Synth synth;
		private Project project;
		private Label[] chanLabels;
		/// <summary>
		/// Index into project.Patterns of the pattern being edited. The CurrentPatternIndex setter
		/// keeps it inside the array's bounds.
		/// </summary>
		private int _currentPatternIndex;
		/// <summary>
		/// Set by the constructor. Every static member reaches the form's controls and synth
		/// through it, so none of them can run before the form is built.
		/// </summary>
		private static NesTracker _instance;
		/// <summary>
		/// Octave used for note entry, kept between 0 and 7 by the BaseOctave setter.
		/// </summary>
		private static int _baseOctave;
		/// <summary>
		/// True while the user drags the window edge. UpdateLabel skips its work then, so playback
		/// updates do not relayout the form during a resize.
		/// </summary>
		private bool suspendLabelUpdate;

		/// <summary>
		/// Initialize the stuff custom to NesTracker
		/// </summary>
		/// <param name="filename"></param>
		public NesTracker(string filename)
		{
			// This must be assigned before BaseOctave is set below, because that setter writes to
			// the status panel through Instance.
			_instance = this; // a singleton

			// The controls must exist before they are collected into chanLabels and before any
			// event below is wired to them.
			InitializeComponent(); // visual studio

			// we need to keep track of the labels in the toolstrip
			// so that we can see if they are muted or solo'ed
			chanLabels = new Label[]
	               		{
	               			lblSquare1,
	               			lblSquare2,
	               			lblTriangle,
	               			lblNoise,
	               			lblDmc
	               		};
			

			Thread.Sleep(500);

			// we use these if we are drawing the rows on the PatternEditor highlighted

			songHeader1.RowMinorChanged 
				+= new EventHandler(songHeader1_RowMinorChanged);
				
			songHeader1.RowMajorChanged 
				+= new EventHandler(songHeader1_RowMajorChanged);

			// This assignment replaces any handler already stored rather than adding another, so
			// the form is the only listener for sample changes.
			soundProgramPanelX.SampleChanged 
				= new SampleEventHandler(Sample_Changed);

			BaseOctave = 3;

			patternEditor1.ShowPlayCursor(-1);

			// The synth must exist before SetProject runs, because SetProject hands the project to
			// the synth and stops playback on it.
			CreateSynth(100);// use 100ms latency

			if (filename == "")
			{
				SetProject(new Project());
			}
			else
			{
				// On a missing or unreadable file, FileOpen shows a message and returns without
				// setting project.
				FileOpen(filename);
			}
			// A file that could not be opened leaves no project, so the start goes on with a new song.
			if (project == null)
			{
				SetProject(new Project());
			}

			ResizeBegin += new EventHandler(NesTracker_ResizeBegin);
			ResizeEnd += new EventHandler(NesTracker_ResizeEnd);
			ClientSizeChanged += new EventHandler(NesTracker_ClientSizeChanged);
		}

		private void CreateSynth(int latencyInMilliseconds)
		{
			if (synth != null)
			{
				// The old synth is silenced first, so two synths never run through the output
				// device at once.
				synth.StopPlaying();
				// A recording cannot move to the new synth, so the old one ends it and writes the
				// file, and the menu shows that it stopped.
				if (toolStripMenuItem4.Text == "Stop Recording")
				{
					toolStripMenuItem4_Click(toolStripMenuItem4, EventArgs.Empty);
				}
			}
			// The new synth takes the mutes that the channel labels show.
			bool[] muted = (synth != null) ? synth.MutedChannels : new bool[0];
			int ms = 1000;

			// The multiplication comes before the division so that small latencies keep their
			// value. With 100 ms, 44100 × 100 / 1000 = 4410, and with 50 ms the result is 2205.
			// Dividing first would give 50 / 1000 = 0.
			int bufferSize = 44100 * latencyInMilliseconds / ms;
			WaveLib.WaveFormat fmt = new WaveLib.WaveFormat(44100, 16, 2);

			synth = new Synth.Synth();// in the Synth directory
			// The new synth takes the filter, gain and loop that the menu and status panel show.
			synth.Filter = filterToolStripMenuItem.Checked;
			songStatusPanel1.ApplySettings();
			// SetProject binds the new synth to the song. It also stops playback and moves the
			// editor back to pattern 0, so changing the latency resets the edited pattern.
			if (project != null)
			{
				// if there's a project loaded.
				SetProject(project);
			}
			// Mutes are applied after SetProject, so the project load on the new synth does not
			// override them. ToggleMute flips a channel, and only channels muted on the old synth
			// are toggled here.
			for (int i = 0; i < muted.Length; i++)
			{
				if (muted[i]) synth.ToggleMute(i);
			}
			// if the synth moves to the next row it lets us know
			synth.NewRow += UpdateUI;

			// The old player is disposed before the new one opens, so the output device is not
			// held twice.
			if (_waveOut != null) 
			{ 
				_waveOut.Dispose(); 
			}

			// this calls out when it needs to refill the output buffer
			// as supplied by the wavplay library CSWavPlay
			_waveOut = new WaveLib.WaveOutPlayer(-1, fmt, bufferSize, 4, new WaveLib.BufferFillEventHandler(synth.BufferFiller.Invoke));

		}

		/// <summary>
		/// Forwards the gain to whichever synth is current. A latency change builds a new synth,
		/// and that synth gets its gain from the status panel's ApplySettings.
		/// </summary>
		public static void SetGain(int gain)
		{
			Instance.synth.Gain = gain;
		}
	
		#region constructor/destructor
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		private void InitializeComponent()
		{
			Synorix.NesTracker.Song.Pattern pattern1 = new Synorix.NesTracker.Song.Pattern();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NesTracker));
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveAsNSFToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
			this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.filterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.latencyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.msToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.msToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.msToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.quickStartToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.guideToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.keyCommandReferenceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.changeLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.aboutNesTrackerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.panelRight = new System.Windows.Forms.Panel();
			this.soundProgramPanelX = new Synorix.NesTracker.InstrumentPanel();
			this.songHeader1 = new Synorix.NesTracker.SongHeaderView();
			this.panelLeft = new System.Windows.Forms.Panel();
			this.patternEditor1 = new Synorix.NesTracker.PatternEditor();
			this.orderListEditor1 = new Synorix.NesTracker.SequenceEditor();
			this.panel1 = new System.Windows.Forms.Panel();
			this.lblSquare2 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.lblDmc = new System.Windows.Forms.Label();
			this.lblNoise = new System.Windows.Forms.Label();
			this.lblTriangle = new System.Windows.Forms.Label();
			this.lblSquare1 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.songStatusPanel1 = new Synorix.NesTracker.SongStatusPanel();
			this.saveFileDialog2 = new System.Windows.Forms.SaveFileDialog();
			this.menuStrip1.SuspendLayout();
			this.panelRight.SuspendLayout();
			this.panelLeft.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.optionsToolStripMenuItem,
            this.helpToolStripMenuItem});
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Padding = new System.Windows.Forms.Padding(4, 2, 0, 2);
			this.menuStrip1.Size = new System.Drawing.Size(899, 24);
			this.menuStrip1.TabIndex = 3;
			this.menuStrip1.Text = "menuStrip1";
			// 
			// fileToolStripMenuItem
			// 
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripMenuItem,
            this.openToolStripMenuItem,
            this.saveToolStripMenuItem,
            this.saveAsToolStripMenuItem,
            this.saveAsNSFToolStripMenuItem,
            this.toolStripSeparator1,
            this.toolStripMenuItem4,
            this.toolStripMenuItem2,
            this.exitToolStripMenuItem});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
			this.fileToolStripMenuItem.Text = "&File";
			// 
			// newToolStripMenuItem
			// 
			this.newToolStripMenuItem.Name = "newToolStripMenuItem";
			this.newToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N)));
			this.newToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
			this.newToolStripMenuItem.Text = "&New";
			this.newToolStripMenuItem.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
			// 
			// openToolStripMenuItem
			// 
			this.openToolStripMenuItem.Name = "openToolStripMenuItem";
			this.openToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
			this.openToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
			this.openToolStripMenuItem.Text = "&Open...";
			this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
			// 
			// saveToolStripMenuItem
			// 
			this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
			this.saveToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
			this.saveToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
			this.saveToolStripMenuItem.Text = "&Save";
			this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
			// 
			// saveAsToolStripMenuItem
			// 
			this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
			this.saveAsToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.A)));
			this.saveAsToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
			this.saveAsToolStripMenuItem.Text = "Save &As...";
			this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.saveAsToolStripMenuItem_Click);
			// 
			// saveAsNSFToolStripMenuItem
			// 
			this.saveAsNSFToolStripMenuItem.Name = "saveAsNSFToolStripMenuItem";
			this.saveAsNSFToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
			this.saveAsNSFToolStripMenuItem.Text = "Save as &NSF...";
			this.saveAsNSFToolStripMenuItem.Click += new System.EventHandler(this.saveAsNSFToolStripMenuItem_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(161, 6);
			// 
			// toolStripMenuItem4
			// 
			this.toolStripMenuItem4.Name = "toolStripMenuItem4";
			this.toolStripMenuItem4.Size = new System.Drawing.Size(164, 22);
			this.toolStripMenuItem4.Text = "Record to Wav";
			this.toolStripMenuItem4.ToolTipText = "File will appear in current folder as \"NesTrackerOutput.wav\"";
			this.toolStripMenuItem4.Click += new System.EventHandler(this.toolStripMenuItem4_Click);
			// 
			// toolStripMenuItem2
			// 
			this.toolStripMenuItem2.Name = "toolStripMenuItem2";
			this.toolStripMenuItem2.Size = new System.Drawing.Size(161, 6);
			// 
			// exitToolStripMenuItem
			// 
			this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			this.exitToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Q)));
			this.exitToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
			this.exitToolStripMenuItem.Text = "E&xit";
			this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
			// 
			// optionsToolStripMenuItem
			// 
			this.optionsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.filterToolStripMenuItem,
            this.latencyToolStripMenuItem});
			this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
			this.optionsToolStripMenuItem.Size = new System.Drawing.Size(56, 20);
			this.optionsToolStripMenuItem.Text = "&Options";
			// 
			// filterToolStripMenuItem
			// 
			this.filterToolStripMenuItem.Checked = true;
			this.filterToolStripMenuItem.CheckOnClick = true;
			this.filterToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
			this.filterToolStripMenuItem.Name = "filterToolStripMenuItem";
			this.filterToolStripMenuItem.Size = new System.Drawing.Size(128, 22);
			this.filterToolStripMenuItem.Text = "Filter Audio";
			this.filterToolStripMenuItem.ToolTipText = "Smooths audio output (more realistic)";
			this.filterToolStripMenuItem.Click += new System.EventHandler(this.filterToolStripMenuItem_Click);
			// 
			// latencyToolStripMenuItem
			// 
			this.latencyToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.msToolStripMenuItem,
            this.msToolStripMenuItem1,
            this.msToolStripMenuItem2});
			this.latencyToolStripMenuItem.Name = "latencyToolStripMenuItem";
			this.latencyToolStripMenuItem.Size = new System.Drawing.Size(128, 22);
			this.latencyToolStripMenuItem.Text = "Latency";
			this.latencyToolStripMenuItem.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.latencyToolStripMenuItem_DropDownItemClicked);
			// 
			// msToolStripMenuItem
			// 
			this.msToolStripMenuItem.Name = "msToolStripMenuItem";
			this.msToolStripMenuItem.Size = new System.Drawing.Size(108, 22);
			this.msToolStripMenuItem.Tag = 50;
			this.msToolStripMenuItem.Text = "50 ms";
			// 
			// msToolStripMenuItem1
			// 
			this.msToolStripMenuItem1.Checked = true;
			this.msToolStripMenuItem1.CheckState = System.Windows.Forms.CheckState.Checked;
			this.msToolStripMenuItem1.Name = "msToolStripMenuItem1";
			this.msToolStripMenuItem1.Size = new System.Drawing.Size(108, 22);
			this.msToolStripMenuItem1.Tag = 100;
			this.msToolStripMenuItem1.Text = "100 ms";
			// 
			// msToolStripMenuItem2
			// 
			this.msToolStripMenuItem2.Name = "msToolStripMenuItem2";
			this.msToolStripMenuItem2.Size = new System.Drawing.Size(108, 22);
			this.msToolStripMenuItem2.Tag = 200;
			this.msToolStripMenuItem2.Text = "200 ms";
			// 
			// helpToolStripMenuItem
			// 
			this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.quickStartToolStripMenuItem,
            this.guideToolStripMenuItem,
            this.keyCommandReferenceToolStripMenuItem,
            this.changeLogToolStripMenuItem,
            this.toolStripMenuItem1,
            this.aboutNesTrackerToolStripMenuItem});
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			this.helpToolStripMenuItem.Size = new System.Drawing.Size(40, 20);
			this.helpToolStripMenuItem.Text = "&Help";
			// 
			// quickStartToolStripMenuItem
			// 
			this.quickStartToolStripMenuItem.Name = "quickStartToolStripMenuItem";
			this.quickStartToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.quickStartToolStripMenuItem.Text = "Quick Start";
			this.quickStartToolStripMenuItem.Click += new System.EventHandler(this.quickStartToolStripMenuItem_Click);
			// 
			// guideToolStripMenuItem
			// 
			this.guideToolStripMenuItem.Name = "guideToolStripMenuItem";
			this.guideToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F1;
			this.guideToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.guideToolStripMenuItem.Text = "&Guide";
			this.guideToolStripMenuItem.Click += new System.EventHandler(this.guideToolStripMenuItem_Click);
			// 
			// keyCommandReferenceToolStripMenuItem
			// 
			this.keyCommandReferenceToolStripMenuItem.Name = "keyCommandReferenceToolStripMenuItem";
			this.keyCommandReferenceToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.keyCommandReferenceToolStripMenuItem.Text = "Key Command Reference";
			this.keyCommandReferenceToolStripMenuItem.Click += new System.EventHandler(this.keyCommandReferenceToolStripMenuItem_Click);
			// 
			// changeLogToolStripMenuItem
			// 
			this.changeLogToolStripMenuItem.Name = "changeLogToolStripMenuItem";
			this.changeLogToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.changeLogToolStripMenuItem.Text = "Change Log";
			this.changeLogToolStripMenuItem.Click += new System.EventHandler(this.changeLogToolStripMenuItem_Click);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(192, 6);
			// 
			// aboutNesTrackerToolStripMenuItem
			// 
			this.aboutNesTrackerToolStripMenuItem.Name = "aboutNesTrackerToolStripMenuItem";
			this.aboutNesTrackerToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.aboutNesTrackerToolStripMenuItem.Text = "&About NesTracker";
			this.aboutNesTrackerToolStripMenuItem.Click += new System.EventHandler(this.aboutNesTrackerToolStripMenuItem_Click);
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.DefaultExt = "nest";
			this.openFileDialog1.Filter = "NesTracker projects|*.nest";
			// 
			// saveFileDialog1
			// 
			this.saveFileDialog1.DefaultExt = "nest";
			this.saveFileDialog1.Filter = "NesTracker projects|*.nest";
			this.saveFileDialog1.FilterIndex = 0;
			// 
			// panelRight
			// 
			this.panelRight.BackColor = System.Drawing.Color.Maroon;
			this.panelRight.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panelRight.Controls.Add(this.soundProgramPanelX);
			this.panelRight.Controls.Add(this.songHeader1);
			this.panelRight.Dock = System.Windows.Forms.DockStyle.Right;
			this.panelRight.Location = new System.Drawing.Point(583, 24);
			this.panelRight.Margin = new System.Windows.Forms.Padding(2);
			this.panelRight.Name = "panelRight";
			this.panelRight.Size = new System.Drawing.Size(316, 702);
			this.panelRight.TabIndex = 1;
			// 
			// soundProgramPanelX
			// 
			this.soundProgramPanelX.BackColor = System.Drawing.SystemColors.Control;
			this.soundProgramPanelX.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.soundProgramPanelX.CurrentInstrumentNumber = -1;
			this.soundProgramPanelX.Dock = System.Windows.Forms.DockStyle.Fill;
			this.soundProgramPanelX.Location = new System.Drawing.Point(0, 218);
			this.soundProgramPanelX.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.soundProgramPanelX.Name = "soundProgramPanelX";
			this.soundProgramPanelX.Size = new System.Drawing.Size(314, 482);
			this.soundProgramPanelX.TabIndex = 6;
			// 
			// songHeader1
			// 
			this.songHeader1.BackColor = System.Drawing.SystemColors.Control;
			this.songHeader1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.songHeader1.Dock = System.Windows.Forms.DockStyle.Top;
			this.songHeader1.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.songHeader1.Location = new System.Drawing.Point(0, 0);
			this.songHeader1.Margin = new System.Windows.Forms.Padding(4);
			this.songHeader1.Name = "songHeader1";
			this.songHeader1.Size = new System.Drawing.Size(314, 218);
			this.songHeader1.TabIndex = 5;
			// 
			// panelLeft
			// 
			this.panelLeft.BackColor = System.Drawing.Color.LightSeaGreen;
			this.panelLeft.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panelLeft.Controls.Add(this.patternEditor1);
			this.panelLeft.Controls.Add(this.orderListEditor1);
			this.panelLeft.Controls.Add(this.panel1);
			this.panelLeft.Controls.Add(this.songStatusPanel1);
			this.panelLeft.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelLeft.Location = new System.Drawing.Point(0, 24);
			this.panelLeft.Margin = new System.Windows.Forms.Padding(2);
			this.panelLeft.Name = "panelLeft";
			this.panelLeft.Size = new System.Drawing.Size(583, 702);
			this.panelLeft.TabIndex = 0;
			// 
			// patternEditor1
			// 
			this.patternEditor1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(240)))), ((int)(((byte)(255)))));
			this.patternEditor1.CurrentPattern = pattern1;
			this.patternEditor1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.patternEditor1.Font = new System.Drawing.Font("Courier New", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.patternEditor1.ForeColor = System.Drawing.Color.Black;
			this.patternEditor1.Location = new System.Drawing.Point(59, 124);
			this.patternEditor1.Margin = new System.Windows.Forms.Padding(2);
			this.patternEditor1.Name = "patternEditor1";
			this.patternEditor1.Size = new System.Drawing.Size(522, 576);
			this.patternEditor1.TabIndex = 0;
			this.patternEditor1.Text = "patternEditor1";
			this.patternEditor1.Click += new System.EventHandler(this.patternEditor1_Click);
			// 
			// orderListEditor1
			// 
			this.orderListEditor1.BackColor = System.Drawing.Color.LemonChiffon;
			this.orderListEditor1.Dock = System.Windows.Forms.DockStyle.Left;
			this.orderListEditor1.Font = new System.Drawing.Font("Courier New", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.orderListEditor1.ForeColor = System.Drawing.SystemColors.ControlText;
			this.orderListEditor1.Location = new System.Drawing.Point(0, 124);
			this.orderListEditor1.Margin = new System.Windows.Forms.Padding(2);
			this.orderListEditor1.Name = "orderListEditor1";
			this.orderListEditor1.Size = new System.Drawing.Size(59, 576);
			this.orderListEditor1.TabIndex = 4;
			this.orderListEditor1.Text = "orderListEditor1";
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.Gainsboro;
			this.panel1.Controls.Add(this.lblSquare2);
			this.panel1.Controls.Add(this.label7);
			this.panel1.Controls.Add(this.lblDmc);
			this.panel1.Controls.Add(this.lblNoise);
			this.panel1.Controls.Add(this.lblTriangle);
			this.panel1.Controls.Add(this.lblSquare1);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 100);
			this.panel1.Margin = new System.Windows.Forms.Padding(2);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(581, 24);
			this.panel1.TabIndex = 6;
			// 
			// lblSquare2
			// 
			this.lblSquare2.AutoSize = true;
			this.lblSquare2.Location = new System.Drawing.Point(178, 4);
			this.lblSquare2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.lblSquare2.Name = "lblSquare2";
			this.lblSquare2.Size = new System.Drawing.Size(50, 13);
			this.lblSquare2.TabIndex = 1;
			this.lblSquare2.Text = "Square 2";
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(499, 4);
			this.label7.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(38, 13);
			this.label7.TabIndex = 1;
			this.label7.Text = "Speed";
			// 
			// lblDmc
			// 
			this.lblDmc.AutoSize = true;
			this.lblDmc.Location = new System.Drawing.Point(449, 4);
			this.lblDmc.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.lblDmc.Name = "lblDmc";
			this.lblDmc.Size = new System.Drawing.Size(31, 13);
			this.lblDmc.TabIndex = 1;
			this.lblDmc.Text = "DMC";
			// 
			// lblNoise
			// 
			this.lblNoise.AutoSize = true;
			this.lblNoise.Location = new System.Drawing.Point(360, 4);
			this.lblNoise.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.lblNoise.Name = "lblNoise";
			this.lblNoise.Size = new System.Drawing.Size(34, 13);
			this.lblNoise.TabIndex = 1;
			this.lblNoise.Text = "Noise";
			// 
			// lblTriangle
			// 
			this.lblTriangle.AutoSize = true;
			this.lblTriangle.Location = new System.Drawing.Point(265, 4);
			this.lblTriangle.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.lblTriangle.Name = "lblTriangle";
			this.lblTriangle.Size = new System.Drawing.Size(45, 13);
			this.lblTriangle.TabIndex = 1;
			this.lblTriangle.Text = "Triangle";
			// 
			// lblSquare1
			// 
			this.lblSquare1.AutoSize = true;
			this.lblSquare1.Location = new System.Drawing.Point(88, 4);
			this.lblSquare1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.lblSquare1.Name = "lblSquare1";
			this.lblSquare1.Size = new System.Drawing.Size(50, 13);
			this.lblSquare1.TabIndex = 1;
			this.lblSquare1.Text = "Square 1";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(10, 4);
			this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(26, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Seq";
			// 
			// songStatusPanel1
			// 
			this.songStatusPanel1.BackColor = System.Drawing.SystemColors.Control;
			this.songStatusPanel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.songStatusPanel1.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.songStatusPanel1.Location = new System.Drawing.Point(0, 0);
			this.songStatusPanel1.Margin = new System.Windows.Forms.Padding(4);
			this.songStatusPanel1.Name = "songStatusPanel1";
			this.songStatusPanel1.Size = new System.Drawing.Size(581, 100);
			this.songStatusPanel1.TabIndex = 5;
			// 
			// saveFileDialog2
			// 
			this.saveFileDialog2.DefaultExt = "nsf";
			this.saveFileDialog2.Filter = "NSF Music Files|*.nsf";
			// 
			// NesTracker
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(899, 726);
			this.Controls.Add(this.panelLeft);
			this.Controls.Add(this.panelRight);
			this.Controls.Add(this.menuStrip1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.MainMenuStrip = this.menuStrip1;
			this.Name = "NesTracker";
			this.Text = "Nes Tracker 0.1";
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.panelRight.ResumeLayout(false);
			this.panelLeft.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		static public NesTracker Instance
		{
			get
			{
				return _instance;
			}
		}

		/// <summary>
		/// Forwards to the instrument panel, so other editors read and write the selected
		/// instrument without holding a reference to the panel.
		/// </summary>
		static public int CurrentInstrumentNumber
		{
			get
			{
				return Instance.soundProgramPanelX.CurrentInstrumentNumber;
			}
			set
			{
				Instance.soundProgramPanelX.CurrentInstrumentNumber = value;
			}
			
		}

		static public int BaseOctave
		{
			get
			{
				return _baseOctave;
			}
			set
			{
				// The value is clamped before it is shown: setting 8 stores 7, and setting -1
				// stores 0. The '[' and ']' keys step it by one.
				_baseOctave = value;
				if (_baseOctave < 0) _baseOctave = 0;
				if (_baseOctave > 7) _baseOctave = 7;
				Instance.songStatusPanel1.BaseOctave = _baseOctave;
			}
		}


		private void NesTracker_ClientSizeChanged(object sender, EventArgs e)
		{
			
		}

		private void NesTracker_ResizeEnd(object sender, EventArgs e)
		{
			// Playback updates resume with the next row the synth reports.
			suspendLabelUpdate = false;
		}

		private void NesTracker_ResizeBegin(object sender, EventArgs e)
		{
			suspendLabelUpdate = true;
		}

		private void songHeader1_RowMinorChanged(object sender, EventArgs e)
		{
			// The header changes the row highlight value. This copies the project's new value into
			// the pattern editor so the editor redraws with it.
			patternEditor1.RowHighlightMinor = project.RowHighlightMinor;
		}
		private void songHeader1_RowMajorChanged(object sender, EventArgs e)
		{
			patternEditor1.RowHighlightMajor = project.RowHighlightMajor;
		}
		private void UpdateTitleBar()
		{
			// A project without a name shows "[new song]". Otherwise the full path is shown,
			// because FileOpen stores the full path.
			this.Text = (EmptyFileName ? "[new song]" : FileName) + " - NesTracker " + VersionNumber;
		}

		static private string VersionNumber
		{
			get
			{
				Version version = Assembly.GetExecutingAssembly().GetName().Version;
				// Only major, minor and build are joined, so the revision part of the assembly
				// version is dropped.
				return version.Major.ToString() + "." + version.Minor.ToString() + "." + version.Build.ToString();
			}
		}


		/// <summary>
		/// Sets the current project.
		/// </summary>
		/// <param name="p"></param>
		private void SetProject(Project p)
		{
			// This must run before project changes. StopPlaying puts a pattern of the current
			// project back into the editor, and it skips that step when project is still null.
			StopPlaying(); // if we changed projects we need to stop playing!

			project = p;

			synth.SetProject(project);

			// these set the headers' frame
			songHeader1.Header = project.Header; 

			// the pattern editor allows us to pass in a pattern to edit
			patternEditor1.Data = project.Patterns[0];// the currently selected pattern

			// Samples are given to the instrument panel before the instruments, which refer to
			// them.
			soundProgramPanelX.SetSamples(project.Samples);
			soundProgramPanelX.SetPrograms(project.Instruments);

			orderListEditor1.Data = project.Sequence;
	
			UpdateTitleBar();

			// The index is reset before ChangeCurrentPattern(0), so the new song always opens on
			// its first pattern, whatever pattern was being edited before.
			_currentPatternIndex = 0;
			ChangeCurrentPattern(0); //// make sure our UI is updated

			this.Refresh(); // we need to redraw the whole form, because things like the pattern editor changed
		}

		/// <summary>
		/// When the current sample is updated, let the synth know the new sample so 
		/// that it can use it for playback
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Sample_Changed(object sender, SampleEventArgs e)
		{
			// A change with no sample is ignored, so the synth keeps whatever it already holds at
			// that index.
			if (e.Sample == null) return;
			synth.SetSample(e.Index, e.Sample);
		}

		/// <summary>
		/// Little playback routine for auditioning sounds in the sound editor
		/// </summary>
		/// <param name="cell"></param>
		static public void PlayNote(PatternCell cell)
		{
			if (cell.Note.IsNoteOff())
			{
				// The channel is the pattern editor's cursor column, so an audition note sounds on
				// the channel the user is editing.
				Instance.synth.StopChannel(Instance.patternEditor1.CursorColumn);
			}
			else
			{
				Instance.synth.StartInstrument(Instance.patternEditor1.CursorColumn,cell);
			}
		}


		/// <summary>
		/// UI routing hack
		/// </summary>
		/// <param name="keyData"></param>
		/// <returns></returns>
		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData)
			{
				// Shift+Left is claimed as an input key, so it reaches the key handlers instead of
				// being used for focus navigation.
				case Keys.Left | Keys.Shift: return true;
				default:
					return base.IsInputKey(keyData);
			}
		}

		private Pattern CurrentPattern
		{
			get
			{
				return patternEditor1.CurrentPattern;
			}
			set
			{
				patternEditor1.CurrentPattern = value;
			}
			
		}

		private int CurrentPatternIndex
		{
			get
			{
				return _currentPatternIndex;
			}
			set
			{
				_currentPatternIndex = value;
				// Out-of-range values are clamped, not rejected. With 4 patterns, setting 6 gives
				// 3 and setting -2 gives 0. The status panel and the editor then follow the
				// clamped value.
				if (_currentPatternIndex < 0)
				{
					_currentPatternIndex = 0;
				}
				else if (_currentPatternIndex >= project.Patterns.Length)
				{
					_currentPatternIndex = project.Patterns.Length-1;
				}
				songStatusPanel1.EditingPattern = _currentPatternIndex;
				CurrentPattern = project.Patterns[_currentPatternIndex];
			}
		}

		/// <summary>
		/// There's a lot of key commands handled here despite the complexities of dealing with
		/// keyboards in a UI... would be nice to cruft this out a bit at some point
		/// </summary>
		/// <param name="e"></param>
		protected override void OnKeyDown(KeyEventArgs e)
		{					
			// note that we toggle one of two ways here to maintain compatibility with
			// Famitracker
			switch (e.KeyData)
			{
				case Keys.Return:
					// Return toggles focus between the two editors. When it leaves the order list,
					// it opens the pattern listed at the order row under the cursor.
					if (patternEditor1.Focused)
					{
						orderListEditor1.Focus();					
					}
					else if (orderListEditor1.Focused)
					{
						CurrentPatternIndex = project.Sequence.GetValueAt(orderListEditor1.CursorPosition.Y);
						patternEditor1.Focus();
					}
					break;

				case Keys.F2:					
					patternEditor1.Focus();
					break;

				case Keys.F3:
					soundProgramPanelX.FocusSamplesTab();
					break;

				case Keys.F4:
					soundProgramPanelX.FocusInstrumentsTab();
					break;

				case Keys.F11:
					orderListEditor1.Focus();
					break;


				case Keys.F5:
					PlaySong();

					break;

				case Keys.F6:
					PlayPattern();
					break;
				case Keys.F6 | Keys.Shift: // can't have |Keys.Control because it undoes Keys.Shift
					PlayFromOrder(orderListEditor1.CursorPosition.Y);
					break;
				case Keys.F7:
					PlayFromCursor();
					break;
										
				case Keys.F8:
					StopPlaying();					
					break;
				
				case Keys.Oemplus:
					NextPattern();
					break;
				case Keys.OemMinus:
					PrevPattern();
					break;
				case Keys.OemOpenBrackets:
				case Keys.Divide:
					BaseOctave -= 1;
					break;
				case Keys.OemCloseBrackets:
				case Keys.Multiply:
					BaseOctave += 1;
					break;
				case Keys.Down | Keys.Control:
				case Keys.Add:
					ChangeCurrentPattern(1);
					e.Handled = true;
					break;
				case Keys.Up | Keys.Control:
				case Keys.Subtract:
					ChangeCurrentPattern(-1);
					e.Handled = true;
					break;
				case Keys.F9:
					// Columns from 5 upward are skipped because the mute state and chanLabels
					// cover only the five channels.
					if (patternEditor1.CursorPosition.X < 5) // pattern instruments are used for 5 channels only
					{
						synth.ToggleMute(patternEditor1.CursorPosition.X);
						SetMuteLabels();
					}
					break;
				case Keys.F10:
					if (patternEditor1.CursorPosition.X < 5)
					{
						synth.ToggleSolo(patternEditor1.CursorPosition.X);
						SetMuteLabels();
						e.Handled = true;
					}
					break;
				case Keys.OemPeriod | Keys.Shift:
					soundProgramPanelX.NextInstrument();
					break;
				case Keys.Oemcomma | Keys.Shift:
					soundProgramPanelX.PrevInstrument();
					break;
				default:
					break;
			}


			// The base handler runs after the switch, so KeyDown subscribers still see every key,
			// including the ones handled here.
			base.OnKeyDown(e);
		}

		private void SetMuteLabels()
		{
			// presently selects labels directly... 
			// we need a way to look up other refs? 
			Color highlightColor = Color.Red;
			Color normalColor = Color.LemonChiffon;
			bool[] mutearray = synth.MutedChannels;
			// chanLabels follows the synth's channel order, 0 to 4. This assumes MutedChannels has
			// at least as many entries as there are labels.
			for (int i = 0; i < chanLabels.Length; i++)
			{
				chanLabels[i].BackColor = mutearray[i] ? highlightColor : normalColor;
			}
		}
		private void PlayFromOrder(int order)
		{
			StopPlaying();
			// The order is selected after Play, on the assumption that Play starts the sequence
			// from its beginning.
			synth.Play(project.Sequence);
			synth.GoToOrder(order);
		}

		public void PlaySong()
		{
			StopPlaying();
			synth.Play(project.Sequence);

			// If Play did not start the synth, the editor is not switched to following playback.
			if (synth.Playing == false) return;
			patternEditor1.ScrollWithCursor = true;
		}
		public void PlayPattern()
		{
			StopPlaying();							
			// The temporary one-pattern sequence is not the order list's data, so UpdateLabel
			// shows no play cursor in the order list during this playback.
			synth.Play(Sequence.CreateSinglePatternSequence(_currentPatternIndex));			
		}
		static public void PrevPattern()
		{
			// These move the playing order, not the edited pattern, and do nothing while stopped.
			if (!Instance.synth.Playing) return;
			Instance.synth.PrevOrder();
		}
		static public void NextPattern()
		{
			if (!Instance.synth.Playing) return;
			Instance.synth.NextOrder();
		}
		static public bool LoopPlayback
		{
			// Write-only. The value goes to the current synth, and a new synth gets its loop
			// setting again from the status panel.
			set {Instance.synth.LoopPlayback = value;}
		}
		public void PlayFromCursor()
		{
			StopPlaying();
			int position = CurrentPatternPosition;
			if (position < 0)
			{//just play the single current pattern...?
				synth.Play(Sequence.CreateSinglePatternSequence(_currentPatternIndex));
			}
			else
			{
				synth.Play(project.Sequence);
				synth.GoToOrder(position);
			}
			// The jump to the cursor row applies in both cases, after the order has been chosen.
			synth.GoToRow(patternEditor1.CursorPosition.Y);
		}
		private int CurrentPatternPosition
		{
			get
			{
				// This finds the first order whose pattern is the edited pattern, compared by
				// reference. For a sequence of 0, 2, 2 while editing pattern 2, it returns 1.
				// Orders whose value falls outside the pattern array are skipped.
				for (int i = 0; i < project.Sequence.Length; i++)
				{
					int val = project.Sequence.GetValueAt(i);
					if (val >= 0 && val < project.Patterns.Length)
					{
						if (project.Patterns[val] == CurrentPattern)
						{
							return i;
						}
					}
				}
				return -1;
			}
		}

		/// <summary>
		/// Stop the sounds (real nice, mario, where's my ramen?)
		/// </summary>
		public void StopPlaying()
		{
			synth.StopPlaying();
			if (project != null)
			{
				patternEditor1.Data = project.Patterns[_currentPatternIndex];
			}
			// -1 hides the play cursor in both editors.
			patternEditor1.ShowPlayCursor(-1);	
			patternEditor1.ScrollWithCursor = false;
			orderListEditor1.ShowPlayCursor(-1);
			// The synth is stopped at this point, so UpdateLabel clears the playback fields in the
			// status panel.
			UpdateLabel();
		}

		private void ChangeCurrentPattern(int amount)
		{
			// The setter clamps the index and updates the editor's pattern, so Data is set from
			// the clamped value and never from an out-of-range index.
			CurrentPatternIndex += amount;
			patternEditor1.Data = project.Patterns[_currentPatternIndex];			
			songStatusPanel1.EditingPattern = _currentPatternIndex;
		}
		/// <summary>
		/// Called by synth when a new row needs to be drawn when we're playing back, 
		/// routes the update routine through the main UI thread
		/// </summary>
		/// <param name="o"></param>
		/// <param name="e"></param>
		private void UpdateUI(object o, EventArgs e)
		{
			// This only posts when called off the UI thread, which is how the synth raises NewRow.
			// BeginInvoke does not wait, so the audio side is never held up by drawing.
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new MethodInvoker(this.UpdateLabel));
			}
		}

		/// <summary>
		/// Update and highlight all the labels showing what's playing
		/// </summary>
		private void UpdateLabel()
		{
			if (suspendLabelUpdate)
			{
				return;
			}
			if (synth.Playing)
			{
				this.SuspendLayout();
				// The row is read once, so the status panel and the play cursor show the same row
				// even if the synth moves on while this runs.
				int row = synth.CurrentRow;

				songStatusPanel1.PlayingRow = row;
				songStatusPanel1.PlayingOrder = synth.CurrentOrder;
				songStatusPanel1.PlayingPattern = synth.CurrentPatternNumber;
				songStatusPanel1.PlayingSpeed = synth.CurrentSpeed;
				
				// ok, so we set these first two temporarly, only so we can represent the
				// point in time when the call to UpdateLabel was made.  then we have to come back and 
				// adjust the played position to match where the synth is actually playing
				//
				// since there's only one screen, this isn't really what we want... only show the proper
				// notes highlighted when synth.CurrentPattern == patternEditor.CurrentPattern

				if (patternEditor1.ScrollWithCursor && synth.CurrentPattern != null)
				{
					// ScrollWithCursor is set only by PlaySong. In that mode the editor shows
					// whatever pattern is playing; otherwise it stays on the pattern being edited.
					patternEditor1.Data = synth.CurrentPattern;
				}
				else
				{
					patternEditor1.Data = project.Patterns[_currentPatternIndex];
				}

				// Patterns are compared by reference, so the cursor appears only when the shown
				// pattern object is the one playing.
				if (patternEditor1.CurrentPattern == synth.CurrentPattern)
				{
					patternEditor1.ShowPlayCursor(row);
				}
				else
				{
					patternEditor1.ShowPlayCursor(-1);
				}
				
				// During a single-pattern playback the synth plays a separate sequence, so no
				// order is marked.
				if (orderListEditor1.Data == synth.PlayingSequence)
				{
					orderListEditor1.ShowPlayCursor(synth.CurrentOrder);
				}
				else
				{
					orderListEditor1.ShowPlayCursor(-1);
				}
				
				this.ResumeLayout();
			}
			else
			{
				songStatusPanel1.DisablePlaybackData();
			}
		}

		#region window-to-file handling
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// offers the user a chance to cancel the closing of the 
			// app if they forgot to save (and want to...)
			e.Cancel = PromptToSave();

			// PromptToSave returns true when closing must be abandoned, either because the user
			// cancelled or because the save did not complete.
			if (!e.Cancel)
			{
				Stop();
				// Recording is stopped before the form closes, so the WAV output is finished
				// instead of being left open.
				synth.StopRecording();
				base.OnFormClosing(e);
			}
		}

		/// <summary>
		/// Stops playback and closes the file out
		/// </summary>
		private void Stop()
		{
			if (_waveOut != null)
			{
				// The field is cleared even if Dispose throws, so a later call does not dispose
				// the same player twice.
				try
				{
					_waveOut.Dispose();
				}
				finally
				{
					_waveOut = null;
				}
			}
		}

		private void patternEditor1_Click(object sender, EventArgs e)
		{
			// Focus returns to the form, which has KeyPreview on, so its key commands keep working
			// after a click in the editor.
			this.Focus();
		}


		/// <summary>
		/// Serializes the data structure to disk
		/// </summary>
		/// <returns></returns>
		private bool FileSave()
		{
			if (EmptyFileName)
			{
				// A project with no name asks for one first. Cancelling returns false, which
				// PromptToSave treats as a reason not to close.
				saveFileDialog1.FileName = "New Song.nest";
				DialogResult ret = saveFileDialog1.ShowDialog(); // bring up the save dialog to get a filename
				if (ret != DialogResult.OK)
				{
					return false;
				}
				FileName = saveFileDialog1.FileName;
			}

			// FileMode.Create replaces an existing file. The finally block closes the stream even
			// if Pack throws, and the exception still reaches the caller.
			FileStream fs = new FileStream(FileName, FileMode.Create);
			try
			{
				BinaryWriter writer = new BinaryWriter(fs);
				project.Pack(writer);
				writer.Flush();
			}
			finally
			{
				fs.Close();
			}
			return true;
		}
		/// <summary>
		/// Open a .nest file by name.  
		/// 
		/// Note that if the file is not found, or is not a song that can be read, it shows a
		/// message and keeps the current project.
		/// </summary>
		/// <param name="filename"></param>
		private void FileOpen(string filename)
		{
			
			FileStream fs = null;
			try
			{
				fs = new FileStream(filename, FileMode.Open);			
			}
			catch (FileNotFoundException fnf)
			{
				// Only the two not-found cases are caught here. Other failures to open the file
				// propagate to the caller.
				MessageBox.Show("File not found: " + fnf.FileName);
				return;
			}
			catch (DirectoryNotFoundException)
			{
				MessageBox.Show("File not found: " + filename);
				return;
			}

			BinaryReader reader = new BinaryReader(fs);

			// This local variable hides the field. The field changes only when SetProject runs, so
			// a failed load leaves the current song in place.
			Project project = null;

			try
			{
				project = new Project();
				project.Unpack(reader);
			}
			catch (Exception e)
			{
				// The return happens after the finally block has closed the stream, and SetProject
				// is never reached.
				MessageBox.Show("Error opening project!" + Environment.NewLine + e.Message);
				return;
			}
			finally
			{
				fs.Close();
			}

			// The whole path is kept, so Save writes back to the folder the song came from.
			project.FileName = Path.GetFullPath(filename);

			if (project == null)
			{
				MessageBox.Show("Error opening project!");
				project = new Project();
			}

			SetProject(project);


		}
		/// <summary>
		/// Prompt the user to save the file
		/// </summary>
		/// <returns></returns>
		private bool PromptToSave()
		{

			// Yes saves, No proceeds without saving, and Cancel aborts. The returned value is true
			// when the caller must abandon its action.
			DialogResult ret = 
				MessageBox.Show("Save " + FileName + " before closing?",
				"NesTracker", MessageBoxButtons.YesNoCancel, 
				MessageBoxIcon.Question);
			switch (ret)
			{
				case DialogResult.Yes:
					// A save that fails or is cancelled also aborts the action.
					return !FileSave();
				
				case DialogResult.Cancel:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Has the user not saved or opened a project yet?
		/// </summary>
		private bool EmptyFileName
		{
			get
			{
				// True when the name has no characters. FileSave then asks for a name instead of
				// writing.
				return project.FileName.Length == 0;// default
			}
		}

		private string FileName
		{
			get
			{
				return project.FileName;
			}
			set
			{
				// The title bar is refreshed on every rename, so it always shows the name that
				// FileSave will write to.
				project.FileName = value;
				UpdateTitleBar();
			}
		}
		#endregion

		/// <summary>
		/// Clear the current project
		/// </summary>
		private void newToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The new song replaces the current one only when the prompt does not abort.
			if (!PromptToSave())
			{
				SetProject(new Project());
			}
		}

		private void exitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Application.Exit raises FormClosing, so the save prompt in OnFormClosing still runs.
			Application.Exit(); 
		}

		private void saveToolStripMenuItem_Click(object sender, EventArgs e)
		{
			FileSave();
		}

		private void openToolStripMenuItem_Click(object sender, EventArgs e)
		{
			DialogResult dr = openFileDialog1.ShowDialog();
			if (dr == DialogResult.OK)
			{
				FileOpen(openFileDialog1.FileName);
			}
		}

		private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Save As writes to the chosen file and keeps that name for later plain saves.
			saveFileDialog1.FileName = project.FileName; //initialize dialog box with current name
			DialogResult dr = saveFileDialog1.ShowDialog();
			if (dr == DialogResult.OK)
			{
				FileName = saveFileDialog1.FileName;
				FileSave();
			}
			
		}




		private void aboutNesTrackerToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Form f = new AboutBox1();
			f.ShowDialog();
		}

		private void filterToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// CheckOnClick has already flipped Checked when this runs, so the new state is copied
			// directly to the synth.
			synth.Filter = ((ToolStripMenuItem)sender).Checked;
		}

		private void toolStripMenuItem4_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem tsmi = (ToolStripMenuItem)sender;
			// The menu text is the recording state. CreateSynth compares against "Stop Recording"
			// too, so both strings must stay in step.
			if (tsmi.Text == "Record to Wav")
			{
				tsmi.Text = "Stop Recording";
				synth.StartRecording();				
			}
			else
			{
				tsmi.Text = "Record to Wav";
				synth.StopRecording();
			}
		}

		/// <summary>
		/// Handles saving out a ROM file
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void saveAsNSFToolStripMenuItem_Click(object sender, EventArgs e)
		{
			//initialize dialog to current filename, with new NSF file type extension
			saveFileDialog2.FileName = project.FileName.Split(new string[] { ".nest" }, StringSplitOptions.None)[0]
				+ ".nsf"; 
			DialogResult dr = saveFileDialog2.ShowDialog();
			if (dr != DialogResult.OK) return;

			string fname = saveFileDialog2.FileName;
			// FileMode.Create replaces an existing file. The stream is closed even if the
			// serializer throws.
			FileStream fs = new FileStream(fname, FileMode.Create);
			try
			{
				NSFSerializer nsfStore = new NSFSerializer(fs);			
				nsfStore.Write(project);
			}
			finally
			{
				fs.Close();
			}
		}

		private void keyCommandReferenceToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The help items pass an address to Process.Start, so the shell opens the page in the
			// default browser.
			Process.Start("http://docs.example/pub/1588223");
		}

		private void quickStartToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Process.Start("http://docs.example/pub/1588222");
		}

		private void changeLogToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Process.Start("http://docs.example/pub/1585878");
		}

		private void guideToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Process.Start("http://docs.example/pub/1588221");
		}

		private void latencyToolStripMenuItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			ToolStripMenuItem tsi = sender as ToolStripMenuItem;
			// This assumes every entry in the latency submenu is a ToolStripMenuItem with an int
			// Tag, as InitializeComponent sets them to 50, 100 and 200. Every entry is unchecked,
			// and only the clicked one rebuilds the synth and gets its check back.
			foreach (ToolStripMenuItem i in tsi.DropDownItems)
			{
				i.Checked = false;
				if (i == e.ClickedItem)
				{
					CreateSynth((int)e.ClickedItem.Tag);
					i.Checked = true;
				}
			}
		}


	}
}

/*
 * Drives the editing panels as a user would, finding child controls by type and setting their
 * values or sending keys, then checks the project objects they edit. StatusPanelTests share the
 * one main form of the "Form" collection and read the synth's private fields by reflection, so
 * every setting they change is put back in a finally block for later tests on that form.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Synorix.NesTracker.Song;
using Xunit;

namespace Synorix.NesTracker.Tests
{
	public class PanelTests
	{
		/// <summary>
		/// Yields depth-first, each control before its children, so Find returns the first match in
		/// that order.
		/// </summary>
		private static IEnumerable<Control> All(Control parent)
		{
			foreach (Control c in parent.Controls)
			{
				yield return c;
				foreach (Control d in All(c))
					yield return d;
			}
		}

		internal static T Find<T>(Control parent) where T : Control
		{
			// First throws when the parent holds no control of that type.
			return All(parent).OfType<T>().First();
		}

		internal static void Press(Control c, Keys k)
		{
			// OnKeyDown is protected, so it is invoked by reflection; the key reaches the handler
			// directly, without ProcessCmdKey.
			typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(c, new object[] { new KeyEventArgs(k) });
		}

		private static InstrumentPanel PanelWithProject(Project p, List<SampleEventArgs> changes)
		{
			InstrumentPanel panel = new InstrumentPanel();
			panel.CurrentInstrumentNumber = -1;
			// Hooked before SetSamples so that the events SetSamples raises are recorded too.
			panel.SampleChanged = (s, e) => changes.Add(e);
			panel.SetSamples(p.Samples);
			panel.SetPrograms(p.Instruments);
			return panel;
		}

		[Fact]
		public void HeaderViewWritesEditsIntoTheHeader()
		{
			ProjectHeader header = new ProjectHeader();
			SongHeaderView view = new SongHeaderView();
			view.Header = header;

			// Each edit is expected to land in the header at once, with no apply step.
			Find<TextBox>(view).Text = "Overworld";
			Find<NumericUpDown>(view).Value = 9;

			Assert.Equal("Overworld", header.SongName);
			Assert.Equal(9, header.InitialSpeed);
		}

		[Fact]
		public void SettingANewHeaderLeavesItsValues()
		{
			SongHeaderView view = new SongHeaderView();
			view.Header = new ProjectHeader { SongName = "Old", InitialSpeed = 3 };
			ProjectHeader fresh = new ProjectHeader();

			// Assigning a header is expected to show its own values, not to copy the old header's
			// into it.
			view.Header = fresh;

			Assert.Equal("", fresh.SongName);
			Assert.Equal(6, fresh.InitialSpeed);
			Assert.Equal("", Find<TextBox>(view).Text);
		}

		[Fact]
		public void HighlightChangeRaisesRowMajorChanged()
		{
			ProjectHeader header = new ProjectHeader();
			SongHeaderView view = new SongHeaderView();
			view.Header = header;
			int major = 0, minor = 0;
			// Reads the header inside the handler, so the assert proves the value was stored
			// before the event was raised.
			view.RowMajorChanged += (s, e) => major = header.RowHighlightMajor;
			view.RowMinorChanged += (s, e) => minor++;

			// The second NumericUpDown in walk order is the major highlight.
			All(view).OfType<NumericUpDown>().ElementAt(1).Value = 8;

			Assert.Equal(8, major);
			Assert.Equal(0, minor);
		}

		[Fact]
		public void SetSamplesHandsEverySlotOn()
		{
			Project p = new Project();
			List<SampleEventArgs> changes = new List<SampleEventArgs>();

			PanelWithProject(p, changes);

			Assert.Equal(Constants.DmcSampleCount, changes.Count);
			for (int i = 0; i < changes.Count; ++i)
			{
				Assert.Equal(i, changes[i].Index);
				Assert.Same(p.Samples[i], changes[i].Sample);
			}
		}

		[Fact]
		public void OversamplingAndLoopChangeTheChosenSample()
		{
			Project p = new Project();
			List<SampleEventArgs> changes = new List<SampleEventArgs>();
			InstrumentPanel panel = PanelWithProject(p, changes);
			// Drops the setup events so only the edits below are counted.
			changes.Clear();

			Find<ListBox>(panel).SelectedIndex = 3;
			Find<NumericUpDown>(panel).Value = 4;
			Find<CheckBox>(panel).Checked = true;

			Assert.Equal(4, p.Samples[3].Oversampling);
			Assert.True(p.Samples[3].Loop);
			// Two edits give two events, so selecting the slot raises none.
			Assert.Equal(2, changes.Count);
			Assert.All(changes, e => Assert.Equal(3, e.Index));
		}

		[Fact]
		public void NextAndPrevInstrumentStayWithinBounds()
		{
			InstrumentPanel panel = PanelWithProject(new Project(), new List<SampleEventArgs>());

			// Previous at the first instrument stays at 0, and Next at 15 stays at 15.
			panel.PrevInstrument();
			Assert.Equal(0, panel.CurrentInstrumentNumber);
			panel.NextInstrument();
			Assert.Equal(1, panel.CurrentInstrumentNumber);
			panel.CurrentInstrumentNumber = 15;
			panel.NextInstrument();
			Assert.Equal(15, panel.CurrentInstrumentNumber);
		}

		[Fact]
		public void InstrumentEditorEditsTheCurrentInstrument()
		{
			Project p = new Project();
			InstrumentPanel panel = PanelWithProject(p, new List<SampleEventArgs>());
			Find<ComboBox>(panel).SelectedIndex = 2;

			Press(Find<Editor>(panel), Keys.V);

			Assert.Equal(2, panel.CurrentInstrumentNumber);
			// Instrument 0 still starts with NoteOn, showing the key edits only the instrument
			// chosen in the combo box.
			Assert.Equal(InstrumentCommand.VibeRate, p.Instruments[2].CommandList[0].Cmd);
			Assert.Equal(InstrumentCommand.NoteOn, p.Instruments[0].CommandList[0].Cmd);
		}

		[Fact]
		public void SequenceEditorTakesPatternNumbers()
		{
			Sequence seq = new Sequence();
			SequenceEditor editor = new SequenceEditor();
			editor.Data = seq;

			Press(editor, Keys.D1);
			Press(editor, Keys.Right);
			Press(editor, Keys.D2);

			// The digit 1 lands as the tens of entry 0; after Right, 2 sets entry 1.
			Assert.Equal(10, seq.GetValueAt(0));
			Assert.Equal(2, seq.GetValueAt(1));
		}
	}


	[Collection("Form")]
	public class StatusPanelTests
	{
		private readonly FormFixture fixture;

		public StatusPanelTests(FormFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// Reads a private instance field of the form's synth object by reflection.
		/// </summary>
		private object SynthField(string name)
		{
			object synth = fixture.Get<object>("synth");
			return synth.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(synth);
		}

		[Fact]
		public void GainLoopAndFilterReachTheSynthAndOutliveALatencyChange()
		{
			SongStatusPanel panel = fixture.Get<SongStatusPanel>("songStatusPanel1");
			NumericUpDown gain = PanelTests.Find<NumericUpDown>(panel);
			CheckBox loop = PanelTests.Find<CheckBox>(panel);
			ToolStripMenuItem filter = fixture.Get<ToolStripMenuItem>("filterToolStripMenuItem");
			try
			{
				gain.Value = 3;
				loop.Checked = false;
				filter.PerformClick();
				// F9 is expected to leave channel 0 muted, and the recording started below is
				// expected not to outlive the latency change.
				PanelTests.Press(fixture.Form, Keys.F9);
				ToolStripMenuItem record = fixture.Get<ToolStripMenuItem>("toolStripMenuItem4");
				record.PerformClick();

				Assert.Equal(2.0 / 6.0, (double)SynthField("_gain"), 6);
				Assert.False((bool)SynthField("_loopPlayback"));

				// Choosing another latency is expected to carry gain, loop, filter and mute over
				// to the synth read after it, and to end recording with the menu text reset.
				fixture.Get<ToolStripMenuItem>("msToolStripMenuItem2").PerformClick();
				object synth = fixture.Get<object>("synth");
				Assert.False((bool)synth.GetType().GetField("Filter").GetValue(synth));
				Assert.Equal(2.0 / 6.0, (double)SynthField("_gain"), 6);
				Assert.False((bool)SynthField("_loopPlayback"));
				Assert.True(((Synth.Synth)synth).MutedChannels[0]);
				Assert.Equal("Record to Wav", record.Text);
				Assert.False((bool)SynthField("_recording"));
			}
			finally
			{
				// Puts back the panel defaults, toggles the filter and F9 again and picks the
				// other latency, since later tests share this form.
				gain.Value = 5;
				loop.Checked = true;
				filter.PerformClick();
				PanelTests.Press(fixture.Form, Keys.F9);
				fixture.Get<ToolStripMenuItem>("msToolStripMenuItem1").PerformClick();
			}
			// Panel gain 5 is expected to give synth gain 1.0, as 3 gave 2/6.
			Assert.Equal(1.0, (double)SynthField("_gain"), 6);
		}

		[Fact]
		public void SaveWritesAnOpenedSongBackToItsFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "nestracker-songs");
			Directory.CreateDirectory(folder);
			string path = Path.Combine(folder, "song.nest");
			using (FileStream fs = new FileStream(path, FileMode.Create))
				new Project().Pack(new BinaryWriter(fs));
			// Removes any song.nest from the working directory, so the check below shows the save
			// went to the opened file's folder.
			File.Delete("song.nest");
			MethodInfo setProject = typeof(NesTracker).GetMethod("SetProject", BindingFlags.NonPublic | BindingFlags.Instance);
			try
			{
				// FileOpen and FileSave are private, so they are called by reflection.
				typeof(NesTracker).GetMethod("FileOpen", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(fixture.Form, new object[] { path });
				fixture.Get<Project>("project").Header.SongName = "Saved";
				typeof(NesTracker).GetMethod("FileSave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(fixture.Form, null);

				Assert.False(File.Exists("song.nest"));
				Project saved = new Project();
				using (FileStream fs = new FileStream(path, FileMode.Open))
					saved.Unpack(new BinaryReader(fs));
				Assert.Equal("Saved", saved.Header.SongName);
			}
			finally
			{
				// Gives the shared form a fresh project so later tests do not start from the
				// opened song.
				setProject.Invoke(fixture.Form, new object[] { new Project() });
			}
		}
	}
}

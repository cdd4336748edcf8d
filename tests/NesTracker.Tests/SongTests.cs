/*
 * Checks the song model end to end: a sample song is saved and reopened through Pack and Unpack
 * and written as NSF, notes are typed through the pattern editor's key path, and paste, stretch,
 * shrink, interpolate, increment, insert and delete are checked on a volume column. Joining the
 * "Form" collection makes the shared main form exist before the editors and cells are used.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Synorix.Audio;
using Synorix.NesTracker.Song;
using Xunit;

namespace Synorix.NesTracker.Tests
{
	[Collection("Form")]
	public class SongTests
	{
		public SongTests(FormFixture form) { }

		private static string WriteWav(float[] data)
		{
			// The file name runs past 32 characters, so the reopened sample shows the name being
			// cut.
			string path = Path.Combine(Path.GetTempPath(), "nestracker-test-sample-of-a-long-name.wav");
			Sample s = new Sample();
			s.Data = data;
			using (FileStream fs = File.Create(path))
				s.ToStream().CopyTo(fs);
			return path;
		}

		private static Project MakeSong()
		{
			Project p = new Project();
			p.Header.SongName = "Tune";
			p.Header.ComposerName = "Me";
			p.Header.Copyright = "2026";
			p.Header.InitialSpeed = 4;
			p.RowHighlightMajor = 8;
			// Note 48 is nine semitones below 57, the A-4 of the channels' pitch formula, so it
			// shows as C-4; instrument 1 shows as B.
			PatternCell c = p.Patterns[0].GetCell(0, 0);
			c.Note = new NotePitch(48);
			c.Instrument = 1;
			c.Volume = 5;
			c.Delay = 3;
			p.Patterns[0].GetCell(3, 2).Note = NotePitch.NoteOff;
			p.Patterns[0].GetCell(4, 2).Volume = 7;
			// Column 5 is the speed column: 3 goes on row 1, and 0 on row 7 is stored as a cut.
			p.Patterns[0].Input(Keys.D3, 5, 1, 0);
			p.Patterns[0].Input(Keys.D0, 5, 7, 0);
			// Entry 1 becomes the loop start and entry 2 gets pattern 1, so the order list reads
			// 0, LP, 1.
			p.Sequence.Input(Keys.L, 0, 1, 0);
			p.Sequence.Input(Keys.D1, 0, 2, 1);
			// Command 1 of instrument 1 becomes a Wait, and its argument is then set to 4.
			p.Instruments[1].Input(Keys.W, 0, 1, 0);
			p.Instruments[1].Input(Keys.D4, 0, 1, 1);
			// A 16-point wave of two cycles, written through WriteWav and loaded into slot 2.
			p.Samples[2] = new DmcSample(WriteWav(new float[] { 0, 0.5f, 1, 0.5f, 0, -0.5f, -1, -0.5f, 0, 0.5f, 1, 0.5f, 0, -0.5f, -1, -0.5f }));
			p.Samples[2].Oversampling = 2;
			p.Samples[2].Loop = true;
			return p;
		}

		[Fact]
		public void SaveAndOpenGiveTheSameSong()
		{
			Project saved = MakeSong();
			string path = Path.Combine(Path.GetTempPath(), "nestracker-test.nest");
			using (FileStream fs = new FileStream(path, FileMode.Create))
				saved.Pack(new BinaryWriter(fs));
			Project opened = new Project();
			using (FileStream fs = new FileStream(path, FileMode.Open))
				opened.Unpack(new BinaryReader(fs));

			Assert.Equal("Tune", opened.Header.SongName);
			Assert.Equal("Me", opened.Header.ComposerName);
			Assert.Equal("2026", opened.Header.Copyright);
			Assert.Equal(4, opened.initialSpeed);
			Assert.Equal(8, opened.RowHighlightMajor);
			for (int row = 0; row < Pattern.DefaultSize; row++)
				Assert.Equal(saved.Patterns[0].GetRowString(row), opened.Patterns[0].GetRowString(row));
			Assert.Equal("C-4 B 5 3 ", opened.Patterns[0].GetRowString(0).Substring(0, 10));
			Assert.True(opened.Patterns[0].SpeedSettings[7].IsCut);
			Assert.Equal(new[] { 0, PatternIndex.LoopStart, 1, PatternIndex.Empty },
				new[] { opened.Sequence.GetValueAt(0), opened.Sequence.GetValueAt(1), opened.Sequence.GetValueAt(2), opened.Sequence.GetValueAt(3) });
			InstrumentElement e = opened.Instruments[1].CommandList[1];
			Assert.Equal(InstrumentCommand.Wait, e.Cmd);
			Assert.Equal(4, e.Arg);
			DmcSample s = opened.Samples[2];
			// The file's name is cut to the 32 characters that the song keeps.
			Assert.Equal("nestracker-test-sample-of-a-long", s.Name);
			Assert.True(s.Loop);
			Assert.Equal(2, s.Oversampling);
			Assert.Equal(saved.Samples[2].DmcData, s.DmcData);
			// Slot 3 was never set, so it comes back empty.
			Assert.Equal(0, opened.Samples[3].Length);
		}

		[Fact]
		public void NsfHoldsTheEngineWithTheNamesThenTheSongData()
		{
			MemoryStream ms = new MemoryStream();
			Project song = MakeSong();
			// Pattern 1 gets speed 3 on row 0, 5 on row 1 and a cut on row 18.
			song.Patterns[1].Input(Keys.D3, 5, 0, 0);
			song.Patterns[1].Input(Keys.D5, 5, 1, 0);
			song.Patterns[1].Input(Keys.D0, 5, 18, 0);
			new NSFSerializer(ms).Write(song);
			byte[] nsf = ms.ToArray();

			Assert.Equal("NESM\x1a", Encoding.ASCII.GetString(nsf, 0, 5));
			Assert.Equal("Tune\0", Encoding.ASCII.GetString(nsf, 14, 5));
			Assert.Equal("Me\0", Encoding.ASCII.GetString(nsf, 46, 3));
			Assert.Equal("2026\0", Encoding.ASCII.GetString(nsf, 78, 5));
			int dataStart = Properties.Resources.nesengine.Length;
			// Song data follows the engine image, and its first byte is expected to be the initial
			// speed 4.
			Assert.Equal(4, nsf[dataStart]);
			// The sequence pointer addresses its data as loaded at $8000 after the header: its
			// length byte counts the two real orders plus two, then the loop order (1) plus two.
			int sequence = nsf[dataStart + 6] | nsf[dataStart + 7] << 8;
			Assert.Equal(new byte[] { 4, 3 }, new[] { nsf[sequence - 0x8000 + 128], nsf[sequence - 0x8000 + 129] });
			// Pattern 1 is 19 rows, up to its cut; only its speed column has data: speed 3 on row 0,
			// then packed rows: a header byte (entry 0 is a value), +2 and a skip of 15, and the
			// cut row as a skip of 0.
			int pattern = (nsf[dataStart + 14] | nsf[dataStart + 15] << 8) - 0x8000 + 128;
			Assert.Equal(new byte[] { 19, 0, 0, 0, 0, 0x10, 3, 0, 0x01, 0xF2, 0x00 }, new ArraySegment<byte>(nsf, pattern, 11));
		}

		[Fact]
		public void NotesAreTypedAtTheBaseOctaveAndTransposed()
		{
			KeyedPatternEditor editor = new KeyedPatternEditor();
			Pattern pattern = new Pattern();
			editor.Data = pattern;
			// BaseOctave and CurrentInstrumentNumber are static, so they are set directly and the
			// instrument is put back at the end.
			NesTracker.BaseOctave = 3;
			NesTracker.CurrentInstrumentNumber = 2;
			// Z types C at the base octave and Q the C above; each of the four keys moves the
			// cursor down one row.
			editor.Press(Keys.Z, Keys.Q, PatternCell.NoteOffKey, Keys.OemPeriod);
			Assert.Equal("C-3 C . |", pattern.GetCell(0, 0).ToString());
			Assert.Equal("C-4 C . |", pattern.GetCell(0, 1).ToString());
			Assert.True(pattern.GetCell(0, 2).Note.IsNoteOff());
			Assert.Equal(4, editor.CursorRow);

			// Together these shortcuts move the top note from C-3 to C#2, eleven semitones down.
			editor.Press(Keys.Alt | Keys.L, Keys.Alt | Keys.L, Keys.Alt | Keys.Q, Keys.Control | Keys.Alt | Keys.A);
			Assert.Equal("C#2", pattern.GetCell(0, 0).Note.ToString());
			// Two Rights reach the volume; 9 is refused because volumes run 0-8, so 5 is stored.
			editor.Press(Keys.Right, Keys.Right, Keys.D9, Keys.D5);
			Assert.Equal(5, pattern.GetCell(0, 4).Volume);
			NesTracker.CurrentInstrumentNumber = 1;
			editor.Press(Keys.Alt | Keys.S, Keys.Alt | Keys.W);
			Assert.Equal(1, pattern.GetCell(0, 1).Instrument);
			Assert.False(pattern.GetCell(0, 4).HasVolume);
			NesTracker.CurrentInstrumentNumber = -1;
		}

		[Fact]
		public void EditorsTakeTheLettersOfTheMenuMnemonics()
		{
			foreach (Control editor in new Control[] { new PatternEditor(), new Editor(1, new Instrument(null)) })
				foreach (char c in "foh")
				{
					// Reading Handle creates the window; MessageNeeded means the editor keeps the
					// character rather than it going to menu mnemonic handling.
					Message m = Message.Create(editor.Handle, 0x0102, (IntPtr)c, IntPtr.Zero); // WM_CHAR
					Assert.Equal(PreProcessControlState.MessageNeeded, editor.PreProcessControlMessage(ref m));
				}
		}

		private static Pattern Column(params int[] volumes)
		{
			Pattern p = new Pattern();
			// Each value is a row's volume; -1 leaves the row without one, shown as "." by
			// Volumes.
			for (int r = 0; r < volumes.Length; r++)
				p.GetCell(0, r).Volume = volumes[r];
			return p;
		}

		private static string Volumes(Pattern p, int rows)
		{
			string s = "";
			for (int r = 0; r < rows; r++)
				s += p.GetCell(0, r).HasVolume ? p.GetCell(0, r).Volume.ToString() : ".";
			return s;
		}

		[Fact]
		public void PasteOverwritesInsertsOrMixes()
		{
			// The clip is one column of two rows: volume 1, then none.
			DataCell[][] clip = Column(1, -1).GetPortion(new Rectangle(0, 0, 1, 2));
			Pattern p = Column(5, 6, 7);
			p.Paste(clip, new Point(0, 1), false, false);
			// Overwrite pastes the empty cell too, clearing row 2.
			Assert.Equal("51.", Volumes(p, 3));
			p = Column(5, 6, 7);
			p.Paste(clip, new Point(0, 1), true, false);
			// Insert pushes 6 and 7 down by the clip's two rows.
			Assert.Equal("51.67", Volumes(p, 5));
			p = Column(5, -1, 7);
			p.Paste(Column(1, 2, 3).GetPortion(new Rectangle(0, 0, 1, 3)), new Point(0, 0), false, true);
			// Mix fills only the empty row 1; rows 0 and 2 keep 5 and 7.
			Assert.Equal("527", Volumes(p, 3));
			// A note column pasted onto the speed column is left out.
			p.Paste(clip, new Point(5, 0), false, false);
			Assert.True(p.SpeedSettings[0].IsEmpty);
		}

		[Fact]
		public void StretchSpreadsAndShrinkCloses()
		{
			Pattern p = Column(1, 2, 3);
			p.Stretch(new Rectangle(0, 0, 1, 3));
			// Each row moves to every second row across double the height; Shrink takes every
			// second row back.
			Assert.Equal("1.2.3.", Volumes(p, 6));
			p.Shrink(new Rectangle(0, 0, 1, 6));
			Assert.Equal("123...", Volumes(p, 6));
		}

		[Fact]
		public void InterpolateSlidesBetweenTheEndsAndIncrementSkipsEmptyCells()
		{
			Pattern p = Column(0, -1, -1, -1, 8);
			p.InterpolateValues(new Rectangle(0, 0, 1, 5));
			// From 0 to 8 across four steps gives a step of 2.
			Assert.Equal("02468", Volumes(p, 5));
			p.GetCell(0, 1).ClearVolume();
			p.IncrementValues(new Rectangle(0, 0, 6, 5), 1);
			// Increment skips the emptied row 1 and holds 8 at the volume maximum.
			Assert.Equal("1.578", Volumes(p, 5));
		}

		[Fact]
		public void IncrementAndInterpolateLeaveNoteOffs()
		{
			Pattern p = new Pattern();
			p.GetCell(0, 0).Note = new NotePitch(48);
			p.GetCell(0, 1).Note = NotePitch.NoteOff;
			p.GetCell(0, 2).Note = new NotePitch(52);
			p.IncrementValues(new Rectangle(0, 0, 1, 3), 1);
			Assert.True(p.GetCell(0, 1).Note.IsNoteOff());
			// The note-off is left alone while 52 rises to 53; interpolating between 48 and 53
			// keeps it too.
			Assert.Equal(53, p.GetCell(0, 2).Note.Number);
			p.InterpolateValues(new Rectangle(0, 0, 1, 3));
			Assert.True(p.GetCell(0, 1).Note.IsNoteOff());
		}

		[Fact]
		public void InsertAndDeleteShiftOneColumn()
		{
			Pattern p = Column(1, 2, 3);
			p.GetCell(1, 0).Volume = 4;
			// Shifts only column 0 from row 1 down; column 1 keeps its 4.
			p.InsertRow(0, 1);
			Assert.Equal("1.23", Volumes(p, 4));
			Assert.Equal(4, p.GetCell(1, 0).Volume);
			p.DeleteRow(0, 0);
			Assert.Equal(".23.", Volumes(p, 4));
		}

		[Fact]
		public void CellSubcellsTakeOnlyTheirKeys()
		{
			PatternCell c = new PatternCell();
			// The instrument subcell takes P but not Q, the volume subcell refuses 9 but takes
			// keypad 8, and the delay subcell takes 4.
			Assert.True(c.Input(1, Keys.P));
			Assert.False(c.Input(1, Keys.Q));
			Assert.False(c.Input(2, Keys.D9));
			Assert.True(c.Input(2, Keys.NumPad8));
			Assert.True(c.Input(3, Keys.D4));
			Assert.Equal("... P 8 4", c.ToString());
			Assert.True(c.IsolatedVolume);
			c.Input(2, Keys.OemPeriod);
			Assert.False(c.HasVolume);
			SpeedSetting s = new SpeedSetting();
			s.Input(0, Keys.D0);
			// A speed of 0 shows as =, the cut.
			Assert.Equal("=", s.ToString());
		}

		[Fact]
		public void OrderListLoopsFromItsLpEntryAndEndsPastItsLength()
		{
			Sequence seq = new Sequence();
			Assert.Equal(0, seq.GetLoopStart());
			seq.Input(Keys.L, 0, 3, 0);
			Assert.Equal(3, seq.GetLoopStart());
			Assert.Equal("LP ", seq.GetRowString(3));
			// Reading past the end gives Empty rather than throwing.
			Assert.Equal(PatternIndex.Empty, seq.GetValueAt(seq.Length));
			Assert.Equal(7, Sequence.CreateSinglePatternSequence(7).GetValueAt(0));
		}

		[Fact]
		public void SampleReadsSixteenBitStereoAsMono()
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			w.Write("RIFF".ToCharArray());
			w.Write(44);
			w.Write("WAVEfmt ".ToCharArray());
			w.Write(16);
			w.Write((short)1);
			w.Write((short)2);
			w.Write(8000);
			w.Write(32000);
			w.Write((short)4);
			w.Write((short)16);
			w.Write("data".ToCharArray());
			w.Write(8);
			// Two stereo frames at 16 bits: (0.5 + 0) / 2 = 0.25, then (-1 + -1) / 2 = -1.
			foreach (short v in new short[] { 16384, 0, -32768, -32768 })
				w.Write(v);
			ms.Position = 0;
			Sample s = new Sample(ms);
			Assert.Equal(new[] { 0.25f, -1f }, s.Data);
			// Written back as 16-bit mono, 0.25 becomes 8192 and -1 becomes -32768, which read
			// back exactly.
			Sample back = new Sample(s.ToStream());
			Assert.Equal(s.Data, back.Data);
		}
	}
}

/*
 * Tests the NES synth engine end to end and its channels, DMC samples, recorder and low-pass
 * filter one at a time. PlayNote builds a one-note project and starts playback. Mix pulls rendered
 * audio through an unmanaged buffer, and Peak measures its loudness. Channel builds a square
 * channel with a chosen command list that is driven frame by frame, and Sounds checks it for any
 * nonzero output.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Synorix.Audio;
using Synorix.NesTracker.Song;
using Synorix.NesTracker.Synth;
using Xunit;
using SynthEngine = Synorix.NesTracker.Synth.Synth;

namespace Synorix.NesTracker.Tests
{
	public class SynthTests
	{
		private const int C4 = 48; // C-4: noise period index 0, the shortest timer step

		/// <summary>
		/// Puts C4 with instrument 0 and volume 8 in row 0 of pattern 0. beforePlay runs after
		/// SetProject but before Play, so a setting such as a mute is in place for the first frame.
		/// </summary>
		private static SynthEngine PlayNote(int channel, Action<SynthEngine> beforePlay = null)
		{
			Project project = new Project();
			PatternCell cell = project.Patterns[0].GetCell(channel, 0);
			cell.Note = new NotePitch(C4);
			cell.Instrument = 0;
			cell.Volume = 8;
			SynthEngine synth = new SynthEngine();
			synth.SetProject(project);
			if (beforePlay != null)
				beforePlay(synth);
			synth.Play(project.Sequence);
			return synth;
		}

		/// <summary>
		/// Mixes 16-bit stereo and returns the left samples.
		/// </summary>
		private static short[] Mix(SynthEngine synth, int samples)
		{
			// Each stereo frame is two 16-bit values, four bytes, so 4096 samples take 16384 bytes
			// and fill 8192 shorts.
			IntPtr ptr = Marshal.AllocHGlobal(samples * 4);
			try
			{
				synth.Mix(ptr, samples * 4);
				short[] stereo = new short[samples * 2];
				Marshal.Copy(ptr, stereo, 0, stereo.Length);
				// Left and right values alternate, so the even indices are the left channel.
				return stereo.Where((s, i) => i % 2 == 0).ToArray();
			}
			finally
			{
				Marshal.FreeHGlobal(ptr);
			}
		}

		private static int Peak(short[] samples)
		{
			// Widening to int first keeps Math.Abs from throwing on short.MinValue.
			return samples.Max(s => Math.Abs((int)s));
		}

		[Theory]
		[InlineData(0)]
		[InlineData(2)]
		[InlineData(3)]
		public void PlayedNoteSoundsOnSquareTriangleAndNoise(int channel)
		{
			// Channels 0, 2 and 3 must peak above 500 of the 32767 range within 4096 samples.
			Assert.True(Peak(Mix(PlayNote(channel), 4096)) > 500);
		}

		[Fact]
		public void MutedChannelIsSilent()
		{
			SynthEngine synth = PlayNote(0, s => s.ToggleMute(0));
			Assert.Equal(0, Peak(Mix(synth, 4096)));
		}

		[Fact]
		public void StopPlayingSilencesOnceTheFilterSettles()
		{
			SynthEngine synth = PlayNote(0);
			Mix(synth, 2048);
			synth.StopPlaying();
			short[] after = Mix(synth, 8192);
			// Skipping 6144 of the 8192 samples leaves the last 2048, by which time the filter
			// tail must have decayed to within 1.
			Assert.True(Peak(after.Skip(6144).ToArray()) <= 1);
		}

		private static SquareWaveChannel Channel(params InstrumentElement[] commands)
		{
			Project project = new Project();
			Instrument inst = project.Instruments[0];
			// Every slot past the given commands is overwritten with a default element, so the
			// list holds only the commands passed in.
			for (int i = 0; i < inst.CommandList.Length; i++)
				inst.CommandList[i] = i < commands.Length ? commands[i] : new InstrumentElement();
			SquareWaveChannel c = new SquareWaveChannel();
			c.Instrument = inst;
			c.ChannelVolume = 8;
			c.Note = new NotePitch(C4);
			return c;
		}

		private static bool Sounds(ChannelBase c)
		{
			return c.Mix(2000).Any(v => v != 0);
		}

		[Fact]
		public void WaitDelaysTheFollowingCommands()
		{
			// Wait 3 comes before NoteOn, so frames one to three are silent and the fourth frame
			// sounds.
			ChannelBase c = Channel(new InstrumentElement(InstrumentCommand.Wait, 3), new InstrumentElement(InstrumentCommand.NoteOn, 2));
			for (int frame = 0; frame < 3; frame++)
			{
				c.NextFrame();
				Assert.False(Sounds(c));
			}
			c.NextFrame();
			Assert.True(Sounds(c));
		}

		[Fact]
		public void SetVolumeZeroSilences()
		{
			// NoteOn sounds on the first frame, Wait 1 holds it, and SetVolume 0 takes effect on
			// the second frame.
			ChannelBase c = Channel(new InstrumentElement(InstrumentCommand.NoteOn, 2), new InstrumentElement(InstrumentCommand.Wait, 1),
				new InstrumentElement(InstrumentCommand.SetVolume, 0));
			c.NextFrame();
			Assert.True(Sounds(c));
			c.NextFrame();
			Assert.False(Sounds(c));
		}

		[Fact]
		public async Task EndlessLoopWithoutWaitDoesNotHang()
		{
			ChannelBase c = Channel(new InstrumentElement(InstrumentCommand.NoteOn, 2), new InstrumentElement(InstrumentCommand.LoopStart, 0),
				new InstrumentElement(InstrumentCommand.VibeRate, 1), new InstrumentElement(InstrumentCommand.LoopEnd, 0));
			// The loop body has no Wait, so the test passes only if two frames finish on a worker
			// within five seconds. WhenAny returns whichever task completes first.
			Task run = Task.Run(() => { c.NextFrame(); c.NextFrame(); });
			Assert.Same(run, await Task.WhenAny(run, Task.Delay(5000)));
		}

		[Fact]
		public void SongLoopsFromItsLpEntryUntilLoopingIsOff()
		{
			Project project = new Project();
			project.Patterns[0].Input(Keys.D0, 5, 0, 0);
			project.Patterns[1].Input(Keys.D0, 5, 0, 0);
			project.Sequence.Input(Keys.L, 0, 1, 0);
			project.Sequence.Input(Keys.D1, 0, 2, 1);
			SynthEngine synth = new SynthEngine();
			synth.SetProject(project);
			int rows = 0;
			synth.NewRow += (s, e) => rows++;
			synth.Play(project.Sequence);
			// After 44100 samples, playback must still be running at order 2 on pattern 1, having
			// passed 9 to 11 rows.
			Mix(synth, 44100);
			Assert.True(synth.Playing);
			Assert.Equal(2, synth.CurrentOrder);
			Assert.Equal(1, synth.CurrentPatternNumber);
			Assert.InRange(rows, 9, 11);
			synth.LoopPlayback = false;
			// Once looping is off, 8820 more samples are enough for playback to end.
			Mix(synth, 8820);
			Assert.False(synth.Playing);
		}

		[Fact]
		public void PreviewedNoteSoundsUntilItsChannelStops()
		{
			SynthEngine synth = new SynthEngine();
			synth.SetProject(new Project());
			// Previews a note on channel 1 without a song playing. StopChannel must then fade it
			// to silence like StopPlaying does.
			synth.StartInstrument(1, new PatternCell { Note = new NotePitch(C4), Instrument = 0 });
			Assert.True(Peak(Mix(synth, 4096)) > 500);
			synth.StopChannel(1);
			Assert.True(Peak(Mix(synth, 8192).Skip(6144).ToArray()) <= 1);
		}

		[Fact]
		public void DmcChannelPlaysTheInstrumentsSampleAndStaysSilentWithoutAnInstrument()
		{
			SynthEngine synth = new SynthEngine();
			Project project = new Project();
			project.Patterns[0].GetCell(4, 0).Note = new NotePitch(C4);
			synth.SetProject(project);
			synth.Play(project.Sequence);
			// A DMC note with no instrument in its cell must stay silent.
			Assert.Equal(0, Peak(Mix(synth, 4096)));

			Sample wave = new Sample();
			// 4000 samples of a square wave that flips between 1 and -1 every 50 samples.
			wave.Data = Enumerable.Range(0, 4000).Select(i => i / 50 % 2 == 0 ? 1f : -1f).ToArray();
			string path = Path.Combine(Path.GetTempPath(), "nestracker-dmc.wav");
			using (FileStream fs = File.Create(path))
				wave.ToStream().CopyTo(fs);
			synth.SetSample(1, new DmcSample(path));
			// The cell now names instrument 1, which matches the slot the sample was just set on.
			project.Patterns[0].GetCell(4, 0).Instrument = 1;
			synth.Play(project.Sequence);
			Assert.True(Peak(Mix(synth, 4096)) > 500);

			// Unfiltered, the mix never goes below zero: a loud level at top gain is clipped, not
			// wrapped.
			synth.Filter = false;
			synth.Gain = 8;
			Assert.True(Mix(synth, 4096).Min() >= 0);

			// A note that starts while the last one fades out is not cut by that fade.
			wave.Data = Enumerable.Repeat(1f, 800).ToArray();
			using (FileStream fs = File.Create(path))
				wave.ToStream().CopyTo(fs);
			DmcChannel c = new DmcChannel();
			c.SetSample(0, new DmcSample(path));
			c.Instrument = project.Instruments[0];
			c.ChannelVolume = 8;
			c.Note = new NotePitch(C4);
			c.NextFrame();
			// Mixing 8800 samples plays out the first note before the second NoteOn arrives, and
			// that note's final sample must still be positive.
			c.Mix(8800);
			c.Note = new NotePitch(C4);
			c.NextFrame();
			Assert.True(c.Mix(2000).Last() > 0);

			// A slot with no sample but Loop ticked stays silent instead of failing.
			c.SetSample(1, new DmcSample { Loop = true });
			c.Instrument = project.Instruments[1];
			c.Note = new NotePitch(C4);
			c.NextFrame();
			// The slot is given a DmcSample with Loop set and no file.
			Assert.Equal(0, c.Mix(2000).Last());
		}

		[Fact]
		public void RecordingWritesTheMixToAWaveFile()
		{
			SynthEngine synth = PlayNote(0);
			synth.StartRecording();
			Mix(synth, 4410);
			synth.StopRecording();
			// Recording goes to NesTrackerOutput.wav in the working directory, and its length must
			// equal the 4410 samples mixed.
			using (FileStream fs = File.OpenRead("NesTrackerOutput.wav"))
			{
				Sample s = new Sample(fs);
				Assert.Equal(4410, s.Length);
				Assert.True(s.Data.Max() > 0.01);
			}

			// A second take holds only itself, and a stop with nothing recording keeps the file.
			synth.StartRecording();
			Mix(synth, 441);
			synth.StopRecording();
			// A fresh engine that never started recording stops without touching the file, so the
			// file still holds the 441-sample take.
			new SynthEngine().StopRecording();
			using (FileStream fs = File.OpenRead("NesTrackerOutput.wav"))
				Assert.Equal(441, new Sample(fs).Length);
		}

		[Fact]
		public async Task HighestSquareNoteDoesNotHang()
		{
			ChannelBase c = Channel(new InstrumentElement(InstrumentCommand.NoteOn, 2));
			c.Note = new NotePitch(119);
			c.NextFrame();
			// Note 119 is mixed on a worker, and the test passes only if it returns within five
			// seconds.
			Task run = Task.Run(() => c.Mix(100));
			Assert.Same(run, await Task.WhenAny(run, Task.Delay(5000)));
		}

		[Fact]
		public void LowPassAttenuatesHighToneAndPassesLowTone()
		{
			Func<double, double> peak = freq =>
			{
				Filter f = new Filter(44100, true);
				// Sets the cutoff to 9000 Hz. An 18000 Hz tone must peak below 0.3 and a 500 Hz
				// tone above 0.9 once the first 2000 samples of transient are skipped.
				f.SetParams(9000, 1.0);
				double max = 0;
				for (int i = 0; i < 4410; i++)
				{
					double y = f.Process(Math.Sin(2 * Math.PI * freq * i / 44100));
					if (i > 2000)
						max = Math.Max(max, Math.Abs(y));
				}
				return max;
			};
			Assert.True(peak(18000) < 0.3);
			Assert.True(peak(500) > 0.9);
		}
	}
}

/*
 * Emulates a five-channel sound chip with two square channels, a triangle, a noise and a DMC
 * channel, mixed into a double buffer. Mix runs the channels in chunks that end on frame
 * boundaries and calls NextFrame about 60 times per second of output. NextFrame advances the host
 * synth first and then each channel. Channel levels are combined through two static non-linear
 * lookup tables, and the mute, solo, stop and mix calls share one lock.
 */
using System;
using Synorix.NesTracker.Song;

using Synorix.Audio;

namespace Synorix.NesTracker.Synth
{
	internal class SoundChip
	{
		private readonly ChannelBase[] _channels;
		private double t_frameTimer = 0;

		private Instrument[] _instruments;
		private Synth _hostSynth;
		private readonly double FrameClockRatio;

		private object ChannelLock = new object();

		private int _soloChannel = -1;

		private static readonly float[] SquareTable;
		private static readonly float[] TndTable;

		static SoundChip()
		{
			SquareTable = new float[31];
			TndTable = new float[203];

			// generate lookup table pair

			for (int n = 0; n < SquareTable.Length; n++)
				SquareTable[n] = 95.52f / (8128f / n + 100f);

			// Indices run from 0 to 202, the range of 3*triangle + 2*noise + DMC that the mixer
			// looks up. At index 0 the division by zero gives infinity, so the entry is 0, as in
			// the square table.
			for (int n = 0; n < TndTable.Length; n++)
				TndTable[n] = 163.67f / (24329f/n + 100f);

		}
		
		public SoundChip(Synth hostSynth, Instrument[] instruments, int mixingRate)
		{
			_instruments = instruments;
			_hostSynth = hostSynth;

			_channels = new ChannelBase[5] {
											new SquareWaveChannel(),
											new SquareWaveChannel(),
											new TriangleWaveChannel(),
											new NoiseChannel(),
											new DmcChannel()
										   };
			if (mixingRate == 22050)
			{
				foreach (ChannelBase c in _channels)
					c.HighMixingQuality = false;
			}

			// Samples per frame, kept fractional. At 44100 Hz this is about 735.01, and the
			// remainder carries into later frames through t_frameTimer.
			FrameClockRatio = ((double)mixingRate) / 59.999;
		}

		public bool[] MutedChannels
		{
			get
			{
				lock (ChannelLock)
				{
					bool[] mutedArray = new bool[_channels.Length];
					for (int i = 0; i < mutedArray.Length; i++)
					{
						mutedArray[i] = _channels[i].Muted;
					}

					return mutedArray;
				}
			}
		}

		public void ToggleMute(int channel)
		{
			lock (ChannelLock)
				_channels[channel].ToggleMute();
		}

		public void ToggleSolo(int channel)
		{
			lock (ChannelLock)
			{
				// Soloing the channel that is already soloed unmutes every channel, so mute states
				// set before soloing are lost.
				if (_soloChannel == channel)
				{
					// turn off soloing, reset mute states
					foreach (ChannelBase c in _channels)
						c.Muted = false;

					_soloChannel = -1;
				}
				else
				{
					_soloChannel = channel;
					for (int i = 0; i < _channels.Length; i++)
					{
						_channels[i].Muted = true;
					}
					_channels[_soloChannel].Muted = false;
				
					_soloChannel = channel;
				}
			}
		}

		#region Operations
		public void Stop()
		{
			for (int i = 0; i < _channels.Length; i++)
				Stop(i);
		}

		public void Stop(int chan)
		{
			lock (ChannelLock)
				_channels[chan].Stop();
		}

		public void SetDmcSample(int index, DmcSample smp)
		{
			(_channels[4] as DmcChannel).SetSample(index, smp);
		}

		public void LoadCell(int chanNum, PatternCell cell)
		{
			ChannelBase c = _channels[chanNum];
			NotePitch note = cell.Note;
			int volume = cell.Volume;
			int instrument = cell.Instrument;

			if (note.IsNoteOff())
			{
				c.Stop();
				return;
			}
		
			if (note.IsEmpty())
			{
				if (instrument >= 0)
					c.Instrument = _instruments[instrument];
			}
			else
			{
				c.Note = note;
				// A new note with no volume plays at 8. An empty note only swaps the instrument,
				// and a negative instrument or volume leaves the channel's value unchanged.
				if (volume < 0)
					volume = 8; // max
				if (instrument >= 0)
					c.Instrument = _instruments[instrument];
			}
		
			if (volume >= 0)
				c.ChannelVolume = volume;
		}		

		public void Mix(ref double[] buffer)
		{
			lock (ChannelLock)
			{
				double writtenSamples = 0;
				double remaining;
				int nowWriting;

				while (writtenSamples < buffer.Length)
				{
					remaining = buffer.Length - writtenSamples;

					if (t_frameTimer <= 0)
						NextFrame();

					// don't fill more than the current frame demands
					if (t_frameTimer <= remaining)
						remaining = t_frameTimer;

					// Rounds the chunk up to whole samples but advances writtenSamples only by the
					// fractional amount, so the next chunk starts at the truncated index and
					// rewrites that sample. For example, a 1024-sample buffer with a 735.01 timer
					// first writes 736 samples, then 289 samples starting at index 735.
					nowWriting = (int)Math.Ceiling(remaining);

					int[] ch1Data = _channels[0].Mix(nowWriting);
					int[] ch2Data = _channels[1].Mix(nowWriting);
					int[] ch3Data = _channels[2].Mix(nowWriting);
					int[] ch4Data = _channels[3].Mix(nowWriting);
					int[] ch5Data = _channels[4].Mix(nowWriting);

					for (int s = 0; s < nowWriting; s++)
					{
						buffer[(int)writtenSamples + s] = SquareTable[ch1Data[s] + ch2Data[s]];
						buffer[(int)writtenSamples + s] += TndTable[3 * ch3Data[s] + 2 * ch4Data[s] + ch5Data[s]];
					}

					writtenSamples += remaining;
					t_frameTimer -= remaining;
				}
			}
		}

		public void NextFrame()
		{
			_hostSynth.NextFrame();
			foreach (ChannelBase c in _channels)
				c.NextFrame();

			t_frameTimer += FrameClockRatio;
		}
		#endregion

		public void SetInputDevice(IAudioMachine machine)
		{
		}
	}
}

/*
 * Holds mono audio as floats in [-1, 1] and converts it to and from RIFF WAVE PCM. The stream
 * constructor walks the chunks, taking channels, rate and bit depth from "fmt " and mixing each
 * frame of "data" down to one float. ToStream writes a 44-byte mono header and the clamped samples
 * at the kept rate and depth, so a sample read and written back keeps its rate.
 */
using System;
using System.IO;

namespace Synorix.Audio
{
	/// <summary>
	/// Mono sound held as floats from -1 to 1, read from and written to RIFF WAVE PCM.
	/// </summary>
	class Sample
	{
		private float[] _data = new float[0];
		private int _sampleRate = 44100;
		private int _bitRate = 16;

		public Sample() { }

		/// <summary>
		/// Reads a WAV of 8- or 16-bit PCM, mono or stereo; stereo is mixed down to mono.
		/// </summary>
		public Sample(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			if (new string(reader.ReadChars(4)) != "RIFF")
				throw new FileLoadException("Not a WAV file!");
			// The RIFF size is read and not checked; the chunk loop runs to the stream's real
			// length instead.
			reader.ReadInt32();
			if (new string(reader.ReadChars(4)) != "WAVE")
				throw new FileLoadException("Not a WAV file!");
			int channels = 1;
			while (stream.Position + 8 <= stream.Length)
			{
				string id = new string(reader.ReadChars(4));
				int size = reader.ReadInt32();
				// Chunks are padded to an even length, so a 7-byte chunk is skipped as 8; seeking
				// here also skips any bytes of a fmt chunk longer than 16.
				long next = stream.Position + size + (size & 1);
				if (id == "fmt ")
				{
					if (reader.ReadInt16() != 1)
						throw new FileLoadException("Only PCM WAV files can be read!");
					channels = reader.ReadInt16();
					_sampleRate = reader.ReadInt32();
					reader.ReadInt32();
					reader.ReadInt16();
					_bitRate = reader.ReadInt16();
					if (_bitRate != 8 && _bitRate != 16)
						throw new FileLoadException("Only 8- or 16-bit WAV files can be read!");
				}
				else if (id == "data")
				{
					// A data chunk met before any fmt chunk is read as 16-bit mono, the field
					// defaults.
					int bytes = _bitRate / 8;
					byte[] raw = reader.ReadBytes(size);
					// Trailing bytes short of a full frame are dropped.
					_data = new float[raw.Length / bytes / channels];
					for (int i = 0; i < _data.Length; ++i)
					{
						float sum = 0;
						for (int c = 0; c < channels; ++c)
						{
							int at = (i * channels + c) * bytes;
							// 8-bit PCM is unsigned around 128, so byte 192 gives 0.5; 16-bit is
							// signed, so 16384 gives 0.5.
							sum += bytes == 1 ? (raw[at] - 128) / 128f : BitConverter.ToInt16(raw, at) / 32768f;
						}
						_data[i] = sum / channels;
					}
					// Stops at the first data chunk; later chunks are not read.
					return;
				}
				stream.Position = next;
			}
		}

		public float[] Data
		{
			get { return _data; }
			set { _data = value; }
		}

		public int Length
		{
			get { return _data.Length; }
		}

		/// <summary>
		/// The bits per sample that ToStream writes: 8 or 16.
		/// </summary>
		public int BitRate
		{
			get { return _bitRate; }
			set { _bitRate = value; }
		}

		public void TrimEnd(int max)
		{
			if (_data.Length > max)
				Array.Resize(ref _data, max);
		}

		/// <summary>
		/// A mono WAV of the samples, positioned at its start.
		/// </summary>
		public Stream ToStream()
		{
			int bytes = _bitRate / 8;
			MemoryStream ms = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(ms);
			writer.Write("RIFF".ToCharArray());
			// 36 covers "WAVE", the fmt chunk with its header, and the data chunk header.
			writer.Write(36 + _data.Length * bytes);
			writer.Write("WAVEfmt ".ToCharArray());
			writer.Write(16);
			writer.Write((short)1);
			writer.Write((short)1);
			writer.Write(_sampleRate);
			writer.Write(_sampleRate * bytes);
			writer.Write((short)bytes);
			writer.Write((short)_bitRate);
			writer.Write("data".ToCharArray());
			writer.Write(_data.Length * bytes);
			foreach (float f in _data)
			{
				// Clamped before scaling: at 8 bits 1.0 gives 256, held at 255; at 16 bits 1.0
				// gives 32768, held at 32767.
				float v = Math.Max(-1f, Math.Min(1f, f));
				if (bytes == 1)
					writer.Write((byte)Math.Min(255, (int)(v * 128 + 128)));
				else
					writer.Write((short)Math.Min(32767, (int)(v * 32768)));
			}
			writer.Flush();
			ms.Position = 0;
			return ms;
		}
	}
}

using System;
using System.IO;

using Synorix.Audio;

namespace Synorix.NesTracker.Song
{
	/// <summary>
	/// Holds the source wave plus the delta-modulation bits derived from it; DmcData is rebuilt
	/// from the wave whenever Oversampling is set or a sample is unpacked.
	/// </summary>
	internal class DmcSample
	{
		private Sample _originalSample;
		private bool _loop;

		private readonly int MaxLength = 32648;

		private string _name = "";

		private int _oversampling = 1; // 1-6x, default 1x
		private byte[] _dmcData = new byte[0];

		#region Ctors
		public DmcSample()
		{
			_originalSample = new Sample();
			_originalSample.BitRate = 8;
		}

		public DmcSample(string wavFile)
		{
			using (Stream s = new FileStream(wavFile, FileMode.Open, FileAccess.Read))
			{
				_originalSample = new Sample(s);
				_originalSample.BitRate = 8;
			}

			_originalSample.TrimEnd(MaxLength);
			Name = Path.GetFileNameWithoutExtension(wavFile);
			Oversampling = 1;
			Loop = false;
		}
		#endregion

		public byte[] DmcData
		{
			get { return _dmcData; }
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public int Length
		{
			get { return _originalSample.Length; }
		}

		public int Size
		{
			get { return _dmcData.Length; }
		}

		public int Oversampling
		{
			get { return _oversampling; }
			set
			{
				_oversampling = value;
				GenerateDmcData();
			}
		}

		public bool Loop
		{
			get { return _loop; }
			set { _loop = value; }
		}

		#region Operations
		public void GenerateDmcData()
		{
			float[] data = _originalSample.Data;
			// Only 1 to 6 is accepted here; the setter stores the value before this check runs, so
			// a bad value stays stored after the throw.
			if (this.Oversampling <= 0 || this.Oversampling > 6)
			{
				throw new InvalidOperationException("Attempted to oversample at factor of " + this.Oversampling);
			}

			// duplicated from the NES emulator
			int delta = 0x00;
			byte storage = 0x00;
			int shiftCounter = 8;
			int sampleValue = 128;
			// One output bit per input sample per oversampling step, packed 8 to a byte, so 1000
			// samples at 2x give 250 bytes; trailing bits that don't fill a byte are dropped.
			byte[] dmcData = new byte[data.Length * this.Oversampling / 8];
			int dmcIndex = 0;
			// /duplicated from the NES emulator

			// Read in 8-bit "original" values to deltamod.
			for (int i = 0; i < data.Length; i++)
			{
				// Input -1..1 maps to 0..64, e.g. 0.5 gives 48; the delta counter is clamped to
				// 0..63 below.
				sampleValue = (int)((data[i] * 32) + 32); // convert from -1 to 1 scale to 0 to 64 scale

				for (int j = 0; j < this.Oversampling; j++)
				{
					// Bits enter from the top and shift down, so the first bit of each byte ends
					// up in bit 0.
					storage >>= 1;

					if (sampleValue > delta)
					{
						delta++;

						if (delta > 63)
							delta = 63;
						storage |= 0x80;
					}
					else
					{
						delta--;

						if (delta < 0)
							delta = 0;
					}

					shiftCounter--;

					if (shiftCounter <= 0)
					{
						shiftCounter = 8;
						dmcData[dmcIndex] = storage;
						storage = 0;
						dmcIndex++;
					}
				}
			}

			_dmcData = dmcData;
		}

		public Stream GetWaveStream()
		{
			return _originalSample.ToStream();
		}

		public void Unpack(BinaryReader reader)
		{
			// The header is a fixed 128-byte block starting here: length, 32-char name,
			// oversampling, loop flag.
			int offset = (int)reader.BaseStream.Position; // store base position for seeking later

			int sampleLength = reader.ReadInt32();

			// A zero length marks an empty slot; nothing past the length field is read and the
			// current sample stays as it was.
			if (sampleLength > 0)
			{
				Name = new string(reader.ReadChars(32)).Trim();
				_oversampling = reader.ReadInt16();
				_loop = (reader.ReadInt16() == 1);

				// Seeking to offset + 128 skips the header padding so reading stays in step with
				// Pack.
				reader.BaseStream.Position = offset + 128; // force seek position to 128-byte boundary past the offset
				// read the rest of the data, which is the wave form itself.
				using (MemoryStream ms = new MemoryStream())
				{
					BinaryWriter writer = new BinaryWriter(ms);
					writer.Write(reader.ReadBytes(sampleLength));
					ms.Position = 0;
					_originalSample = new Sample(ms);
				}

				GenerateDmcData();
			}
		}

		public void Pack(BinaryWriter writer)
		{
			int offset = (int)writer.BaseStream.Position; // store base position for seeking later

			// The length is written last, after the wave bytes are known; this zero holds its
			// place.
			writer.Write(0); // write a placeholder in case the sample is empty/invalid

			writer.Write(Name.PadRight(32).ToCharArray(), 0, 32);
			writer.Write((short)Oversampling);
			writer.Write((short)(Loop ? 1 : 0));

			// Pads the header to 128 bytes so Unpack can seek to the same boundary.
			writer.Seek(offset + 128, SeekOrigin.Begin);

			using (MemoryStream ms = (MemoryStream)_originalSample.ToStream())
			{
				writer.Write(ms.ToArray());

				// now go back and write the actual length
				writer.Seek(offset, SeekOrigin.Begin);
				// An empty sample keeps a zero length so Unpack skips it, and the writer is left
				// just after the length field rather than at the end.
				if (_originalSample.Length > 0)
				{
					writer.Write((int)ms.Length);
					writer.Seek(0, SeekOrigin.End);
				} 
				else // null out the length field for empty samples.
				{
					writer.Write(0);
				}
			}
		}
		#endregion
	}
}

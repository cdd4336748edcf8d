/*
 * Collects floating-point audio in memory and writes it to a wave file. WriteBuffer appends each
 * sample to an in-memory stream as a 4-byte float. If the next buffer would push the stream past
 * twice MaxSize, that buffer is not stored and CreateWaveFile runs instead. CreateWaveFile turns
 * the gathered floats into a Sample and saves its stream form.
 */
using System;
using System.IO;

namespace Synorix.Audio
{
	class WaveWriter : IDisposable
	{
        private MemoryStream _outputWaveStream = new MemoryStream(1048576);
        private BinaryWriter _outputWaveWriter;
		private string _filename = "Output.wav";
		private int _maxSize = 52428800;
		private bool _recording;

		public string Filename
		{
			get { return _filename; }
			set { _filename = value; }
		}

		public int MaxSize
		{
			get { return _maxSize; }
			set { _maxSize = value; }
		}

		public bool Recording
		{

			get { return _recording; }
		}

        public WaveWriter()
        {
            _outputWaveWriter = new BinaryWriter(_outputWaveStream);
        }

        public void WriteBuffer(double[] buffer)
        {
            // Compares the stream length in bytes plus the buffer's sample count against MaxSize *
            // 2. With the default MaxSize of 52428800, the limit is 104857600.
            if (_outputWaveWriter.BaseStream.Length + buffer.Length > MaxSize * 2)
            {
                CreateWaveFile();
            }
            else
            {
                for (int i = 0; i < buffer.Length;++i)
                {
                    _outputWaveWriter.Write((float)buffer[i]);
                }
            }
        }

        public void CreateWaveFile()
        {
            Sample s = new Sample();
            _outputWaveStream.Flush();
            s.Data = new float[_outputWaveStream.Length / 4];
            byte[] data = _outputWaveStream.ToArray();

            for (int i = 0; i < s.Data.Length;++i)
            {
                s.Data[i] = BitConverter.ToSingle(data,i*4);
            }

            // Path.GetFileName drops any directory part, so the file is created in the current
            // directory under its bare name. GetBuffer may be longer than the data, so the length
            // is passed explicitly.
            using (FileStream stream = File.Create(Path.GetFileName(_filename)))
            using (MemoryStream wavStream = (MemoryStream)s.ToStream())
            {
                stream.Write(wavStream.GetBuffer(), 0, (int)wavStream.Length);
                stream.Flush();
            }
        }

        public void Dispose()
        {
            _outputWaveStream.Dispose();
        }

        
    }
}

// Stand-in for the outside wave-out library (namespace WaveLib) that the program plays through.
// It is not served by any package registry and these machines have no sound device: a
// background thread asks the filler for each buffer at the pace the format plays it, and drops
// the bytes.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace WaveLib
{
	public delegate void BufferFillEventHandler(IntPtr data, int size);

	public class WaveFormat
	{
		public readonly int BytesPerSecond;

		public WaveFormat(int rate, int bits, int channels)
		{
			BytesPerSecond = rate * channels * bits / 8;
		}
	}

	public class WaveOutPlayer : IDisposable
	{
		private readonly Thread _thread;
		private volatile bool _finished;

		public WaveOutPlayer(int device, WaveFormat format, int bufferSize, int bufferCount, BufferFillEventHandler filler)
		{
			_thread = new Thread(delegate()
			{
				IntPtr buffer = Marshal.AllocHGlobal(bufferSize);
				Stopwatch clock = Stopwatch.StartNew();
				long played = 0;
				while (!_finished)
				{
					filler(buffer, bufferSize);
					played += bufferSize;
					// Keeps bufferCount buffers ahead of the time the bytes take to play.
					long due = (played - (long)bufferSize * bufferCount) * 1000 / format.BytesPerSecond;
					int wait = (int)(due - clock.ElapsedMilliseconds);
					if (wait > 0)
						Thread.Sleep(wait);
				}
				Marshal.FreeHGlobal(buffer);
			});
			_thread.IsBackground = true;
			_thread.Start();
		}

		public void Dispose()
		{
			_finished = true;
			if (Thread.CurrentThread != _thread)
				_thread.Join();
		}
	}
}

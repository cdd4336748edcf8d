/*
 * Runs one stream of samples through a biquad whose coefficients SetParams derives from cutoff and
 * Q; Process keeps the last two inputs and outputs between calls.
 */
using System;

namespace Synorix.NesTracker.Synth
{
	/// <summary>
	/// A second-order (biquad) low-pass or high-pass filter.
	/// </summary>
	internal class Filter
	{
		private readonly int _sampleRate;
		private readonly bool _lowPass;
		private double _b0, _b1, _b2, _a1, _a2;
		private double _x1, _x2, _y1, _y2;

		public Filter(int sampleRate, bool lowPass)
		{
			_sampleRate = sampleRate;
			_lowPass = lowPass;
		}

		/// <summary>
		/// Every coefficient is divided by a0 = 1 + sin(w)/(2q); until this runs they are all zero
		/// and Process returns 0.
		/// </summary>
		public void SetParams(double cutoff, double q)
		{
			double w = 2 * Math.PI * cutoff / _sampleRate;
			double cos = Math.Cos(w);
			double a0 = 1 + Math.Sin(w) / (2 * q);
			double edge = _lowPass ? 1 - cos : 1 + cos;
			_b0 = _b2 = edge / 2 / a0;
			_b1 = (_lowPass ? edge : -edge) / a0;
			_a1 = -2 * cos / a0;
			_a2 = (2 - a0) / a0;
		}

		public double Process(double x)
		{
			double y = _b0 * x + _b1 * _x1 + _b2 * _x2 - _a1 * _y1 - _a2 * _y2;
			_x2 = _x1;
			_x1 = x;
			_y2 = _y1;
			_y1 = y;
			return y;
		}
	}
}

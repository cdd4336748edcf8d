/*
 * Renders the triangle channel: its note period uses 32 waveform steps per cycle, and Mix steps a
 * 5-bit position through a 15-to-0-to-15 ramp whose level volume never scales.
 */
using Synorix.NesTracker.Song;

namespace Synorix.NesTracker.Synth
{
    /// <summary>
    /// The APU triangle: 32 steps 15..0, 0..15 at a fixed level; volume only gates it.
    /// </summary>
    class TriangleWaveChannel : ChannelBase
    {
        public override NotePitch Note
        {
            set
            {
                note = value;
                EndPeriod = NotePeriod(note, 32);
            }
        }

        public override int[] Mix(int samples)
        {
            int[] buf = new int[samples];
            // Any of these gives silence; otherwise volume has no effect on the level.
            if (Stopped || Muted || Volume <= 0 || t_chanVolume <= 0)
                return buf;

            for (int output = 0; output < samples; output++)
            {
                // At high pitches PeriodIncrement is under one sample, so several steps can pass
                // within one output sample.
                while (wavePeriodCounter <= 0)
                {
                    wavePeriodCounter += PeriodIncrement;
                    wavePosition = (wavePosition + 1) & 31;
                }
                // Positions 0 and 31 give 15; positions 15 and 16 give 0.
                buf[output] = wavePosition < 16 ? 15 - wavePosition : wavePosition - 16;
                wavePeriodCounter--;
            }
            return buf;
        }

        protected override void SetPeriodIncrement()
        {
            // One step every Period + 1 CPU cycles.
            PeriodIncrement = (Period + 1) / (double)ClockRatio;
        }
    }
}

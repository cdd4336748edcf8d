/*
 * Generates noise from a 15-bit linear feedback shift register. Duty picks which bit is fed back,
 * and the note picks the clock rate from timerPeriodTable. Mix clocks the register at that rate
 * and outputs its top bit scaled by volume.
 */
using Synorix.NesTracker.Song;

namespace Synorix.NesTracker.Synth
{
    class NoiseChannel : ChannelBase
    {
        int shiftRegister = 1;
        readonly int[] timerPeriodTable = {
             4, 8, 16, 32, 64, 96, 128, 160, 202, 
             254, 380, 508, 762, 1016, 2034, 4068 };

        public override NotePitch Note
        {
            set {
             note = value;
             // Note number 18 gives index 2, a timer period of 16.
             EndPeriod = note.Number % 16;
            }
        }

        protected override int Duty
        {
            get
            {
                return base.Duty;
            }
            set
            {
                // Only bit 0 survives, so a value of 3 becomes mode 1.
                base.Duty = (value & 1);
            }
        }

        protected override int MaxPeriod
        {
            get
            {
                return timerPeriodTable.Length - 1;
            }
        }

        public override int[] Mix(int samples)
        {
            // The shift by 12 means a volume product below 4096 gives silence.
            int vol = (Volume * t_chanVolume) >> 12;
            int[] buf = new int[samples];

            if (vol == 0 || Stopped || Muted)
                return buf;

            for (int output = 0; output < buf.Length; output++)
            {
                while (wavePeriodCounter <= 0)
                {
                    wavePeriodCounter += PeriodIncrement;
                    RandNext();
                }
                // The top bit is 0 or 1, so each sample is either 0 or vol.
                buf[output] = (shiftRegister >> 14) * vol;
                wavePeriodCounter--;
            }
            return buf;
        }

        protected override void SetPeriodIncrement() {
            PeriodIncrement = timerPeriodTable[Period] / (double)ClockRatio;
        }

        void RandNext()
        {
            // Feedback is bit 14 XOR bit 8 in mode 1, or bit 14 XOR bit 13 in mode 0. The result
            // enters at bit 0 after the shift, and the mask keeps 15 bits. Starting from 1, the
            // feedback stays 0 until the set bit reaches bit 13.
            bool mode = Duty > 0;
            int bit0 = (shiftRegister & 1 << 14) >> 14;
            int bit1 = mode ? (shiftRegister & 1 << 8) >> 8 : (shiftRegister & 1 << 13) >> 13;
            shiftRegister <<= 1;
            shiftRegister |= bit0 ^ bit1;
            shiftRegister &= 32767;
        }
    }
}

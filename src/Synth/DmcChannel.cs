/*
 * Produces the channel's audio from stored one-bit delta samples. Up to eight DmcSample slots are
 * selected through Duty, and each set bit of a sample byte raises a 0..63 level counter while each
 * clear bit lowers it. NextFrame starts playback once the sequence delay runs out. The Note setter
 * picks the bit rate from periodTable. Mix pulls bits from NextSmp at that rate and outputs the
 * counter doubled. At the end of a non-looping sample the level fades to zero and the channel
 * stops.
 */
using Synorix.NesTracker.Song;

namespace Synorix.NesTracker.Synth
{
    class DmcChannel : ChannelBase
    {
        /// <summary>
        /// Eight slots; Duty is kept in 0..7 by the modulo in its setter, so it always indexes a
        /// valid slot.
        /// </summary>
        private DmcSample[] _samples = new DmcSample[8];

        private int _delta_counter = 0;
        private int _shiftpos = 0;
        private byte _tempsample = 0;
        private bool _fading = false;
        private int _fadeTimer = 0;
        /// <summary>
        /// Bit periods indexed by Period 0..15; larger entries mean slower bit rates.
        /// </summary>
        readonly double[] periodTable = {
             428, 380, 340, 320,
             286, 254, 226, 214,
             190, 160, 142, 128,
             106,  84,  72,  54 };

        protected override int MaxPeriod
        {
            get
            {
                return 15;
            }
        }

        public void SetSample(int index, DmcSample smp)
        {
            _samples[index] = smp;
        }

        /// <summary>
        /// Resets the read position and any fade, then selects the sample slot through Duty.
        /// </summary>
        protected override void NoteOn(int duty)
        {
            wavePosition = 0;
            t_seqPos = 0;
            _fading = false;
            Volume = 1; // DMC "volume" is actually duty... so this is OK
            Duty = duty;
        }

        protected override int Duty {
            get {
                return base.Duty;
            }
            set {
                base.Duty = value % _samples.Length;
            }
        }

        public override void NextFrame()
        {
            if (Stopped)
                return;

            // Triggers once per note: t_seqPos becomes 1, so later frames skip this block even
            // while the delay stays at or below zero.
            if ((--t_seqDelay) <= 0 && t_seqPos == 0)
            {
                NoteOn(t_instrument.Number);
                t_seqPos = 1;
                GlidePitch();
            }
        }

        public override NotePitch Note
        {
            set
            {
                note = value;
                // Note number 20 gives index 4, a bit period of 286.
                EndPeriod = note.Number % 16;
                _fadeTimer = 0;
            }
        }

        public override int[] Mix(int samples)
        {
            int v = Volume * t_chanVolume;
            // An empty slot forces silence instead of a null dereference in NextSmp.
            if (_samples[Duty] == null)
                v = 0;

            int[] buf = new int[samples];
            if (v == 0 || Stopped || Muted)
                return buf;

            for (int output = 0; output < samples; output++)
            {
                // Runs NextSmp once for each bit period that elapsed, so a fast rate may read
                // several bits per output sample.
                while (wavePeriodCounter <= 0)
                {
                    wavePeriodCounter += PeriodIncrement;
                    this.NextSmp();
                }
                // The counter is 0..63, so output ranges 0..126.
                buf[output] = _delta_counter * 2;

                wavePeriodCounter--;

            }
            return buf;
        }

        protected override void SetPeriodIncrement() {
            // Period 0 gives 428 / ClockRatio output samples per bit.
            PeriodIncrement = periodTable[Period] / ClockRatio / (double)1;
        }

        void NextSmp()
        {
            // During a fade the period is forced to 0, the slowest rate. The timer starts at 16,
            // so the level drops on 16 calls, pauses one call and reloads 32. After that it drops
            // on 32 calls per pause until it reaches 0 and the channel stops.
            if (_fading)
            {
                SetPeriod(0);
                if ((--_fadeTimer) < 0)
                {
                    _fadeTimer = 32;
                }
                else
                {
                    _delta_counter--;
                }
                if (_delta_counter <= 0)
                {
                    _fading = false;
                    _delta_counter = 0;
                    Stop();
                }
            }
            else
            {
                if ((--_shiftpos) < 0 && !Stopped)  // bypass on note delay
                {
                    // Bits are read least significant first, eight per byte.
                    _shiftpos = 7;
                    if (wavePosition >= _samples[Duty].DmcData.Length)
                    {
                        // A zero-length looping sample would restart forever on nothing, so it
                        // fades instead.
                        if (_samples[Duty].Loop && _samples[Duty].DmcData.Length > 0)
                        {
                            wavePosition = 0;
                        }
                        else
                        {
                            // A non-looping or empty sample fades its level to zero instead of
                            // dropping at once.
                            _fading = true;
                            _fadeTimer = 16;
                            return;
                         }
                    }
                    _tempsample = Stopped ? (byte)0 : _samples[Duty].DmcData[wavePosition++];
                }
                // Byte 0x03 raises the level twice and then lowers it six times, clamped to 0..63.
                if ((_tempsample & 1) == 1)
                {
                    _delta_counter++;
                    if (_delta_counter > 63) _delta_counter = 63;
                }
                else
                {
                    _delta_counter--;
                    if (_delta_counter < 0) _delta_counter = 0;
                }
                _tempsample = (byte)(_tempsample >> 1);
            }
        }
    }
}

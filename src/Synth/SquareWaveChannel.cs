/*
 * Generates a square wave as integer samples from an 8-step duty table. SetPeriod clamps the
 * period and recomputes PeriodIncrement, which Mix uses as the number of output samples to spend
 * on each table step.
 */
namespace Synorix.NesTracker.Synth
{
    class SquareWaveChannel : ChannelBase
    {
        /// <summary>
        /// Four duty shapes over 8 steps, with 1, 2, 4 and 6 high steps. Duty picks the row and
        /// wavePosition picks the step.
        /// </summary>
        private static readonly int[][] waveLookup = new int[][] { 
			new int[] {0, 1, 0, 0, 0, 0, 0, 0}, 
			new int[] {0, 1, 1, 0, 0, 0, 0, 0}, 
			new int[] {0, 1, 1, 1, 1, 0, 0, 0}, 
			new int[] {1, 0, 0, 1, 1, 1, 1, 1} 
		};

		protected override int Duty
		{
			get
			{
				return base.Duty;
			}
			set
			{
				// Keeps the row index within the four table rows; for example, 5 becomes 1.
				base.Duty = value % 4;
			}
		}

        protected override void NoteOn(int duty)
        {
            base.NoteOn (duty);
			// Only duties 0 to 3 restart the waveform at step 0.
			if (duty < 4)
			{
				wavePosition = 0;
				wavePeriodCounter = 0;
			}
        }

        public override int[] Mix(int samples)
        {
            int[] bufferToFill = new int[samples];

            // The product is scaled down by 4096. For example, Volume 15 with t_chanVolume 2048
            // gives 7.
            int volume = (this.Volume * t_chanVolume) >> 12;
            if (volume == 0 || this.Stopped || this.Muted)
                return bufferToFill;
            
            // fill samples
            for (int sample = 0; sample < bufferToFill.Length; )
            {
                // This is a loop rather than an if, so an increment below one sample can advance
                // several steps within a single output sample.
                while (wavePeriodCounter <= 0)
                {
                    wavePeriodCounter += PeriodIncrement;
                    wavePosition++;
                    wavePosition &= 7;
                }
                bufferToFill[sample] = waveLookup[Duty][wavePosition] * volume;
                wavePeriodCounter--;
                sample++;
            }

            return bufferToFill;
        }

        protected override void DoVibrato()
        {
			if (!_lfo.Active)
				return;
			int d = this._lfo.Tick();
			// Vibrato stays inside the current 256-wide period block. For example, Period 496 with
			// d 20 would reach 516 in the next block, so the period is set to 511 instead.
			if ((Period + d) >> 8 > Period >> 8)
				SetPeriod(Period | 255);
			else if ((Period + d) >> 8 < Period >> 8)
				SetPeriod(Period & (~255));
			else
				SetPeriod(Period + d);
        }

        protected override void SetPeriod(int period)
        {
			int oldPeriod = Period;
			base.SetPeriod(period);
            //Set the period to something sane just in case
            if (Period < 1)
			{
				// An out-of-range value recurses once with the clamped value, which also
				// recomputes the increment.
				SetPeriod(1);
			}
            else if (Period > MaxPeriod)
			{
				SetPeriod(MaxPeriod);
			}
			// Restart the waveform only when the period's high byte changes.
			if ((Period >> 8)  != (oldPeriod >> 8))
			{
				wavePosition = 0;
			}
			SetPeriodIncrement();
        }

		protected override void SetPeriodIncrement()
		{
			// For example, Period 100 gives 401 divided by ClockRatio, then halved.
			PeriodIncrement = ((Period * 4 + 1) / this.ClockRatio) / 2.0;
		}
    }
}

/*
 * Event data carrying an Instrument and the integer index it relates to.
 */
using System;

namespace Synorix.NesTracker.Song
{
    class SoundProgramEventArgs : EventArgs
    {
        public readonly Instrument Instrument;
        public readonly int Index;

        public SoundProgramEventArgs(Instrument inst, int index)
        {
            this.Instrument = inst;
            this.Index = index;
        }
    }
}

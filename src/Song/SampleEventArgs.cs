/*
 * Event data carrying a DmcSample and the index it relates to.
 */
using System;

namespace Synorix.NesTracker.Song
{
    class SampleEventArgs : EventArgs
    {
        public readonly DmcSample Sample;
        public readonly int Index;

        public SampleEventArgs(DmcSample sample, int index)
        {
            this.Sample = sample;
            Index = index;
        }
    }
}

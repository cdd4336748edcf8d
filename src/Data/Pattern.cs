/*
 * Builds a pattern grid of six tracks by sixteen rows, where the last track holds speed settings
 * and the other five hold note cells.
 */
namespace Synorix.NesTracker.Data
{
    class Pattern : Grid
    {
        public Pattern()
            : base(new string[] {"Square 1", "Square 2", "Triangle", "Noise", "DMC", "Speed"})
        {
            int nTracks = 6;
            int nRows = 16;
            _tracks = new Cell[nTracks][];

            for (int track = 0; track < TrackCount; ++track)
            {
                _tracks[track] = new Cell[nRows];
                for (int i = 0; i < RowCount; ++i)
                {
                    // Index 5 is "Speed", the last name passed to the base constructor.
                    if (track == 5)
                        _tracks[track][i] = new SpeedSetting();
                    else
                        _tracks[track][i] = new PatternCell();
                }
            }
        }
     }
}

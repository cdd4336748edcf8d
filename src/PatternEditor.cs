/*
 * Edits a pattern grid from the keyboard: Alt shortcuts apply instrument, transpose and
 * volume-clearing changes to the selected area, and Shift with a letter sets the current
 * instrument, while other keys go to the base editor.
 */
using System.Windows.Forms;

namespace Synorix.NesTracker
{
   // Handles editing of the patterns using the Pattern class
    class PatternEditor : Editor
    {
        public PatternEditor()
            : base(3, new Song.Pattern())
        {
            this.Data = new Song.Pattern();

        }


        public Song.Pattern CurrentPattern
        {
            // The cast through object compiles whatever _cellGrid's declared type is, but throws
            // at runtime if it holds something else.
            get { return (Song.Pattern)(object)_cellGrid; }
            set { Data = value; }
        }

        public const string KeyboardScale = "ZSXDCVGBHNJMQ2W3ER5T6Y7UI9O0P";

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            bool cancelKeyDown = false;
            switch (keyData)
            {
                case Keys.S | Keys.Alt: CurrentPattern.SetInstrument(Selection.Area, NesTracker.CurrentInstrumentNumber); cancelKeyDown = true; break;
                case Keys.Q | Keys.Alt: CurrentPattern.Transpose(Selection.Area, 1); cancelKeyDown = true; break;
                case Keys.A | Keys.Alt: CurrentPattern.Transpose(Selection.Area, -1); cancelKeyDown = true; break;
                case Keys.Q | Keys.Control | Keys.Alt: CurrentPattern.Transpose(Selection.Area, 12); cancelKeyDown = true; break;
                case Keys.A | Keys.Control | Keys.Alt: CurrentPattern.Transpose(Selection.Area, -12); cancelKeyDown = true; break;
                case Keys.W | Keys.Alt: CurrentPattern.ClearIsolatedVolumes(Selection.Area); cancelKeyDown = true; break;
            }

            // A handled shortcut still raises KeyDown for listeners, and returning true stops
            // further processing; unhandled keys go to the base handler.
            if (cancelKeyDown && (keyData & Keys.Alt) == Keys.Alt)
            {
                OnKeyDown(new KeyEventArgs(keyData));
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void DoKeyEditing(Keys k)
        {
            // handle instrument selection
            if ((k & Keys.Shift) != 0)
            {
                // Shift+C is 0x10043; the char cast keeps the low 16 bits, 0x43 ('C'), giving
                // instrument 2, while letters past P fall through.
                char ch = (char)(int)k;
                int instrument = (ch - 65);     // 65 is 'A' as shorthand for instrument 0

                if (instrument >= 0 && instrument < 16)
                {
                    NesTracker.CurrentInstrumentNumber = (ch - 65);
                    return;
                }
            }
            base.DoKeyEditing(k);
        }
    }
}

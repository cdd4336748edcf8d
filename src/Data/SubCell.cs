/*
 * Defines the editable fields of a pattern cell: each SubCell keeps an integer value clamped to
 * its own Min..Max range, has a separate Empty value meaning no data, and has a fixed display
 * width. Subclasses override only range, width, empty value, text rendering and input method.
 * Keystrokes enter through InputChar, which runs the selected Input delegate to turn the character
 * into a number. It then passes that number through the clamping Value setter. ToString turns the
 * value back into the text shown in the grid.
 */
using System;
namespace Synorix.NesTracker.Data
{
    public abstract class SubCell
    {
        /// <summary>
        /// Writes _value directly rather than through Value, so Empty is stored even when it lies
        /// outside Min..Max. The virtual InputMethod call runs the subclass override, which
        /// replaces the InputDecimal initializer.
        /// </summary>
        protected SubCell()
        {
            _value = Empty;
            _input = InputMethod;
        }

        #region Input Methods
        /// <summary>
        /// InputNote returns a character's position in this string as the note value.
        /// </summary>
        private const string KeyboardScale =
            "ZSXDCVGBHNJMQ2W3ER5T6Y7UI9O0P";

        /// <summary>
        /// Maps one typed character to a value; -1 means the character is rejected.
        /// </summary>
        protected delegate int Input(char c);
        /// <summary>
        /// Parses a single character as a digit, so '7' gives 7. A non-digit makes int.Parse throw
        /// FormatException, which is turned into -1.
        /// </summary>
        public static int InputDecimal(char c) {
            try {
                return int.Parse(c.ToString());
            }
            catch(FormatException) {
                return -1;
            }
        }

        /// <summary>
        /// Subtracts 'A' with no range check, so 'C' gives 2. Other characters still reach Value
        /// and are clamped, except '@', which gives -1 and is rejected.
        /// </summary>
        public static int InputAlpha(char c)
        {
            return c - 'A';
        }

        /// <summary>
        /// 'Z' gives 0 and 'S' gives 1. A character not in the string gives -1 from IndexOf and is
        /// ignored.
        /// </summary>
        public static int InputNote(char c)
        {
            return KeyboardScale.IndexOf(c);
        }

        /// <summary>
        /// A -1 result leaves the value untouched. Any other result goes through the Value setter
        /// and is clamped to Min..Max.
        /// </summary>
        public void InputChar(char c)
        {
            int v = _input(c);
            if (v != -1)
                Value = v;
        }

        protected SubCell.Input _input = InputDecimal;
        #endregion

        #region Subcell types

        /// <summary>
        /// Decimal 0..8 in one column, using the default decimal input and "." when empty.
        /// </summary>
        public class Volume : SubCell {
            
            public override string Name
            {
                get { return "Volume"; }
            }

            public override int Max
            {
                get { return 8; }
            }

            public override int Min
            {
                get { return 0; }
            }

            public override int Width
            {
                get { return 1; }
            }
        }

        public class Instrument : SubCell
        {

            public override string Name
            {
                get { return "Instrument"; }
            }

            public override int Max
            {
                get { return 25; }
            }

            public override int Min
            {
                get { return 0; }
            }

            public override int Width
            {
                get { return 1; }
            }

            protected override Input InputMethod
            {
                get { return InputAlpha; }
            }

            /// <summary>
            /// Shows the value as a letter: 2 becomes "C".
            /// </summary>
            public override string ToString()
            {
                if (!IsEmpty)
                    return ((char)(Value + 'A')).ToString();
                return ".";
            }

        }

        public class Delay : SubCell
        {

            public override string Name
            {
                get { return "Delay"; }
            }

            public override int Max
            {
                get { return 9; }
            }

            public override int Min
            {
                get { return 0; }
            }

            public override int Width
            {
                get { return 1; }
            }

            /// <summary>
            /// Here 0 is both the minimum and the empty value, so a delay of 0 counts as IsEmpty
            /// and renders as "|".
            /// </summary>
            public override int Empty
            {
                get { return 0; }   // translates to "|"... special character for continuation
            }

            public override string ToString()
            {
                if (!IsEmpty)
                    return Value.ToString();
                return "|";
            }
        }

        public class NoteOctave : SubCell {
            public static readonly string[] NoteNames = {
                "C-", "C#", "D-", "D#",
                "E-", "F-", "F#", "G-",
                "G#", "A-", "A#", "B-"
            };
            /// <summary>
            /// Exceeds Max of 100, so the Value setter can never store it. It only matches if
            /// _value is written directly.
            /// </summary>
            const int NoteOff = 500;
            
            public override string Name
            {
                get { return "Note/Octave"; }
            }

            public override int Max
            {
                get { return 100; }
            }

            public override int Min
            {
                get { return 0; }
            }

            public override int Width
            {
                get { return 3; }
            }

            protected override Input InputMethod {
                get { return InputNote; }
            }

            /// <summary>
            /// For Value 27, Note is 27 % 12 = 3 ("D#") and Octave is 27 / 12 = 2, so ToString
            /// gives "D#2".
            /// </summary>
            private int Note { get { return Value % 12; } }
            private int Octave { get { return Value / 12; } }

            /// <summary>
            /// NoteOff is tested before Empty, and any other value is split into note name and
            /// octave.
            /// </summary>
            public override string ToString() {
                if (Value == NoteOff)
                    return "---";
                if (Value == Empty)
                    return "...";
                return NoteNames[Note] + Octave.ToString();
            }
        }

        public class Speed : SubCell
        {
            /// <summary>
            /// Checked before IsEmpty, so 0 renders "=" while the empty value -1 renders ".".
            /// </summary>
            private const int Cut = 0;

            public override string Name
            {
                get { return "Speed"; }
            }

            public override int Max
            {
                get { return 9; }
            }

            public override int Min
            {
                get { return 0; }
            }

            public override int Width
            {
                get { return 1; }
            }

            public override string ToString()
            {
                if (Value == Cut)
                    return "=";
                if(!IsEmpty)
                    return Value.ToString();
                return ".";
            }
        }

        #endregion



        protected int _value;

        public abstract string Name { get; }
        public abstract int Min { get; }
        public abstract int Max { get; }
        public abstract int Width { get; }

        /// <summary>
        /// corresponds to the value to represent no data
        /// </summary>
        public virtual int Empty { get { return -1; } }

        /// <summary>
        /// Clamps on every write: 12 on a Volume becomes 8. Because Min is 0 in every subtype here,
        /// writing -1 through this setter gives 0, so the setter cannot produce Empty when Empty is
        /// -1.
        /// </summary>
        public int Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                if (_value > Max)
                    _value = Max;
                if (_value < Min)
                    _value = Min;
            }
        }

        /// <summary>
        /// Compares against the subclass's Empty, so for Delay a value of 0 counts as empty.
        /// </summary>
        public bool IsEmpty
        {
            get { return (Value == Empty); }
        }

        public override string ToString()
        {
            if (!IsEmpty)
                return Value.ToString();
            return ".";
        }

        /// <summary>
        /// Read once by the constructor to fill _input; subclasses override it to swap the parser.
        /// </summary>
        protected virtual Input InputMethod
        {
            get { return InputDecimal; }
        }
    }
}

// Stand-in for the Quanenia framework's TextPosition (not served by NuGet): a zero-based line and
// character; the Display values are one-based for showing to the user.
using System;

namespace QuaneniaSoftware.Text
{
    public struct TextPosition : IEquatable<TextPosition>
    {
        public static readonly TextPosition Zero = new TextPosition(0, 0);

        private readonly int line;
        private readonly int character;

        public TextPosition(int line, int character)
            : this(line, character, true)
        {
        }

        public TextPosition(int line, int character, bool validate)
        {
            if (validate && (line < 0 || character < 0))
            {
                throw new ArgumentOutOfRangeException(line < 0 ? "line" : "character");
            }
            this.line = line;
            this.character = character;
        }

        public int Line
        {
            get { return this.line; }
        }

        public int Character
        {
            get { return this.character; }
        }

        /// <summary>Gets whether this is the empty position (-1, -1) that stands for "no position".</summary>
        public bool IsEmpty
        {
            get { return this.line < 0 && this.character < 0; }
        }

        public int DisplayLine
        {
            get { return this.line + 1; }
        }

        public int DisplayCharacter
        {
            get { return this.character + 1; }
        }

        public bool Equals(TextPosition other)
        {
            return this.line == other.line && this.character == other.character;
        }

        public override bool Equals(object obj)
        {
            return obj is TextPosition && this.Equals((TextPosition)obj);
        }

        public override int GetHashCode()
        {
            return (this.line << 12) ^ this.character;
        }

        public static bool operator ==(TextPosition left, TextPosition right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(TextPosition left, TextPosition right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return this.DisplayLine + "," + this.DisplayCharacter;
        }
    }
}

namespace Briritor.Extensions.Helpers
{
    #region Using...

    using System.Text;

    #endregion Using...

    public static class StringHelperExtensions
    {
        #region Methods

        /// <summary>
        /// Inserts sValue at the given index, so "import.xml" with ".0" at 6 becomes
        /// "import.0.xml". An index outside the string (for example -1 from an IndexOf that found
        /// nothing) appends sValue at the end.
        /// </summary>
        public static string AddStringAt(this string source, string sValue, int index)
        {
            if (source == null)
            {
                return sValue;
            }
            if (index < 0 || index > source.Length)
            {
                return source + sValue;
            }
            return source.Insert(index, sValue ?? string.Empty);
        }

        /// <summary>
        /// Removes every segment from an opening to its closing character, both included, so
        /// "a.b[x.y].c" with '[' and ']' becomes "a.b.c". Nested segments go with the outer one;
        /// an opening character that is never closed removes the rest of the string.
        /// </summary>
        public static string RemoveBetween(this string source, char open, char close)
        {
            if (string.IsNullOrEmpty(source))
            {
                return source;
            }

            var result = new StringBuilder(source.Length);
            int depth = 0;
            foreach (char c in source)
            {
                if (c == open)
                {
                    depth++;
                }
                else if (c == close && depth > 0)
                {
                    depth--;
                }
                else if (depth == 0)
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }

        #endregion Methods
    }
}

// Stand-in for FlexCel's TCellAddress (not served by NuGet): only the members this product calls.
using System;
using System.Text;

namespace FlexCel.Core
{
    public class TCellAddress
    {
        internal TCellAddress(int aRow, int aCol)
        {
            Row = aRow;
            Col = aCol;
        }

        internal int Row { get; }

        public int Col { get; }

        /// <summary>The A1 reference of the cell, e.g. "C3".</summary>
        public string CellRef
        {
            get { return ColumnLetters(Col) + Row; }
        }

        internal static string ColumnLetters(int aCol)
        {
            StringBuilder sb = new StringBuilder();
            while (aCol > 0)
            {
                int m = (aCol - 1) % 26;
                sb.Insert(0, (char)('A' + m));
                aCol = (aCol - 1) / 26;
            }
            return sb.ToString();
        }

        /// <summary>Reads an A1 reference without '$' into a 1-based row and column.</summary>
        internal static void Parse(string aRef, out int aRow, out int aCol)
        {
            aCol = 0;
            int i = 0;
            string s = aRef.Trim().ToUpperInvariant();
            while (i < s.Length && s[i] >= 'A' && s[i] <= 'Z')
            {
                aCol = aCol * 26 + (s[i] - 'A' + 1);
                i++;
            }
            if (aCol == 0 || i == s.Length)
                throw new ArgumentException("Not a cell reference: " + aRef);
            aRow = int.Parse(s.Substring(i));
        }
    }
}

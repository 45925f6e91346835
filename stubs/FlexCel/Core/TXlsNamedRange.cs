// Stand-in for FlexCel's TXlsNamedRange (not served by NuGet): only the members this product calls.
using System;

namespace FlexCel.Core
{
    public class TXlsNamedRange
    {
        /// <param name="aName">The name.</param>
        /// <param name="aNameSheetIndex">0 for a name of the whole workbook, else the 1-based sheet the name is local to.</param>
        /// <param name="anOptionFlags">Excel's name option flags (0: a plain visible name).</param>
        /// <param name="aRangeFormula">What the name refers to, e.g. "='ReferenceData'!$A$1:$A$5".</param>
        public TXlsNamedRange(string aName, int aNameSheetIndex, int anOptionFlags, string aRangeFormula)
        {
            Name = aName;
            NameSheetIndex = aNameSheetIndex;
            OptionFlags = anOptionFlags;
            RangeFormula = aRangeFormula;
            ParseFormula();
        }

        public string Name { get; set; }

        internal int NameSheetIndex { get; }

        internal int OptionFlags { get; }

        internal string RangeFormula { get; }

        /// <summary>The sheet the name refers to (1-based), as the workbook resolves it.</summary>
        public int SheetIndex { get; internal set; }

        internal string SheetName { get; private set; }

        public int Top { get; private set; }

        public int Left { get; private set; }

        public int Bottom { get; private set; }

        public int Right { get; private set; }

        private void ParseFormula()
        {
            if (string.IsNullOrEmpty(RangeFormula))
                return;
            string f = RangeFormula.Trim();
            if (f.StartsWith("="))
                f = f.Substring(1);
            int bang = f.LastIndexOf('!');
            string cells = f;
            if (bang >= 0)
            {
                SheetName = f.Substring(0, bang).Trim('\'').Replace("''", "'");
                cells = f.Substring(bang + 1);
            }
            try
            {
                TXlsCellRange r = new TXlsCellRange(cells);
                Top = r.Top;
                Left = r.Left;
                Bottom = r.Bottom;
                Right = r.Right;
            }
            catch (Exception)
            {
                // Not a plain cell range (a constant or a formula): it has no cells.
            }
        }
    }
}

// Stand-in for FlexCel's TFlxBorders (not served by NuGet): only the members this product calls.
namespace FlexCel.Core
{
    /// <summary>
    /// This stub has only the left, right, top and bottom sides, unlike FlexCel's class, which also
    /// has a diagonal border and a diagonal style.
    /// </summary>
    public class TFlxBorders
    {
        public TFlxBorders()
        {
            Left = new TFlxOneBorder();
            Right = new TFlxOneBorder();
            Top = new TFlxOneBorder();
            Bottom = new TFlxOneBorder();
        }

        public TFlxOneBorder Left { get; set; }

        public TFlxOneBorder Right { get; set; }

        public TFlxOneBorder Top { get; set; }

        public TFlxOneBorder Bottom { get; set; }

        /// <summary>Gives the four sides the same style and colour.</summary>
        public void SetAllBorders(TFlxBorderStyle aStyle, TExcelColor aColor)
        {
            foreach (TFlxOneBorder b in new[] { Left, Right, Top, Bottom })
            {
                b.Style = aStyle;
                b.Color = aColor;
            }
        }

        internal TFlxBorders Clone()
        {
            TFlxBorders result = new TFlxBorders();
            result.Left = Left.Clone();
            result.Right = Right.Clone();
            result.Top = Top.Clone();
            result.Bottom = Bottom.Clone();
            return result;
        }

        internal string Key
        {
            get { return Left.Key + "," + Right.Key + "," + Top.Key + "," + Bottom.Key; }
        }
    }
}

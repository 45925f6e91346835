/*
 * Defines a drawable polyline with a color, a width of 0.5 by default and a dash style, plus a
 * typed list of such lines.
 */
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PrideRen
{
    public class AlfaPortfolioLine
    {
        public Color Color = Color.Black;
        public double Width = 0.5;
        public PointF[] Points;
        public DashStyle Style;

        /// <summary>
        /// A line needs at least two points, so null or a single point counts as empty.
        /// </summary>
        public bool IsEmpty
        {
            get { return Points == null || Points.Length < 2; }
        }
    }

    public class AlfaPortfolioLineArray : ArrayList
    {
        public AlfaPortfolioLineArray() : base()
        {
        }

        /// <summary>
        /// Copies the line references, so both lists share the same line objects.
        /// </summary>
        public AlfaPortfolioLineArray(AlfaPortfolioLineArray anArray) : this()
        {
            for (int i = 0; i < anArray.Count; i++)
                Add(anArray[i]);
        }

        public AlfaPortfolioLine this[int index]
        {
            get
            {
                return (AlfaPortfolioLine)((ArrayList)this)[index];
            }
            set
            {
                ((ArrayList)this)[index] = value;
            }
        }

    }
}

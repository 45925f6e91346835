// Stand-in for Syncfusion DocIO's Borders (not served by NuGet): the four borders of a cell or
// table; setting a value on Borders itself sets it on all four.
using System.Drawing;

namespace Syncfusion.DocIO.DLS
{
    public class Borders
    {
        public Borders()
        {
            Top = new Border();
            Left = new Border();
            Right = new Border();
            Bottom = new Border();
        }

        public Border Top { get; private set; }

        public Border Left { get; private set; }

        public Border Right { get; private set; }

        public Border Bottom { get; private set; }

        public BorderStyle BorderType
        {
            get => Top.BorderType;
            set
            {
                foreach (Border b in All)
                {
                    b.BorderType = value;
                }
            }
        }

        public Color Color
        {
            get => Top.Color;
            set
            {
                foreach (Border b in All)
                {
                    b.Color = value;
                }
            }
        }

        public float LineWidth
        {
            get => Top.LineWidth;
            set
            {
                foreach (Border b in All)
                {
                    b.LineWidth = value;
                    if (b.BorderType == BorderStyle.None && value > 0)
                    {
                        b.BorderType = BorderStyle.Single;
                    }
                }
            }
        }

        public bool Shadow
        {
            get => Top.Shadow;
            set
            {
                foreach (Border b in All)
                {
                    b.Shadow = value;
                }
            }
        }

        private Border[] All => new[] { Top, Left, Right, Bottom };

        internal Borders Clone()
        {
            return new Borders { Top = Top.Clone(), Left = Left.Clone(), Right = Right.Clone(), Bottom = Bottom.Clone() };
        }
    }
}

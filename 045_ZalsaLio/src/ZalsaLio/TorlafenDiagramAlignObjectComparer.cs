using System.Collections.Generic;
using System.Collections;

namespace ZalsaLio
{
    class TorlafenDiagramAlignObjectComparer : IComparer
    {
        private TorlafenDiagramAlignCompareType compareType = TorlafenDiagramAlignCompareType.Vertical;

        internal TorlafenDiagramAlignObjectComparer(TorlafenDiagramAlignCompareType aCompareType)
        {
            this.compareType = aCompareType;
        }

        internal TorlafenDiagramAlignCompareType CompareType
        {
            get
            {
                return this.compareType;
            }

            set
            {
                this.compareType = value;
            }
        }

        int IComparer.Compare(object x, object y)
        {
            // A null argument sorts before any shape.
            if (x == null)
            {
                return (-1);
            }


            if (y == null)
            {
                return (1);
            }

            // Non-null arguments must be TorlafenDiagramAlignObject instances, or the cast throws
            // InvalidCastException.
            TorlafenDiagramAlignObject TorlafenDiagramAlignObjectX = (TorlafenDiagramAlignObject)x;
            TorlafenDiagramAlignObject TorlafenDiagramAlignObjectY = (TorlafenDiagramAlignObject)y;

            // get positions
            if (this.compareType == TorlafenDiagramAlignCompareType.Horizontal)
            {
                // The difference is cast to int, so any fraction is dropped and edges less than
                // one unit apart compare as equal.
                return (int)(TorlafenDiagramAlignObjectX.Box.Left - TorlafenDiagramAlignObjectY.Box.Left);
            }

            // Any compare type other than Horizontal orders by the top edge.
            return (int)(TorlafenDiagramAlignObjectX.Box.Top - TorlafenDiagramAlignObjectY.Box.Top);
        }
    }
}

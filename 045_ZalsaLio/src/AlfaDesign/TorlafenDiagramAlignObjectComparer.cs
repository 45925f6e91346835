/*
 * Orders align objects for an IComparer-based sort. When the compare type is Horizontal it
 * compares the left edge of each object's Box; otherwise it compares the top edge. The constructor
 * sets the compare type, and CompareType lets a caller switch it between sorts.
 */
using System.Collections.Generic;
using System.Collections;

namespace AlfaDesign
{
    class AlfaDiagramAlignObjectComparer : IComparer
    {
        private AlfaDiagramAlignCompareType compareType = AlfaDiagramAlignCompareType.Vertical;

        internal AlfaDiagramAlignObjectComparer(AlfaDiagramAlignCompareType aCompareType)
        {
            this.compareType = aCompareType;
        }

        internal AlfaDiagramAlignCompareType CompareType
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
            // A null x is checked first and sorts before anything, so two nulls give -1 rather
            // than 0.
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
            AlfaDiagramAlignObject AlfaDiagramAlignObjectX = (AlfaDiagramAlignObject)x;
            AlfaDiagramAlignObject AlfaDiagramAlignObjectY = (AlfaDiagramAlignObject)y;

            // get positions
            if (this.compareType == AlfaDiagramAlignCompareType.Horizontal)
            {
                // Subtracts the left edges: a left of 30 against 10 gives 20, so x sorts after y.
                return (int)(AlfaDiagramAlignObjectX.Box.Left - AlfaDiagramAlignObjectY.Box.Left);
            }

            // Any compare type other than Horizontal, Vertical included, compares top edges.
            return (int)(AlfaDiagramAlignObjectX.Box.Top - AlfaDiagramAlignObjectY.Box.Top);
        }
    }
}

using System;
using System.Collections.Generic;

namespace QuanoLix
{
    /// <summary>
    /// Layout state of a structure (tree) diagram: item size, gaps and shadow in logical units, the
    /// far edge reached on each level while placing items, and the mapping of the logical layout
    /// onto the shape's box (origin and scale per axis).
    /// </summary>
    public class AlfaStructurePositionInfo
    {
        private readonly List<double> freePos = new List<double>();

        /// <summary>
        /// Size of one item box in logical units.
        /// </summary>
        public AlfaDSize ItemSize { get; set; } = AlfaDSize.Empty;

        /// <summary>
        /// Gap between neighbouring items (Width) and between levels (Height), in logical units.
        /// </summary>
        public AlfaDSize Distance { get; set; } = AlfaDSize.Empty;

        /// <summary>
        /// Shadow offset in logical units.
        /// </summary>
        public double ShadowSize { get; set; }

        /// <summary>
        /// Shadow offset after scaling onto the box.
        /// </summary>
        public double LogShadowSize { get; set; }

        public AlfaOrientation Orientation { get; set; } = AlfaOrientation.Vertical;

        /// <summary>
        /// Per level, the far edge of the last item placed on it.
        /// </summary>
        public List<double> FreePos
        {
            get { return freePos; }
        }

        /// <summary>
        /// Where the logical point (0, 0) lies in the shape's coordinates.
        /// </summary>
        public AlfaDPoint LogOrigin { get; set; }

        /// <summary>
        /// Scale from logical units to the shape's coordinates, per axis.
        /// </summary>
        public AlfaDSize LogRatio { get; set; } = new AlfaDSize(1, 1);
    }
}

using System;
using System.Collections.Generic;
using System.Drawing;

namespace QuanoLix
{
    /// <summary>
    /// One box of a structure (tree) diagram: a text or a referenced object, its children, its
    /// place in logical units (Box*) and, after <see cref="SetScreenPos"/>, in the shape's
    /// coordinates (<see cref="Rect"/>).
    /// </summary>
    public class AlfaStructureItem : IAlfaStructureItem
    {
        private readonly List<AlfaStructureItem> children = new List<AlfaStructureItem>();
        private AlfaReference reference = AlfaReference.Empty;
        private string text = "";
        private AlfaItemActiveArea area;

        public AlfaStructureItem()
        {
        }

        public AlfaStructureItem Parent { get; private set; }

        public List<AlfaStructureItem> Children
        {
            get { return children; }
        }

        public string Text
        {
            get { return text; }
            set { text = value ?? ""; }
        }

        /// <summary>
        /// The object the box stands for; an item with a reference gets an active area so that it
        /// can be clicked in the rendered diagram.
        /// </summary>
        public AlfaReference Reference
        {
            get { return reference; }
            set
            {
                reference = value ?? AlfaReference.Empty;
                area = reference.IsEmpty ? null : new AlfaItemActiveArea(Rectangle.Empty, reference);
            }
        }

        /// <summary>
        /// Clickable area of the item (null for items without a reference).
        /// </summary>
        public AlfaItemActiveArea Area
        {
            get { return area; }
        }

        /// <summary>
        /// Shape drawn in the item's box instead of the plain box with its text (null for none).
        /// </summary>
        public AlfaDiagramNodeShape Shape { get; set; }

        /// <summary>
        /// Walk counter of the depth-first traversals: 0 when not entered, else the index of the
        /// next child to visit.
        /// </summary>
        public int Opened { get; set; }

        public double BoxLeft { get; set; }
        public double BoxTop { get; set; }
        public double BoxRight { get; set; }
        public double BoxBottom { get; set; }

        /// <summary>
        /// The item's box in the shape's coordinates, set by <see cref="SetScreenPos"/>.
        /// </summary>
        public AlfaDRect Rect { get; private set; }

        public IAlfaStructureItem CreateChild(AlfaReference aRef)
        {
            AlfaStructureItem item = AddChild();
            item.Reference = aRef;
            return item;
        }

        public IAlfaStructureItem CreateChild(string aText)
        {
            AlfaStructureItem item = AddChild();
            item.Text = aText;
            return item;
        }

        private AlfaStructureItem AddChild()
        {
            AlfaStructureItem item = new AlfaStructureItem();
            item.Parent = this;
            children.Add(item);
            return item;
        }

        /// <summary>
        /// Maps the logical box of this item and of all items below it onto the shape's
        /// coordinates: origin plus logical position times the ratio of each axis.
        /// </summary>
        public void SetScreenPos(AlfaStructurePositionInfo info)
        {
            double x = info.LogOrigin.X + BoxLeft * info.LogRatio.Width;
            double y = info.LogOrigin.Y + BoxTop * info.LogRatio.Height;
            double w = (BoxRight - BoxLeft) * info.LogRatio.Width;
            double h = (BoxBottom - BoxTop) * info.LogRatio.Height;
            Rect = new AlfaDRect(x, y, w, h);
            for (int i = 0; i < children.Count; i++)
            {
                children[i].SetScreenPos(info);
            }
        }
    }
}

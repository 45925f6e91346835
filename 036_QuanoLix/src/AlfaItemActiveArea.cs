using System.Collections.Generic;
using System;
using System.Drawing;

namespace QuanoLix
{
    /// <summary>
    /// A clickable area of a rendered diagram or graphic (an HTML image-map area): its shape, its
    /// coordinates in device units and the reference it stands for. Coords follow the image-map
    /// convention: rectangle left, top, right, bottom; circle centre x, centre y, radius; polygon
    /// x1, y1, x2, y2 ... Rect is the bounding rectangle used for hit tests and layout.
    /// </summary>
    public class AlfaItemActiveArea : IAlfaItemActiveArea
    {
        /// <summary>
        /// SystemTag of an area that navigates to another diagram (the navigation element of a
        /// node).
        /// </summary>
        public const string NavigationDiagramTag = "ND";

        private AlfaReference reference = AlfaReference.Empty;
        private Rectangle rect = Rectangle.Empty;
        private int[] coords = new int[0];
        private string name = "";
        private string image = "";
        private string category = "";
        private string navigationUrl = "";

        public AlfaItemActiveArea()
        {
            Shape = ItemAreaShape.Rectangle;
            Visible = true;
        }

        public AlfaItemActiveArea(Rectangle aRect, AlfaReference aRef)
            : this(aRect, aRef, "", false)
        {
        }

        public AlfaItemActiveArea(Rectangle aRect, AlfaReference aRef, string aToolTip)
            : this(aRect, aRef, aToolTip, false)
        {
        }

        /// <summary>
        /// A rectangular area; Coords are set from the rectangle.
        /// </summary>
        public AlfaItemActiveArea(Rectangle aRect, AlfaReference aRef, string aToolTip, bool bSubmit)
            : this()
        {
            Reference = aRef;
            ToolTip = aToolTip;
            Submit = bSubmit;
            Rect = aRect;
            coords = new int[] { aRect.Left, aRect.Top, aRect.Right, aRect.Bottom };
        }

        /// <summary>
        /// Copies the other area; the coordinates are copied, the reference and SVG element are
        /// shared.
        /// </summary>
        public AlfaItemActiveArea(AlfaItemActiveArea anArea)
            : this()
        {
            if (anArea == null) return;
            SystemTag = anArea.SystemTag;
            category = anArea.category;
            Visible = anArea.Visible;
            reference = anArea.reference;
            image = anArea.image;
            Submit = anArea.Submit;
            Id = anArea.Id;
            ObjectId = anArea.ObjectId;
            name = anArea.name;
            navigationUrl = anArea.navigationUrl;
            rect = anArea.rect;
            Shape = anArea.Shape;
            coords = (int[])anArea.coords.Clone();
            SvgControl = anArea.SvgControl;
            Interactive = anArea.Interactive;
            AssociatedAreas = anArea.AssociatedAreas;
        }

        public object SystemTag { get; set; }

        /// <summary>
        /// True for an area the web diagram draws as a hit area on its connectors layer instead of an
        /// image-map area.
        /// </summary>
        public bool Interactive { get; set; }

        /// <summary>
        /// Areas of the objects associated with this one (the web diagram names their object ids);
        /// null when there are none.
        /// </summary>
        public List<AlfaItemActiveArea> AssociatedAreas { get; set; }

        /// <summary>
        /// Comma-separated categories of the area; "" when none.
        /// </summary>
        public string Category
        {
            get { return category; }
            set { category = value ?? ""; }
        }

        public bool Visible { get; set; }

        public AlfaReference Reference
        {
            get { return reference; }
            set { reference = value ?? AlfaReference.Empty; }
        }

        /// <summary>
        /// The text shown over the area (the image-map area's title); the same text as ToolTip.
        /// </summary>
        public string Image
        {
            get { return image; }
            set { image = value ?? ""; }
        }

        public string ToolTip
        {
            get { return image; }
            set { image = value ?? ""; }
        }

        public bool Submit { get; set; }

        public int Id { get; set; }

        public int ObjectId { get; set; }

        /// <summary>
        /// The design name of the diagram object the area belongs to (the area's id in an image
        /// map); the same text as DesignName.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value ?? ""; }
        }

        public string DesignName
        {
            get { return name; }
            set { name = value ?? ""; }
        }

        public string NavigationUrl
        {
            get { return navigationUrl; }
            set { navigationUrl = value ?? ""; }
        }

        public Rectangle Rect
        {
            get { return rect; }
            set { rect = value; }
        }

        public ItemAreaShape Shape { get; set; }

        /// <summary>
        /// The coordinates of the shape (see the class summary); never null. Call
        /// SetBoundingRectangle after changing them.
        /// </summary>
        public int[] Coords
        {
            get { return coords; }
            set { coords = value ?? new int[0]; }
        }

        /// <summary>
        /// For an SvgShape area: the SVG element whose geometry is the clickable area.
        /// </summary>
        public AlfaSvgElement SvgControl { get; set; }

        /// <summary>
        /// Sets Rect to the bounding rectangle of Coords for the area's shape. Coordinates that do
        /// not make up the shape (too few) leave Rect as it is.
        /// </summary>
        public void SetBoundingRectangle()
        {
            switch (Shape)
            {
                case ItemAreaShape.Circle:
                    if (coords.Length < 3) return;
                    int r = Math.Abs(coords[2]);
                    rect = new Rectangle(coords[0] - r, coords[1] - r, 2 * r, 2 * r);
                    break;
                case ItemAreaShape.Rectangle:
                    if (coords.Length < 4) return;
                    rect = Rectangle.FromLTRB(Math.Min(coords[0], coords[2]), Math.Min(coords[1], coords[3]),
                        Math.Max(coords[0], coords[2]), Math.Max(coords[1], coords[3]));
                    break;
                case ItemAreaShape.Polygon:
                    if (coords.Length < 2) return;
                    int left = int.MaxValue, top = int.MaxValue, right = int.MinValue, bottom = int.MinValue;
                    for (int i = 0; i + 1 < coords.Length; i += 2)
                    {
                        left = Math.Min(left, coords[i]);
                        right = Math.Max(right, coords[i]);
                        top = Math.Min(top, coords[i + 1]);
                        bottom = Math.Max(bottom, coords[i + 1]);
                    }
                    rect = Rectangle.FromLTRB(left, top, right, bottom);
                    break;
            }
        }

        /// <summary>
        /// Whether the point lies in the area: in the circle or polygon for those shapes, else in
        /// Rect. A hidden area contains no point.
        /// </summary>
        public bool Contains(Point aPoint)
        {
            if (!Visible) return false;
            switch (Shape)
            {
                case ItemAreaShape.Circle:
                    if (coords.Length < 3) return rect.Contains(aPoint);
                    long dx = aPoint.X - coords[0];
                    long dy = aPoint.Y - coords[1];
                    long radius = coords[2];
                    return dx * dx + dy * dy <= radius * radius;
                case ItemAreaShape.Polygon:
                    if (coords.Length < 6) return rect.Contains(aPoint);
                    return PolygonContains(aPoint);
                default:
                    return rect.Contains(aPoint);
            }
        }

        // Even-odd ray casting over the polygon's edges.
        private bool PolygonContains(Point p)
        {
            bool inside = false;
            int n = coords.Length / 2;
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                double xi = coords[2 * i], yi = coords[2 * i + 1];
                double xj = coords[2 * j], yj = coords[2 * j + 1];
                if (((yi > p.Y) != (yj > p.Y)) && (p.X < (xj - xi) * (p.Y - yi) / (yj - yi) + xi))
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>
        /// Whether the area is a navigation-diagram area (its SystemTag is "ND").
        /// </summary>
        public static bool IsNavigationDiagram(IAlfaItemActiveArea anArea)
        {
            return anArea != null && anArea.SystemTag != null && anArea.SystemTag.ToString() == NavigationDiagramTag;
        }
    }
}

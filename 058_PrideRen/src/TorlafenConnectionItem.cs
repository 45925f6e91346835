using System;
using QuanoLix;

using System.Drawing;
using System.Drawing.Drawing2D;

namespace PrideRen
{
    /// <summary>
    /// Holds a connector's style, caption, legend details and references, and works out its end
    /// points from the anchors on its two items.
    /// </summary>
    public class AlfaConnectionItem
    {
        public AlfaConnectionItem(String name)
        {
            Name = name;
        }

        public String Name { get; set; }

        public String YRefTo { get; set; }

        public int ID;

        private String _XRefTo;
        public String XRefTo
        {
            get { return _XRefTo; }
            set
            {
                _XRefTo = value;
            }
        }

        public String YRefFrom { get; set; }

        private String _XRefFrom;
        public String XRefFrom
        {
            get { return _XRefFrom; }
            set
            {
                _XRefFrom = value;
            }
        }

        public string Reference { get; set; }

        public string LegendGroup { get; set; }

        public string LegendText { get; set; }

        // Phần line style --------------------------------------------------- bắt đầu

        /// <summary>
        /// Độ dày đường kết nối
        /// </summary>
        public int LineWidth { get; set; }

        /// <summary>
        /// Màu đường kết nối
        /// </summary>
        public Color BackColor { get; set; }

        /// <summary>
        /// Node nguồn đường kết nối
        /// </summary>
        public AlfaMatrixItem FromItem { get; set; }

        /// <summary>
        /// Node đích đường kết nối
        /// </summary>
        public AlfaMatrixItem ToItem { get; set; }

        /// <summary>
        /// Kiểu đổ nét đường kết nối
        /// </summary>
        public DashStyle DashStyle { get; set; }

        /// <summary>
        /// Tên đường kết nối
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// kiểu đầu đường kết nối
        /// </summary>
        public LineCap StartCapStyle { get; set; }

        /// <summary>
        /// Kiểu chân đường kết nối
        /// </summary>
        public LineCap EndCapStyle { get; set; }

        /// <summary>
        /// Chỉ định vị trí căn chỉnh CAption
        /// </summary>
        public CaptionAlignment CaptionAlignment { get; set; }

        /// <summary>
        /// Vị trí neo trên/dưới tại nguồn
        /// </summary>
        public VerticalPosition VerticalPositionFrom { get; set; }

        /// <summary>
        /// Vị trú neo trái/phải tại nguồn
        /// </summary>
        public HorizontalPosition HorizontalPositionFrom { get; set; }

        /// <summary>
        /// Vị trí neo trên/dưới tại đích
        /// </summary>
        public VerticalPosition VerticalPositionTo { get; set; }

        /// <summary>
        /// Vị trí neo trái/phải tại đích
        /// </summary>
        public HorizontalPosition HorizontalPositionTo { get; set; }

        /// <summary>
        /// Works out one end of the line from where it is anchored on the item's rectangle, with
        /// the inset scaled by the zoom factor.
        /// </summary>
        private Point CalcLinePoint(HorizontalPosition horizontalPos, VerticalPosition verticalPos, Rectangle itemRect, float aZoomFactor)
        {
            // The anchor sits 10 units inside the item's edge, scaled by zoom, so at zoom 1.5 a
            // Left anchor on an item at Left=100 gives x = 115.
            float snap = 10 * aZoomFactor;
            float x = 0;
            float y = 0;
            if (horizontalPos == HorizontalPosition.Left)
            {
                x = itemRect.Left + snap;
            }
            else if (horizontalPos == HorizontalPosition.Right)
            {
                x = itemRect.Right - snap;
            }
            else
            {
                // Any position other than Left or Right centres the point horizontally; Width / 2
                // is integer division, so a width of 51 adds 25.
                x = itemRect.Left + itemRect.Width / 2;
            }
            if (verticalPos == VerticalPosition.Top)
            {
                y = itemRect.Top + snap;
            }
            else if (verticalPos == VerticalPosition.Bottom)
            {
                y = itemRect.Bottom - snap;
            }
            else
            {
                // Any position other than Top or Bottom centres the point vertically, with the
                // same integer halving of Height.
                y = itemRect.Top + itemRect.Height / 2;
            }
            // Casting to int truncates the fractional part, so 115.9 becomes 115, not 116.
            return new Point((int)x, (int)y);
        }

        public Point CalcFromPoint(float aZoomFactor)
        {
            // FromItem must be set before this call, since its ItemRect is read without a null
            // check.
            return CalcLinePoint(HorizontalPositionFrom, VerticalPositionFrom, FromItem.ItemRect, aZoomFactor);
        }

        public Point CalcToPoint(float aZoomFactor)
        {
            // ToItem must be set before this call, since its ItemRect is read without a null
            // check.
            return CalcLinePoint(HorizontalPositionTo, VerticalPositionTo, ToItem.ItemRect, aZoomFactor);
        }
        // Phần line style --------------------------------------------------- kết thúc

    }
}

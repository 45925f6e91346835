/*
 * Measures design items for a table layout, where the available width is given and the height is
 * worked out. Items that are not control definitions keep their stored size. Auto-sized text
 * controls are measured by word-wrapping their caption inside the width minus the horizontal
 * padding, and value controls get a fixed single-line height. Both kinds write the height they get
 * back into the definition.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using QuanoLix;
using ZendeLin;

namespace AlfaDesign
{
    public class AlfaTableLayoutDesign : AlfaTableLayoutDesignBase
    {
        public AlfaTableLayoutDesign(AlfaControlDef aControlDef)
            : base(aControlDef)
        {

        }
        /// <summary>
        /// Overload resolution sends the cast call to the static AlfaControlDef overload rather
        /// than back into this method, because that parameter type is the closer match.
        /// </summary>
        protected override Size MeasureItem(IAlfaControlItem anItem, int aWidth)
        {
            if (anItem is AlfaControlDef == false)
            {
                return new Size(anItem.Width, anItem.Height);
            }
            return MeasureItem(anItem as AlfaControlDef, aWidth);
        }
        /// <summary>
        /// Without AutoSize the stored size is returned unchanged. StaticText and WidgetText are
        /// measured from their caption, ValueControl fills the full width at single-line height,
        /// and any other auto-sized type keeps its stored size. The first two also overwrite
        /// aCtrl.Height as a side effect.
        /// </summary>
        public static Size MeasureItem(AlfaControlDef aCtrl, int aWidth)
        {
            Size size = new Size(aCtrl.Width, aCtrl.Height);
            if (!aCtrl.AutoSize)
            {
                return new Size(aCtrl.Width, aCtrl.Height);
            }
            if (aCtrl.Type.Equals("StaticText") || aCtrl.Type.Equals("WidgetText"))
            {
                size.Height = Int32.MaxValue;
                size = MeasureText(aCtrl.Style, aCtrl.Caption, aWidth);
                //기본 높이도 고려 
                size.Height = System.Math.Max(18 + aCtrl.Style.Padding.Top + aCtrl.Style.Padding.Bottom, size.Height);
                aCtrl.Height = size.Height;
                return size;
            }
            else if (aCtrl.Type.Equals("ValueControl"))
            {
                // Fixed height of 18 plus vertical padding, whatever the content; padding 3 and 3
                // gives 24.
                aCtrl.Height = 18 + aCtrl.Style.Padding.Top + aCtrl.Style.Padding.Bottom;
                return new Size(aWidth, aCtrl.Height);
            }
            return size;
        }
        /// <summary>
        /// Wraps text at aWidth minus the horizontal padding, with no limit on height, then adds
        /// the vertical padding to the measured height. Top and Bottom both map to the Top flag,
        /// and Right maps to Left, so only centring changes the flags.
        /// </summary>
        public static Size MeasureText(AlfaControlStyle aStyle, string aText, int aWidth)
        {
            Size size = new Size(aWidth, Int32.MaxValue);
            TextFormatFlags flags = TextFormatFlags.ExpandTabs | TextFormatFlags.WordBreak | TextFormatFlags.NoClipping | TextFormatFlags.ExternalLeading | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding;
            switch (aStyle.Font.VerAlign)
            {
                case VerAlignment.Top:
                case VerAlignment.Bottom:
                    flags |= TextFormatFlags.Top;
                    break;
                case VerAlignment.Center:
                    flags |= TextFormatFlags.VerticalCenter;
                    break;
            }
            switch (aStyle.Font.HorAlign)
            {
                case HorAlignment.Left:
                case HorAlignment.Right:
                    flags |= TextFormatFlags.Left;
                    break;
                case HorAlignment.Center:
                    flags |= TextFormatFlags.HorizontalCenter;
                    break;
            }
            Font font = null;
            try
            {
                font = aStyle.Font.CreateFont();
                // For example, aWidth 200 with padding 5 left and 5 right wraps the text at 190
                // pixels; the returned width does not include the padding again.
                size.Width -= aStyle.Padding.Left + aStyle.Padding.Right;
                using (StringFormat sf = aStyle.Font.CreateStringFormat())
                {
                    AlfaTextRenderer.MeasureText(aText, font, size, sf);
                }
                size = TextRenderer.MeasureText(aText, font, size, flags);
                size.Height += aStyle.Padding.Top + aStyle.Padding.Bottom;
            }
            finally
            {
                // The font is created per call and is released even if measuring throws.
                if(font != null)
                {
                    font.Dispose();
                }
            }
            return size;
        }
    }
}

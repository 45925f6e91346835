/*
 * Paints one icon, and for some items a caption below it, inside a panel that represents a design
 * item. OnPaint builds a picture key from the item: a plain control definition uses its Picture
 * field with a prefix chosen by its SubType, a WidgetPicture builds the key from its icon type and
 * name, and an AlfaControl uses its Data. DrawIcon looks the key up in the runtime icon manager
 * and falls back to the supplied default icon only for WidgetPicture items. It then scales free
 * icons, aligns the image within the padding, turns the bottom-left pixel's colour transparent and
 * draws the result. Borders are drawn last, over the icon.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using BellaTra;
using PrideRen;

namespace AlfaDesign
{
    public class AlfaViewIconControl : AlfaViewPanelControl
    {
        private IAlfaControlItem item;
        /// <summary>
        /// Used only when a WidgetPicture key finds no icon; it may be null, in which case nothing
        /// is drawn.
        /// </summary>
        private Image defaultIcon = null;
        public AlfaViewIconControl(IAlfaControlItem anItem, Image aDefaultIcon = null)
        {
            this.item = anItem;
            // Reading the background colour is guarded and logged on failure, but reading the
            // margin below is not guarded, so a failure there escapes the constructor.
            try
            {
                this.BackColor = anItem.Style.BgColor;
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
            }
            this.Margin = AlfaGui.ToWinPadding(anItem.Style.Margin);
            this.defaultIcon = aDefaultIcon;
        }
        protected override void Dispose(bool disposing)
        {

            base.Dispose(disposing);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (this.item == null)
            {
                return;
            }
            // An empty key makes DrawIcon return at once, so the control then shows only its
            // borders.
            String strPicture = "";
            AlfaControlDef aTempControlDef = this.item as AlfaControlDef;
            if (aTempControlDef != null)
            {
                if (aTempControlDef.Type != "WidgetPicture")
                {
                    strPicture = aTempControlDef.Picture;

                    // Only these three subtypes get a prefix; any other subtype passes the bare
                    // picture name to the icon manager.
                    if (aTempControlDef.SubType.Equals("IconLarge"))
                    {
                        strPicture = "IconLarge:" + strPicture;
                    }
                    else if (aTempControlDef.SubType.Equals("IconFree"))
                    {
                        strPicture = "IconFree:" + strPicture;
                    }
                    else if (aTempControlDef.SubType.Equals("SVGImage"))
                    {
                        strPicture = "SVG:" + strPicture;
                    }
                }
                else
                {
                    WidgetPictureDef aDef = aTempControlDef.WidgetPictureDef;
                    // Builds the key from the icon type string and icon name, for example "Icon" +
                    // type + ":" + name.
                    strPicture = "Icon" + aDef.IconTypeStr + ":" + aDef.IconName;
                }
            }
            // Checked after the definition branch, so for an AlfaControl item its Data replaces
            // any key built above.
            if (this.item is AlfaControl)
            {
                strPicture = ((AlfaControl)this.item).Data;
            }
            // The icon is drawn before the borders so that the borders stay visible on top of it.
            this.DrawIcon(e, strPicture);
            this.DrawBorders(e, this.item.Style);
        }
        protected virtual void DrawIcon(PaintEventArgs e, string aPicture)
        {
            if (String.IsNullOrEmpty(aPicture))
            {
                return;
            }
            // The item is cast to AlfaControlDef without a check, so this method expects a control
            // definition item.
            AlfaControlDef aControlDef = (AlfaControlDef)this.item;
            bool bBind = aControlDef.Type == "WidgetPicture";
            var manager = AlfaRunTimeEnv.ModelSource.IconManager;
            Image img = null;
            // The null-conditional operator turns a failed lookup into a null image instead of an
            // exception.
            img = manager.GetIcon(aPicture)?.Image;
            bool bDelImage = false;
            if (img == null)
            {
                if (bBind && this.defaultIcon != null)
                {
                    // The default icon is drawn at its own size, because the free-scaling step
                    // below is skipped when this flag is set.
                    bDelImage = true;
                    img = this.defaultIcon;
                }
                else
                {
                    return;
                }
            }

            int nX = item.Style.Padding.Left;    // 이미지를 배치할 좌표, 담을 사각형
            int nY = item.Style.Padding.Top;
            int height = img.Size.Height;
            int width = img.Size.Width;

            if (!bDelImage)
            {
                // Because && binds tighter than ||, scaling applies to IconFree subtypes or to
                // bound pictures whose icon type is Free. The smaller ratio wins, so the image
                // fits inside the control and keeps its aspect ratio. For example, a 64x32 control
                // and a 16x16 icon give ratios 2 and 4, so height becomes 32 and width becomes 32.
                if (aControlDef.SubType.Equals("IconFree") || bBind && aControlDef.WidgetPictureDef.IconType == AlfaIconType.Free)
                {
                    // scale 조정
                    float fRatioHeight = ((float)aControlDef.Height) / ((float)height);
                    float fRatioWidth = ((float)aControlDef.Width) / ((float)width);
                    if (fRatioHeight < fRatioWidth)
                    {
                        height = aControlDef.Height;
                        width = (int)(width * fRatioHeight);
                    }
                    else
                    {
                        width = aControlDef.Width;
                        height = (int)(height * fRatioWidth);
                    }
                }
            }

            AlfaControlStyle aStyle = this.item.Style;
            AlfaPadding aPadding = aStyle.Padding;
            // Bound pictures are always centred on both axes, whatever the font alignment says.
            VerAlignment verAlign = bBind ? VerAlignment.Center : aStyle.Font.VerAlign;
            switch (verAlign)
            {
                case VerAlignment.Top:
                    nY = aPadding.Top;
                    break;
                case VerAlignment.Center:
                    // Example: Height 40, padding 4 and 4 and an image height of 16 give nY 12.
                    nY = aPadding.Top + (this.Height - aPadding.Top - aPadding.Bottom - height) / 2;
                    break;
                case VerAlignment.Bottom:
                    nY = this.Height - aPadding.Bottom - height;
                    break;
            }
            HorAlignment horAlign = bBind ? HorAlignment.Center : aStyle.Font.HorAlign;
            switch (horAlign)
            {
                case HorAlignment.Left:
                    nX = aPadding.Left;
                    break;
                case HorAlignment.Center:
                    // Right alignment, for example, gives nX = 100 - 4 - 16 = 80 for Width 100,
                    // right padding 4 and image width 16.
                    nX = aPadding.Left + (this.Width - aPadding.Left - aPadding.Right - width) / 2;
                    break;
                case HorAlignment.Right:
                    nX = this.Width - aPadding.Right - width;
                    break;
            }
            Bitmap bitmap = null;
            try
            {
                // MakeTransparent changes the bitmap it is called on, so working on a copy leaves
                // the icon manager's image unchanged.
                bitmap = new Bitmap(img);
                // The bottom-left pixel's colour is treated as the background and made transparent
                // everywhere in the copy.
                Color color = bitmap.GetPixel(0, bitmap.Height - 1);
                bitmap.MakeTransparent(color);

                // The target rectangle is one pixel larger than the computed size in each
                // direction.
                Rectangle rc = new Rectangle(nX, nY, width + 1, height + 1);
                e.Graphics.DrawImage(bitmap, rc, new Rectangle(0, 0, bitmap.Width, bitmap.Height), GraphicsUnit.Pixel);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
            }
            finally
            {
                if (bitmap != null)
                {
                    bitmap.Dispose();
                }
            }
            // The caption is drawn only for non-WidgetPicture items with a caption, and only when
            // an image was found, because the method returned earlier if it was not.
            if (aControlDef.Type != "WidgetPicture")
            {
                if (String.IsNullOrEmpty(aControlDef.Caption) == false)
                {
                    this.DrawText(e);
                }
            }
        }
        /// <summary>
        /// Draws the caption across the whole client area, centred horizontally and placed at the
        /// bottom. When Source is set, the fixed colour #0079bd replaces the style's font colour.
        /// Errors are logged and the font is always disposed.
        /// </summary>
        protected void DrawText(PaintEventArgs e)
        {
            AlfaControlDef aControlDef = (AlfaControlDef)this.item;
            Rectangle rect = new Rectangle(0, 0, this.Width, this.Height);
            Font font = null;
            try
            {
                font = this.item.Style.Font.CreateFont();
                TextFormatFlags flags = TextFormatFlags.HorizontalCenter | TextFormatFlags.Bottom | TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix | TextFormatFlags.NoClipping;

                Color clrText = this.item.Style.Font.Color;
                if(String.IsNullOrEmpty(aControlDef.Source) == false)
                {
                    clrText = ColorTranslator.FromHtml("#0079bd");
                }

                TextRenderer.DrawText(e.Graphics, aControlDef.Caption, font, rect, clrText, this.item.Style.BgColor, flags);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
            }
            finally
            {
                if (font != null)
                {
                    font.Dispose();
                }
            }
        }
    }
}

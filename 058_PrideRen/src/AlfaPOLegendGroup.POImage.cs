using System.Drawing;
using System.IO;
using System.Text;
using QuanoLix;

namespace PrideRen
{
    public partial class AlfaPOLegendGroup
    {
        /// <summary>
        /// The picture (an SVG drawing or a bitmap), followed by the text; a picture without data
        /// leaves the image cell empty.
        /// </summary>
        public AlfaPOLegendItem CreatePOImage(AlfaImage anImage, string aText)
        {
            AlfaPOLegendItem item = new AlfaPOLegendItem(this, AlfaPOLegendItemType.POImage);
            if (anImage != null && anImage.Bytes != null && anImage.Bytes.Length > 0)
            {
                if (anImage.SubType == PicType.SVG)
                    item.POImage = new AlfaPOImage(Encoding.UTF8.GetString(anImage.Bytes), new Size(anImage.Width, anImage.Height));
                else
                    item.POImage = new AlfaPOImage(Image.FromStream(new MemoryStream(anImage.Bytes)));
            }
            return Add(item, aText);
        }

        /// <summary>
        /// The picture already made (an SVG drawing or a bitmap), drawn at its own size; the caller
        /// sets the item's text.
        /// </summary>
        public AlfaPOLegendItem CreatePOImage(AlfaPOImage aPOImage)
        {
            AlfaPOLegendItem item = new AlfaPOLegendItem(this, AlfaPOLegendItemType.POImage);
            item.POImage = aPOImage;
            if (aPOImage != null)
                item.RectangleSize = aPOImage.Size;
            return Add(item, "");
        }
    }
}

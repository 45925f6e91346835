/*
 * Adds an optional font to the shared display attributes of a data-set row. Every constructor
 * chains to the parameterless one, so text starts black unless a colour is given. The buffer
 * methods write and read the base layout first and then the font behind a presence flag.
 */
using System.Drawing;
using QuanoLix;

namespace AlfaCore
{
    public class AlfaDataSetRowInfo : DsInfoBase
    {
        private Font font;

        public AlfaDataSetRowInfo()
        {
            fgColor = Color.Black;
        }

        /// <summary>
        /// Set copies the base attributes, and the font field takes the same Font object as anInfo
        /// rather than a new one.
        /// </summary>
        public AlfaDataSetRowInfo(AlfaDataSetRowInfo anInfo) : this()
        {
            Set(anInfo);
            font = anInfo.font;
        }

        public AlfaDataSetRowInfo(Color aFgColor) : this()
        {
            fgColor = aFgColor;
        }

        public AlfaDataSetRowInfo(Color aFgColor, Color aBgColor) : this(aFgColor)
        {
            bgColor = aBgColor;
        }

        public AlfaDataSetRowInfo(Color aFgColor, Color aBgColor, Font aFont) : this(aFgColor, aBgColor)
        {
            font = aFont;
        }

        public AlfaDataSetRowInfo(Font aFont) : this()
        {
            font = aFont;
        }

        public Font Font
        {
            get
            {
                return font;
            }
            set
            {
                font = value;
            }
        }

        internal void PutIntoBuffer(AlfaBuffer aBuffer)
        {
            BasePutIntoBuffer(aBuffer);
            // A leading boolean tells GetFromBuffer whether a font follows; a null font writes
            // only false and reads back as null.
            if (font != null)
            {
                aBuffer.Put(true);
                aBuffer.Put(font);
            }
            else
            {
                aBuffer.Put(false);
            }
        }

        internal void GetFromBuffer(AlfaBuffer aBuffer, byte streamVersion)
        {
            BaseGetFromBuffer(aBuffer, streamVersion);
            font = aBuffer.GetBoolean() ? aBuffer.GetFont() : null;
        }
    }
}

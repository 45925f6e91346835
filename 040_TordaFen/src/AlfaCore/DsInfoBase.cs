/*
 * Keeps the display attributes shared by data-set formatting objects: three colours, horizontal
 * alignment, a value format string and bold, italic and underline flags. It can copy these
 * attributes from another instance and write them to or read them from a buffer. Subclasses call
 * BasePutIntoBuffer and BaseGetFromBuffer from their own buffer methods, so both methods must
 * handle the fields in the same order. Setting alignment through its property records that it was
 * chosen explicitly, and that flag travels through Set and the buffer. The font style is a nested
 * object that is filled in place and stored as a comma-separated word list.
 */
using System;
using System.Drawing;
using QuanoLix;

namespace AlfaCore
{
    public class DsInfoBase
    {
        /// <summary>
        /// None, TriggerValueChanged and SubmitDataSet take the values 0, 1 and 2, and the last two
        /// members are fixed at 6 and 7, so the values 3 to 5 match no member.
        /// </summary>
        public enum ValueChangeAction
        {
            None,
            TriggerValueChanged,
            SubmitDataSet,
            FirePropertyChanged = 6,
            PostEdit = 7,
        }

        /// <summary>
        /// All three colours start as Color.Transparent and stay that way until they are assigned.
        /// </summary>
        protected Color fgColor = Color.Transparent;
        protected Color bgColor = Color.Transparent;
        protected Color borderColor = Color.Transparent;
        protected HorizontalAlignment alignment;
        /// <summary>
        /// Becomes true through the Alignment setter, through Set, or when read from a stream of
        /// version 6 or later; a subclass that writes the alignment field directly leaves it
        /// unchanged.
        /// </summary>
        public bool IsAlignmentExplicitlySet { get; internal set; }
        protected string valueFormat = "";
        protected FontStyleInfo fontStyle = new FontStyleInfo();

        public DsInfoBase()
        {
        }

        public Color FgColor
        {
            get => fgColor;
            set => fgColor = value;
        }

        public Color BgColor
        {
            get => bgColor;
            set => bgColor = value;
        }

        public Color BorderColor
        {
            get => borderColor;
            set => borderColor = value;
        }

        public HorizontalAlignment Alignment
        {
            get => alignment;
            set
            {
                alignment = value;
                IsAlignmentExplicitlySet = true;
            }
        }

        public string ValueFormat
        {
            get => valueFormat;
            set => valueFormat = value;
        }

        public FontStyleInfo FontStyle => fontStyle;

        /// <summary>
        /// Copies the colours, the alignment with its flag, and the style flags; the FontStyle
        /// object is filled in place, so references taken from FontStyle stay current. A null
        /// anInfo throws.
        /// </summary>
        public void Set(DsInfoBase anInfo)
        {
            fgColor = anInfo.fgColor;
            bgColor = anInfo.bgColor;
            borderColor = anInfo.borderColor;
            alignment = anInfo.alignment;
            IsAlignmentExplicitlySet = anInfo.IsAlignmentExplicitlySet;
            fontStyle.Set(anInfo.fontStyle);
        }

        /// <summary>
        /// Writes foreground, background, alignment as an int, the explicit flag, the style string,
        /// then border; a new field must go in the same position here and in BaseGetFromBuffer.
        /// </summary>
        protected void BasePutIntoBuffer(AlfaBuffer aBuffer)
        {
            aBuffer.Put(fgColor);
            aBuffer.Put(bgColor);
            aBuffer.Put((int)alignment);
            aBuffer.Put(IsAlignmentExplicitlySet);
            fontStyle.PutIntoBuffer(aBuffer);
            aBuffer.Put(borderColor);
        }

        protected void BaseGetFromBuffer(AlfaBuffer aBuffer, byte streamVersion)
        {
            fgColor = aBuffer.GetColor();
            bgColor = aBuffer.GetColor();
            alignment = (HorizontalAlignment) aBuffer.GetInt();
            // Streams older than version 6 carry no flag, so the property keeps its current value,
            // which is false on a new object; reading a boolean here anyway would shift every
            // later field.
            if (streamVersion >= 6)
            {
                IsAlignmentExplicitlySet = aBuffer.GetBoolean();
            }
            fontStyle.GetFromBuffer(aBuffer);
            borderColor = aBuffer.GetColor();
        }

        public class FontStyleInfo
        {
            private bool bBold;
            private bool bItalic;
            private bool bUnderline;

            public bool Bold
            {
                get => bBold;
                set => bBold = value;
            }

            public bool Italic
            {
                get => bItalic;
                set => bItalic = value;
            }

            public bool Underline
            {
                get => bUnderline;

                set => bUnderline = value;
            }

            public bool IsEmpty => !bBold && !bItalic && !bUnderline;

            public void Set(FontStyleInfo anInfo)
            {
                bBold = anInfo.bBold;
                bItalic = anInfo.bItalic;
                bUnderline = anInfo.bUnderline;
            }

            /// <summary>
            /// Sets each flag by a case-sensitive substring search, so "bold,italic" sets two
            /// flags, "Bold" sets none, "nonbold" sets Bold, and null or empty clears all three.
            /// </summary>
            public void GetFromString(string aStr)
            {
                bBold = !string.IsNullOrEmpty(aStr) && aStr.IndexOf("bold") >= 0;
                bItalic = !string.IsNullOrEmpty(aStr) && aStr.IndexOf("italic") >= 0;
                bUnderline = !string.IsNullOrEmpty(aStr) && aStr.IndexOf("underline") >= 0;
            }

            /// <summary>
            /// Joins the words in the fixed order bold, italic, underline; for example, Bold and
            /// Underline give "bold,underline", and no flags give an empty string, which
            /// GetFromString reads back as all false.
            /// </summary>
            public override string ToString()
            {
                string s = "";
                if (bBold)
                {
                    s += "bold";
                }
                if (bItalic)
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        s += ",";
                    }
                    s += "italic";
                }
                if (bUnderline)
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        s += ",";
                    }
                    s += "underline";
                }
                return s;
            }

            public void PutIntoBuffer(AlfaBuffer aBuffer)
            {
                aBuffer.Put(ToString());
            }

            public void GetFromBuffer(AlfaBuffer aBuffer)
            {
                string s = aBuffer.GetString();
                GetFromString(s);
            }
        }
    }
}

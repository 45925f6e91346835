/*
 * Describes how text is drawn: font name, size, style flags, color, horizontal and vertical
 * alignment, orientation, word wrap, a constant-font flag and a CSS class. The same ten fields
 * travel through several paths that must stay in step: the copy constructor and Set copy them,
 * PutIntoBuffer and GetFromBuffer store them by position in a binary buffer, and WriteXml and
 * ReadXml map them to XML attributes. CreateFont, CreateBrush, CreateStringFormat,
 * GetContentAlignment and ToHtmlStyleString turn some of them into drawing objects or markup.
 * Adding a field means updating each of these paths, and Equals too if the field should count for
 * equality.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Xml;
using NLog;
using StringAlignment = System.Drawing.StringAlignment;
using StringFormatFlags = System.Drawing.StringFormatFlags;

namespace QuanoLix
{
    /// <summary>
    /// Class contained text properties such as Font,
    /// color,Text Orientation and alignment for the Field
    /// which has expressions.
    /// </summary>
    public class TextAttributes : ICloneable, IAlfaXmlSerializable
    {
        #region ITorlafenXmlSerializable Members

        /// <summary>
        /// ReadXml also uses this tag to recognise its own end element; JsonIgnore keeps the
        /// property out of Json.NET output.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string XmlElementTag
        {
            get { return "TextAttributes"; }
        }

        #endregion
 
        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public TextAttributes()
        { }

        /// <summary>
        /// The constructors chain, and each one adds one more value; fields left unset keep their
        /// initializers, so new TextAttributes("Arial", 10) gives Arial 10pt in regular black with
        /// word wrap on.
        /// </summary>
        public TextAttributes(string aFontName)
            : this()
        {
            this.name = aFontName;
        }

        public TextAttributes(string aFontName, float aFontSize)
            : this(aFontName)
        {
            this.size = aFontSize;
        }

        public TextAttributes(string aFontName, float aFontSize, FontStyle aFontStyle)
            : this(aFontName, aFontSize)
        {
            this.style = aFontStyle;
        }

        public TextAttributes(string aFontName, float aFontSize, FontStyle aFontStyle, Color aColor)
            : this(aFontName, aFontSize, aFontStyle)
        {
            this.color = aColor;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public TextAttributes(TextAttributes tAttr)
            : this()
        {
            // Copies all ten fields and throws NullReferenceException for a null source; this list
            // must match Set.
            name = tAttr.name;
            size = tAttr.size;
            style = tAttr.style;
            color = tAttr.color;
            horAlign = tAttr.horAlign;
            verAlign = tAttr.verAlign;
            orientation = tAttr.orientation;
            wordWrap = tAttr.wordWrap;
            constantFont = tAttr.constantFont;
            cssClass = tAttr.cssClass;
        }

        #endregion

        #region ICloneable methods

        /// <summary>
        /// Returns a separate instance, so calling Set or changing properties on one of them never
        /// alters the other.
        /// </summary>
        public object Clone()
        {
            return new TextAttributes(this);
        }

        #endregion

        #region Public members

        /// <summary>
        /// Tahoma at 12 is the constructor default, which differs from the Arial at 8.25 that Reset
        /// applies.
        /// </summary>
        private string name = "Tahoma";
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Read as points by CreateFont(), and as whatever unit the caller passes to the other
        /// overload.
        /// </summary>
        private float size = 12.0f;
        public float Size
        {
            get { return size; }
            set { size = value; }
        }

        /// <summary>
        /// Starts at the enum's zero value, FontStyle.Regular.
        /// </summary>
        FontStyle style;
        public FontStyle Style
        {
            get { return style; }
            set { style = value; }
        }

        /// <summary>
        /// Sets or clears only the Bold bit, so with Bold|Italic, setting Bold to false leaves
        /// Italic; Italic, Strikeout and Underline work the same way on their own bits.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool Bold
        {
            get { return (style & FontStyle.Bold) != 0; }
            set
            {
                if (value)
                    style |= FontStyle.Bold;
                else
                    style &= ~FontStyle.Bold;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public bool Italic
        {
            get { return (style & FontStyle.Italic) != 0; }
            set
            {
                if (value)
                    style |= FontStyle.Italic;
                else
                    style &= ~FontStyle.Italic;
            }
        }

        public bool Strikeout
        {
            get { return (style & FontStyle.Strikeout) != 0; }
            set
            {
                if (value)
                    style |= FontStyle.Strikeout;
                else
                    style &= ~FontStyle.Strikeout;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public bool Underline
        {
            get { return (style & FontStyle.Underline) != 0; }
            set
            {
                if (value)
                    style |= FontStyle.Underline;
                else
                    style &= ~FontStyle.Underline;
            }
        }

        /// <summary>
        /// Stored, copied and persisted, but not compared by Equals.
        /// </summary>
        private string cssClass = "";
        public string CssClass
        {
            get { return cssClass; }
            set { cssClass = value; }
        }

        /// <summary>
        /// Flag names are added in a fixed order (Bold, Italic, Strikeout, Underline) and joined
        /// with "|"; with no flags set, the result is "Regular".
        /// </summary>
        public string GetStyleAsString()
        {
            AlfaStrArray items = new AlfaStrArray();
            if (this.Bold)
                items.Add("Bold");
            if (this.Italic)
                items.Add("Italic");
            if (this.Strikeout)
                items.Add("Strikeout");
            if (this.Underline)
                items.Add("Underline");

            if (items.Count == 0)
                return "Regular";

            return items.ToString("|");
        }

        /// <summary>
        /// Uses substring search, so order and separators do not matter: "Underline, Bold" gives
        /// Bold|Underline, unrecognised text gives Regular, and a null string throws.
        /// </summary>
        public void SetStyleFromString(string aStr)
        {
            // The reset comes first so the early return for "Regular" leaves a plain style rather
            // than the previous one.
            this.style = FontStyle.Regular;

            if (aStr.Equals("Regular"))
                return;

            FontStyle newStyle = FontStyle.Regular;
            if (aStr.IndexOf("Bold") != -1)
                newStyle |= FontStyle.Bold;
            if (aStr.IndexOf("Italic") != -1)
                newStyle |= FontStyle.Italic;
            if (aStr.IndexOf("Strikeout") != -1)
                newStyle |= FontStyle.Strikeout;
            if (aStr.IndexOf("Underline") != -1)
                newStyle |= FontStyle.Underline;

            this.style = newStyle;
        }

        Color color = Color.Black;
        public Color Color
        {
            get { return color; }
            set { color = value; }
        }

        TextOrientation orientation;
        public TextOrientation Orientation
        {
            get { return orientation; }
            set { orientation = value; }
        }

        HorAlignment horAlign;
        public HorAlignment HorAlign
        {
            get { return horAlign; }
            set { horAlign = value; }
        }

        VerAlignment verAlign;
        public VerAlignment VerAlign
        {
            get { return verAlign; }
            set { verAlign = value; }
        }

        /// <summary>
        /// When false, CreateStringFormat adds NoWrap and WriteXml writes the attribute; true is
        /// the default and is left out.
        /// </summary>
        private bool wordWrap = true;
        public bool WordWrap
        {
            get { return wordWrap ; }
            set { wordWrap = value; }
        }

        /// <summary>
        /// Only stored, copied and persisted in this class, and left out of Equals.
        /// </summary>
        bool constantFont;
        public bool ConstantFont 
        {
            get { return constantFont ; }
            set { constantFont = value ; }
        }

        /// <summary>
        /// Same ten-field copy as the copy constructor but onto this instance, so existing
        /// references see the new values.
        /// </summary>
        public void Set(TextAttributes tAttr)
        {
            name = tAttr.name;
            size = tAttr.size;
            style = tAttr.style;
            color = tAttr.color;
            horAlign = tAttr.horAlign;
            verAlign = tAttr.verAlign;
            orientation = tAttr.orientation;
            wordWrap = tAttr.wordWrap;
            constantFont = tAttr.constantFont;
            cssClass = tAttr.cssClass;
        }

        /// <summary>
        /// Used for displaying text with set attributes in 
        /// scaled pages.
        /// </summary>
        public StringFormat CreateStringFormat()
        {
            // Works on a clone so the alignment and flags set below never change the object that
            // GenericTypographic returned.
            StringFormat stringFormat = (StringFormat)StringFormat.GenericTypographic.Clone();

            // Determine horizontal alignment.
            switch (this.horAlign)
            {
                // Any HorAlignment value not listed keeps the clone's alignment.
                case HorAlignment.Left:
                    stringFormat.Alignment = StringAlignment.Near;
                    break;
                case HorAlignment.Right:
                    stringFormat.Alignment = StringAlignment.Far;
                    break;
                case HorAlignment.Center:
                    stringFormat.Alignment = StringAlignment.Center;
                    break;
            }

            // Determine vertical alignment.
            switch (this.verAlign)
            {
                // Any VerAlignment value not listed keeps the clone's line alignment.
                case VerAlignment.Top:
                    stringFormat.LineAlignment = StringAlignment.Near;
                    break;
                case VerAlignment.Bottom:
                    stringFormat.LineAlignment = StringAlignment.Far;
                    break;

                case VerAlignment.Center:
                    stringFormat.LineAlignment = StringAlignment.Center;
                    break;
            }

            // Set StringFormat flags.
            stringFormat.FormatFlags = StringFormatFlags.FitBlackBox |
                StringFormatFlags.DisplayFormatControl;
            // The flags assigned just above replace the ones the clone had instead of adding to
            // them; NoWrap is appended only when wrapping is off.
            if (!this.WordWrap)
                stringFormat.FormatFlags = stringFormat.FormatFlags | StringFormatFlags.NoWrap;

            // StringFormat is disposable, and the caller owns the returned instance.
            return stringFormat;
        }

        /// <summary>
        /// Each call creates a new Font that the caller must dispose; the other overload reads Size
        /// in a given unit, so 12 with GraphicsUnit.Pixel means 12 pixels rather than 12 points.
        /// </summary>
        public Font CreateFont()
        {
            return new Font(this.name, this.size, this.style, GraphicsUnit.Point);
        }

        public Font CreateFont(GraphicsUnit aUnit)
        {
            return new Font(this.name, this.size, this.style, aUnit);
        }

        /// <summary>
        /// A new brush each call, to be disposed by the caller.
        /// </summary>
        public Brush CreateBrush()
        {
            return new SolidBrush(color);
        }

        /// <summary>
        /// Maps the 3x3 grid of vertical and horizontal alignments, so Center with Right gives
        /// MiddleRight; any value outside the nine combinations breaks out to TopLeft.
        /// </summary>
        public ContentAlignment GetContentAlignment()
        {
            switch (verAlign)
            {
                case VerAlignment.Bottom:
                    if (horAlign == HorAlignment.Left)
                    {
                        return ContentAlignment.BottomLeft;
                    }
                    else if (horAlign == HorAlignment.Center)
                    {
                        return ContentAlignment.BottomCenter;
                    }
                    else if (horAlign == HorAlignment.Right)
                    {
                        return ContentAlignment.BottomRight;
                    }
                    break;
                case VerAlignment.Center:
                    if (horAlign == HorAlignment.Left)
                    {
                        return ContentAlignment.MiddleLeft;
                    }
                    else if (horAlign == HorAlignment.Center)
                    {
                        return ContentAlignment.MiddleCenter;
                    }
                    else if (horAlign == HorAlignment.Right)
                    {
                        return ContentAlignment.MiddleRight;
                    }
                    break;
                case VerAlignment.Top:
                    if (horAlign == HorAlignment.Left)
                    {
                        return ContentAlignment.TopLeft;
                    }
                    else if (horAlign == HorAlignment.Center)
                    {
                        return ContentAlignment.TopCenter;
                    }
                    else if (horAlign == HorAlignment.Right)
                    {
                        return ContentAlignment.TopRight;
                    }
                    break;
            }
            return ContentAlignment.TopLeft;
        }

        /// <summary>
        /// Size uses the invariant culture, so 12.5 always prints as "12.5"; GetHashCode depends on
        /// this exact text.
        /// </summary>
        public override string ToString()
        {
            return this.Size.ToString(CultureInfo.InvariantCulture) + ", " + this.horAlign.ToString() + ", " + this.verAlign.ToString() + ", " +
                this.orientation.ToString() + ", color=" + ColorTranslator.ToHtml(this.color) + ", style=" + (this.style).ToString();
        }
        #region TextAttributesObject Persistent Code
        /// <summary>
        /// Writes the fields by position with no names, widening size to double, enums to int and
        /// color to its HTML form; GetFromBuffer must read them in exactly this order.
        /// </summary>
        public void PutIntoBuffer(AlfaBuffer buffer)
        {
            // Leading integer written before the fields; GetFromBuffer reads it back but does not
            // branch on it.
            int ver = 500;
            buffer.Put(ver);
            buffer.Put(name);
            buffer.Put((double)size);
            buffer.Put((int)style);
            string colorStr = ColorTranslator.ToHtml(color);
            buffer.Put(colorStr);
            buffer.Put((int)horAlign);
            buffer.Put((int)verAlign);
            buffer.Put((int)orientation);
            buffer.Put(wordWrap);
            buffer.Put(constantFont);
            buffer.Put(cssClass);
        }
        /// <summary>
        /// Any change in order here or in PutIntoBuffer without the other shifts every later field
        /// out of alignment.
        /// </summary>
        public void GetFromBuffer(AlfaBuffer buffer)
        {
            int ver = buffer.GetInt();
            name = buffer.GetString();

            size = (float)buffer.GetDouble();
            style = (FontStyle)buffer.GetInt();

            // A color string that cannot be parsed is logged and the current color is kept, and
            // reading goes on so the remaining fields stay aligned.
            string colorStr = buffer.GetString();
            try
            {
                color = ColorTranslator.FromHtml(colorStr);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
            }

            horAlign = (HorAlignment)buffer.GetInt();
            verAlign = (VerAlignment)buffer.GetInt();
            orientation = (TextOrientation)buffer.GetInt();
            wordWrap = buffer.GetBoolean();
            constantFont = buffer.GetBoolean();
            cssClass = buffer.GetString();
        }
        /// <summary>
        /// Restores Arial 8.25 regular black, top-left, left-to-right and word wrap on, which
        /// differs from the field initializers; only this class and derived classes can call it.
        /// </summary>
        protected void Reset()
        {
            name = "Arial";
            size = 8.25f;
            style = FontStyle.Regular;
            color = Color.Black;
            horAlign = HorAlignment.Left;
            verAlign = VerAlignment.Top;
            orientation = TextOrientation.LeftToRight;
            wordWrap = true;
            constantFont = false;
            cssClass = "";
        }
        #endregion

      #region Serialization methods
        /// <summary>
        /// Each missing attribute leaves the field unchanged, so reading WriteXml output into a
        /// fresh instance restores the omitted defaults; invalid enum text throws ArgumentException
        /// from Enum.Parse, and malformed numbers or booleans throw FormatException.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            string val = reader.GetAttribute("Name");
            if (val != null)
                this.name = val;

            val = reader.GetAttribute("Size");
            if (val != null)
                this.size = (float)XmlConvert.ToDouble(val);

            // WriteXml stores style as FontStyle.ToString, for example "Bold, Italic", which
            // Enum.Parse reads back without regard to case; an empty value means Regular.
            val = reader.GetAttribute("Style");
            if (val != null)
            {
                if (val == "")
                {
                    this.style = FontStyle.Regular;
                }
                else
                {
                    this.style = (FontStyle)Enum.Parse(typeof(FontStyle), val, true);
                }
            }

            val = reader.GetAttribute("Color");
            if (val != null)
            {
                try
                {
                    // Parse failures are logged and the previous color stays.
                    this.color = ColorTranslator.FromHtml(val);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
                }
            }

            val = reader.GetAttribute("HorAlign");
            if (val != null)
            {
                this.horAlign = (HorAlignment)Enum.Parse(typeof(HorAlignment), val, true);
            }

            val = reader.GetAttribute("VerAlign");
            if (val != null)
            {
                this.verAlign = (VerAlignment)Enum.Parse(typeof(VerAlignment), val, true);
            }

            val = reader.GetAttribute("Orientation");
            if (val != null)
            {
                this.orientation = (TextOrientation)Enum.Parse(typeof(TextOrientation), val, true);
            }

            val = reader.GetAttribute("WordWrap");
            if (val != null)
                this.wordWrap = XmlConvert.ToBoolean(val);

            val = reader.GetAttribute("ConstantFont");
            if (val != null)
                this.constantFont = XmlConvert.ToBoolean(val);

            val = reader.GetAttribute("CssClass");
            if (val != null)
                this.cssClass = val;

            // A self-closing element has no end tag, so the reader is left on the element.
            if (reader.IsEmptyElement)	//! <Tag/>
                return;

            // Loop through the remaining tags looking for end of element definition.  
            //! If <Tag></Tag> just in case for now
            do
            {
                // Only an end tag named TextAttributes ends the loop; other end tags and all other
                // nodes are skipped.
                if (reader.NodeType == XmlNodeType.EndElement &&	//! End of Element.
                    reader.Name == XmlElementTag)
                {
                    return;
                }

                //else don't care - White space,  Processing Instruction, Comment
            } while (reader.Read());
        }

        /// <summary>
        /// Seven attributes are always written; WordWrap, ConstantFont and CssClass appear only
        /// when they differ from a fresh instance's defaults.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XmlElementTag);
            writer.WriteAttributeString("Name", this.name);
            writer.WriteAttributeString("Size", XmlConvert.ToString(this.size));
            String val = this.style.ToString();
            writer.WriteAttributeString("Style", val);
            writer.WriteAttributeString("Color", ColorTranslator.ToHtml(this.color));
            writer.WriteAttributeString("HorAlign", Enum.GetName(typeof(HorAlignment), this.horAlign));
            writer.WriteAttributeString("VerAlign", Enum.GetName(typeof(VerAlignment), this.verAlign));
            writer.WriteAttributeString("Orientation", Enum.GetName(typeof(TextOrientation), this.orientation));
            
            if(!this.wordWrap)
                writer.WriteAttributeString("WordWrap", XmlConvert.ToString(this.wordWrap));
        
            if(this.constantFont)
                writer.WriteAttributeString("ConstantFont", XmlConvert.ToString(this.constantFont));

            if (this.cssClass != "")
                writer.WriteAttributeString("CssClass", this.cssClass);
 
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the same attributes under the caller's element name; keep this list identical to
        /// the one-argument WriteXml.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer, string aStartElement)
        {
            writer.WriteStartElement(aStartElement);
            writer.WriteAttributeString("Name", this.name);
            writer.WriteAttributeString("Size", XmlConvert.ToString(this.size));
            String val = this.style.ToString();
            writer.WriteAttributeString("Style", val);
            writer.WriteAttributeString("Color", ColorTranslator.ToHtml(this.color));
            writer.WriteAttributeString("HorAlign", Enum.GetName(typeof(HorAlignment), this.horAlign));
            writer.WriteAttributeString("VerAlign", Enum.GetName(typeof(VerAlignment), this.verAlign));
            writer.WriteAttributeString("Orientation", Enum.GetName(typeof(TextOrientation), this.orientation));

            if (!this.wordWrap)
                writer.WriteAttributeString("WordWrap", XmlConvert.ToString(this.wordWrap));

            if (this.constantFont)
                writer.WriteAttributeString("ConstantFont", XmlConvert.ToString(this.constantFont));

            if (this.cssClass != "")
                writer.WriteAttributeString("CssClass", this.cssClass);

            writer.WriteEndElement();
        }
      #endregion  

      /// <summary>
      /// Only font name, size, bold and color are expressed; italic, underline, strikeout and
      /// alignment produce no CSS, so Tahoma 12 bold yields
      /// "font-family:Tahoma;font-size:12pt;font-weight:bolder;color:" followed by the HTML color.
      /// </summary>
      public string ToHtmlStyleString()
      {
          string retVal = "";
          retVal += "font-family:" + this.name + ";";
          // Size uses the invariant culture, so the decimal separator is always a period.
          retVal += "font-size:" + this.Size.ToString(CultureInfo.InvariantCulture) + "pt;";
          if (this.Bold)
              retVal += "font-weight:bolder;";
          else
              retVal += "font-weight:normal;";
          retVal += "color:" + ColorTranslator.ToHtml(this.color) + ";";

          return retVal;
      }

      /// <summary>
      /// A null value counts as matching the default, so callers can skip values that are missing
      /// or unchanged.
      /// </summary>
      new public static bool IsNullOrEquals(TextAttributes aTextAttr, TextAttributes aDefAttr)
      {
        return aTextAttr == null || aTextAttr.Equals(aDefAttr);
      }

      /// <summary>
      /// Compares eight fields with exact float equality for Size; ConstantFont and CssClass are
      /// not compared, so instances differing only there are equal.
      /// </summary>
      public override bool Equals(object obj)
      {
        if(obj == null)
        {
          return false ;
        }

        if(this == obj) //! Check reference equality (both are pointing to the same object in memory)
        {
          return true ;
        }

        // Upcast the parameter to its runtime-type:
        if(obj is TextAttributes)
        {
          TextAttributes ctAttr = (TextAttributes) obj;

          if(
              this.Name == ctAttr.Name && 
              this.Size == ctAttr.Size &&
              this.Style == ctAttr.Style &&
              this.Color == ctAttr.Color &&
              this.HorAlign == ctAttr.HorAlign &&
              this.VerAlign == ctAttr.VerAlign &&
              this.Orientation == ctAttr.Orientation &&
              this.WordWrap == ctAttr.WordWrap 
            )
          {
            return true;
          }
          else
          {
            return false;
          }
        }

        // Any other type reaches this point, and since the reference case was handled above, this
        // returns false.
        return obj == this;
        }

        public override int GetHashCode()
        {
            // ToString covers size, both alignments, orientation, color and style, all of which
            // Equals compares, so equal instances hash alike; Name and WordWrap do not affect the
            // hash.
            return this.ToString().GetHashCode() ;
        }
        #endregion
    }
}

/*
 * Holds the stroke settings of a diagram line (colour, width, dash style, CSS class and the caps
 * at both ends), turns them into GDI+ pens and moves them through a binary buffer and XML. The
 * copy constructor, Clone and Set all copy the same six fields. PutIntoBuffer and GetFromBuffer
 * write and read the values in one fixed order, so a new field must go into both at the same
 * position. ReadXml calls Reset first, so attributes missing from the element fall back to
 * defaults, which is what lets WriteXml leave out the CSS class and caps when they hold their
 * defaults.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Xml;
using Newtonsoft.Json;
using System.Data;
#nullable enable

namespace QuanoLix
{
    public class PenAttributes : ICloneable, IAlfaXmlSerializable
    {
        private Color color = Color.Black;
        private float width = 1;
        /// <summary>
        /// No initializer, so a new instance starts at the enum's zero value, DashStyle.Solid,
        /// which is also what Reset sets.
        /// </summary>
        private DashStyle style;
        private string cssClass = "";
        private DiagramLineCap startCap = DiagramLineCap.Flat;
        private DiagramLineCap endCap = DiagramLineCap.Flat;

        public PenAttributes()
        {
        }

        /// <summary>
        /// Every field is a struct, enum or string, so the copy shares no mutable state with
        /// penAttr.
        /// </summary>
        public PenAttributes( PenAttributes penAttr )
        {
            color = penAttr.color;
            width = penAttr.width;
            style = penAttr.style;
            cssClass = penAttr.cssClass;
            startCap = penAttr.startCap;
            endCap = penAttr.endCap;
        }

        [JsonIgnore]
        public string XmlElementTag { get { return "PenAttributes"; } }

        public DiagramLineCap StartCap { get { return startCap; } set { startCap = value; } }
        public DiagramLineCap EndCap { get { return endCap; } set { endCap = value; } }

        public Color Color { get { return color; } set { color = value; } }

        public float Width { get { return width; } set { width = value; } }
        public DashStyle Style { get { return style; } set { style = value; } }
        public string CssClass { get { return cssClass; } set { cssClass = value; } }

        #region ICloneable Members

        public object Clone()
        {
            return new PenAttributes(this);
        }

        #endregion

        /// <summary>
        /// Does the same field copy as the copy constructor, but into the existing instance, so
        /// holders of this reference see the new values.
        /// </summary>
        public void Set( PenAttributes penAttr )
        {
            color = penAttr.color;
            width = penAttr.width;
            style = penAttr.style;
            cssClass = penAttr.cssClass;
            startCap = penAttr.startCap;
            endCap = penAttr.endCap;
        }

        /// <summary>
        /// The caller owns the returned Pen and must dispose it. The start and end caps are not
        /// applied to it.
        /// </summary>
        public Pen CreatePen()
        {
            Pen pen = new Pen(color, width);
            DashStyle style = Style;
            // Custom is drawn as Solid because no dash pattern is stored in this class.
            if (style == DashStyle.Custom)
                style = DashStyle.Solid;
            pen.DashStyle = style;
            return pen;
        }

        public Pen CreateDisablePen()
        {
            // The stored colour is ignored here: width and dash style are kept, but the pen is
            // always gray.
            Pen pen = new Pen(Color.Gray, width);
            DashStyle style = Style;
            if (style == DashStyle.Custom)
                style = DashStyle.Solid;
            pen.DashStyle = style;
            return pen;
        }

        [JsonIgnore]
        public bool IsTransparent
        {
            get
            {
                // System.Drawing's Color equality also compares whether a colour is named, so
                // Empty and Transparent are checked separately. Another colour with zero alpha is
                // not reported as transparent.
                return color == Color.Empty || color == Color.Transparent;
            }
        }

        public override string ToString()
        {
            return System.Drawing.ColorTranslator.ToHtml(color) + ", " + width.ToString() + ", style=" + style.ToString();
        }

        public void PutIntoBuffer( AlfaBuffer buffer )
        {
            // The version number is written first. GetFromBuffer reads it but does not branch on
            // it.
            int version = 500;
            buffer.Put(version);
            // ToHtml drops alpha and gives a name for known colours: Color.Red becomes "Red", and
            // FromArgb(255, 0, 128) becomes "#FF0080".
            string str = System.Drawing.ColorTranslator.ToHtml(color);
            buffer.Put(str);
            buffer.Put((double)width);
            buffer.Put( (int)style );
            buffer.Put(cssClass);
            buffer.Put( (int)startCap );
            buffer.Put( (int)endCap );
        }

        public void GetFromBuffer( AlfaBuffer buffer )
        {
            int version = buffer.GetInt();
            string str = buffer.GetString();
            // If the string cannot be parsed, the error is logged and color keeps its previous
            // value. Reading then continues, so the remaining fields stay aligned in the buffer.
            try
            {
                color = ColorTranslator.FromHtml(str);
            }
            catch( Exception ex )
            {
                LogHelper.WriteDebug( LogSubjects.System, ex.Message, ex );
            }
            width = (float)buffer.GetDouble();
            // The ints are cast back to the enums without any range check.
            style = (DashStyle)buffer.GetInt();
            cssClass = buffer.GetString();
            startCap = (DiagramLineCap)buffer.GetInt();
            endCap = (DiagramLineCap)buffer.GetInt();
        }

        protected void Reset()
        {
            color = Color.Black;
            width = 1;
            style = DashStyle.Solid;
            cssClass = "";
            startCap = DiagramLineCap.Flat;
            endCap = DiagramLineCap.Flat;

        }

        public void ReadXml( XmlReader reader )
        {
            // Clears any earlier state, so each attribute that is absent ends up at its default.
            Reset();
            string sAttr;
            sAttr = reader.GetAttribute( "Width" );
            if (sAttr != null)
            {
                width = XmlConvert.ToSingle( sAttr );
            }
            sAttr = reader.GetAttribute( "Color" );
            if (sAttr != null)
            {
                try
                {
                    color = ColorTranslator.FromHtml( sAttr );
                }
                catch( Exception ex )
                {
                    LogHelper.WriteDebug( LogSubjects.System, ex.Message, ex );
                }
            }
            sAttr = reader.GetAttribute( "Style" );
            if (sAttr != null)
            {
                // The enum converter parses the value by name, for example "Dash".
                style = (DashStyle)TypeDescriptor.GetConverter( style ).ConvertFrom( sAttr );
            }
            sAttr = reader.GetAttribute( "CssClass" );
            if (sAttr != null)
            {
                cssClass = sAttr;
            }
            sAttr = reader.GetAttribute( "StartCap" );
            if (sAttr != null)
            {
                startCap = (DiagramLineCap)TypeDescriptor.GetConverter( startCap ).ConvertFrom( sAttr );
            }
            sAttr = reader.GetAttribute( "EndCap" );
            if (sAttr != null)
            {
                endCap = (DiagramLineCap)TypeDescriptor.GetConverter( endCap ).ConvertFrom( sAttr );
            }
            // An empty element has no end tag, so nothing is left to consume.
            if (reader.IsEmptyElement)
                return;

            // Skips any child content until the matching PenAttributes end tag and leaves the
            // reader positioned on that tag.
            do
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "PenAttributes")
                    return;
            }
            while (reader.Read());
        }

        public void WriteXml( AlfaXmlWriter writer )
        {
            writer.WriteStartElement( XmlElementTag );
            writer.WriteAttributeString( "Width", (XmlConvert.ToString( width )) );
            writer.WriteAttributeString( "Color", (ColorTranslator.ToHtml( color )) );
            // The style is always written as its enum name. The ! is there because ConvertTo is
            // typed as returning object.
            writer.WriteAttributeString( "Style", (string)TypeDescriptor.GetConverter(style).ConvertTo(style, typeof(string) )! );
            // Default values are left out. ReadXml's Reset restores them when the element is read
            // back.
            if (cssClass != "")
            {
                writer.WriteAttributeString( "CssClass", (string)cssClass );
            }
            if (startCap != DiagramLineCap.Flat)
            {
                writer.WriteAttributeString( "StartCap", (string)TypeDescriptor.GetConverter(startCap).ConvertTo(startCap, typeof(string) )! );
            }
            if (endCap != DiagramLineCap.Flat)
            {
                writer.WriteAttributeString( "EndCap", (string)TypeDescriptor.GetConverter(endCap).ConvertTo(endCap, typeof(string) )! );
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Only Color is set here; every other field keeps its initializer value.
        /// </summary>
        public static PenAttributes CreateTransparent() => new() { Color = Color.Transparent };
    }
}

/*
 * Adds a placement string and a repeat flag to a picture definition and carries both through XML
 * attributes. The element tag comes from the nested Xml constant. ReadXml and WriteXmlAttributes
 * each call the base first, so the inherited attributes are handled before these two. The copy
 * constructor lets the base copy its part, then copies both fields.
 */
namespace QuanoLix
{   
    /// <summary>
    /// Background pictures
    /// </summary>
    public class BackgroundPictureDef : PictureDef
    {
        /// <summary>
        /// Starts as an empty string rather than null, so WriteXmlAttributes leaves out the
        /// Position attribute until a value is set.
        /// </summary>
        private string position = "";
        private bool bRepeat;

        /* -------------------
        Constructor
        ------------------- */
        public BackgroundPictureDef()
            : base()
        {
        }

        public BackgroundPictureDef(BackgroundPictureDef aDef) : base(aDef)
        {
            position = aDef.position;
            bRepeat = aDef.bRepeat;
        }

        public static string XMLTAG
        {
            // Delegates to the nested Xml constant, so this static property and the overridden
            // XmlTag return the same string.
            get { return Xml.XMLTAG; }
        }

        // properties
        public string Position
        {
            get { return position; }
            set { position = value; }
        }
        /// <summary> is repeat </summary>
        public bool Repeat
        {
            get { return bRepeat; }
            set { bRepeat = value; }
        }

        /// <summary> TAG for xml element </summary>
        [Newtonsoft.Json.JsonIgnore]
        protected override string XmlTag { get { return XMLTAG; } }

        /* -- Methods ------------------------------------------------------ */
        /// <summary> reads xml attributes
        /// </summary>
        public override void ReadXml(System.Xml.XmlReader reader)
        {
            base.ReadXml(reader);
            string str;

            //bRepeat
            str = reader.GetAttribute("Repeat");
            // A missing or empty attribute keeps the current value, which is false on a new
            // instance. XmlConvert.ToBoolean accepts true, false, 1 or 0 and throws a
            // FormatException for anything else.
            if (!string.IsNullOrEmpty(str)) bRepeat = System.Xml.XmlConvert.ToBoolean(str);

            //position
            str = reader.GetAttribute("Position");
            if (!string.IsNullOrEmpty(str)) position = str;

        }


        /// <summary> writes all the xml attributes </summary>
        public override void WriteXmlAttributes(AlfaXmlWriter xmlWriter)
        {
            // Repeat is always written, as lowercase true or false. Position is written only when
            // it is non-empty, and on reading, a missing attribute leaves the position empty.
            base.WriteXmlAttributes(xmlWriter);

            //Repeat
            xmlWriter.WriteAttributeString("Repeat", System.Xml.XmlConvert.ToString(bRepeat));  //convert it to lowercase

            //position
            if (!string.IsNullOrEmpty(position))
                xmlWriter.WriteAttributeString("Position", position);

        }

        //*********************************************************************************
        // Xml
        //*********************************************************************************
        public class Xml
        {
            /// <summary> TAG for xml element </summary>
            public const string XMLTAG = "BackgroundPictureDef";
        }

    }
}

/*
 * Holds the settings of a cards-view report and round-trips them through XML: layout, card and
 * value widths, caption and line-break column lists, display flags, a root query and per-column
 * picture definitions. Reading starts either from a string, which is wrapped in a memory stream
 * and scanned for the CardsViewReportDef element, or from an XmlReader already positioned on that
 * element. Attributes are read first, then the Query and CardsViewPictureDef children. WriteXml
 * emits the same attribute names and child elements, so its output can be fed back to ReadXml.
 * Picture definitions are created through CreatePictDef, which ties each one to its owning report
 * definition.
 */
using QuanoLix;
using static PrideRen.AlfaPresentationCardsView;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrideRen
{
    public class CardsViewReportDef : IAlfaXmlSerializable
    {
        /// <summary>
        /// Element name that ReadXml(string) looks for and WriteXml writes; XmlElementTag returns
        /// it too.
        /// </summary>
        public const string XMLTAG = "CardsViewReportDef";

        #region Fields
        private string name = "";

        /// <summary>
        /// Not initialised, so a new definition starts with the enum's default value; the property
        /// grid shows CardWidth only when this is Flow.
        /// </summary>
        private LayoutType controlLayout;

        /// <summary>
        /// Created with the object and exposed without a setter, so callers and ReadXml edit this
        /// one instance in place; the constructor names it RootQuery.
        /// </summary>
        private ReportQueryDef rootQuery = new ReportQueryDef();
        private int cardWidth = 300;
        /// <summary>
        /// The property grid keeps Max at least Min + 10 and at most 1000, and Min at least 40 and
        /// at most Max − 10; values set through these properties or read from XML are not clamped.
        /// </summary>
        private int maxValueItemWidth = 250;
        private int minValueItemWidth = 100;
        /// <summary>
        /// Comma separated column names, per the design template description, kept as one raw
        /// string; WriteXml writes it only when non-empty.
        /// </summary>
        private string captionlessColumns = "";
        private string colsFollowedByNewLines = "";
        private bool bShowUndefinedValues = true;
        private bool bShowRowNumbers = false;
        /// <summary>
        /// Exposed without a setter; ReadXml appends one entry per CardsViewPictureDef child, and
        /// GetPictureDefByColName searches it.
        /// </summary>
        private List<CardViewPictureDef> pictureDefs = new List<CardViewPictureDef>();

        protected bool bApplyCommonContainerSkin = false;
        #endregion //Fields

        public CardsViewReportDef()
        {
            rootQuery.Name = "RootQuery";
        }

        #region Accessors
        public LayoutType ControlLayout
        {
            get { return controlLayout; }
            set { controlLayout = value; }
        }

        public int CardWidth
        {
            get { return cardWidth; }
            set { cardWidth = value; }
        }

        public List<CardViewPictureDef> PictureDefs
        {
            get { return pictureDefs; }
        }

        public CardViewPictureDef GetPictureDefByColName(string aColName)
        {
            // Returns the first entry whose ColName equals the argument by ordinal string
            // comparison, or null if none; the picture descriptor uses this to reject duplicate
            // column names.
            return this.pictureDefs.FirstOrDefault(p => p.ColName == aColName);
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public ReportQueryDef RootQuery
        {
            get { return rootQuery; }
        }

        public int MaxValueItemWidth
        {
            get { return maxValueItemWidth; }
            set { maxValueItemWidth = value; }
        }

        public int MinValueItemWidth
        {
            get { return minValueItemWidth; }
            set { minValueItemWidth = value; }
        }

        public string CaptionlessColumns
        {
            get { return captionlessColumns; }
            set { captionlessColumns = value; }
        }

        public string ColsFollowedByNewLines
        {
            get { return colsFollowedByNewLines; }
            set { colsFollowedByNewLines = value; }
        }

        public bool ShowUndefinedValues
        {
            get { return bShowUndefinedValues; }
            set { bShowUndefinedValues = value; }
        }

        public bool ShowRowNumbers
        {
            get { return bShowRowNumbers; }
            set { bShowRowNumbers = value; }
        }

        public bool ApplyCommonContainerSkin
        {
            get { return bApplyCommonContainerSkin; }
            set { bApplyCommonContainerSkin = value; }
        }
        #endregion //Accessors

        #region Methods
        #region XML Serialization
        public string XmlElementTag // TorlafenXmlSerialization implementation
        {
            get { return XMLTAG; }
        }


        /// <summary>
        /// reads string into xml
        /// </summary>
        /// <param name="aStr"></param>
        public void ReadXml(string aStr)
        {
            // Blank or whitespace-only input returns at once and leaves every field unchanged.
            if (aStr.Trim() == "")
                return;

            System.IO.Stream stream = null;
            System.IO.StreamWriter writer = null;
            System.Xml.XmlTextReader reader = null;
            try
            {
                // The text is written through a StreamWriter, flushed so it reaches the memory
                // stream, and the stream is rewound to 0 so the XmlTextReader parses it from the
                // start.
                stream = new System.IO.MemoryStream();
                writer = new System.IO.StreamWriter(stream);
                writer.Write(aStr);
                writer.Flush();
                stream.Position = 0;
                reader = new System.Xml.XmlTextReader(stream);
                // With no resolver, external references such as DTDs or entities are not fetched
                // while parsing.
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element:
                            {
                                // Only an element named CardsViewReportDef is handed to the
                                // reader-based overload; other start elements are passed over.
                                if (reader.Name == XMLTAG)
                                    ReadXml(reader);
                                break;
                            }
                        case System.Xml.XmlNodeType.EndElement:
                            {
                                // An end tag reached by this scan itself, such as that of an
                                // enclosing element, ends reading.
                                return;
                            }
                    }
                }
            }
            finally
            {
                // Closing happens in finally, so the stream, writer and reader are closed even
                // when parsing throws.
                if (stream != null)
                    stream.Close();
                if (writer != null)
                    writer.Close();
                if (reader != null)
                    reader.Close();
            }
        }


        /// <summary>
        /// Expects the reader on the CardsViewReportDef start element; unknown attributes are
        /// ignored and attributes missing from the XML keep their current values.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if (reader.Name == "Name")
                {
                    name = reader.Value;
                }
                else if (reader.Name == "ControlLayout")
                {
                    // An unrecognised name does not throw: TryParse writes the enum's default
                    // value into the field.
                    Enum.TryParse(reader.Value, out controlLayout);
                }
                else if (reader.Name == "CardWidth")
                {
                    // XmlConvert throws FormatException for a non-integer value, which propagates
                    // and leaves any later attributes unread.
                    cardWidth = System.Xml.XmlConvert.ToInt32(reader.Value);
                }
                else if (reader.Name == "MaxValueItemWidth")
                {
                    maxValueItemWidth = System.Xml.XmlConvert.ToInt32(reader.Value);
                }
                else if (reader.Name == "MinValueItemWidth")
                {
                    minValueItemWidth = System.Xml.XmlConvert.ToInt32(reader.Value);
                }
                else if (reader.Name == "ColsFollowedByNewLines")
                {
                    colsFollowedByNewLines = reader.Value;
                }
                else if (reader.Name == "CaptionlessColumns")
                {
                    captionlessColumns = reader.Value;
                }
                else if (reader.Name == "ShowUndefinedValues")
                {
                    // XmlConvert accepts true, false, 1 and 0.
                    bShowUndefinedValues = System.Xml.XmlConvert.ToBoolean(reader.Value);
                }
                else if (reader.Name == "ShowRowNumbers")
                {
                    bShowRowNumbers = System.Xml.XmlConvert.ToBoolean(reader.Value);
                }
                else if (reader.Name == "ApplyCommonContainerSkin")
                {
                    bApplyCommonContainerSkin = System.Xml.XmlConvert.ToBoolean(reader.Value);
                }
            }
            // Moves back from the last attribute to the element node, so IsEmptyElement below
            // describes the element itself.
            reader.MoveToElement();

            // A self-closing element has no children and no end tag, so reading on would consume
            // the parent's content.
            if (reader.IsEmptyElement)
                return;

            // The first EndElement this loop sees ends the read, so each child reader has to leave
            // the reader on or past its own end tag.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        {
                            // A Query child is read into the existing root query rather than a new
                            // one.
                            if (reader.Name == "Query")
                            {
                                this.RootQuery.ReadXml(reader);
                            }
                            // Each CardsViewPictureDef child adds a new entry; the list is not
                            // cleared first, so entries already present are kept.
                            if (reader.Name == "CardsViewPictureDef")
                            {
                                CardViewPictureDef pictDef = CardViewPictureDef.CreatePictDef(this);
                                pictDef.ReadXml(reader);
                                pictureDefs.Add(pictDef);
                            }
                            break;
                        }
                    case System.Xml.XmlNodeType.EndElement:
                        {
                            return;
                        }
                }
            }
        }

        /// <summary>
        /// Writes every attribute under the name ReadXml looks for, then the root query, then the
        /// picture definitions in list order, all inside one CardsViewReportDef element.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);
            // Name and the two column lists are left out when empty; when read back, absent
            // attributes keep the values the object already has.
            if (!string.IsNullOrEmpty(name))
                writer.WriteAttributeString("Name", name);
            // The enum is written by name, the form Enum.TryParse in ReadXml expects.
            writer.WriteAttributeString("ControlLayout", this.controlLayout.ToString());
            writer.WriteAttributeString("CardWidth", System.Xml.XmlConvert.ToString(cardWidth));
            writer.WriteAttributeString("MaxValueItemWidth", System.Xml.XmlConvert.ToString(maxValueItemWidth));
            writer.WriteAttributeString("MinValueItemWidth", System.Xml.XmlConvert.ToString(minValueItemWidth));
            if (!string.IsNullOrEmpty(CaptionlessColumns))
                writer.WriteAttributeString("CaptionlessColumns", captionlessColumns);
            if (!string.IsNullOrEmpty(ColsFollowedByNewLines))
                writer.WriteAttributeString("ColsFollowedByNewLines", colsFollowedByNewLines);
            writer.WriteAttributeString("ShowUndefinedValues", System.Xml.XmlConvert.ToString(bShowUndefinedValues));
            writer.WriteAttributeString("ShowRowNumbers", System.Xml.XmlConvert.ToString(bShowRowNumbers));
            writer.WriteAttributeString("ApplyCommonContainerSkin", System.Xml.XmlConvert.ToString(bApplyCommonContainerSkin));

            rootQuery.WriteXml(writer);
            for (int i = 0; i < pictureDefs.Count; i++)
            {
                pictureDefs[i].WriteXml(writer);
            }
            writer.WriteEndElement();
        }
        #endregion //XML Serialization
        #endregion //Methods

        /// <summary>
        /// Per-column picture settings; the private constructor means instances come from
        /// CreatePictDef, which stores the owning report definition so descriptors can reach its
        /// other pictures.
        /// </summary>
        public class CardViewPictureDef : IAlfaXmlSerializable
        {
            public const string XMLTAG = "CardsViewPictureDef";

            private CardsViewReportDef reportDef;
            public string XmlElementTag // TorlafenXmlSerialization implementation
            {
                get { return XMLTAG; }
            }

            protected string colName = "";
            /// <summary>
            /// Kept when the XML has no readable Height attribute.
            /// </summary>
            protected int height = 30;
            #region Constructors
            private CardViewPictureDef(CardsViewReportDef aReportDef)
            {
                this.reportDef = aReportDef;
            }
            #endregion //Constructors

            #region Accessors
            public string ColName
            {
                get { return colName; }
                set { colName = value; }
            }

            public int Height
            {
                get { return height; }
                set { height = value; }
            }

            public CardsViewReportDef ReportDef
            {
                get { return reportDef; }
            }
            #endregion //Accessors
            #region Methods
            public static CardsViewReportDef.CardViewPictureDef CreatePictDef(CardsViewReportDef aReportDef)
            {
                return new CardViewPictureDef(aReportDef);
            }

            public void ReadXml(System.Xml.XmlReader reader)
            {
                // GetAttribute yields null when ColName is absent, so colName can become null.
                colName = reader.GetAttribute("ColName");
                string h = reader.GetAttribute("Height");
                // A missing or non-integer Height makes XmlConvert throw; the empty catch keeps
                // the previous height, 30 for a new object.
                try
                {
                    height = System.Xml.XmlConvert.ToInt32(h);
                }
                catch { }

                // A self-closing element has nothing more to consume.
                if (reader.IsEmptyElement)
                    return;

                // Child content is skipped until the CardsViewPictureDef end tag, leaving the
                // reader there as the parent's loop requires; the inner break only leaves the
                // switch, so bEndTag carries the exit out of the while.
                while (reader.Read())
                {
                    bool bEndTag = false;
                    switch (reader.NodeType)
                    {
                        case System.Xml.XmlNodeType.EndElement:
                            {
                                if (reader.Name == XMLTAG)
                                {
                                    bEndTag = true;
                                    break;
                                }

                                break;
                            }
                    }
                    if (bEndTag)
                        break;
                }
            }

            public void WriteXml(AlfaXmlWriter writer)
            {
                // Both attributes are always written, Height as an invariant-format integer.
                writer.WriteStartElement(XMLTAG);
                writer.WriteAttributeString("ColName", colName);
                writer.WriteAttributeString("Height", System.Xml.XmlConvert.ToString(height));
                writer.WriteEndElement();
            }
            #endregion //Methods
        }

    }
}

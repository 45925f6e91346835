/*
 * Models a tab strip as a list of named, captioned tab items that can carry comments and a
 * selection flag, and converts the list to and from an XML string. On writing, GetXMLString makes
 * the list emit a SimpleTab element that wraps one Item element per tab. On reading,
 * ReadXml(string) wraps the text in a reader, finds each SimpleTab element and hands it to the
 * private reader, which builds one SimpleTabItem per Item element. Each reader leaves the
 * XmlReader on its own end tag, and the caller's do-while loop reads past it.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using NLog;

namespace QuanoLix
{
    #region SimpleTabItem

    /// <summary>
    /// One tab entry; empty strings and false are both its defaults and the values WriteXml leaves
    /// out.
    /// </summary>
    public class SimpleTabItem
    {
        #region Private members

        private bool bSelected = false;
        private string name = "";
        private string caption = "";
        private string comments = "";

        #endregion

        #region Constructors

        public SimpleTabItem()
        {
        }

        /// <summary>
        /// Name falls back to the caption when aName is null or empty, so new
        /// SimpleTabItem("Sales") gets both Name and Caption set to "Sales".
        /// </summary>
        public SimpleTabItem(string aCaption, string aName = "")
            : this()
        {
            caption = aCaption;
            name = string.IsNullOrEmpty(aName) ? aCaption : aName;
        }

        #endregion

        #region Public members

        /// <summary>
        /// Element name shared by WriteXml and by the array's reader, which only builds items from
        /// elements with this exact name.
        /// </summary>
        internal const string XMLTAG = "Item";
        /// <summary>
        /// Read-only; only the constructor and ReadXml can set the name.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }

        public string Comments
        {
            get { return comments; }
            set { comments = value; }
        }

        public bool Selected
        {
            get { return bSelected; }
            set { bSelected = value; }
        }

        /// <summary>
        /// Expects the reader on an Item element and ignores unknown attributes; Selected accepts
        /// XML booleans such as "true" or "1", and any other text makes XmlConvert throw
        /// FormatException.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            for (int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                switch (reader.Name)
                {
                    case "Name":
                        name = reader.Value;
                        break;
                    case "Caption":
                        caption = reader.Value;
                        break;
                    case "Comments":
                        comments = reader.Value;
                        break;
                    case "Selected":
                        bSelected = XmlConvert.ToBoolean(reader.Value);
                        break;
                }
            }

            // Attribute traversal leaves the reader on the last attribute; moving back is needed
            // so IsEmptyElement and NodeType describe the element itself.
            reader.MoveToElement();					//! Moves to element that owns the attributes.

            //! try to locate the end of the element if not found (for corrupted input, etc...)
            if (reader.IsEmptyElement)	//! <Tag/>
                return;

            // Loop through the remaining tags looking for end of element definition.  
            //! If <Tag></Tag> just in case for now
            do
            {
                // Returns on the first end tag it meets, leaving the reader on it so the array's
                // loop reads past it and does not take it for its own end.
                switch (reader.NodeType)
                {
                    case XmlNodeType.EndElement:		//! End of Element.		//! for empty, primitive elements - no such case
                        return;
                    default:				//! don't care - White space, Processing Instruction, Comment
                        break;
                }
            } while (reader.Read());
        }

        /// <summary>
        /// Empty strings and a false Selected are left out; they equal the defaults, so reading the
        /// output into a fresh item gives back the same values.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);

            if (!string.IsNullOrEmpty(name))
            {
                writer.WriteAttributeString("Name", name);
            }

            if (!string.IsNullOrEmpty(caption))
            {
                writer.WriteAttributeString("Caption", caption);
            }

            if (!string.IsNullOrEmpty(comments))
            {
                writer.WriteAttributeString("Comments", comments);
            }

            if (bSelected)
            {
                writer.WriteAttributeString("Selected", XmlConvert.ToString(bSelected));
            }

            writer.WriteEndElement();
        }

        #endregion
    }

    #endregion

    #region SimpleTabItemArray

    /// <summary>
    /// Ordered list of tab items whose Selected and SelectedIndex both report the first item
    /// flagged as selected.
    /// </summary>
    public class SimpleTabItemArray : List<SimpleTabItem>
    {
        #region Constructor

        /// <summary>
        /// Starts with a capacity of 4; the list still grows past that as items are added.
        /// </summary>
        public SimpleTabItemArray()
            : base(4)
        { // TorlafenXmlSerializer will complain if has special constructor
        }

        public SimpleTabItemArray(int aSize)
            : base(aSize)
        { // TorlafenXmlSerializer will complain if has special constructor
        }

        #endregion

        #region Public definition of methods

        /// <summary>
        /// Root element name written by WriteXml and searched for by ReadXml(string).
        /// </summary>
        internal const string XMLTAG = "SimpleTab";

        public SimpleTabItem AddItem(string aCaption, string aName = "")
        {
            SimpleTabItem simpleTabItem = new SimpleTabItem(aCaption, aName);
            Add(simpleTabItem);
            return simpleTabItem;
        }

        /// <summary>
        /// List.Insert rules apply: an index below 0 or above Count throws
        /// ArgumentOutOfRangeException, and index == Count appends.
        /// </summary>
        public SimpleTabItem InsertItem(int index, string aCaption, string aName = "")
        {
            SimpleTabItem simpleTabItem = new SimpleTabItem(aCaption, aName);
            Insert(index, simpleTabItem);
            return simpleTabItem;
        }

        /// <summary>
        /// Null when the list is empty or no item is flagged.
        /// </summary>
        public SimpleTabItem Selected
        {
            get
            {
                SimpleTabItem selectedItem = null;
                for (int i = 0; i < Count; i++)
                {
                    SimpleTabItem tabItem = this[i];
                    if (tabItem.Selected)
                    {
                        selectedItem = tabItem;
                        break;
                    }
                }
                return selectedItem;
            }
        }

        /// <summary>
        /// Same scan as Selected, returning -1 when nothing is selected.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                int selectedItemIndex = -1;
                for (int i = 0; i < Count; i++)
                {
                    if (this[i].Selected)
                    {
                        selectedItemIndex = i;
                        break;
                    }
                }
                return selectedItemIndex;
            }
            // Clears every flag and sets only the item at value, so with three items setting 1
            // leaves exactly item 1 selected, and -1 or any out-of-range value leaves none.
            set
            {
                for (int i = 0; i < Count; i++)
                {
                    SimpleTabItem tabItem = this[i];
                    tabItem.Selected = false;
                    if (i == value)
                    {
                        tabItem.Selected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Null or empty text does nothing; the list is not cleared first, so parsed items are
        /// appended after any existing ones.
        /// </summary>
        public void ReadXml(string aXmlDef)
        {
            if (!string.IsNullOrEmpty(aXmlDef))
            {
                MemoryStream memoryStream = null;
                StreamWriter streamWriter = null;
                XmlTextReader xmlRdr = null;
                try
                {
                    // The string goes through a StreamWriter into memory and the position is
                    // rewound to 0, so the XmlTextReader starts reading at the first character.
                    memoryStream = new MemoryStream();
                    streamWriter = new StreamWriter(memoryStream);
                    streamWriter.Write(aXmlDef);
                    streamWriter.Flush();
                    memoryStream.Position = 0; //set pointer back to beginning.
                    xmlRdr = new XmlTextReader(memoryStream);
                    // With no resolver, external DTDs and entities referenced by the text are not
                    // fetched.
                    xmlRdr.XmlResolver = null;
                    // Every SimpleTab element found anywhere in the text is read, and its items
                    // are added in document order.
                    while (xmlRdr.Read())	//! always the root element
                    {
                        switch (xmlRdr.NodeType)
                        {
                            case XmlNodeType.Element:		//! u stvari root Element i petlja je suvišna, ali da se uvek zna za rubot
                                if (xmlRdr.Name == XMLTAG)
                                {
                                    this.ReadXml(xmlRdr);
                                }
                                break;
                            default:				//! don't care - White space, Processing Instruction, Comment
                                break;
                        }
                    }
                }
                finally
                {
                    // Each object is closed only if its creation was reached, so an exception
                    // partway through the setup still closes what was opened.
                    if (memoryStream != null)
                    {
                        memoryStream.Close();
                    }
                    if (streamWriter != null)
                    {
                        streamWriter.Close();
                    }
                    if (xmlRdr != null)
                    {
                        xmlRdr.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Starts on a SimpleTab element and returns at once for the self-closing form, since an
        /// empty element has no end tag to wait for.
        /// </summary>
        private void ReadXml(XmlReader reader)
        {
            //! try to locate the end of the element if not found (for corrupted input, etc...)
            if (reader.IsEmptyElement)	//! <Tag/>
                return;

            // Loop through the remaining tags looking for end of element definition.  
            //! If <Tag></Tag> just in case for now
            do
            {
                switch (reader.NodeType)
                {
                    // Elements with other names are passed over, though the loop keeps reading
                    // through their contents.
                    case XmlNodeType.Element:
                        {
                            if (reader.Name == SimpleTabItem.XMLTAG)
                            {
                                SimpleTabItem rdbObj = new SimpleTabItem();
                                rdbObj.ReadXml(reader);
                                Add(rdbObj);
                            }
                        }
                        break;
                    // Because each item's reader stops on its own end tag and the do-while reads
                    // before switching again, the first end tag seen here is the SimpleTab one.
                    case XmlNodeType.EndElement:		//! End of Element.		//! for empty, primitive elements - no such case
                        return;
                    default:				//! don't care - White space, Processing Instruction, Comment
                        break;
                }
            } while (reader.Read());
        }

        /// <summary>
        /// Output nests one Item element per tab, in list order, inside a SimpleTab element, which
        /// is the shape ReadXml(string) expects.
        /// </summary>
        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);

            for (int i = 0; i < Count; i++)
            {
                this[i].WriteXml(writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Flushing before rewinding puts all buffered output into the stream, and the text is
        /// decoded as UTF-8 to match the writer's encoding; the result can be passed back to
        /// ReadXml(string).
        /// </summary>
        public string GetXMLString()
        {
            MemoryStream targetStream = new MemoryStream();
            AlfaXmlWriter alfaAringWriter = new AlfaXmlWriter(targetStream, System.Text.Encoding.UTF8);
            this.WriteXml(alfaAringWriter);
            alfaAringWriter.Flush();
            targetStream.Position = 0;
            StreamReader reader = new StreamReader(targetStream, System.Text.Encoding.UTF8);
            string xmlCodes = reader.ReadToEnd();
            alfaAringWriter.Close();
            return xmlCodes;
        }

        #endregion
    }

    #endregion
}

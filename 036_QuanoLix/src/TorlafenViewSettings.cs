/*
 * Models one ViewSettings element: a name, a guid, a view kind and a comma-separated list of
 * excluded item names. ReadXml fills the fields from the current element's attributes only, and
 * leaves the reader back on that element. AlfaViewScheme.ReadXml then turns each kind into a
 * matching customization and drops None. WriteXml writes the same four attributes back under a
 * ViewSettings element.
 */
using System;
using System.Xml;

namespace QuanoLix
{
    public class AlfaViewSettings
    {
        #region class ViewType
        /// <summary>
        /// None is the default and the fallback for an unreadable Type. The scheme reader adds
        /// nothing for it.
        /// </summary>
        public enum ViewType
        {
            None,
            Editor,
            PO,
            OV
        }
        #endregion

        #region Fields
        private ViewType type = ViewType.None;
        private string name = "";
        private string guid = "";
        private AlfaStrArray excludedItems = new AlfaStrArray();
        #endregion Fields

        #region Constructor
        public AlfaViewSettings()
        {

        }
        #endregion Constructor

        #region Properties
        public string Name
        {
            get{return name;}
            set{name = value;}
        }
        public ViewType Type
        {
            get{return type;}
            set{type = value;}
        }
        public string Guid
        {
            get{return guid;}
            set{guid = value;}
        }
        public AlfaStrArray ExcludedItems
        {
            get{return excludedItems;}
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Reads attributes only and consumes no child content. The caller's read loop continues
        /// from the element.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            for(int i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);
                if(reader.Name == "Name")
                    name = reader.Value;
                else
                    if(reader.Name == "Type")
                {
                    try
                    {
                        // Enum.Parse here is case-sensitive, so "ov" fails and ends as None.
                        // Numeric text also parses: "2" gives PO, and an out-of-range "7" yields
                        // (ViewType)7 without error, which the scheme reader's default case then
                        // ignores.
                        type = (ViewType)Enum.Parse(typeof(ViewType), reader.Value);
                    }
                    catch(Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
                        type = ViewType.None;
                    }
                }
                else
                    if(reader.Name == "Guid")
                    guid = reader.Value;
                else
                    if(reader.Name == "ExItems")
                    excludedItems.Set(reader.Value, ',');
            }
            // Moves back from the last attribute so the caller sees the element node again.
            reader.MoveToElement();
        }
        /// <summary>
        /// Always writes all four attributes, empty ones included. ExItems is joined with commas,
        /// the reverse of the split in ReadXml.
        /// </summary>
        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("ViewSettings");
            xmlWriter.WriteAttributeString("Name", name);
            xmlWriter.WriteAttributeString("Type", type.ToString());
            xmlWriter.WriteAttributeString("Guid", guid);
            xmlWriter.WriteAttributeString("ExItems", excludedItems.ToCommaString());
            xmlWriter.WriteEndElement();
        }
        #endregion Methods
    }
}

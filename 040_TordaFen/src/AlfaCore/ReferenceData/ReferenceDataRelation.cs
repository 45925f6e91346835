/*
 * Names a relation and holds the ID of the record it points to, written as one element with a Name
 * attribute and ID child elements.
 */
using System.Xml;
using QuanoLix;

namespace AlfaCore.ReferenceData {
   public class ReferenceDataRelation : IAlfaXmlSerializable {
      public const string XMLTAG = "ReferenceDataRelation";
      public string XmlElementTag {
         get { return XMLTAG; }
      }

      private string name = "";
      private ReferenceDataID id = new ReferenceDataID();

      public ReferenceDataRelation() {}
      public ReferenceDataRelation(string aName, ReferenceDataID anID) {
         name = aName;
         id = anID;
      }

      public string Name {
         get { return name; }
         set { name = value; }
      }
      public ReferenceDataID ID {
         get { return id; }
         set { id = value; }
      }

      #region IAlfaXmlSerializable
      /// <summary>
      /// Resets the name and ID before reading, so a reused relation keeps nothing from before.
      /// Pairs from every ID child are collected until the element's end tag, and a self-closing
      /// element leaves the ID empty.
      /// </summary>
      public void ReadXml(XmlReader xmlReader) {
         name = "";
         id.Clear();

         string str = xmlReader.GetAttribute("Name");
         if(str != null) name = str;

         if(xmlReader.IsEmptyElement) return;

         while(xmlReader.Read()) {
            if(xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "ID") {
               id.ReadXml(xmlReader);
            } else if(xmlReader.NodeType == XmlNodeType.EndElement) {
               return;
            }
         }
      }
      public void WriteXml(AlfaXmlWriter xmlWriter) {
         xmlWriter.WriteStartElement(XMLTAG);

         xmlWriter.WriteAttributeString("Name", name);
         id.WriteXml(xmlWriter);

         xmlWriter.WriteEndElement();
      }
      #endregion
   }
}

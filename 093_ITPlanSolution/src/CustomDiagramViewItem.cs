/*
 * Represents a named diagram view item, serialised as a ViewItem element. Its attributes carry the
 * name plus the ClassName and ShapeTemplate inherited from DiagramViewItemBase. Reading fills
 * those attributes and skips to the closing tag; writing omits any attribute that is empty.
 */
using System;
using System.Xml;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
    //============================================================================
    // Diagram view item
    
    public class CustomDiagramViewItem : DiagramViewItemBase, INameable, IAlfaXmlSerializable
    {
        public const string XMLTAG = "ViewItem" ;

		// Data members ...
        public string Name { get; set; } = "";

        #region IAlfaXmlSerializable implementation ...

        public string XmlElementTag { get { return XMLTAG; } }

        public void ReadXml(XmlReader reader)
        {
            int i;
            // read the attributes
            for (i = 0; i < reader.AttributeCount; i++)
            {
                // Attributes other than Name, ClassName and ShapeTemplate are ignored.
                reader.MoveToAttribute(i);
                switch ( reader.Name )
                {
                    case "Name" : Name = reader.Value; break;
                    case "ClassName" : ClassName = reader.Value; break;
                    case "ShapeTemplate": ShapeTemplate = reader.Value; break;
                }
            }

            reader.MoveToElement();
            // A self-closing <ViewItem .../> has no end tag, so the loop below would read on past
            // it into the following XML. Returning here prevents that.
            if (reader.IsEmptyElement) return;

            while (reader.Read())
            {
                // Note: when the routine is called the current reader pos is on the starting element.
                switch (reader.NodeType)
                {
                    case XmlNodeType.EndElement:
                        if (reader.Name == XMLTAG) return;
                        break;
                } // switch
            } // while
        }

        public void WriteXml(AlfaXmlWriter writer)
        {
            writer.WriteStartElement(XMLTAG);
            // write the attributes
            if (!string.IsNullOrEmpty(Name))
                writer.WriteAttributeString("Name", Name);
            if (!string.IsNullOrEmpty(ClassName))
                writer.WriteAttributeString("ClassName", ClassName);
            if (!string.IsNullOrEmpty(ShapeTemplate))
                writer.WriteAttributeString("ShapeTemplate", ShapeTemplate);

            writer.WriteEndElement();
        }

        //.............................................................
        // Standard overloads ...

        public override String ToString()
        {
            // The display text prefers className, then Name, then the fixed text "Item". For
            // example, an item with class "Server" and name "S1" shows "Server".
            if (!string.IsNullOrEmpty(className))
                return className;
            if (!string.IsNullOrEmpty(Name))
                return Name;
            return "Item";
        }
        #endregion
    }
}

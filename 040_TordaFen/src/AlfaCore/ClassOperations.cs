/*
 * Keeps a list of class operations and turns the whole list into one XML string and back, with
 * each ClassOperation writing and reading its own element.
 */
using QuanoLix;
using QuanoLix.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace AlfaCore
{
  public class ClassOperations : List<ClassOperation>
  {
    /// <summary>
    /// Returns the first operation of the given type, or null if there is none. A blank name
    /// matches any name; otherwise the name must match exactly.
    /// </summary>
    public ClassOperation Find(ButtonOperation anOper, string aName = "")
    {
      return Find((i) => i.Type == anOper && ( string.IsNullOrWhiteSpace(aName) || aName == i.Name));
    }

    public string WriteXml()
    {
      // An empty list yields an empty string rather than an empty ClassOperations element.
      if (Count == 0)
        return "";

      using (MemoryStream srmToWrite = new MemoryStream())
      {
        using (AlfaXmlWriter xmlWriter = new AlfaXmlWriter(srmToWrite, Encoding.UTF8))
        {
          using (StreamReader srReader = new StreamReader(srmToWrite, Encoding.UTF8))
          {

            xmlWriter.WriteStartElement("ClassOperations");
            ForEach((item) => item.WriteXml(xmlWriter));
            xmlWriter.WriteEndElement();
            // Flushing before rewinding the stream lets the reader see all buffered output;
            // without it the returned text could be cut short.
            xmlWriter.Flush();

            srmToWrite.Position = 0;
            return srReader.ReadToEnd();
          }
        }        
      }
    }

    public void ReadXml(string xmlContent)
    {
      // Clears first, so blank input leaves the list empty.
      Clear();
      if (string.IsNullOrWhiteSpace(xmlContent))
        return;
      using (MemoryStream srmToRead = new MemoryStream(Encoding.UTF8.GetBytes(xmlContent)))
      {
        using (XmlTextReader xmlReader = new XmlTextReader(srmToRead))
        {
          while (xmlReader.Read())
          {
            // Matches the tag case-insensitively wherever it occurs in the document, at any depth.
            if (xmlReader.NodeType == XmlNodeType.Element && string.Compare(xmlReader.Name, ClassOperation.XMLTAG, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
              ClassOperation item = new ClassOperation();
              item.ReadXml(xmlReader);
              // Items still of Unknown type after reading are dropped.
              if (item.Type != ButtonOperation.Unknown) // Skip unknown operations being switched form 8.16 to 8.17
                Add(item);
            }
          }
        }
      }
    }
  }
}

/*
 * Holds one diagram operation, either a create request or an open request, and converts it to and
 * from an XML string. SetXmlString reads the string and builds the matching info object from its
 * element. GetXmlString writes the current object back, or an empty DiagramOperationInfo element
 * when nothing is set.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;

namespace QuanoLix
{
  /// <summary>
  /// Description of diagram operation between viewer and server
  /// </summary>
  public class AlfaDiagramOperationInfo
  {
    /// <summary>
    /// Holds an AlfaDiagramCreateInfo, an AlfaDiagramOpenInfo or null; the accessors below switch
    /// between the two kinds.
    /// </summary>
    private Object operationInfo;                       // Operation description

    // Construction, destruction
    // -------------------------
    public AlfaDiagramOperationInfo() { }

    public bool IsCreateOperation
    {
      get { return operationInfo != null && operationInfo is AlfaDiagramCreateInfo; }
    }

    public bool IsOpenOperation
    {
      get { return operationInfo != null && operationInfo is AlfaDiagramOpenInfo; }
    }

    public AlfaDiagramCreateInfo CreateInfo
    {
      get
      {
        // Reading CreateInfo while an open request is held replaces it with a fresh, empty create
        // request and discards the open data. OpenInfo does the same in reverse.
        if (operationInfo == null || operationInfo is AlfaDiagramCreateInfo == false)
          operationInfo = new AlfaDiagramCreateInfo();
        return (AlfaDiagramCreateInfo)operationInfo;
      }
    }

    public AlfaDiagramOpenInfo OpenInfo
    {
      get
      {
        if (operationInfo == null || operationInfo is AlfaDiagramOpenInfo == false)
          operationInfo = new AlfaDiagramOpenInfo();
        return (AlfaDiagramOpenInfo)operationInfo;
      }
    }

    public void SetXmlString(string xmlString)
    {
      XmlTextReader reader = null;
      try
      {
        reader = new XmlTextReader(new MemoryStream(UTF8Encoding.UTF8.GetBytes(xmlString), false));
        // With no resolver, external resources such as DTDs referenced by the input are not
        // fetched.
        reader.XmlResolver = null;
        while (reader.Read())
          if (reader.NodeType == XmlNodeType.Element)
          {
            // Every element is checked, so when several matching elements appear the last one
            // replaces the earlier ones.
            if (reader.Name == "DiagramCreateInfo")
            {

              operationInfo = new AlfaDiagramCreateInfo();
              ((AlfaDiagramCreateInfo)operationInfo).ReadXml(reader);
            }
            else if (reader.Name == "DiagramOpenInfo")
            {

              operationInfo = new AlfaDiagramOpenInfo();
              ((AlfaDiagramOpenInfo)operationInfo).ReadXml(reader);
            }
          }

        return;
      }
      catch (System.Exception)
      {
        // Any parse error is swallowed. operationInfo keeps whatever was assigned before the
        // failure, possibly a partly read object.
        return;
      }
      finally
      {
        if (reader != null)
          reader.Close();
      }
    }

    public string GetXmlString()
    {
      MemoryStream memStream = new MemoryStream(1024);
      AlfaXmlWriter writer = new AlfaXmlWriter(memStream, UTF8Encoding.UTF8);

      if (operationInfo == null)
      {
        writer.WriteStartElement("DiagramOperationInfo");
        writer.WriteEndElement();
      }
      else if (operationInfo is AlfaDiagramCreateInfo)
        ((AlfaDiagramCreateInfo)operationInfo).WriteXml(writer);
      else if (operationInfo is AlfaDiagramOpenInfo)
        ((AlfaDiagramOpenInfo)operationInfo).WriteXml(writer);

      // Flush before rewinding so all written bytes are in the stream. The writer is closed only
      // after the text has been read.
      writer.Flush();
      memStream.Position = 0;
      string res = new StreamReader(memStream, UTF8Encoding.UTF8).ReadToEnd();
      writer.Close();

      return res;
    }
  } // class TorlafenDiagramOperationInfo
} // namespace QuanoLix

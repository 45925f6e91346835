/*
 * Holds a query text and its instructions, and round-trips both through one XML element that
 * carries them as the "Query" and "QueryInstructions" attributes. GetDefAsString runs WriteXml
 * into an in-memory UTF-8 stream and returns the text. ReadXml(string) parses such text, finds the
 * element named XMLTAG and passes the positioned reader to the private ReadXml, which copies the
 * attributes and then skips to that element's closing tag.
 */
using System.IO;
using System.Text;
using System.Xml;
using QuanoLix;

namespace ITPlanSolution
{
	public class ContactManagementReportDef
	{
		public ContactManagementReportDef()
		{
		}

    public const string XMLTAG = "ContactManagementReportDef";

    public const string RowRefPseudoColName = "Row Reference";

		private string query = "";
    public string Query
    {
      get { return query; }
      set { query = value; }
    }

    private string queryInstructions = "";
    public string QueryInstructions
    {
      get { return queryInstructions; }
      set { queryInstructions = value; }
    }

    public string GetDefAsString()
    {
      MemoryStream stream = null;
      try
      {
        stream = new MemoryStream();
        AlfaXmlWriter xmlWriter = new AlfaXmlWriter(stream, Encoding.UTF8);
        WriteXml(xmlWriter);
        xmlWriter.Flush();
        // The writer leaves the stream positioned at its end, so without rewinding ReadToEnd would
        // return an empty string.
        stream.Position = 0;
        return new StreamReader(stream, Encoding.UTF8).ReadToEnd();
      }
      finally
      {
        if (stream != null)
          stream.Close();
      }
    }

    public void ReadXml(string anXml)
    {
      // Empty input returns at once and leaves the current Query and QueryInstructions unchanged.
      if (anXml == "")
        return;

      MemoryStream stream = null;
      XmlTextReader reader = null;

      try
      {
        stream = new MemoryStream();
        StreamWriter streamWriter = new StreamWriter(stream);
        streamWriter.Write(anXml);
        streamWriter.Flush();
        stream.Position = 0;

        reader = new XmlTextReader(stream);
        // With no resolver, the reader does not fetch external resources such as DTDs named in the
        // input.
        reader.XmlResolver = null;

        while (reader.Read())
        {
          switch (reader.NodeType)
          {
            case XmlNodeType.Element:
              if (reader.Name == XMLTAG)
              {     // Ignore other elements
                ReadXml(reader);
              }
              break;
            // Scanning stops at the first closing tag met at this level. The XMLTAG element's own
            // closing tag does not count, because the private ReadXml consumes it.
            case XmlNodeType.EndElement:
              return;
          }
        }
      }
      finally
      {
        if (stream != null)
          stream.Close();
      }
    }

    private void ReadXml(XmlTextReader reader)
    {
      // Unknown attributes are ignored, and a missing attribute leaves its field at its previous
      // value.
      for (int i = 0; i < reader.AttributeCount; ++i)
      {
        reader.MoveToAttribute(i);
        switch (reader.Name)
        {
          case "Query":
            query = reader.Value;
            break;
          case "QueryInstructions":
            queryInstructions = reader.Value;
            break;
        }
      }

      reader.MoveToElement();
      // A self-closing element has no end tag, so reading on would run past it into the caller's
      // content.
      if (reader.IsEmptyElement)
        return;

      // Child content is skipped up to the matching end tag, so the caller resumes after this
      // element.
      while (reader.Read())
      {
        if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == XMLTAG))
          break;

      }
    }

    public void WriteXml(AlfaXmlWriter xmlWriter)
    {
      xmlWriter.WriteStartElement(XMLTAG);
      // Both attributes are always written, even when empty, so a round trip restores empty values
      // too.
      xmlWriter.WriteAttributeString("Query", query);
      xmlWriter.WriteAttributeString("QueryInstructions", queryInstructions);
      xmlWriter.WriteEndElement();
    }
  }
}

namespace TelbeVo
{
  using System.Xml;

  /// <summary>
  /// The XML document exchanged with the browser: requests are loaded into it and content objects
  /// append their "co" elements to its root.
  /// </summary>
  public class WebXmlObject : XmlDocument
  {
    private const string CDataEnd = "]]>";

    /// <summary>
    /// Appends aText to anElement as CDATA. A CDATA section cannot hold "]]>", so the text is split
    /// there into several sections ("]]" ends one, ">" starts the next); the client joins them back.
    /// </summary>
    public void AppendCDataSections(XmlElement anElement, string aText)
    {
      string text = aText ?? "";
      int start = 0;
      int pos = text.IndexOf(CDataEnd, start, System.StringComparison.Ordinal);
      while (pos >= 0)
      {
        anElement.AppendChild(CreateCDataSection(text.Substring(start, pos + 2 - start)));
        start = pos + 2;
        pos = text.IndexOf(CDataEnd, start, System.StringComparison.Ordinal);
      }
      anElement.AppendChild(CreateCDataSection(text.Substring(start)));
    }
  }
}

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
    /// The head of a request document: the XML declaration and a document type that declares the
    /// one named entity a browser writes into markup besides XML's own (nbsp), so that a request
    /// carrying markup parses. aRootPath is the site's physical root; nothing is read from it.
    /// </summary>
    public static string GetDocTypeHeader(string aRootPath)
    {
      return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><!DOCTYPE alfarequest [<!ENTITY nbsp \"&#160;\">]>";
    }

    /// <summary>
    /// An empty response document: the XML declaration and the root element the content objects
    /// are appended to.
    /// </summary>
    public static WebXmlObject CreateResponseObject()
    {
      WebXmlObject res = new WebXmlObject();
      res.AppendChild(res.CreateXmlDeclaration("1.0", "UTF-8", null));
      res.AppendChild(res.CreateElement("alfaresponse"));
      return res;
    }

    /// <summary>
    /// The response to a request that failed: one content object whose script sends the browser to
    /// the error page of aProvider for the exception (with aLastUrl as the way back). Without a
    /// provider the root carries the error text only.
    /// </summary>
    public static WebXmlObject CreateErrorObject(System.Exception ex, IContentProvider aProvider, string aLastUrl)
    {
      WebXmlObject res = CreateResponseObject();
      if (aProvider == null)
      {
        res.DocumentElement.SetAttribute("error", ex.Message);
        return res;
      }
      ContentObject co = new ContentObject();
      co.Script = "document.location.href = \"" + aProvider.CreateErrorUrlForJSRedirect(ex, aLastUrl ?? "") + "\";";
      co.CreateXml(res);
      return res;
    }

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

/*
 * Carries one unit of content for the client, such as an HTML control, JSON, script, CSS or a
 * presentation event, together with flags for how the client should apply it. Constructors only
 * preset the source id, control, CSS text or event; everything else is set through properties.
 * CreateXml then writes all of it into a single co element under the given document's root, adding
 * child elements only for the parts that are present.
 */
namespace TelbeVo
{
  using System.Xml;
  using QuanoLix;
  using PrideRen;
  using PrideRen.Html;

  public class ContentObject
  {
    protected string sourceid = "";
    protected GenericControl htmlControl = null;
    protected string script = "";
    protected PresentationEvent presEvent = null;
    protected string json = "";
    protected string css = "";
    /// <summary>
    /// Defaults: the HTML is inserted as inner HTML but taken from the control's outer HTML, the
    /// shield is hidden, focus is ensured and the content counts as one chunk.
    /// </summary>
    protected HtmlInsertType htmlInsertType = HtmlInsertType.InnerHtml;
    protected HtmlSourceType htmlSourceType = HtmlSourceType.OuterHtml;
    protected bool bHideShield = true;
    protected bool bEnsureFocus = true;
    protected string senderId = "";
    protected int chunks = 1;
    private bool bDisposeRoot = false;
   
    public bool DisposeFusionCharts { get; set; } = false;

    public ContentObject()
    {
    }

    public ContentObject(GenericControl aControl) : this()
    {
      htmlControl = aControl;
    }

    public ContentObject(string aSourceId) : this ()
    {
      sourceid = aSourceId;
    }

    /// <summary>
    /// Stores the CSS object's string form; a null aCssObject throws here.
    /// </summary>
    public ContentObject(string aSourceId, CssObject aCssObject): this()
        {
            sourceid = aSourceId;
      css = aCssObject.ToString();
    }

    public ContentObject(string aSourceId, GenericControl aControl)
      : this()
    {
      sourceid = aSourceId;
      htmlControl = aControl;
    }

    public ContentObject(PresentationEvent anEvent)
      : this()
    {
        this.presEvent = anEvent;
    }

    public int Chunks
    {
      get
      {
        return this.chunks;
      }
      set
      {
        this.chunks = value;
      }
    }

    public string SenderId
    {
      get
      {
        return this.senderId;
      }
      set
      {
        this.senderId = value;
      }
    }

    public HtmlInsertType HtmlInsertType
    {
      get
      {
        return this.htmlInsertType;
      }
      set
      {
        this.htmlInsertType = value;
      }
    }

    public HtmlSourceType HtmlSourceType
    {
      get
      {
        return this.htmlSourceType;
      }
      set
      {
        this.htmlSourceType = value;
      }
    }


    public PresentationEvent Event
    {
      get
      {
        return this.presEvent;
      }
      set
        {
            this.presEvent = value;
        }
    }

    public string SourceId
    {
      get
      {
        return this.sourceid;
      }
      set
      {
        this.sourceid = value;
      }
    }

    public GenericControl HmlControl
    {
      get
      {
        return this.htmlControl;
      }
      set
      {
        this.htmlControl = value;
      }
    }
    public string Script
    {
      get
      {
        return this.script;
      }
      set
      {
        this.script = value;
      }
    }
    public string Json
    {
      get
      {
        return this.json;
      }
      set
      {
        this.json = value;
      }
    }
    public string Css
    {
      get
      {
        return this.css;
      }
      set
      {
        this.css = value;
      }
    }
    public bool HideShield
    {
      get
      {
        return this.bHideShield;
      }
      set
      {
        this.bHideShield = value;
      }
    }
    public bool EnsureFocus
    {
      get
      {
        return this.bEnsureFocus;
      }
      set
      {
        this.bEnsureFocus = value;
      }
    }

    public bool DisposeRoot
    {
      get
      {
        return this.bDisposeRoot;
      }
      set
      {
        this.bDisposeRoot = value;
      }
    }
    /// <summary>
    /// Writes the co element. sourceid, hide_shield, ensure_focus, sender and chunks are always
    /// written, with XmlConvert giving true or false and the chunk count as text, so chunks 3
    /// becomes 3. dispose_root and dispose_fusion_charts appear only when true, so a missing
    /// attribute means false.
    /// </summary>
    public virtual void CreateXml(WebXmlObject aXml)
    {
      XmlElement contentObject = aXml.CreateElement("co");
      aXml.DocumentElement.AppendChild(contentObject);

      contentObject.SetAttribute("sourceid", sourceid);
      contentObject.SetAttribute("hide_shield", XmlConvert.ToString(this.bHideShield));
      contentObject.SetAttribute("ensure_focus", XmlConvert.ToString(this.bEnsureFocus));
      contentObject.SetAttribute("sender", this.senderId);
      contentObject.SetAttribute("chunks", XmlConvert.ToString(this.chunks));
      if ( bDisposeRoot )
        contentObject.SetAttribute("dispose_root", XmlConvert.ToString(bDisposeRoot));

      if (this.DisposeFusionCharts)
        contentObject.SetAttribute("dispose_fusion_charts", XmlConvert.ToString(this.DisposeFusionCharts));

      // With a control set, the HTML source follows HtmlSourceType, and the htmltype attribute
      // maps InnerHtml, OuterHtml, OuterHtmlKeepStyle and AddItem to inner, outer, outer_keepstyle
      // and additem; any other insert type leaves htmltype out.
      if (htmlControl != null)
      {
        XmlElement html = aXml.CreateElement("html");
        contentObject.AppendChild(html);

        string htmlText = "";
        if (this.htmlSourceType == HtmlSourceType.OuterHtml)
          htmlText = htmlControl.GetOuterHtml();
        else
          htmlText = htmlControl.GetInnerHtml();

        if (this.htmlInsertType == HtmlInsertType.InnerHtml)
        {
          contentObject.SetAttribute("htmltype", "inner");
        }
        else if (this.htmlInsertType == HtmlInsertType.OuterHtml)
        {
          contentObject.SetAttribute("htmltype", "outer");
        }
        else if (this.htmlInsertType == HtmlInsertType.OuterHtmlKeepStyle)
        {
          contentObject.SetAttribute("htmltype", "outer_keepstyle");
        }
        else if (this.htmlInsertType == HtmlInsertType.AddItem)
        {
          contentObject.SetAttribute("htmltype", "additem");
        }

        // Only the HTML text is passed through CleanInvalidXmlChars; JSON, script and CSS are
        // appended unchanged.
        aXml.AppendCDataSections(html, htmlText.CleanInvalidXmlChars());
      }

      // JSON, script and CSS each get their own child element only when non-empty, in that order
      // after the html element.
      if (!string.IsNullOrEmpty(json))
      {
        XmlElement jsonElement = aXml.CreateElement("json");
        contentObject.AppendChild(jsonElement);
        aXml.AppendCDataSections(jsonElement, json);
      }

      if (!string.IsNullOrEmpty(script))
      {
        XmlElement scoriptElement = aXml.CreateElement("script");
        contentObject.AppendChild(scoriptElement);
        aXml.AppendCDataSections(scoriptElement, script);
      }

      if (!string.IsNullOrEmpty(css))
      {
        XmlElement stylesElement = aXml.CreateElement("css");
        contentObject.AppendChild(stylesElement);
        aXml.AppendCDataSections(stylesElement, css);
      }

        // The event, when set, is written last by the event itself under the name event.
        if (presEvent != null)
        {
            presEvent.CreateXmlElement(aXml, contentObject, "event");
        }
    }
  }
}

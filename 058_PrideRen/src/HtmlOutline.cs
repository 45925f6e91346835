/*
 * Reads a client's outline view state from XML and builds the CSS style sheet for an HTML outline.
 * OutlineClientSettings.ReadXml scans an XML string with a forward-only reader. It fills in scroll
 * offsets, an outline id, a global collapse flag and one OutlineNodeClientState per nodestate
 * element. OutlineCssStyle is a name/value collection of CSS properties for one selector, and its
 * setters turn colors, pixel sizes and fonts into property text. OutlineCssManager creates a fixed
 * list of these styles from the outline's colors and the current scheme, accepts extra styles
 * through AddStyle, and joins them all into one style element in insertion order.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Xml;
using System.Text;
using QuanoLix;

namespace PrideRen
{
  /// <summary>
  /// Holds the collapse state of one node, taken from one nodestate element in
  /// OutlineClientSettings.ReadXml.
  /// </summary>
  public class OutlineNodeClientState
  {
    /// <summary>
    /// These defaults stay in place when an element has no matching attribute. A nodestate with no
    /// collapsed attribute is therefore reported as collapsed, and one with no nodeid has an empty
    /// id.
    /// </summary>
    private string nodeId = "";
    private bool bCollapsed = true;

    public OutlineNodeClientState()
    {
    }

    public string NodeId
    {
      get { return nodeId; }
      set { nodeId = value; }
    }

    public bool Collapsed
    {
      get { return bCollapsed; }
      set { bCollapsed = value; }
    }
  }

  /// <summary>
  /// Summary description for NodeStateArray.
  /// </summary>
  public class OutlineNodeClientStateArray : ArrayList
  {
    public OutlineNodeClientStateArray()
    {
    }

    /// <summary>
    /// Hides the ArrayList indexer so callers get the typed value without casting. Add still
    /// accepts any object, so reading an element of another type through this indexer throws
    /// InvalidCastException.
    /// </summary>
    new public OutlineNodeClientState this[int index]
    {
      get {return (OutlineNodeClientState)base[index]; }
      set { base[index] = value; }
    }
  }

  /// <summary>
  /// Summary description for OutlineClietSettings.
  /// </summary>
  public class OutlineClientSettings
  {
    /// <summary>
    /// All of these defaults survive when the XML omits the attribute or ReadXml stops early after
    /// an exception.
    /// </summary>
    private int scrollLeft = 0;
    private int scrollTop = 0;
    private string outlineId = "";
    private bool bAllCollapsed = true;
    private OutlineNodeClientStateArray nodeStates = new OutlineNodeClientStateArray();

    public OutlineClientSettings()
    {
    }

    public string OutlineId
    {
      get { return outlineId; }
    }

    public int ScrollLeft
    {
      get {return scrollLeft;}
    }

    public int ScrollTop
    {
      get {return scrollTop;}
    }

    public bool AllCollapsed
    {
      get {return bAllCollapsed;}
    }

    public OutlineNodeClientStateArray NodeStates
    {
      get {return nodeStates;}
    }

    public void ReadXml(string anXml)
    {
      // The string is written as UTF-16 characters into a memory stream and read back with the
      // same encoding, so the reader sees the same characters that were passed in.
      MemoryStream ms = new MemoryStream(2048);
      BinaryWriter bw = new BinaryWriter(ms, Encoding.Unicode);
      bw.Write(anXml.ToCharArray());
      bw.Flush();

      StreamReader sr = new StreamReader(ms, Encoding.Unicode);
      // The writer leaves the stream position at the end. Without this rewind the reader would
      // find no data, and Read would return false at once.
      ms.Seek(0, SeekOrigin.Begin);

      XmlTextReader r = new XmlTextReader(sr);
      // A document that contains a DOCTYPE makes Read throw an XmlException. The catch below
      // absorbs it, so the settings keep their defaults.
      r.DtdProcessing = DtdProcessing.Prohibit;
      try
      {
        // Elements are matched by name at any depth, and nesting is not checked. If a settings or
        // collapseall element appears more than once, its later attributes overwrite the earlier
        // ones.
        while (r.Read())
        {
          if ((r.NodeType == XmlNodeType.Element) && (r.Name == "settings"))
          {
            for (int i = 0; i < r.AttributeCount; i++)
            {
              // MoveToAttribute places the reader on the attribute, so r.Name and r.Value below
              // refer to that attribute rather than to the element.
              r.MoveToAttribute(i);
              // XmlConvert.ToInt32 accepts only an integer in xsd format: xscroll="120" sets
              // ScrollLeft to 120. A value like "12.5" throws, which ends the whole read through
              // the catch block.
              if (r.Name == "xscroll")
                scrollLeft = XmlConvert.ToInt32(r.Value);
              if (r.Name == "yscroll")
                scrollTop = XmlConvert.ToInt32(r.Value);
              if (r.Name == "id")
                outlineId = r.Value;
            }
            // Returns the reader to the element node after its attributes have been scanned, so
            // the next Read continues from the element.
            r.MoveToElement();
          }
          else if ((r.NodeType == XmlNodeType.Element) && (r.Name == "collapseall"))
          {
            for (int i = 0; i < r.AttributeCount; i++)
            {
              r.MoveToAttribute(i);
              // XmlConvert.ToBoolean accepts only "true", "false", "1" or "0", with surrounding
              // whitespace allowed. A value such as "True" throws FormatException.
              if (r.Name == "collapsed")
                bAllCollapsed = XmlConvert.ToBoolean(r.Value);
            }
            r.MoveToElement();
          }
          else if ((r.NodeType == XmlNodeType.Element) && (r.Name == "nodestate"))
          {
            // A new state object is created for each nodestate element and appended even when the
            // element has no attributes. Repeated node ids therefore produce repeated entries
            // rather than replacing one another.
            OutlineNodeClientState ns = new OutlineNodeClientState();
            for (int i = 0; i < r.AttributeCount; i++)
            {
              r.MoveToAttribute(i);
              if (r.Name == "nodeid")
                ns.NodeId = r.Value;
              if (r.Name == "collapsed")
                ns.Collapsed = XmlConvert.ToBoolean(r.Value);
            }
            nodeStates.Add(ns);
            r.MoveToElement();
          }
          else if ((r.NodeType == XmlNodeType.EndElement) && (r.Name == "settings"))
            break;
        }
      }
      catch (Exception ex)
      {
        // A parse or conversion failure is logged and not rethrown. Fields and node states read
        // before the failure stay set, so the caller may see a partial result without knowing it.
        LogHelper.WriteDebug(LogSubjects.General, ex.Message, ex);
      }
      finally
      {
        // All three readers and writers are closed even when parsing fails.
        bw.Close();
        sr.Close();
        r.Close();
      }
    }
  }

    /// <summary>
  /// Ïðåäñòàâëåíèå ñâîñòâ êëàññà òàáëèöû ñòèëåé
  /// </summary>
  public class OutlineCssStyle : NameValueCollection
  {
    /// <summary>
    /// The default "." combines with ClassName into a class selector: a style named "cbx" is
    /// emitted as ".cbx".
    /// </summary>
    private string selector = ".";
    private string className = "";

    public OutlineCssStyle()
    {
    }

    public OutlineCssStyle(string aClassName)
    {
      className = aClassName;
    }

    public string Selector
    {
      get {return selector;}
      set {selector = value;}
    }

    public string ClassName
    {
      get {return className;}
      set {className = value;}
    }

    /// <summary>
    /// These write-only setters store already formatted CSS text. Assigning the same property again
    /// replaces the earlier value instead of adding a second one.
    /// </summary>
    public Color BackColor { set { this["background-color"] = ColorTranslator.ToHtml(value); } }
    public Color ForeColor { set { this["color"] = ColorTranslator.ToHtml(value); } }
    /// <summary>
    /// Integer sizes get a "px" suffix. For example, WidthPx = 6 stores "6px" under "width", and a
    /// negative value passes through unchanged as "-6px".
    /// </summary>
    public int WidthPx { set { this["width"] = value.ToString() + "px"; } }
    public int HeightPx { set { this["height"] = value.ToString() + "px"; } }
    public int Padding { set { this["padding"] = value.ToString() + "px"; } }
    public int PaddingLeft { set { this["padding-left"] = value.ToString() + "px"; } }
    public int PaddingTop { set { this["padding-top"] = value.ToString() + "px"; } }
    public int PaddingRight { set { this["padding-right"] = value.ToString() + "px"; } }
    public int PaddingBottom { set { this["padding-bottom"] = value.ToString() + "px"; } }
    public TextAttributes Font
    {
      set
      {
        // Font colour is not written here, so callers that need it set ForeColor separately.
        this["font-family"] = value.Name;
        // Size is written in points with the invariant culture, so a fractional size always uses a
        // decimal point, e.g. "9.75pt".
        this["font-size"] = value.Size.ToString(System.Globalization.CultureInfo.InvariantCulture) + "pt";
        // font-weight is always written, but font-style is only written for italic. A non-italic
        // font therefore leaves any font-style value assigned earlier unchanged.
        this["font-weight"] = value.Bold ? "bold" : "normal";
        if (value.Italic)
          this["font-style"] = "italic";
        // Underline is tested after strikeout. A font that has both ends up with "underline",
        // because it overwrites "line-through".
        if (value.Strikeout)
          this["text-decoration"] = "line-through";
        if (value.Underline)
          this["text-decoration"] = "underline";
        if (!value.Underline && !value.Strikeout)
          this["text-decoration"] = "none";
      }
    }

    public string GetCssString()
    {
      // Properties are emitted in the order their keys were first added. A style "r6" with
      // HeightPx = 6 produces a newline, ".r6", a line with "{", a line "  height:6px;", and then
      // "}". An empty collection yields just the selector and empty braces.
      string s = Environment.NewLine + selector + className + Environment.NewLine + "{" + Environment.NewLine;
      for (int i = 0; i < this.Count; i++)
      {
        // this[i] returns every value stored under the key, joined with commas. Values added
        // through NameValueCollection.Add rather than through the indexer would appear as a
        // comma-separated list here.
        s += "  " + Keys[i] + ":" + this[i] + ";" + Environment.NewLine; 
      }
      s += "}";
      return s;
    }
  }

  /// <summary>
  /// Ìåíåäæåð òàáëèöû ñòèëåé
  /// </summary>
  public class OutlineCssManager
  {
    /// <summary>
    /// Ñïèñîê ñòèëåé êëàññîâ
    /// </summary>	
    public class ClassNames
    {
      /// <summary>
      /// These strings become the class names in the emitted selectors, so markup must use the same
      /// constants to pick up the rules. Uniqueness is not checked.
      /// </summary>
      public const string Cbx = "cbx";
      public const string CbxV = "cbxv";
      public const string CbxM = "cbxm";
      public const string Tfl  = "tfl";
      public const string W100  = "wh";
      public const string H100  = "hh";
      public const string RowHeight6  = "r6";
      public const string HandCursor = "ch";
      public const string Font = "pf";
      public const string BackColor = "pbkc";
      public const string ForeColor = "pfc";
      public const string GridLeft1 = "pgl1";
      public const string GridTop1 = "pgt1";
      public const string GridRight1 = "pgr1";
      public const string GridBottom1 = "pgb1";
      public const string TopicFont = "ptf";
      public const string AttrFont = "patf";
      public const string AttrForeColor = "patfc";
      public const string ValueFont = "pvf";
      public const string ValueForeColor = "pvfc";
      public const string CaptionFont = "pcpf";
      public const string CommentsFont = "pcmf";
      public const string CaptionBackColor = "pcbkc";
      public const string CaptionForeColor = "pcfc";
      public const string AnchorForeColor = "pafc";
      public const string ForeOverColor = "pfoc";
      public const string CommentsBackColor = "pcmbkc";
      public const string CommentsForeColor = "pcmfc";
      public const string DSBackColor = "pdsbkc";
      public const string DSFont = "pdsf";
      public const string DSForeColor = "pdsfc";
      public const string DSCaptionFont = "pdscf";
      public const string DSCaptionForeColor = "pdscfc";
      public const string EntrySpliiterHeight = "pesh";
      public const string DSCaptionBackColor = "pdscbkc";
      public const string Padding2 = "p2";
      public const string Padding4 = "p4";
      public const string Padding10 = "p10";
      public const string PaddingLeft2 = "pl2";
      public const string PaddingLeft4 = "pl4";
      public const string PaddingLeft8 = "pl8";
      public const string PaddingLeft11 = "pl11";
      public const string PaddingTop2 = "pt2";
      public const string PaddingTop4 = "pt4";
      public const string PaddingTop7 = "pt7";
      public const string PaddingTop20 = "pt20";
      public const string PaddingRight4 = "pr4";
      public const string PaddingBottom2 = "pb2";
      public const string PaddingBottom5 = "pb5";
      public const string PaddingBottom6 = "pb6";
      public const string TextDecorationNone = "tdn";
      public const string AsteriksColor = "astrksc";
    }

    /// <summary>
    /// Read only in the constructor, to take the outline's fore and back colours.
    /// </summary>
    private HtmlOutlineEx outline;

    /// <summary>
    /// Òàáëèöà ñòèëåé êëàññîâ 
    /// </summary>	
    private ArrayList styles = new ArrayList();

    /// <summary>
    /// Every rule is built once here. Colours and fonts are copied as text from the outline and
    /// AlfaGuiScheme.CurrentScheme at construction time, so later changes to either are not
    /// reflected. Rules are listed in the order they are added. Under CSS cascading, a later rule
    /// wins when an element carries two classes that set the same property with equal specificity,
    /// such as "pf" and "ptf".
    /// </summary>
    public OutlineCssManager(HtmlOutlineEx an0utline)
    {
      outline = an0utline;

      OutlineCssStyle style = new OutlineCssStyle(ClassNames.Cbx);
      styles.Add(style);
      style["position"] = "relative";
      style["width"] = "11";
      style["height"] = "11";
      style["border"] = "solid 1px " + ColorTranslator.ToHtml(outline.ForeColor);
      style["cursor"] = "hand";

      style = new OutlineCssStyle(ClassNames.CbxM);
      styles.Add(style);
      style["position"] = "absolute";
      style["overflow"] = "hidden";
      style["left"] = "2";
      style["top"] = "4";
      style["width"] = "5";
      style["height"] = "1";
      style["background-color"] = ColorTranslator.ToHtml(outline.ForeColor);

      style = new OutlineCssStyle(ClassNames.CbxV);
      styles.Add(style);
      style["position"] = "absolute";
      style["overflow"] = "hidden";
      style["left"] = "4";
      style["top"] = "2";
      style["width"] = "1";
      style["height"] = "5";
      style["background-color"] = ColorTranslator.ToHtml(outline.ForeColor);

      style = new OutlineCssStyle(ClassNames.Tfl);
      styles.Add(style);
      style["table-layout"] = "fixed";

      style = new OutlineCssStyle(ClassNames.W100);
      styles.Add(style);
      style["width"] = "100%";

      style = new OutlineCssStyle(ClassNames.H100);
      styles.Add(style);
      style["height"] = "100%";

      style = new OutlineCssStyle(ClassNames.RowHeight6);
      styles.Add(style);
      style.HeightPx = 6;

      style = new OutlineCssStyle(ClassNames.HandCursor);
      styles.Add(style);
      style["cursor"] = "hand";

      style = new OutlineCssStyle(ClassNames.Font);
      styles.Add(style);
      // The Font setter writes family, size, weight and decoration but no colour. That is why the
      // colour rules below are separate classes built from each font's Color.
      style.Font = AlfaGuiScheme.CurrentScheme.ProfileFont;

      style = new OutlineCssStyle(ClassNames.BackColor);
      styles.Add(style);
      style.BackColor = outline.BackColor;

      style = new OutlineCssStyle(ClassNames.ForeColor);
      styles.Add(style);
      style.ForeColor = outline.ForeColor;

      style = new OutlineCssStyle(ClassNames.GridLeft1);
      styles.Add(style);
      style["border-left"] = "Solid 1px " + ColorTranslator.ToHtml(AlfaGuiScheme.CurrentScheme.ProfileGridColor);

      style = new OutlineCssStyle(ClassNames.GridTop1);
      styles.Add(style);
      style["border-top"] = "Solid 1px " + ColorTranslator.ToHtml(AlfaGuiScheme.CurrentScheme.ProfileGridColor);

      style = new OutlineCssStyle(ClassNames.GridRight1);
      styles.Add(style);
      style["border-right"] = "Solid 1px " + ColorTranslator.ToHtml(AlfaGuiScheme.CurrentScheme.ProfileGridColor);

      style = new OutlineCssStyle(ClassNames.GridBottom1);
      styles.Add(style);
      style["border-bottom"] = "Solid 1px " + ColorTranslator.ToHtml(AlfaGuiScheme.CurrentScheme.ProfileGridColor);

      style = new OutlineCssStyle(ClassNames.TopicFont);
      styles.Add(style);
      style.Font = AlfaGuiScheme.CurrentScheme.ProfileTopicFont;

      style = new OutlineCssStyle(ClassNames.AttrFont);
      styles.Add(style);
      style.Font = AlfaGuiScheme.CurrentScheme.ProfileAttrFont;

      style = new OutlineCssStyle(ClassNames.AttrForeColor);
      styles.Add(style);
      // The attribute text colour comes from the attribute font's Color property, keeping colour
      // and font in separate classes that markup can combine.
      style.ForeColor = AlfaGuiScheme.CurrentScheme.ProfileAttrFont.Color;

      style = new OutlineCssStyle(ClassNames.ValueFont);
      styles.Add(style);
      style.Font = AlfaGuiScheme.CurrentScheme.ProfileValueFont;

      style = new OutlineCssStyle(ClassNames.ValueForeColor);
      styles.Add(style);
      style.ForeColor = AlfaGuiScheme.CurrentScheme.ProfileValueFont.Color;

      style = new OutlineCssStyle(ClassNames.CaptionFont);
      styles.Add(style);
      style.Font = AlfaGuiScheme.CurrentScheme.ProfileCaptionFont;

      style = new OutlineCssStyle(ClassNames.CommentsFont);
      styles.Add(style);
      style.Font = AlfaGuiScheme.CurrentScheme.ProfileCommentsFont;

      style = new OutlineCssStyle(ClassNames.CaptionBackColor);
      styles.Add(style);
      style.BackColor = AlfaGuiScheme.CurrentScheme.ProfileCaptionBackColor;

      style = new OutlineCssStyle(ClassNames.AnchorForeColor);
      styles.Add(style);
      style.ForeColor = AlfaGuiScheme.CurrentScheme.ProfileAnchorForeColor;

      style = new OutlineCssStyle(ClassNames.CaptionForeColor);
      styles.Add(style);
      style.ForeColor = AlfaGuiScheme.CurrentScheme.ProfileCaptionFont.Color;

      style = new OutlineCssStyle(ClassNames.CommentsBackColor);
      styles.Add(style);
      style.BackColor = AlfaGuiScheme.CurrentScheme.ProfileCommentsBackColor;

      style = new OutlineCssStyle(ClassNames.CommentsForeColor);
      styles.Add(style);
      style.ForeColor = AlfaGuiScheme.CurrentScheme.ProfileCommentsFont.Color;

      style = new OutlineCssStyle(ClassNames.DSBackColor);
      styles.Add(style);
      style.BackColor = AlfaGuiScheme.CurrentScheme.ProfileDSBackColor;

      style = new OutlineCssStyle(ClassNames.DSFont);
      styles.Add(style);
      style.Font = AlfaGuiScheme.CurrentScheme.ProfileDSFont;

      style = new OutlineCssStyle(ClassNames.DSForeColor);
      styles.Add(style);
      style.ForeColor = AlfaGuiScheme.CurrentScheme.ProfileDSFont.Color;

      style = new OutlineCssStyle(ClassNames.DSCaptionFont);
      styles.Add(style);
      style.Font = AlfaGuiScheme.CurrentScheme.ProfileDSCaptionFont;

      style = new OutlineCssStyle(ClassNames.DSCaptionForeColor);
      styles.Add(style);
      style.ForeColor = AlfaGuiScheme.CurrentScheme.ProfileDSCaptionFont.Color;

      style = new OutlineCssStyle(ClassNames.DSCaptionBackColor);
      styles.Add(style);
      style.BackColor = AlfaGuiScheme.CurrentScheme.ProfileDSCaptionBackColor;

      style = new OutlineCssStyle(ClassNames.EntrySpliiterHeight);
      styles.Add(style);
      // The splitter height comes from the scheme at construction and is written in pixels through
      // HeightPx.
      style.HeightPx = AlfaGuiScheme.CurrentScheme.ProfileEntrySpliiterHeight;

      style = new OutlineCssStyle(ClassNames.Padding2);
      styles.Add(style);
      style.Padding = 2;

      style = new OutlineCssStyle(ClassNames.Padding4);
      styles.Add(style);
      style.Padding = 4;

      style = new OutlineCssStyle(ClassNames.Padding10);
      styles.Add(style);
      style.Padding = 10;

      style = new OutlineCssStyle(ClassNames.PaddingLeft2);
      styles.Add(style);
      style.PaddingLeft = 2;

      style = new OutlineCssStyle(ClassNames.PaddingLeft4);
      styles.Add(style);
      style.PaddingLeft = 4;

      style = new OutlineCssStyle(ClassNames.PaddingLeft8);
      styles.Add(style);
      style.PaddingLeft = 8;

      style = new OutlineCssStyle(ClassNames.PaddingLeft11);
      styles.Add(style);
      style.PaddingLeft = 11;

      style = new OutlineCssStyle(ClassNames.PaddingTop2);
      styles.Add(style);
      style.PaddingTop = 2;

      style = new OutlineCssStyle(ClassNames.PaddingTop4);
      styles.Add(style);
      style.PaddingTop = 4;

      style = new OutlineCssStyle(ClassNames.PaddingTop7);
      styles.Add(style);
      style.PaddingTop = 7;

      style = new OutlineCssStyle(ClassNames.PaddingTop20);
      styles.Add(style);
      style.PaddingTop = 20;

      style = new OutlineCssStyle(ClassNames.PaddingRight4);
      styles.Add(style);
      style.PaddingRight = 4;

      style = new OutlineCssStyle(ClassNames.PaddingBottom2);
      styles.Add(style);
      style.PaddingBottom = 2;

      style = new OutlineCssStyle(ClassNames.PaddingBottom5);
      styles.Add(style);
      style.PaddingBottom = 5;

      style = new OutlineCssStyle(ClassNames.PaddingBottom6);
      styles.Add(style);
      style.PaddingBottom = 6;

      style = new OutlineCssStyle(ClassNames.TextDecorationNone);
      styles.Add(style);
      style["text-decoration"] = "none";

      style = new OutlineCssStyle(ClassNames.AsteriksColor);
      styles.Add(style);
      // This is a fixed colour that does not depend on the outline or the scheme.
      style["color"] = "#FF0000";

    }

    /// <summary>
    /// Added styles are appended after the built-in ones and emitted later, so they win
    /// equal-specificity conflicts. A duplicate class name is not detected and yields a second rule
    /// with the same selector.
    /// </summary>
    public void AddStyle(OutlineCssStyle aStyle)
    {
      styles.Add(aStyle);
    }

    /// <summary>
    /// Concatenates every style's CSS text in list order inside a single style element with the
    /// text/css type, padded with newlines. With no styles it would still return an empty style
    /// element, although the constructor always adds the built-in set.
    /// </summary>
    public string GetStyleTagString()
    {
      string s = Environment.NewLine + "<style type=\"text/css\">" + Environment.NewLine;
      for (int i = 0; i < styles.Count; i++)
      {
        OutlineCssStyle st = (OutlineCssStyle)styles[i];
        s += st.GetCssString();
      }
      s += Environment.NewLine + "</style>" + Environment.NewLine;

      return s;
    }
  }
}

/*
 * Holds the XML-backed definition of a lane report. LaneReportDef owns display flags, colors,
 * caption text styles and ordered lists of lanes, color rules and indicator rules. Each LaneDef in
 * the lanes list holds a name, a caption, a HasLinkLane flag and one node and one link
 * sub-definition. Loading starts either from a string, which LaneReportDef wraps in an XmlReader,
 * or from a reader already placed on the element. Each ReadXml reads its own attributes, passes
 * each recognized child element to the matching object's ReadXml, and stops at its own end tag.
 * Writing mirrors this nesting, and several attributes are left out while they still hold their
 * initial values.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Concurrent;

using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
  /// <summary>
  /// One lane of the report; its node and link parts are written as nested elements inside the
  /// LaneDef element.
  /// </summary>
  public class LaneDef: IAlfaXmlSerializable, INameable
  {
    public const string      XMLTAG = "LaneDef";
    public string XmlElementTag { get {return XMLTAG;} }

    /// <summary>
    /// Empty by default, so WriteXml omits it and ToString shows only the name.
    /// </summary>
    private string           name                   = "";
    private string           caption                = "";
    /// <summary>
    /// Stays true when the HasLinkLane attribute is absent or cannot be parsed.
    /// </summary>
    private bool             bHasLinkLane           = true;

    /// <summary>
    /// Created once and never replaced, because Node and Link have no setters, so ReadXml fills
    /// these same instances and any caller holding them sees the loaded values.
    /// </summary>
    private SubLaneNodeDef   node = new SubLaneNodeDef();
    private SubLaneLinkDef   link = new SubLaneLinkDef();


    public LaneDef()
    {
    }

    public SubLaneNodeDef Node
    {
      get{return node;}
    }

    public SubLaneLinkDef Link
    {
      get{return link;}
    }

    public bool HasLinkLane
    {
      get {return bHasLinkLane;}
      set {bHasLinkLane = value;}
    }

    public string Name
    {
      get{return name;}
      set{name = value;}
    }

    public string Caption
    {
      get{return caption;}
      set{caption = value;}
    }


    /// <summary>
    /// Expects the reader on the LaneDef start element; attributes are matched by exact,
    /// case-sensitive name and unknown ones are ignored.
    /// </summary>
    public void ReadXml(System.Xml.XmlReader reader)
    {
      for(int i = 0; i < reader.AttributeCount; i++)
      {
        reader.MoveToAttribute(i);

        if (reader.Name == "Name")
        {
          name = reader.Value; 
        }
        else if (reader.Name == "Caption")
        {
          caption = reader.Value;
        }
        else if (reader.Name == "HasLinkLane")
        {
          // XmlConvert.ToBoolean accepts "true", "false", "1" and "0"; any other text throws, the
          // exception is swallowed and the previous value is kept.
          try {bHasLinkLane = System.Xml.XmlConvert.ToBoolean(reader.Value);} catch {}
        }
      }

      // Returns from the last attribute to the element so IsEmptyElement refers to it; a
      // self-closing LaneDef has no content and no end tag, so the loop must not run.
      reader.MoveToElement();

      if (!reader.IsEmptyElement)
      while(reader.Read())
      {
        switch(reader.NodeType)
        {
          case System.Xml.XmlNodeType.Element:
            // Child elements load into the existing node and link objects; elements with other
            // names are ignored.
            if (reader.Name == "SubLaneNodeDef")
            {
              node.ReadXml(reader);
            }
            if (reader.Name == "SubLaneLinkDef")
            {
              link.ReadXml(reader);
            }

            break;

          // The first end tag reached ends the read; it is the LaneDef's own end tag as long as
          // each child ReadXml has consumed its own end tag.
          case System.Xml.XmlNodeType.EndElement:
    				return;
        }
      }
    }

    /// <summary>
    /// Name and Caption are omitted when null or empty; HasLinkLane is always written as "true" or
    /// "false", followed by the node element and then the link element.
    /// </summary>
    public void WriteXml(AlfaXmlWriter writer)
    {
      writer.WriteStartElement(XMLTAG);

      if (!string.IsNullOrEmpty(name)) {writer.WriteAttributeString("Name",      name);}
      if (!string.IsNullOrEmpty(caption)) {writer.WriteAttributeString("Caption",      caption);}
      writer.WriteAttributeString("HasLinkLane", System.Xml.XmlConvert.ToString(bHasLinkLane));
      
      node.WriteXml(writer);
      link.WriteXml(writer);
      writer.WriteEndElement();
    }

    /// <summary>
    /// With name "L1" and caption "Main" this returns "L1 (Main)"; with an empty caption it returns
    /// just "L1".
    /// </summary>
    public override string ToString()
    {
      string res = name;

      if (caption != "")
      {
        res = res + " (" + caption + ")";
      }

      return res;
    }
  }

  /// <summary>
  /// Report-level settings plus the lists of lanes and rules; ReadXml(string) is the entry point
  /// that also sets Initialized.
  /// </summary>
  public class LaneReportDef: IAlfaXmlSerializable
  {
    public const string      XMLTAG = "LaneReportDef";
    public string XmlElementTag { get {return XMLTAG;} }

    /// <summary>
    /// Shared by every instance and built lazily on first access through DefCaptionAttr and
    /// DefSubCaptionAttr.
    /// </summary>
    private static TextAttributes defCaptionAttr    = null;
    private static TextAttributes defSubCaptionAttr = null;

    /// <summary>
    /// Becomes true only through ReadXml(string), even when that string is blank.
    /// </summary>
    private bool                  bInitialized      = false;

    private string                name              = "";
    
    private bool                  bShowLegend       = true;
    private TextAttributes        captionAttr;
    private TextAttributes        subCaptionAttr;
    private bool                  bShowCaption      = true;
    private bool                  bShowSubCaption   = true;

    private System.Drawing.Size                   startIndent = new System.Drawing.Size(5, 5);

    /// <summary>
    /// WriteXml compares against these exact initial values (White, Transparent, 1) to decide
    /// whether to write each attribute, so changing an initializer changes what gets omitted.
    /// </summary>
    private System.Drawing.Color captionBackColor  = System.Drawing.Color.White;
    private System.Drawing.Color laneBorderColor   = System.Drawing.Color.Transparent;
    protected float              itemBorderWidth   = 1;

    /// <summary>
    /// WriteXml casts each entry to LaneDef, so this list must hold only LaneDef objects; likewise
    /// colorRules must hold ReportColorRule and indicatorRules ReportIndicatorRule. Only Lanes has
    /// a setter, so the two rule lists are never replaced.
    /// </summary>
    private NameableObjectArray lanes               = new NameableObjectArray();
    private NameableObjectArray colorRules          = new NameableObjectArray();
    private NameableObjectArray indicatorRules      = new NameableObjectArray();

    protected bool               bShowIndicator     = true;
    protected bool               bShowClassIcon     = true;
    protected bool               bShowMultipleIndicators = false;
    /// <summary>
    /// Starts at the enum's zero value until set or read from XML.
    /// </summary>
    protected IndicatorFillPolicy fillPolicy;

    public LaneReportDef()
    {
    }

    public bool ShowClassIcon
    {
      get{return bShowClassIcon;}
      set{bShowClassIcon = value;}
    }

    public bool ShowIndicator
    {
      get{return bShowIndicator;}
      set{bShowIndicator = value;}
    }

    public bool ShowMultipleIndicators
    {
      get{return bShowMultipleIndicators;}
      set{bShowMultipleIndicators = value;}
    }

    public IndicatorFillPolicy FillPolicy
    {
      get{return fillPolicy;}
      set{fillPolicy = value;}
    }

    public string Name
    {
      get{return name;}
      set{name = value;}
    }

    public bool ShowLegend
    {
      get{return bShowLegend;}
      set{bShowLegend = value;}
    }

    public bool ShowCaption
    {
      get{return bShowCaption;}
      set{bShowCaption = value;}
    }

    public bool ShowSubCaption
    {
      get{return bShowSubCaption;}
      set{bShowSubCaption = value;}
    }

    public System.Drawing.Color CaptionBackColor
    {
      get{return captionBackColor;}
      set{captionBackColor = value;}
    }

    public System.Drawing.Color LaneBorderColor
    {
      get{return laneBorderColor;}
      set{laneBorderColor = value;}
    }

    public float ItemBorderWidth
    {
      get{return itemBorderWidth;}
      set{itemBorderWidth = value;}
    }

    public NameableObjectArray Lanes
    {
      get{return lanes;}
      set{lanes = value;}
    }

    public NameableObjectArray ColorRules
    {
      get{return colorRules;}
    }

    public NameableObjectArray IndicatorRules
    {
      get{return indicatorRules;}
    }

    /// <summary>
    /// May be null; GetCaptionAttr and CaptionAttrDesign are the accessors that never return null.
    /// </summary>
    public TextAttributes CaptionAttr
    {
      get{return captionAttr;}
      set{captionAttr = value;}
    }

    public TextAttributes SubCaptionAttr
    {
      get{return subCaptionAttr;}
      set{subCaptionAttr = value;}
    }

    public System.Drawing.Size StartIndent
    {
      get
      {
        return startIndent;
      }      
      
      set
      {
        startIndent = value;
      }      
    }

    public bool Initialized
    {
      get{return bInitialized;}
    }

    /// <summary>
    /// Arial 10, regular, black, left-aligned, vertically centered, wrapped. The same object is
    /// returned every time, so changing it alters the fallback for every report and the baseline
    /// WriteXml compares against.
    /// </summary>
    public static TextAttributes DefCaptionAttr
    {
      get
      {
        if (defCaptionAttr == null)
        {
          defCaptionAttr = new TextAttributes();
          defCaptionAttr.Name        = "Arial";
          defCaptionAttr.Size        = 10;
          defCaptionAttr.Style       = System.Drawing.FontStyle.Regular; 
          defCaptionAttr.Color       = System.Drawing.Color.Black;
          defCaptionAttr.HorAlign    = QuanoLix.HorAlignment.Left;
          defCaptionAttr.VerAlign    = QuanoLix.VerAlignment.Center;
          defCaptionAttr.Orientation = QuanoLix.TextOrientation.LeftToRight;
          defCaptionAttr.WordWrap    = true;
        }
          
        return defCaptionAttr;
      }
    }

    /// <summary>
    /// Same values as the caption default but a separate object, so the two defaults can be changed
    /// independently.
    /// </summary>
    public static TextAttributes DefSubCaptionAttr
    {
      get
      {
        if (defSubCaptionAttr == null)
        {
          defSubCaptionAttr = new TextAttributes();
          defSubCaptionAttr.Name        = "Arial";
          defSubCaptionAttr.Size        = 10;
          defSubCaptionAttr.Style       = System.Drawing.FontStyle.Regular; 
          defSubCaptionAttr.Color       = System.Drawing.Color.Black;
          defSubCaptionAttr.HorAlign    = QuanoLix.HorAlignment.Left;
          defSubCaptionAttr.VerAlign    = QuanoLix.VerAlignment.Center;
          defSubCaptionAttr.Orientation = QuanoLix.TextOrientation.LeftToRight;
          defSubCaptionAttr.WordWrap    = true;
        }
          
        return defSubCaptionAttr;
      }
    }

    /// <summary>
    /// On first access it creates a private copy of the default, so design-time edits never touch
    /// the shared object. Once created the field is no longer null, and the comparison in WriteXml
    /// decides whether it is written.
    /// </summary>
    public TextAttributes CaptionAttrDesign
    {
      get
      {
        if (captionAttr == null)
        {
          captionAttr = new TextAttributes();
          captionAttr.Set(DefCaptionAttr);
        }
        
        return captionAttr;
      }
    }

    public TextAttributes SubCaptionAttrDesign
    {
      get
      {
        if (subCaptionAttr == null)
        {
          subCaptionAttr = new TextAttributes();
          subCaptionAttr.Set(DefSubCaptionAttr);
        }
        
        return subCaptionAttr;
      }
    }

    /// <summary>
    /// Parses a whole XML string and loads the first LaneReportDef element found in it.
    /// </summary>
    public void ReadXml(string aStr)
    {
      // Set before the blank check, so an empty or whitespace string marks the object initialized
      // without loading anything.
      bInitialized = true;

      if (aStr.Trim() == "") {return;}

      MemoryStream stream = null;
      StreamWriter writer = null;
      System.Xml.XmlTextReader xmlTextReader = null;

      try
      {
        stream   = new MemoryStream();
        writer   = new StreamWriter(stream);
        writer.Write(aStr);
        // Flush pushes the buffered characters into the stream, and rewinding to 0 lets the reader
        // start at the first byte instead of at the end.
        writer.Flush();
        stream.Position = 0;
            
        xmlTextReader = new System.Xml.XmlTextReader(stream);
        // With no resolver, external DTDs and entities are not fetched while parsing.
        xmlTextReader.XmlResolver = null;

        while(xmlTextReader.Read())
        {
          switch(xmlTextReader.NodeType)
          {
            case System.Xml.XmlNodeType.Element:
              // Other element names are passed over, so a LaneReportDef nested inside a wrapper
              // element is still found; for example, in "<Wrapper><LaneReportDef/></Wrapper>" the
              // wrapper is skipped and the inner element is read.
              if (xmlTextReader.Name == XMLTAG)
              {
                ReadXml(xmlTextReader);
              }
              break;

            case System.Xml.XmlNodeType.EndElement:
    				  // After a LaneReportDef is read its own end tag has already been consumed,
    				  // so this end tag belongs to an enclosing element; with no enclosing element
    				  // the loop ends at end of input.
    				  return;
          }
        }
      }
      finally
      {
        // Runs whether parsing finishes or throws; exceptions from the reader still reach the
        // caller.
        if (stream != null)
        {
          stream.Close();
        }
        if (writer != null)
        {
          writer.Close();
        }              
        if (xmlTextReader != null)
        {
          xmlTextReader.Close();
        }              
      }
    }

    /// <summary>
    /// Expects the reader on the LaneReportDef start element. Fields not present in the XML keep
    /// their current values, and child lanes and rules are appended to the existing lists.
    /// </summary>
    public void ReadXml(System.Xml.XmlReader reader)
    {
      for(int i = 0; i < reader.AttributeCount; i++)
      {
        reader.MoveToAttribute(i);

        if (reader.Name == "Name")
        {
          name = reader.Value; 
        }
        else if (reader.Name == "ShowLegend")
        {
          try {bShowLegend = System.Xml.XmlConvert.ToBoolean(reader.Value);} catch {} 
        }
        else if (reader.Name == "ShowCaption")
        {
          try {bShowCaption = System.Xml.XmlConvert.ToBoolean(reader.Value);} catch {} 
        }
        else if (reader.Name == "ShowSubCaption")
        {
          try {bShowSubCaption = System.Xml.XmlConvert.ToBoolean(reader.Value);} catch {} 
        }
        else if (reader.Name == "LaneBorderColor")
        {
          try {laneBorderColor = AlfaCore.AlfaColorTranslator.FromHtml(reader.Value);} catch {}
        }
        else if (reader.Name == "ItemBorderWidth")
        {
          // XmlConvert uses invariant formatting, so "1.5" parses but "1,5" throws and leaves the
          // width unchanged.
          try {itemBorderWidth = System.Xml.XmlConvert.ToSingle(reader.Value);} catch {}
        }
        else if (reader.Name == "ShowClassIcon")
        {
          try {bShowClassIcon = System.Xml.XmlConvert.ToBoolean(reader.Value);} catch {}
        }
        else if (reader.Name == "ShowIndicator")
        {
          try {bShowIndicator = System.Xml.XmlConvert.ToBoolean(reader.Value);} catch {}
        }
        else if (reader.Name == "ShowMultipleIndicators")
        {
          try {ShowMultipleIndicators = System.Xml.XmlConvert.ToBoolean(reader.Value);} catch {}
        }
        else if (reader.Name == "FillPolicy")
        {
          // Enum.Parse takes a member name, case-sensitive, or a numeric string; an unknown name
          // throws and the current policy is kept.
          try {FillPolicy = (IndicatorFillPolicy)Enum.Parse(typeof(IndicatorFillPolicy), reader.Value);} catch {}
        }
        else if (reader.Name == "CaptionBackColor")
        {
          try {captionBackColor = AlfaCore.AlfaColorTranslator.FromHtml(reader.Value);} catch {}
        }
      }

      reader.MoveToElement();

      if (!reader.IsEmptyElement)
      while(reader.Read())
      {
        switch(reader.NodeType)
        {
          case System.Xml.XmlNodeType.Element:
            if (reader.Name == "LaneDef")
            {
              // Lanes and rules are appended in document order, so loading twice into one instance
              // accumulates duplicates.
              LaneDef lane = new LaneDef();
              lane.ReadXml(reader);
              lanes.Add(lane);
            }
            else if (reader.Name == "ColorRule")
            {
              ReportColorRule rule = new ReportColorRule();
              rule.ReadXml(reader);
              colorRules.Add(rule);
            }
            else if (reader.Name == "IndicatorRule")
            {
              ReportIndicatorRule rule = new ReportIndicatorRule();
              rule.ReadXml(reader);
              indicatorRules.Add(rule);
            }
            else if (reader.Name == "CaptionAttr")
            {
              // Set copies the defaults before ReadXml runs, so anything ReadXml assigns is
              // applied on top of the default values.
              captionAttr = new TextAttributes();
              captionAttr.Set(DefCaptionAttr);
              captionAttr.ReadXml(reader);
            }
            else if (reader.Name == "SubCaptionAttr")
            {
              subCaptionAttr = new TextAttributes();
              subCaptionAttr.Set(DefSubCaptionAttr);
              subCaptionAttr.ReadXml(reader);
            }

            break;

          case System.Xml.XmlNodeType.EndElement:
    				return;
        }
      }
    }

    public void WriteXml(AlfaXmlWriter writer)
    {
      writer.WriteStartElement(XMLTAG);

      if (!string.IsNullOrEmpty(name)) {writer.WriteAttributeString("Name",           name);}
      writer.WriteAttributeString("ShowLegend",          System.Xml.XmlConvert.ToString(bShowLegend));
      // ShowCaption and ShowSubCaption are written only when false; a missing attribute leaves the
      // initial value true on load.
      if (!bShowCaption) {writer.WriteAttributeString("ShowCaption",  System.Xml.XmlConvert.ToString(bShowCaption));}
      if (!bShowSubCaption) {writer.WriteAttributeString("ShowSubCaption",  System.Xml.XmlConvert.ToString(bShowSubCaption));}
      // An exact comparison: a width of 1 is omitted and 1.5 is written as "1.5".
      if (itemBorderWidth != 1) {writer.WriteAttributeString("ItemBorderWidth", System.Xml.XmlConvert.ToString(itemBorderWidth));}
      if (laneBorderColor != System.Drawing.Color.Transparent) {writer.WriteAttributeString("LaneBorderColor", AlfaCore.AlfaColorTranslator.ToHtml(laneBorderColor));}
      if (captionBackColor != System.Drawing.Color.White) {writer.WriteAttributeString("CaptionBackColor", AlfaCore.AlfaColorTranslator.ToHtml(captionBackColor));}
      writer.WriteAttributeString("ShowClassIcon",       System.Xml.XmlConvert.ToString(bShowClassIcon));
      writer.WriteAttributeString("ShowIndicator",       System.Xml.XmlConvert.ToString(bShowIndicator));
      writer.WriteAttributeString("ShowMultipleIndicators",  System.Xml.XmlConvert.ToString(bShowMultipleIndicators));
      writer.WriteAttributeString("FillPolicy",          fillPolicy.ToString());

      // Lanes are written first, then color rules, then indicator rules, each in list order.
      for (int i = 0; i < lanes.Count; i++)
      {
        ((LaneDef)lanes[i]).WriteXml(writer);
      }

      for (int i = 0; i < colorRules.Count; i++)
      {
        ((ReportColorRule)colorRules[i]).WriteXml(writer);
      }

      for (int i = 0; i < indicatorRules.Count; i++)
      {
        ((ReportIndicatorRule)indicatorRules[i]).WriteXml(writer);
      }

      // Caption styles are written only when TextAttributes.IsNullOrEquals returns false against
      // the shared default.
      if (!TextAttributes.IsNullOrEquals(captionAttr, DefCaptionAttr))
      {
        captionAttr.WriteXml(writer, "CaptionAttr");
      }

      if (!TextAttributes.IsNullOrEquals(subCaptionAttr, DefSubCaptionAttr))
      {
        subCaptionAttr.WriteXml(writer, "SubCaptionAttr");
      }
      
      writer.WriteEndElement();
    }

    /// <summary>
    /// Returns the report's own style, or otherwise the shared default object without creating a
    /// copy.
    /// </summary>
    public TextAttributes GetCaptionAttr()
    {
      if (captionAttr != null) {return captionAttr;}
      return LaneReportDef.DefCaptionAttr;
    }

    public TextAttributes GetSubCaptionAttr()
    {
      if (subCaptionAttr != null) {return subCaptionAttr;}
      return LaneReportDef.DefSubCaptionAttr;
    }
  }
}

/*
 * Defines the node part of a lane: item alignment, spacing, height, padding, icon and indicator
 * flags on top of SubLaneDef. It serializes them as attributes of a SubLaneNodeDef element with
 * nested Query and TextAttributes children. Unlike the link part, every node-specific attribute is
 * written regardless of its value, and reading falls back to the current value when parsing fails.
 */
using System;
using System.Security.Cryptography;
using System.Collections.Concurrent;

using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
  public class SubLaneNodeDef: SubLaneDef, IAlfaXmlSerializable
  {
    public const string      XMLTAG = "SubLaneNodeDef";
    public string XmlElementTag { get {return XMLTAG;} }

    protected VerticalAlignment alignment;
    /// <summary>
    /// Initial spacing is 2 and item height is 10; ReadXml keeps these when the attributes are
    /// missing or not valid integers.
    /// </summary>
    protected int               itemSpacing = 2;
    /// <summary>
    /// Used as four edge widths rather than a box: FromLTRB(2, 2, 2, 2) gives Left, Top, Right and
    /// Bottom of 2 each, with a width and height of 0.
    /// </summary>
    protected System.Drawing.Rectangle itemPadding = System.Drawing.Rectangle.FromLTRB(2, 2, 2, 2);
    protected int                      itemHeight = 10;
    protected bool        bShowClassIcon    = true;
    protected bool        bShowIndicator    = true;
    protected bool        bShowMultipleIndicators = false;
    /// <summary>
    /// Starts at the enum's zero value until set or read.
    /// </summary>
    protected IndicatorFillPolicy fillPolicy;


    public SubLaneNodeDef()
    {
    }


    public VerticalAlignment Alignment
    {
      get{return alignment;}
      set{alignment = value;}
    }

    public int ItemSpacing
    {
      get{return itemSpacing;}
      set{itemSpacing = value;}
    }

    public int ItemHeight
    {
      get{return itemHeight;}
      set{itemHeight = value;}
    }

    public System.Drawing.Rectangle ItemPadding
    {
      get{return itemPadding;}
      set{itemPadding = value;}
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

    /// <summary>
    /// A new MarginsDesign is built on every get, bound to this object and the property name
    /// "ItemPadding".
    /// </summary>
    public MarginsDesign ItemPaddingDesign
    {
      get{return new MarginsDesign(this, "ItemPadding");}
    }

    /// <summary>
    /// The base fields are always copied; the node-only fields are copied only when the source is
    /// also a SubLaneNodeDef.
    /// </summary>
    public override void Set(SubLaneDef aDef)
    {
      base.Set(aDef);

      if (aDef is SubLaneNodeDef)
      {
        var def = (SubLaneNodeDef)aDef; 

        alignment           = def.alignment;
        itemSpacing         = def.itemSpacing;
        itemPadding         = def.itemPadding;
        itemHeight          = def.itemHeight;
        bShowClassIcon      = def.bShowClassIcon;
        bShowIndicator      = def.bShowIndicator;
        bShowMultipleIndicators = def.bShowMultipleIndicators;
        fillPolicy          = def.fillPolicy;
      }
    }

    protected override void ReadAttribute(System.Xml.XmlReader reader)
    {
      base.ReadAttribute(reader);
      
      switch (reader.Name)
      {
        case "Alignment":         
          // An unknown name or a numeric string out of range for Enum.Parse throws; the exception
          // is swallowed and the alignment is kept.
          try {alignment          = (VerticalAlignment             )Enum.Parse(typeof(VerticalAlignment             ), reader.Value);} catch {} 
          break;
        case "ItemSpacing":         
          // XmlConvert.ToInt32 throws on text such as "abc" or on values beyond the Int32 range,
          // so ItemSpacing="abc" leaves the spacing at its current value, 2 for a new object.
          try {itemSpacing        = System.Xml.XmlConvert.ToInt32  (reader.Value);} catch {} 
          break;
        case "ItemPadding":         
          // No try block here; ParseEdgeRectangle receives the same 2-2-2-2 rectangle as the field
          // initializer as its second argument.
          itemPadding         = AttributeManager.ParseEdgeRectangle(reader.Value, System.Drawing.Rectangle.FromLTRB(2, 2, 2, 2)); 
          break;
        case "ItemHeight":         
          try {itemHeight         = System.Xml.XmlConvert.ToInt32  (reader.Value);} catch {} 
          break;
        case "ShowClassIcon":     
          try {bShowClassIcon     = System.Xml.XmlConvert.ToBoolean(reader.Value);} catch {}
          break;
        case "ShowIndicator":     
          try {bShowIndicator     = System.Xml.XmlConvert.ToBoolean(reader.Value);} catch {}
          break;
        case "ShowMultipleIndicators":     
          try {bShowMultipleIndicators = System.Xml.XmlConvert.ToBoolean(reader.Value);} catch {}
          break;
        case "FillPolicy":
          try {fillPolicy       = (IndicatorFillPolicy)Enum.Parse(typeof(IndicatorFillPolicy), reader.Value);} catch {} 
          break;
      }
    }

    protected override void WriteAttributes(AlfaXmlWriter writer)
    {
      base.WriteAttributes(writer);
      writer.WriteAttributeString("Alignment",     alignment.ToString());                      
      writer.WriteAttributeString("ItemSpacing",   System.Xml.XmlConvert.ToString(itemSpacing));
      // Written as "Left, Top, Right, Bottom", so the initial padding becomes "2, 2, 2, 2", the
      // form passed back to ParseEdgeRectangle on load.
      writer.WriteAttributeString("ItemPadding",   System.Xml.XmlConvert.ToString(itemPadding.Left) + ", " + System.Xml.XmlConvert.ToString(itemPadding.Top) + ", " + System.Xml.XmlConvert.ToString(itemPadding.Right) + ", " + System.Xml.XmlConvert.ToString(itemPadding.Bottom));
      writer.WriteAttributeString("ItemHeight",    System.Xml.XmlConvert.ToString(itemHeight));
      writer.WriteAttributeString("ShowClassIcon", System.Xml.XmlConvert.ToString(bShowClassIcon));
      writer.WriteAttributeString("ShowIndicator", System.Xml.XmlConvert.ToString(bShowIndicator));
      writer.WriteAttributeString("ShowMultipleIndicators", System.Xml.XmlConvert.ToString(bShowMultipleIndicators));
      writer.WriteAttributeString("FillPolicy",    fillPolicy.ToString());                     
    }

    /// <summary>
    /// Attributes go through the overridable ReadAttribute, then Query children are appended and a
    /// TextAttributes child replaces the item style.
    /// </summary>
    public void ReadXml(System.Xml.XmlReader reader)
    {
      for(int i = 0; i < reader.AttributeCount; i++)
      {
        reader.MoveToAttribute(i);
        ReadAttribute(reader);
      }

      reader.MoveToElement();

      if (!reader.IsEmptyElement)
      while(reader.Read())
      {
        switch(reader.NodeType)
        {
          case System.Xml.XmlNodeType.Element:
            if (reader.Name == "Query")
            {
              ReportQueryDef query = new ReportQueryDef();
              query.ReadXml(reader);

              queries.Add(query);
            }

            if (reader.Name == "TextAttributes")
            {
              itemTextAttr = new TextAttributes();
              // Defaults are copied first so that only the attributes present in the XML differ
              // from DefTextAttr.
              itemTextAttr.Set(DefTextAttr);
              itemTextAttr.ReadXml(reader);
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

      WriteAttributes(writer);     
    
      for (int i = 0; i < queries.Count; i++)
      {
        queries[i].WriteXml(writer);
      }

      // Omitted when IsNullOrEquals returns true for the style against DefTextAttr.
      if (!TextAttributes.IsNullOrEquals(itemTextAttr, DefTextAttr))
      {
        itemTextAttr.WriteXml(writer);
      }


      writer.WriteEndElement();
    }

    public override string ToString()
    {
      // The translated word for "Node", with the caption in parentheses when it is not empty, for
      // example "Node (Servers)".
      string res = SolTr.Translate("Node");

      if (caption != "")
      {
        res = res + " (" + caption + ")";
      }

      return res;
    }
  }
}

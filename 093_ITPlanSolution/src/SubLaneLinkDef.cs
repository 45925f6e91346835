/*
 * Defines the link part of a lane. It adds source and target column names plus Reverse and
 * ShowLabel flags to what SubLaneDef provides, and serializes everything as a SubLaneLinkDef
 * element with nested Query and TextAttributes children.
 */
using System.Security.Cryptography;
using System.Collections.Concurrent;

using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
  public class SubLaneLinkDef: SubLaneDef, IAlfaXmlSerializable
  {
    public const string      XMLTAG = "SubLaneLinkDef";
    public string XmlElementTag { get {return XMLTAG;} }

    protected bool   bReverse;
    protected bool   bShowLabel           = true;
    protected string fromColumn           = "";
    protected string toColumn             = "";

    public SubLaneLinkDef()
    {
    }

    public string FromColumn
    {
      get{return fromColumn;}
      set{fromColumn = value;}
    }

    public string ToColumn
    {
      get{return toColumn;}
      set{toColumn = value;}
    }

    public bool Reverse
    {
      get{return bReverse;}
      set{bReverse = value;}
    }

    public bool ShowLabel
    {
      get{return bShowLabel;}
      set{bShowLabel = value;}
    }

    /// <summary>
    /// The base fields are always copied; the link-only fields are copied only when the source is
    /// also a SubLaneLinkDef, so copying from a node definition leaves them unchanged.
    /// </summary>
    public override void Set(SubLaneDef aDef)
    {
      base.Set(aDef);

      if (aDef is SubLaneLinkDef)
      {
        var def = (SubLaneLinkDef)aDef;
        
        fromColumn            = def.fromColumn;
        toColumn              = def.toColumn;
        bReverse              = def.bReverse;
        bShowLabel            = def.bShowLabel;
      }
    }

    /// <summary>
    /// The base class sees every attribute first, then the link-specific names are matched; any
    /// name unknown to both is ignored.
    /// </summary>
    protected override void ReadAttribute(System.Xml.XmlReader reader)
    {
      base.ReadAttribute(reader);

      switch (reader.Name)
      {
        case "FromColumn":     
          fromColumn = reader.Value;                       
          break;
        case "ToColumn":     
          toColumn = reader.Value;                       
          break;
        case "Reverse":     
          try {bReverse = System.Xml.XmlConvert.ToBoolean(reader.Value);} catch {}
          break;
        case "ShowLabel":
          try {bShowLabel = System.Xml.XmlConvert.ToBoolean(reader.Value);} catch {}
          break;
      }
    }

    protected override void WriteAttributes(AlfaXmlWriter writer)
    {
      base.WriteAttributes(writer);
      // FromColumn and ToColumn are omitted when empty, which matches their initial values, while
      // Reverse and ShowLabel are always written.
      if (!string.IsNullOrEmpty(fromColumn)) {writer.WriteAttributeString("FromColumn",       fromColumn);}
      if (!string.IsNullOrEmpty(toColumn))   {writer.WriteAttributeString("ToColumn",         toColumn);}
      writer.WriteAttributeString("Reverse",       System.Xml.XmlConvert.ToString(bReverse));                      
      writer.WriteAttributeString("ShowLabel",     System.Xml.XmlConvert.ToString(bShowLabel));
    }

    /// <summary>
    /// Each attribute passes through the overridable ReadAttribute, so base and link fields are
    /// read in a single pass.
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
              // Each Query child is appended, so reading into a definition that already has
              // queries adds to them.
              ReportQueryDef query = new ReportQueryDef();
              query.ReadXml(reader);

              queries.Add(query);
            }

            if (reader.Name == "TextAttributes")
            {
              itemTextAttr = new TextAttributes();
              // Defaults are copied before ReadXml, so attributes missing from the XML keep the
              // default style.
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

      // The text style is written only when IsNullOrEquals returns false against DefTextAttr.
      if (!TextAttributes.IsNullOrEquals(itemTextAttr, DefTextAttr))
      {
        itemTextAttr.WriteXml(writer);
      }

      writer.WriteEndElement();
    }

    public override string ToString()
    {
      // The translated word for "Link", followed by the caption in parentheses when it is not
      // empty.
      string res = SolTr.Translate("Link");

      if (caption != "")
      {
        res = res + " (" + caption + ")";
      }

      return res;
    }
  }
}

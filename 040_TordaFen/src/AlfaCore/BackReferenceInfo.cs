/*
 * Holds a class name, property name, caption and display settings, and moves them to and from XML
 * as one element of attributes. BackReferenceInfoArray keeps a list of these inside its own
 * element. To read, it creates a fresh BackReferenceInfo for each matching child element and lets
 * that entry parse itself. To write, it asks each entry to write itself in list order. Design-time
 * properties give an editor an access right as text and the group list.
 */
using QuanoLix;
using QuanoLix.Utilities;
using Newtonsoft.Json;
using System;
using System.Xml;

namespace AlfaCore
{
  public class BackReferenceInfo : IAlfaXmlSerializable, IAlfaDesignLightInfo
  {
    [JsonIgnore]
    public const string XMLTAG = "BackReferenceInfo";
    [JsonIgnore]
    public string XmlElementTag => XMLTAG;
    public  string ClassName = "";
    public string PropName { get; set; } = "";
    public string Caption { get; set; } = "";
    public PropAccessRight? AccessRight { get; set; }
    public QuanoLix.AlfaStrArray Group { get; set; } = new QuanoLix.AlfaStrArray();
    public QuanoLix.AlfaAccessibility Accessibility { get; set; }
    public Visibility Visibility { get; set; }

    public BackReferenceInfo() { }
    public BackReferenceInfo(BackReferenceInfo srcObj)
    {
      Set(srcObj);
    }
    /// <summary>
    /// Copies the serializable state through XmlSerializableUtils.Copy under this element tag, then
    /// assigns ClassName, which is a public field rather than a property, directly.
    /// </summary>
    public void Set(BackReferenceInfo srcObj)
    {
      XmlSerializableUtils.Copy(srcObj, XMLTAG, this);
      this.ClassName = srcObj.ClassName;
    }

    public override string ToString()
    {
      // Builds text of the form "Class:Order Property:Customer" before translation, with both
      // labels passed through Tr.Translate.
      return Tr.Translate("Class") + ":" + ClassName + " " + Tr.Translate("Property") + ":" + PropName;
    }
    /// <summary>
    /// Takes every value from attributes of the current element. Accessibility and Visibility
    /// arrive as strings and are parsed by their utility classes, matching the ToString text that
    /// WriteXml stores.
    /// </summary>
    virtual public void ReadXml(XmlReader reader)
    {
      this.ClassName = XmlSerializableUtils.GetStringValue(reader, "ClassName");
      this.PropName  = XmlSerializableUtils.GetStringValue(reader, "PropName");
      this.Caption   = XmlSerializableUtils.GetStringValue(reader, "Caption");
      this.AccessRight = XmlSerializableUtils.GetNullableEnum<PropAccessRight>(reader, "AccessRight");
      string accessibility = XmlSerializableUtils.GetStringValue(reader, "Accessibility");
      Accessibility = AccessibilityUtils.Parse(accessibility);
      string visibility = XmlSerializableUtils.GetStringValue(reader, "Visibility");
      Visibility = VisibilityUtils.Parse(visibility);
      this.Group = XmlSerializableUtils.GetStrArray(reader, "Group");
    }

    virtual public void WriteXml(AlfaXmlWriter xmlWriter)
    {
      xmlWriter.WriteStartElement(XMLTAG);
      xmlWriter.WriteAttributeString("ClassName", ClassName);
      xmlWriter.WriteAttributeString("PropName" , PropName);
      xmlWriter.WriteAttributeString("Caption"  , Caption);
      // The access right is written only when it has a value, so an unset right leaves no
      // attribute at all.
      if (AccessRight.HasValue)
        XmlSerializableUtils.WriteEnum(xmlWriter, "AccessRight", AccessRight);
      xmlWriter.WriteAttributeString("Accessibility", Accessibility.ToString());
      xmlWriter.WriteAttributeString("Visibility", Visibility.ToString());
      XmlSerializableUtils.WriteStrArray(xmlWriter, "Group", Group);
      xmlWriter.WriteEndElement();
    }

    #region Design Logic
    [JsonIgnore]
    public string AccessRight_DesignTime
    {
      get
      {
        // An unset right shows as an empty string in the editor.
        if (!AccessRight.HasValue)
          return string.Empty;
        return AccessRight.ToString();
      }
      set
      {
        PropAccessRight ar;
        // Any text that fails to parse, including the empty string the getter returns for an unset
        // right, sets AccessRight back to null. Enum.TryParse also accepts numeric text.
        if (Enum.TryParse(value, out ar))
          AccessRight = ar;
        else
          AccessRight = null;
      }
    }
    [JsonIgnore]
    public AlfaStrArray Group_DesignTime { get => Group; set => Group = value; }
    #endregion
  }
  public class BackReferenceInfoArray : System.Collections.Generic.List<BackReferenceInfo>, IAlfaXmlSerializable
  {
    [JsonIgnore]
    public const string XMLTAG = "BackReferenceInfoArray";
    [JsonIgnore]
    public string XmlElementTag => XMLTAG;

    public BackReferenceInfoArray() { }

    /// <summary>
    /// Walks forward node by node and turns each BackReferenceInfo element into a new entry. It
    /// stops at the first end element it meets, and other nodes are passed over.
    /// </summary>
    virtual public void ReadXml(XmlReader reader)
    {
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element && reader.Name == BackReferenceInfo.XMLTAG)
        {
          BackReferenceInfo backRefInfo = new BackReferenceInfo();
          backRefInfo.ReadXml(reader);
          Add(backRefInfo);
        }
        else if (reader.NodeType == XmlNodeType.EndElement)
          break;
      }
    }

    virtual public void WriteXml(AlfaXmlWriter xmlWriter)
    {
      xmlWriter.WriteStartElement(XMLTAG);
      // Each entry writes its own child element in list order, so reading back gives the same
      // order.
      this.ForEach((info)=> info.WriteXml(xmlWriter) );
      xmlWriter.WriteEndElement();
    }
  }
}

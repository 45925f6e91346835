/*
 * Describes a global filter parameter: its names, value type and subtype, control type, range,
 * query, selector, accessibility and visibility. It is stored as one XML element whose settings
 * are attributes and whose technical info is a child element. WriteXml writes the same attribute
 * names that ReadXml reads, so a written element reads back into the same values. Parameters sort
 * by Name.
 */
using System;
using System.Xml;
using QuanoLix;

namespace AlfaCore.GlobalFilterParams;

[Serializable]
public class GlobalFilterParameter : IAlfaDesignLightInfo, IIxviDexInfo, IAlfaXmlSerializable, IDefAttributes, IComparable, IComparable<GlobalFilterParameter>
{
    public string XmlElementTag => "GlobalFilterParameter";

    public bool Changed { get; set; }
    public bool CachedDef { get; set; }

    public AlfaReference Reference { get; set; } = AlfaReference.Empty;

    public string Name { get; set; } = string.Empty;

    public string parameterName { get; set; } = string.Empty;

    public AlfaValueType valueType { get; set; }
    public string valueSubType { get; set; } = string.Empty;

    public string controlType { get; set; } = string.Empty;

    public string range { get; set; } = string.Empty;

    public string query { get; set; } = string.Empty;

    public string selector { get; set; } = string.Empty;

    public AlfaAccessibility Accessibility { get; set; } = AlfaAccessibility.Variable;

    public Visibility Visibility { get; set; }

    public IxviDexInfo TechInfo { get; set; } = new IxviDexInfo(false, true);

    public void ReadXml(XmlReader xmlReader)
    {
        // All attributes are read from the current element before the reader moves on to any
        // child.
        Name = XmlSerializableUtils.GetStringValue(xmlReader, "Name");
        parameterName = XmlSerializableUtils.GetStringValue(xmlReader, "parameterName");
        var tmpTypeVal = XmlSerializableUtils.GetStringValue(xmlReader, "valueType");
        // A missing or unparsable valueType becomes AlfaValueType.Unknown instead of throwing.
        if (!Enum.TryParse(tmpTypeVal, out AlfaValueType tmpValType))
        {
            valueType = AlfaValueType.Unknown;
        }
        else
        {
            valueType = tmpValType;
        }
        valueSubType = XmlSerializableUtils.GetStringValue(xmlReader, "valueSubType");
        controlType = XmlSerializableUtils.GetStringValue(xmlReader, "controlType");
        range = XmlSerializableUtils.GetStringValue(xmlReader, "range");
        query = XmlSerializableUtils.GetStringValue(xmlReader, "query");
        selector = XmlSerializableUtils.GetStringValue(xmlReader, "selector");
        // Accessibility and Visibility are read with GetAttribute and handed to their own parse
        // helpers.
        Accessibility = AccessibilityUtils.Parse(xmlReader.GetAttribute("Accessibility"));
        Visibility = VisibilityUtils.Parse(xmlReader.GetAttribute("Visibility"));

        // A self-closing element has no children, and reading further would move into the next
        // sibling.
        if (xmlReader.IsEmptyElement) return;

        // Only a child element named IxviDexInfo.XMLTAG is passed to TechInfo. Other child
        // elements are skipped, and the first end element this loop sees ends the read.
        while (xmlReader.Read())
        {
            switch (xmlReader.NodeType)
            {
                case XmlNodeType.Element:
                    if (xmlReader.Name.Equals(IxviDexInfo.XMLTAG)) TechInfo.ReadXml(xmlReader);
                    break;
                case XmlNodeType.EndElement:
                    return;
            }
        }
    }

    /// <summary>
    /// Everything except TechInfo goes out as attributes, so the reader can take them all before
    /// reaching the TechInfo child.
    /// </summary>
    public void WriteXml(AlfaXmlWriter xmlWriter)
    {
        xmlWriter.WriteStartElement(XmlElementTag);
        xmlWriter.WriteAttributeString("Name", Name);
        xmlWriter.WriteAttributeString("parameterName", parameterName);
        xmlWriter.WriteAttributeString("valueType", valueType.ToString());
        xmlWriter.WriteAttributeString("valueSubType", valueSubType);
        xmlWriter.WriteAttributeString("controlType", controlType);
        xmlWriter.WriteAttributeString("range", range);
        xmlWriter.WriteAttributeString("query", query);
        xmlWriter.WriteAttributeString("selector", selector);
        xmlWriter.WriteAttributeString("Accessibility", Accessibility.ToString());
        xmlWriter.WriteAttributeString("Visibility", Visibility.ToString());

        // TechInfo is written inside this element, which is where ReadXml looks for it.
        TechInfo.WriteXml(xmlWriter);

        xmlWriter.WriteEndElement();
    }

    public int CompareTo(GlobalFilterParameter other)
    {
        // string.CompareTo compares using the current culture, so the sort order of Name can
        // depend on culture settings.
        return Name.CompareTo(other.Name);
    }

    /// <summary>
    /// A string argument is compared directly against Name. Any other argument is cast to
    /// GlobalFilterParameter and compared in the same order as the typed overload.
    /// </summary>
    public int CompareTo(object obj)
    {
        return obj is string
            ? Name.CompareTo(obj)
            : Name.CompareTo(((GlobalFilterParameter)obj).Name);
    }
}

/*
 * Two XML-serializable types for stored filter values. GlobalFilterParameterUserData owns a list
 * of GlobalFilterParameterData items and writes each item as a child element inside its own
 * element. Each item stores a parameter's name, its text value and its type as attributes, plus an
 * optional typed AlfaValue child. MergeParameters fills in entries from another list without
 * overwriting names this object already holds.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using QuanoLix;

namespace AlfaCore.GlobalFilterParams;

[Serializable]
public class GlobalFilterParameterUserData : IAlfaXmlSerializable
{
    public string XmlElementTag => "GlobalFilterParameterUserData";

    public AlfaReference anUserReference { get; set; }

    public List<GlobalFilterParameterData> parametersData { get; set; }

    /// <summary>
    /// The list is serialized to a UTF-8 XML string again on every read of this property.
    /// </summary>
    public string parametersSerialized => XmlSerializableUtils.SerializeToXml(parametersData, System.Text.Encoding.UTF8);

    public void MergeParameters(List<GlobalFilterParameterData> existingParametersData)
    {
        // parametersData must already be set. Names are matched ignoring case. For example, if
        // this object holds "Region" and the other list has "region" and "Year", only "Year" is
        // added, and this object's own entries win.
        existingParametersData.ForEach(item =>
        {
            var existingParameter = parametersData.Find(src => string.Equals(item.ParamName, src.ParamName, StringComparison.OrdinalIgnoreCase));

            if (existingParameter != null)
                return;

            parametersData.Add(item);
        });
    }

    public void ReadXml(XmlReader xmlReader)
    {
        // A self-closing element leaves parametersData as it was, which may be null.
        if (xmlReader.IsEmptyElement) return;
        while (xmlReader.Read())
        {
            switch (xmlReader.NodeType)
            {
                case XmlNodeType.Element:
                    {
                        // A fresh item is created here only to compare its element tag. Elements
                        // with other names are skipped.
                        var itm = new GlobalFilterParameterData();
                        if (xmlReader.Name == itm.XmlElementTag)
                        {
                            itm.ReadXml(xmlReader);
                            // The list is created on the first matching child, so an element with
                            // no matching items keeps the earlier list.
                            parametersData ??= new List<GlobalFilterParameterData>();

                            parametersData.Add(itm);
                        }
                        break;
                    }
                // Only this object's own end tag stops the loop, so end tags inside the items do
                // not cut the read short.
                case XmlNodeType.EndElement when xmlReader.Name == XmlElementTag:
                    return;
            }
        }
    }

    public void WriteXml(AlfaXmlWriter xmlWriter)
    {
        xmlWriter.WriteStartElement(XmlElementTag);
        // parametersData must be set, or this call throws.
        parametersData.ForEach(item => { item.WriteXml(xmlWriter); });
        xmlWriter.WriteEndElement();
    }
}

[Serializable]
public class GlobalFilterParameterData : IAlfaXmlSerializable
{
    public string XmlElementTag => "GlobalFilterParameterData";

    public string ParamName { get; set; }
    public string ParamValue { get; set; }
    public AlfaValue CurrentValue { get; set; }
    public AlfaValueType ParamType { get; set; }


    public void ReadXml(XmlReader xmlReader)
    {
        ParamName = XmlSerializableUtils.GetStringValue(xmlReader, "ParamName");
        ParamValue = XmlSerializableUtils.GetStringValue(xmlReader, "ParamValue");
        // A missing or unparsable ParamType becomes AlfaValueType.Unknown.
        var paramTypeAttributeValue = XmlSerializableUtils.GetStringValue(xmlReader, "ParamType");
        if (!Enum.TryParse(paramTypeAttributeValue, out AlfaValueType paramType))
        {
            ParamType = AlfaValueType.Unknown;
        }
        else
        {
            ParamType = paramType;
        }

        // This tests the local out value, which is the enum's zero value when parsing failed. When
        // the type is Unknown no child is read, and the reader stays on this element.
        if (paramType != AlfaValueType.Unknown)
        {
            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        // A fresh value of ParamType is made for each element reached, before its
                        // name is checked. Only an AlfaValue element is filled from its datum, and
                        // reading then stops.
                        CurrentValue = AlfaValue.MakeValue(ParamType);
                        if (xmlReader.Name == AlfaValue.XmlElementTag)
                        {
                            CurrentValue.ReadXmlDatum(xmlReader);
                            return;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        {
                            // Reading stops at the end of an AlfaValue element or of this element,
                            // whichever comes first.
                            if (xmlReader.Name == AlfaValue.XmlElementTag ||
                                xmlReader.Name == XmlElementTag) return;
                            break;
                        }
                }
            }
        }
    }

    public void WriteXml(AlfaXmlWriter xmlWriter)
    {
        xmlWriter.WriteStartElement(XmlElementTag);
        xmlWriter.WriteAttributeString("ParamName", ParamName);
        xmlWriter.WriteAttributeString("ParamValue", ParamValue);
        xmlWriter.WriteAttributeString("ParamType", ParamType.ToString());
        // The value child is written only when CurrentValue is set. Without it, the element
        // carries only the three attributes.
        CurrentValue?.WriteXml(xmlWriter);
        xmlWriter.WriteEndElement();
    }
}

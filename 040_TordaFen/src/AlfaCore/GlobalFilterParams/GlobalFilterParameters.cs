/*
 * Serializable settings holding a default parameter-name prefix of "@SAG_" and a custom prefix,
 * stored in XML attributes of the same names, with parameter names built from the default prefix.
 */
using QuanoLix;
using System;
using System.Xml;

namespace AlfaCore.GlobalFilterParams;

[Serializable]
public class GlobalFilterParameters : IAlfaDesignLightInfo, IIxviDexInfo
{
    public Visibility Visibility { get; set; }

    public string defaultPrefix { get; set; } = "@SAG_";

    public string customPrefix { get; set; } = string.Empty;

    public AlfaAccessibility Accessibility { get; set; } = AlfaAccessibility.Public;

    public IxviDexInfo TechInfo { get; set; } = new IxviDexInfo(true, true);
    public string GetParameterName(string sName)
    {
        // With the default prefix, "Region" becomes "@SAG_Region".
        return this.defaultPrefix + sName;
    }
    public void ReadXmlAttributes(XmlReader xmlReader)
    {
        this.defaultPrefix = XmlSerializableUtils.GetStringValue(xmlReader, "defaultPrefix");
        this.customPrefix = XmlSerializableUtils.GetStringValue(xmlReader, "customPrefix");
    }

    public void WriteXmlAttributes(AlfaXmlWriter xmlWriter)
    {
        xmlWriter.WriteAttributeString("defaultPrefix", this.defaultPrefix);
        xmlWriter.WriteAttributeString("customPrefix", this.customPrefix);
    }
}

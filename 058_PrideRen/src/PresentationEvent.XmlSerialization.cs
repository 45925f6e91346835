using System;
using System.Xml;
using QuanoLix;
using AlfaCore;

namespace PrideRen;

/// <summary>
/// The XML form of an event: the response carries it to the client as an "event" element and
/// the client posts the same element back with its next request.
/// </summary>
public partial class PresentationEvent
{
    /// <summary>1 when the event opens its target in a new browser tab.</summary>
    public int NewTab { get; set; }

    /// <summary>
    /// Writes the event as an element named aTagName under aParent of aXml: its type, subtypes,
    /// sender, button, context, result, references, tab and sub-session as attributes, and its
    /// XML attributes as further attributes. ReadFromXmlElement reads the element back.
    /// </summary>
    public XmlElement CreateXmlElement(XmlDocument aXml, XmlElement aParent, string aTagName)
    {
        XmlElement element = aXml.CreateElement(aTagName);
        if (xmlAttributes != null)
        {
            foreach (string key in xmlAttributes.AllKeys)
            {
                if (!string.IsNullOrEmpty(key))
                    element.SetAttribute(key, xmlAttributes[key]);
            }
        }
        element.SetAttribute("type", type.ToString());
        element.SetAttribute("subType", subType.ToString());
        element.SetAttribute("baseType", baseType.ToString());
        element.SetAttribute("baseSubType", baseSubType.ToString());
        element.SetAttribute("nextType", nextType.ToString());
        element.SetAttribute("nextSubType", nextSubType.ToString());
        element.SetAttribute("senderId", senderId ?? "");
        element.SetAttribute("baseSenderId", baseSenderId ?? "");
        element.SetAttribute("buttonId", buttonId ?? "");
        element.SetAttribute("context", context ?? "");
        element.SetAttribute("result", result ?? "");
        element.SetAttribute("fileExt", fileExt ?? "");
        element.SetAttribute("refs", refs != null ? refs.ToString() : "");
        element.SetAttribute("tab", NewTab.ToString());
        element.SetAttribute("subSession", subSession ?? "");
        aParent.AppendChild(element);
        return element;
    }

    /// <summary>
    /// Reads an element written by CreateXmlElement (or posted by the client in the same form):
    /// the known attributes set the matching members, the others go to XmlAttributes.
    /// </summary>
    public void ReadFromXmlElement(XmlElement anElement)
    {
        foreach (XmlAttribute attr in anElement.Attributes)
        {
            string value = attr.Value;
            switch (attr.Name)
            {
                case "type":
                    Enum.TryParse(value, out type);
                    break;
                case "subType":
                    Enum.TryParse(value, out subType);
                    break;
                case "baseType":
                    Enum.TryParse(value, out baseType);
                    break;
                case "baseSubType":
                    Enum.TryParse(value, out baseSubType);
                    break;
                case "nextType":
                    Enum.TryParse(value, out nextType);
                    break;
                case "nextSubType":
                    Enum.TryParse(value, out nextSubType);
                    break;
                case "senderId":
                    senderId = value;
                    break;
                case "baseSenderId":
                    baseSenderId = value;
                    break;
                case "buttonId":
                    buttonId = value;
                    break;
                case "context":
                    context = value;
                    break;
                case "result":
                    result = value;
                    break;
                case "fileExt":
                    fileExt = value;
                    break;
                case "refs":
                    refs = new AlfaRefArray(value);
                    break;
                case "tab":
                    int tab;
                    NewTab = int.TryParse(value, out tab) ? tab : 0;
                    break;
                case "subSession":
                    subSession = value;
                    break;
                default:
                    xmlAttributes[attr.Name] = value;
                    break;
            }
        }
    }
}

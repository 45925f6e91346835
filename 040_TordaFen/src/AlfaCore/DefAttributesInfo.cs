using System.Xml;
using QuanoLix;

namespace AlfaCore;

/// <summary>
/// Pairs a definition object with its resolved kind (one of the DefTypes names). The
/// IDefAttributes members hand on to the wrapped object, so the wrapper can stand wherever the
/// object itself is expected, and DefType saves resolving the kind again.
/// </summary>
public class DefAttributesInfo : IDefAttributes
{
    private readonly IDefAttributes defObject;
    private readonly string defType;

    public DefAttributesInfo(IDefAttributes obj, string aDefType)
    {
        defObject = obj;
        defType = aDefType;
    }

    /// <summary>
    /// The kind the object was resolved to when the wrapper was made.
    /// </summary>
    public string DefType
    {
        get { return defType; }
    }

    public string Name
    {
        get { return defObject.Name; }
        set { defObject.Name = value; }
    }

    public bool Changed
    {
        get { return defObject.Changed; }
        set { defObject.Changed = value; }
    }

    public AlfaReference Reference
    {
        get { return defObject.Reference; }
        set { defObject.Reference = value; }
    }

    public bool CachedDef
    {
        get { return defObject.CachedDef; }
        set { defObject.CachedDef = value; }
    }

    public string XmlElementTag
    {
        get { return defObject.XmlElementTag; }
    }

    public void ReadXml(XmlReader xmlReader)
    {
        defObject.ReadXml(xmlReader);
    }

    public void WriteXml(AlfaXmlWriter xmlWriter)
    {
        defObject.WriteXml(xmlWriter);
    }
}

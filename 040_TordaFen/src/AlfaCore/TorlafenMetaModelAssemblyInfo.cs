using System;
using QuanoLix;
using System.Xml;

namespace AlfaCore;

public class AlfaMetaModelAssemblyInfo
    : IDefAttributes, IAlfaXmlSerializable
{
    public const string XMLTAG = "AlfaMetaModelAssemblyInfo";
    
    public System.IO.FileInfo File;
    public byte[] Bytes;

    public string XmlElementTag => XMLTAG;

    public override bool Equals(object obj)
    {
        if(obj is string)
            return name.Equals(obj);
        if(obj is AlfaMetaModelAssemblyInfo ali)
            return name.Equals(ali.name);
        return base.Equals(obj);
    }
    public override string ToString() { return name.ToString(); }
    public override int GetHashCode() { return name.GetHashCode(); }
    public void WriteXml(AlfaXmlWriter writer)
    {
        writer.WriteStartElement(AlfaMetaModelAssemblyInfo.XMLTAG);

        writer.WriteAttributeString("Name", name);
        writer.WriteAttributeString("UseForUpdate", 
                System.Xml.XmlConvert.ToString(UseForUpdate));
        writer.WriteAttributeString("Upload", 
                System.Xml.XmlConvert.ToString(Upload));
        writer.WriteAttributeString("LastModified", 
                System.Xml.XmlConvert.ToString(LastModified, 
                        System.Xml.XmlDateTimeSerializationMode.Unspecified));
            
        writer.WriteEndElement();
    }
    public void ReadXml(XmlReader reader)
    {
        string s = reader.GetAttribute("Name");
        if(s != null)
            name = s;
            
        s = reader.GetAttribute("UseForUpdate");
        if(s != null)
            UseForUpdate = XmlConvert.ToBoolean(s);
        s = reader.GetAttribute("Upload");
        if(s != null)
            Upload = XmlConvert.ToBoolean(s);
        s = reader.GetAttribute("LastModified");
        if(s != null)
            LastModified = XmlConvert.ToDateTime(s,
                    XmlDateTimeSerializationMode.Unspecified);
    }

    private string name = "";
    public string Name
    {
        get { return name; }
        set { name = value; }
    }

    public bool     Changed { get { return false; } set { } }
    public AlfaReference    Reference { get { return AlfaReference.Empty; } set { } }
    public bool CachedDef { get { return false; } set { } }

    public DateTime LastModified = DateTime.MinValue;
    public bool UseForUpdate = true;
    public bool Upload = true;
}

public class AlfaMetaModelAssemblyInfoArray : AlfaObjectArray
{
    public new AlfaMetaModelAssemblyInfo this[int index]
    {
        get{ return (AlfaMetaModelAssemblyInfo)base[index];}
        set{ base[index] = value;}
    }
    public AlfaMetaModelAssemblyInfo this[string aName]
    {
        get
        {
            int ind = IndexOf(aName);
            if(ind>-1)
                return this[ind];
            else
                return null;
        }
    }

}

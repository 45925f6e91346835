/*
 * Base type for named model objects whose equality, hash, ordering and text form all come from
 * Name, plus a list type with name and group lookups. ReadXml and WriteXml persist an object as
 * XML. Attributes go through ReadXmlAttrs and WriteXmlAttrs, and child elements go through
 * ReadXmlElements and WriteXmlElements. ClearXmlElements runs once before the children of a
 * non-empty element are read. Subclasses supply XmlElementTag and extend the virtual hooks,
 * calling the base so the shared attributes and the IxviDexInfo child are still handled.
 */
namespace AlfaCore;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using QuanoLix;

public abstract class AEMF_Object : IExecutionObject, IComparable, IAlfaDesignLightInfo, IIxviDexInfo, IDefAttributes, IAlfaXmlSerializable, IComparable<AEMF_Object>
{
    #region  IAlfaXmlSerializable implementation

    public abstract string XmlElementTag { get; }

    public AlfaAccessibility Accessibility { get; set; }
    public Visibility Visibility { get; set; }

    protected string name = "";
    public string Name
    {
        get { return name; }
        set { name = value; }
    }

    protected string comment = "";
    public string Comment
    {
        get { return comment; }
        set { comment = value; }
    }

    protected string group = "";
    public string Group
    {
        get { return group; }
        set { group = value; }
    }

    private DefStates state = DefStates.Plan;
    public DefStates State
    {
        get { return state; }
        set { state = value; }
    }

    public bool Changed { get; set; } = false;

    public bool CachedDef { get; set; } = false;

    public AlfaReference Reference { get; set; } = AlfaReference.Empty;

    #endregion

    #region IIxviDexInfo members

    public IxviDexInfo TechInfo { get; set; } = new IxviDexInfo();

    #endregion

    public AEMF_Object()
    {
    }

    /// <summary>
    /// Accepts a string or an AEMF_Object; any other type throws on the cast. For objects the
    /// comparison matches the generic CompareTo (this against other).
    /// </summary>
    public int CompareTo(object obj)
    {
        if (obj is string)
            return Name.CompareTo(obj);

        return Name.CompareTo(((AEMF_Object)obj).Name);
    }

    /// <summary>
    /// Equal to a string with the same text as Name, or to any AEMF_Object with the same Name, even
    /// one of another subclass. This matches GetHashCode, which also hashes only Name.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj is string)
            return Name.Equals(obj);

        return obj is AEMF_Object other && other.Name.Equals(Name);
    }

    public override string ToString()
    {
        return Name.ToString();
    }

    public override int GetHashCode()
    {
        return Name.GetHashCode();
    }

    #region IAlfaXmlSerializable members

    /// <summary>
    /// Reads attributes first, then, for a non-empty element, walks its children until the first
    /// EndElement at this level, which is taken as this element's close.
    /// </summary>
    public void ReadXml(XmlReader xmlReader)
    {
        ReadXmlAttrs(xmlReader);

        // An empty element has no children and no end tag, so returning here leaves the reader on
        // it; ClearXmlElements is not called in that case.
        if (xmlReader.IsEmptyElement)
            return;

        ClearXmlElements();

        // Each child handler must consume its whole subtree, because the first EndElement this
        // loop sees ends the read; a non-empty child left unread would let its own end tag stop
        // the loop early.
        while (xmlReader.Read())
        {
            switch (xmlReader.NodeType)
            {
                case XmlNodeType.Element:
                    {
                        ReadXmlElements(xmlReader);
                        break;
                    }
                case XmlNodeType.EndElement:
                    {
                        return;
                    }
                default:
                    {
                        break;
                    }
            }
        }
    }

    protected virtual void ReadXmlAttrs(XmlReader xmlReader)
    {
        Name = xmlReader.GetStringValue("Name");
        Comment = xmlReader.GetStringValue("Comment");
        Accessibility = AccessibilityUtils.Parse(xmlReader.GetAttribute("Accessibility"));
        Visibility = VisibilityUtils.Parse(xmlReader.GetAttribute("Visibility"));
        Group = xmlReader.GetStringValue("Group");
        // A missing or unparsable State attribute falls back to Plan.
        State = xmlReader.GetEnumValue("State", out DefStates aState) ? aState : DefStates.Plan;
    }

    protected virtual void ReadXmlElements(XmlReader xmlReader)
    {
        // Subclasses that override this should call the base so IxviDexInfo is still read.
        if (xmlReader.Name == "IxviDexInfo") TechInfo.ReadXml(xmlReader);
    }

    /// <summary>
    /// Attributes are written before child elements, as XmlWriter requires, in the same order
    /// ReadXml reads them back.
    /// </summary>
    public void WriteXml(AlfaXmlWriter xmlWriter)
    {
        xmlWriter.WriteStartElement(XmlElementTag);
        WriteXmlAttrs(xmlWriter);
        WriteXmlElements(xmlWriter);
        xmlWriter.WriteEndElement();
    }
    protected virtual void WriteXmlAttrs(AlfaXmlWriter xmlWriter)
    {
        xmlWriter.WriteAttributeString("Name", Name);
        xmlWriter.WriteAttributeString("Comment", Comment);
        xmlWriter.WriteAttributeString("Accessibility", Accessibility.ToString());
        xmlWriter.WriteAttributeString("Visibility", Visibility.ToString());
        xmlWriter.WriteAttributeString("Group", Group);
        // State is written as the enum member name, e.g. Plan.
        xmlWriter.WriteAttributeString("State", State.ToString());
    }

    protected virtual void WriteXmlElements(AlfaXmlWriter xmlWriter)
    {
        TechInfo.WriteXml(xmlWriter);
    }

    protected virtual void ClearXmlElements()
    {
    }

    #endregion

    #region IComparable<AEMF_Object> members

    /// <summary>
    /// Uses the backing field, which holds the same value as Name; a null other throws.
    /// </summary>
    public int CompareTo(AEMF_Object other)
    {
        return name.CompareTo(other.Name);
    }

    #endregion
}

/// <summary>
/// List of objects with group and name helpers; every lookup compares names and groups with
/// ordinal, case-sensitive string equality.
/// </summary>
public class AEMF_ObjectArray : List<AEMF_Object>
{
    public AEMF_ObjectArray()
    {
    }

    public AEMF_ObjectArray(List<AEMF_Object> array) : base(array)
    {
    }

    /// <summary>
    /// Collects every item's Group, then drops duplicates and empty entries before sorting.
    /// </summary>
    public AlfaStrArray GetAllGroups()
    {
        AlfaStrArray strarr = new AlfaStrArray(this.Select(t => t.Group).ToArray());

        strarr.RemoveDuplications();

        strarr.RemoveAllEmptyLines();

        strarr.Sort();

        return strarr;
    }

    /// <summary>
    /// Unlike GetAllGroups, this keeps duplicate and empty names.
    /// </summary>
    public AlfaStrArray GetAllNames()
    {
        AlfaStrArray strarr = new AlfaStrArray(this.Select(t => t.Name).ToArray());

        strarr.Sort();

        return strarr;
    }

    /// <summary>
    /// Returns aName when it is free, otherwise appends _1, _2 and so on to the original aName
    /// until no item has that name. For example, with Task and Task_1 present it checks Task and
    /// Task_1, then returns Task_2. Nothing is reserved, so two calls before an Add return the same
    /// name.
    /// </summary>
    public string GetUniqueName(string aName)
    {
        string result = aName;
        int postfix = 1;
        while (Exists(t => t.Name == result))
        {
            result = aName + "_" + postfix;
            postfix++;
        }
        return result;
    }

    /// <summary>
    /// Returns a new list, but the items in it are the same objects as in this one.
    /// </summary>
    public AEMF_ObjectArray GetByGroup(string aGroup)
    {
        return new AEMF_ObjectArray(FindAll(obj => obj.Group == aGroup));
    }

    /// <summary>
    /// Returns the first item with exactly that name, or null when none matches, as List.Find does.
    /// </summary>
    public new AEMF_Object this[string aName] => Find(ev => ev.Name == aName);
}

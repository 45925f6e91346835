/*
 * Holds view-scheme customizations: report customizations (an optional view plus
 * presentation-object customizations), class customizations keyed by class name, object cockpit
 * entries and workspace entries. Each item type writes and reads itself through the base item's
 * attribute and sub-element hooks. Its readers walk the XmlReader forward until they reach their
 * own end tag (XMLTAG) and pass each recognised child element to that child type's ReadXml. The
 * array types add typed index and name lookups. The class collection is hash-backed and keyed by
 * class name, and it hands out sorted array snapshots.
 */
using QuanoLix.Utilities;

namespace QuanoLix;

/// <summary>
/// Customization of one report: all of its content lives in child elements, and it has no
/// attributes of its own.
/// </summary>
public class AlfaReportCstm : AlfaViewSchemeItem
{
    public const string XMLTAG = "AlfaReportCustomization";

    /// <summary>
    /// Stays null when no view customization was read or assigned; in that case WriteSubElementsXml
    /// writes no view element.
    /// </summary>
    private AlfaViewCstm view;
    private AlfaPresObjectCstmArray presentations = new AlfaPresObjectCstmArray();

    public AlfaReportCstm() { }

    public AlfaReportCstm(string aName)
    {
        name = aName;
    }

    public AlfaViewCstm View
    {
        get => view;
        set => view = value;
    }

    public AlfaPresObjectCstmArray Presentations
    {
        get => presentations;
        set => presentations = value;
    }

    protected override void WriteAttributesXml(AlfaXmlWriter writer)
    {
    }

    /// <summary>
    /// Writes the view element first and then the presentations in list order; the reader accepts
    /// these children in any order.
    /// </summary>
    protected override void WriteSubElementsXml(AlfaXmlWriter writer)
    {
        if (view != null)
        {
            view.WriteXml(writer);
        }
        for (var i = 0; i < presentations.Count; i++)
        {
            presentations[i].WriteXml(writer);
        }
    }

    protected override void ReadAttributesXml(System.Xml.XmlReader reader)
    {
    }

    /// <summary>
    /// Resets the view and the presentations first, so a reused instance keeps nothing from an
    /// earlier read, and an empty element leaves both cleared. Elements with other names are passed
    /// over by the next Read. If the document ends before the closing XMLTAG, the loop stops when
    /// Read returns false.
    /// </summary>
    protected override void ReadSubElementsXml(System.Xml.XmlReader reader)
    {
        view = null;
        presentations.Clear();
        if (!reader.IsEmptyElement)
        {
            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Name == XMLTAG)
                {
                    return;
                }
                if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "AlfaPresentationObjectCustomization")
                {
                    var pc = new AlfaPresObjectCstm();
                    pc.ReadXml(reader);
                    presentations.Add(pc);
                }
                else if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "AlfaViewCustomization")
                {
                    // When several view elements appear, each one replaces the previous view, so
                    // only the last one is kept.
                    view = new AlfaViewCstm();
                    view.ReadXml(reader);
                }
            }
        }
    }

    // $$$ ---   methods --------------------------------------------
    public AlfaPresObjectCstm GetPresentationObjectCustomization(string aName, bool bExactMatch)
    {
        // With bExactMatch set, aName is used directly as the presentations key. Otherwise
        // GetClassAndStereotypeName splits aName, and the lookup falls back from most to least
        // specific while it keeps getting null. For example, a split into class "A", short name
        // "B" and stereotype "S" tries "A:B:S", then "A:B", then "A".
        if (bExactMatch)
        {
            return presentations[aName];
        }
        var shortClassName = "";
        var stereotype = "";
        var className = GetClassAndStereotypeName(aName, ref shortClassName, ref stereotype);
        AlfaPresObjectCstm p = null;
        if (shortClassName != "" && stereotype != "")
        {
            p = presentations[className + ":" + shortClassName + ":" + stereotype];
        }
        // With no stereotype the first lookup is skipped; with no short class name only the bare
        // class name is tried.
        if (p == null && shortClassName != "")
        {
            p = presentations[className + ":" + shortClassName];
        }
        if (p == null)
        {
            p = presentations[className];
        }
        return p;
    }
}

/// <summary>
/// Typed view over the scheme item array; the name indexer returns null when IndexOf gives -1.
/// </summary>
public class AlfaReportCstmArray : AlfaViewSchemeItemArray
{
    public AlfaReportCstm this[int index]
    {
        get => (AlfaReportCstm)base[index];
        set => base[index] = value;
    }

    public AlfaReportCstm this[string aName]
    {
        get
        {
            var i = IndexOf(aName);
            return i != -1 ? this[i] : null;
        }
    }
}

// -------------------------------------------------------------------
[System.Serializable()]
public class AlfaClassCstm : AlfaViewSchemeItem, IAlfaXmlSerializable, System.IComparable
{
    public const string XMLTAG = "AlfaClassCustomization";
    /// <summary>
    /// Class settings text for this class. ReadAttributesXml stores "" when the attribute is
    /// missing, so after a read it is never null.
    /// </summary>
    private string classSet = "";

    public AlfaClassCstm() { }

    public AlfaClassCstm(string aClassName)
    {
        name = aClassName;
    }

    /// <summary>
    /// Clears the name and settings first, then copies srcItem's serialized state into this
    /// instance using this type's XML tag.
    /// </summary>
    public void Set(AlfaClassCstm srcItem)
    {
        Clear();
        XmlSerializableUtils.Copy(srcItem, XMLTAG, this);
    }

    /// <summary>
    /// Written as the attribute "IsExcluded" only when true; on read a missing or empty attribute
    /// gives false.
    /// </summary>
    public bool IsExcluded_1015 { get; set; }

    public string ClassSettings
    {
        get => classSet;
        set => classSet = value;
    }

    /// <summary>
    /// Accepts either a plain string (compared to the name) or another TorlafenClassCstm; any other
    /// type fails the cast and throws.
    /// </summary>
    public override bool Equals(object obj)
    {
        return obj is string str
            ? name.Equals(str)
            : ((AlfaClassCstm)obj).name.Equals(name);
    }

    /// <summary>
    /// Hashes on the name alone, to match Equals, which also compares only names.
    /// </summary>
    public override int GetHashCode()
    {
        return name.GetHashCode();
    }

    public override string ToString()
    {
        return name.ToString();
    }

    /// <summary>
    /// Resets only the name and the class settings; base.Clear is not called here.
    /// </summary>
    public override void Clear()
    {
        name = "";
        classSet = "";
    }

    public override bool IsEmpty()
    {
        return base.IsEmpty() && classSet == "";
    }

    protected override void WriteAttributesXml(AlfaXmlWriter writer)
    {
        // ClassSettings is written even when it is empty.
        writer.WriteAttributeString("ClassSettings", classSet);
        if (IsExcluded_1015)
        {
            XmlSerializableUtils.WriteBoolean(writer, "IsExcluded", IsExcluded_1015);
        }
    }

    protected override void ReadAttributesXml(System.Xml.XmlReader reader)
    {
        // GetAttribute returns null for an absent attribute, hence the fallback to "".
        classSet = reader.GetAttribute("ClassSettings");
        if (classSet == null)
        {
            classSet = "";
        }

        var isExcluded = reader.GetAttribute("IsExcluded");
        // A missing or empty IsExcluded means false.
        if (isExcluded.IsEmptyOrNull())
        {
            IsExcluded_1015 = false;
            return;
        }
        // XmlConvert.ToBoolean accepts "true", "false", "1" and "0" and throws FormatException on
        // anything else.
        IsExcluded_1015 = System.Xml.XmlConvert.ToBoolean(isExcluded);
    }

    protected override void WriteSubElementsXml(AlfaXmlWriter writer)
    {
    }

    protected override void ReadSubElementsXml(System.Xml.XmlReader reader)
    {
    }
}

public class AlfaClassCstmArray : AlfaViewSchemeItemArray
{
    public AlfaClassCstmArray()
    {
    }
    /// <summary>
    /// Used by AlfaClassCstmCollection to build arrays from its hash values.
    /// </summary>
    public AlfaClassCstmArray(System.Collections.ICollection iCollection) : base(iCollection) { }

    public AlfaClassCstm this[int index]
    {
        get => (AlfaClassCstm)base[index];
        set => base[index] = value;
    }

    /// <summary>
    /// Returns null when IndexOf finds no item with this name.
    /// </summary>
    public AlfaClassCstm this[string name]
    {
        get
        {
            var index = base.IndexOf(name);
            return index >= 0
                ? (AlfaClassCstm)base[index]
                : null;
        }
    }
}

/// <summary>
/// Class customizations keyed by class name, held in the inherited hash.
/// </summary>
[System.Serializable()]
public class AlfaClassCstmCollection : AlfaViewSchemeItemCollectionBase
{
    public AlfaClassCstm this[string aClassName]
    {
        get => (AlfaClassCstm)hash[aClassName];
        set => hash[aClassName] = value;
    }

    public void Add(AlfaClassCstm aCstm)
    {
        // Keyed by aCstm.Name, so adding a second customization with the same name replaces the
        // first.
        this[aCstm.Name] = aCstm;
    }

    public void Remove(string aClassName)
    {
        hash.Remove(aClassName);
    }

    public AlfaClassCstmArray GetAsArray()
    {
        // Copies the values into a new array and sorts it, so the result does not depend on hash
        // order; adding or removing entries in the array leaves the collection unchanged.
        var arr = new AlfaClassCstmArray(hash.Values);
        arr.Sort();
        return arr;
    }

    /// <summary>
    /// Linear scan over a snapshot of the values that returns the first item whose ClassSettings
    /// equals csName, or null. When several items match, the one returned depends on the hash's
    /// enumeration order.
    /// </summary>
    public AlfaClassCstm GetClassSettings(string csName)
    {
        foreach (AlfaClassCstm cstm in new AlfaClassCstmArray(hash.Values))
        {
            if (cstm.ClassSettings == csName)
            {
                return cstm;
            }
        }
        return null;
    }
}

// -------------------------------------------------------------------
public class AlfaObjectCockpitCstm : AlfaViewSchemeItem, IAlfaXmlSerializable
{
    public const string XMLTAG = "AlfaObjectCockpitCustomization";

    /// <summary>
    /// Filled by ReadSubElementsXml from two element kinds and written back in list order.
    /// </summary>
    private AlfaViewEntryCstmArray entries = new AlfaViewEntryCstmArray();

    public AlfaObjectCockpitCstm()
    {
    }

    public AlfaObjectCockpitCstm(string aName) : base(aName, false)
    {
    }

    public AlfaViewEntryCstmArray Entries => entries;

    protected override void ReadAttributesXml(System.Xml.XmlReader reader)
    {
    }

    protected override void WriteAttributesXml(AlfaXmlWriter writer)
    {
    }

    /// <summary>
    /// Entries are not cleared before reading, so reading into an instance that already has entries
    /// appends to them.
    /// </summary>
    protected override void ReadSubElementsXml(System.Xml.XmlReader reader)
    {
        if (!reader.IsEmptyElement)
        {
            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Name == XMLTAG)
                {
                    return;
                }
                if (reader.NodeType != System.Xml.XmlNodeType.Element)
                {
                    continue;
                }
                switch (reader.Name)
                {
                    case "AlfaViewCustomization":
                        {
                            var entry = new AlfaViewEntryCstm();
                            entry.ReadXml(reader);
                            // Elements named AlfaViewCustomization are read with the entry reader
                            // and then marked as Profile entries, which overrides any type read
                            // from the element.
                            entry.EntryType = AlfaViewEntry.Types.Profile;
                            entries.Add(entry);
                            break;
                        }
                    case "AlfaViewEntryCustomization":
                        {
                            var entry = new AlfaViewEntryCstm();
                            entry.ReadXml(reader);
                            entries.Add(entry);
                            break;
                        }
                }
            }
        }
    }

    protected override void WriteSubElementsXml(AlfaXmlWriter writer)
    {
        for (var i = 0; i < entries.Count; i++)
        {
            entries[i].WriteXml(writer);
        }
    }
}

// -------------------------------------------------------------------
public class AlfaWorkspaceCstm : AlfaViewSchemeItemExcludable
{
    public const string XMLTAG = "AlfaWorkspaceCustomization";

    /// <summary>
    /// Protected, so derived types can reach the entry list directly.
    /// </summary>
    protected AlfaViewEntryCstmArray entries = new AlfaViewEntryCstmArray();

    public AlfaWorkspaceCstm()
    {
    }

    public AlfaWorkspaceCstm(string aName)
    {
        name = aName;
    }

    /// <summary>
    /// Calls base.Clear first so the inherited state is reset along with the entries.
    /// </summary>
    public override void Clear()
    {
        base.Clear();
        entries.Clear();
    }

    public AlfaViewEntryCstmArray Entries => entries;

    /// <summary>
    /// Writes the entries as child elements in list order; attributes are left to the base type.
    /// </summary>
    protected override void WriteSubElementsXml(AlfaXmlWriter writer)
    {
        for (var i = 0; i < entries.Count; i++)
        {
            entries[i].WriteXml(writer);
        }
    }

    /// <summary>
    /// Entries are reset before reading. The loop ends at this element's end tag, and any node
    /// named TorlafenViewEntryCustomization is read as an entry.
    /// </summary>
    protected override void ReadSubElementsXml(System.Xml.XmlReader reader)
    {
        entries.Clear();

        while (reader.Read())
        {
            if (reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Name == XMLTAG)
            {
                break;
            }
            if (reader.Name != "AlfaViewEntryCustomization")
            {
                continue;
            }
            var item = new AlfaViewEntryCstm();
            item.ReadXml(reader);
            entries.Add(item);
        }
    }
}

public class AlfaWorkspaceCstmArray : AlfaViewSchemeItemArray
{
    public AlfaWorkspaceCstm this[int index]
    {
        get => (AlfaWorkspaceCstm)base[index];
        set => base[index] = value;
    }

    /// <summary>
    /// Returns null when IndexOf gives -1.
    /// </summary>
    public AlfaWorkspaceCstm this[string aName]
    {
        get
        {
            var i = IndexOf(aName);
            return i != -1 ? this[i] : null;
        }
    }
}

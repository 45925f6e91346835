/*
 * Holds one publication definition: its name, caption, culture, document type, table-of-contents
 * settings and source query, plus a tree of AlfaPublicationEntry nodes and a list of templates
 * that entries refer to by guid. The def is the root of that tree. Its Parent is null, and its
 * entry array stamps it as parent on every top-level entry, so entries can reach it through
 * TopParent. ReadXml and WriteXml round-trip the def as a Publication element with attributes, a
 * CDATA source value and child elements. PutIntoInstance stores that XML, together with the name
 * and comments, in an AlfaInstance. Equality, hashing and sorting all go by name.
 */
using System;
using System.Globalization;
using System.Xml;
using QuanoLix;

namespace AlfaCore;

public class AlfaPublicationDef : IAlfaPublicationNode, IAlfaXmlSerializable, IComparable, IAlfaDesignLightInfo, IIxviDexInfo, IDefAttributes
{
    /// <summary>
    /// Creates empty collections. The entry array gets this def as its owner, so every entry added
    /// to it gets the def as parent.
    /// </summary>
    public AlfaPublicationDef()
    {
        name = "NewPublication";
        nodes = new AlfaPublicationEntryArray(this);
        templates = new AlfaPublicationTemplateInfoArray();
    }

    /// <summary>
    /// Chains to the default constructor first, so the collections exist before the reference is
    /// set.
    /// </summary>
    public AlfaPublicationDef(AlfaReference aRefInst)
        : this()
    {
        Reference = aRefInst;
    }

    /// <summary>
    /// Number of test records, defaulting to 1. Only ReadXml raises values of zero or below back to
    /// 1; this setter accepts any value.
    /// </summary>
    public int TestDataSetSizeLimit { get; set; } = 1;

    public string Name
    {
        get
        {
            return name;
        }
        set
        {
            name = value;
        }
    }

    public string Comments
    {
        get
        {
            return comments;
        }
        set
        {
            comments = value;
        }
    }

    public int DataCulture
    {
        get
        {
            return iDataCulture;
        }
        set
        {
            iDataCulture = value;
        }
    }

    /// <summary>
    /// Converts between the stored LCID and a culture name. For example, setting "de-DE" stores
    /// 1031, and reading 1031 gives back "de-DE". Null or empty selects the invariant culture. An
    /// unknown name or LCID makes the CultureInfo constructor throw.
    /// </summary>
    public string DataCultureName
    {
        get
        {
            CultureInfo info = new CultureInfo(iDataCulture);
            return info.Name;
        }
        set
        {
            if (string.IsNullOrEmpty(value))
            {
                iDataCulture = AlfaMultiCultureManager.Invariant;
                return;
            }
            CultureInfo info = new CultureInfo(value);
            iDataCulture = info.LCID;
        }
    }

    public DocumentType DocType
    {
        get { return docType; }
        set
        {
            docType = value;
        }
    }

    private string name = string.Empty;
    private string caption = string.Empty;
    private string comments = string.Empty;

    private int iDataCulture = AlfaMultiCultureManager.Invariant;

    /// <summary>
    /// Falls back to the name when the stored caption is empty; for example, name "Sales" with
    /// caption "" reads as "Sales". CaptionRealValue below returns the stored value without this
    /// fallback.
    /// </summary>
    public string Caption
    {
        get
        {
            if (caption == "")
            {
                return name;
            }
            return caption;
        }
        set
        {
            caption = value;
        }
    }
    public string CaptionRealValue
    {
        get
        {
            return caption;
        }
        set
        {
            caption = value;
        }
    }

    public const string XMLTAG = "Publication";

    public string XmlElementTag
    {
        get { return XMLTAG; }
    }

    private AlfaPublicationEntryArray nodes;
    public AlfaPublicationEntryArray Nodes
    {
        get
        {
            return nodes;
        }
    }

    private AlfaReport.States state;
    public AlfaReport.States State
    {
        get
        {
            return state;
        }
        set
        {
            state = value;
        }
    }

    private AlfaPublicationTemplateInfoArray templates;
    public AlfaPublicationTemplateInfoArray Templates
    {
        get
        {
            return templates;
        }
    }

    private AlfaReference reference = AlfaReference.Empty;
    public AlfaReference Reference
    {
        get
        {
            return reference;
        }
        set
        {
            reference = value;
        }
    }

    private QuerySourceType queryType;
    public QuerySourceType SourceType
    {
        get
        {
            return queryType;
        }
        set
        {
            queryType = value;
        }
    }

    private string sourceValue = string.Empty;
    public string SourceValue
    {
        get
        {
            return sourceValue;
        }
        set
        {
            sourceValue = value;
        }
    }

    private IxviDexInfo techInfo = new IxviDexInfo(true, true);
    public IxviDexInfo TechInfo
    {
        get
        {
            return techInfo;
        }
        set
        {
            techInfo = value;
        }
    }

    private AlfaAccessibility accessibility = AlfaAccessibility.RW;
    public AlfaAccessibility Accessibility
    {
        get
        {
            return accessibility;
        }
        set
        {
            accessibility = value;
        }
    }

    /// <summary>
    /// Set only by ReadXml and written back by WriteXml; no property exposes it.
    /// </summary>
    private bool bPageBreaksBetweenObjects = false;

    private Visibility visibility;
    public Visibility Visibility
    {
        get
        {
            return visibility;
        }
        set
        {
            visibility = value;
        }
    }

    private string group = string.Empty;
    public string Group
    {
        get
        {
            return group;
        }
        set
        {
            group = value;
        }
    }

    private DocumentType docType = DocumentType.Word;

    private bool bInsertTOC = false;

    private bool bChanged = false;

    public bool Changed
    {
        get
        {
            return bChanged;
        }
        set
        {
            bChanged = value;
        }
    }


    private string debugArgs = string.Empty;
    public string DebugArguments
    {
        get { return debugArgs; }
        set { debugArgs = value; }
    }

    public bool InsertTOC
    {
        get
        {
            return bInsertTOC;
        }
        set
        {
            bInsertTOC = value;
        }
    }

    private AlfaBinaryExport.WordExporter.WordTOCInfo tocInfo = new AlfaBinaryExport.WordExporter.WordTOCInfo();
    public AlfaBinaryExport.WordExporter.WordTOCInfo TocInfo
    {
        get { return tocInfo; }
        set { tocInfo = value; }
    }

    /// <summary>
    /// Uses the stored caption rather than the Caption fallback, so an empty caption is collected
    /// as an empty string.
    /// </summary>
    public AlfaStrArray GetAllTranslatableStrings()
    {
        AlfaStrArray strArray = new AlfaStrArray();
        strArray.Add(caption);
        strArray.Add(comments);
        return strArray;
    }

    /// <summary>
    /// Collects every entry in depth-first pre-order, not including the def itself. The result
    /// array has no owner, so adding the entries to it leaves their parents unchanged.
    /// </summary>
    public AlfaPublicationEntryArray GetAllNodes()
    {
        AlfaPublicationEntryArray allNodes = new AlfaPublicationEntryArray(null);
        GetSubNodes(this.Nodes, allNodes);
        return allNodes;
    }

    /// <summary>
    /// Recurses into each entry's Nodes right after adding that entry, so children follow their
    /// parent. For example, A with child A1, followed by B, gives A, A1, B.
    /// </summary>
    private void GetSubNodes(AlfaPublicationEntryArray aParentEntry, AlfaPublicationEntryArray aNodesArray)
    {
        for (int i = 0; i < aParentEntry.Count; i++)
        {
            AlfaPublicationEntry item = aParentEntry[i];
            aNodesArray.Add(item);
            this.GetSubNodes(item.Nodes, aNodesArray);
        }
    }

    /// <summary>
    /// Takes the instance's reference first, then writes the name, the comments and the whole
    /// serialized definition under XMLDEF.
    /// </summary>
    public void PutIntoInstance(AlfaInstance anInst)
    {
        reference = anInst.Reference;
        anInst.PutValue("NAME", name);
        anInst.PutValue("COMMENTS", comments);

        string xml = XmlSerializableUtils.WriteXml(this);
        anInst.PutValue("XMLDEF", xml);
    }

    /// <summary>
    /// Equality is a case-insensitive name match and also accepts a plain string. GetHashCode uses
    /// the same case-insensitive name match, so two defs that are Equal hash the same.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj is string)
        {
            return name.Equals((string)obj, StringComparison.InvariantCultureIgnoreCase);
        }
        if (obj is AlfaPublicationDef)
        {
            return name.Equals(((AlfaPublicationDef)obj).name, StringComparison.InvariantCultureIgnoreCase);
        }
        return base.Equals(obj);
    }

    /// <summary>
    /// A null name hashes to 0. Otherwise the invariant case-insensitive comparer hashes the name,
    /// matching the comparison Equals uses above.
    /// </summary>
    public override int GetHashCode()
    {
        return name == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(name);
    }

    public override string ToString()
    {
        return name;
    }

    /// <summary>
    /// Stored as a byte. Word is 0, which is also the docType field's default.
    /// </summary>
    public enum DocumentType : byte
    {
        Word = 0,
        PDF = 1,
        PowerPoint = 2,
    }

    /// <summary>
    /// Csatlakoztatunk egy reader-t és a files xml nody-ból feltöltjük az objekum példányt
    /// </summary>
    public void ReadXml(System.Xml.XmlReader xmlReader)
    {
        // All attributes are read before the first Read call, because Read moves the reader off
        // the Publication element. A missing attribute leaves the current field value as it was.
        string value = null;
        value = xmlReader.GetAttribute("Name");
        if (value != null)
        {
            name = value;
        }
        value = xmlReader.GetAttribute("Caption");
        if (value != null)
        {
            caption = value;
        }
        value = xmlReader.GetAttribute("Comments");
        if (value != null)
        {
            comments = value;
        }
        value = xmlReader.GetAttribute("DataCulture");
        if (value != null)
        {
            int iCultureLCID = 0;

            // A non-numeric value keeps the previous culture.
            if (int.TryParse(value, out iCultureLCID))
            {
                iDataCulture = iCultureLCID;
            }
        }
        value = xmlReader.GetAttribute("State");
        if (value != null)
        {
            // Enum.Parse is case-sensitive here. An unknown name is logged at debug level and the
            // previous value is kept; QuerySourceType and DocumentType below work the same way.
            try
            {
                state = (AlfaReport.States)Enum.Parse(typeof(AlfaReport.States), value);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Settings, ex.Message, ex);
            }
        }
        value = xmlReader.GetAttribute("Group");
        if (value != null)
        {
            group = value;
        }
        // Only a case-insensitive match of "True" changes the flag, and only to true. "False" or
        // any other text leaves it as it was. InsertTOC below is read the same way.
        value = xmlReader.GetAttribute("PageBreakBetweenObjects");
        if (value != null)
        {
            if (value.Equals(bool.TrueString, StringComparison.InvariantCultureIgnoreCase))
            {
                bPageBreaksBetweenObjects = true;
            }
        }
        value = xmlReader.GetAttribute("QuerySourceType");
        if (value != null)
        {
            try
            {
                queryType = (QuerySourceType)Enum.Parse(typeof(QuerySourceType), value);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Settings, ex.Message, ex);
            }
        }
        value = xmlReader.GetAttribute("DebugArguments");
        if (value != null)
        {
            debugArgs = value;
        }
        value = xmlReader.GetAttribute("DocumentType");
        if (value != null)
        {
            try
            {
                docType = (DocumentType)Enum.Parse(typeof(DocumentType), value);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Settings, ex.Message, ex);
            }
        }
        value = xmlReader.GetAttribute("InsertTOC");
        if (value != null)
        {
            if (value.Equals(bool.TrueString, StringComparison.InvariantCultureIgnoreCase))
            {
                bInsertTOC = true;
            }
        }
        value = xmlReader.GetAttribute("Accessibility");
        if (value != null)
        {
            accessibility = AccessibilityUtils.Parse(value);
        }
        value = xmlReader.GetAttribute("Visibility");
        if (value != null)
        {
            visibility = VisibilityUtils.Parse(value);
        }
        value = xmlReader.GetAttribute("TestDataSetSizeLimit");
        if (value != null)
        {
            // For example, "0" or "-5" stores 1, while "abc" keeps the current limit.
            int iSize = 0;

            if (int.TryParse(value, out iSize))
            {
                this.TestDataSetSizeLimit = iSize;

                // TestDataSetSizeLimit is greater than 0 at all times, use 1 as its one record
                if (this.TestDataSetSizeLimit <= 0)
                    this.TestDataSetSizeLimit = 1; // Default value
            }
        }

        // The collections are replaced, so reading discards any entries and templates the def held
        // before.
        nodes = new AlfaPublicationEntryArray(this);
        templates = new AlfaPublicationTemplateInfoArray();
        // Child elements are dispatched by element name, so their order in the XML does not affect
        // which collection they land in.
        while (xmlReader.Read())
        {
            switch (xmlReader.NodeType)
            {
                case System.Xml.XmlNodeType.Element:
                    if (xmlReader.Name == AlfaPublicationEntry.XMLTAG)
                    {
                        AlfaPublicationEntry item = new AlfaPublicationEntry();
                        // An empty element without attributes is not passed to ReadXml.
                        if ((!xmlReader.IsEmptyElement) || xmlReader.HasAttributes)
                        {
                            item.ReadXml(xmlReader);
                        }
                        nodes.Add(item);
                    }
                    else if (xmlReader.Name == "Template")
                    {
                        AlfaPublicationTemplateInfo item = new AlfaPublicationTemplateInfo();
                        if ((!xmlReader.IsEmptyElement) || xmlReader.HasAttributes)
                        {
                            item.ReadXml(xmlReader);
                        }
                        templates.Add(item);
                    }
                    else if (xmlReader.Name == "IxviDexInfo")
                    {
                        techInfo.ReadXml(xmlReader);
                    }
                    else if (xmlReader.Name == "AlfaBinaryWordExport.TOCInfo")
                    {
                        tocInfo.ReadXml(xmlReader);
                    }
                    break;
                // The source value comes from this CDATA node. The SourceValue attribute that
                // WriteXml also writes is not read back.
                case System.Xml.XmlNodeType.CDATA:
                    value = xmlReader.Value;
                    if (value != null)
                    {
                        sourceValue = value;
                    }
                    break;
                // The first end tag that reaches this loop ends the read. Child entries consume
                // their own end tags inside their ReadXml calls.
                case System.Xml.XmlNodeType.EndElement:
                    return;
            }
        }
    }

    /// <summary>
    /// Kiirjuk az xml-be
    /// </summary>
    public void WriteXml(AlfaXmlWriter xmlWriter)
    {
        // Writes the attributes first, then the CDATA source value, the IxviDexInfo and TOC info,
        // every entry with its subtree and every template, and finally closes the element.
        // Booleans are written as "True" or "False", which ReadXml matches case-insensitively.
        xmlWriter.WriteStartElement(XMLTAG);
        xmlWriter.WriteAttributeString("Name", name);
        xmlWriter.WriteAttributeString("Caption", this.caption);
        xmlWriter.WriteAttributeString("Comments", this.comments);
        xmlWriter.WriteAttributeString("DataCulture", iDataCulture.ToString());
        xmlWriter.WriteAttributeString("State", state.ToString());
        xmlWriter.WriteAttributeString("Group", group);
        xmlWriter.WriteAttributeString("QuerySourceType", queryType.ToString());
        xmlWriter.WriteAttributeString("SourceValue", sourceValue);
        xmlWriter.WriteAttributeString("PageBreakBetweenObjects", bPageBreaksBetweenObjects.ToString());
        xmlWriter.WriteAttributeString("Accessibility", accessibility.ToString());
        xmlWriter.WriteAttributeString("Visibility", visibility.ToString());
        xmlWriter.WriteAttributeString("DebugArguments", debugArgs);
        xmlWriter.WriteAttributeString("DocumentType", docType.ToString());
        xmlWriter.WriteAttributeString("InsertTOC", bInsertTOC.ToString());
        // XmlConvert produces integer text that does not depend on the current culture.
        xmlWriter.WriteAttributeString("TestDataSetSizeLimit", XmlConvert.ToString(TestDataSetSizeLimit));

        xmlWriter.WriteCData(sourceValue);
        techInfo.WriteXml(xmlWriter);
        tocInfo.WriteXml(xmlWriter);
        if (nodes != null)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                nodes[i].WriteXml(xmlWriter);
            }
        }
        if (templates != null)
        {
            for (int i = 0; i < templates.Count; i++)
            {
                templates[i].WriteXml(xmlWriter);
            }
        }
        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// The def is the root of the node tree, so walks up through TopParent stop here.
    /// </summary>
    public IAlfaPublicationNode Parent
    {
        get { return null; }
    }

    /// <summary>
    /// The argument must be an AlfaPublicationDef; any other type throws InvalidCastException.
    /// Names are compared with string.CompareTo, a current-culture comparison, whereas Equals uses
    /// an invariant case-insensitive match.
    /// </summary>
    public int CompareTo(object obj)
    {
        AlfaPublicationDef other = (AlfaPublicationDef)obj;
        return name.CompareTo(other.Name);
    }

    /// <summary>
    /// Always reports false, and assignments are ignored.
    /// </summary>
    bool IDefAttributes.CachedDef
    {
        get
        {
            return false;
        }
        set
        {
        }
    }
}

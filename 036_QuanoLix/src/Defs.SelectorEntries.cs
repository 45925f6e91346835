/*
 * Holds configuration objects for object selectors and guide-view links, and moves them to and
 * from XML through AlfaXmlWriter and XmlReader. A selector class entry names a class, its
 * selectable classes, a record limit and an optional view. When it reads XML it hands nested
 * AlfaView and FullTextSearchDef elements to those types, and its equality, hash and ordering rest
 * on the class name alone, which the array type's lookup also uses. DataSetDef and
 * FullTextSearchDef take their state from attributes, either from a live reader or from a string
 * they parse themselves. In GuideViewLinkDef the LinkType decides which per-kind fields are read,
 * written, counted for emptiness and emitted to JSON, while PictureDef stores an icon choice and
 * lets subclasses change the element tag and attributes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using Newtonsoft.Json;

namespace QuanoLix;

/// <summary>
/// Entries compare, hash and sort by ClassName only, so two entries with different views count as
/// equal; Equals and CompareTo also accept a bare string and compare it with the class name.
/// </summary>
public class AlfaSelectorClassEntry : IAlfaXmlSerializable, IComparable
{
    /// <summary>
    /// Element name that WriteXml opens and that ReadXml watches for as the closing tag ending its
    /// child loop.
    /// </summary>
    public const string XMLTAG = "AlfaSelectorClassEntry";
    public string XmlElementTag => XMLTAG;
    private string className = "";
    private AlfaStrArray selectableClasses = new();
    /// <summary>
    /// -1 is the default, and WriteXml writes it out as "-1" because that attribute is always
    /// emitted.
    /// </summary>
    private int maxRecCount = -1;
    private bool bAddMyObjectsTab;
    private AlfaViewDef viewDef = null;
    /// <summary>
    /// Starts non-null so WriteXml can test IsEmpty without a null check; ReadXml copies into this
    /// instance rather than replacing it.
    /// </summary>
    private FullTextSearchDef fullTextSearchDef = new();
    /// <summary>
    /// ShowInComboBox, DataSetDef and Explorers live in memory only: neither ReadXml nor WriteXml
    /// of this class reads or writes them.
    /// </summary>
    private bool bShowInComboBox = true;
    private DataSetDef dsDef = null;
    /// <summary>
    /// No initializer, so Explorers is null until assigned.
    /// </summary>
    private AlfaObjectArray explorers;

    public AlfaSelectorClassEntry()
    {
    }

    public AlfaSelectorClassEntry(string aClassName)
    {
        this.className = aClassName;
    }
    public FullTextSearchDef FullTextSearchDef
    {
        get { return this.fullTextSearchDef; }
        set { this.fullTextSearchDef = value; }
    }
    public string ViewName
    {
        // Yields null when no view is attached; the setter likewise does nothing then, so setting
        // a name never creates a view.
        get 
        {
            return viewDef?.Name;
        }
        set 
        {
            if (viewDef != null)
            {
                viewDef.Name = value;
            }
        }
    }
    public string ClassName
    {
        get { return this.className; }
        set { this.className = value; }
    }

    public int MaxRecCount
    {
        get { return this.maxRecCount; }
        set { this.maxRecCount = value; }
    }

    public bool ShowInComboBox
    {
        get { return this.bShowInComboBox; }
        set { this.bShowInComboBox = value; }
    }
    public DataSetDef DataSetDef
    {
        get { return this.dsDef; }
        set { this.dsDef = value; }
    }
    public AlfaObjectArray Explorers
    {
        get { return this.explorers; }
        set { this.explorers = value; }
    }
    public AlfaStrArray SelectableClasses
    {
        get { return this.selectableClasses; }
    }

    /// <summary>
    /// The setter replaces the array with a new one split on commas, so an array obtained earlier
    /// from SelectableClasses no longer reflects the entry.
    /// </summary>
    public string SelectableClassesAsString
    {
        get { return this.selectableClasses.ToCommaString(); }
        set { this.selectableClasses = new AlfaStrArray(value, ','); }
    }

    public bool AddMyObjectsTab
    {
        get { return this.bAddMyObjectsTab; }
        set { this.bAddMyObjectsTab = value; }
    }
    public AlfaViewDef ViewDef
    {
        get { return this.viewDef; }
        set { this.viewDef = value; }
    }

    /// <summary>
    /// A string argument is compared with the class name, so entry.Equals("X") is true for an entry
    /// whose class name is "X"; any other type that is not an entry falls back to reference
    /// equality.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj is String)
        {
            return className.Equals((string)obj);
        }

        if (obj is AlfaSelectorClassEntry)
        {
            return (className.Equals(((AlfaSelectorClassEntry)obj).className));
        }
        else
        {
            return base.Equals(obj);
        }
    }

    /// <summary>
    /// Hashes the same field Equals compares, so equal entries land in the same hash bucket.
    /// </summary>
    public override int GetHashCode()
    {
        return className.GetHashCode();
    }

    public override string ToString()
    {
        return className;
    }

    /// <summary>
    /// Every attribute is optional: a missing one leaves the current field value, so reading into a
    /// used instance merges rather than resets. The local variable holds each attribute string in
    /// turn.
    /// </summary>
    public void ReadXml(System.Xml.XmlReader xmlReader)
    {
        string className = xmlReader.GetAttribute("ClassName");
        if (className != null)
        {
            this.className = className;
        }
        // A value XmlConvert cannot parse, such as "ten", is logged at debug level and maxRecCount
        // keeps its previous value.
        className = xmlReader.GetAttribute("MaxRecCount");
        if (className != null)
        {
            try
            {
                maxRecCount = System.Xml.XmlConvert.ToInt32(className);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
            }
        }

        className = xmlReader.GetAttribute("SelectableClasses");
        if (className != null)
        {
            selectableClasses = new AlfaStrArray(className, ',');
        }
        className = xmlReader.GetAttribute("AddMyObjectsTab");
        if (className != null)
        {
            try
            {
                bAddMyObjectsTab = System.Xml.XmlConvert.ToBoolean(className);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
            }
        }
        // A self-closing element has no child nodes or end tag, so reading on would consume the
        // siblings that follow it.
        if (xmlReader.IsEmptyElement)
        {
            return;
        }
        // Loops until the end tag named XMLTAG; end tags of other names and unknown elements are
        // passed over.
        while (xmlReader.Read())
        {
            if ((xmlReader.NodeType == System.Xml.XmlNodeType.EndElement) && (xmlReader.Name == XMLTAG))
            {
                return;
            }
            else if (((xmlReader.NodeType == System.Xml.XmlNodeType.Element)) &&
                     (xmlReader.Name == "AlfaView"))
            {
                // Each AlfaView child replaces any earlier view; DesignType is set after ReadXml
                // so Selector wins over whatever the element carried.
                viewDef = new AlfaViewDef();
                viewDef.ReadXml(xmlReader);
                viewDef.DesignType = AlfaViewDef.DesignTypes.Selector;
            }
            else if (((xmlReader.NodeType == System.Xml.XmlNodeType.Element)) &&
                     (xmlReader.Name == FullTextSearchDef.XMLTAG))
            {
                // Read into a fresh object, then copied with Set so that anyone holding the
                // existing fullTextSearchDef sees the new values.
                FullTextSearchDef ftsDef = new FullTextSearchDef();
                ftsDef.ReadXml(xmlReader);
                fullTextSearchDef.Set(ftsDef);
            }
        }
    }

    /// <summary>
    /// Writes attributes before child elements, as XML writers require; the four attributes always
    /// appear, while the view and the full-text search element appear only when present and not
    /// empty.
    /// </summary>
    public void WriteXml(AlfaXmlWriter xmlWriter)
    {
        xmlWriter.WriteStartElement(XMLTAG);
        xmlWriter.WriteAttributeString("ClassName", className);
        xmlWriter.WriteAttributeString(
            "SelectableClasses", selectableClasses.ToCommaString());
        xmlWriter.WriteAttributeString(
            "MaxRecCount", System.Xml.XmlConvert.ToString(maxRecCount));
        xmlWriter.WriteAttributeString(
            "AddMyObjectsTab", System.Xml.XmlConvert.ToString(bAddMyObjectsTab));
        if (viewDef != null)
        {
            this.viewDef.WriteXml(xmlWriter);
        }

        if (!this.fullTextSearchDef.IsEmpty)
        {
            this.fullTextSearchDef.WriteXml(xmlWriter);
        }

        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Returns a node named after the class and owned by this entry even when there is no view; the
    /// view's query info is attached as a child only when it is neither null nor empty.
    /// </summary>
    public QueryInfoObject ScanForQueries()
    {
        QueryInfoObject qInfo = new QueryInfoObject();
        qInfo.Name = className;
        qInfo.Owner = this;
        if (viewDef != null)
        {
            QueryInfoObject subQInfo = viewDef.ScanForQueries();
            if (!(QueryInfoObject.IsNullOrEmpty(subQInfo)))
            {
                qInfo.AddChildInfo(subQInfo);
            }
        }

        return qInfo;
    }

    /// <summary>
    /// A string is compared with the class name; any other argument is cast to
    /// AlfaSelectorClassEntry, so an unrelated type raises InvalidCastException. Ordering uses
    /// string.CompareTo, which is culture-sensitive.
    /// </summary>
    public int CompareTo(object obj)
    {
        if (obj is string)
        {
            return className.CompareTo((string)obj);
        }
        return className.CompareTo(((AlfaSelectorClassEntry)obj).className);
    }

}

/// <summary>
/// List of selector entries with a default capacity of four, adding class-name listing and lookup.
/// </summary>
public class AlfaSelectorClassEntryArray : List<AlfaSelectorClassEntry> 
{
    public AlfaSelectorClassEntryArray() 
        : base(4)
    {
    }

    public AlfaSelectorClassEntryArray(int aSize)
        : base(aSize)
    {
    }

    /// <summary>
    /// Names come out in list order, duplicates included.
    /// </summary>
    public AlfaStrArray GetClassNames()
    {
        AlfaStrArray classNames = new AlfaStrArray();
        for (int n = 0; n < this.Count; n++)
        {
            classNames.Add(this[n].ClassName);
        }

        return classNames;
    }

    /// <summary>
    /// Returns the first entry whose ClassName equals the argument by ordinal, case-sensitive
    /// comparison, or null when none matches.
    /// </summary>
    public AlfaSelectorClassEntry FindByClassName(string aClassName)
    {
        return Find(
            ((AlfaSelectorClassEntry slc) => { return slc.ClassName.Equals(aClassName); }));
    }
}

/// <summary>
/// All seven settings are plain strings that default to empty; in XML each is an attribute of one
/// element.
/// </summary>
public class DataSetDef
{
    public const string XMLTAG = "DataSetDef";
    private string className = "";
    private string query = "";
    private string searchProperties = "";
    private string showProperties = "";
    private string sortProperties = "";
    private string showView = "";
    private string externalSource = "";
    
    public DataSetDef()
    {
    }

    public string ClassName
    {
        get { return this.className; }
        set { this.className = value; }
    }
    public string Query
    {
        get { return this.query; }
        set { this.query = value; }
    }

    public string ExternalSource
    {
        get { return this.externalSource; }
        set { this.externalSource = value; }
    }

    public string ShowProperties
    {
        get { return this.showProperties; }
        set { this.showProperties = value; }
    }

    public string SortProperties
    {
        get { return this.sortProperties; }
        set { this.sortProperties = value; }
    }

    public string SearchProperties
    {
        get { return this.searchProperties; }
        set { this.searchProperties = value; }
    }
    public string ShowView
    {
        get { return this.showView; }
        set { this.showView = value; }
    }

    /// <summary>
    /// Copies all seven fields from the argument, which must not be null.
    /// </summary>
    public void Set(DataSetDef aDsDef)
    {
        this.className = aDsDef.ClassName;
        this.externalSource = aDsDef.ExternalSource;
        this.query = aDsDef.Query;
        this.searchProperties = aDsDef.SearchProperties;
        this.showProperties = aDsDef.ShowProperties;
        this.showView = aDsDef.ShowView;;
        this.sortProperties = aDsDef.SortProperties;
    }

    /// <summary>
    /// Parses a string holding XML: the text is written to a memory stream, and the stream is
    /// rewound to position 0 so the reader starts at the first character.
    /// </summary>
    public void ReadXml(string aStr)
    {
        MemoryStream inMemStream = null;
        StreamWriter inMemStreamWriter = null;
        XmlTextReader xmlRouteReader = null;
        try
        {
            inMemStream = new MemoryStream();

            inMemStreamWriter = new StreamWriter(inMemStream);

            inMemStreamWriter.Write(aStr);
            inMemStreamWriter.Flush();
            inMemStream.Position = 0;

            xmlRouteReader = new XmlTextReader(inMemStream);
            // With no resolver, external entities and DTDs are not fetched while reading.
            xmlRouteReader.XmlResolver = null;

            while (xmlRouteReader.Read())
            {
                switch (xmlRouteReader.NodeType)
                {
                    // A DataSetDef element is handed to the reader overload; the loop returns at
                    // the first end tag it meets itself, so the end tag of an enclosing element
                    // ends the parse.
                    case System.Xml.XmlNodeType.Element:
                        if (xmlRouteReader.Name == XMLTAG)
                        {
                            ReadXml(xmlRouteReader);
                        }
                        break;
                    case System.Xml.XmlNodeType.EndElement:
                        return;
                }
            }
        }
        finally
        {
            // Each of the three objects is closed here whether parsing succeeded or threw.
            if (inMemStream != null)
            {
                inMemStream.Close();
                inMemStream = null;
            }
            if (inMemStreamWriter != null)
            {
                inMemStreamWriter.Close();
                inMemStreamWriter = null;
            }
            if (xmlRouteReader != null)
            {
                xmlRouteReader.Close();
                xmlRouteReader = null;
            }
        }
    }

    /// <summary>
    /// Reads attributes by index; unknown names are ignored and missing ones keep their current
    /// values.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
        for (int i = 0; i < reader.AttributeCount; ++i)
        {
            reader.MoveToAttribute(i);
            if (reader.Name == "ClassName")
            {
                className = reader.Value;
            }
            else if (reader.Name == "ShowView")
            {
                showView = reader.Value;
            }
            else if (reader.Name == "Query")
            {
                query = reader.Value;
            }
            else if (reader.Name == "ShowProperties")
            {
                showProperties = reader.Value;
            }
            else if (reader.Name == "SortProperties")
            {
                sortProperties = reader.Value;
            }
            else if (reader.Name == "SearchProperties")
            {
                searchProperties = reader.Value;
            }
            else if (reader.Name == "ExternalSource")
            {
                externalSource = reader.Value;
            }
        }

        // Returns from the last attribute to the element node, which IsEmptyElement needs in order
        // to report correctly.
        reader.MoveToElement();

        if (reader.IsEmptyElement)
        {
            return;
        }

        // Skips content up to the first end tag of any name; for an element with no children that
        // is its own end tag, which leaves the reader on it.
        while (reader.Read())
        {
            if (reader.NodeType == XmlNodeType.EndElement)
            {
                break;
            }
        }

        return;
    }

    /// <summary>
    /// Writes all seven attributes on every call, including empty ones, so ReadXml after a round
    /// trip sets every field.
    /// </summary>
    public void WriteXml(AlfaXmlWriter xmlWriter)
    {
        xmlWriter.WriteStartElement(XMLTAG);
        xmlWriter.WriteAttributeString("ClassName", className);
        xmlWriter.WriteAttributeString("ShowView", showView);
        xmlWriter.WriteAttributeString(
            "Query", query);
        xmlWriter.WriteAttributeString(
            "ShowProperties", showProperties);
        xmlWriter.WriteAttributeString(
            "SortProperties", sortProperties);
        xmlWriter.WriteAttributeString(
            "SearchProperties", searchProperties);
        xmlWriter.WriteAttributeString(
            "ExternalSource", externalSource);
        xmlWriter.WriteEndElement();
        return;
    }
}

/// <summary>
/// int.MinValue in fuzziness means "not set"; together with an empty search group it makes the
/// definition empty.
/// </summary>
public class FullTextSearchDef
{
    public const string XMLTAG = "FullTextSearchDef";
    private string searchGroup = "";
    private int fuzziness = int.MinValue;

    public FullTextSearchDef() 
    {
    }

    public FullTextSearchDef(FullTextSearchDef aDef)
    {
        Set(aDef);
    }

    public string SearchGroup
    {
        get { return this.searchGroup; }
        set { this.searchGroup = value; }
    }

    public int Fuzziness
    {
        get { return this.fuzziness; }
        set { this.fuzziness = value; }
    }

    public bool IsEmpty
    {
        // Compares with "" rather than testing for null, so a null SearchGroup counts as set here.
        get { return (searchGroup == "") && (fuzziness == int.MinValue); }
    }

    /// <summary>
    /// Copies both fields; the copy constructor relies on it.
    /// </summary>
    public void Set(FullTextSearchDef aDef)
    {
        this.searchGroup = aDef.searchGroup;
        this.fuzziness = aDef.fuzziness;
    }

    /// <summary>
    /// An empty string returns at once and leaves the fields as they are. Every FullTextSearchDef
    /// element in the text is read, so a later one overrides attributes set by an earlier one.
    /// </summary>
    public void ReadXml(string aStr)
    {
        if (aStr == "")
        {
            return;
        }

        XmlTextReader xmlDefReader = null;
        StringReader s = null;
        try
        {
            s = new StringReader(aStr);
            xmlDefReader = new XmlTextReader(s);
            xmlDefReader.XmlResolver = null;

            while (xmlDefReader.Read())
            {
                if ((xmlDefReader.NodeType == System.Xml.XmlNodeType.Element) && (xmlDefReader.Name == XMLTAG))
                {
                    ReadXml(xmlDefReader);
                }
            }
        }
        finally
        {
            if (s != null)
            {
                s.Close();
                s = null;
            }
            if (xmlDefReader != null)
            {
                xmlDefReader.Close();
                xmlDefReader = null;
            }
        }
    }

    /// <summary>
    /// Reads only attributes and returns the reader to the element without consuming content, which
    /// the caller's loop then walks past.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
        for (int i = 0; i < reader.AttributeCount; ++i)
        {
            reader.MoveToAttribute(i);
            if (reader.Name == "SearchGroup")
            {
                searchGroup = reader.Value;
            }
            else if (reader.Name == "Fuzziness")
            {
                // A value like "2" sets fuzziness to 2; an unparsable value is logged at debug
                // level and the previous value, int.MinValue by default, stays.
                try
                {
                    fuzziness = XmlConvert.ToInt32(reader.Value);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.System, ex.Message, ex);
                }
            }
        }
        reader.MoveToElement();
    }

    /// <summary>
    /// Unset values are left out: an empty or null group and the int.MinValue marker write no
    /// attribute, so an empty definition writes a bare element.
    /// </summary>
    public void WriteXml(AlfaXmlWriter xmlWriter)
    {
        xmlWriter.WriteStartElement(XMLTAG);
        if (!string.IsNullOrEmpty(searchGroup))
        {
            xmlWriter.WriteAttributeString(
                "SearchGroup", searchGroup);
        }
        if (fuzziness != int.MinValue)
        {
            xmlWriter.WriteAttributeString(
                "Fuzziness", System.Xml.XmlConvert.ToString(fuzziness));
        }
        xmlWriter.WriteEndElement();
    }
}

/// <summary>
/// The link kind in linkType decides which of the other fields matter: reading, writing, emptiness
/// and JSON output each switch on it.
/// </summary>
public class GuideViewLinkDef
{
    public const string XMLTAG = "GuideViewLinkDef";
    private Type linkType;
    private GPAppLinkType appLinkDestination;
    private string objectName = "";
    private string arguments = "";
    /// <summary>
    /// Default base reference, kept when the XML attribute is absent or empty.
    /// </summary>
    private string baseRef = "0-0-0";
    private string objectClass = "";
    private string objectStereotype = "";
    private string wfTemplateName = "";
    private string filePath = "";
    private string url = "";
    private string email = "";
    private bool bEmailLink;
    /// <summary>
    /// Set by the constructor and left out of JSON by the JsonIgnore on its property.
    /// </summary>
    private AlfaControlDef owner;
    protected string docPath = "";

    public enum Type
    {
        Application,
        CreateObject,
        StartNewWorkflow,
        External,
        Help,
        IDoc,
        Assignments,
        Collaborations,
        MSTeamsMeetings,
        Workflows,
        /// A topic of the guide page, and the personal-info links of the topic's contact (e-mail,
        /// chat, call, the topic's own link): the web view panel opens each in a case of its own.
        Topic = 11,
        PersInfoEmail = 12,
        PersInfoChatContact = 13,
        PersInfoCallContact = 14,
        PersInfoTopicLink = 15,
        /// The link kinds the guide-view link descriptor offers text elements besides the others
        /// (the Conjugate, OPM, TOGAF and reference links).
        Conjugate = 21,
        OPM = 22,
        TOGAF = 23,
        Reference = 24,
        /// A link the conversion of the guide views into content areas skips (no navigation).
        SET_EQ = 25,
    }

    public GuideViewLinkDef(AlfaControlDef anOwner)
    {
        owner = anOwner;
    }

    /// <summary>
    /// Copies the owner, application destination, object name, arguments and base reference; the
    /// link type and the other fields keep their defaults, so the copy's kind is Application.
    /// </summary>
    public GuideViewLinkDef(GuideViewLinkDef aDef)
        : this(aDef.owner)
    {
        this.appLinkDestination = aDef.appLinkDestination;
        this.objectName = aDef.objectName;
        this.arguments = aDef.arguments;
        this.baseRef = aDef.baseRef;
    }

    public GPAppLinkType AppLinkDestination
    {
        get { return this.appLinkDestination; }
        set { this.appLinkDestination = value; }
    }

    public string ObjectName
    {
        get { return this.objectName; }
        set { this.objectName = value; }
    }

    public string Arguments
    {
        get { return this.arguments; }
        set { this.arguments = value; }
    }
    public string BaseRef
    {
        get { return this.baseRef; }
        set { this.baseRef = value; }
    }

    public string ObjectClass
    {
        get { return this.objectClass; }
        set { this.objectClass = value; }
    }

    public string ObjectStereotype
    {
        get { return this.objectStereotype; }
        set { this.objectStereotype = value; }
    }

    public string WfTemplateName
    {
        get { return this.wfTemplateName; }
        set { this.wfTemplateName = value; }
    }

    public string FilePath
    {
        get { return this.filePath; }
        set { this.filePath = value; }
    }
    public string Url
    {
        get { return this.url; }
        set { this.url = value; }
    }

    [JsonIgnore]
    public bool IsEmpty
    {
        get 
        {
            // Kinds with no case below, such as Topic, Conjugate, OPM, TOGAF, Reference and
            // SET_EQ, keep this true and are reported empty.
            bool bRet = true;
            switch (linkType)
            {
                case Type.Application:
                    bRet = string.IsNullOrEmpty(objectName);
                    break;
                case Type.CreateObject:
                    bRet = string.IsNullOrEmpty(objectClass);
                    break;
                case Type.StartNewWorkflow:
                    bRet = string.IsNullOrEmpty(wfTemplateName);
                    break;
                case Type.IDoc:
                    bRet = string.IsNullOrEmpty(docPath);
                    break;
                case Type.External:
                    // Which field counts depends on EmailLink: with EmailLink true and email ""
                    // the link is empty even if url is set; with it false only url counts.
                    bRet =
                        (bEmailLink && string.IsNullOrEmpty(email) ||
                        !bEmailLink && string.IsNullOrEmpty(url));
                    break;
                case Type.Help:
                    bRet = string.IsNullOrEmpty(filePath);
                    break;
                case Type.Workflows:
                case Type.Assignments:
                case Type.Collaborations:
                case Type.MSTeamsMeetings:
                case Type.PersInfoEmail:
                case Type.PersInfoChatContact:
                case Type.PersInfoCallContact:
                case Type.PersInfoTopicLink:
                    // These kinds carry no target field, so bRet is set to false for them.
                    bRet = false;
                    break;
            }
            return bRet;
        }
    }

    [JsonIgnore]
    public bool IsPersInfoLink
    {
        // True exactly for the kinds that IsEmpty never reports as empty.
        get { return linkType == Type.PersInfoEmail ||
                    linkType == Type.PersInfoChatContact ||
                    linkType == Type.PersInfoCallContact ||
                    linkType == Type.PersInfoTopicLink ||
                    linkType == Type.Assignments ||
                    linkType == Type.Workflows ||
                    linkType == Type.MSTeamsMeetings ||
                    linkType == Type.Collaborations;
        }
    }

    public string DocumentPath
    {
        get { return docPath; }
        set { docPath = value; }
    }

    public Type LinkType
    {
        get { return this.linkType; }
        set { this.linkType = value; }
    }

    [JsonIgnore]
    public string LinkTypeStr
    {
        get { return linkType.ToString(); }
        // Parses case-insensitively, so "help" sets Help, and Enum.Parse also accepts a numeric
        // string. A null or unknown name throws inside and is swallowed, keeping the previous
        // kind.
        set 
        {
            try
            {
                linkType = (Type)Enum.Parse(typeof(Type), value, true);
            }
            catch
            {
            }
        }
    }

    public string Email
    {
        get { return email; }
        set { email = value; }
    }

    public bool EmailLink
    {
        get { return bEmailLink; }
        set { bEmailLink = value; }
    }

    [JsonIgnore]
    public AlfaControlDef Owner
    {
        get { return this.owner; }
        set { this.owner = value; }
    }

    /// <summary>
    /// Reads attributes only and does not move the reader. A missing or unknown LinkType is
    /// swallowed and the current kind is kept; the switch below then reads that kind's attributes.
    /// </summary>
    public virtual void ReadXml(System.Xml.XmlReader reader)
    {
        try
        {
            linkType = (Type)Enum.Parse(typeof(Type), reader.GetAttribute("LinkType"), true);
        }
        catch
        {
        }
        // Kinds without a case here, such as Workflows or Topic, carry no further attributes in
        // XML.
        switch (linkType)
        {
            case Type.Application:
                {
                    try
                    {
                        // A destination parse failure is swallowed and leaves the previous
                        // destination; the next two cases do the same.
                        appLinkDestination =
                            (GPAppLinkType)Enum.Parse(typeof(GPAppLinkType), reader.GetAttribute("AppLinkDestination"), true);
                    }
                    catch
                    {
                    }
                    // Empty or absent attributes leave the field's current value, so BaseRef stays
                    // "0-0-0" when not given.
                    string s = reader.GetAttribute("ObjectName");
                    if (!string.IsNullOrEmpty(s))
                    {
                        objectName = s;
                    }

                    s = reader.GetAttribute("BaseRef");
                    if (!string.IsNullOrEmpty(s))
                    {
                        baseRef = s;
                    }

                    s = reader.GetAttribute("Arguments");
                    if (!string.IsNullOrEmpty(s))
                    {
                        this.arguments = s;
                    }
                    break;
                }

            case Type.CreateObject:
                {
                    try
                    {
                        appLinkDestination =
                            (GPAppLinkType)Enum.Parse(typeof(GPAppLinkType), reader.GetAttribute("AppLinkDestination"), true);
                    }
                    catch
                    {
                    }
                    string s = reader.GetAttribute("ObjectName");
                    if (!string.IsNullOrEmpty(s))
                    {
                        objectName = s;
                    }

                    s = reader.GetAttribute("ObjectClass");
                    if (!string.IsNullOrEmpty(s))
                    {
                        objectClass = s;
                    }

                    s = reader.GetAttribute("ObjectStereotype");
                    if (!string.IsNullOrEmpty(s))
                    {
                        objectStereotype = s;
                    }
                    break;
                }

            case Type.StartNewWorkflow:
                {
                    try
                    {
                        appLinkDestination =
                            (GPAppLinkType)Enum.Parse(typeof(GPAppLinkType), reader.GetAttribute("AppLinkDestination"), true);
                    }
                    catch
                    {
                    }
                    string s = reader.GetAttribute("ObjectName");
                    if (!string.IsNullOrEmpty(s))
                    {
                        objectName = s;
                    }

                    s = reader.GetAttribute("WfTemplateName");
                    if (!string.IsNullOrEmpty(s))
                    {
                        wfTemplateName = s;
                    }
                    break;
                }

            case Type.External:
                {
                    // This boolean is parsed outside any try, so a value XmlConvert rejects, such
                    // as "yes", throws out of ReadXml.
                    string s = reader.GetAttribute("EmailLink");
                    if (!string.IsNullOrEmpty(s))
                    {
                        bEmailLink = XmlConvert.ToBoolean(s);
                    }
                    s = reader.GetAttribute("Url");
                    if (!string.IsNullOrEmpty(s))
                    {
                        url = s;
                    }
                    s = reader.GetAttribute("Email");
                    if (!string.IsNullOrEmpty(s))
                    {
                        email = s;
                    }
                    break;
                }

            case Type.Help:
                {
                    string s = reader.GetAttribute("FilePath");
                    if (!string.IsNullOrEmpty(s))
                    {
                        filePath = s;
                    }
                    break;
                }

            case Type.IDoc:
                {
                    string s = reader.GetAttribute("DocumentPath");
                    if (!string.IsNullOrEmpty(s))
                    {
                        docPath = s;
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Writes LinkType first for every kind, then the per-kind attribute set that ReadXml looks
    /// for; kinds without a case get a bare LinkType.
    /// </summary>
    public void WriteXml(AlfaXmlWriter xmlWriter)
    {
        xmlWriter.WriteStartElement(XMLTAG);
        xmlWriter.WriteAttributeString("LinkType", LinkType.ToString());
        switch (linkType)
        {
            case Type.Application:
                xmlWriter.WriteAttributeString("AppLinkDestination", appLinkDestination.ToString());
                xmlWriter.WriteAttributeString("ObjectName", objectName);
                xmlWriter.WriteAttributeString("BaseRef", baseRef);
                xmlWriter.WriteAttributeString("Arguments", arguments);
                break;
            case Type.CreateObject:
                xmlWriter.WriteAttributeString("AppLinkDestination", appLinkDestination.ToString());
                xmlWriter.WriteAttributeString("ObjectName", objectName);
                xmlWriter.WriteAttributeString("ObjectClass", objectClass);
                xmlWriter.WriteAttributeString("ObjectStereotype", objectStereotype);
                break;
            case Type.StartNewWorkflow:
                xmlWriter.WriteAttributeString("AppLinkDestination", appLinkDestination.ToString());
                xmlWriter.WriteAttributeString("ObjectName", objectName);
                xmlWriter.WriteAttributeString("WfTemplateName", wfTemplateName);
                break;
            case Type.External:
                xmlWriter.WriteAttributeString("EmailLink", XmlConvert.ToString(bEmailLink));
                // Url and Email are written only when not "", while EmailLink is always present
                // for external links.
                if (url != "")
                {
                    xmlWriter.WriteAttributeString("Url", url);
                }
                if (email != "")
                {
                    xmlWriter.WriteAttributeString("Email", email);
                }
                break;
            case Type.Help:
                xmlWriter.WriteAttributeString("FilePath", filePath);
                break;
            case Type.IDoc:
                xmlWriter.WriteAttributeString("DocumentPath", docPath);
                break;
        }
        xmlWriter.WriteEndElement();
    }

    #region JsonSerializer
    /// <summary>
    /// Newtonsoft.Json calls a public ShouldSerialize method named after a property to decide
    /// whether to write it; these methods limit JSON to the fields of the current link kind,
    /// matching the XML cases.
    /// </summary>
    public bool ShouldSerializeAppLinkDestination()
    {
        if (this.linkType == Type.Application ||
            this.linkType == Type.CreateObject ||
            this.linkType == Type.StartNewWorkflow)
            return true;
        else return false;
    }

    public bool ShouldSerializeObjectName()
    {
        if (this.linkType == Type.Application ||
            this.linkType == Type.CreateObject ||
            this.linkType == Type.StartNewWorkflow)
            return true;
        else return false;
    }

    public bool ShouldSerializeBaseRef()
    {
        if (this.linkType == Type.Application)
            return true;
        else return false;
    }

    public bool ShouldSerializeArguments()
    {
        if (this.linkType == Type.Application)
            return true;
        else return false;
    }

    public bool ShouldSerializeObjectClass()
    {
        if (this.linkType == Type.CreateObject)
            return true;
        else return false;
    }

    public bool ShouldSerializeObjectStereotype()
    {
        if (this.linkType == Type.CreateObject)
            return true;
        else return false;
    }

    public bool ShouldSerializeWfTemplateName()
    {
        if (this.linkType == Type.StartNewWorkflow)
            return true;
        else return false;
    }

    public bool ShouldSerializeEmailLink()
    {
        if (this.linkType == Type.External)
            return true;
        else return false;
    }

    public bool ShouldSerializeUrl()
    {
        if (this.linkType == Type.External)
            return true;
        else return false;
    }

    public bool ShouldSerializeEmail()
    {
        if (this.linkType == Type.External)
            return true;
        else return false;
    }

    public bool ShouldSerializeFilePath()
    {
        if (this.linkType == Type.Help)
            return true;
        else return false;
    }

    public bool ShouldSerializeDocumentPath()
    {
        if (this.linkType == Type.IDoc)
            return true;
        else return false;
    }

    /// <summary>
    /// Each of these has the same condition as its ShouldSerialize counterpart and is true for the
    /// same link kinds.
    /// </summary>
    public bool ShouldDeserializeAppLinkDestination()
    {
        if (this.linkType == Type.Application ||
            this.linkType == Type.CreateObject ||
            this.linkType == Type.StartNewWorkflow)
            return true;
        else return false;
    }

    public bool ShouldDeserializeObjectName()
    {
        if (this.linkType == Type.Application ||
            this.linkType == Type.CreateObject ||
            this.linkType == Type.StartNewWorkflow)
            return true;
        else return false;
    }

    public bool ShouldDeserializeBaseRef()
    {
        if (this.linkType == Type.Application)
            return true;
        else return false;
    }

    public bool ShouldDeserializeArguments()
    {
        if (this.linkType == Type.Application)
            return true;
        else return false;
    }

    public bool ShouldDeserializeObjectClass()
    {
        if (this.linkType == Type.CreateObject)
            return true;
        else return false;
    }

    public bool ShouldDeserializeObjectStereotype()
    {
        if (this.linkType == Type.CreateObject)
            return true;
        else return false;
    }

    public bool ShouldDeserializeWfTemplateName()
    {
        if (this.linkType == Type.StartNewWorkflow)
            return true;
        else return false;
    }

    public bool ShouldDeserializeEmailLink()
    {
        if (this.linkType == Type.External)
            return true;
        else return false;
    }

    public bool ShouldDeserializeUrl()
    {
        if (this.linkType == Type.External)
            return true;
        else return false;
    }

    public bool ShouldDeserializeEmail()
    {
        if (this.linkType == Type.External)
            return true;
        else return false;
    }

    public bool ShouldDeserializeFilePath()
    {
        if (this.linkType == Type.Help)
            return true;
        else return false;
    }

    public bool ShouldDeserializeDocumentPath()
    {
        if (this.linkType == Type.IDoc)
            return true;
        else return false;
    }
    #endregion
}

/// <summary>
/// Holds an icon choice, by default the Free type with no name, and lets subclasses change the
/// element name through XmlTag and add attributes through WriteXmlAttributes.
/// </summary>
public class PictureDef
{
    protected bool bUserPic;
    protected AlfaIconType iconType = AlfaIconType.Free;
    protected string iconName = "";

    public PictureDef()
	{
	}

    /// <summary>
    /// Copies type and name only; UserPicture stays false in the copy.
    /// </summary>
    public PictureDef(PictureDef aDef)
        : this()
    {
        this.iconType = aDef.iconType;
        this.iconName = aDef.iconName;
    }

    /// <summary>
    /// Static alias of the constant in the nested Xml class; the default XmlTag returns it.
    /// </summary>
    public static string XMLTAG { get { return Xml.XMLTAG; } } 

    public AlfaIconType IconType
    {
        get => iconType;
        set => iconType = value;
    }

    [JsonIgnore]
    public string IconTypeStr
    {
        get { return iconType.ToString(); }

        // Case-insensitive parse; a null or unknown name is swallowed and the type stays
        // unchanged.
        set
        {
            try
            {
                iconType = (AlfaIconType)Enum.Parse(typeof(AlfaIconType), value, true);
            }
            catch
            {
            }
        }
    }

    public string IconName
    {
        get => iconName;
        set => iconName = value;
    }

    public bool UserPicture
    {
        get => bUserPic;
        set => bUserPic = value;
    }

    [JsonIgnore]
    public bool IsEmpty
    {
        // Icon type plays no part: a picture with no user-picture flag and no icon name is empty
        // whatever IconType holds.
        get => !bUserPic && string.IsNullOrEmpty(iconName);
    }

    /// <summary>
    /// Subclasses override this to write the same attributes under another element name through
    /// WriteXml.
    /// </summary>
    [JsonIgnore]
    protected virtual string XmlTag
    {
        get => XMLTAG;
    }

    /// <summary>
    /// Builds "Icon", then the type name unless the type is Free, then a colon and IconName: Free
    /// with name N gives "Icon:N", and a type named T gives "IconT:N". An empty name leaves the
    /// string ending in the colon.
    /// </summary>
    public string ToBriritorIconName()
    {
        StringBuilder strBuild = new StringBuilder("Icon");
        if (this.IconType != AlfaIconType.Free)
        {
            strBuild.Append(this.IconType.ToString());
        }

        strBuild.Append(':').Append(this.IconName);
        return strBuild.ToString();
    }

    /// <summary>
    /// Every attribute is optional and a bad value is swallowed, so missing or unparsable
    /// attributes leave the current field values; the reader is not moved.
    /// </summary>
    public virtual void ReadXml(System.Xml.XmlReader reader)
    {
        string s = reader.GetAttribute("IconName");
        if (!string.IsNullOrEmpty(s))
        {
            this.iconName = s;
        }

        try
        {
            this.iconType = (AlfaIconType)Enum.Parse(typeof(AlfaIconType), reader.GetAttribute("IconType"), true);
        }
        catch
        {
        }

        try
        {
            s = reader.GetAttribute("UserPicture");
            if (s != null)
            {
                this.bUserPic = XmlConvert.ToBoolean(s);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// The element name comes from the virtual XmlTag and the attributes from the virtual
    /// WriteXmlAttributes, so a subclass can change either without overriding this.
    /// </summary>
    public void WriteXml(AlfaXmlWriter xmlWriter)
    {
        xmlWriter.WriteStartElement(XmlTag);
        WriteXmlAttributes(xmlWriter);
        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// IconName is skipped when empty, while IconType and UserPicture are always written, so
    /// reading back restores the type and flag.
    /// </summary>
    public virtual void WriteXmlAttributes(AlfaXmlWriter xmlWriter)
    {
        if (!string.IsNullOrEmpty(iconName))
        {
            xmlWriter.WriteAttributeString("IconName", iconName);
        }

        xmlWriter.WriteAttributeString(
            "IconType", this.iconType.ToString());
        xmlWriter.WriteAttributeString
            ("UserPicture", System.Xml.XmlConvert.ToString(bUserPic));
    }
    public class Xml
    {
        public const string XMLTAG = "PictureDef";
    }
}

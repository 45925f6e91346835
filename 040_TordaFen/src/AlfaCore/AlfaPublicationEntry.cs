/*
 * Represents one node in a publication's entry tree: a name, a source type and value, an optional
 * template referenced by guid, a set of bookmark mappings, and child entries. The parent link is
 * set by the owning AlfaPublicationEntryArray. TopParent follows that link up to the
 * AlfaPublicationDef whose template list resolves the guid. SetFromTemplate and ReloadMapping open
 * a Word template through the exporter and turn its bookmarks into mappings, while
 * CreateNewMapping adds a mapping by hand. ReadXml and WriteXml round-trip the entry, with its
 * mappings and children, as a nested PublicationEntry element.
 */
using System;
using System.IO;
using QuanoLix;

namespace AlfaCore;

public class AlfaPublicationEntry : IAlfaPublicationNode, IAlfaXmlSerializable
{
    public AlfaPublicationEntry()
    {
        nodes = new AlfaPublicationEntryArray(this);
    }

    /// <summary>
    /// Set only through SetParent by the array that holds this entry; null while the entry is
    /// detached.
    /// </summary>
    private IAlfaPublicationNode parent;
    private string name = "EMPTY";

    private string templateGuid = string.Empty;

    private AlfaMappingInfoArray mappings;

    private string sValue = string.Empty;

    private AlfaPublicationEntryArray nodes;

    /// <summary>
    /// XmlElementTag értéke, Read-WriteXml-ek alapvetően erre épülnek. e nélkül nem létezik a Read Write Xml
    /// </summary>
    public const string XMLTAG = "PublicationEntry";
    public string XmlElementTag
    {
        get { return XMLTAG; }
    }

    /// <summary>
    /// Resolves the guid against the top-level def's templates. Yields an empty string when the
    /// entry is detached or no template has that guid. Assignments are ignored.
    /// </summary>
    public string TemplateName
    {
        get
        {
            string name = string.Empty;
            var topParent = TopParent;
            if (topParent != null)
            {
                AlfaPublicationTemplateInfo template
                    = topParent.Templates[templateGuid];
                if (template != null)
                {
                    name = template.Name;
                }
            }
            return name;
        }
        set { }
    }


    /// <summary>
    /// Adds this entry and then its subtree in pre-order. An owned array would reparent each entry
    /// to its owner, so callers pass an array created without a parent.
    /// </summary>
    public void GetAllNodes(AlfaPublicationEntryArray nodeArray)
    {
        nodeArray.Add(this);
        foreach (AlfaPublicationEntry node in nodes)
        {
            node.GetAllNodes(nodeArray);
        }
    }

    /// <summary>
    /// An empty name clears the template and the mappings. Otherwise the entry must already sit
    /// under a def and the name must match one of that def's templates, or nothing changes. Only
    /// Word templates have their bookmarks read; other types just set the guid and keep the current
    /// mappings.
    /// </summary>
    public void SetFromTemplate(AlfaModelSource ms, string templName)
    {
        if (string.IsNullOrEmpty(templName))
        {
            ClearTemplate();
        }
        else
        {
            AlfaPublicationDef parentPublication = this.TopParent;
            if (parentPublication != null)
            {
                AlfaPublicationTemplateInfo templ = parentPublication.Templates.GetByName(templName);
                if (templ != null)
                {
                    if (templ.DocType == AlfaPublicationDef.DocumentType.Word)
                    {
                        this.mappings = ReadBookmarks(ms, templ, AlfaBinaryExport.WordFormatType.Doc);
                    }
                    this.templateGuid = templ.Guid;
                }
            }
        }
    }

    /// <summary>
    /// Loads the template bytes from memory as a Doc file and creates one mapping per bookmark. The
    /// exporter and the stream are disposed when done.
    /// </summary>
    private AlfaMappingInfoArray ReadBookmarks(AlfaModelSource ms, AlfaPublicationTemplateInfo aTemplate, AlfaBinaryExport.WordFormatType aFileType)
    {
        AlfaMappingInfoArray mappingsLocal = new AlfaMappingInfoArray(aTemplate.Guid);

        using (AlfaBinaryExport.IWordExporter wordApp = AlfaBinaryExport.AlfaWordExportFactory.GetExporter(ms))
        {
            using (MemoryStream fs = new MemoryStream(aTemplate.Content))
            {
                wordApp.OpenDocument(fs, aFileType);
                AlfaStrArray aBookmarks = wordApp.GetAllBooksmarks();
                for (int i = 0; i < aBookmarks.Count; i++)
                {
                    string bm = aBookmarks[i];
                    // Skips bookmarks such as "_Toc123" in any letter case; Word creates these for
                    // table-of-contents entries.
                    if (bm.ToUpperInvariant().StartsWith("_TOC"))
                    {
                        continue;
                    }
                    AlfaMappingInfo mapping = new AlfaMappingInfo(bm);
                    mappingsLocal.Add(mapping);
                }
                return mappingsLocal;
            }
        }
    }

    /// <summary>
    /// Creates the mapping array on first use, tied to the current template guid, then adds a
    /// mapping with a unique name derived from "MapObject".
    /// </summary>
    public AlfaMappingInfo CreateNewMapping()
    {
        if (this.mappings == null)
        {
            this.mappings = new AlfaMappingInfoArray(this.templateGuid);
        }
        AlfaMappingInfo newMapping = new AlfaMappingInfo(this.mappings.GetUniqueMappingName("MapObject"));
        this.mappings.Add(newMapping);

        return newMapping;
    }

    /// <summary>
    /// Merges the template's current bookmarks into the existing mappings. Existing mappings whose
    /// bookmark is gone are removed, those still present are kept with their settings, and new
    /// bookmarks are appended. For example, existing A and B with bookmarks B and C end as B and C,
    /// where B is still the old object.
    /// </summary>
    public void ReloadMapping(AlfaModelSource ms, AlfaPublicationTemplateInfo aTemplate)
    {
        AlfaMappingInfoArray newMappings = ReadBookmarks(ms, aTemplate, AlfaBinaryExport.WordFormatType.Doc);
        if (this.mappings != null)
        {
            // The loops run backwards so that RemoveAt does not shift items that are still to be
            // visited.
            for (int i = this.mappings.Count - 1; i >= 0; i--)
            {
                AlfaMappingInfo mi = this.mappings[i];
                if (newMappings.GetByName(mi.Name) == null)
                {
                    this.mappings.RemoveAt(i);
                }
            }
        }
        if (newMappings != null)
        {
            for (int i = newMappings.Count - 1; i >= 0; i--)
            {
                AlfaMappingInfo mi = newMappings[i];
                if (this.mappings != null && this.mappings.GetByName(mi.Name) != null)
                {
                    newMappings.RemoveAt(i);
                }
            }
        }
        // Mappings are null here only when the entry had none before, in which case every bookmark
        // is added.
        if (this.mappings == null)
        {
            this.mappings = new AlfaMappingInfoArray(this.templateGuid);
        }
        if (newMappings != null)
        {
            this.mappings.AddRange(newMappings);
        }
    }

    public string TemplateGuid
    {
        get
        {
            return templateGuid;
        }
        set
        {
            templateGuid = value;
        }
    }

    public AlfaMappingInfoArray Mappings
    {
        get
        {
            return mappings;
        }
        set
        {
            mappings = value;
        }
    }


    /// <summary>
    /// Afterwards HasTemplate is false and Mappings is null.
    /// </summary>
    public void ClearTemplate()
    {
        this.templateGuid = string.Empty;
        this.mappings = null;
    }

    private bool bSeparatePage;
    public bool SeparatePage
    {
        get
        {
            return bSeparatePage;
        }
        set
        {
            bSeparatePage = value;
        }
    }

    public string SourceValue
    {
        get
        {
            return sValue;
        }
        set
        {
            sValue = value;
        }
    }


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

    private SourceType sType;

    public SourceType SourceType
    {
        get
        {
            return sType;
        }
        set
        {
            sType = value;
        }
    }

    public bool HasTemplate
    {
        get
        {
            return !string.IsNullOrEmpty(TemplateGuid);
        }
    }


    private string paramName = string.Empty;

    public string ParameterName
    {
        get
        {
            return paramName;
        }
        set
        {
            paramName = value;
        }
    }

    public IAlfaPublicationNode Parent
    {
        get
        {
            return parent;
        }
    }

    /// <summary>
    /// Climbs to the root of the parent chain. Returns null when the entry is detached or the root
    /// is not an AlfaPublicationDef.
    /// </summary>
    public AlfaPublicationDef TopParent
    {
        get
        {
            IAlfaPublicationNode p = Parent;
            if (p != null)
            {
                while (p.Parent != null)
                {
                    p = p.Parent;
                }
            }
            return p as AlfaPublicationDef;
        }
    }

    public AlfaPublicationEntryArray Nodes
    {
        get
        {
            return nodes;
        }
    }


    /// <summary>
    /// Csatlakoztatunk egy reader-t és a files xml node-ból feltöltjük az objektum példányt
    /// </summary>
    public void ReadXml(System.Xml.XmlReader xmlReader)
    {
        // Attributes are read before any Read call moves the reader off the element. Missing
        // attributes keep their current values.
        string value = null;
        value = xmlReader.GetAttribute("Name");
        if (value != null)
        {
            name = value;
        }
        value = xmlReader.GetAttribute("TemplateGuid");
        if (value != null)
        {
            templateGuid = value;
        }
        value = xmlReader.GetAttribute("ParameterName");
        if (value != null)
        {
            paramName = value;
        }
        value = xmlReader.GetAttribute("SourceType");
        if (value != null)
        {
            try
            {
                sType = (SourceType)Enum.Parse(typeof(SourceType), value);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Settings, ex.Message, ex);
            }
        }
        value = xmlReader.GetAttribute("SeparatePage");
        if (value != null)
        {
            // Only the exact text "True" gives true; "true" or any other value gives false.
            bSeparatePage = value == bool.TrueString;
        }
        nodes = new AlfaPublicationEntryArray(this);
        // Created after TemplateGuid is read, so the array carries the guid from this element.
        AlfaMappingInfoArray mappingArray = new AlfaMappingInfoArray(templateGuid);
        // A self-closing element has no children or end tag, so reading on would consume siblings.
        if (xmlReader.IsEmptyElement)
        {
            return;
        }
        while (xmlReader.Read())
        {
            switch (xmlReader.NodeType)
            {
                case System.Xml.XmlNodeType.Element:
                    // Element names are compared without regard to case. A nested entry reads its
                    // own subtree and end tag before this loop continues.
                    if (xmlReader.Name.ToUpperInvariant() == XMLTAG.ToUpperInvariant())
                    {
                        AlfaPublicationEntry entry = new AlfaPublicationEntry();
                        entry.ReadXml(xmlReader);
                        nodes.Add(entry);
                    }
                    else if (xmlReader.Name.ToUpperInvariant() == "Mapping".ToUpperInvariant())
                    {
                        AlfaMappingInfo mapping = new AlfaMappingInfo(string.Empty);
                        mapping.ReadXml(xmlReader);
                        mappingArray.Add(mapping);
                    }
                    break;
                case System.Xml.XmlNodeType.CDATA:
                    value = xmlReader.Value;
                    if (value != null)
                    {
                        sValue = value;
                    }
                    break;
                case System.Xml.XmlNodeType.EndElement:
                    // Mappings are replaced only when at least one Mapping element was read;
                    // otherwise the previous mappings stay.
                    if (mappingArray.Count > 0)
                    {
                        this.mappings = mappingArray;
                    }
                    return;
            }
        }
    }

    /// <summary>
    /// Kiirjuk az xml-be
    /// </summary>
    public void WriteXml(AlfaXmlWriter xmlWriter)
    {
        // Writes the attributes, the CDATA source value, the mappings and then the child entries
        // recursively, in the layout ReadXml reads.
        xmlWriter.WriteStartElement(XMLTAG);
        xmlWriter.WriteAttributeString("Name", name);
        xmlWriter.WriteAttributeString("TemplateGuid", templateGuid);
        xmlWriter.WriteAttributeString("SeparatePage", bSeparatePage.ToString());
        xmlWriter.WriteAttributeString("SourceType", sType.ToString());
        xmlWriter.WriteAttributeString("ParameterName", paramName);
        xmlWriter.WriteCData(sValue);
        if (mappings != null)
        {
            for (int i = 0; i < mappings.Count; i++)
            {
                mappings[i].WriteXml(xmlWriter);
            }
        }
        if (nodes != null)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                nodes[i].WriteXml(xmlWriter);
            }
        }
        xmlWriter.WriteEndElement();
    }

    public override string ToString()
    {
        return name;
    }

    /// <summary>
    /// Called by AlfaPublicationEntryArray whenever the entry is added to, or assigned into, an
    /// owned array.
    /// </summary>
    internal void SetParent(IAlfaPublicationNode aParentNode)
    {
        this.parent = aParentNode;
    }
}

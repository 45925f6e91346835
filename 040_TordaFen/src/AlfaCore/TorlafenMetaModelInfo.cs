/*
 * Holds a selection of meta-model content kinds as a Contents bit set, together with a Type, an
 * optional IxviDexInfoFilter carrying tags, and a FileMode. ReadXml and WriteXml move Type,
 * Content and the filter through XmlSerializableUtils. The Contains* properties are boolean views
 * over bits of Content, and each of their setters writes through SetFlag. Newtonsoft.Json skips
 * the members marked JsonIgnore, so JSON carries Tags and the Contains* properties, and Content is
 * rebuilt through their setters.
 */
using System;
using AlfaCore;
using System.Xml;
using Newtonsoft.Json;
using QuanoLix;

namespace AlfaCore;

public class AlfaMetaModelInfo : IAlfaXmlSerializable
{
    public const string XMLTAG = "AlfaMetaModelInfo";

    /// <summary>
    /// Type and Content are read from the current element, with StandardAndConfig and None passed
    /// as defaults, before IsEmptyElement is checked, so a self-closing element still sets both.
    /// Filter is replaced only when an IxviDexInfoFilter child is met; otherwise the current Filter
    /// stays.
    /// </summary>
    public void ReadXml(XmlReader xmlReader)
    {
        Type = XmlSerializableUtils.GetEnum(xmlReader, "Type", Types.StandardAndConfig);
        Content = XmlSerializableUtils.GetEnum(xmlReader, "Content", Contents.None);

        if (xmlReader.IsEmptyElement)
            return;

        // The loop stops at the first end tag it reaches. A non-empty child with another name
        // therefore ends the loop at that child's end tag and leaves the reader there.
        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "IxviDexInfoFilter")
            {
                Filter = new IxviDexInfoFilter();
                Filter.ReadXml(xmlReader);
            }
            else if (xmlReader.NodeType == XmlNodeType.EndElement)
                break;
        }
    }

    /// <summary>
    /// FileMode is not written, so ReadXml never restores it.
    /// </summary>
    public void WriteXml(AlfaXmlWriter xmlWriter)
    {
        xmlWriter.WriteStartElement(XMLTAG);
        XmlSerializableUtils.WriteEnum(xmlWriter, "Type", Type);
        XmlSerializableUtils.WriteEnum(xmlWriter, "Content", Content);

        // A null Filter writes nothing. Reading that back then leaves the default
        // IxviDexInfoFilter.Empty in place.
        if (Filter != null)
            Filter.WriteXml(xmlWriter);

        xmlWriter.WriteEndElement();
    }

    /// <summary>
    /// Bit flags combined in Content. 0x1000 is unassigned, so All works out to 0x7FEFFF: bits 0x1
    /// through 0x800 plus 0x2000 through 0x400000.
    /// </summary>
    [Flags]
    public enum Contents
    {
        None = 0,

        EnvOptions = 1,
        MultiCultures = 2,
        ClassModel = 4,
        PresentationModel = 8,
        Icons = 0x10,
        Diagrams = 0x20,
        Publications = 0x40,
        Reports = 0x80,
        Workflows = 0x100,
        ADIFSchemes = 0x200,
        DbExtensions = 0x400,
        Vocabularies = 0x800,
        ReferenceData = 0x2000,
        APICultures = 0x4000,
        AEMF_Templates = 0x8000,
        License_Templates = 0x10000,
        ResourceBundles = 0x20000,
        DataWorkbenches = 0x40000,
        GlobalFilterParams = 0x80000,
        UIThemes = 0x100000,
        UIGroups = 0x200000,
        MultiWSConfigurations = 0x400000,

        All = EnvOptions | MultiCultures | ClassModel | PresentationModel | Icons | Diagrams | Publications | Reports
              | Workflows | ADIFSchemes | DbExtensions | Vocabularies | ReferenceData | APICultures | AEMF_Templates
              | License_Templates | ResourceBundles | DataWorkbenches | GlobalFilterParams | UIThemes | UIGroups | MultiWSConfigurations
    }

    /// <summary>
    /// Hidden from JSON. When JSON is read, Content starts at None from the parameterless
    /// constructor and is rebuilt by the Contains* setters in the order the JSON lists them.
    /// </summary>
    [JsonIgnore]
    public Contents Content
    {
        get; set;
    }
    [JsonIgnore]
    public Types Type
    {
        // Both constructors start from StandardAndConfig unless the second overrides it.
        // JSON-loaded objects keep StandardAndConfig, since Type is not read from JSON.
        get; set;
    } = Types.StandardAndConfig;

    public enum Types
    {
        Standard,
        StandardAndConfig,
        Config
    }

    [JsonIgnore]
    public IxviDexInfoFilter Filter
    {
        get; set;
    } = IxviDexInfoFilter.Empty;

    public enum FileModes
    {
        Single,
        MultipleByTree,
        MultipleByType,
    }

    /// <summary>
    /// A plain field that ReadXml, WriteXml and JSON all skip. Clear leaves it unchanged.
    /// </summary>
    [JsonIgnore]
    public FileModes FileMode;

    public AlfaMetaModelInfo()
    {

    }

    public AlfaMetaModelInfo(Types aType)
    {
        Type = aType;
    }

    /// <summary>
    /// True for a null Filter as well as for one that reports IsEmpty. WriteXml still writes a
    /// non-null empty filter.
    /// </summary>
    [JsonIgnore]
    public bool IsFilterEmpty => Filter == null || Filter.IsEmpty;
    /// <summary>
    /// When Filter is null, the getter returns a fresh empty array, so changes made to that result
    /// are lost. The setter creates a filter first and copies value into its Tags through Set.
    /// </summary>
    public AlfaStrArray Tags
    {
        get => Filter != null ? Filter.Tags : new AlfaStrArray();
        set
        {
            Filter ??= new IxviDexInfoFilter();

            Filter.Tags.Set(value);
        }
    }

    /// <summary>
    /// Example: with Content = ClassModel | Icons (0x14), SetFlag(Icons, false) gives 0x14 &amp;
    /// ~0x10 = 0x4, and SetFlag(Reports, true) then gives 0x84. A combined mask sets or clears all
    /// its bits at once.
    /// </summary>
    public void SetFlag(Contents aContent, bool bVal)
    {
        if (bVal)
            Content |= aContent;
        else
            Content &= ~aContent;
    }

    /// <summary>
    /// Resets Content and Filter only; Type and FileMode keep their values.
    /// </summary>
    public void Clear()
    {
        Content = Contents.None;
        Filter = IxviDexInfoFilter.Empty;
    }

    /// <summary>
    /// Only Type is printed, so objects with different contents print the same text.
    /// </summary>
    public override string ToString()
    {
        return Type.ToString();
    }

    [JsonIgnore]
    public string XmlElementTag => XMLTAG;

    public bool ContainsEnvOptions
    {
        get => Content.HasFlag(Contents.EnvOptions);
        set => SetFlag(Contents.EnvOptions, value);
    }

    public bool ContainsMultiCultures
    {
        get => Content.HasFlag(Contents.MultiCultures);
        set => SetFlag(Contents.MultiCultures, value);
    }

    public bool ContainsAPICultures
    {
        get => Content.HasFlag(Contents.APICultures);
        set => SetFlag(Contents.APICultures, value);
    }

    /// <summary>
    /// The getter is true when either bit is set; the setter sets or clears both. With only
    /// ClassModel set it reads true, and assigning true adds PresentationModel. In JSON this
    /// property and ContainsClassModel and ContainsPresentationModel all write the same bits, so
    /// whichever is applied last wins.
    /// </summary>
    public bool ContainsClassAndPresentationModel
    {
        get => Content.HasFlag(Contents.ClassModel) || Content.HasFlag(Contents.PresentationModel);
        set
        {
            SetFlag(Contents.ClassModel, value);
            SetFlag(Contents.PresentationModel, value);
        }
    }

    public bool ContainsClassModel
    {
        get => Content.HasFlag(Contents.ClassModel);
        set => SetFlag(Contents.ClassModel, value);
    }

    public bool ContainsPresentationModel
    {
        get => Content.HasFlag(Contents.PresentationModel);
        set => SetFlag(Contents.PresentationModel, value);
    }

    public bool ContainsIcons
    {
        get => Content.HasFlag(Contents.Icons);
        set => SetFlag(Contents.Icons, value);
    }

    public bool ContainsDiagrams
    {
        get => Content.HasFlag(Contents.Diagrams);
        set => SetFlag(Contents.Diagrams, value);
    }


    public bool ContainsReports
    {
        get => Content.HasFlag(Contents.Reports);
        set => SetFlag(Contents.Reports, value);
    }

    public bool ContainsPublications
    {
        get => Content.HasFlag(Contents.Publications);
        set => SetFlag(Contents.Publications, value);
    }

    public bool ContainsWorkflows
    {
        get => Content.HasFlag(Contents.Workflows);
        set => SetFlag(Contents.Workflows, value);
    }

    public bool ContainsADIFSchemes
    {
        get => Content.HasFlag(Contents.ADIFSchemes);
        set => SetFlag(Contents.ADIFSchemes, value);
    }

    public bool ContainsDbExtensions
    {
        get => Content.HasFlag(Contents.DbExtensions);
        set => SetFlag(Contents.DbExtensions, value);
    }

    public bool ContainsVocabularies
    {
        get => Content.HasFlag(Contents.Vocabularies);
        set => SetFlag(Contents.Vocabularies, value);
    }

    public bool ContainsReferenceData
    {
        get => Content.HasFlag(Contents.ReferenceData);
        set => SetFlag(Contents.ReferenceData, value);
    }

    /// <summary>
    /// ContainsEventTemplates and ContainsLicTemplates use the AEMF_Templates and License_Templates
    /// flags, whose names differ from the property names.
    /// </summary>
    public bool ContainsEventTemplates
    {
        get => Content.HasFlag(Contents.AEMF_Templates);
        set => SetFlag(Contents.AEMF_Templates, value);
    }

    public bool ContainsLicTemplates
    {
        get => Content.HasFlag(Contents.License_Templates);
        set => SetFlag(Contents.License_Templates, value);
    }

    public bool ContainsResourceBundles
    {
        get => Content.HasFlag(Contents.ResourceBundles);
        set => SetFlag(Contents.ResourceBundles, value);
    }

    public bool ContainsUIThemes
    {
        get => Content.HasFlag(Contents.UIThemes);
        set => SetFlag(Contents.UIThemes, value);
    }

    public bool ContainsUIGroups
    {
        get => Content.HasFlag(Contents.UIGroups);
        set => SetFlag(Contents.UIGroups, value);
    }

    public bool ContainsGlobalFilterParams
    {
        get => Content.HasFlag(Contents.GlobalFilterParams);
        set => SetFlag(Contents.GlobalFilterParams, value);
    }

    public bool ContainsDataWorkbenches
    {
        get => Content.HasFlag(Contents.DataWorkbenches);
        set => SetFlag(Contents.DataWorkbenches, value);
    }

    public bool ContainsMultiWSConfigurations
    {
        get => Content.HasFlag(Contents.MultiWSConfigurations);
        set => SetFlag(Contents.MultiWSConfigurations, value);
    }
}

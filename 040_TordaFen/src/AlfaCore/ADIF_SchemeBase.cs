using System;
using System.Xml;

using QuanoLix;

namespace AlfaCore
{
  // --- class -------------------------------------------------------------

  /// <summary>
  /// Common part of the ADIF schemes: name, items, parameters, design and technical info, and
  /// how a scheme is kept as an instance of the ADIF scheme class (NAME, TYPE, DESCRIPTION,
  /// MMVERSION and the whole definition as XML in XMLDEF). Name, accessibility, visibility,
  /// execution instructions, assistant and UI behaviour are those of every ADIF object
  /// (ADIF_BaseObject).
  /// </summary>
  public abstract class ADIF_SchemeBase: ADIF_BaseObject, IExecutionObject
  {
    protected string description = "";
    protected string group = "";
    protected string mmVersion = "";
    protected ADIF_IBaseArray items = new ADIF_IBaseArray ();
    protected AlfaParameterDefArray parameters = new AlfaParameterDefArray ();
    protected IxviDexInfo techInfo = new IxviDexInfo (true, true);
    protected AlfaReference reference = AlfaReference.Empty;
    protected bool bChanged = false;

    protected ADIF_SchemeBase ()
    {
      accessibility = AlfaAccessibility.ReadOnly;
      visibility = Visibility.Visible;
    }

    // --- properties ------------------------------------------------------

    public string Description
    {
      get { return description; }
      set { description = value ?? ""; }
    }

    public string Group
    {
      get { return group; }
      set { group = value ?? ""; }
    }

    /// <summary>Version stamp of the stored definition; it changes with every save.</summary>
    public string MMVersion
    {
      get { return mmVersion; }
    }

    /// <summary>Ordered list of the sets and entries of the scheme.</summary>
    public ADIF_IBaseArray Items
    {
      get { return items; }
    }

    public AlfaParameterDefArray Parameters
    {
      get { return parameters; }
    }

    public IxviDexInfo TechInfo
    {
      get { return techInfo; }
      set { techInfo = value ?? new IxviDexInfo (true, true); }
    }

    /// <summary>Instance of the ADIF scheme class; empty while the scheme has not been saved.</summary>
    public AlfaReference Reference
    {
      get { return reference; }
      set { reference = value ?? AlfaReference.Empty; }
    }

    public bool Changed
    {
      get { return bChanged; }
      set { bChanged = value; }
    }

    public bool CachedDef { get; set; }

    public bool ApplicableForApi { get; set; }

    /// <summary>Estimated execution time in minutes (the designer's "Estimated Execution Time"), told to REST callers.</summary>
    public int EstimatedExecutionTime { get; set; }

    public TaskPriorityLevel Priority { get; set; } = TaskPriorityLevel.NORMAL;

    public bool ExclusiveDbAccess { get; set; }

    /// <summary>Tag of the scheme's root element (also its type name for ADIF_Scheme.CreateScheme).</summary>
    public abstract string OBJXMLTAG { get; }

    public abstract string XmlElementTag { get; }

    /// <summary>Value of the TYPE column: IMPORT for import schemes, EXPORT for the others.</summary>
    public virtual string SchemeType
    {
      get { return OBJXMLTAG == "ADIF_ImportScheme" ? "IMPORT" : "EXPORT"; }
    }

    // --- xml -------------------------------------------------------------

    public abstract void ReadXml (XmlReader reader);

    public abstract void WriteXml (AlfaXmlWriter writer);

    /// <summary>
    /// Writes the attributes common to all schemes, after those of every ADIF object;
    /// ReadXmlAttributes reads them under the same names.
    /// </summary>
    protected override void WriteXmlAttributes (AlfaXmlWriter writer)
    {
      base.WriteXmlAttributes (writer);
      if (!string.IsNullOrEmpty (description))
        writer.WriteAttributeString ("Description", description);
      if (!string.IsNullOrEmpty (group))
        writer.WriteAttributeString ("Group", group);
      writer.WriteAttributeString ("ApplicableForApi", XmlConvert.ToString (ApplicableForApi));
      if (EstimatedExecutionTime != 0)
        writer.WriteAttributeString ("EstimatedExecutionTime", XmlConvert.ToString (EstimatedExecutionTime));
      writer.WriteAttributeString ("Priority", Priority.ToString ());
      writer.WriteAttributeString ("ExclusiveDbAccess", XmlConvert.ToString (ExclusiveDbAccess));
    }

    /// <summary>
    /// Reads the attributes common to all schemes from the current element; missing or unparsable
    /// values fall back to the defaults.
    /// </summary>
    protected override void ReadXmlAttributes (XmlReader reader)
    {
      base.ReadXmlAttributes (reader);
      description = reader.GetAttribute ("Description") ?? "";
      group = reader.GetAttribute ("Group") ?? "";
      ApplicableForApi = ReadBool (reader, "ApplicableForApi", false);
      int estimated;
      EstimatedExecutionTime = int.TryParse (reader.GetAttribute ("EstimatedExecutionTime"), out estimated) ? estimated : 0;
      TaskPriorityLevel priority;
      Priority = Enum.TryParse<TaskPriorityLevel> (reader.GetAttribute ("Priority"), true, out priority)
                   ? priority : TaskPriorityLevel.NORMAL;
      ExclusiveDbAccess = ReadBool (reader, "ExclusiveDbAccess", false);
    }

    private static bool ReadBool (XmlReader reader, string anAttrName, bool bDefault)
    {
      string s = reader.GetAttribute (anAttrName);
      if (string.IsNullOrEmpty (s))
        return bDefault;
      try
      {
        return XmlConvert.ToBoolean (s.ToLowerInvariant ());
      }
      catch (FormatException)
      {
        return bDefault;
      }
    }

    // --- database --------------------------------------------------------

    /// <summary>
    /// Writes the scheme into its instance of the ADIF scheme class and takes over the instance's
    /// reference; every save gets a new version stamp (see ADIF_SchemeManager.CheckRereadObject).
    /// </summary>
    public virtual void PutIntoInstance (AlfaInstance anInst)
    {
      reference = anInst.Reference;
      mmVersion = Guid.NewGuid ().ToString ("N");
      anInst.PutValue ("NAME", name);
      anInst.PutValue ("TYPE", SchemeType);
      anInst.PutValue ("DESCRIPTION", description);
      anInst.PutValue ("MMVERSION", mmVersion);
      anInst.PutValue ("XMLDEF", XmlSerializableUtils.WriteXml (this));
    }

    /// <summary>
    /// Reads the scheme from row anIndex of a data set with the columns of
    /// ADIF_SchemeManager.GetProps; the definition comes from XMLDEF, the name and description
    /// from their columns.
    /// </summary>
    public virtual void GetFromDataSet (AlfaDataSet ds, int anIndex)
    {
      string xmlDef = ds.GetString (anIndex, "XMLDEF", false);
      if (!string.IsNullOrEmpty (xmlDef))
        XmlSerializableUtils.ReadXml (this, OBJXMLTAG, xmlDef);

      name = ds.GetString (anIndex, "NAME", false) ?? "";
      if (ds.HasColumn ("DESCRIPTION"))
        description = ds.GetString (anIndex, "DESCRIPTION", false) ?? "";
      if (ds.HasColumn ("MMVERSION"))
        mmVersion = ds.GetString (anIndex, "MMVERSION", false) ?? "";
      reference = ds.HasColumn ("REFSTR") ? (ds.GetReference (anIndex, "REFSTR") ?? AlfaReference.Empty) : AlfaReference.Empty;
      bChanged = false;
    }

    // --- IComparable -----------------------------------------------------

    /// <summary>Schemes sort by name, ignoring case.</summary>
    public int CompareTo (object obj)
    {
      ADIF_SchemeBase other = obj as ADIF_SchemeBase;
      if (other == null)
        return 1;
      return string.Compare (name, other.name, StringComparison.OrdinalIgnoreCase);
    }
  }
}

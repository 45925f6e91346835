using System;
using System.Xml;

using QuanoLix;

namespace AlfaCore
{
  // --- class -------------------------------------------------------------

  /// <summary>
  /// Common part of the ADIF schemes: name, items, parameters, design and technical info, and
  /// how a scheme is kept as an instance of the ADIF scheme class (NAME, TYPE, DESCRIPTION,
  /// MMVERSION and the whole definition as XML in XMLDEF).
  /// </summary>
  public abstract class ADIF_SchemeBase: ADIF_IBase, IExecutionObject
  {
    protected string name = "";
    protected string description = "";
    protected string group = "";
    protected string mmVersion = "";
    protected ADIF_IBaseArray items = new ADIF_IBaseArray ();
    protected AlfaParameterDefArray parameters = new AlfaParameterDefArray ();
    protected AlfaAccessibility accessibility = AlfaAccessibility.ReadOnly;
    protected Visibility visibility = Visibility.All;
    protected IxviDexInfo techInfo = new IxviDexInfo (true, true);
    protected AlfaReference reference = AlfaReference.Empty;
    protected bool bChanged = false;

    protected ADIF_SchemeBase ()
    { }

    // --- properties ------------------------------------------------------

    public string Name
    {
      get { return name; }
      set { name = value ?? ""; }
    }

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

    public AlfaAccessibility Accessibility
    {
      get { return accessibility; }
      set { accessibility = value; }
    }

    public Visibility Visibility
    {
      get { return visibility; }
      set { visibility = value; }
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

    public TaskPriorityLevel Priority { get; set; } = TaskPriorityLevel.AveragePriority;

    public bool ExclusiveDbAccess { get; set; }

    public string ExecutionInstructions { get; set; } = "";

    public string Assistant { get; set; } = "";

    /// <summary>How the scheme shows in the user interface (job lists, assistants).</summary>
    public AlfaUIBehaviourTypes AlfaUIBehaviour { get; set; } = AlfaUIBehaviourTypes.Default;

    public DefaultEditorType AssistantEditorType
    {
      get { return DefaultEditorType.RichText; }
    }

    public bool AssistantTransactionRequired
    {
      get { return true; }
    }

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
    /// Writes the attributes common to all schemes; ReadXmlAttributes reads them under the same
    /// names.
    /// </summary>
    protected virtual void WriteXmlAttributes (AlfaXmlWriter writer)
    {
      writer.WriteAttributeString ("Name", name);
      if (!string.IsNullOrEmpty (description))
        writer.WriteAttributeString ("Description", description);
      if (!string.IsNullOrEmpty (group))
        writer.WriteAttributeString ("Group", group);
      writer.WriteAttributeString ("Accessibility", accessibility.ToString ());
      writer.WriteAttributeString ("Visibility", visibility.ToString ());
      writer.WriteAttributeString ("ApplicableForApi", XmlConvert.ToString (ApplicableForApi));
      if (EstimatedExecutionTime != 0)
        writer.WriteAttributeString ("EstimatedExecutionTime", XmlConvert.ToString (EstimatedExecutionTime));
      writer.WriteAttributeString ("Priority", Priority.ToString ());
      writer.WriteAttributeString ("ExclusiveDbAccess", XmlConvert.ToString (ExclusiveDbAccess));
      if (!string.IsNullOrEmpty (ExecutionInstructions))
        writer.WriteAttributeString ("ExecutionInstructions", ExecutionInstructions);
      if (!string.IsNullOrEmpty (Assistant))
        writer.WriteAttributeString ("Assistant", Assistant);
      writer.WriteAttributeString ("AlfaUIBehaviour", AlfaUIBehaviour.ToString ());
    }

    /// <summary>
    /// Reads the attributes common to all schemes from the current element; missing or unparsable
    /// values fall back to the defaults.
    /// </summary>
    protected virtual void ReadXmlAttributes (XmlReader reader)
    {
      name = reader.GetAttribute ("Name") ?? "";
      description = reader.GetAttribute ("Description") ?? "";
      group = reader.GetAttribute ("Group") ?? "";
      if (!Enum.TryParse<AlfaAccessibility> (reader.GetAttribute ("Accessibility"), true, out accessibility))
        accessibility = AlfaAccessibility.ReadOnly;
      if (!Enum.TryParse<Visibility> (reader.GetAttribute ("Visibility"), true, out visibility))
        visibility = Visibility.All;
      ApplicableForApi = ReadBool (reader, "ApplicableForApi", false);
      int estimated;
      EstimatedExecutionTime = int.TryParse (reader.GetAttribute ("EstimatedExecutionTime"), out estimated) ? estimated : 0;
      TaskPriorityLevel priority;
      Priority = Enum.TryParse<TaskPriorityLevel> (reader.GetAttribute ("Priority"), true, out priority)
                   ? priority : TaskPriorityLevel.AveragePriority;
      ExclusiveDbAccess = ReadBool (reader, "ExclusiveDbAccess", false);
      ExecutionInstructions = reader.GetAttribute ("ExecutionInstructions") ?? "";
      Assistant = reader.GetAttribute ("Assistant") ?? "";
      AlfaUIBehaviourTypes uiBehaviour;
      AlfaUIBehaviour = Enum.TryParse<AlfaUIBehaviourTypes> (reader.GetAttribute ("AlfaUIBehaviour"), true, out uiBehaviour)
                          ? uiBehaviour : AlfaUIBehaviourTypes.Default;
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

    public override string ToString ()
    {
      return name;
    }
  }
}

/*
 * Holds a cockpit page's stored definition and turns it into, and back from, one AlfaObjectCockpit
 * XML element. ReadXml clears the entries, visibility conditions and view definition, then fills
 * the fields from attributes and child elements. WriteXml writes the same attributes and children,
 * so a written cockpit reads back the same. The name, accessibility and tech comment fields come
 * from the AlfaObjectDef base. CreateDefaultViewDef and ReadXml both point the view definition's
 * OwnerTag back at this cockpit.
 */
using System;
using System.Xml;

namespace QuanoLix
{
  /// <summary>
  /// An object cockpit is a page of an <see cref="AlfaObjectViewDef">object view</see> that shows
  /// several views side by side. Since version 7.0 its layout is held in its own view definition;
  /// older cockpits only have view entries and a table layout, which the cockpit migration turns
  /// into a view definition.
  /// </summary>
  public class AlfaObjectCockpitDef : AlfaObjectDef, IIxviDexInfo, IAlfaXmlSerializable
  {
    public const string XMLTAG = "AlfaObjectCockpit";

    protected string className = "";
    protected string caption = "";
    protected string objectView = "";
    protected string tableLayout = "";
    protected string helpIndex = "";
    protected string customHelpIndex = "";
    protected string automatedHelpIndex = "";
    protected bool standardHelpVisible = true;
    protected bool bHasToolBar = true;
    protected bool bSaveContext;
    protected bool bIsDefault;
    /// <summary>
    /// ReadXml never replaces or resets this instance: an IxviDexInfo child is read into it, and
    /// without one the earlier values stay.
    /// </summary>
    protected IxviDexInfo techInfo = new IxviDexInfo (true, true);
    protected AlfaViewEntryArray entries = new AlfaViewEntryArray ();
    protected ExecutionObjectUseArray visibilityConditions = new ExecutionObjectUseArray ();
    protected AlfaViewDef viewDef;

    public override string XmlElementTag
    {
      get
      {
        return XMLTAG;
      }
    }

    public AlfaObjectCockpitDef ()
    {
    }

    /// <summary>The object view definition this cockpit belongs to.</summary>
    public object OwnerTag { get; set; }

    public string ClassName
    {
      get { return className; }
      set { className = value; }
    }

    public string Caption
    {
      get { return caption; }
      // Null becomes "" so the field stays non-null, like the default and the fallback in ReadXml.
      set { caption = value ?? ""; }
    }

    /// <summary>Name of the object view that owns the cockpit.</summary>
    public string ObjectView
    {
      get { return objectView; }
      set { objectView = value; }
    }

    /// <summary>Layout of the entries before 7.0, for example "2x3" (rows x columns).</summary>
    public string TableLayout
    {
      get { return tableLayout; }
      set { tableLayout = value; }
    }

    public bool HasToolBar
    {
      get { return bHasToolBar; }
      set { bHasToolBar = value; }
    }

    public bool SaveContext
    {
      get { return bSaveContext; }
      set { bSaveContext = value; }
    }

    public bool IsDefault
    {
      get { return bIsDefault; }
      set { bIsDefault = value; }
    }

    public string HelpIndex
    {
      get { return helpIndex; }
      set { helpIndex = value; }
    }

    public string CustomHelpIndex
    {
      get { return customHelpIndex; }
      set { customHelpIndex = value; }
    }

    public string AutomatedHelpIndex
    {
      get { return automatedHelpIndex; }
      set { automatedHelpIndex = value; }
    }

    public bool StandardHelpVisible
    {
      get { return standardHelpVisible; }
      set { standardHelpVisible = value; }
    }

    public IxviDexInfo TechInfo
    {
      get { return techInfo; }
      set { techInfo = value; }
    }

    /// <summary>View entries of a cockpit from before 7.0.</summary>
    public AlfaViewEntryArray Entries
    {
      get { return entries; }
    }

    public ExecutionObjectUseArray VisibilityConditions
    {
      get { return visibilityConditions; }
      // Null is replaced with an empty array, so the Clear in ReadXml and the ForEach in WriteXml
      // always have a list to work on.
      set { visibilityConditions = value ?? new ExecutionObjectUseArray (); }
    }

    /// <summary>The view definition holding the cockpit's controls; null for an unmigrated cockpit.</summary>
    public AlfaViewDef ViewDef
    {
      get { return viewDef; }
      set { viewDef = value; }
    }

    public void ChangeTechInfo ()
    {
      techInfo.ChangeTechInfo ();
    }

    /// <summary>
    /// Returns the profile entry of the old cockpit entries, or null when there is none.
    /// </summary>
    public AlfaViewEntry GetProfileEntry ()
    {
      // Returns the first profile entry in list order; any later profile entries are never
      // returned.
      for (int i = 0; i < entries.Count; i++)
      {
        if (entries[i].Type == AlfaViewEntry.Types.Profile)
        {
          return entries[i];
        }
      }
      return null;
    }

    /// <summary>
    /// Creates the view definition of a new cockpit: one table layout panel named "Table1" that
    /// fills the view. Without the GUI scheme style the panel ignores the scheme's container skin.
    /// </summary>
    public AlfaViewDef CreateDefaultViewDef (AlfaAccessibility anAccessibility, bool bUseGuiSchemeStyle)
    {
      // The name, caption and class name are copied once when this runs; later changes to the
      // cockpit do not reach the returned view.
      AlfaViewDef vd = new AlfaViewDef () { Width = 900, Height = 700 };
      vd.Name = name;
      vd.Caption = caption;
      vd.ClassName = className;
      vd.Accessibility = anAccessibility;
      vd.OwnerTag = this;

      AlfaControlDef table = new AlfaControlDef ();
      table.Name = "Table1";
      table.Type = "TableLayoutPanel";
      table.Dock = "Fill";
      table.Accessibility = anAccessibility;
      // A single cell, 1 row by 1 column, in the same "rows x columns" form as TableLayout.
      table.TableLayout = "1x1";
      // With bUseGuiSchemeStyle true this is false, so the panel uses the scheme's container skin;
      // with false it is true.
      table.IgnoreGUISchemeCommonContainerSkin = !bUseGuiSchemeStyle;
      vd.Controls.Add (table);

      return vd;
    }

    //Read definition from Xml
    public override void ReadXml (XmlReader reader)
    {
      // Resetting first keeps a second read into the same object from appending to the old entries
      // and conditions, or from keeping a view that the new XML lacks.
      entries.Clear ();
      visibilityConditions.Clear ();
      viewDef = null;

      // A missing attribute gives "" instead of null, so every string field stays non-null after
      // reading.
      name = reader.GetAttribute ("Name") ?? "";
      className = reader.GetAttribute ("ClassName") ?? "";
      caption = reader.GetAttribute ("Caption") ?? "";
      objectView = reader.GetAttribute ("ObjectView") ?? "";
      tableLayout = reader.GetAttribute ("TableLayout") ?? "";
      helpIndex = reader.GetAttribute ("HelpIndex") ?? "";
      customHelpIndex = reader.GetAttribute ("CustomHelpIndex") ?? "";
      automatedHelpIndex = reader.GetAttribute ("AutomatedHelpIndex") ?? "";
      techComment = reader.GetAttribute ("TechComment") ?? "";
      // Accessibility changes only when the attribute is present; otherwise the current value
      // stays.
      string s = reader.GetAttribute ("Accessibility");
      if (s != null)
        accessibility = AccessibilityUtils.Parse (s);
      // These defaults apply when the attribute is missing: the tool bar and standard help are
      // shown, and context saving and default are off.
      bHasToolBar = XmlSerializableUtils.GetBoolean (reader, "HasToolBar", true);
      bSaveContext = XmlSerializableUtils.GetBoolean (reader, "SaveContext", false);
      bIsDefault = XmlSerializableUtils.GetBoolean (reader, "IsDefault", false);
      standardHelpVisible = XmlSerializableUtils.GetBoolean (reader, "StandardHelpVisible", true);

      // A self-closing element has no children and no end tag, so the loop below would read past
      // this element into its siblings.
      if (reader.IsEmptyElement)
        return;

      while (reader.Read ())
      {
        // Stops on this element's own end tag and leaves the reader positioned on it.
        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == XMLTAG)
          return;
        // Text, whitespace and comment nodes are skipped.
        if (reader.NodeType != XmlNodeType.Element)
          continue;

        // Child elements are matched by name, so their order does not matter. An element with an
        // unknown name is not skipped as a whole: the loop keeps reading and visits its children
        // too.
        if (reader.Name == "IxviDexInfo")
        {
          techInfo.ReadXml (reader);
        }
        else if (reader.Name == AlfaViewEntry.XMLTAG)
        {
          AlfaViewEntry entry = new AlfaViewEntry ();
          entry.ReadXml (reader);
          entries.Add (entry);
        }
        else if (reader.Name == AlfaExecObjectUsage.XMLTAG)
        {
          AlfaExecObjectUsage usage = new AlfaExecObjectUsage ();
          usage.ReadXml (reader);
          // Usages that read back empty are dropped, so they are never written out again.
          if (!usage.IsEmpty)
            visibilityConditions.Add (usage);
        }
        else if (reader.Name == AlfaViewDef.XMLTAG_ALFAVIEW)
        {
          AlfaViewDef vd = new AlfaViewDef ();
          vd.ReadXml (reader);
          vd.OwnerTag = this;
          // If the XML holds more than one view element, the last one read is kept.
          viewDef = vd;
        }
      }
    }

    //Write definition to Xml
    public override void WriteXml (AlfaXmlWriter xmlWriter)
    {
      xmlWriter.WriteStartElement (XMLTAG);
      xmlWriter.WriteAttributeString ("Name", name);
      xmlWriter.WriteAttributeString ("ClassName", className);
      xmlWriter.WriteAttributeString ("Caption", caption);
      xmlWriter.WriteAttributeString ("ObjectView", objectView);
      xmlWriter.WriteAttributeString ("Accessibility", accessibility.ToString ());
      // Written only when set, so a cockpit without a table layout has no such attribute and
      // ReadXml gives "".
      if (tableLayout != "")
        xmlWriter.WriteAttributeString ("TableLayout", tableLayout);
      xmlWriter.WriteAttributeString ("HasToolBar", XmlConvert.ToString (bHasToolBar));
      xmlWriter.WriteAttributeString ("SaveContext", XmlConvert.ToString (bSaveContext));
      xmlWriter.WriteAttributeString ("IsDefault", XmlConvert.ToString (bIsDefault));
      xmlWriter.WriteAttributeString ("HelpIndex", helpIndex);
      xmlWriter.WriteAttributeString ("CustomHelpIndex", customHelpIndex);
      xmlWriter.WriteAttributeString ("AutomatedHelpIndex", automatedHelpIndex);
      xmlWriter.WriteAttributeString ("StandardHelpVisible", XmlConvert.ToString (standardHelpVisible));
      if (techComment != "")
        xmlWriter.WriteAttributeString ("TechComment", techComment);

      // Children are written in this order: tech info, entries, conditions, then the view. ReadXml
      // accepts them in any order.
      techInfo.WriteXml (xmlWriter);
      for (int i = 0; i < entries.Count; i++)
        entries[i].WriteXml (xmlWriter);
      visibilityConditions.ForEach (item => item.WriteXml (xmlWriter));
      // A cockpit with no view definition writes no view element, and reading it back leaves
      // viewDef null.
      if (viewDef != null)
        viewDef.WriteXml (xmlWriter);

      xmlWriter.WriteEndElement ();
    }
  }
}

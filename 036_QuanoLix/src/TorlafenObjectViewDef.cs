/*
 * Describes how one object is shown in the UI: display settings such as format strings, caption,
 * group, help and feature flags, plus owned lists of methods, cockpits, view entries and buttons.
 * The whole definition is persisted as one XML element. ReadXml resets the owned lists, reads
 * settings from the element's attributes, then reads child elements of each known kind until the
 * element closes. WriteXml mirrors this: it writes attributes first, leaving out most empty
 * strings and default flags, then the children in a fixed order. Helper methods detect name or
 * group changes through the tag, find the profile entry, make unique cockpit names and gather
 * queries from the view and its entries.
 */
using System;
using System.Xml;

namespace QuanoLix
{
  /// <summary>
  /// An ObjectView defines how an Torlafen Object should be viewed in the UI. 
  /// Is a collection of ObjectViewEntries for an <see cref="QuanoLix.TorlafenObjectDef">Torlafen Object</see> definition.
  /// Also defines the format string for rendering. 
  /// This object is persisted in the Torlafen dictionary (an xml file in TorlafenClientInterface\Def)
  /// </summary>
  public partial class AlfaObjectViewDef : ObjectViewBaseDef, System.IComparable, IIxviDexInfo, IButtonContainer, IAlfaDesignLightInfo
  {
    /// <summary>
    /// Value of the Version attribute. A new instance starts at V110, but ReadXml sets Unspecified
    /// when the attribute is missing.
    /// </summary>
    public enum Versions
    {
      Unspecified=0,
      V100=1,
      V110=2
    }

    /// <summary>
    /// Element name that WriteXml opens and XmlElementTag returns. The copy constructor also passes
    /// it to XmlSerializableUtils.Copy.
    /// </summary>
    public const string XMLTAG = "AlfaObjectView";

    protected string formatStr="";
    protected string formatSql="";
    protected string caption="";
    protected string group="";
    protected string comment="";
    protected string editView ="";
    protected string showView ="";
    protected IxviDexInfo techInfo = new IxviDexInfo (true, true);

    /// <summary>A base object query is used in the Class Operation to replace the WHERE value of the query </summary>
    public string BaseObjectQuery { get; set; } = string.Empty;

    private string assemblyName="";
    private string assemblyClass="";
    private AlfaMethodArray   methods = new AlfaMethodArray ();
    private string profile="";
    private string helpFile="";
    private string helpIndex="";
    private string customHelpIndex="";
    private string automatedHelpIndex="";
    /// <summary>
    /// Also falls back to true when the StandardHelpVisible attribute cannot be parsed as a
    /// boolean.
    /// </summary>
    private bool standardHelpVisible = true;
    Versions _version = Versions.V110;
      
    [Newtonsoft.Json.JsonIgnore]//Need this attribute as we need an overwrite of the property so that it is not serialized
    public override string XmlElementTag
    {
      get
      {
        return XMLTAG;
      }
    }
  

    /// <summary>
    /// All three start as true. WriteXml writes CanCreateBookmark and CanCreateExpressView only
    /// when they are false, so a fresh instance reading a file without them keeps true.
    /// </summary>
    bool bBookmark = true, bExpressView = true;
    bool bAutoHideContentPageTabs = true;

    protected AlfaObjectCockpitDefArray cockpits = new AlfaObjectCockpitDefArray();
    /// <summary>
    /// Persisted under the attribute name BaseObjectView, not under its own name.
    /// </summary>
    protected string         originalObjectView = "";
    protected AlfaViewEntryArray entries = new AlfaViewEntryArray();
    protected AlfaButtonArray   buttons = new AlfaButtonArray();

    /// <summary>
    /// Persisted as a single comma-joined UserHiddenEntries attribute, written only when the list
    /// has entries.
    /// </summary>
    public AlfaStrArray UserHiddenEntries = new AlfaStrArray();

    /// <summary>
    /// Handled outside the attribute loop in ReadXml, which sets it to true when the attribute is
    /// missing.
    /// </summary>
    public bool EnableClassOperations { get; set; } = true;

    public AlfaObjectViewDef ()
    {
    }

    /// <summary>
    /// Fills this new instance from anObj through XmlSerializableUtils.Copy, passing this type's
    /// element name.
    /// </summary>
    public AlfaObjectViewDef (AlfaObjectViewDef anObj)
    {
      XmlSerializableUtils.Copy (anObj, XMLTAG, this);
    }

    /// <summary>
    /// Orders views by name using the current culture. Passing an object that is not a
    /// TorlafenObjectViewDef throws InvalidCastException.
    /// </summary>
    public int CompareTo(object anObj)
    {
      AlfaObjectViewDef arg = (AlfaObjectViewDef) anObj;
      return name.CompareTo (arg.name);
    }

    public string AssemblyName
    {
      get 
      {
        return assemblyName;
      }
      set 
      {
        assemblyName = value;
      }
    }

    public string AssemblyClass
    {
      get 
      {
        return assemblyClass;
      }
      set 
      {
        assemblyClass = value;
      }
    }

    public Versions Version 
    { 
      get 
      {
        return _version;
      }
      set 
      {
        _version = value;
      }
    }

    public AlfaMethodArray Methods
    {
      get 
      {
        return methods;
      }
      set 
      {
        methods = value;
      }
    }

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

    public override string ToString()
    {
      return name;
    }

    public string FormatString
    {
      get 
      {
        return formatStr;
      }
      set {
        formatStr = value;
      }
    }

    public string FormatSql
    {
      get 
      {
        return formatSql;
      }
      set 
      {
        formatSql = value;
      }
    }

    public string EditView
    {
      get 
      {
        return editView;
      }
      set 
      {
        editView = value;
      }
    }

    public string ShowView
    {
      get 

      {
        return showView;
      }
      set 

      {
        showView = value;
      }
    }

    public string Comment
    {
      get 
      {
        return comment;
      }
      set 
      {
        comment = value;
      }
    }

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

    public string Caption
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

    public AlfaViewEntryArray Entries
    {
      get 
      {
        return entries;
      }
      set 
      {
        entries = value;
      }
    }

    public string Profile
    {
      get 
      {
        return profile;
      }
      set 
      {
        profile = value;
      }
    }

    public string HelpFile
    {
      get 
      {
        return helpFile;
      }
      set 
      {
        helpFile = value;
      }
    }

    public string HelpIndex
    {
      get 
      {
        return helpIndex;
      }
      set 
      {
        helpIndex = value;
      }
    }

    public bool StandardHelpVisible
    {
      get 
      {
        return standardHelpVisible;
      }
      set 
      {
        standardHelpVisible = value;
      }
    }

    public string AutomatedHelpIndex
    {
      get 
      {
        return automatedHelpIndex;
      }
      set 
      {
        if (!String.IsNullOrEmpty (value))
        {
          automatedHelpIndex = value;
        }
        automatedHelpIndex = value;
      }
    }

    public string CustomHelpIndex
    {
      get 
      {
        return customHelpIndex;
      }
      set 
      {
        customHelpIndex = value;
      }
    }

    public AlfaObjectCockpitDefArray Cockpits
    {
      get 
      {
        return cockpits;
      }
      set {
        cockpits = value;
      }
    }

    public string OriginalObjectView
    {
      get 
      {
        return originalObjectView;
      }
      set 
      {
        originalObjectView= value;
      }
    }

    public bool CanCreateBookmark
    {
      get 
      {
        return bBookmark;
      }
      set 
      {
        bBookmark = value;
      }
    }

    public bool CanCreateExpressView
    {
      get 
      {
        return bExpressView;
      }
      set 
      {
        bExpressView = value;
      }
    }

    public bool AutoHideContentPageTabs
    {
      get
      {
        return bAutoHideContentPageTabs;
      }
      set
      {
        bAutoHideContentPageTabs = value;
      }
    }

    /// <summary>
    /// Three states: null means unset, and WriteXml then leaves out the PreventInplaceEditing
    /// attribute.
    /// </summary>
    public System.Nullable<bool> PreventInplaceEditing { get; set; }

    [Newtonsoft.Json.JsonIgnore]//Need this attribute as we need an overwrite of the property so that it is not serialized
    public string PreventInplaceEditing_DesignTime
    {
      get
      {
        if (!PreventInplaceEditing.HasValue)
        {
          return "";
        }
        
        return PreventInplaceEditing.ToString();
      }
      set
      {
        bool result;
        // Any text bool.TryParse rejects resets the flag to unset. For example "false" stores
        // false, while "maybe", "" or null store null.
        if (bool.TryParse(value, out result))
        {
          PreventInplaceEditing = result;
        }
        else 
        {
          PreventInplaceEditing = null;
        }
        
      }
    }

    //something needed for serialization purpose 
    public AlfaButtonArray Buttons
    {
      // Getter only. The list can be replaced only through the ButtonNames setter, which can only
      // keep, drop or reorder buttons already here.
      get 
      {
        return buttons;
      }
    }

    //something needed for serialization purpose 
    [Newtonsoft.Json.JsonIgnore]//Need this attribute as we need an overwrite of the property so that it is not serialized
    public AlfaStrArray ButtonNames
    {
      get 
      {
        // Builds a fresh list of top-level button names on every call, so editing the returned
        // list does not change the buttons.
        AlfaStrArray names = new AlfaStrArray();
        for ( int i = 0; i < buttons.Count; i++ )
          names.Add(buttons[i].Name);

        return names;
      }
      set 
      {
        // Rebuilds the list in the order of the given names and keeps only buttons already
        // present. Example: buttons A, B, C and value C, X, A give C, A; B is dropped and X is
        // ignored. A name listed twice adds the same instance twice.
        AlfaButtonArray newButtons = new AlfaButtonArray();
        // For each value of the TorlafenStrArray find the TorlafenButton in the hashtable and add it to the overall attribute ClassOps 
        for ( int i = 0; i < value.Count; i++ )
        {
          AlfaButton button = buttons.FindByName(value[i]);
          if ( button != null) 
            newButtons.Add(button);
        }
        buttons = newButtons;
      }
    }

    /// <summary>
    /// Will return all buttons, including children buttons
    /// </summary>
    public AlfaButtonArray GetAllButtons()
    {
      // Each top-level button adds its own tree into the one shared list through GetAllChildren.
      AlfaButtonArray allButtons = new AlfaButtonArray();
      for (int i = 0; i < buttons.Count; i += 1)
      {
        buttons[i].GetAllChildren(allButtons);
      }
      return allButtons;
    }

    public void ChangeTechInfo ()
    {
      techInfo.ChangeTechInfo ();
    }

    //Read definition from Xml
    public override void ReadXml (XmlReader reader)
    {
      // Clears the owned lists so that reading into an existing instance does not add to old
      // content. Scalar fields such as caption or helpFile are not reset, so they keep their
      // current value when their attribute is missing.
      methods.Clear();
      entries.Clear();
      UserHiddenEntries.Clear();
      className = "";
      originalObjectView = "";
      cockpits.Clear();
      buttons.Clear();

      //Call base method
      base.ReadXml (reader);

      // The base class reads first. Here each attribute is matched by its exact, case-sensitive
      // name, and names not listed are skipped.
      for (int i=0; i<reader.AttributeCount; i++)
      {
        reader.MoveToAttribute (i);
        if (reader.Name == "Name")
        {
          name = reader.Value;
        }
        else if (reader.Name == "FormatString")
        {
          formatStr = reader.Value;
        }
        else if (reader.Name == "FormatSql")
        {
          formatSql = reader.Value;
        }
        else if (reader.Name == "EditView")
        {
          editView = reader.Value;
        }
        else if (reader.Name == "ShowView")
        {
          ShowView = reader.Value;
        }
        else if (reader.Name == "Caption")
        {
          caption = reader.Value;
        }
        else if (reader.Name == "XmlDef")
        {
          xmlDef = reader.Value;
        }
        else if (reader.Name == "Group")
        {
          group  = reader.Value;
        }
        else if (reader.Name == "UserHiddenEntries")
        {
          // Replaces the list with a new one split from the comma-joined text, so any entries from
          // the base read are discarded.
          UserHiddenEntries = new AlfaStrArray(reader.Value, ",");

        }
        else if (reader.Name == "Comment")
        {
          comment  = reader.Value;
        }
        else if (reader.Name == "WorkSpaces")
        {
          // WorkSpaces is a comma-separated list. Each name becomes a Workspace view entry, added
          // ahead of any TorlafenViewEntry child elements, which are read later. For example "A,B"
          // adds two entries.
          AlfaStrArray wksArray = new AlfaStrArray(reader.Value, ',');
          for (int j=0; j<wksArray.Count; j++)
          {
            AlfaViewEntry wks = new AlfaViewEntry(wksArray[j], AlfaViewEntry.Types.Workspace);
            entries.Add(wks);
          }
        }
        else if (reader.Name == "AssemblyName")
        {
          assemblyName = reader.Value;
        }
        else if (reader.Name == "AssemblyClass")
        {
          assemblyClass = reader.Value;
        }
        else if (reader.Name == "IxviDexInfo")
        {
          techInfo.ReadXml (reader);
          break;
        }
        else if (reader.Name == "Profile")
        {
          profile=reader.Value;
        }
        else if (reader.Name == "HelpFile")
        {
          helpFile = reader.Value;     
        }
        else if (reader.Name == "HelpIndex")
        {
          helpIndex = reader.Value;
        }
        else if (reader.Name == "CustomHelpIndex")
        {
          customHelpIndex = reader.Value;
        }
        else if (reader.Name == "AutomatedHelpIndex")
        {
          automatedHelpIndex = reader.Value;
        }
        else if (reader.Name == "StandardHelpVisible")
        {
          // On a failed parse TryParse leaves the field false, so this resets it to the default.
          // For example "True" gives true, and "yes" also ends as true.
          if (!bool.TryParse(reader.Value, out standardHelpVisible) )
          {
            standardHelpVisible = true;
          }
        }
        else if (reader.Name == "ClassName")
        {
          className = reader.Value;
        }
        else if (reader.Name == "BaseObjectView")
        {
          originalObjectView = reader.Value;
        }
        else if (reader.Name == "BaseObjectQuery")
        {
          BaseObjectQuery = reader.Value;
        }
        else if (reader.Name == "CanCreateBookmark")
        {
          // XmlConvert.ToBoolean accepts "true", "false", "1" and "0" and throws FormatException
          // for anything else. The same holds for the next two flags.
          bBookmark = XmlConvert.ToBoolean (reader.Value);
        }
        else if (reader.Name == "CanCreateExpressView")
        {
          bExpressView = XmlConvert.ToBoolean (reader.Value);
        }
        else if (reader.Name == "AutoHideContentPageTabs")
        {
          bAutoHideContentPageTabs = XmlConvert.ToBoolean(reader.Value);
        }
        else if (reader.Name == "Accessibility")
        {
          // Parsed back from the text that WriteXml produces with accessibility.ToString().
          // Visibility is handled the same way just below.
          this.accessibility = AccessibilityUtils.Parse (reader.Value);
        }
        else if (reader.Name == "Visibility")
        {
          this.visibility = VisibilityUtils.Parse (reader.Value);
        }
        else if (reader.Name == "Customizabe")
        {
          // The name must match the spelling WriteXml uses for this attribute, so both must be
          // changed together.
          this.bCustomizable = XmlConvert.ToBoolean (reader.Value);
        }
        else if (reader.Name == "PreventInplaceEditing")
        {
          PreventInplaceEditing = XmlSerializableUtils.GetNullableBool(reader.Value);
        }
        else if (reader.Name == "UserDefinedLayout")
        {
          UserDefinedLayout = reader.Value;
        }
      }

      // The loop left the reader on an attribute. Moving back to the element lets the helpers
      // below read the element's attributes, and lets the child loop start from the element
      // itself.
      reader.MoveToElement();
      EnableClassOperations = XmlSerializableUtils.GetBoolean (reader, "EnableClassOperations", true);
      // Only a file that carries this attribute gets a specified version; without it Version
      // becomes Unspecified.
      Version = XmlSerializableUtils.GetEnum(reader, "Version", Versions.Unspecified);

      // A self-closing element has no end tag. Without this check the Read loop would run past it
      // into the following nodes.
      if(!reader.IsEmptyElement)
      {
      while (reader.Read())
      {
        // Nodes that are neither elements nor end elements, such as whitespace, text and comments,
        // are skipped. Children may appear in any order.
        switch(reader.NodeType)
        {
          case XmlNodeType.Element:
            if (reader.Name == "AlfaMethod")
            {
              if (methods == null)
              {
                methods = new AlfaMethodArray();
              }
              AlfaMethod method = new AlfaMethod();
              method.ReadXml (reader);
              methods.Add (method);
            }
            else if (reader.Name == "IxviDexInfo")
            {
              techInfo.ReadXml (reader);
            }
            else if (reader.Name == "AlfaObjectCockpit")
            {
              AlfaObjectCockpitDef cockpit = new AlfaObjectCockpitDef ();
              // The owner is assigned before ReadXml, so it is already set while the cockpit reads
              // its own content.
              cockpit.OwnerTag = this;
              cockpit.ReadXml (reader);
              cockpits.Add (cockpit);
            }
            else if (reader.Name == "AlfaViewEntry")
            {
              AlfaViewEntry viewEntry = new AlfaViewEntry ();
              viewEntry.ReadXml (reader);
              entries.Add (viewEntry);
            }
            else if (reader.Name == "Button")
            {
              AlfaButton button = new AlfaButton();
              button.ReadXml(reader);
              buttons.Add (button);
            }
            break;

          // Reading stops at the first end element the loop sees. This requires each child's
          // ReadXml to consume its own content, including its end tag.
          case XmlNodeType.EndElement:            
            return;          
        }
      }
    }
    }

    //Write definition to Xml
    public override void WriteXml (AlfaXmlWriter xmlWriter)
    {
      xmlWriter.WriteStartElement (XMLTAG);

      //Call base method
      base.WriteXml (xmlWriter);

      // The base attributes come first, then Version, then Name, which is written even when empty.
      XmlSerializableUtils.WriteEnum (xmlWriter, "Version", Version);

      xmlWriter.WriteAttributeString ("Name", name);
      // Empty strings are left out. Because ReadXml does not reset these fields, a missing
      // attribute leaves the target's current value in place.
      if (formatStr!="")
      {
        xmlWriter.WriteAttributeString ("FormatString", formatStr);
      }

      if (formatSql!="")
      {
        xmlWriter.WriteAttributeString ("FormatSql", formatSql);
      }

      if (editView != "")
      {
        xmlWriter.WriteAttributeString ("EditView", editView);
      }

      if (showView != "")
      {
        xmlWriter.WriteAttributeString ("ShowView", showView);
      }

      if (caption != "")
      {
        xmlWriter.WriteAttributeString ("Caption", caption);
      }

      if (group != "")
      {
        xmlWriter.WriteAttributeString ("Group", group);
      }

      if (xmlDef != "")
      {
        xmlWriter.WriteAttributeString ("XmlDef", xmlDef);
      }

      if (profile!="")
      {
        xmlWriter.WriteAttributeString ("Profile", profile);
      }

      if (comment!="")
      {
        xmlWriter.WriteAttributeString ("Comment", comment);
      }

      if (helpFile!="")
      {
        xmlWriter.WriteAttributeString ("HelpFile", helpFile);
      }

      if (helpIndex!="")
      {
        xmlWriter.WriteAttributeString ("HelpIndex", helpIndex);
      }

      if (customHelpIndex!="")
      {
        xmlWriter.WriteAttributeString ("CustomHelpIndex", customHelpIndex);
      }

      if (automatedHelpIndex!="")
      {
        xmlWriter.WriteAttributeString ("AutomatedHelpIndex", automatedHelpIndex);
      }

      // Always written, using bool.ToString, which gives "True" or "False"; ReadXml parses that
      // with bool.TryParse.
      xmlWriter.WriteAttributeString ("StandardHelpVisible", standardHelpVisible.ToString());

      if (className!="")
      {
        xmlWriter.WriteAttributeString ("ClassName", className);
      }

      if (originalObjectView!="")
      {
        xmlWriter.WriteAttributeString ("BaseObjectView", originalObjectView);
      }

      if (!string.IsNullOrEmpty(BaseObjectQuery))
      {
        xmlWriter.WriteAttributeString("BaseObjectQuery", BaseObjectQuery);
      }

      // Accessibility, visibility and the customizable flag are always written, whatever their
      // value.
      xmlWriter.WriteAttributeString ("Accessibility", accessibility.ToString());
      xmlWriter.WriteAttributeString ("Visibility", visibility.ToString());
      xmlWriter.WriteAttributeString ("Customizabe", XmlConvert.ToString(bCustomizable));

      if (UserHiddenEntries.Count > 0)
      {
        xmlWriter.WriteAttributeString ("UserHiddenEntries", UserHiddenEntries.ToString(","));
      }

      if (!string.IsNullOrEmpty(UserDefinedLayout))
      {
        xmlWriter.WriteAttributeString("UserDefinedLayout", UserDefinedLayout);
      }

      if (PreventInplaceEditing.HasValue)
      {
        xmlWriter.WriteAttributeString("PreventInplaceEditing", PreventInplaceEditing.ToString());
      }

      if (assemblyName!="")
      {
        xmlWriter.WriteAttributeString ("AssemblyName", assemblyName);
      }

      if (assemblyClass!="")
      {
        xmlWriter.WriteAttributeString ("AssemblyClass", assemblyClass);
      }

      // Written only when false, because true is the field default.
      if (bBookmark == false)
      {
        xmlWriter.WriteAttributeString ("CanCreateBookmark", XmlConvert.ToString (bBookmark));
      }

      if (bExpressView == false)
      {
        xmlWriter.WriteAttributeString ("CanCreateExpressView", XmlConvert.ToString (bExpressView));
      }

      // Always written, unlike the two flags above, in the lowercase form XmlConvert produces.
      xmlWriter.WriteAttributeString ("AutoHideContentPageTabs", XmlConvert.ToString (bAutoHideContentPageTabs));
      XmlSerializableUtils.WriteBoolean (xmlWriter, "EnableClassOperations", EnableClassOperations);

      // Children are written in this order: methods, tech info, cockpits, entries, buttons.
      // ReadXml accepts them in any order.
      for (int i=0; i<methods.Count; i++)
      {
        methods[i].WriteXml (xmlWriter);             
      }

      techInfo.WriteXml (xmlWriter);

      for (int i = 0; i < cockpits.Count; i++)
      {
        cockpits[i].WriteXml (xmlWriter);             
      }

      for (int i=0; i<entries.Count; i++)
      {
        entries[i].WriteXml (xmlWriter);             
      }

      for (int i=0; i<buttons.Count; i++)
      {
        buttons[i].WriteXml (xmlWriter);             
      }
      xmlWriter.WriteEndElement();
    }

    public override void SetTag ()
    {
      // The tag stores the name and group as they are now. For example, name "Orders" and group
      // "Sales" give "OrdersSales".
      tag = name + group;
    }

    public override bool CompareTag ()
    {
      // Returns false once the name or group has changed since the last SetTag, because their
      // concatenation no longer matches the stored tag.
      return tag == (name + group);
    }

    public ObjectProfileDef  GetProfileDef ()
    {
      // Returns the profile of the first entry whose type is Profile, or null if no entry has that
      // type. Later profile entries are never reached.
      for (int i=0; i<entries.Count; i++)
      {
        if (entries[i].Type == AlfaViewEntry.Types.Profile)
        {
          return entries[i].Profile;
        }
      }

      return null;
    }

    public AlfaViewEntry GetProfileEntry()
    {
      // Same search as GetProfileDef, but it returns the entry itself rather than its profile.
      for (int i = 0; i < entries.Count; i++)
      {
        if (entries[i].Type == AlfaViewEntry.Types.Profile)
        {
          return entries[i];
        }
      }

      return null;
    }

    //Return info found in Xml def walking the object entries. Info comes the xmldef but also from every object entry in the view
    public QueryInfoObject ScanForQueries ()
    {
      // Builds a tree. The root is named after this view and owned by it, and it holds the queries
      // from the view's XML definition. Each entry's result that is not empty is added as a child.
      QueryInfoObject result = new QueryInfoObject();
      result.Name = this.name;
      result.Owner = this;

      GetQueryInfoForXmlDef (result);

      // Get query info for every view entry. This can be very expensive but when making changes its of the utmost importance
      // not to miss any queries attached to objectviews.
      for (int i=0; i<entries.Count; i++)
      {
        QueryInfoObject childInfo = entries[i].ScanForQueries ();

        if (!QueryInfoObject.IsNullOrEmpty(childInfo))
          result.AddChildInfo(childInfo);
      }

      return result;
    }

    public string GetUniqueCockpitName()
    {
      // Tries name_1, name_2 and so on until FindByName finds no cockpit with that name. For
      // example, with Orders_1 and Orders_2 present on view "Orders", the result is Orders_3.
      int i = 1;
      string cockpitName="";
      do
      {
        cockpitName = this.name + "_" + (i++).ToString();
      } while(this.cockpits.FindByName(cockpitName) != null);

      return cockpitName;
    }

    public void ClearCockpitsDefaultFlag()
    {
      // Clears the default flag on every cockpit, so that afterwards a caller can mark exactly one
      // as default.
      for (int i = 0; i < this.cockpits.Count; i++)
      {
        cockpits[i].IsDefault = false;
      }
    }

    #region ShouldSerialize methods
    //Tells the serializer to serialize always the name
    public override bool ShouldSerializeName()
    {
      return true;
    }

    //Tells the serializer to serialize always the accessibility
    public override bool ShouldSerializeAccessibility()
    {
      return true;
    }

    //Tells the serializer to serialize always the visibility
    public override bool ShouldSerializeVisibility()
    {
      return true;
    }

    //Tells the serializer to serialize always the XmlDef
    public override bool ShouldSerializeXmlDef()
    {
      return true;
    }

    /// <summary>
    /// Like the members above, IsCustomizable and Reference are always included when serializing.
    /// </summary>
    public override bool ShouldSerializeIsCustomizable()
    {
      return true;
    }

    public override bool ShouldSerializeReference()
    {
      return true;
    }
    #endregion

    #region ShouldDeserialize methods
    //Tells the serializer to deserialize always the name
    public override bool ShouldDeserializeName()
    {
      return true;
    }

    //Tells the serializer to deserialize always the accessibility
    public override bool ShouldDeserializeAccessibility()
    {
      return true;
    }

    //Tells the serializer to deserialize always the visibility
    public override bool ShouldDeserializeVisibility()
    {
      return true;
    }

    //Tells the serializer to deserialize always the XmlDef
    public override bool ShouldDeserializeXmlDef()
    {
      return true;
    }

    /// <summary>
    /// IsCustomizable and Reference are also always read back, matching the serialize overrides.
    /// </summary>
    public override bool ShouldDeserializeIsCustomizable()
    {
      return true;
    }

    public override bool ShouldDeserializeReference()
    {
      return true;
    }
    #endregion
  }
}

/*
 * Holds the settings of a diagram view. DiagramView owns a list of per-class items, two flags for
 * legends, a colour flag and three hashtables that callers fill and read. Each item has indicator
 * and property definitions and an icon definition that maps property values to icon names. The
 * icon definition is serialized to and from a string list of object property, icon group and
 * "icon:value" pairs, and can also be read from a model instance. It builds an editable icon/value
 * data set for the options form, and SetValueIcons reads the edited rows back. GetIconName then
 * resolves an icon from a value.
 */
using System;
using System.Collections;
using System.Drawing;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{

  public class DiagramView
  {

    /// <summary>
    /// Starts empty, and the reference is never replaced, because Items has no setter and callers
    /// add to this instance.
    /// </summary>
    private DiagramViewItemArray items = new DiagramViewItemArray();
    private bool showLegendItems = true;
    private bool showIndicatorLegend = true;
    private bool bUseSettingsColor = false;
    private Hashtable colorHash = new Hashtable();
    private Hashtable usedColors = new Hashtable();
    private Hashtable classItemHash = new Hashtable();

    public DiagramView()
    {
    }

    public DiagramViewItemArray Items
    {
      get {return items;}
    }
    public bool ShowLegendItems
    {
      get {return showLegendItems;}
      set { showLegendItems = value; }
    }
    public bool ShowIndicatorLegend
    {
      get {return showIndicatorLegend;}
      set { showIndicatorLegend = value; }
    }
    public bool UseSettingsColor
    {
      get { return bUseSettingsColor; }
      set { bUseSettingsColor = value; }
    }

    /// <summary>
    /// There is no setter, so every caller gets the same Hashtable for the life of the view and
    /// shares its contents with the others.
    /// </summary>
    public Hashtable ColorHash
    {
      get { return colorHash; }
    }
    public Hashtable ClassItemHash
    {
      get { return classItemHash; }
    }
    public Hashtable UsedColors
    {
      get { return usedColors; }
    }

  }

  /// <summary>
  /// The typed indexer casts each element, but the inherited Add accepts any object, so a stored
  /// non-DiagramViewItem makes the indexer throw InvalidCastException.
  /// </summary>
  public class DiagramViewItemArray : ArrayList
  {
    public DiagramViewItemArray() : base(2)
    {
    }
    public DiagramViewItemArray(int aSize):base (aSize)
    {
    }
    public DiagramViewItem this [int index]
    {
      get {return (DiagramViewItem)base[index]; }
      set {base[index] = value; }
    }
    /// <summary>
    /// Linear scan using case-sensitive ordinal string equality. The first match wins, so later
    /// items with a duplicate class name can never be found. Returns null when nothing matches.
    /// </summary>
    public DiagramViewItem FindByClassName(string aClassName)
    {
      for(int i=0; i<Count; i++)
      {
        if (this[i].ClassName == aClassName)
          return this[i];
      }
      return null;
    }
  }

  public class DiagramViewItemBase
  {
    protected string className = "";
    protected string userItem = "";

    public DiagramViewItemBase()
    {
    }

    public string ClassName
    {
      get { return className; }
      set { className = value; }
    }
    public string UserItem
    {
      get { return userItem; }
      set { userItem = value; }
    }
    /// <summary>
    /// Shares the userItem field with UserItem, so setting either property changes both.
    /// </summary>
    public string ShapeTemplate
    {
      get { return userItem; }
      set { userItem = value; }
    }
    /// <summary>
    /// Splits the item source into a toolbox container and a tool name, then asks the diagram
    /// manager for that toolbox item. The result can be null, which SetUserItem checks.
    /// </summary>
    public AlfaDiagram GetToolBoxDiagram(IAlfaContext aCntx, string anItemSource)
    {
      string aToolCnt = "";
      string aToolName = "";
      AlfaDiagramSource.ParseItemSourceString( anItemSource, ref aToolCnt, ref aToolName);
      return aCntx.ModelSource.DiagramManager.GetToolboxItem(aToolCnt, aToolName);
    }  
  }


  public class DiagramViewItem : DiagramViewItemBase
  {
    private DiagramViewItemPropDefArray indicatorTypes = new DiagramViewItemPropDefArray();
    private string legendItem = "";
    private DiagramViewItemPropDefArray properties = new DiagramViewItemPropDefArray();
    private DiagramViewIconPropDef iconPropDef = new DiagramViewIconPropDef();

    public DiagramViewItem()
    {
    }

    public string LegendItem
    {
      get { return legendItem; }
      set { legendItem = value; }
    }
    public DiagramViewItemPropDefArray IndicatorTypes
    {
      get { return indicatorTypes; }
    }
    public DiagramViewItemPropDefArray Properties
    {
      get { return properties; }
    }
    public DiagramViewIconPropDef IconPropDef
    {
      get { return iconPropDef; }
    }

    // Set user item for a class to use one from a model
    public void SetUserItem(IAlfaContext aCntx, string anItemSource)
    {
      // userItem and legendItem change only when the toolbox diagram is found. Otherwise both keep
      // their previous values.
      AlfaDiagram dgr = GetToolBoxDiagram(aCntx, anItemSource);
      if(dgr != null)
      {
        userItem = anItemSource;
        legendItem = dgr.AssociatedItem; // this property defines should the legend item be a toolbox item for the class or it should be from a model
      }
    }

  }

  public class DiagramViewItemPropDef
  {
    private string classProperty = "";
    private string objectProperty = "";
    private IndicatorType indicatorType;

    public DiagramViewItemPropDef(string aClassProperty)
    {
      classProperty = aClassProperty;
    }
    /// <summary>
    /// Copies all three fields. IndicatorType is a reference type (it is compared with null), so
    /// the copy shares the same IndicatorType object rather than a clone.
    /// </summary>
    public DiagramViewItemPropDef(DiagramViewItemPropDef aProp)
    {
      classProperty = aProp.classProperty;
      objectProperty = aProp.objectProperty;
      indicatorType = aProp.indicatorType;
    }
    public string ClassProperty
    {
      get { return classProperty; }
      set { classProperty = value; }
    }
    public string ObjectProperty
    {
      get { return objectProperty; }
      set { objectProperty = value; }
    }
    public IndicatorType IndicatorType
    {
      get { return indicatorType; }
      set { indicatorType = value; }
    }

  
  }

  public class DiagramViewItemPropDefArray : ArrayList
  {
    public DiagramViewItemPropDefArray() : base(2)
    {
    }
    public DiagramViewItemPropDefArray(int aSize):base (aSize)
    {
    }
    public DiagramViewItemPropDef this [int index]
    {
      get {return (DiagramViewItemPropDef)base[index]; }
      set {base[index] = value; }
    }
    /// <summary>
    /// Appends copies without clearing toArray first, so calling it twice into the same array
    /// doubles the entries.
    /// </summary>
    public void CopyTo(DiagramViewItemPropDefArray toArray) 
    {
      for(int i=0; i<Count; i++)
      {
        DiagramViewItemPropDef dgrProp = new DiagramViewItemPropDef(this[i]);
        toArray.Add(dgrProp);
      }
    }
    public DiagramViewItemPropDef FindByClassProperty(string aClassProperty) 
    {
      for(int i=0; i<Count; i++)
      {
        if (this[i].ClassProperty == aClassProperty)
          return this[i];
      }
      return null;
    }
    /// <summary>
    /// Capacity is set to Count, but definitions without an indicator type are skipped, so the
    /// result can hold fewer references than there are definitions.
    /// </summary>
    public AlfaRefArray GetIndicatorTypeReferences()
    {
      AlfaRefArray refs = new AlfaRefArray(this.Count);
      for(int i=0; i < Count; i++)
      {
        DiagramViewItemPropDef propDef = this[i];
        if(propDef.IndicatorType != null)
          refs.Adjoin(propDef.IndicatorType.Reference);
      }
      return refs;
    }
  }


  public class DiagramViewIconPropDef
  {
    string objectProperty ="";
    string iconGroup = "";
    PropertyValueIconArray valueIcons = new PropertyValueIconArray();

    public DiagramViewIconPropDef()
    {
    }

    public string ObjectProperty
    {
      get { return objectProperty; }
      set { objectProperty = value; }
    }
    public string IconGroup
    {
      get { return iconGroup; }
      set { iconGroup = value; }
    }
    public PropertyValueIconArray ValueIcons
    {
      get { return valueIcons; }
    }
    /// <summary>
    /// Needs both a non-empty object property and an icon group. Having no value icons still counts
    /// as defined.
    /// </summary>
    public bool Defined
    {
      get { return ((objectProperty != "") && (iconGroup != "")); }
    }

    /// <summary>
    /// Layout is index 0 object property, index 1 icon group, then one "icon:value" entry per
    /// mapping. For example, property Status, group Flags and icon red for value Down give Status,
    /// Flags, red:Down. SetFromText reads this layout back.
    /// </summary>
    public string ToText()
    {
      AlfaStrArray strs = new AlfaStrArray();
      strs.Add(objectProperty);
      strs.Add(iconGroup);
      for(int i=0; i < valueIcons.Count; i++)
      {
       PropertyValueIcon pvi = valueIcons[i];
       strs.Add(pvi.ToString());
      }
      return strs.ToText();
    }

    /// <summary>
    /// Writes only the "icon:value" entries, without the leading property and group.
    /// ReadFromInstance expects this form in the ValueIcons field.
    /// </summary>
    public string GetValueIconsText()
    {
      AlfaStrArray strs = new AlfaStrArray();
      for(int i=0; i < valueIcons.Count; i++)
      {
        PropertyValueIcon pvi = valueIcons[i];
        strs.Add(pvi.ToString());
      }
      return strs.ToText();
    }

    public void ReadFromInstance(IAlfaContext aCntx, AlfaInstance anInst)
    {
      // Clearing first stops icons from an earlier read from mixing with the new ones.
      Clear();
      string v = aCntx.GetStrValue(anInst, "IconProperty");
      objectProperty = v; 
      v = aCntx.GetStrValue(anInst, "IconGroup");
      IconGroup = v; 
      v = aCntx.GetStrValue(anInst, "ValueIcons");
      AlfaStrArray pvIcons = new AlfaStrArray();
      pvIcons.SetFromText(v);
      for(int i=0; i < pvIcons.Count; i++)
      {
        AlfaStrArray pv = new AlfaStrArray(pvIcons[i], ':');
        // An entry is kept only when splitting on ':' gives exactly two parts. For example,
        // red:Down is kept, while an entry with no colon is dropped silently.
        if(pv.Count == 2 )
        {
          PropertyValueIcon pvi = new PropertyValueIcon(pv[0],pv[1]);
          valueIcons.Add(pvi);
        }
      }
    }
    public void SetFromText(string aStr)
    {
      Clear();
      AlfaStrArray strs = new AlfaStrArray();
      strs.SetFromText(aStr);
      if(strs.Count > 0)
        objectProperty = strs[0];
      if(strs.Count > 1)
        IconGroup = strs[1];
      // Starts at index 2 because the first two entries are the property and the group. A shorter
      // list leaves those fields as the empty strings set by Clear.
      for(int i=2; i < strs.Count; i++)
      {
        AlfaStrArray pv = new AlfaStrArray(strs[i], ':');
        if(pv.Count == 2 )
        {
          PropertyValueIcon pvi = new PropertyValueIcon(pv[0],pv[1]);
          valueIcons.Add(pvi);
        }
      }
    }
    public void Clear()
    {
      objectProperty = "";
      IconGroup = "";
      valueIcons.Clear();
    }

    // For Options Form
    public AlfaDataSet GetValueIconsDataSet(IAlfaContext aCntx, string aClassName)
    {
      // Returns null if the icon group definition, the class or the property cannot be found.
      AlfaIconGroupDef igDef = aCntx.ModelSource.ViewManager.GetIconGroupDef(iconGroup);
      if(igDef == null)
        return null;
      AlfaClass aClass = aCntx.ModelSource.FindClassByName(aClassName);
      if(aClass == null)
        return null;
      AlfaProperty prop = aClass.GetProperty(objectProperty);
      if(prop == null)
        return null;
      AlfaDataSet ds = null;
      // Only string properties with enum info get a value range for the Value column. Otherwise ds
      // stays null and the column has no range.
      if(prop.Type == AlfaValueType.String && prop.EnumInfo != "")
      {
        AlfaEnum aEnum = aCntx.ModelSource.EnumManager.FindEnum(prop.EnumInfo);
        if(aEnum != null)
        {
          ds = aCntx.CreateEnumDataSet(aEnum.Name, true, false);
        }
      }
      AlfaDataSet valIcons = aCntx.CreateDataSet("", "");
      valIcons.AddColumn("Icon", AlfaValueType.String, false);
      valIcons.AddColumn("Value", AlfaValueType.String, false);
      // Adds one row per icon in the group, in group order. Value comes from the first mapping
      // whose Icon equals the picture, and is left empty when none matches.
      for(int i=0; i < igDef.Icons.Count; i++)
      {
        valIcons.AddEmptyRow();
        string picture = igDef.Icons[i].Picture;
        // The "Icon:" prefix marks the cell for the icon column. SetValueIcons strips it when
        // reading the rows back.
        valIcons.SetValue(valIcons.Count-1, "Icon", "Icon:"+picture); 
        for(int j=0; j < valueIcons.Count; j++ )
        {
          PropertyValueIcon sv = valueIcons[j];
          if(sv.Icon == picture)
          {
            valIcons.SetValue(valIcons.Count-1, "Value", sv.Value);
            break;
          }
        }
      }
      valIcons.Info = new AlfaDataSetInfo();
      valIcons.Info.RowHeight = 23;
      valIcons.Info.ShowRowNumbers = false;
      valIcons.Info.CreateColInfo(SolTr.Translate("Icon"), valIcons.Columns.IndexOf("Icon"), 22, true).SubType = AlfaCore.AlfaDataSetColSubType.Icon;
      valIcons.Info.CreateColInfo(SolTr.Translate("Value"), valIcons.Columns.IndexOf("Value"), 46, false).Range = ds;
      return valIcons;
    }
    public void SetValueIcons(AlfaDataSet ds)
    {
      // Replaces every mapping with one per row, including rows whose Value was left empty.
      valueIcons.Clear();
      for(int i=0; i < ds.Count; i++)
      {
        // Replace removes every occurrence of "Icon:", not only the leading prefix.
        string icon = ds.GetString(i, "Icon").Replace("Icon:", "");
        string value = ds.GetString(i, "Value");
        PropertyValueIcon vi = new PropertyValueIcon(icon, value);
        valueIcons.Add(vi);
      }
    }
    /// <summary>
    /// Uses only the first element, which must be an AlfaValue or the cast throws. Returns "" when
    /// there is no array, no elements, no defined value or no mapping.
    /// </summary>
    public string GetIconName(object[] imageValues)
    {
      if (imageValues == null)
        return "";
      if (imageValues.Length == 0)
        return "";
      AlfaValue val = (AlfaValue)imageValues[0];
      if ((val == null) || !val.Defined())
        return "";
      string strVal = val.ToString();
      string icon = "";
      // Compares the value's ToString() text with the stored Value strings. The first match wins,
      // so a later mapping for the same value is ignored.
      for (int i = 0; i < valueIcons.Count; i++)
      {
        PropertyValueIcon vi = valueIcons[i];
        if (vi.Value == strVal)
        {
          icon = vi.Icon;
          break;
        }
      }
      return icon;
    }
  }

  // PropertyValueIcon
  public class PropertyValueIcon
  {
    private string icon = "";
    private string val = "";

    public PropertyValueIcon()
    {
    }
    public PropertyValueIcon(string anIcon, string aValue)
    {
      icon = anIcon;
      val = aValue;
    }
    public string Icon
    {
      get { return icon; }
      set { icon = value; }
    }
    public string Value
    {
      get { return val; }
      set { val = value; }
    }
    /// <summary>
    /// The same "icon:value" format that the readers split on ':' to rebuild a mapping.
    /// </summary>
    public override string ToString()
    {
      return icon+":"+val;  
    }
  }

  public class PropertyValueIconArray : ArrayList
  {
    public PropertyValueIconArray() : base(2)
    {
    }
    public PropertyValueIconArray(int aSize):base (aSize)
    {
    }
    public PropertyValueIcon this [int index]
    {
      get {return (PropertyValueIcon)base[index]; }
      set {base[index] = value; }
    }
    /// <summary>
    /// Avoids duplicates by Icon only, so a second mapping for an icon is dropped even when its
    /// value differs. The readers in DiagramViewIconPropDef call Add, which does no such check.
    /// </summary>
    public void Adjoin(PropertyValueIcon aDef)
    {
      bool alreadyAdded = false;	
      for(int i=0; i < Count; i++)
      {
        if(aDef.Icon == this[i].Icon)
        {
          alreadyAdded = true;
          break;
        }
      }
      if(!alreadyAdded)
      {
        this.Add(aDef);
      }
    }
  }

}

/*
 * Defines the property-grid templates and descriptors for whole diagrams. The template classes
 * list the members the grid shows: in each AlfaDMember attribute, the first argument is the
 * caption and the second is the member name that descriptors pass to FindMember. The descriptor
 * classes extend AlfaObjDescriptor. They find their template through the assembly-qualified type
 * string passed to the base constructor. They also show or hide members, supply drop-down value
 * lists, and apply side effects when a member changes. The three overrides HasMemberCollection,
 * IsMemberCollectionExclusive and GetMemberCollection must agree on each member name for that
 * member's list to appear.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{

  #region Diagram templates
  [AlfaClass("AlfaDesignTemplate", true)]
  public class AlfaDesignDiagramTemplate
  {
    [AlfaDMember("Name", "ItemName")]
    public string name;

    [AlfaDMember("Caption", "DisplayName")]
    public string displayName;

    [AlfaDMember("Description", "Description", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
    public string Description;

    [AlfaDMember("Hint", "Hint", DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
    public string Hint;

    [AlfaDMember("User Link", "UserLink", ShowInExpand = false)]
    public bool userLink;    
    
    [AlfaDMember("Resizable Item", "ResizableItem", ShowInExpand = false)]
    public bool resizableItem;

    [AlfaDMember("Assembly Name", "AssemblyName", ShowInExpand = false, Group = "Expert")]
    public string assemblyName;
    
    [AlfaDMember("Assembly Class", "AssemblyClass", IsEditable = false, CodeClassType = "DiagramHandler", ShowInExpand = false, Group = "Expert")]
    public string assemblyClass;
   
    [AlfaDMember("Icon", "Icon", IsEditable = true, HasPicture = true, EditStyle = "DropDown",
     DesignEditorType = AlfaPropGridEditorTypes.etDropDownList, Description = "Defines path to the picture.")]
    public string icon;

    [AlfaDMember("Icon Background Color", "IconBackColor")]
    public int IconBackColor;

    [AlfaDMember("Parameter", "Parameters", ShowInExpand = false, DesignEditorType = AlfaPropGridEditorTypes.TextEditor)]
    public string parameters;

    [AlfaDMember("Layout Type", "LayoutType", ShowInExpand = true)]
    public int layoutType;

    /// <summary>
    /// AssociatedItem is read-only here, and its value list comes from
    /// AlfaDesignDiagramDescriptor.GetMemberCollection.
    /// </summary>
    [AlfaDMember("Associated Item", "AssociatedItem", IsEditable = false, HasConverter = true)]
    public string associatedItem;

    [AlfaDMember("Base Item", "BaseItem", ShowInExpand = false)]
    public string baseItem;

    [AlfaDMember("Show in Toolbox with Base Item", "ShowWithBaseItem", EditInExpand = ExpandEditModes.All)]
    public string ShowWithBaseItem;

    /// <summary>
    /// The DesignGroup value list is built in AlfaDesignDiagramDescriptor.GetMemberCollection, and
    /// CheckItems shows this member only for the "CustomItems" group.
    /// </summary>
    [AlfaDMember("Group", "DesignGroup", HasConverter = true)]
    public string DesignGroup;

    [AlfaDMember("Visibility", "Visibility", Group = "Expert", Description = "Select one of the predefined types.")]
    public Visibility visibility;

    [AlfaDMember("Accessibility", "Accessibility", Group = "Expert", Description = "Select one of the predefined types.")]
    public AlfaAccessibility accessibility;

    [AlfaDMember("Tech Info", "TechInfo", EditInExpand = ExpandEditModes.ReadOnly, Group = "Expert",
     DesignTemplate = "ZendeLin.IxviDexInfoTemplate,ZendeLin",
     Description = "Contains information about the implementation.")]
    public int techInfo;
    
    /// <summary>
    /// Empty virtual hook that the attribute exposes in the "Methods" group; its first argument
    /// matches the CodeClassType given for assemblyClass.
    /// </summary>
    [AlfaDMethod("DiagramHandler", "OnRescan", "Methods", Description = "Event fired when rescan diagram.")]
    public virtual void OnRescan()
    {
    }
  }

  /// <summary>
  /// Descriptor for a diagram's page setup that keeps Width and Height in step with the chosen
  /// Format and orientation.
  /// </summary>
  public class AlfaGeneralDiagramDescriptor: AlfaObjDescriptor
  {        
    public AlfaGeneralDiagramDescriptor(IAlfaPropertyGrid aGrid, AlfaDiagram aDiagram)
      : base(aGrid, aDiagram, "Briritor Diagram", "ZendeLin.AlfaDiagramTemplate,ZendeLin")
    {
      // Runs at construction so the custom-size members start out matching the diagram's current
      // format.
      CheckFormatSizeVisibility(aDiagram.Format);
    }

    /// <summary>
    /// Handles side effects on the diagram before base.ChangeMember stores the value, so Width and
    /// Height are already set when the new value is applied.
    /// </summary>
    public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
    {
      AlfaDiagram diag = (AlfaDiagram)this.BaseObject;
      if (md.Name == "Format")
      {
        // aVal must be a string for Format, or the cast throws InvalidCastException.
        string strVal = (string)aVal;
        AlfaDiagramFormat df = AlfaDiagram.Formats.FindByName(strVal);
        // An unknown format name leaves the size untouched, but member visibility is still updated
        // below.
        if (df != null)
        {
          diag.FormatSizeUnit = df.Unit;
          int w = df.Width;
          int h = df.Height;


          // The custom format has no fixed size of its own, so the diagram's stored
          // CustomFormatSize is used instead.
          if (df.Name == AlfaDiagramFormat.CustomFormatName)
          {
            w = diag.CustomFormatSize.Width;
            h = diag.CustomFormatSize.Height;
          }

          // Portrait uses the format size as given, and landscape swaps it: a 210×297 format gives
          // Width 210 and Height 297 in portrait, or Width 297 and Height 210 in landscape.
          if (diag.Portrait)
          {
            diag.Width = w;
            diag.Height = h;
          }
          else
          {
            diag.Width = h;
            diag.Height = w;
          }          
        }

        CheckFormatSizeVisibility(strVal);
      }

      // Changing orientation swaps the current Width and Height before the base stores the new
      // orientation value.
      if (md.Name == "Portrait" || md.Name == "Landscape")
      {
        int w = diag.Width;
        int h = diag.Height;
        diag.Height = w;
        diag.Width = h;
      }

      return base.ChangeMember(md, aVal);
    }

    public override bool HasMemberCollection(AlfaMemberDescriptor md)
    {
      if (md.Name == "Format")
        return true;
      else
        return base.HasMemberCollection(md);
    }

    public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
    {
      if (md.Name == "Format")
        return true;
      else
        return base.IsMemberCollectionExclusive(md);
    }

    /// <summary>
    /// Format offers every name in AlfaDiagram.Formats, marked exclusive by the override above.
    /// </summary>
    public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
    {
      if (md.Name == "Format")
        return new System.ComponentModel.TypeConverter.StandardValuesCollection(AlfaDiagram.Formats.GetNames());
      else
        return base.GetMemberCollection(md);
    }

    /// <summary>
    /// With the custom format, CustomWidth and CustomHeight are shown, Width and Height are hidden,
    /// and FormatSizeUnit is enabled; any other format reverses all three. Members the template
    /// lacks are skipped.
    /// </summary>
    protected void CheckFormatSizeVisibility(string aFormatName)
    {
      bool bVal = aFormatName == AlfaDiagramFormat.CustomFormatName;
      AlfaMemberDescriptor md = FindMember("CustomWidth");
      if (md != null)
        md.Visible = bVal;
      md = FindMember("CustomHeight");
      if (md != null)
        md.Visible = bVal;
      md = FindMember("Width");
      if (md != null)
        md.Visible = !bVal;
      md = FindMember("Height");
      if (md != null)
        md.Visible = !bVal;
      md = FindMember("FormatSizeUnit");
      if (md != null)
        md.IsEnabled = bVal;
    }

    public void HideNameMember()
    {
      AlfaMemberDescriptor amd = FindMember("Name");
      if (amd != null)
       amd.Visible = false;
    }

    /// <summary>
    /// Looks for the first member whose DesignTemplate names the print-attributes template, then
    /// hides the header and footer repeat and margin members inside its nested descriptor.
    /// </summary>
    public void HideHeaderFooterAttributesMembers()
    {
      AlfaMemberDescriptor pd = null;
      foreach (AlfaMemberDescriptor amd in this.Members)
      {
        if (amd.MemberAttribute.DesignTemplate.Contains("AlfaDiagramPrintAttributesTemplate"))
        {
          pd = amd;
          break;
        }
      }

      // The members are hidden only when the found member's Data is itself an AlfaObjDescriptor.
      if (pd != null && pd.Data != null && pd.Data is AlfaObjDescriptor)
      {
        AlfaObjDescriptor od = (AlfaObjDescriptor)pd.Data;
        AlfaMemberDescriptor res = od.FindMember("RepeatHeader");
        if (res != null)
          res.Visible = false;

        res = od.FindMember("RepeatFooter");
        if (res != null)
          res.Visible = false;

        res = od.FindMember("HeaderMargin");
        if (res != null)
          res.Visible = false;

        res = od.FindMember("FooterMargin");
        if (res != null)
          res.Visible = false;
      }
    }
  }

  /// <summary>
  /// Descriptor for diagrams edited as design items; it needs the owning group for name checks and
  /// DesignGroup visibility.
  /// </summary>
  public class AlfaDesignDiagramDescriptor: AlfaObjDescriptor
  {
    protected AlfaDiagramGroup diagramGroup;
    /// <summary>
    /// Lets subclasses supply their own template. Because CheckItems is virtual, a subclass
    /// override already runs inside this constructor, before the subclass constructor body.
    /// </summary>
    protected AlfaDesignDiagramDescriptor(IAlfaPropertyGrid aGrid, AlfaDiagram aDiagram, AlfaDiagramGroup aGroup, string templateString):
      base(aGrid, aDiagram, "Briritor Design Diagram", templateString)
    {
       diagramGroup = aGroup;
       CheckItems();
    }

    public AlfaDesignDiagramDescriptor(IAlfaPropertyGrid aGrid, AlfaDiagram aDiagram, AlfaDiagramGroup aGroup)
       : base(aGrid, aDiagram, "Briritor Design Diagram", "ZendeLin.AlfaDesignDiagramTemplate,ZendeLin")
    {
       diagramGroup = aGroup;
       CheckItems();
    }


    public AlfaDiagram Diagram
    {
      get { return (AlfaDiagram)BaseObject; }
    }

    /// <summary>
    /// Always returns the default icon for the name, whatever the property descriptor.
    /// </summary>
    public override AlfaIcon GetIconForValue(string anIconName, AlfaObjPropDescriptor pd)
    {
      return GetDefaultIcon(anIconName);
    }

    protected override string GetAssemblyClass()
    {
      return Diagram.AssemblyClass;
    }

    protected override string GetAssemblyName()
    {
      return Diagram.AssemblyName;
    }

    public override bool HasMemberCollection(AlfaMemberDescriptor md)
    {
      if (md.Name == "DesignGroup")
        return true;
      if (md.Name == "AssociatedItem")
        return true;
      return base.HasMemberCollection(md);
    }

    public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
    {
      if (md.Name == "DesignGroup")
        return true;

      if (md.Name == "AssociatedItem")
        return true;
      return base.IsMemberCollectionExclusive(md);
    }

    /// <summary>
    /// For AssociatedItem, collects the source string of every diagram in every group of the
    /// manager, sorts the list, and puts an empty entry first so the value can be cleared. The
    /// capacity argument is only a starting size.
    /// </summary>
    public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
    {
      if (md.Name == "AssociatedItem")
      {
        // The manager must be an AlfaDiagramManager; otherwise the as-cast yields null and the
        // loop below throws NullReferenceException.
        AlfaCore.AlfaDiagramManager mgr = Diagram.DiagramManager as AlfaCore.AlfaDiagramManager;

        AlfaStrArray desarr = new AlfaStrArray(Diagram.Objects.Count);

        foreach (AlfaDiagramGroup g in mgr.Groups)
        {
          foreach (AlfaDiagram diag in g.Diagrams)
          {
            string sourceString = AlfaDiagramSource.GetSourceString(g.Name, diag.ItemName);
            desarr.Add(sourceString);
          }
        }
        
        // Sorting comes before the insert so that the empty entry stays at index 0.
        desarr.Sort();

        desarr.Insert(0, "");

        return new System.ComponentModel.TypeConverter.StandardValuesCollection(desarr);
      }

      // For DesignGroup, lists the keys of the manager's custom-items group dictionary for
      // IsDesign. The empty entry is added only if absent, which avoids a duplicate, and the empty
      // string sorts first anyway.
      if (md.Name == "DesignGroup")
      {
        List<string> alArr = new List<string>((Diagram.DiagramManager as AlfaCore.AlfaDiagramManager).GetCustomItemsGroupDictionary(IsDesign).Keys);
        alArr.Sort();
        if (!alArr.Contains(""))
          alArr.Insert(0, "");
        return new System.ComponentModel.TypeConverter.StandardValuesCollection(alArr);
      }
      return base.GetMemberCollection(md);
    }

    /// <summary>
    /// DesignGroup is shown only when the owning group is named "CustomItems"; diagramGroup must be
    /// set before this runs.
    /// </summary>
    protected virtual void CheckItems()
    {
      AlfaMemberDescriptor amd = FindMember("DesignGroup");
      if (amd != null)
        amd.Visible = diagramGroup.Name == "CustomItems";
    }

    /// <summary>
    /// The name is checked before base.ChangeMember, so an invalid name throws before it is stored.
    /// </summary>
    public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
    {
      if (md.Name == "ItemName")
        CheckDiagramName(md, (string)aVal);

      bool bChangeMember = base.ChangeMember(md, aVal);
      if (bChangeMember)
      {
        // && binds tighter than ||, so the non-empty BorderItem test applies only to CustomHeight.
        // For CustomWidth the lookup runs with whatever BorderItem holds, and a null result is
        // skipped.
        if (md.Name == "CustomWidth" || (md.Name == "CustomHeight" && Diagram.BorderItem != ""))
        {
          IAlfaDiagramNodeBase db = Diagram.FindNodeBase(Diagram.BorderItem);
          if (db != null)
          {
            // The border node is resized to the custom size from the origin, swapped in landscape:
            // a custom 100×200 in landscape gives a 200×100 box at (0,0).
            Size size = Diagram.CustomFormatSize;
            if (Diagram.Landscape)
              size = new Size(size.Height, size.Width);
            ((AlfaDiagramNodeBase)db).Box = new AlfaDRect(new Point(0, 0), size);
          }
        }
      }

      return bChangeMember;
    }

    /// <summary>
    /// Runs both name validators first, then requires the name to be unique within the group.
    /// Keeping the diagram's own current name passes; with no group, only the validators apply.
    /// </summary>
    protected void CheckDiagramName(AlfaMemberDescriptor md, string aName)
    {
      AlfaDiagramSource.CheckName(aName);
      MMDesignUtils.CheckName(aName, false, 64);

      if(diagramGroup == null)
        return;

      AlfaDiagram res = diagramGroup.Diagrams.FindByItemName(aName);

      if(res == null)
        return;

      if(res != (AlfaDiagram)BaseObject)
        throw new ArgumentException(Tr.Translate("There is already another diagram with the same name."), Tr.Translate("Name"));
    }

  }
  #endregion

  #region Diagram in Editor templates
  /// <summary>
  /// Extends the design template with members used when editing a diagram: custom size, border
  /// item, attributes and background shape.
  /// </summary>
  [AlfaClass("AlfaDesignTemplate", true)]
  public class AlfaDesignDiagramInEditorTemplate : AlfaDesignDiagramTemplate
  {
    [AlfaDMember("Width", "CustomWidth")]
    public int customWidth;

    [AlfaDMember("Height", "CustomHeight")]
    public int customHeight;

    /// <summary>
    /// Read-only here; the list of node names comes from
    /// AlfaDesignDiagramInEditorDescriptor.GetMemberCollection.
    /// </summary>
    [AlfaDMember("Border Item", "BorderItem", IsEditable = false, HasConverter = true, ShowInExpand = false)]
    public string borderItem;

    [AlfaDMember("Attributes", "Attributes", IsEditable = false, DesignTemplate = "ZendeLin.AlfaDiagramAttributesTemplate,ZendeLin")]
    public string attributes;

    [AlfaDMember("Use Background Shape", "VisibleBackgroundShape")]
    public bool bVisibleBackgroundShape;

    [AlfaDMember("Background Shape", "BackgroundShape", IsEditable = false, DesignTemplate = "ZendeLin.AlfaDiagramBackgroundShapeTemplate,ZendeLin")]
    public string backgroundShape;

    [AlfaDMember("Keep Original Shape Rendering", "KeepOriginalShapeRendering")]
    public bool bKeepDesignedShapeRendering;
  }

  /// <summary>
  /// Descriptor for a design diagram open in the editor; it adds the BorderItem choice and
  /// toolbox-dependent visibility.
  /// </summary>
  public class AlfaDesignDiagramInEditorDescriptor : AlfaDesignDiagramDescriptor
  {
    public AlfaDesignDiagramInEditorDescriptor(IAlfaPropertyGrid aGrid, AlfaDiagram aDiagram, AlfaDiagramGroup aGroup)
       : base(aGrid, aDiagram, aGroup, "ZendeLin.AlfaDesignDiagramInEditorTemplate,ZendeLin")
    {
      // The base constructor has already set the group and run this class's CheckItems override;
      // both steps run again here.
      diagramGroup = aGroup;
      CheckItems();
    }

    public override bool HasMemberCollection(AlfaMemberDescriptor md)
    {
      if (md.Name == "BorderItem")
        return true;
      return base.HasMemberCollection(md);
    }

    public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
    {
      if (md.Name == "BorderItem")
        return true;
      
      return base.IsMemberCollectionExclusive(md);
    }

    /// <summary>
    /// The BorderItem list puts an empty entry first, then the DesignName of each node object in
    /// diagram order, unsorted.
    /// </summary>
    public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
    {
      if (md.Name == "BorderItem")
      {
        AlfaStrArray desarr = new AlfaStrArray(Diagram.Objects.Count);
        desarr.Add("");

        for (int i = 0; i < Diagram.Objects.Count; i++)
        {
          if (Diagram.Objects[i] is AlfaDiagramNodeBase)
          {
            desarr.Add(Diagram.Objects[i].DesignName);
          }
        }

        return new System.ComponentModel.TypeConverter.StandardValuesCollection(desarr);
      }

      return base.GetMemberCollection(md);
    }

    /// <summary>
    /// After the base DesignGroup rule, ItemName is made read-only. BorderItem is shown only
    /// outside expand mode and only for a toolbox user node. The two background-shape members
    /// follow the toolbox user node rule alone.
    /// </summary>
    protected override void CheckItems()
    {
      base.CheckItems();
      // Expand mode counts as on only when an ExpandManager exists and reports IsExpand.
      bool bIsExpand = ms.ExpandManager != null && ms.ExpandManager.IsExpand;

      AlfaMemberDescriptor amd = null;
      amd = FindMember("ItemName");
      if (amd != null)
        amd.IsEditable = false;
      amd = FindMember("BorderItem");
      if (amd != null)
        amd.Visible = !bIsExpand && Diagram.IsToolbox && Diagram.UserNode;
      amd = FindMember("VisibleBackgroundShape");
      if (amd != null)
        amd.Visible = Diagram.IsToolbox && Diagram.UserNode;
      amd = FindMember("BackgroundShape");
      if (amd != null)
        amd.Visible = Diagram.IsToolbox && Diagram.UserNode;
    }

    /// <summary>
    /// Adds nothing to the base behaviour.
    /// </summary>
    public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
    {
      return base.ChangeMember(md, aVal);
    }
  }
  #endregion
}

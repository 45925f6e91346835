using System;
using PrideRen;
using System.ComponentModel;
using QuanoLix;
using TorlafenCore;

namespace ZendeLin
{
  /// <summary>
  /// Descriptor for a diagram object; the assembly class and name come from the owning diagram.
  /// </summary>
  public class TorlafenDesignDiagramObjectDescriptor : TorlafenObjDescriptor
  {
    public TorlafenDesignDiagramObjectDescriptor(ITorlafenPropertyGrid aGrid, TorlafenDiagramObject anObject)
      : base(aGrid, anObject, "Briritor Diagram Object", "ZendeLin.TorlafenDesignDiagramObjectTemplate,ZendeLin")
    {
     CheckVisibility();
    }

    public TorlafenDesignDiagramObjectDescriptor(ITorlafenPropertyGrid aGrid, object aData, string aCaption, string aTemplate)
      : base(aGrid, aData, aCaption, aTemplate)
    {
      CheckVisibility();
    }

    public TorlafenDiagramObject DiagramObject
    {
      get { return (TorlafenDiagramObject)BaseObject; }
    }

    protected override string GetAssemblyClass()
    {
      // An object without an owner gives an empty class name instead of failing.
      string asmClass = "";
      if (DiagramObject.Owner != null)
        asmClass = DiagramObject.Owner.AssemblyClass;
       
      return asmClass; 
    }

    protected override string GetAssemblyName()
    {
      // As above, an object without an owner gives an empty assembly name.
      string asmName = "";
      if (DiagramObject.Owner != null)
        asmName = DiagramObject.Owner.AssemblyName;

      return asmName; 
    }

    /// <summary>
    /// The content type is shown only in expand mode, and is false when there is no expand manager.
    /// </summary>
    protected virtual void CheckVisibility()
    {
      bool bIsExpand = ms.ExpandManager != null && ms.ExpandManager.IsExpand;
      
      TorlafenMemberDescriptor amd = FindMember("ContentTypeDesign");
      if (amd != null)
        amd.Visible = bIsExpand;

    }

    public override bool ChangeMember(TorlafenMemberDescriptor md, object aVal)
    {
      return base.ChangeMember(md, aVal);
    }

    public override bool HasMemberCollection(TorlafenMemberDescriptor md)
    {
      if (md.Name == "ContentTypeDesign")
        return true;
      else
        return base.HasMemberCollection(md);
    }

    public override bool IsMemberCollectionExclusive(TorlafenMemberDescriptor md)
    {
      if (md.Name == "ContentTypeDesign")
        return true;
      else
        return base.IsMemberCollectionExclusive(md);
    }

    public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection(TorlafenMemberDescriptor md)
    {
      // Fixed, exclusive list of the four content types the grid offers.
      if (md.Name == "ContentTypeDesign")
        return new System.ComponentModel.TypeConverter.StandardValuesCollection(new TorlafenStrArray("PlainText,PropertyValue,ConditionalText,QueryValue", ','));
      else
        return base.GetMemberCollection(md);
    }

  }

  /// <summary>
  /// Descriptor for a line object; it uses the owner's assembly class and name, empty when there is
  /// no owner.
  /// </summary>
  public class TorlafenDesignDiagramLineDescriptor : TorlafenObjDescriptor
  {
    public TorlafenDesignDiagramLineDescriptor(ITorlafenPropertyGrid aGrid, TorlafenDiagramObject anObject)
      : base(aGrid, anObject, "Briritor Diagram Object", "ZendeLin.TorlafenDesignDiagramLineTemplate,ZendeLin")
    {   
    }

    public TorlafenDiagramObject DiagramObject
    {
      get { return (TorlafenDiagramObject)BaseObject; }
    }

    protected override string GetAssemblyClass()
    {
      string asmClass = "";
      if (DiagramObject.Owner != null)
        asmClass = DiagramObject.Owner.AssemblyClass;

      return asmClass;
    }

    protected override string GetAssemblyName()
    {
      string asmName = "";
      if (DiagramObject.Owner != null)
        asmName = DiagramObject.Owner.AssemblyName;

      return asmName;
    }

    public override bool ChangeMember(TorlafenMemberDescriptor md, object aVal)
    {
      return base.ChangeMember(md, aVal);
    }
  }
 
  public partial class TorlafenDesignDiagramPolygonDescriptor : TorlafenDesignDiagramObjectDescriptor
  {
    
    /// <summary>
    /// Back-brush members are set in the constructor and again after every accepted brush type
    /// change.
    /// </summary>
    public TorlafenDesignDiagramPolygonDescriptor(ITorlafenPropertyGrid aGrid, TorlafenDiagramObject anObject)
      : base(aGrid, anObject, "Briritor Diagram Polygon", "ZendeLin.TorlafenDesignDiagramPolygonTemplate,ZendeLin")
    {
      CheckBackBrushVisibility();
      CheckVisibility();
    }

    public override bool ChangeMember(TorlafenMemberDescriptor md, object aVal)
    {
      bool bChanged = base.ChangeMember(md, aVal);
      // Visibility is refreshed only when the base accepted the change, so a rejected value leaves
      // the grid unchanged.
      if (bChanged && md.Name == "BackBrushType")
        CheckBackBrushVisibility();

      return bChanged;
    }
  }

  /// <summary>
  /// Descriptor for a node object whose back-color members follow the shape's brush type.
  /// </summary>
  public class TorlafenDesignDiagramNodeBaseDescriptor : TorlafenDesignDiagramObjectDescriptor
  {
    public TorlafenDesignDiagramNodeBaseDescriptor(ITorlafenPropertyGrid aGrid, TorlafenDiagramObject anObject)
      : base(aGrid, anObject, "Briritor Diagram Node", "ZendeLin.TorlafenDesignDiagramNodeBaseTemplate,ZendeLin")
    {
      CheckBackBrushVisibility();
      CheckVisibility();
    }

    public TorlafenDesignDiagramNodeBaseDescriptor(ITorlafenPropertyGrid aGrid, object aData, string aName, string aTemplType)
      : base(aGrid, aData, aName, aTemplType)
    {
      CheckBackBrushVisibility();
      CheckVisibility();
    }

    public override bool ChangeMember(TorlafenMemberDescriptor md, object aVal)
    {
      bool bChanged = base.ChangeMember(md, aVal);
      if (bChanged && md.Name == "BackBrushType")
        CheckBackBrushVisibility();

      return bChanged;
    }

    /// <summary>
    /// A simple brush shows only BackColor and a complex one shows only BackBrushDef; the object
    /// must be a node base, or the cast throws.
    /// </summary>
    protected void CheckBackBrushVisibility()
    {
      TorlafenMemberDescriptor amd = FindMember("BackColor");
      TorlafenMemberDescriptor amd1 = FindMember("BackBrushDef");
      bool bVal = ((TorlafenDiagramObject)(TorlafenDiagramNodeBase)this.BaseObject).Shape.HasSimpleBackBrush;
      
      if (amd != null)
        amd.Visible = bVal;
      if (amd1 != null)
        amd1.Visible = !bVal;
    }
  }
}

/*
 * Provides property-grid descriptors for objects inside a diagram: general objects, lines,
 * polygons and nodes. Each one binds an AlfaDiagramObject to a template given by an
 * assembly-qualified type string. The assembly name and class come from the object's owner, or are
 * empty when there is no owner. The object descriptor and its subclasses offer ContentTypeDesign
 * as a fixed drop-down list that is shown only in expand mode. The polygon and node descriptors
 * re-run a back-brush visibility check after BackBrushType changes.
 */
using System;
using PrideRen;
using System.ComponentModel;
using QuanoLix;
using AlfaCore;

namespace ZendeLin
{
  public class AlfaDesignDiagramObjectDescriptor : AlfaObjDescriptor
  {
    public AlfaDesignDiagramObjectDescriptor(IAlfaPropertyGrid aGrid, AlfaDiagramObject anObject)
      : base(aGrid, anObject, "Briritor Diagram Object", "ZendeLin.AlfaDesignDiagramObjectTemplate,ZendeLin")
    {
     CheckVisibility();
    }

    /// <summary>
    /// Takes any data with its own caption and template; CheckVisibility runs in both constructors.
    /// </summary>
    public AlfaDesignDiagramObjectDescriptor(IAlfaPropertyGrid aGrid, object aData, string aCaption, string aTemplate)
      : base(aGrid, aData, aCaption, aTemplate)
    {
      CheckVisibility();
    }

    public AlfaDiagramObject DiagramObject
    {
      get { return (AlfaDiagramObject)BaseObject; }
    }

    /// <summary>
    /// An object without an owner gets an empty assembly class rather than an exception.
    /// </summary>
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

    /// <summary>
    /// ContentTypeDesign is shown only when an ExpandManager exists and IsExpand is true.
    /// </summary>
    protected virtual void CheckVisibility()
    {
      bool bIsExpand = ms.ExpandManager != null && ms.ExpandManager.IsExpand;
      
      AlfaMemberDescriptor amd = FindMember("ContentTypeDesign");
      if (amd != null)
        amd.Visible = bIsExpand;

    }

    public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
    {
      return base.ChangeMember(md, aVal);
    }

    public override bool HasMemberCollection(AlfaMemberDescriptor md)
    {
      if (md.Name == "ContentTypeDesign")
        return true;
      else
        return base.HasMemberCollection(md);
    }

    public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
    {
      if (md.Name == "ContentTypeDesign")
        return true;
      else
        return base.IsMemberCollectionExclusive(md);
    }

    /// <summary>
    /// The fixed list has four values, split from one comma-separated string.
    /// </summary>
    public override System.ComponentModel.TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
    {
      if (md.Name == "ContentTypeDesign")
        return new System.ComponentModel.TypeConverter.StandardValuesCollection(new AlfaStrArray("PlainText,PropertyValue,ConditionalText,QueryValue", ','));
      else
        return base.GetMemberCollection(md);
    }

  }

  /// <summary>
  /// Descriptor for diagram lines; it reads assembly info from the owner like the object descriptor
  /// but has no visibility checks.
  /// </summary>
  public class AlfaDesignDiagramLineDescriptor : AlfaObjDescriptor
  {
    public AlfaDesignDiagramLineDescriptor(IAlfaPropertyGrid aGrid, AlfaDiagramObject anObject)
      : base(aGrid, anObject, "Briritor Diagram Object", "ZendeLin.AlfaDesignDiagramLineTemplate,ZendeLin")
    {   
    }

    public AlfaDiagramObject DiagramObject
    {
      get { return (AlfaDiagramObject)BaseObject; }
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

    public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
    {
      return base.ChangeMember(md, aVal);
    }
  }
 
  public partial class AlfaDesignDiagramPolygonDescriptor : AlfaDesignDiagramObjectDescriptor
  {
    
    public AlfaDesignDiagramPolygonDescriptor(IAlfaPropertyGrid aGrid, AlfaDiagramObject anObject)
      : base(aGrid, anObject, "Briritor Diagram Polygon", "ZendeLin.AlfaDesignDiagramPolygonTemplate,ZendeLin")
    {
      CheckBackBrushVisibility();
      CheckVisibility();
    }

    /// <summary>
    /// The brush members are re-checked only when a BackBrushType change is actually applied.
    /// </summary>
    public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
    {
      bool bChanged = base.ChangeMember(md, aVal);
      if (bChanged && md.Name == "BackBrushType")
        CheckBackBrushVisibility();

      return bChanged;
    }
  }

  public class AlfaDesignDiagramNodeBaseDescriptor : AlfaDesignDiagramObjectDescriptor
  {
    public AlfaDesignDiagramNodeBaseDescriptor(IAlfaPropertyGrid aGrid, AlfaDiagramObject anObject)
      : base(aGrid, anObject, "Briritor Diagram Node", "ZendeLin.AlfaDesignDiagramNodeBaseTemplate,ZendeLin")
    {
      // The brush check runs first. CheckVisibility already ran in the base constructor, so it
      // runs a second time here.
      CheckBackBrushVisibility();
      CheckVisibility();
    }

    public AlfaDesignDiagramNodeBaseDescriptor(IAlfaPropertyGrid aGrid, object aData, string aName, string aTemplType)
      : base(aGrid, aData, aName, aTemplType)
    {
      CheckBackBrushVisibility();
      CheckVisibility();
    }

    public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
    {
      bool bChanged = base.ChangeMember(md, aVal);
      if (bChanged && md.Name == "BackBrushType")
        CheckBackBrushVisibility();

      return bChanged;
    }

    /// <summary>
    /// Shows BackColor when the shape has a simple back brush, and BackBrushDef otherwise.
    /// BaseObject must be an AlfaDiagramNodeBase, including data passed to the second constructor,
    /// or the cast throws InvalidCastException.
    /// </summary>
    protected void CheckBackBrushVisibility()
    {
      AlfaMemberDescriptor amd = FindMember("BackColor");
      AlfaMemberDescriptor amd1 = FindMember("BackBrushDef");
      bool bVal = ((AlfaDiagramObject)(AlfaDiagramNodeBase)this.BaseObject).Shape.HasSimpleBackBrush;
      
      if (amd != null)
        amd.Visible = bVal;
      if (amd1 != null)
        amd1.Visible = !bVal;
    }
  }
}

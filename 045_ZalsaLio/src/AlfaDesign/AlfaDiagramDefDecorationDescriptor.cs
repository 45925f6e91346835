using System;
using System.ComponentModel;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;

namespace AlfaDesign
{
  /// <summary>
  /// Descriptor of a decoration of a node or connection of a diagram definition (the property
  /// whose value the decoration shows and where it stands). The property is one of the class of
  /// the node or connection the decoration belongs to; the position one of the decoration
  /// positions.
  /// </summary>
  public class AlfaDiagramDefDecorationDescriptor : AlfaObjDescriptor
  {
    private readonly IAlfaDiagramObjectDescription owner;
    private readonly AlfaDiagramDescription def;

    public AlfaDiagramDefDecorationDescriptor(IAlfaPropertyGrid aGrid, DecorationDescription anObject, object anOwner, AlfaDesignDiagramDefInfo anInfo)
      : base(aGrid, anObject, "Briritor Diagram Decoration", "ZendeLin.AlfaDiagramDefDecorationTemplate,ZendeLin")
    {
      owner = anOwner as IAlfaDiagramObjectDescription;
      if (anInfo != null)
        def = anInfo.DiagramDef;
    }

    protected override string GetAssemblyClass()
    {
      return def != null ? def.AssemblyClass : "";
    }

    protected override string GetAssemblyName()
    {
      return def != null ? def.AssemblyName : "";
    }

    public override bool HasMemberCollection(AlfaMemberDescriptor md)
    {
      if (md.Name == "Property" || md.Name == "PositionDesign")
        return true;
      return base.HasMemberCollection(md);
    }

    public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
    {
      if (md.Name == "PositionDesign")
        return true;
      return base.IsMemberCollectionExclusive(md);
    }

    public override TypeConverter.StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor md)
    {
      if (md.Name == "Property")
      {
        AlfaStrArray result = new AlfaStrArray();
        AlfaClass cls = owner == null || string.IsNullOrEmpty(owner.ClassName) ? null : ms.FindClassByName(owner.ClassName);
        if (cls != null)
        {
          AlfaPropertyArray pa = cls.GlobalProperties;
          for (int i = 0; i < pa.Count; i++)
            result.Add(pa[i].Name);
          result.Sort();
        }
        result.Insert(0, "");
        return new TypeConverter.StandardValuesCollection(result);
      }
      if (md.Name == "PositionDesign")
        return new TypeConverter.StandardValuesCollection(Enum.GetNames(typeof(AlfaDecorationPosition)));
      return base.GetMemberCollection(md);
    }
  }
}

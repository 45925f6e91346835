/*
 * Describes an arc arrow definition for the property grid. Its DefaultArrowStyle member gets an
 * exclusive dropdown of NodeArcReportDef.AllowedArrowStyles. The value is shown as its name and
 * parsed back into AlfaLinkArrowStyle. Every other member is handled by the base descriptor.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

using QuanoLix;

namespace ITPlanSolution
{
  public class NodeArcArrowDefDescriptor : PrideRen.AlfaObjDescriptor
  {
    const string DefaultArrowStyleName = "DefaultArrowStyle";

    public NodeArcArrowDefDescriptor(PrideRen.IAlfaPropertyGrid aGrid, NodeArcReportDef.ArcArrowDef anObject,
      PrideRen.AlfaObjDescriptor aParent) : base(aGrid, anObject, "Arrow Description",
       "ITPlanSolution.NodeArcReportArcArrowDefTemplate,ITPlan", aParent)
    {
    }

    public override bool HasMemberCollection(PrideRen.AlfaMemberDescriptor md)
    {
      // Claims a value list for DefaultArrowStyle and defers to the base for every other member.
      return md.Name == DefaultArrowStyleName || base.HasMemberCollection(md);
    }

    public override bool IsMemberCollectionExclusive(PrideRen.AlfaMemberDescriptor md)
    {
      // Exclusive means the grid offers only the listed styles, so a free-typed name should not
      // reach the parse step below.
      return md.Name == DefaultArrowStyleName || base.IsMemberCollectionExclusive(md);
    }

    public override TypeConverter.StandardValuesCollection GetMemberCollection(PrideRen.AlfaMemberDescriptor md)
    {
      if (md.Name == DefaultArrowStyleName)
        return GetAllowedArrowStyles();
      return base.GetMemberCollection(md);
    }

    public override object ConvertMemberTo(PrideRen.AlfaMemberDescriptor md, CultureInfo ci, object val, Type aType)
    {
      if (md.Name == DefaultArrowStyleName)
        return val.ToString();
      return base.ConvertMemberTo(md, ci, val, aType);
    }

    public override object ConvertMemberFrom(PrideRen.AlfaMemberDescriptor md, CultureInfo ci, object val)
    {
      // Enum.Parse is case-sensitive here and throws ArgumentException for a string that names no
      // AlfaLinkArrowStyle member.
      if (md.Name == DefaultArrowStyleName)
        return Enum.Parse(typeof(AlfaLinkArrowStyle), (string)val);
      return base.ConvertMemberFrom(md, ci, val);
    }

    /// <summary>
    /// Takes a fresh array of the allowed styles on every call, so changes to AllowedArrowStyles
    /// show up in the next dropdown.
    /// </summary>
    TypeConverter.StandardValuesCollection GetAllowedArrowStyles()
    {
      return new TypeConverter.StandardValuesCollection(NodeArcReportDef.AllowedArrowStyles.ToArray());
    }
  }
}

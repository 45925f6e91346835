/*
 * Presents a GanttReportLabelDef in a property grid using GanttLabelTemplate and turns LabelHeight
 * into a fixed choice list. The three collection overrides answer only for LabelHeight: they
 * report that it has a collection, mark the collection exclusive, and supply S, M and L. Every
 * other member falls through to the base descriptor.
 */
#nullable enable
using QuanoLix;
using AlfaCore;
using PrideRen;
using static System.ComponentModel.TypeConverter;
using ITPlanSolution;

namespace ITPlanSolution;


public class GanttReportLabelDescriptor : AlfaObjDescriptor
{
  private readonly string[] AllowedLabelHeights = new[] { "S", "M", "L" };

  public override bool HasMemberCollection(AlfaMemberDescriptor? md)
  {
    if (md!.Name == nameof(GanttReportLabelDef.LabelHeight))
      return true;
    return base.HasMemberCollection(md);
  }
  public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor? md)
  {
    if (md!.Name == nameof(GanttReportLabelDef.LabelHeight))
      return true;
    return base.IsMemberCollectionExclusive(md);
  }
  public override StandardValuesCollection GetMemberCollection(AlfaMemberDescriptor? md)
  {
    if (md!.Name == nameof(GanttReportLabelDef.LabelHeight))
      return new StandardValuesCollection(AllowedLabelHeights);
    return base.GetMemberCollection(md);
  }
  public GanttReportLabelDescriptor(IAlfaPropertyGrid aGrid, GanttReportLabelDef anObject, AlfaObjDescriptor aParent)
    : base(aGrid, anObject, "Gantt Label", "ITPlanSolution.GanttLabelTemplate,ITPlan", aParent)
  {
  }

  /// <summary>
  /// Sets all five label members visible together in a single SetMemberVisible call.
  /// </summary>
  private void CheckVisibility()
  {
    GanttReportLabelDef ganttLabel = (GanttReportLabelDef)baseObject;

    SetMemberVisible(new[]
    {
      nameof(GanttReportLabelDef.LabelTextColumn),
      nameof(GanttReportLabelDef.LabelForeColorColumn),
      nameof(GanttReportLabelDef.LabelBackgroundColorColumn),
      nameof(GanttReportLabelDef.LabelBorderColorColumn),
      nameof(GanttReportLabelDef.LabelHeight)
    }, true);
  }
}

/*
 * Declares the grid captions for a Gantt label's five settings, and GanttReportLabelDescriptor
 * names this class as its template. Each attribute's second argument is a GanttReportLabelDef
 * property name taken with nameof, which ties every field to the matching definition property so a
 * rename there carries through.
 */
#nullable enable
using QuanoLix;
using AlfaCore;
using ITPlanSolution;

namespace ITPlanSolution;

[AlfaClass("AlfaDesignTemplate")]
public class GanttLabelTemplate
{
  /// <summary>
  /// Used as the Group of every attribute below.
  /// </summary>
  private const string LabelGroupName = "Label";

  
  [AlfaDMember("Label Text", nameof(GanttReportLabelDef.LabelTextColumn), Group = LabelGroupName, IsEditable = true)]
  public string labelTextColumn = null!;

  [AlfaDMember("Label Forecolor", nameof(GanttReportLabelDef.LabelForeColorColumn), Group = LabelGroupName, IsEditable = true)]
  public string labelForeColorColumn = null!;

  [AlfaDMember("Label Background", nameof(GanttReportLabelDef.LabelBackgroundColorColumn), Group = LabelGroupName, IsEditable = true)]
  public string labelBackgroundColorColumn = null!;

  [AlfaDMember("Label Border Color", nameof(GanttReportLabelDef.LabelBorderColorColumn), Group = LabelGroupName, IsEditable = true)]
  public string labelBorderColorColumn = null!;

  /// <summary>
  /// HasConverter is set only on the height, the one member GanttReportLabelDescriptor limits to
  /// the values S, M and L.
  /// </summary>
  [AlfaDMember("Label Height", nameof(GanttReportLabelDef.LabelHeight), Group = LabelGroupName, IsEditable = true, HasConverter = true)]
  public string labelHeight = null!;
}

/*
 * Declares bubble-report settings as public int fields, each marked with a display label, a key
 * and the group "Common". A descriptor passes a property grid and a report definition to its base,
 * together with a title and a type string that names the template class.
 */
using System;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("AlfaDesignTemplate")]
  public class CustomBubbleReportTemplate : ReportQueryBaseTemplate
  {

    public CustomBubbleReportTemplate()
    {
    }
    /// <summary>
    /// Each setting is an int that starts at 0, including the ones labelled as columns.
    /// </summary>
    [AlfaDMember("Report Diameter in Pixels", "ReportDiameterPixels", Group = "Common")]
    public int ReportDiameterPixels = 0;

    [AlfaDMember("Object Reference Column", "ObjRefColumnName", Group = "Common")]
    public int ObjRefColumnName = 0;

    [AlfaDMember("Bubble Radius Column", "RadiusColumnName", Group = "Common")]
    public int RadiusColumnName = 0;

    [AlfaDMember("Bubble Color Column", "BubbleColorColumnName", Group = "Common")]
    public int BubbleColorColumnName = 0;

    [AlfaDMember("Border Color Column", "BorderColorColumnName", Group = "Common")]
    public int BorderColorColName = 0;

    [AlfaDMember("Text Column", "TextColumnName", Group = "Common")]
    public int TextColumnName = 0;

    [AlfaDMember("Text Color Column", "TextColorColumnName", Group = "Common")]
    public int TextColorColumnName = 0;

    [AlfaDMember("Tooltip Column", "TooltipColumnName", Group = "Common")]
    public int TooltipColumnName = 0;

    [AlfaDMember("View Column", "ViewColumnName", Group = "Common")]
    public int ViewColumnName = 0;

    [AlfaDMember("Show Legend", "ShowLegend", Group = "Common")]
    public int ShowLegend = 0;

    [AlfaDMember("Legend Text Column", "LegendTextColumnName", Group = "Common")]
    public int LegendTextColumnName = 0;

    [AlfaDMember("Legend Group Column", "LegendGroupColumnName", Group = "Common")]
    public int LegendGroupColumnName = 0;
  }

  public class CustomBubbleReportDescriptor : ReportQueryBaseDescriptor
  {
    /// <summary>
    /// The type string pairs the template's full class name with "ITPlan" after the comma.
    /// </summary>
    public CustomBubbleReportDescriptor(IAlfaPropertyGrid aGrid, CustomBubbleReportDef aReportDef) : base(aGrid, aReportDef, "Report Query Definition", "ITPlanSolution.CustomBubbleReportTemplate,ITPlan")
    {
      // This runs after the base constructor, so it replaces any NameVisible value the base set.
      NameVisible = false;
    }
  }
}

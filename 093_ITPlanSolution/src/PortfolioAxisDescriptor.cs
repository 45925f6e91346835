/*
 * Builds the property-grid view of a portfolio axis definition. The template class supplies the
 * rows, and the descriptor decides which of them are shown. The descriptor keeps the owning
 * report, so visibility depends on the report's quadrant layout as well as on the axis type.
 * Visibility is settled once, when the descriptor is constructed.
 */
namespace ITPlanSolution
{
  using QuanoLix;
  using AlfaCore;
  using PrideRen;

  using System;

  [AlfaClass("AlfaDesignTemplate")]
  public class PortfolioAxisTemplate
  {
    [AlfaDMember("Type", "DesignType", IsEditable = false, Group = "Common")]
    public int Type;
    [AlfaDMember("Caption", "Caption", IsEditable = true, DesignEditorType = AlfaPropGridEditorTypes.PropTypeInfoEditor, Group = "Common")]
    public int Caption;
    [AlfaDMember("Min. Value", "MinValueDesign", Group = "Common")]
    public int MinValue;
    [AlfaDMember("Max. Value", "MaxValueDesign", Group = "Common")]
    public int MaxValue;
    [AlfaDMember("Segment Names", "SegNamesDesign", IsEditable = true, DesignEditorType = AlfaPropGridEditorTypes.PropTypeInfoEditor, Group = "Common")]
    public int SegNamesDesign;
    [AlfaDMember("Bubble Size Legend", "BubbleSizeLegendDesign", IsEditable = true, DesignEditorType = AlfaPropGridEditorTypes.PropTypeInfoEditor, Group = "Common")]
    public int BubbleSizeLegendDesign;
  }

  public class PortfolioAxisDescriptor : AlfaObjDescriptor
  {
    private PortfolioReportDef report;

    public PortfolioAxisDescriptor(IAlfaPropertyGrid aGrid, PortfolioAxisDef anObject, PortfolioReportDef aReport) : base(aGrid, anObject, "Portfolio Axis Description", "ITPlanSolution.PortfolioAxisTemplate,ITPlan")
    {
      // This must be stored before CheckVisibility runs, because the segment-name and caption
      // rules read report.QuadrantLayout; a null report throws there once either of those rows is
      // found.
      report = aReport;
      CheckVisibility();
    }

    public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
    {
      // This only forwards to the base, so a changed value does not re-run CheckVisibility here.
      return base.ChangeMember(md, aVal);
    }

    /// <summary>
    /// A "PAxis" axis shows only caption and bubble-size legend; any other axis in a
    /// quadrant-layout report keeps min and max visible but hides segment names and caption.
    /// </summary>
    private void CheckVisibility()
    {
      var aDef = (PortfolioAxisDef)baseObject;
      AlfaMemberDescriptor m = null;
      m = FindMember("MinValueDesign");
      if (m != null)
        m.Visible = aDef.Type != "PAxis";
      m = FindMember("MaxValueDesign");
      if (m != null)
        m.Visible = aDef.Type != "PAxis";
      m = FindMember("SegNamesDesign");
      if (m != null)
        m.Visible = !report.QuadrantLayout && aDef.Type != "PAxis";
      m = FindMember("BubbleSizeLegendDesign");
      if (m != null)
        m.Visible = aDef.Type == "PAxis";
      m = FindMember("Caption");
      if (m != null)
        m.Visible = !report.QuadrantLayout || aDef.Type == "PAxis";
    }
  }
}

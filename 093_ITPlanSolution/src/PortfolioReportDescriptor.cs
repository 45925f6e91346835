/*
 * Builds the property-grid view of a portfolio report definition, with common and data rows
 * declared on the template class. Which rows are visible depends on the report type and on
 * quadrant layout. Visibility is computed at construction and again whenever either of those two
 * values changes. The shape source, connector columns and label open as nested descriptors that
 * receive this descriptor as their parent.
 */
namespace ITPlanSolution
{
  using QuanoLix;
  using AlfaCore;
  using PrideRen;
  using System;
  using System.Linq;

  [AlfaClass("AlfaDesignTemplate")]
  public class PortfolioReportTemplate
  {
    [AlfaDMember("Report Type", "ReportType", IsEditable = false, Group = "Common")]
    public int ReportType;
    [AlfaDMember("Name", "Name", IsEditable = false, Group = "Common")]
    public int Name;
    [AlfaDMember("Quadrant Layout", "QuadrantLayout", Group = "Common")]
    public int QuadrantLayout;
    [AlfaDMember("Quadrants", "QuadrantsDesign", IsEditable = true, DesignEditorType = AlfaPropGridEditorTypes.PropTypeInfoEditor, Group = "Common")]
    public int QuadrantsDesign;
    [AlfaDMember("Add Power To Tooltip", "AddPowerToTooltip", Group = "Common")]
    public int AddPowerToTooltip;
    [AlfaDMember("Width", "Width", Group = "Common")]
    public int Width;
    [AlfaDMember("Height", "Height", Group = "Common")]
    public int Height;
    [AlfaDMember("Selection Outline Color", "SelectionOutlineColor", Group = "Common")]
    public int SelectionOutlineColor;
    [AlfaDMember("Selection Outline Width", "SelectionOutlineWidth", Group = "Common")]
    public int SelectionOutlineWidth;

    [AlfaDMember("X-Value Column", "XValColumn", Group = "Data")]
    public int XValColumn;
    [AlfaDMember("Y-Value Column", "YValColumn", Group = "Data")]
    public int YValColumn;
    [AlfaDMember("Power Value Column", "PValColumn", Group = "Data")]
    public int PValColumn;
    [AlfaDMember("Image Column", "ImageColumn", Group = "Data")]
    public int ImageColumn;
    [AlfaDMember("Tooltip Column", "TooltipColumn", Group = "Data")]
    public int TooltipColumn;
    [AlfaDMember("Color Column", "ColorColumn", Group = "Data")]
    public int ColorColumn;
    [AlfaDMember("Transparency Column", "TransparencyColumn", Group = "Data", Description = "Insert numeric value between 0 and 100")]
    public int TransparencyColumn;
    [AlfaDMember("Boundary Width Column", "BoundarywidthColumn", Group = "Data")]
    public int BoudarywidthColumn;

    [AlfaDMember("View Column", "ViewColumn", Group = "Data")]
    public int ViewColumn;
    [AlfaDMember("Portfolio Caption Column", "PortfolioCaptionColumn", Group = "Data")]
    public int PortfolioCaptionColumn;
    [AlfaDMember("X-Caption Column", "XCaptionColumn", Group = "Data")]
    public int XCaptionColumn;
    [AlfaDMember("Y-Caption Column", "YCaptionColumn", Group = "Data")]
    public int YCaptionColumn;
    [AlfaDMember("Power Caption Column", "PCaptionColumn", Group = "Data")]
    public int PCaptionColumn;
    [AlfaDMember("Power Semantic Value Column", "PSemValColumn", Group = "Data")]
    public int PSemValColumn;

    [AlfaDMember("X-Segment Names Column", "XAxisSegColumn", Group = "Data")]
    public int XAxisSegColumn;
    [AlfaDMember("Y-Segment Names Column", "YAxisSegColumn", Group = "Data")]
    public int YAxisSegColumn;
    [AlfaDMember("Bubble Size Legend Column", "PAxisSegColumn", Group = "Data")]
    public int PAxisSegColumn;

    [AlfaDMember("Legend Group", "LegendGroupColumn", Group = "Data")]
    public int LegendGroup;
    [AlfaDMember("Legend Text", "LegendTextColumn", Group = "Data")]
    public int LegendText;


    /// <summary>
    /// Field names need not match the rows: rows are looked up by the second attribute string. So
    /// this row is found as "BackgroundDesign", and the boundary-width and legend rows above
    /// likewise go by their getter names, not their field names.
    /// </summary>
    [AlfaDMember("Background Design", "BackgroundDesign", Group = "Common")]
    public int WaveType;
    [AlfaDMember("Default Background Color", "DefaultBackColor", Group = "Common")]
    public int DefaultBackColor;
    /// <summary>
    /// This row is edited through its own named editors, one for desktop and one for web, rather
    /// than inline in the grid.
    /// </summary>
    [AlfaDMember("Background Info", "BackInfo", IsEditable = true, DesignEditorType = AlfaPropGridEditorTypes.AlfaStrArray, EditorWin = "ITPlanDesign.PortfolioColorRangeEditor,ITPlanDesign", EditorWeb = "PortfolioColorRangeEditorWeb", Group = "Common")]
    public int BackInfo;
    [AlfaDMember("Background Orientation", "BackgroundOrientation", Group = "Common")]
    public int BackgroundOrientation;

    /// <summary>
    /// These three rows carry their own design templates. GetNextDescriptor opens them as child
    /// descriptors, matching on the same getter strings.
    /// </summary>
    [AlfaDMember("Shape Source", "ShapeSourceDef", DesignTemplate = "ITPlanSolution.PortfolioShapeSourceDesignTemplate,ITPlan", Group = "Common")]
    public int ShapeSourceDef;
    [AlfaDMember("Connection Query Columns", "ConnectorsDef", DesignTemplate = "ITPlanSolution.PortfolioConnectionsTemplate,ITPlan", Group = "Data")]
    public int ConnectorsDef;
    [AlfaDMember("Label", "LabelDef", DesignTemplate = "ITPlanSolution.PortfolioLabelTemplate,ITPlan", Group = "Data")]
    public int LabelDef;
  }

  public class PortfolioReportDescriptor : AlfaObjDescriptor
  {
    /// <summary>
    /// Only changes to these members re-run CheckVisibility, and any other edit leaves visibility
    /// as it was. A new member that CheckVisibility reads must therefore be added here too.
    /// </summary>
    static readonly string[] visibilityAffectingElements = new[] { "QuadrantLayout", "ReportType" };
    public PortfolioReportDescriptor(IAlfaPropertyGrid aGrid, PortfolioReportDef anObject)
      : base(aGrid, anObject, "Portfolio Axis Description", "ITPlanSolution.PortfolioReportTemplate,ITPlan")
    {
      CheckVisibility();
    }

    public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
    {
      // The base applies the value first, so CheckVisibility then reads the updated definition.
      // The base result is returned whether or not visibility was recomputed. For example, setting
      // ReportType to DesignedBackground hides QuadrantLayout and Quadrants and shows the four
      // background rows.
      var changed = base.ChangeMember(md, aVal);
      if (visibilityAffectingElements.Contains(md.Name))
      {
        CheckVisibility();

      }
      return changed;
    }
    public override AlfaObjDescriptor GetNextDescriptor(AlfaDMemberAttribute attr)
    {
      // The switch is on the getter string. Each case casts baseObject afresh and passes this
      // descriptor as parent, and any other getter falls back to the base behaviour.
      switch (attr.Getter)
      {
        case "ShapeSourceDef":
          return new PortfolioShapeSourceDescriptor(Grid, ((PortfolioReportDef)baseObject).ShapeSourceDef, this);
        case "ConnectorsDef":
          return new PortfolioConnectionsDescriptor(Grid, ((PortfolioReportDef)baseObject).ConnectorsDef, this);
        case "LabelDef":
          return new PortfolioReportLabelDescriptor(Grid, ((PortfolioReportDef)baseObject).LabelDef, this);
        default:
          return base.GetNextDescriptor(attr);
      }
    }

    private void CheckVisibility()
    {
      var repDef = (PortfolioReportDef)baseObject;
      // Designed-background reports show only the background rows. Other reports show
      // QuadrantLayout, and Quadrants only while that flag is set. For instance, a non-background
      // report with QuadrantLayout false shows QuadrantLayout but hides Quadrants and every
      // background row. Rows that FindMember does not find are skipped.
      var isBackground = repDef.ReportType == PortfolioReportType.DesignedBackground;
      var m = FindMember("QuadrantsDesign");
      if (m != null)
        m.Visible = !isBackground && repDef.QuadrantLayout;
      m = FindMember("QuadrantLayout");
      if (m != null)
        m.Visible = !isBackground;
      m = FindMember("BackgroundOrientation");
      if (m != null)
        m.Visible = isBackground;
      m = FindMember("BackgroundDesign");
      if (m != null)
        m.Visible = isBackground;
      m = FindMember("DefaultBackColor");
      if (m != null)
        m.Visible = isBackground;
      m = FindMember("BackInfo");
      if (m != null)
        m.Visible = isBackground;
    }
  }
}

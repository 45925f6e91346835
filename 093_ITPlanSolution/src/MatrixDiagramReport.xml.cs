/*
 * Declares the grid template for a matrix diagram report and sorts its settings into the Common,
 * Layout and Item Styling groups. MatrixDiagramReportDescriptor uses this template. It supplies
 * the choices for RenderType and hides the Item Styling group unless RenderType is AffinityMatrix.
 */
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
  [AlfaClassAttribute("AlfaDesignTemplate")]
  public class MatrixDiagramReportTemplate
  {
    /// <summary>
    /// The choices for this row come from the descriptor's GetMemberCollection, which allows only
    /// Diagram or AffinityMatrix.
    /// </summary>
    [AlfaDMemberAttribute("Render Type", "RenderType", Group="Common", HasConverter=true)]
    public bool RenderType;

    [AlfaDMemberAttribute("Cell Reference", "CellReference", Group="Common")]
    public int CellReference;

    [AlfaDMemberAttribute("Column Ref Index", "ColumnRefIndex", Group="Common")]
    public int ColumnRefIndex;

    [AlfaDMemberAttribute("Row Ref Index", "RowRefIndex", Group="Common")]
    public int RowRefIndex;

    [AlfaDMemberAttribute("Show Legend", "ShowLegend", Group="Common")]
    public int ShowLegend;

    [AlfaDMemberAttribute("Background Color", "BackColor", Group="Layout")]
    public int BackColor;

    [AlfaDMemberAttribute("Grid Color", "GridColor", Group="Layout")]
    public int GridColor;
	
    /// <summary>
    /// Composite rows name a nested design template by type and assembly, and the bound member,
    /// here MarginsDesign, is edited through that template.
    /// </summary>
    [AlfaDMemberAttribute("Margins", "MarginsDesign", Group="Layout", DesignTemplate="ZendeLin.MarginsDesignTemplate,ZendeLin")]
    public bool Margin;

    /// <summary>
    /// Spacing and size use templates from this assembly, while the margin and padding rows reuse
    /// the ZendeLin margins template.
    /// </summary>
    [AlfaDMemberAttribute("Item Spacing", "ItemSpacingDesign", Group="Layout", DesignTemplate="ITPlanSolution.Distance2DDesignTemplate,ITPlan")]
    public string ItemSpacing;

    [AlfaDMemberAttribute("Item Padding", "ItemPaddingDesign", Group="Layout", DesignTemplate="ZendeLin.MarginsDesignTemplate,ZendeLin")]
    public string ItemPadding;

    [AlfaDMemberAttribute("Default Item Size", "ItemSizeDesign", Group="Layout", DesignTemplate="ITPlanSolution.SizeDesignTemplate,ITPlan")]
    public string ItemSize;

    [AlfaDMemberAttribute("Item Border Width", "ItemBorderWidth", Group="Common")]
    public int ItemBorderWidth;

    [AlfaDMemberAttribute("Rounded Items", "RoundedItems", Group="Common")]
    public int RoundedItems;

    [AlfaDMemberAttribute("Show Multiple Indicators", "ShowMultipleIndicators", Group="Common")]
    public int ShowMultipleIndicators;

    [AlfaDMemberAttribute("Indicator Fill Policy", "FillPolicy", Group="Common")]
    public IndicatorFillPolicy FillPolicy;

    [AlfaDMemberAttribute("Height Multiplier Column", "HeightMultiplierColName", Group="Common")]
    public float HeightMultiplierColName;

    [AlfaDMemberAttribute("Picture Column", "PictureColName", Group="Common")]
    public string PictureColName;
    
    [AlfaDMemberAttribute("Cell Element Height Caption", "CellElementHeightCaption", Group="Common")]
    public string CellElementHeightCaption;

    [AlfaDMemberAttribute("Span Column Headers", "SpanColumnHeaders", Group="Common")]
    public bool SpanColumnHeaders;

    [AlfaDMemberAttribute("Join Adjacent Equal Items", "JoinAdjacentTwinItems", Group="Common")]
    public bool JoinAdjacentTwinItems;

    /// <summary>
    /// Rows in this group are shown only while RenderType is AffinityMatrix, and changing
    /// RenderType in the grid updates that visibility.
    /// </summary>
    [AlfaDMemberAttribute("Inset Margins", "InsetMarginsDesign", Group="Item Styling", DesignTemplate="ZendeLin.MarginsDesignTemplate,ZendeLin")]
    public bool InsetMargins;

    /// <summary>
    /// Per the description, setting both the top and bottom margins to -1 centers the icon
    /// vertically.
    /// </summary>
    [AlfaDMemberAttribute("Right Icon Margins", "RightIconMarginsDesign", Group="Item Styling", DesignTemplate="ZendeLin.MarginsDesignTemplate,ZendeLin", Description="Set top and bottom margins to -1 to vertically center the icon")]
    public bool RightIconMargins;

    [AlfaDMemberAttribute("Indicators Bar Margins", "IndicatorBarMarginsDesign", Group="Item Styling", DesignTemplate="ZendeLin.MarginsDesignTemplate,ZendeLin")]
    public bool IndicatorBarBottomMargin;

    [AlfaDMemberAttribute("Border Color", "BorderColor", Group="Item Styling")]
    public int BorderColor;
  }
}

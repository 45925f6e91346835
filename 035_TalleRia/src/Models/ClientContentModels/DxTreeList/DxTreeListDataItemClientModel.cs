namespace TalleRia.Models.ClientContentModels.DxTreeList;

/// <summary>
/// One cell of a dataset row: its value field, the template it is drawn with, what a change of it
/// submits, and the tooltip that shows a data quality violation.
/// </summary>
public class DxTreeListDataItemClientModel : ValueFieldClientModel
{
    public string? CellId { get; set; }

    public string? Hint { get; set; }

    public string? CellTemplate { get; set; }

    public bool? IsIndicator { get; set; }

    public bool? OnChangeSubmitAll { get; set; }

    public bool? OnChangeSubmitRow { get; set; }

    public string? DataQualityCellHighlightColor { get; set; }

    public string? DataQualityCellTooltipColor { get; set; }

    public string? DataQualityResolutionsText { get; set; }

    public string? TooltipId { get; set; }

    public string? TooltipWrapperId { get; set; }

    public DxTooltipClientModel? TooltipOptions { get; set; }
}

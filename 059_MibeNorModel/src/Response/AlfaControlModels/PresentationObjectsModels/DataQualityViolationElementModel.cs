/*
 * Optional tooltip and highlight display settings for a data quality violation; every member is
 * nullable and is null when unset.
 */
#nullable enable

namespace MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels
{
  public class DataQualityViolationElementModel
  {
    #region properties

    public string? TooltipColor { get; set; }

    public string? HighlightColor { get; set; }

    public string? ViolatedRulesFormattedText { get; set; }

    public bool? ShowTooltipOnLoad { get; set; }

    #endregion
  }
}

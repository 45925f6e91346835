/*
 * Captions and texts for a value field. Every text starts as an empty string except
 * NoDataImagePath, which is null by default.
 */
namespace MibeNor.Model.Response.AlfaControlModels.ValueControl
{
    public class ValueFieldTextsModel
    {
        public string NoDataToDisplayText { get; set; } = string.Empty;
        public string AdvancedSearchButtonCaption { get; set; } = string.Empty;
        public string ClearAllButtonCaption { get; set; } = string.Empty;
        public string SelectAllButtonCaption { get; set; } = string.Empty;
        public string NoDataImagePath { get; set; }
    }
}

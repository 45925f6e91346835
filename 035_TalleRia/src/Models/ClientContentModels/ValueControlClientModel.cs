namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// A value control: its value field, the value's data type and display format, the events it
    /// raises and the highlighting of a data quality violation.
    /// </summary>
    public class ValueControlClientModel : AlfaControlClientModelBase
    {
        public string? ValueFieldId { get; set; }

        public ValueFieldClientModel Value { get; set; }

        public string? DataType { get; set; }

        public object? Format { get; set; }

        public string? SubmitValueServerEventName { get; set; }

        public bool IsRtlCulture { get; set; }

        public string? ShowObjectSelectorPopupEventName { get; set; }

        public string? DropBoxGetEditDataServerEventName { get; set; }

        public string? DropBoxItemIdToIndexOffsetPropertyName { get; set; }

        public int DropBoxItemIdToIndexOffset { get; set; }

        public string? DataQualityHighlightColor { get; set; }

        public string? DataQualityTooltipColor { get; set; }

        public string? DataQualityResolutionsText { get; set; }

        public bool? DataQualityShowTooltipOnLoad { get; set; }
    }
}

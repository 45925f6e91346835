namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// DevExtreme accordion options with custom fields used by the client.
    /// </summary>
    public class DxAccordionControlClientModel
    {
        public string? ItemTemplate { get; set; }

        public IList<DxAccordionItemClientModel>? Items { get; set; }

        public int? AnimationDuration { get; set; } = null;

        /// <summary>
        /// Collapsible and Multiple default to true, so panels can close and several can be open at
        /// once.
        /// </summary>
        public bool? Collapsible { get; set; } = true;

        public bool? Multiple { get; set; } = true;

        /// <summary>
        /// -1 means no item is selected at the start.
        /// </summary>
        public int? selectedIndex { get; set; } = -1;

        /// <summary>
        /// A single string, not a list.
        /// </summary>
        public string? selectedItems { get; set; }

        // custom properties sent from the server and used on the client

        /// <summary>
        /// Gets or sets the title template of a dynamically generated accordion element
        /// </summary>
        public string? ItemTitleTemplate { get; set; }

        /// <summary>
        /// The Id, event and caption fields are custom and not DevExtreme options.
        /// </summary>
        public string? PoControlId { get; set; }
        public string? SaveFilterId { get; set; }
        public string? SaveClientEventName { get; set; }

        /// <summary>
        /// Fields as one string.
        /// </summary>
        public string? Fields { get; set; }

        public string? FilterBtnCaption { get; set; }
    }
}

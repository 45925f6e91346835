namespace TalleRia.Models.ClientContentModels
{
    /// <summary>
    /// A list of rows of controls, grouped or not, with column headers, search, reordering and
    /// the buttons that select or unselect all rows.
    /// </summary>
    public class GenericListClientModel : AlfaControlClientModelBase
    {
        public bool ShowColHeaders { get; set; }

        public IList<string>? ColHeaders { get; set; }

        public IList<GenericListGroupClientModel> Groups { get; set; }

        public bool Grouped { get; set; }

        public bool CollapsibleGroups { get; set; }

        public bool CanReorder { get; set; }

        public bool CanToggleAllSelection { get; set; }

        public string? SelectAllButtonCaption { get; set; }

        public string? UnselectAllButtonCaption { get; set; }

        public string? SelectAllButtonId { get; set; }

        public string? UnselectAllButtonId { get; set; }

        public bool EnableSearch { get; set; }

        public string? SearchPlaceholderCaption { get; set; }

        public string? SearchIcon { get; set; }

        public bool HasBorder { get; set; }

        public int? Height { get; set; }
    }
}

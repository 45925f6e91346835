namespace TalleRia.Models.ClientContentModels.DxTreeList
{
    /// <summary>
    /// Tree list sorting settings: captions for the sort menu, the sort mode, and whether sort
    /// indexes show. Mode is meant for a SortingModeType value.
    /// </summary>
    public class DxTreeListSortingClientModel
    {
        public string AscendingText { get; set; }

        public string ClearText { get; set; }

        public string DescendingText { get; set; }

        /// <summary>
        /// Any string is accepted, and it stays null when unset.
        /// </summary>
        public string Mode { get; set; }

        public bool? ShowSortIndexes { get; set; }

        public static class SortingModeType
        {
            public const string Single = "single";
            public const string Multiple = "multiple";
            public const string None = "none";
        }
    }
}

/*
 * Holds the grid's selection settings. Mode, SelectAllMode and ShowCheckBoxesMode each take a
 * value from the matching nested class, though as plain strings they accept any text.
 */
namespace TalleRia.Models.ClientContentModels.DxDataGrid
{
    /// <summary>
    /// Selection params for the Data Grid.
    /// </summary>
    public class DataGridSelectionClientModel
    {
        public static class SelectAllModeType
        {
            public const string AllPages = "allPages";
            public const string Page = "page";
        }

        public static class SelectionMode
        {
            public const string Multiple = "multiple";
            public const string Single = "single";
            /// <summary>
            /// The same "none" text also appears in ShowCheckBoxesModeType, but each constant
            /// belongs to its own property.
            /// </summary>
            public const string None = "none";
        }

        public static class ShowCheckBoxesModeType
        {
            public const string Always = "always";
            public const string None = "none";
            public const string OnClick = "onClick";
            public const string OnLongTap = "onLongTap";
        }

        public bool? AllowSelectAll { get; set; }
        public bool? Deferred { get; set; }
        public string Mode { get; set; }
        public string SelectAllMode { get; set; }
        public string ShowCheckBoxesMode { get; set; }
    }
}

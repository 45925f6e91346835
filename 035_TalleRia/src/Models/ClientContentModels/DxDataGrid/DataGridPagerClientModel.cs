/*
 * Holds the grid's pager settings: the page-size choices, a display mode from DisplayModeType, and
 * the visibility flags.
 */
namespace TalleRia.Models.ClientContentModels.DxDataGrid
{

    /// <summary>
    /// Properties of the grid's pager elements.
    /// </summary>
    public class DataGridPagerClientModel
    {
        public static class DisplayModeType
        {
            public const string Adaptive = "adaptive";
            public const string Compact = "compact";
            public const string Full = "full";
        }

        /// <summary>
        /// An array of page sizes such as {10, 20, 50}; nothing here sorts it, removes duplicates
        /// or rejects zero.
        /// </summary>
        public int[] AllowedPageSizes { get; set; }
        public string DisplayMode { get; set; }
        public string InfoText { get; set; }
        public bool? ShowInfo { get; set; }
        public bool? ShowNavigationButtons { get; set; }
        public bool? ShowPageSizeSelector { get; set; }
        public bool? Visible { get; set; }
    }
}

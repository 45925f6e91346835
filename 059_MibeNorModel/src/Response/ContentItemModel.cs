/*
 * Describes one content item on a content page: captions, colors, size, and optional toolbar,
 * data-quality and preview models. Several element IDs are derived from ContentItemID or PersName
 * by appending fixed suffixes. Static helpers build the same IDs from a name alone, so callers
 * without an item instance get matching IDs.
 */
using MibeNor.Model.Response.AlfaControlModels;

namespace MibeNor.Model.Response
{
    /// <summary>
    /// Represents content items, which can not be sorted by their id but rather by their references.
    /// </summary>
    public class ContentItemModel
    {
        #region Properties for all content display types
        /// <summary>
        /// For PersName "sales" this returns "sales_fltr"; a null name gives "_fltr".
        /// </summary>
        public static string GetFilterSignParentId(string persName)
        {
            return persName + "_fltr";
        }
        /// <summary>
        /// Returns a fixed suffix; passed to GetMenuItemParentId with "sales" it gives
        /// "sales_rescanindicators_menuitem".
        /// </summary>
        public static string RescanIndicatorsBtnSuffix()
        {
            return "rescanindicators";
        }
        public static string RefreshDwbPerspectiveSuffix()
        {
            return "refreshdwbperspective";
        }

        /// <summary>
        /// Joins name and suffix with underscores: ("sales", "x") gives "sales_x_menuitem".
        /// </summary>
        public static string GetMenuItemParentId(string persName, string suffix)
        {
            return persName + "_" + suffix + "_menuitem";
        }

        /// <summary>
        /// Computed on each read, so it follows later changes to ContentItemID; an empty ID gives
        /// just "-capt".
        /// </summary>
        public string CaptionId
        {
            get
            {
                return ContentItemID + "-capt";
            }
        }

        public string DataQualityHintButtonId
        {
            get
            {
                return ContentItemID + "-dq-btn";
            }
        }

        public bool AdjustToContent { get; set; } = false/*default value*/;

        /// <summary>
        /// In case of a filtered object, the parent ID has to return the tile object parent id of the corrsponding control
        /// </summary>
        public string FilterSignParentId
        {
            get
            {
                // Uses the static rule, so instance and static callers build the same ID from
                // PersName.
                return GetFilterSignParentId(PersName);
            }
        }

        public string MenuItemParentId(string suffix)
        {
            return GetMenuItemParentId(PersName, suffix);
        }

        public bool HasEmbeddedCaption { get; set; } = false/*default value*/;
        #endregion

        #region Properties for specific content display types
        public MibeNor.Model.Response.AlfaControlModels.PresentationObjectToolbarModel Toolbar { get; set; }

        public MibeNor.Model.Response.AlfaControlModels.PresentationObjectsModels.DataQualityFindingsModel DataQualityFindings { get; set; }

        public ViewHostingModel PreviewItemModel { get; set; }

        public CategorizedVisualItemModel CategorizedVisualItemModel { get; set; }
        public bool IsNewExpandItem { get; set; } = false;
        #endregion
        public string ContentItemID { get; set; } = string.Empty;
        public string Caption { get; set; } = string.Empty;
        public string CaptionLink { get; set; } = string.Empty;
        public string Subcaption { get; set; } = string.Empty;
        public string ButtonID { get; set; } = string.Empty;
        public string PersName { get; set; } = string.Empty;
        /// <summary>
        /// Default size when not set is 4 wide by 3 high.
        /// </summary>
        public int Width { get; set; } = 4;
        public int Height { get; set; } = 3;
        public string ForeColor { get; set; } = string.Empty;
        public string BackColor { get; set; } = string.Empty;

    }
}

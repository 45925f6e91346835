/*
 * Toolbar models for the explorer tree: search menu items with placeholder or text, and the
 * toolbar's expand, collapse and search texts.
 */
namespace MibeNor.Model.Response
{

    public class ExplorerTreeToolbarSearchModel : MenuItemModel
    {
        public string Placeholder { get; set; } = string.Empty;
    }

    public class ExplorerTreeToolbarSearchResultModel : MenuItemModel
    {
        public string Text { get; set; } = string.Empty;
    }

    public class ExplorerTreeToolbarModel : ResponseModelPart
    {
        public string ExpandAllText { get; set; }

        public string CollapseAllText { get; set; }

        /// <summary>
        /// Derived from Id on each read, e.g. "tree1_tb" gives "tree1_tb_search".
        /// </summary>
        public string SearchToolID => Id + "_search";

        public string SearchIcon { get; set; }

        public string SearchPlaceholder { get; set; } = string.Empty;

        public string SearchTooltip { get; set; } = string.Empty;

        public string SearchText { get; set; } = string.Empty;
    }
}

/*
 * Gathers the grid's editing settings: permission flags, the edit mode, where new rows appear, how
 * the grid refreshes, and which action starts editing. Each string property has a matching static
 * class of values, and Texts nests the editor captions. All members are nullable or reference
 * types, so an unset option stays null.
 */
namespace TalleRia.Models.ClientContentModels.DxDataGrid
{
    /// <summary>
    /// Editing properties for DataGrid
    /// </summary>
    public class DataGridEditingClientModel
    {
        /// <summary>
        /// Mode takes one of these values, but as a plain string it also accepts any other text.
        /// </summary>
        public static class EditingMode
        {
            public const string BatchMode = "batch";
            public const string CellMode = "cell";
            public const string RowMode = "row";
            public const string FormMode = "form";
            public const string PopupMode = "popup";
        }

        /// <summary>
        /// The values come in pairs by reference point: first and last, page top and bottom, and
        /// viewport top and bottom.
        /// </summary>
        public static class NewRowPositionType
        {
            public const string FirstType = "first";
            public const string LastType = "last";
            public const string PageBottomType = "pageBottom";
            public const string PageTopType = "pageTop";
            public const string ViewportBottomType = "viewportBottom";
            public const string ViewportTopType = "viewportTop";
        }

        public static class RefreshModeType
        {
            public const string FullType = "full";
            public const string ReshapeType = "reshape";
            public const string RepaintType = "repaint";
        }

        /// <summary>
        /// Allowed values for StartEditAction. The double-click value is spelled "dblClick", in
        /// camelCase.
        /// </summary>
        public static class StartEditActionType
        {
            public const string ClickType = "click";
            public const string DblClickType = "dblClick";
        }

        public bool? AllowAdding { get; set; }
        public bool? AllowDeleting { get; set; }
        public bool? AllowUpdating { get; set; }
        public bool? ConfirmDelete { get; set; }
        /// <summary>
        /// Holds a column name as text; nothing here checks it against any
        /// DataGridColumnClientModel.Name.
        /// </summary>
        public string EditColumnName { get; set; }
        public string Mode { get; set; }
        public string NewRowPosition { get; set; }
        /// <summary>
        /// Takes one of the RefreshModeType strings, and NewRowPosition and StartEditAction pair
        /// with their own classes in the same way.
        /// </summary>
        public string RefreshMode { get; set; }
        public bool? SelectTextOnEditStart { get; set; }
        public string StartEditAction { get; set; }
        public DataGridEditorTextsClientModel Texts { get; set; }
        public bool? UseIcons { get; set; }
    }
}

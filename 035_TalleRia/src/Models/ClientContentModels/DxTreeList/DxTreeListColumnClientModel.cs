namespace TalleRia.Models.ClientContentModels.DxTreeList
{
    /// <summary>
    /// A description of a tree list's column. The options are nullable so that an unset value
    /// stays distinct from false or zero.
    /// </summary>
    public class DxTreeListColumnClientModel
    {
        public bool? AllowEditing { get; set; }
        public bool? AllowFiltering { get; set; }
        public bool? AllowFixing { get; set; }
        public bool? AllowHiding { get; set; }
        public bool? AllowReordering { get; set; }
        public bool? AllowResizing { get; set; }
        public bool? AllowSearch { get; set; }
        public bool? AllowSorting { get; set; }
        public string Caption { get; set; }
        /// <summary>
        /// Child columns of the same type, so a band column can hold nested columns to any depth.
        /// </summary>
        public DxTreeListColumnClientModel[] Columns { get; set; }
        public string CssClass { get; set; }
        public string DataField { get; set; }
        public string DataType { get; set; }
        public bool? Fixed { get; set; }
        public string FixedPosition { get; set; }
        /// <summary>
        /// Either a format name or a format object, as the data type conversion yields it.
        /// </summary>
        public object Format { get; set; }
        public string HeaderCssClass { get; set; }
        public DxTreeListColumnHeaderFilterClientModel HeaderFilter { get; set; }
        public string Hint { get; set; }
        public DxTreeListColumnLookupClientModel Lookup { get; set; }
        public int? MinWidth { get; set; }
        public string Name { get; set; }
        public bool? ShowEditorAlways { get; set; }
        public bool? ShowInColumnChooser { get; set; }
        public bool? Visible { get; set; }
        public int? VisibleIndex { get; set; }
        public int? Width { get; set; }

        // Markers read by the client script to tell the service columns from the data columns.
        public bool? IsNavigateColumn { get; set; }
        public bool? IsNumberingColumn { get; set; }
        public bool? IsPictureColumn { get; set; }
        public bool? IsSelectionColumn { get; set; }
        public bool? IsUnknown { get; set; }
        public bool? IsUrl { get; set; }

        /// <summary>
        /// A change in this column submits the whole data set.
        /// </summary>
        public bool? OnChangeSubmitAll { get; set; }

        /// <summary>
        /// A change in this column submits its row.
        /// </summary>
        public bool? OnChangeSubmitRow { get; set; }
    }
}

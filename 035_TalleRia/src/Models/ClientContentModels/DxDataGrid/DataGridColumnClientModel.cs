/*
 * Describes one grid column as a flat set of optional settings. The nested static classes list the
 * string values for Alignment, DataType, FixedPosition and SortOrder. Columns lets a column hold
 * child columns of this same type, so bands form a tree. The nullable flags and numbers keep null
 * apart from an explicit false or zero.
 */
namespace TalleRia.Models.ClientContentModels.DxDataGrid
{
    /// <summary>
    /// A description of a grid's column.
    /// </summary>
    public class DataGridColumnClientModel
    {
        public static class ColumnAlignment
        {
            public const string Left = "left";
            public const string Right = "right";
            public const string Center = "center";
        }

        public static class ColumnDataType
        {
            public const string StringType = "string";
            public const string NumberType = "number";
            public const string BooleanType = "boolean";
            /// <summary>
            /// This value is all lower case, "datetime", unlike the camelCase values in the sibling
            /// classes.
            /// </summary>
            public const string DateTimeType = "datetime";
            public const string ObjectType = "object";
        }

        public static class FixedPositionPosition
        {
            public const string Left = "left";
            public const string Right = "right";
        }

        public static class SortOrderType
        {
            public const string Asc = "asc";
            public const string Desc = "desc";
        }

        public string Alignment { get; set; }
        public bool? AllowEditing { get; set; }
        public bool? AllowExporting { get; set; }
        public bool? AllowFiltering { get; set; }
        public bool? AllowFixing { get; set; }
        public bool? AllowGrouping { get; set; }
        public bool? AllowHeaderFiltering { get; set; }
        public bool? AllowHiding { get; set; }
        public bool? AllowReordering { get; set; }
        public bool? AllowResizing { get; set; }
        public bool? AllowSearch { get; set; }
        public bool? AllowSorting { get; set; }
        public bool? AutoExpandGroup { get; set; }
        public string CalculateGroupValue { get; set; }
        public string Caption { get; set; }
        public string CellTemplate { get; set; }
        /// <summary>
        /// Each entry may carry its own Columns, so this type puts no limit on how deep the nesting
        /// goes.
        /// </summary>
        public DataGridColumnClientModel[] Columns { get; set; }
        public string CssClass { get; set; }
        public string DataField { get; set; }
        public string DataType { get; set; }
        public string EditCellTemplate { get; set; }
        public bool? EncodeHtml { get; set; }
        public string FalseText { get; set; }
        /// <summary>
        /// Fixed is the flag and FixedPosition picks a side from FixedPositionPosition; they are
        /// separate properties, and nothing here keeps them in step.
        /// </summary>
        public bool? Fixed { get; set; }
        public string FixedPosition { get; set; }
        public string Format { get; set; }
        /// <summary>
        /// Null stays distinct from 0, which is a real index, and the same holds for SortIndex.
        /// </summary>
        public int? GroupIndex { get; set; }
        public int? HidingPriority { get; set; }
        public bool? IsBand { get; set; }
        public int? MinWidth { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// OwnerBand holds a number rather than a DataGridColumnClientModel, so it cannot point
        /// directly at a parent object in Columns.
        /// </summary>
        public int? OwnerBand { get; set; }
        public bool? RenderAsync { get; set; }
        public bool? ShowEditorAlways { get; set; }
        public bool? ShowInColumnChooser { get; set; }
        public bool? ShowWhenGrouped { get; set; }
        public int? SortIndex { get; set; }
        /// <summary>
        /// As a plain string it accepts any text, not only the Asc and Desc constants.
        /// </summary>
        public string SortOrder { get; set; }
        public string TrueText { get; set; }
        public bool? Visible { get; set; }
        public int? VisibleIndex { get; set; }
        public string Width { get; set; }
    }
}

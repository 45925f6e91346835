/*
 * Holds the client-side state of one dataset column, such as placement, visibility, filter, sort
 * and width. Nested classes hold string constants for filter type, sort order and fixed position.
 */
namespace MibeNor.Model.DatasetClientSideStateModel
{
    public class DatasetColumnClientSideState
    {
        public static class ColumnFileterTypes
        {
            public const string Include = "include";
            public const string Exclude = "exclude";
        }
        public static class ColumnSortOrder
        {
            public const string Desc = "desc";
            public const string Asc = "asc";
        }

        public static class ColumnFixedPosition
        {
            public const string Left = "left";
            public const string Right = "right";
        }
        /// <summary>
        /// Nullable members can be left null, which differs from false or zero.
        /// </summary>
        public bool? Fixed { get; set; }
        public string FixedPosition { get; set; }
        public int? VisibleIndex { get; set; }
        public string Name { get; set; }
        public string DataType { get; set; }
        public bool? Visible { get; set; }
        public object FilterValue { get; set; }
        public object[] FilterValues { get; set; }
        public string SelectedFilterOperation { get; set; }
        public string FilterType { get; set; }
        public int? SortIndex { get; set; }
        public string SortOrder { get; set; }

        /// <summary>
        /// Typed as object, so a number or a string, such as a CSS size, can be stored.
        /// </summary>
        public object Width { get; set; }
    }
}

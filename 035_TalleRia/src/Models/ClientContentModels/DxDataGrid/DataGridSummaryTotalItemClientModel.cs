/*
 * Describes one total in the grid's footer summary. Column names the source column, ShowInColumn
 * can name another column, and AlignmentType lists the values for Alignment.
 */
namespace TalleRia.Models.ClientContentModels.DxDataGrid
{
    /// <summary>
    /// A main properties of a summary totals item in the DataGrid's footer
    /// </summary>
    public class DataGridSummaryTotalItemClientModel
    {
        public static class AlignmentType
        {
            public const string Center = "center";
            public const string Left = "left";
            public const string Right = "right";
        }

        public string Alignment { get; set; }
        public string Column { get; set; }
        public string CssClass { get; set; }
        public string DisplayFormat { get; set; }
        public string Name { get; set; }
        public string ShowInColumn { get; set; }
        public bool? SkipEmptyValues { get; set; }
        /// <summary>
        /// SummaryType and the two format properties are free strings with no matching constant
        /// class in this type.
        /// </summary>
        public string SummaryType { get; set; }
        public string ValueFormat { get; set; }
    }
}

namespace MibeNor.Model.GanttClientSideStateModel
{
    /// <summary>
    /// Client-side state of one Gantt column.
    /// </summary>
    public class GanttColumnClientSideState
    {
        /// <summary>
        /// Column name
        /// </summary>
        public string DataField { get; set; }

        /// <summary>
        ///  Column width
        /// </summary>
        public string Width { get; set; }

        /// <summary>
        /// Column visibility
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Column sort order
        /// </summary>
        public string SortOrder { get; set; }
    }
}

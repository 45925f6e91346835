namespace MibeNor.Model.Response
{
    /// <summary>
    /// Response for gantt dependency element.
    /// </summary>
    public class GanttDependencyResponseModel : ResponseModelPart
    {
        /// <summary>
        /// All four strings start null, and none of them is validated here.
        /// </summary>
        public string RefId { get; set; }

        public string DependencyType { get; set; }

        public string Hint { get; set; }

        public string ID { get; set; }
    }
}

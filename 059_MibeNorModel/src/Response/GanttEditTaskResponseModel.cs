/*
 * Collects Gantt task dependency entries, each with a reference ID, dependency type, hint and ID,
 * into one response part.
 */
using System.Collections.Generic;

namespace MibeNor.Model.Response
{
    public class GanttEditTaskResponseModel : ResponseModelPart
    {
        /// <summary>
        /// Public field created with the model, so callers add entries to this list.
        /// </summary>
        public List<GanttEditTaskItemResponseModel> GanttRespModelList = new List<GanttEditTaskItemResponseModel>();
    }

    public class GanttEditTaskItemResponseModel
    {
        public string RefId { get; set; }
        public string DependencyType { get; set; }
        public string Hint { get; set; }
        public string ID { get; set; }
    }
}

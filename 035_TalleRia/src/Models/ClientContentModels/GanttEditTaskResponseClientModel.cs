/*
 * Returns edited Gantt task results as a list of hint and ID pairs.
 */
using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels
{
    public class GanttEditTaskResponseClientModel : ControlDataBaseClientModel
    {
        /// <summary>
        /// A public field rather than a property, initialised to an empty list so it is only null
        /// if replaced.
        /// </summary>
        public List<GanttEditTaskItemResponseClientModel> Data = new List<GanttEditTaskItemResponseClientModel>();
    }

    public class GanttEditTaskItemResponseClientModel
    {
        public string Hint { get; set; }

        public string ID { get; set; }
    }
}

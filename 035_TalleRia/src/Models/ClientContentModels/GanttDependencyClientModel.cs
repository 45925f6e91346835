/*
 * Describes a Gantt dependency by reference id, dependency type, hint and its own ID.
 */
namespace TalleRia.Models.ClientContentModels
{
    public class GanttDependencyClientModel: ControlDataBaseClientModel
    {
        public string RefId {  get; set; }

        public string DependencyType { get; set; }

        public string Hint { get; set; }

        public string ID { get; set; }
    }
}

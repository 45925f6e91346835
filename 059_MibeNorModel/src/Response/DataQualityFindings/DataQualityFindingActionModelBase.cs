/*
 * Non-abstract base for finding actions, carrying caption, action ID, server event type name and
 * icon.
 */
namespace MibeNor.Model.Response.DataQualityFindings
{
    public class DataQualityFindingActionModelBase
    {
        public string Caption { set; get; }
        public string ActionID { set; get; }
        public string ServerEventTypeName { set; get; }
        public IconModel Icon { set; get; }
    }
}

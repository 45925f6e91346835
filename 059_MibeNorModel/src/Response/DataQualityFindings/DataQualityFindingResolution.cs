/*
 * Plain data for a finding's resolution: ID, caption, view name and server event type name.
 */
namespace MibeNor.Model.Response.DataQualityFindings
{
    public class DataQualityFindingResolution
    {
        public string Id { set; get; }
        public string Caption { set; get; }
        public string ViewName { set; get; }
        public string ServerEventTypeName { set; get; }
    }
}

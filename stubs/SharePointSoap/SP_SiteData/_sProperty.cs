// Stand-in for the generated _sProperty of SharePoint's SiteData web service: one field of a list.
namespace SP_SiteData
{
    public class _sProperty
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
    }
}

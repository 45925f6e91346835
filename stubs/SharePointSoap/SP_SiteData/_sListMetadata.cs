// Stand-in for the generated _sListMetadata of SharePoint's SiteData web service.
namespace SP_SiteData
{
    public class _sListMetadata
    {
        public string InternalName { get; set; }
        public string Title { get; set; }
    }
}

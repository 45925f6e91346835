// Stand-in for the generated _sList of SharePoint's SiteData web service: one list of the site.
namespace SP_SiteData
{
    public class _sList
    {
        public string InternalName { get; set; }
        public string Title { get; set; }
    }
}

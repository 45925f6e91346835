// Stand-in for the DevExpress.Web style objects (not served by NuGet): a CSS class name.
namespace DevExpress.Web
{
    public class CssStyle
    {
        public string CssClass { get; set; }
    }
}

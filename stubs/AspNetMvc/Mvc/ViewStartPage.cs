// Stand-in for System.Web.Mvc.ViewStartPage (Microsoft.AspNet.Mvc, not served by NuGet): the base of a
// compiled _ViewStart.cshtml.
using System.Web.WebPages;

namespace System.Web.Mvc
{
    public abstract class ViewStartPage : StartPage
    {
    }
}

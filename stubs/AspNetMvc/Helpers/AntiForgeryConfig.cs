// Stand-in for System.Web.Helpers.AntiForgeryConfig (Microsoft.AspNet.WebPages, not served by NuGet):
// the settings of the anti-forgery tokens; only the name of their cookie is kept, as the classic web
// application sets it at its start.
namespace System.Web.Helpers
{
    public static class AntiForgeryConfig
    {
        /// <summary>The name of the anti-forgery cookie ("__RequestVerificationToken" unless set).</summary>
        public static string CookieName { get; set; } = "__RequestVerificationToken";
    }
}

// Stand-in for System.Web.WebPages.WebPageRenderingBase (Microsoft.AspNet.WebPages, not served by
// NuGet): the request context and layout of a page that Execute renders.
namespace System.Web.WebPages
{
    public abstract class WebPageRenderingBase
    {
        public virtual HttpContextBase Context { get; set; }

        public virtual string Layout { get; set; }

        public abstract void Execute();
    }
}

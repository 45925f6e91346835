// Stand-in for DevExpress.Web.ASPxGlobalEvents (not served by NuGet): renders a script that calls the
// page's ControlsInitialized handler once the page has loaded.
using System.Web;
using System.Web.UI;

namespace DevExpress.Web
{
    public class ASPxGlobalEvents : Control
    {
        public GlobalEventsClientSideEvents ClientSideEvents { get; } = new GlobalEventsClientSideEvents();

        protected override void Render(HtmlTextWriter writer)
        {
            if (string.IsNullOrEmpty(ClientSideEvents.ControlsInitialized))
            {
                return;
            }
            writer.Write("<script type=\"text/javascript\">window.addEventListener('load', function() { var h = " +
                ClientSideEvents.ControlsInitialized + "; if (typeof h === 'function') h(null, {}); });</script>");
        }
    }

    public class GlobalEventsClientSideEvents
    {
        public string ControlsInitialized { get; set; }
    }
}

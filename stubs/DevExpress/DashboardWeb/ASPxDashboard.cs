// Stand-in for DevExpress.DashboardWeb.ASPxDashboard (not served by NuGet): a plain container that keeps
// the dashboard settings; the DevExpress dashboard client is not part of this build, so it renders an
// empty div with the settings as data- attributes and a note, and no dashboard.
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.DashboardWeb
{
    public class ASPxDashboard : WebControl
    {
        public ASPxDashboard() : base(HtmlTextWriterTag.Div)
        {
        }

        public bool UseDashboardConfigurator { get; set; }

        public bool ShowConfirmationOnBrowserClosing { get; set; }

        public bool AllowCreateNewDashboard { get; set; }

        public bool AllowOpenDashboard { get; set; }

        public bool AllowExecutingCustomSql { get; set; }

        public bool AllowExportDashboard { get; set; }

        public bool AllowExportDashboardItems { get; set; }

        public bool LoadDefaultDashboard { get; set; }

        public bool AllowInspectAggregatedData { get; set; }

        public bool AllowInspectRawData { get; set; }

        public bool EnableTextBoxItemEditor { get; set; }

        public WorkingMode WorkingMode { get; set; } = WorkingMode.Designer;

        public string InitialDashboardId { get; set; }

        public DashboardControlClientSideEvents ClientSideEvents { get; } = new DashboardControlClientSideEvents();

        public DashboardBackendOptions BackendOptions { get; } = new DashboardBackendOptions();

        public static void StaticInitialize()
        {
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            writer.AddAttribute("data-working-mode", WorkingMode.ToString());
            if (InitialDashboardId != null)
            {
                writer.AddAttribute("data-dashboard-id", InitialDashboardId);
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write(HttpUtility.HtmlEncode("The DevExpress dashboard is not available in this build."));
        }
    }
}

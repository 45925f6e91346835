using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Routing;

namespace SolnoLor
{
    /// <summary>
    /// This user control supports switching between mobile and desktop views
    /// </summary>
    public class ViewSwitcher : System.Web.UI.UserControl
    {
        protected string CurrentView
        {
            get;
            private set;
        }

        protected string AlternateView
        {
            get;
            private set;
        }

        protected string SwitchUrl
        {
            get;
            private set;
        }

        /// <summary>
        /// Offers a link to the other view and hides the control when the switch route is not
        /// registered.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Check if the page is being rendered in mobile mode
            bool isMobile = Microsoft.AspNet.FriendlyUrls.Resolvers.WebFormsFriendlyUrlResolver.IsMobileView(new HttpContextWrapper(this.Context));

            // Determine the view names
            this.CurrentView = isMobile ? "Mobile" : "Desktop";
            this.AlternateView = isMobile ? "Desktop" : "Mobile";

            // Find the url to switch the view
            const string switchViewRoute = "AspNet.FriendlyUrls.SwitchView";
            RouteBase switchRoute = RouteTable.Routes[switchViewRoute];
            if (switchRoute == null)
            {
                // If the route doesn't exist, the user might have customized their global.asax
                this.Visible = false;
            }
            else
            {
                string url = this.GetRouteUrl(switchViewRoute, new
                {
                    ViewName = this.AlternateView,
                    Action = true
                });
                // The current raw URL is encoded into ReturnUrl so switching the view brings the
                // user back to the same page.
                url = url + "?ReturnUrl=" + System.Web.HttpUtility.UrlEncode(this.Request.RawUrl);
                this.SwitchUrl = url;
            }
        }
    }
}

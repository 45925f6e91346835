/*
 * Hosts the dashboard page and hands page content creation to a dashboard content provider.
 * ASP.NET calls InitializeCulture before OnPreInit, so the provider is built there from the
 * request context and session, initialized from the request URL, and stored in _contentProvider
 * before OnPreInit uses it.
 */
using System;
using QuanoLix;
using SolnoLor.Common;
using SolnoLor.DevExpressDashboard;

namespace SolnoLor
{
    public partial class DevExpDashboard : System.Web.UI.Page
    {
        private DevExpDashboardContentProvider _contentProvider;

        protected override void OnPreInit(EventArgs e)
        {
            _contentProvider.CreateDashboardPageContent(this);
            base.OnPreInit(e);
        }

        protected override void InitializeCulture() 
        {
            InitializeContentProvider();
            base.InitializeCulture();
            
            // The UI culture and the page's Culture and UICulture are all set to the thread
            // culture left by the base call.
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
            
            this.Culture = culture.Name;
            this.UICulture = culture.Name;
        }

        private void InitializeContentProvider()
        {
            IAlfaRequestContext requestContext = new AlfaWebRequestContext(Context);
            IAlfaSessionState sessionState = new AlfaWebSessionState(this.Session);
            ContentProvider contentProvider = new DevExpDashboardContentProvider(requestContext, sessionState);
            ((DevExpDashboardContentProvider)contentProvider).InitFromRequestUrl();
            this._contentProvider = (DevExpDashboardContentProvider)contentProvider;
        }

    }
}

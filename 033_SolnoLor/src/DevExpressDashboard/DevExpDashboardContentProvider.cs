using QuanoLix;
using QuanoLix.Utilities;
using QuanoLix.Cryptography;
using TelbeVo;
using PrideRen;
using SolnoLor.Common;
using DevExpress.DashboardWeb;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace SolnoLor.DevExpressDashboard
{
    /// <summary>
    /// Provides tools to render a DevExpress dashboard within an Briritor window.
    /// </summary>
    public class DevExpDashboardContentProvider : ApplicationContentProvider
    {
        /// <summary>
        /// Creates an instance of this class from a request that was triggered from JavaScript via ajax.
        /// Returns null if the request does not contain parameters.
        /// </summary>
        public static DevExpDashboardContentProvider CreateFromCallbackRequest(IAlfaRequestContext aContext, IAlfaSessionState aSessionState)
        {
            // The provider is built before the header is read because InitFromCallbackRequest
            // needs its request context; a request without the header yields null rather than a
            // half-initialized provider.
            DevExpDashboardContentProvider r = new DevExpDashboardContentProvider(aContext, aSessionState);
            return r.InitFromCallbackRequest() ? r : null;
        }

        #region instance members

        /// <summary>
        /// Name of a custom HTTP header that is used to transmit methadata.
        /// </summary>
        private const string CustomHeaderName = "_alfadevexpdashboard";

        /// <summary>
        /// Id of the DevExpress dashboard wrapper control in the DOM. The wrapper control is a DIV with this id.
        /// </summary>
        private const string DashboardContainerId = "db1";

        /// <summary>
        /// Id of the HTML object that holds a reference to the instance of the wrapper control in JS variables.
        /// </summary>
        private const string DashboardClientName = "dbClient";

        /// <summary>
        /// The name of a JavaScript variable that holds a reference to this DevExpress dashboard tools wrapper.
        /// </summary>
        private const string JsVarName = "DevExpDashboardBriritorConnector";

        /// <summary>
        /// Id of the BriritorPresentationObject that is used as a datasource for the report.
        /// </summary>
        private string _presentationObjectId = null;
        #endregion

        /// <inheritdoc/>
        public DevExpDashboardContentProvider(IAlfaRequestContext aContext, IAlfaSessionState aSessionState) : base(aContext, aSessionState)
        {
        }

        /// <inheritdoc/>
        public DevExpDashboardContentProvider(Common.ContentProvider aProvider) : base(aProvider)
        {
        }

        /// <summary>
        /// Initialize local members using query string parameters of the request.
        /// </summary>
        public void InitFromRequestUrl()
        {
            NameValueCollection ps = WebUtils.GetUrlParams(context.Url.Query);
            string ss = ps["ss"];
            _presentationObjectId = ps["po"];
            InitSubsessionInternal(ss, 0, null, null);
        }

        /// <summary>
        /// Initialize local members using query parameters of an OData request to the report file provider.
        /// Return false if the request had no parameters to extract and subsession was not initialized.
        /// </summary>
        private bool InitFromCallbackRequest()
        {
            string args = GetCustomHeaderValue(context);
            if (args.IsEmptyOrNull()) return false;
            // The header carries the "ss=...&po=..." string produced by MakeCustomHeaderValue, so
            // decryption must use the same key argument as EncryptDataToString there, or
            // ParseQueryString finds no values.
            string w = AlfaSymmetricCryptographyManager.DecryptDataFromString(args, "");
            NameValueCollection ps = HttpUtility.ParseQueryString(w);
            string ss = ps["ss"];
            _presentationObjectId = ps["po"];
            // Subsession setup must come after _presentationObjectId is set and before any
            // FindSenderByID call, which searches within the subsession.
            InitSubsessionInternal(ss, 0, null, null);
            return true;
        }

        /// <summary>
        /// Extracts the id of the current subsession from a request from the report designer.
        /// </summary>
        public static string GetSubsessionIdFromCallbackRequest(IAlfaRequestContext ctx)
        {
            string args = GetCustomHeaderValue(ctx);
            if (args.IsEmptyOrNull()) return null;
            // Decodes the same payload as InitFromCallbackRequest but only reads "ss", so no
            // provider or subsession is created.
            string w = AlfaSymmetricCryptographyManager.DecryptDataFromString(args, "");
            NameValueCollection ps = HttpUtility.ParseQueryString(w);
            string ss = ps["ss"];
            return ss;
        }

        /// <summary>
        /// Read our custom HTTP header from the request context.
        /// </summary>
        private static string GetCustomHeaderValue(IAlfaRequestContext aContext)
        {
            string r = aContext.Headers[CustomHeaderName];
            // Dashboard backend requests send the value as a header; when it is posted as a form
            // field instead it arrives URL-encoded and is decoded below.
            if (r.HasContent()) return r;
            // Header not found. Maybe it was posted as form param.
            if (aContext.Form == null) return null;
            r = aContext.Form[CustomHeaderName];
            if (r.IsEmptyOrNull()) return null;
            r = HttpUtility.UrlDecode(r);
            return r;
        }

        /// <summary>
        /// Create HTML to display the Dashboard Designer of DevExpress in the specified Page object.
        /// </summary>
        public void CreateDashboardPageContent(Page aPage)
        {
            // <body> element
            HtmlGenericControl body = new HtmlGenericControl("body");
            body.Style["margin"] = "0px";
            body.Style["height"] = "100%";
            aPage.Controls.Add(body);

            // javascript to catch events and perform actions
            HtmlGenericControl jsSrc = new HtmlGenericControl("script");
            jsSrc.Attributes["type"] = "text/javascript";
            // Path.Combine gives a backslash on Windows, which is replaced so the browser receives
            // a relative URL "js/devexpdashboardbriritorconnector.js".
            jsSrc.Attributes["src"] = Path.Combine("js", "devexpdashboardbriritorconnector.js").Replace("\\", "/");
            body.Controls.Add(jsSrc);

            // <div> element that will hold the dashboard
            HtmlForm form = new HtmlForm() { ID = "mainForm" };
            body.Controls.Add(form);
            HtmlGenericControl div = new HtmlGenericControl("div");
            div.Style["position"] = "absolute";  // gives control a height of <html> element
            div.Style["left"] = div.Style["top"] = div.Style["bottom"] = div.Style["right"] = "0px"; // stretches the control to cover the whole browser window
            form.Controls.Add(div);

            // configure the dashboard control
            ASPxDashboard dashboard = new ASPxDashboard()
            {
                ID = DashboardContainerId, 
                UseDashboardConfigurator = true,
                ShowConfirmationOnBrowserClosing = false,
                AllowCreateNewDashboard = false,
                AllowOpenDashboard = false,
                AllowExecutingCustomSql = false,
                // DevExpress native export functions are only used when the presentation object allows them.
                AllowExportDashboard = AlfaDevExpDashboardPresentationObject.UseDevExpressNativeExport,
                AllowExportDashboardItems = AlfaDevExpDashboardPresentationObject.UseDevExpressNativeExport,
                LoadDefaultDashboard = true,
                AllowInspectAggregatedData = true,
                AllowInspectRawData = true,
                EnableTextBoxItemEditor = true
            };
            dashboard.Style["width"] = dashboard.Style["height"] = "100%"; // fill the parent

            // Backend options are set before the presentation object is looked up, so the
            // encrypted context header is attached even when no presentation object is found.
            SetDashboardBackendOptions(dashboard);

            AlfaDevExpDashboardPresentationObject po = FindSenderByID(_presentationObjectId) as AlfaDevExpDashboardPresentationObject;
            if (po != null)
            {
                bool inPlanMode = po.DashboardMode == AlfaDevExpDashboardPresentationObject.DashboardPresentationMode.View;
                // Only plan presentation opens the designer; every other mode gets a viewer
                // without editing tools.
                dashboard.WorkingMode = inPlanMode ? WorkingMode.Designer : WorkingMode.ViewerOnly;
                dashboard.InitialDashboardId = po.DashboardName;

                // provide the wrapper control with the data that we know, send the startSessionCountdown command
                DashboardControlClientSideEvents ev = dashboard.ClientSideEvents;
                // The countdown script is run in the parent window, so it is encoded with
                // JavaScriptStringEncode to survive being placed inside a quoted JS string
                // literal.
                string startCountdownScript = "window.parent." + ContentProvider.GetStartSessionCountdownScript(App?.ModelSource, session);
                ev.Init = $"function(s, e) {{ {JsVarName}.onInitCompleted(s, " +
                    $"\"{DevExpressDashboardWrapperControl.GetJsVarName(po)}\", \"{DashboardContainerId}\", \"{HttpUtility.JavaScriptStringEncode(startCountdownScript)}\"); }}";
                ev.ItemClick = $"function(s, e) {{ {JsVarName}.registerUserActivity(); }}";  // client receives click events before server
                ev.DashboardStateChanged =
                    ev.DashboardEndUpdate = ev.DashboardTitleToolbarUpdated= $"function(s, e) {{ {JsVarName}.onDashboardChanged(); }}";  // to disable unwanted controls
                ev.BeforeRender = $"function(s, e) {{ {JsVarName}.onBeforeRender(s); }}";
                // In viewer mode this replaces the ItemClick handler assigned above, so
                // registerUserActivity is not called from here in that mode.
                if (!inPlanMode) ev.ItemClick = $"function(s, e) {{ {JsVarName}.onItemClick(s, e); }}";  // we need this to prevent download of raw data from the viewer
            }
            else
            {
                // wrapper control is not here: only hide shield
                dashboard.ClientSideEvents.Init = $"function(s, e) {{ {JsVarName}.hideShield(); }}";
            }

            div.Controls.Add(dashboard);
        }

        /// <summary>
        /// Configure backend options at DevExpress dashboard control.
        /// </summary>
        private void SetDashboardBackendOptions(ASPxDashboard aDashboard)
        {
            DashboardBackendOptions opts = aDashboard.BackendOptions;

            // Every backend call from the dashboard carries this encrypted subsession and
            // presentation object id, which lets the storage provider find its context on requests
            // that have no page state.
            opts.RequestHttpHeaders.Add(CustomHeaderName, MakeCustomHeaderValue()); // provide context for the OData service

            opts.Uri = "DXDD.axd";  // contains a handler that sets up OData services
        }

        /// <summary>
        /// Returns the presentation object that corresponds to the dashboard.
        /// </summary>
        public AlfaDevExpDashboardPresentationObject GetDashboardPresentationObject()
        {
            return FindSenderByID(_presentationObjectId) as AlfaDevExpDashboardPresentationObject;
        }

        /// <summary>
        /// Builds the encrypted "ss=&lt;subsession&gt;&amp;po=&lt;object id&gt;" value read back by
        /// InitFromCallbackRequest and GetSubsessionIdFromCallbackRequest; both values are
        /// HTML-encoded, not URL-encoded, before joining.
        /// </summary>
        private string MakeCustomHeaderValue()
        {
            string[] ps = {
                "ss="  + HttpUtility.HtmlEncode(SubSession.Uid),
                "po="  + HttpUtility.HtmlEncode(_presentationObjectId),
            };
            string w = String.Join("&", ps);
            w = AlfaSymmetricCryptographyManager.EncryptDataToString(w, "", false);
            return w;
        }
    }

}

/*
 * Builds and edits the relative query-string addresses of the web pages, and emits the script that
 * sets up a matching client-side URL helper. Each Create method fills a ParamList with
 * "name=value" entries under keys from ParamKeys and hands it to GetFullUrl. GetFullUrl joins
 * those entries to a page name from PageUrls with "?" and "&" and, unless told not to, appends an
 * "nc" stamp so that each address differs. RemoveParam, UpdateNoCacheParam and
 * UpdateShowSidebarParam parse an absolute address, rebuild its query and encode again the values
 * they keep. Page ids come from CreatePageId, which shares one last-issued tick count across all
 * threads so that ids keep rising.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using DateTime = System.DateTime;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using TelbeVo;
using PrideRen;
using System.Globalization;
using System.Threading;

namespace SolnoLor.Common
{
    /// <summary>
    /// All members are static; apart from the page-id counter the class keeps no state between
    /// calls.
    /// </summary>
    public class UrlManager
    {
        /// <summary>
        /// An ordered list of ready-made "name=value" query entries. Duplicates are kept and
        /// nothing is encoded, so a caller passes values that are already safe to place in a URL.
        /// </summary>
        public class ParamList : List<string>
        {

            public ParamList()
            {
            }

            /// <summary>
            /// Shortcut that starts the list with one entry.
            /// </summary>
            public ParamList(string aParamName, string aParamValue)
            {
                this.AddParam(aParamName, aParamValue);
            }

            public void AddParam(string aParamName, string aParamValue)
            {
                // A null name or value becomes empty text through string concatenation, so
                // AddParam("view", null) adds "view=".
                this.Add(aParamName + "=" + aParamValue);
            }
        }


        /// <summary>
        /// Page names are relative and have no leading slash, so a browser resolves them against
        /// the directory of the current page.
        /// </summary>
        public class PageUrls
        {
            public const string LandingPage = "LandingPage.html";
            public const string Home = "upridehome.html";
            public const string BrowserNotSupported = "BrowserNotSupported.html";

            public const string Login = "LoginForm.aspx";
            public const string Inventory = "Inventory.aspx";
            public const string Configuration = "Configuration.aspx";
            public const string Analysis = "Analysis.aspx";
            public const string Overview = "Overview.aspx";
            public const string Collaboration = "Collaboration.aspx";

            public const string InstanceEditor = "InstanceEditor.aspx";
            public const string View = "View.aspx";
            public const string PresExport = "PresExport.aspx";
            public const string UseCase = "UseCase.aspx";
            public const string FileUploadFrameSource = "FileUpload.aspx";
            public const string EmptyPage = "Empty.html";
            public const string ADIFExport = "ADIFExport.aspx";
            public const string ImportLog = "ImportLog.aspx";

            public const string AccountOverview = "AccountOverview.aspx";
            public const string AccountForm = "AccountForm.aspx";
            public const string Accounts = "Accounts.aspx";
            public const string Tenants = "Tenants.aspx";
            public const string Payments = "Payments.aspx";
            public const string PaymentForm = "PaymentForm.aspx";
            public const string PayPalPayment = "PayPalPayment.aspx";
            public const string InvoicePayment = "InvoicePayment.aspx";
            public const string TenantForm = "TenantForm.aspx";
            public const string ChangePassword = "ChangePassword.aspx";
            public const string Messages = "Messages.aspx";
            public const string MessageForm = "MessageForm.aspx";
            public const string AdminReports = "AdminReports.aspx";
        }
        /// <summary>
        /// GetInitScript defines this global script variable and GetChangeNoCacheParamScript calls
        /// it, so the init script must run first.
        /// </summary>
        public const string JsVarName = "_urlMan";

        public static string GetInitScript()
        {
            // The script calls "new UrlManager()", so a client-side constructor with that name has
            // to be loaded on the page already.
            string result = "window." + UrlManager.JsVarName + " = new UrlManager();" + Environment.NewLine;
            // The client gets the same page names and key names as the server, so URLs built in
            // the browser match those built here.
            result += UrlManager.JsVarName + ".inventoryUrl = \"" + UrlManager.PageUrls.Inventory + "\";" + Environment.NewLine;
            result += UrlManager.JsVarName + ".viewUrl = \"" + UrlManager.PageUrls.View + "\";" + Environment.NewLine;
            result += UrlManager.JsVarName + ".pageIdParam = \"" + UrlManager.ParamKeys.PageId + "\";" + Environment.NewLine;
            result += UrlManager.JsVarName + ".invRefParam = \"" + UrlManager.ParamKeys.InventoryRef + "\";" + Environment.NewLine;
            result += UrlManager.JsVarName + ".invObjRefParam = \"" + UrlManager.ParamKeys.InventoryObjRef + "\";" + Environment.NewLine;
            result += UrlManager.JsVarName + ".viewNameParam = \"" + UrlManager.ParamKeys.View + "\";" + Environment.NewLine;
            return result;
        }

        public static string GetChangeNoCacheParamScript()
        {
            // The value comes from AlfaGuid.New() and is written into the script unquoted apart
            // from the surrounding double quotes.
            string result = UrlManager.JsVarName + ".ReplaceStateWithNewParam(\"" + UrlManager.ParamKeys.NoCache + "\", \"" + AlfaGuid.New() + "\");" + Environment.NewLine;
            return result;
        }

        public static string CreateLoginUrl()
        {
            // The list starts empty, so the result is "LoginForm.aspx?nc=" followed by a hex tick
            // stamp.
            ParamList pp = new ParamList();
            return UrlManager.GetFullUrl(UrlManager.PageUrls.Login, pp);
        }

        public static string CreateLandingPageUrl()
        {
            // Passing null is allowed, because GetFullUrl replaces a null list with a new one.
            return UrlManager.GetFullUrl(UrlManager.PageUrls.LandingPage, null);
        }

        public static string CreateHomePage()
        {
            return UrlManager.GetFullUrl(UrlManager.PageUrls.Home, null);
        }

        public static string CreateBrowserNotSupportedPageUrl()
        {
            return UrlManager.GetFullUrl(UrlManager.PageUrls.BrowserNotSupported, null);
        }

        public static string CreateInventoryUrl(string strRef, bool bShowSidebar, string objRef)
        {
            // Every call without an explicit page id gets a new one from CreatePageId.
            return UrlManager.CreateInventoryUrl(strRef, bShowSidebar, objRef, UrlManager.CreatePageId());
        }

        public static string CreateInventoryUrl(string strRef, bool bShowSidebar, string objRef, string pageId)
        {
            ParamList pp = new ParamList();
            // Only an exact "" skips an entry; a null reference passes the check and adds
            // "invetnref=".
            if (strRef != "")
                pp.AddParam(UrlManager.ParamKeys.InventoryRef, strRef);
            if (objRef != "")
                pp.AddParam(UrlManager.ParamKeys.InventoryObjRef, objRef);
            if (pageId != "")
                pp.AddParam(UrlManager.ParamKeys.PageId, pageId);
            // For example, ("R1", true, "", "1A") gives
            // "Inventory.aspx?invetnref=R1&pageid=1A&shsb=true&nc=…"; bool.ToString returns
            // "True", which is lowered here.
            pp.AddParam(UrlManager.ParamKeys.ShowSideBar, bShowSidebar.ToString(CultureInfo.InvariantCulture).ToLowerInvariant());

            return UrlManager.GetFullUrl(UrlManager.PageUrls.Inventory, pp);

        }

        /// <summary>
        /// Points to the inventory page with a new page id and the sidebar hidden. A non-empty
        /// fragment travels as the "section" query entry rather than as a "#" fragment.
        /// </summary>
        public static string CreateDataCenterUrl(string strRef, string aFragment)
        {
            ParamList pp = new ParamList();
            if (strRef != "")
                pp.AddParam(UrlManager.ParamKeys.InventoryRef, strRef);

            pp.AddParam(UrlManager.ParamKeys.PageId, UrlManager.CreatePageId());
            pp.AddParam(UrlManager.ParamKeys.ShowSideBar, "false");
            if (aFragment != "")
                pp.AddParam("section", aFragment);
            string url = UrlManager.GetFullUrl(UrlManager.PageUrls.Inventory, pp);
            return url;
        }

        public static string CreateAnalyticsUrl(string strRef, bool bShowSidebar)
        {
            return UrlManager.CreateAnalyticsUrl(strRef, bShowSidebar, UrlManager.CreatePageId());
        }

        /// <summary>
        /// Same shape as CreateInventoryUrl, but it uses the "instref" key and targets the Analysis
        /// page.
        /// </summary>
        public static string CreateAnalyticsUrl(string strRef, bool bShowSidebar, string pageId)
        {
            ParamList pp = new ParamList();
            if (strRef != "")
                pp.AddParam(UrlManager.ParamKeys.InstanceRef, strRef);
            if (pageId != "")
                pp.AddParam(UrlManager.ParamKeys.PageId, pageId);
            pp.AddParam(UrlManager.ParamKeys.ShowSideBar, bShowSidebar.ToString(CultureInfo.InvariantCulture).ToLowerInvariant());

            return UrlManager.GetFullUrl(UrlManager.PageUrls.Analysis, pp);

        }

        public static string CreatePresExportUrl(string navState, string presObjId)
        {
            ParamList pp = new ParamList();
            // Both values are passed through WebUtils.ToBinHex rather than added as they stand.
            pp.AddParam(UrlManager.ParamKeys.NavState, WebUtils.ToBinHex(navState));
            pp.AddParam(UrlManager.ParamKeys.PresObjId, WebUtils.ToBinHex(presObjId));
            return UrlManager.GetFullUrl(UrlManager.PageUrls.PresExport, pp);
        }

        public static string CreateViewUrl(string viewName, string strRef)
        {
            // An empty collection adds no extra entries.
            return CreateViewUrl(viewName, strRef, new NameValueCollection());
        }


        public static string CreateViewUrl(string viewName, string strRef, NameValueCollection vars)
        {
            ParamList pp = new ParamList();
            pp.AddParam(UrlManager.ParamKeys.PageId, UrlManager.CreatePageId());
            pp.AddParam(UrlManager.ParamKeys.InstanceRef, strRef);
            pp.AddParam(UrlManager.ParamKeys.View, viewName);
            for (int i = 0; i < vars.Count; i++)
            {
                string key = vars.GetKey(i);
                // Keys that would repeat the three fixed entries are skipped, so vars cannot add a
                // second pageid, instref or view. For example, {view=x, mode=y} adds only
                // "mode=y".
                if (key != UrlManager.ParamKeys.PageId && key != UrlManager.ParamKeys.InstanceRef && key != UrlManager.ParamKeys.View)
                    pp.AddParam(key, vars[i]);
            }

            return UrlManager.GetFullUrl(UrlManager.PageUrls.View, pp);

        }

        /// <summary>
        /// The caller's list is changed: shsb is added here and nc is added in GetFullUrl, so
        /// reusing the same list repeats those entries.
        /// </summary>
        public static string CreateConfigurationUrl(ParamList pp, bool bShowSidebar)
        {
            pp.AddParam(UrlManager.ParamKeys.ShowSideBar, bShowSidebar.ToString(CultureInfo.InvariantCulture).ToLowerInvariant());

            return UrlManager.GetFullUrl(UrlManager.PageUrls.Configuration, pp);

        }

        public static string CreateInstanceEditorUrl(string className, string viewName, string strRef, string jumpToControl, string pageId)
        {
            ParamList pp = new ParamList();
            if (strRef != "")
                pp.AddParam(UrlManager.ParamKeys.InstanceRef, strRef);
            if (pageId != "")
                pp.AddParam(UrlManager.ParamKeys.PageId, pageId);
            // These three entries are added even when the value is empty, which gives for example
            // "selclass=".
            pp.AddParam(UrlManager.ParamKeys.SelectedClass, className);
            pp.AddParam(UrlManager.ParamKeys.View, viewName);
            pp.AddParam(UrlManager.ParamKeys.InstanceEditorJumpToControl, jumpToControl);

            return UrlManager.GetFullUrl(UrlManager.PageUrls.InstanceEditor, pp);

        }

        public static string CreateUseCaseUrl(string useCaseName)
        {
            ParamList pp = new ParamList();
            pp.AddParam(UrlManager.ParamKeys.UseCaseName, useCaseName);

            return UrlManager.GetFullUrl(UrlManager.PageUrls.UseCase, pp);

        }

        public static string CreateADIFExportUrl(string aJobName)
        {
            ParamList pp = new ParamList();
            pp.AddParam(UrlManager.ParamKeys.Command, aJobName);
            return UrlManager.GetFullUrl(UrlManager.PageUrls.ADIFExport, pp);

        }

        public static string CreateImportLogUrl()
        {
            ParamList pp = new ParamList();
            return UrlManager.GetFullUrl(UrlManager.PageUrls.ImportLog, pp);
        }



        public static string CreateMessageFormURL(string cmd, string tenantID, string msgID)
        {
            // Null or blank arguments are skipped. For example, ("new", " ", "") gives
            // "MessageForm.aspx?pageid=…&alfacmd=new&nc=…".
            ParamList pp = new ParamList(UrlManager.ParamKeys.PageId, UrlManager.CreatePageId());
            if (!string.IsNullOrWhiteSpace(cmd)) pp.AddParam(UrlManager.ParamKeys.Command, cmd);
            if (!string.IsNullOrWhiteSpace(tenantID)) pp.AddParam(UrlManager.ParamKeys.TenantID, tenantID);
            if (!string.IsNullOrWhiteSpace(msgID)) pp.AddParam(UrlManager.ParamKeys.MessageID, msgID);
            return UrlManager.GetFullUrl(UrlManager.PageUrls.MessageForm, pp);
        }
        public static string CreateMessagesUrl(string viewmode)
        {
            ParamList pp = new ParamList(UrlManager.ParamKeys.PageId, UrlManager.CreatePageId());
            if (!string.IsNullOrWhiteSpace(viewmode)) pp.AddParam(UrlManager.ParamKeys.View, viewmode);
            return UrlManager.GetFullUrl(UrlManager.PageUrls.Messages, pp);
        }

        /// <summary>
        /// Always asks for an nc stamp.
        /// </summary>
        public static string GetFullUrl(string aPage, List<string> parameters)
        {
            return UrlManager.GetFullUrl(aPage, parameters, true);
        }

        /// <summary>
        /// When a stamp is requested it is added to the caller's list in place, so the list comes
        /// back one entry longer.
        /// </summary>
        public static string GetFullUrl(string aPage, List<string> parameters, bool bCreateNoCache)
        {
            if (parameters == null)
                parameters = new List<string>();

            String url = aPage;
            if (bCreateNoCache)
                parameters.Add(UrlManager.ParamKeys.NoCache + "=" + DateTime.Now.Ticks.ToString("X"));
            for (int i = 0; i < parameters.Count; i++)
            {
                String aString;
                // The first entry is joined with "?" and the rest with "&". For example,
                // "View.aspx" plus ["a=1","b=2"] gives "View.aspx?a=1&b=2".
                if (i == 0)
                    aString = "?";
                else
                    aString = "&";
                url += aString + parameters[i];
            }

            return url;
        }

        public static string GetAbsoluteUrl(HttpRequest requet, HttpResponse response, string page, ParamList parameters)
        {
            // The authority part carries scheme, host and any non-default port from the request.
            // The page is passed through the response's app path modifier. No nc stamp is added,
            // and the list is left unchanged.
            string url = requet.Url.GetLeftPart(UriPartial.Authority) + response.ApplyAppPathModifier(page);
            if (parameters != null)
            {
                for (int i = 0; i < parameters.Count; i++)
                {
                    String aString;
                    if (i == 0)
                        aString = "?";
                    else
                        aString = "&";
                    url += aString + parameters[i];
                }
            }
            return url;
        }

        public static string UpdateNoCacheParam(string urlString)
        {
            return UpdateNoCacheParam(urlString, true);
        }

        public static string RemoveParam(string urlString, string paramName)
        {
            // The Uri constructor accepts only an absolute address; a relative one throws
            // UriFormatException.
            Uri myri = new Uri(urlString);
            // The path part keeps scheme, host and path but drops both query and fragment.
            string path = myri.GetLeftPart(UriPartial.Path);
            NameValueCollection q = HttpUtility.ParseQueryString(myri.Query);

            ParamList pp = new ParamList();
            for (int i = 0; i < q.Count; i++)
            {
                string pname = q.Keys[i];
                if (pname != paramName && pname != UrlManager.ParamKeys.NoCache)
                {
                    // Repeated names come back as one comma-joined value; every value is
                    // decoded on parsing, so it is encoded again before it is rebuilt.
                    string val = HttpUtility.UrlEncode(q[pname]);
                    pp.AddParam(pname, val);
                }
            }

            return GetFullUrl(path, pp);
        }

        public static string UpdateNoCacheParam(string urlString, bool bEncodeBackUrl)
        {
            // Removing "nc" drops the old stamp and adds a fresh one; every other value, the back
            // URL included, is encoded again.
            return RemoveParam(urlString, UrlManager.ParamKeys.NoCache);
        }

        /// <summary>
        /// Sets the sidebar flag on an absolute address and keeps every other entry in its original
        /// order.
        /// </summary>
        public static string UpdateShowSidebarParam(string urlString, bool bNewVal, bool bEncodeBackUrl)
        {
            Uri myri = new Uri(urlString);
            string path = myri.GetLeftPart(UriPartial.Path);
            NameValueCollection q = HttpUtility.ParseQueryString(myri.Query);

            ParamList pp = new ParamList();
            bool bHas = false;
            for (int i = 0; i < q.Count; i++)
            {
                string pname = q.Keys[i];
                // Parsing decodes each value, so it is encoded again before the query is rebuilt.
                string val = HttpUtility.UrlEncode(q[pname]);
                if (pname == UrlManager.ParamKeys.ShowSideBar)
                {
                    // An existing shsb entry keeps its position and only its value changes.
                    bHas = true;
                    val = bNewVal.ToString(CultureInfo.InvariantCulture).ToLowerInvariant();
                }
                pp.AddParam(pname, val);
            }
            // When the address has no shsb entry, one is appended after the others.
            if (!bHas)
                pp.AddParam(UrlManager.ParamKeys.ShowSideBar, bNewVal.ToString(CultureInfo.InvariantCulture).ToLowerInvariant());

            // No new stamp is added, so any existing nc entry is carried over unchanged.
            return GetFullUrl(path, pp, false);

        }

        /// <summary>
        /// Last tick count handed out as a page id. It is shared by all threads and starts at zero.
        /// </summary>
        private static long _lastPageIdTicks;

        /// <summary>
        /// The page id is a hex UTC tick stamp, raised by one when needed so that no two ids made
        /// in this process are equal.
        /// </summary>
        public static string CreatePageId()
        {
            // The clock is read once; retries of the loop reuse this value.
            long ticks = DateTime.UtcNow.Ticks;
            long last, next;
            do
            {
                last = Interlocked.Read(ref _lastPageIdTicks);
                // For example, ticks 500 with last 500 gives 501, and ticks 600 with last 501
                // gives 600.
                next = ticks > last ? ticks : last + 1;
            }
            while (Interlocked.CompareExchange(ref _lastPageIdTicks, next, last) != last);
            // Uppercase hex with no prefix, matching the nc stamp format.
            return next.ToString("X", CultureInfo.InvariantCulture);
        }

        public static string GetPageId(HttpRequest aRequest)
        {
            // Returns "" when the request has no page id.
            return GetParam(aRequest, UrlManager.ParamKeys.PageId);
        }

        public static string GetPageId(string urlString)
        {
            return GetParam(urlString, UrlManager.ParamKeys.PageId);
        }

        public static string GetParam(HttpRequest aRequest, string aParamName)
        {
            // Reads only the query string, not posted form fields.
            return GetParam(aRequest.QueryString, aParamName);
        }


        /// <summary>
        /// An address that is itself fully encoded is decoded before parsing; a plain address is
        /// parsed as it is, so an encoded back URL keeps its own query.
        /// </summary>
        public static string GetParam(string urlString, string aParamName)
        {
            if (urlString != null && urlString.IndexOf("://", StringComparison.Ordinal) < 0)
                urlString = HttpUtility.UrlDecode(urlString);
            // A null address skips decoding and reaches the Uri constructor, which throws
            // ArgumentNullException.
            Uri myri = new Uri(urlString);

            NameValueCollection q = HttpUtility.ParseQueryString(myri.Query);
            return GetParam(q, aParamName);

        }

        public static string GetParam(NameValueCollection aQuery, string aParamName)
        {
            string val = aQuery[aParamName];
            // A missing key comes back as "", so callers cannot tell it apart from an empty value.
            if (val == null)
                val = "";
            return val;

        }

        /// <summary>
        /// These are the names that appear on the wire; changing one breaks existing links, and
        /// four of them are also copied into the client script by GetInitScript.
        /// </summary>
        public class ParamKeys
        {
            public const string PageId = "pageid";
            public const string NoCache = "nc";
            public const string ShowSideBar = "shsb";
            public const string InventoryRef = "invetnref";
            public const string InventoryObjRef = "invetnobjref";
            public const string InstanceRef = "instref";
            public const string InstanceEditorJumpToControl = "jmptc";
            public const string View = "view";
            public const string ConfigurationMode = "cnfgmode";
            public const string SelectedClass = "selclass";
            public const string IndicatorTypeName = "indtypename";
            public const string CostTypeName = "costtypename";
            public const string RoleTypeName = "roletypename";

            public const string Command = "alfacmd";
            public const string ID = "alfaid";
            public const string MessageID = "msgid";
            public const string BaseID = "baseid";
            public const string RowID = "rowid";
            public const string UserName = "username";
            public const string TenantID = "tenantid";
            public const string PaymentID = "paymentid";

            public const string Token = "token";
            public const string AlfaRef = "alfaref";
            public const string NavState = "navState";
            public const string PresObjId = "presObjId";
            public const string UseCaseName = "usecasename";
            public const string BackUrl = "backUrl";
            public const string NavToUrl = "navtourl";


        }

        public class ParamValues
        {
            public const string New = "new";
            public const string Details = "details";
            public const string Test = "test";

        }


    }
}

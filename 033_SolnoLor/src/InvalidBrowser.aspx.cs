/*
 * Builds a standalone HTML page telling the user that the current browser cannot run the
 * application. For ordinary requests the page lists the supported browsers, each with an icon and
 * a minimum version. When the session carries the expand_from_app key, it shows a single message
 * instead. Page_Load writes the response headers through the shared ResponseHelper.
 * CreateChildControls assembles the markup under _pageRoot while the thread culture is temporarily
 * the client's first preferred language, then restores the old culture. Render bypasses normal
 * page rendering and writes a doctype followed by that tree.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using TelbeVo;
using AlfaCore;
using QuanoLix;
using PrideRen.Html;

namespace SolnoLor
{
    public partial class InvalidBrowser : System.Web.UI.Page
    {
        /// <summary>
        /// Root of the hand-built markup. It is set in CreateChildControls and written directly by
        /// Render, so CreateChildControls must have run before Render.
        /// </summary>
        HtmlGenericControl _pageRoot;

        protected void Page_Load(object sender, EventArgs e)
        {
            IAlfaRequestContext lReqContext = new AlfaWebRequestContext(this.Context);
            Common.ResponseHelper.CreatePageResponseHeader(lReqContext);
        }
          
        protected override void CreateChildControls()
        {
            _pageRoot = new HtmlGenericControl("html");
            _pageRoot.Style["height"] = "100%";
            _pageRoot.Style["margin"] = "0px";
            // Captured here so the finally block at the end can put the thread back to its
            // original culture, even if building the controls throws.
            System.Globalization.CultureInfo lOldCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // Only the first Accept-Language entry is used. Any failure, such as a null list
                // when the header is absent or a tag the CultureInfo constructor rejects, is
                // swallowed by the empty catch and leaves the current culture in place.
                if (Request.UserLanguages.Length>0)
                {
                    System.Globalization.CultureInfo lClientCulture = new System.Globalization.CultureInfo(Request.UserLanguages[0]);
                    System.Threading.Thread.CurrentThread.CurrentCulture = lClientCulture;
                }
            }
            catch { }

            GenericControl lControl, lControl2, lControl3;

            // Kept apart from the culture try so this finally restores the culture however the
            // tree building ends.
            try
            {
                PageHead lHeader = new PageHead(null);
                _pageRoot.Controls.Add(lHeader);
                GenericControl lTitle = new GenericControl("title");
                lHeader.Controls.Add(lTitle);

                var alfaid = (string)Context.Session["alfaid"];
                StyleLinkControl lCssLink = new StyleLinkControl();
                // Path.Combine may produce a backslash, which is turned into a slash so the result
                // is a URL path. When UseNcUrlParam is on, the session's alfaid is appended, for
                // example css/InvalidBrowser.css?nc=abc, so the URL changes with that session
                // value.
                lCssLink.HRef = System.IO.Path.Combine("css", "InvalidBrowser.css").Replace("\\", "/") + (AlfaWebApplication.UseNcUrlParam ? "?nc=" + alfaid : "");
                lHeader.Controls.Add(lCssLink);


                PageBody lBody = new PageBody(null);
                lBody.ID = Common.HtmlPage.BodyId;
                _pageRoot.Controls.Add(lBody);
                lBody.Attributes["height"] = "100%";

                GenericControl lImg = lBody.CreateControl("img");
                lImg.Attributes["src"] = AlfaWebApplication.GetSysMenuLogo(QuanoLix.AlfaGuiScheme.CurrentScheme);

                GenericControl lDiv = lBody.CreateControl("div");
                lDiv.AddClass("maindiv");

                // Default caption, filled with the full build version. It is replaced below when
                // the request comes from a hybrid app.
                string lText = String.Format(Tr.Translate("Briritor version {0} or higher is not able to render in the browser you are currently using. The following browsers are supported:"), AlfaBuildVersion.BuildVersionFullNameInfo);
                // Only the presence of the session key matters, not its value.
                bool lIsHybridApp = null != Session["expand_from_app"];
                if (lIsHybridApp)
                    lText = Tr.Translate("Briritor Expand cannot be run in mobile apps.");
                lControl = lDiv.CreateControl("span");
                lControl.AddClass("cpt");
                lControl.InnerText = lText;

                // The clearing div follows the caption in both cases. lControl2 is then reused to
                // hold the browser table.
                lControl2 = lDiv.CreateControl("div");
                lControl2.AddClass("clear");

                // Hybrid-app requests get only the caption and no browser table.
                if (!lIsHybridApp)
                {
                    

                    lControl2 = lDiv.CreateControl("table");
                    lControl2.AddClass("brtbl");

                    GenericControl lTr;

                    lTr = lControl2.CreateControl("tr");
                    lControl3 = lTr.CreateControl("td");
                    lControl3 = lControl3.CreateControl("img");
                    lControl3.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("ie.png");

                    lControl3 = lTr.CreateControl("td");
                    lControl3.InnerText = Tr.Translate("Microsoft® Internet Explorer® 11.0 or higher");

                    // Only this first row has a third cell with extra advice. The later rows give
                    // their text cell colspan 2 so every row spans the same three columns.
                    lControl3 = lTr.CreateControl("td");
                    lControl3.InnerText = Tr.Translate("If you are using Microsoft® Internet Explorer®: Please review the Compatibility View Settings to ensure that this website has not been added to the Compatibility Views. This action may require administrative permissions.");
                    


                    // Google Chrome on one line
                    lTr = lControl2.CreateControl("tr");
                    lControl3 = lTr.CreateControl("td");
                    lControl3 = lControl3.CreateControl("img");
                    lControl3.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("chrome.png");

                    lControl3 = lTr.CreateControl("td");
                    lControl3.InnerText = Tr.Translate("Google Chrome™ 37.0 or higher");
                    lControl3.Attributes["colspan"] = "2";

                    // Firefox on one line
                    lTr = lControl2.CreateControl("tr");
                    lControl3 = lTr.CreateControl("td");
                    lControl3 = lControl3.CreateControl("img");
                    lControl3.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("firefox.png");

                    lControl3 = lTr.CreateControl("td");
                    lControl3.InnerText = Tr.Translate("Mozilla® Firefox® 24.0 or higher");
                    lControl3.Attributes["colspan"] = "2";

                    // Safari on one line
                    lTr = lControl2.CreateControl("tr");
                    lControl3 = lTr.CreateControl("td");
                    lControl3 = lControl3.CreateControl("img");
                    lControl3.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("safari.png");

                    lControl3 = lTr.CreateControl("td");
                    lControl3.InnerText = Tr.Translate("Apple® Safari® 7.0 or higher");
                    lControl3.Attributes["colspan"] = "2";
                }

                // Appended as the last child of the html element, after the body, and sets an
                // empty unload handler on the window.
                _pageRoot.Controls.Add(new PrideRen.Html.LiteralControl("\r\n" +
                    "<script type=\"text/javascript\" language=\"javascript\">\r\n" +
                    "  window.onunload = function(){};\r\n" +
                    "</script>"));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = lOldCulture;
            }
        }

        /// <summary>
        /// base.Render is not called, so only the doctype and the _pageRoot tree reach the
        /// response.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            try
            {
                writer.WriteLine("<!DOCTYPE html>");
                _pageRoot.RenderHtml(writer);
            }
            finally
            {
            }
        }
    }
}

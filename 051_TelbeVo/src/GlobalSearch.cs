/*
 * Renders the masthead search box as a div holding an icon and a text input. The colours come from
 * the GUI scheme's global search style, and the labels are the start guide page's translated
 * search field texts. When look-ahead is on and the configured report is a native or AQL query,
 * the input is flagged for look-ahead and a hidden dropdown container is built. The div is tagged
 * as a client object whose variable name derives from its ID, and the optional embedded script
 * instantiates that object, so the ID must be set before CreateContent runs.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Drawing;
using PrideRen;
using PrideRen.Html;
using QuanoLix;
using AlfaCore;

namespace TelbeVo
{
    /// <summary>
    /// Summary description for GlobalSearch.
    /// </summary>
    public class GlobalSearch : GenericControl
    {
        string reportName = "";
        /// <summary>
        /// Model source taken from the owner's app at construction; it is used only to look up the
        /// report when look-ahead is on.
        /// </summary>
        AlfaModelSource ms = null;
        /// <summary>
        /// Off by default; it must be set before CreateContent, which is the only place it is read.
        /// </summary>
        bool bUseLookAhead = false;

        public GlobalSearch(IContentProvider anOwner, string aReportName)
            : base(anOwner, "div")
        {            
            ms = owner.App.ModelSource;
            reportName = aReportName;
        }

        /// <summary>
        /// Client variable name for a control id, e.g. "main_toolbar_div_gs" gives
        /// "js_gs_main_toolbar_div_gs"; the var_name attribute and the embedded script both use it,
        /// so markup and script name the same object.
        /// </summary>
        public static string GetJsVarName(string anId)
        {
            return "js_gs_" + anId;
        }

        /// <summary>
        /// An event counts as a global search event when its glob_srch XML attribute is present and
        /// non-empty.
        /// </summary>
        public static bool IsGlobalSearchEvent(PresentationEvent ev)
        {
            string sGlobSrch = ev.XmlAttributes["glob_srch"];
            return !string.IsNullOrEmpty(sGlobSrch);
        }

        public string JsVarName
        {
            get { return GetJsVarName(ID); }
        }

        public bool UseLookAhead
        {
            get
            {
                return bUseLookAhead;
            }
            set
            {
                bUseLookAhead = value;
            }
        }

        /// <summary>
        /// Only "1" maps to a script, the client object's UpdateDD call; any other value yields an
        /// empty string.
        /// </summary>
        public static string GetCallbackScript(string ctrlId, string which)
        {
            string ret = "";

            switch (which)
            {
                case "1": ret = GetJsVarName(ctrlId) + ".UpdateDD()"; break;
            }

            return ret;
        }

        public override void CreateContent(bool bInsertScript)
        {
            AddClass("main_toolbar_srch_div");

            // The !important suffix makes the scheme colours take precedence over competing
            // non-important CSS rules.
            Style["background-color"] = ColorTranslator.ToHtml(owner.GuiScheme.GlobalSearchStyle.BackColor) + " !important";
            Style["border-color"] = ColorTranslator.ToHtml(owner.GuiScheme.GlobalSearchStyle.BorderColor) + " !important";

            GenericControl img1 = CreateControl("img");
            img1.AddClass("alfa_fleft");
            img1.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath(owner.GuiScheme.GlobalSearchStyle.Icon, AlfaIconType.Unknown);

            GenericControl tb1 = CreateControl("input");
            tb1.AddClass("alfa_fleft");
            tb1.Attributes["type"] = "text";
            tb1.ID = "mtlbr_tb_srch";

            tb1.SetPlaceholderAttribute(owner.App.StartGuidePage.Project.TranslateGP(owner.App.StartGuidePage.SearchField.Text));

            tb1.Style["background-color"] = ColorTranslator.ToHtml(owner.GuiScheme.GlobalSearchStyle.BackColor) + " !important";

            tb1.SetTabIndexAttribute(tabIndex++);

            // The icon's title and alt text use the translated tooltip when one is set, and the
            // translated field text otherwise.
            string sKw = "";
            if (!string.IsNullOrEmpty(owner.App.StartGuidePage.SearchField.Tooltip))
                sKw = owner.App.StartGuidePage.Project.TranslateGP(owner.App.StartGuidePage.SearchField.Tooltip);
            else
                sKw = owner.App.StartGuidePage.Project.TranslateGP(owner.App.StartGuidePage.SearchField.Text);
            img1.Attributes["title"] = sKw;

            GenericControl.AddAltAttribute(img1, sKw, owner);

            if (bUseLookAhead)
            {
                // Look-ahead needs the report; if it is missing or is neither a native nor an AQL
                // query, the input is rendered without look-ahead.
                AlfaReport rep = ms.ReportManager.GetReport(reportName);

                if (rep != null)
                {
                    if (rep.IsNativeQuery() || rep.IsAQLQuery())
                    {
                        /* setting variable for basic LA (not dynamic) */
                        tb1.Attributes["_la"] = "true";
                        // The script element gets an id derived from this control's ID, and the
                        // dropdown container starts hidden with display:none.
                        GenericControl scriptControl = CreateControl("script");
                            scriptControl.ID = GetScriptControlId(ID);
                            GenericControl span = CreateControl("div");
                            span.AddClass("dtlstdd");
                            span.AddClass("dtlstcont");
                            span.Style["display"] = "none";
                            // On mobile browsers the dropdown gets touch momentum scrolling and
                            // forced scroll overflow.
                            if (owner.IsMobileBrowser)
                            {
                                span.Style["-webkit-overflow-scrolling"] = "touch";
                                span.Style["overflow"] = "scroll";
                            }
                    }
                }
            }
            // The jsobj class plus var_name mark the div as backed by the client object named by
            // JsVarName.
            AddClass("jsobj");
            Attributes["var_name"] = JsVarName;
            // With false, no instantiation script is added for this control.
            if (bInsertScript) AddEmbededScripts();
        }
        public void AddEmbededScripts()
        {
            // Produces e.g. js_gs_X = new GlobalSearch("js_gs_X", "X"); between newlines and hands
            // it to the owner as a content object with no id and no control.
            string jsCode = Environment.NewLine + JsVarName + " = new GlobalSearch(\"" + JsVarName + "\", \"" + ID + "\");" + Environment.NewLine;
            owner.AddContentObject("", null, jsCode);
        }
    }
}

/*
 * Renders a page with one centred link to the URL given in the file request parameter, or a plain
 * warning text when that value looks like script. Page_Load only sets the browser culture and
 * ignores any failure while doing so.
 */
using System;
using System.Linq;
using TelbeVo;
using PrideRen.Html;
using AlfaCore;
using QuanoLix;
using SolnoLor.Common;
namespace SolnoLor
{
    public partial class OpenFile : System.Web.UI.Page
    {
        HtmlGenericControl _pageRoot;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                IAlfaRequestContext requestContext = new AlfaWebRequestContext(this.Context);
                ResponseHelper.SetDefaultBrowserCulture(requestContext);
            }
            catch { }
        }

        protected override void CreateChildControls()
        {
            string file = Request["file"];
            if (String.IsNullOrEmpty(file))
                return;
            bool possiblyXss = false;
            // Any value that contains javascript anywhere, in any letter case, is flagged even
            // when its scheme is ordinary, and so is any value whose scheme HasScriptScheme
            // matches.
            if (file.ToLowerInvariant().Contains("javascript") || HasScriptScheme(file))
                possiblyXss = true;
            _pageRoot = new HtmlGenericControl("html");
            HtmlGenericControl body = _pageRoot.CreateControl("body");
            GenericControl table = new GenericControl("table");
            table.Style["width"] = "100%";
            table.Style["height"] = "100%";
            table.Style["font-size"] = "12px";
            table.Style["font-weight"] = "bold";

            GenericControl tr = table.CreateControl("tr");
            GenericControl td = tr.CreateControl("td");
            td.Style["text-align"] = "center";
            td.Style["padding"] = "60px 20px 10px 20px;";

            // For a flagged value a span holding the warning is created and the value itself is
            // never written to the page; otherwise the value becomes the href of an anchor.
            var link = td.CreateControl(possiblyXss ? "span" : "a");

            if (possiblyXss)
                link.InnerText = Tr.Translate("XSS attempt prevented.");
            else
            {
                link.InnerText = Tr.Translate("Click here to open file");
                link.Attributes["href"] = file;
            }

            body.Controls.Add(table);
        }

        private static bool HasScriptScheme(string aUrl)
        {
            // browsers ignore whitespace and control characters when reading the scheme
            string url = new string(aUrl.Where(ch => ch > ' ' && ch != '\u007F').ToArray());
            // The scheme is the text before the first colon once spaces, tabs and control
            // characters are removed; for example, a leading space and a tab inside JavaScript:
            // still give the scheme javascript. A value with no colon, such as a relative path,
            // returns false.
            int colon = url.IndexOf(':');
            if (colon < 0)
                return false;
            string scheme = url.Substring(0, colon).ToLowerInvariant();
            return scheme == "javascript" || scheme == "vbscript" || scheme == "data";
        }
    }
}

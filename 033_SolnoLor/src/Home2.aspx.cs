/*
 * Page that adds its own scripts and styles on top of the base HtmlPage lists. When it loads in
 * the browser, it has Home2ContentProvider's CreateContent run with true to build the page
 * content.
 */
using SolnoLor.Common;
using AlfaCore;
using PrideRen;
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SolnoLor
{
    public class Home2 : HtmlPage
    {
        protected void Page_Load(object sender, System.EventArgs e)
        {
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Home2.js is added only after the base pre-render step has run.
            AddJsFile("Home2.js");
        }

        public override void AddJsFiles()
        {
            base.AddJsFiles();
            AddJsFile("Common.js");
            AddJsFile("briritorcommon.js");
        }

        public override void AddCssFiles()
        {
            base.AddCssFiles();

            AddCssFile("Home2.css");
        }

        protected override void AddHeaderScripts()
        {
            AddOnLoadScript(typeof(Home2ContentProvider), "CreateContent", true);
        }
    }
}

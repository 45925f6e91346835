/*
 * Sets up a page whose content comes from DiagnosticsFormContentProvider.CreateContent, called
 * through an on-load script, and loads the shared JavaScript files and ppa.css. An inline header
 * script stores the time the header runs in dateStart and the time the window load event fires in
 * dateEnd.
 */
using System;
using TelbeVo;
using PrideRen.Html;
using SolnoLor.Common;

namespace SolnoLor 
{
    public partial class DiagnosticsForm : SolnoLor.Common.HtmlPage
    {
        protected override void AddHeaderScripts()
        {
            AddOnLoadScript(typeof(DiagnosticsFormContentProvider), "CreateContent", true);
        }
        protected void Page_Load(object sender, EventArgs e)
        {

        }
        public override void AddJsFiles()
        {
            base.AddJsFiles();
            AddJsFile("Common.js");
            AddJsFile("briritorcommon.js");
            AddJsFile("ppa.js");
            AddCssFile("ppa.css");
        }
        protected override void InsertScriptsIntoHeader()
        {
            base.InsertScriptsIntoHeader();

            // add client initialization code
            string script = @"        var dateStart = new Date();
        var dateEnd;


        window.addEventListener('load', function () {
            dateEnd = new Date();
        }, false);
";
            if (!String.IsNullOrEmpty(script))
            {
                // The timing script goes into the header as literal text inside a script control,
                // so dateStart is taken while the header is parsed, before the load event sets
                // dateEnd.
                GenericScriptControl generic_script = new GenericScriptControl();
                Header.Controls.Add(generic_script);
                LiteralControl literal_script = new LiteralControl(script);
                generic_script.Controls.Add(literal_script);
            }
        }
    }
}

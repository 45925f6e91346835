/*
 * Page that adds Common.js to the base script files and schedules
 * ViewContentProvider.CreateContent on load; its own Page_Load is empty.
 */
using SolnoLor.Common;
using System;

namespace SolnoLor {
    public partial class View : SolnoLor.Common.HtmlPage {
        protected void Page_Load(object sender, EventArgs e) {

        }

        public override void AddJsFiles() {
            base.AddJsFiles();
            this.AddJsFile("Common.js");
        }

        protected override void AddHeaderScripts() {
            AddOnLoadScript(typeof(ViewContentProvider), "CreateContent", true);
        }
    }
}

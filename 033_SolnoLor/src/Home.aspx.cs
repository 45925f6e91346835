/*
 * Hosts the home page shell. Loading the page writes the response header and checks the browser
 * version. The header scripts queue HomeContentProvider.CreateContent to run on load and add a
 * global script that assigns that provider on the client.
 */
using SolnoLor.Common;
using QuanoLix;
using TelbeVo;
using TelbeVo.AjaxReflection;
using System;
using System.Web;

namespace SolnoLor {
    public partial class Home : HtmlPage {
        protected void Page_Load(object sender, EventArgs e) {
            IAlfaRequestContext context = new AlfaWebRequestContext(this.Context);
            ResponseHelper.CreatePageResponseHeader(context);
            CheckBrowserVersionValid();
        }

        protected override void AddHeaderScripts() {
            AddOnLoadScript(typeof(HomeContentProvider), "CreateContent", true);

            // The assign script comes from AjaxReflectionMap for the same provider type that the
            // on-load call names.
            string createContentProviderCallScript = AjaxReflectionMap.GetClienAssignContentProviderScript(typeof(HomeContentProvider));
            ClientScript providerScript = new ClientScript(ScriptType.Global, ScriptGroup.First, createContentProviderCallScript);
            AddHeaderScript(providerScript);
        }
    }
}

/*
 * Runs the Application page for a test access, which must carry non-empty 'bm' and 'user' request
 * values. Any exception from that check or from the base load is stored instead of thrown. In that
 * case pre-rendering is skipped and the page is replaced by a short HTML error message. The
 * session is abandoned after each load completes.
 */
using SolnoLor.Common;
using QuanoLix;
using AlfaCore;
using System;
using System.Net;
using System.Web.UI;

namespace SolnoLor {
    public partial class PerfTest : SolnoLor.Application {

        /// <summary>
        /// A non-null value switches OnPreRender and Render to the error path.
        /// </summary>
        private Exception error;

        protected override void Page_Load(object sender, EventArgs e) {
            IAlfaRequestContext context = new AlfaWebRequestContext(this.Context);
            ResponseHelper.CreatePageResponseHeader(context);
            try {
                // The check runs first, so a missing value skips the base load entirely.
                CheckTestAccess();
                base.Page_Load(sender, e);
            }
            catch (Exception ex) {
                this.error = ex;
            }
        }

        private void CheckTestAccess() {
            string bmName = Context.Request["bm"];
            if (string.IsNullOrEmpty(bmName)) {
                throw new Exception(Tr.Translate("Invalid bookmark definition"));
            }
            string userName = Context.Request["user"];
            if (string.IsNullOrEmpty(userName)) {
                throw new Exception(Tr.Translate("Invalid user definition"));
            }
        }

        protected override void OnPreRender(EventArgs e) {
            if (this.error == null)
                base.OnPreRender(e);
        }

        protected override void Render(HtmlTextWriter writer) {
            if (this.error == null) {
                base.Render(writer);
            }
            else {
                try {
                    writer.WriteLine("<!DOCTYPE html>");
                    writer.WriteLine("<html style=\"height:100%;margin:0px\">");
                    writer.WriteLine("<body>");
                    writer.WriteLine("</body>");
                    writer.WriteLine("<p>");
                    writer.WriteLine(Tr.Translate("Error caused by test access:"));
                    writer.WriteLine("<br/>");
                    // The exception message is HTML-encoded before it is written.
                    writer.WriteLine(WebUtility.HtmlEncode(error.Message));
                    writer.WriteLine("</p>");
                    writer.WriteLine("</html>");
                }
                finally {
                }
            }
        }

        protected override void OnLoadComplete(EventArgs e) {
            base.OnLoadComplete(e);
            // Abandoned after the base handler runs, so no session state carries over to the next
            // test request.
            Session.Abandon();
        }
    }
}

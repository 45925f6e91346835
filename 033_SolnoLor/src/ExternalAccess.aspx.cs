/*
 * Wraps the application page so that a request must name an access type before normal loading
 * runs. Any exception from the check or from the base load is stored rather than thrown. With an
 * error stored, pre-rendering is skipped and Render writes a minimal HTML page with the translated
 * error text; without one, both stages defer to the base page.
 */
using AlfaCore;
using PrideRen;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SolnoLor
{
    public class ExternalAccess : Application
    {
        /// <summary>
        /// Set by Page_Load. A non-null value switches OnPreRender and Render to the error path.
        /// </summary>
        Exception error = null;
        string accessType = "";

        String userType = "";

        protected override void Page_Load(object sender, EventArgs e)
        {
            try
            {
                CheckExternalAccess();
                base.Page_Load(sender, e);
            }
            catch (Exception ex)
            {
                error = ex;
            }
        }

        

        private void CheckExternalAccess()
        {
            var atype = this.Context.Request["AccessType"];
            // A missing or empty AccessType stops the request. UserType is optional and keeps its
            // empty default when absent.
            if (string.IsNullOrEmpty(atype))
            {
                throw new Exception(Tr.Translate("Invalid external access"));
            }
            accessType = atype;

            var utype = this.Context.Request["UserType"];
            if (!String.IsNullOrEmpty(utype))
            {
                userType = utype;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            if (error == null)
                base.OnPreRender(e);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (error == null)
            {
                base.Render(writer);
                return;
            }

            try
            {

                writer.WriteLine("<!DOCTYPE html>");
                writer.WriteLine("<html style=\"height:100%;margin:0px\">");

                writer.WriteLine("<body>");
                writer.WriteLine("</body>");

                writer.WriteLine("<p>");
                writer.WriteLine(Tr.Translate("Error caused by external access:"));
                writer.WriteLine("<br/>");
                // The message is HTML-encoded so text from the exception is written as text, not
                // markup.
                writer.WriteLine(System.Net.WebUtility.HtmlEncode(error.Message));
                writer.WriteLine("</p>");

                writer.WriteLine("</html>");
            }
            finally
            {
            }
        }
    }
}

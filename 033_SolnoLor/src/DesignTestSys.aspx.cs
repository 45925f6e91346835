/*
 * Handles design-time system commands sent in the query string. The request must begin with the
 * alfa_param parameter and is parsed against the main model. When it is a design-system event, its
 * target selects one of three actions: registering a design GUID, rereading the main model, or
 * restarting the application.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PrideRen;
using AlfaCore;
using QuanoLix;

namespace SolnoLor
{
    public class DesignTestSys : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            var search = "?alfa_param=";
            // The check runs on the raw query, so alfa_param must be the first parameter; any
            // other request throws before parsing.
            if (! Request.Url.Query.StartsWith(search))
            {
                throw new AlfaSystemException(AlfaError.DESIGN_CLIENT_INVALD_PARAMS);
            }

            AlfaHtmlOperation op = new AlfaHtmlOperation();
            op.Parse(Request.Url.Query, AlfaWebApplication.MainMS);

            if (op.Type == PresentationEventType.Design_System)
            {
                // Targets other than the three listed fall through with no effect.
                switch (op.Target)
                {
                    case "RegisterDesignGuid":
                        // Registration is serialized on the application's lock object.
                        lock (AlfaWebApplication.LockObject)
                        {
                            AlfaWebApplication.AddDesignGuid(op.ContextArgs);                            
                        }
                        break;
                    case "RereadMM":
                        AlfaWebApplication.RereadMainModelSource("");
                        break;
                    case "Restart":
                        AlfaWebApplication.RestartApplication();
                        break;
                }
            }
        }
    }
}

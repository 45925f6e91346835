/*
 * Page whose load handler is empty, adding no server-side behaviour.
 */
using System;
using System.Web;
using System.Web.UI;

namespace SolnoLor {
    public partial class Start : System.Web.UI.Page {
        protected void Page_Load(object sender, EventArgs e) {

        }
    }
}

/*
 * Code-behind for the mobile master page; its Page_Load is empty, adding nothing beyond MasterPage
 * itself.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using TelbeVo;
using AlfaCore;
using QuanoLix;

namespace SolnoLor
{
    public partial class Site_Mobile : System.Web.UI.MasterPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {            
        }
    }
}

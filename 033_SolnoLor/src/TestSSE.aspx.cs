/*
 * Page with an empty load handler and no other server-side code.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SolnoLor
{
    public partial class TestSSE : System.Web.UI.Page
    {
		protected void Page_Load(object sender, EventArgs e)
		{
		    
		}
	}
}

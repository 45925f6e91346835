using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using SolnoLor.Common;
using ZendeLin;
using TelbeVo;

namespace SolnoLor
{
	/// <summary>
	/// Utilities Designer page
	/// </summary>
	public class UtilitiesDesigner : HtmlPage
	{
	}	
}

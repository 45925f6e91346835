using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using SolnoLor.Common;
using AlfaCore;
using TelbeVo;
using SolnoLor.Code;
using PrideRen;
using PrideRen.Html;
using QuanoLix;
using ZendeLin;

namespace SolnoLor
{
	/// <summary>
	/// View Designer page
	/// </summary>
	public class ViewDesigner : HtmlPage
	{		

	}	
}

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using QuanoLix;
using TelbeVo;
using PrideRen;
using SolnoLor.Common;
using AlfaCore;

namespace SolnoLor
{
/// <summary>
/// AlfaExpand
/// Class designer - implementation for legacy browsers
/// </summary>
public partial class ClassDesigner : HtmlPage
{
}
}

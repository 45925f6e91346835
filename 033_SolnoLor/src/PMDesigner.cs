/*
 * Declares an empty page class deriving from Common.HtmlPage; its only member is a parameterless
 * constructor, so every behavior comes from the base class.
 */
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Net.Http.Headers;

using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;
using PrideRen.Html;



namespace SolnoLor 
{
  public class PMDesigner : Common.HtmlPage
  {
    public PMDesigner() { }
  }
}

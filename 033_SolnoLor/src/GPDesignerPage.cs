/*
 * On load, writes the response headers for this request through ResponseHelper, then runs the
 * inherited browser version check.
 */
using System;
using System.Web;
using System.Web.UI;
using QuanoLix;
using SolnoLor.Common;

namespace SolnoLor
{
  public class GPDesignerPage : HtmlPage
  {
    protected void Page_Load(object sender, EventArgs e)
    {
      IAlfaRequestContext aContext = new AlfaWebRequestContext(this.Context);
      ResponseHelper.CreatePageResponseHeader(aContext);

      CheckBrowserVersionValid();
    }
  }
}

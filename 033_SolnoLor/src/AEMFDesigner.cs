/*
 * An empty page class; everything it does comes from HtmlPage.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SolnoLor.Common;

namespace SolnoLor
{
    public class AEMFDesigner : HtmlPage
    {
    }
}

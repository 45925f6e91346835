/*
 * An empty page class; everything it does comes from HtmlPage.
 */
using System.Web.UI;
using SolnoLor.Common;

namespace SolnoLor
{
    public class WorkflowDesigner : HtmlPage
    {
    }
}

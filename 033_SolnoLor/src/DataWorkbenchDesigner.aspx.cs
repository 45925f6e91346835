/*
 * Declares a page class that adds no members to Common.HtmlPage.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;
using TelbeVo;
using ZendeLin;

namespace SolnoLor
{
    public class DataWorkbenchDesigner : Common.HtmlPage
    {
    }
}

/*
 * Declares adding a captioned command item to a web designer menu, with an optional flag.
 */
using PrideRen.Expand;
using System.Web.UI;

namespace PrideRen
{
    public interface IWebDesignMenu
    {
        WebDesignerMenuItem AddItem(string aCaption, string aCommand);
        WebDesignerMenuItem AddItem(string aCaption, string aCommand, bool aFlag);
    }
}

/*
 * Produces a complete HTML page for an outline control by wrapping the base class's rendered
 * markup in a white, scrollable body and a full-size div. The right-click menu is suppressed
 * unless the runtime is in debug mode.
 */
using System.IO;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using System.Text;

namespace ITPlanSolution
{
    public class HtmlDashboardOutline : HtmlOutlineEx
    {
        public HtmlDashboardOutline(string anId) : base(anId)
        {
        }

        public override string GetHtml()
        {
            string sBackColor = "white";

            string htmlText = "";

            string htmlText2 = @"<html>
" + htmlText + "<body style=\"border:none;overflow:auto;background-color:" + sBackColor + ";\"";
            // oncontextmenu returning false blocks the browser context menu; in debug mode it is
            // left available.
            if (AlfaCore.AlfaRunTimeEnv.DebugMode == false)
            {
                htmlText2 += " oncontextmenu='return false'";
            }

            htmlText2 += ">\r\n";
            htmlText2 += "<div id=\"OutlineMainDiv\" style=\"overflow:auto;width:100%;height:100%;\">\r\n";
            htmlText2 = htmlText2 + RenderHtml() + "\r\n";
            htmlText2 += "</div>";
            htmlText2 += "</body>\r\n";
            htmlText2 += "</html>";

            return htmlText2;
        }

        /// <summary>
        /// The base renderer writes to a TextWriter, so a StringWriter over a StringBuilder
        /// captures its output. The flush ensures everything written is in the builder before it is
        /// read.
        /// </summary>
        protected override string RenderHtml()
        {
            StringBuilder stringBuilder = new StringBuilder();
            StringWriter stringWriter = new StringWriter(stringBuilder);
            base.RenderHtml(stringWriter);
            stringWriter.Flush();
            return stringBuilder.ToString();

        }
    }
}

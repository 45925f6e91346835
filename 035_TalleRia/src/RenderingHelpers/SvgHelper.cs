/*
 * Holds the SVG and XLink namespace URIs and two attribute names as constants, and joins a list of
 * TagBuilder elements into one HtmlString.
 */
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Collections.Generic;
using System.Text.Encodings.Web;

namespace TalleRia.RenderingHelpers
{
    public class SvgHelper
    { 
        public const string xmlNS = "http://www.w3.org/2000/svg";
        public const string xmlNSxlink = "http://www.w3.org/1999/xlink";
        public const string ImageHrefAtributeName = "xlink:href";
        public const string FillingTipAttributeName = "pointer-events";

        public static HtmlString GetHtmlString(List<TagBuilder> tagList)
        {
            using (var writer = new System.IO.StringWriter())
            {
                foreach (var tag in tagList)
                {
                    tag.WriteTo(writer, HtmlEncoder.Default);
                }

                // Wrapping the result in HtmlString marks it as already encoded, so Razor output
                // writes it as is rather than encoding the markup a second time.
                return new HtmlString(writer.ToString());
            }
        }
    }
}

/*
 * Serializes TagBuilder elements into one HTML-encoded markup string. The single-tag overload
 * wraps its tag in a one-item list and reuses the list overload.
 */
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Collections.Generic;
using System.Text.Encodings.Web;

namespace TalleRia.RenderingHelpers
{
    public class HtmlTagsRenderingHelper
    {
        public static string GetHtmlString(TagBuilder tag)
        {
            return GetHtmlString(new List<TagBuilder> { tag });
        }

        public static string GetHtmlString(List<TagBuilder> tagList)
        {
            using (var writer = new System.IO.StringWriter())
            {
                foreach (var tag in tagList)
                {
                    // Tags are appended in list order with no separator, so [a, b] yields a's
                    // markup followed directly by b's.
                    tag.WriteTo(writer, HtmlEncoder.Default);
                }

                return writer.ToString();
            }
        }
    }
}

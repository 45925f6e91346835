// Stand-in for the syntax-editor framework's HtmlContentProvider (not served by NuGet): only the members this product calls.
// Holds an HTML snippet (b, i, br, font tags) for a tip; GetContent hands back the snippet, and Escape
// makes plain text safe to place inside it.
using System.Drawing;
using System.Net;

namespace QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    public class HtmlContentProvider : IContentProvider
    {
        public HtmlContentProvider(string htmlSnippet)
        {
            this.HtmlSnippet = htmlSnippet;
        }

        public string HtmlSnippet { get; private set; }

        public Color? BackgroundColorHint { get; set; }

        public static string Escape(string text)
        {
            return text == null ? null : WebUtility.HtmlEncode(text);
        }

        public virtual object GetContent()
        {
            return this.HtmlSnippet;
        }
    }
}

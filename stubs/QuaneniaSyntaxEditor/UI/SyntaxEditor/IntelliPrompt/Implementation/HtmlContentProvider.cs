// Stand-in for the syntax-editor framework's HtmlContentProvider (not served by NuGet): only the members this product calls.
// Holds an HTML snippet (b, i, br, font tags) for a tip; GetContent hands back the snippet, and Escape
// makes plain text safe to place inside it.
using System.Drawing;
using System.Net;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Implementation;
using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting;
using QuaneniaSoftware.UI.WinForms.Drawing;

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

        /// <summary>
        /// The foreground colour that the registry's current palette holds for a classification type's
        /// key, or the given default where the registry, the type or its colour is missing.
        /// </summary>
        public static UIColor ResolveForegroundColor(IHighlightingStyleRegistry highlightingStyleRegistry, IClassificationType classificationType, Color defaultColor)
        {
            Color? color = null;
            if (highlightingStyleRegistry != null && classificationType != null && highlightingStyleRegistry.CurrentColorPalette != null)
            {
                color = highlightingStyleRegistry.CurrentColorPalette.GetForeground(classificationType.Key);
            }
            return color ?? defaultColor;
        }

        /// <summary>The foreground colour of comments (key "Comment"; green where none is registered).</summary>
        public static UIColor GetCommentForegroundColor(IHighlightingStyleRegistry highlightingStyleRegistry)
        {
            return ResolveForegroundColor(highlightingStyleRegistry, "Comment", Color.Green);
        }

        /// <summary>The foreground colour of keywords (key "Keyword"; blue where none is registered).</summary>
        public static UIColor GetKeywordForegroundColor(IHighlightingStyleRegistry highlightingStyleRegistry)
        {
            return ResolveForegroundColor(highlightingStyleRegistry, "Keyword", Color.Blue);
        }

        /// <summary>The foreground colour of plain text (key "PlainText"; the window text colour where none is registered).</summary>
        public static UIColor GetNeutralForegroundColor(IHighlightingStyleRegistry highlightingStyleRegistry)
        {
            return ResolveForegroundColor(highlightingStyleRegistry, "PlainText", SystemColors.WindowText);
        }

        private static UIColor ResolveForegroundColor(IHighlightingStyleRegistry highlightingStyleRegistry, string key, Color defaultColor)
        {
            IClassificationType classificationType = highlightingStyleRegistry != null ? highlightingStyleRegistry.GetClassificationType(key) : null;
            return ResolveForegroundColor(highlightingStyleRegistry, classificationType ?? new ClassificationType(key, key), defaultColor);
        }

        public virtual object GetContent()
        {
            return this.HtmlSnippet;
        }
    }
}

namespace QuaneniaSoftware.Internal {
  using System;
  using System.Text;
  using QuaneniaSoftware.Products.SyntaxEditor.Addons.Xml;
  using QuaneniaSoftware.Text.Languages.Xml;
  using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting;
  using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt.Implementation;

  /// <summary>
  /// Represents a <see cref="IContentProvider"/> that provides an XML comment in HTML format.
  /// </summary>
  internal class CommentContentProvider : ContentProviderBase {
    /// <summary>
    /// Initializes a new instance of the <see cref="CommentContentProvider"/> class.
    /// </summary>
    public CommentContentProvider(IHighlightingStyleRegistry highlightingStyleRegistry, IXmlSchemaResolver xmlSchemaResolver) : base(highlightingStyleRegistry, xmlSchemaResolver) {
    }

    /// <summary>
    /// Gets an HTML snippet.
    /// </summary>
    public override String GetHtmlSnippet() {
      // The tip is a fixed localized label in the comment color; the comment text is not shown.
      return "<p style=\"line-height: 150%\"><font color=\"" + HtmlContentProvider.GetCommentForegroundColor(this.GetStyleRegistry()).ToWebColor() +
        "\"><b>" + SR.GetString(SRName.IntelliPromptPopupContentComment) +
        "</b></font></p>";
    }

  }
}

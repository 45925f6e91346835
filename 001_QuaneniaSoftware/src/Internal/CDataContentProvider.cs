namespace QuaneniaSoftware.Internal {
  using System;
  using System.Text;
  using QuaneniaSoftware.Products.SyntaxEditor.Addons.Xml;
  using QuaneniaSoftware.Text.Languages.Xml;
  using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting;
  using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt.Implementation;

  /// <summary>
  /// Represents a <see cref="IContentProvider"/> that provides an XML c-data section in HTML format.
  /// </summary>
  internal class CDataContentProvider : ContentProviderBase {
    /// <summary>
    /// Initializes a new instance of the <see cref="CDataContentProvider"/> class.
    /// </summary>
    public CDataContentProvider(IHighlightingStyleRegistry highlightingStyleRegistry, IXmlSchemaResolver xmlSchemaResolver) : base(highlightingStyleRegistry, xmlSchemaResolver) {
    }

    /// <summary>
    /// Gets an HTML snippet.
    /// </summary>
    public override String GetHtmlSnippet() {
      // The tip is a fixed localized label in the comment color; it holds no text from the section
      // itself.
      return "<b><font color=\"" + HtmlContentProvider.GetCommentForegroundColor(this.GetStyleRegistry()).ToWebColor() + 
        "\">" + SR.GetString(SRName.IntelliPromptPopupContentCDataSection) + 
        "</font></b>";
    }

  }
}

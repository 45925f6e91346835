namespace QuaneniaSoftware.Internal {
  using System;
  using System.Text;
  using QuaneniaSoftware.Products.SyntaxEditor.Addons.Xml;
  using QuaneniaSoftware.Text.Languages.Xml;
  using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting;
  using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt.Implementation;

  /// <summary>
  /// Represents a <see cref="IContentProvider"/> that provides an HTML snippet containing an XML namespace and prefix.
  /// </summary>
  internal class NamespacePrefixContentProvider : ContentProviderBase {
    String namespacePrefix;
    String defaultNamespace;

    /// <summary>
    /// Initializes a new instance of the <see cref="NamespacePrefixContentProvider"/> class.
    /// </summary>
    public NamespacePrefixContentProvider(IHighlightingStyleRegistry highlightingStyleRegistry, IXmlSchemaResolver xmlSchemaResolver, String defaultNamespace, String namespacePrefix) : base(highlightingStyleRegistry, xmlSchemaResolver) {
      this.defaultNamespace = defaultNamespace;
      this.namespacePrefix = namespacePrefix;
    }

    /// <summary>
    /// Gets an HTML snippet.
    /// </summary>
    public override String GetHtmlSnippet() {
      // The bold label is the namespace-prefix label and is followed by namespacePrefix, and the
      // namespace label is followed by defaultNamespace; the constructor stores each argument in
      // the field of the same name.
      return
        "<font color=\"" + HtmlContentProvider.GetKeywordForegroundColor(this.GetStyleRegistry()).ToWebColor() + "\">" +
        "<b>" + SR.GetString(SRName.IntelliPromptPopupContentNamespacePrefix) + "</b>" +
        "&nbsp;" + HtmlContentProvider.Escape(this.namespacePrefix) +
        "</font><br><font color=\"" + HtmlContentProvider.GetNeutralForegroundColor(this.GetStyleRegistry()).ToWebColor() + "\">" +
        "<font size=\"-1\"><b>" + SR.GetString(SRName.IntelliPromptPopupContentNamespace) + "</b></font>&nbsp;" + HtmlContentProvider.Escape(this.defaultNamespace) +
        "</font>";
    }
  }
}

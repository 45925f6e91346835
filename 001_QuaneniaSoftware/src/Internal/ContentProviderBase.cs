namespace QuaneniaSoftware.Internal {
  using System;
  using System.Drawing;
  using System.Text;
  using System.Xml.Schema;
  using QuaneniaSoftware.Text.Languages.Xml;
  using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting;
  using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt;
  using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt.Implementation;
  using QuaneniaSoftware.Text.Languages.Xml.Implementation;

  /// <summary>
  /// Represents a <see cref="IContentProvider"/> that provides an XML value based on a schema.
  /// </summary>
  internal abstract class ContentProviderBase : IContentProvider {

    /// <summary>
    /// Null means no background hint; the HTML renderer then chooses its own background.
    /// </summary>
    private System.Nullable<Color> backgroundColorHint;
    private IHighlightingStyleRegistry highlightingStyleRegistry;
    private IXmlSchemaResolver xmlSchemaResolver;

    /// <summary>
    /// Initializes a new instance of the <c>ContentProviderBase</c> class.
    /// </summary>
    protected ContentProviderBase(IHighlightingStyleRegistry highlightingStyleRegistry, IXmlSchemaResolver xmlSchemaResolver) {
      this.SetStyleRegistry(highlightingStyleRegistry);
      this.SetSchemaResolver(xmlSchemaResolver);
    }

    /// <summary>
    /// Returns a <see cref="XmlClassificationTypeProvider.XmlName"/> foreground color based on an implementation of <see cref="IHighlightingStyleRegistry"/>.
    /// </summary>
    /// <param name="highlightingStyleRegistry">The <see cref="IHighlightingStyleRegistry"/> to use.</param>
    public static UI.WinForms.Drawing.UIColor ResolveXmlNameColor(IHighlightingStyleRegistry highlightingStyleRegistry) {
      // When the registry gives no XML name color, dark red (ARGB ff,80,00,00) is used instead.
      return HtmlContentProvider.ResolveForegroundColor(highlightingStyleRegistry, new XmlClassificationTypeProvider().XmlName, Color.FromArgb(0xff, 0x80, 0x00, 0x00));
    }

    /// <summary>
    /// Appends a schema annotation to the specified <see cref="StringBuilder"/>.
    /// </summary>
    /// <param name="sb">The <see cref="StringBuilder"/> to append to.</param>
    /// <param name="schemaAnnotated">The <see cref="XmlSchemaAnnotated"/> containing the annotation.</param>
    protected void AppendDocumentation(StringBuilder sb, XmlSchemaAnnotated schemaAnnotated) {
      // Without a schema resolver no documentation is appended and the snippet stays otherwise
      // complete.
      if (this.GetSchemaResolver() != null) {
        String docText = this.GetSchemaResolver().GetDocumentation(schemaAnnotated);
        // Null or empty documentation adds nothing, not even the line break.
        if (!String.IsNullOrEmpty(docText)) {
          sb.Append("<br/><font color=\"" + HtmlContentProvider.GetCommentForegroundColor(this.GetStyleRegistry()).ToWebColor() + "\">");
          // Documentation text is escaped so markup in the schema shows as text rather than being
          // rendered as HTML.
          sb.Append(HtmlContentProvider.Escape(docText));
          sb.Append("</font>");
        }
      }
    }

    /// <summary>
    /// Returns the content.
    /// </summary>
    /// <returns>The content.</returns>
    public object GetContent() {
      // A null or empty snippet gives null content, so callers must handle a missing tip.
      String htmlSnippet = this.GetHtmlSnippet();
      if (!String.IsNullOrEmpty(htmlSnippet))
        return new HtmlContentProvider(htmlSnippet) {
          BackgroundColorHint = this.BackgroundColorHint
        }.GetContent();

      return null;
    }

    /// <summary>
    /// Returns an HTML snippet.
    /// </summary>
    /// <returns>An HTML snippet.</returns>
    public abstract String GetHtmlSnippet();

    /// <summary>
    /// Gets or sets the hint to pass to the HTML rendering engine as to what background color is in use.
    /// </summary>
    public System.Nullable<Color> BackgroundColorHint {
      get { return this.backgroundColorHint; }
      set { this.backgroundColorHint = value; }
    }

    /// <summary>
    /// Gets the associated highlighting style registry.
    /// </summary>
    public IHighlightingStyleRegistry GetStyleRegistry() {
      return this.highlightingStyleRegistry;
    }

    /// <summary>
    /// Sets the associated highlighting style registry.
    /// </summary>
    private void SetStyleRegistry(IHighlightingStyleRegistry value) {
      this.highlightingStyleRegistry = value;
    }
    
    /// <summary>
    /// Gets the associated schema resolver.
    /// </summary>
    public IXmlSchemaResolver GetSchemaResolver() {
      return this.xmlSchemaResolver;
    }

    /// <summary>
    /// Sets the associated schema resolver.
    /// </summary>
    private void SetSchemaResolver(IXmlSchemaResolver value) {
      this.xmlSchemaResolver = value;
    }

  }
}

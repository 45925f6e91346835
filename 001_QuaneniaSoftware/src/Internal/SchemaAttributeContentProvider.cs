namespace QuaneniaSoftware.Internal {
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Text;
  using System.Xml.Schema;
  using QuaneniaSoftware.Products.SyntaxEditor.Addons.Xml;
  using QuaneniaSoftware.Text.Languages.Xml;
  using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting;
  using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt.Implementation;
  
  /// <summary>
  /// Represents a <see cref="IContentProvider"/> that provides an XML schema attribute in HTML format.
  /// </summary>
  internal class SchemaAttributeContentProvider : ContentProviderBase {
    private XmlSchemaAttribute schemaAttribute;

	/// <summary>
    /// Initializes a new instance of the <see cref="SchemaAttributeContentProvider" /> class.
    /// </summary>
    /// <param name="schemaAttribute">The target schema attribute.</param>
    public SchemaAttributeContentProvider(IHighlightingStyleRegistry highlightingStyleRegistry, IXmlSchemaResolver xmlSchemaResolver, XmlSchemaAttribute schemaAttribute) : base(highlightingStyleRegistry, xmlSchemaResolver) {
      // Null is rejected here because GetHtmlSnippet reads the attribute's name without checking.
      if (schemaAttribute == null)
        throw new ArgumentNullException(nameof(schemaAttribute));

      this.schemaAttribute = schemaAttribute;
    }
    
    /// <summary>
    /// Gets an HTML snippet.
    /// </summary>
    public override String GetHtmlSnippet() {
      StringBuilder sb = new StringBuilder();

      sb.Append("<font color=\"");
      sb.Append(HtmlContentProvider.GetKeywordForegroundColor(this.GetStyleRegistry()).ToWebColor());
      sb.Append(
        "\"><b>" + SR.GetString(SRName.IntelliPromptPopupContentAttribute) +
        "</b>&nbsp;" + HtmlContentProvider.Escape(this.schemaAttribute.QualifiedName.Name) +
        "</font>"
      );

      // The namespace line shows the attribute's own namespace, and appears only
      // when that namespace is non-empty.
      if (!String.IsNullOrEmpty(this.schemaAttribute.QualifiedName.Namespace)) {
        sb.Append("<p style=\"line-height: 110%\"><font size=\"-1\" color=\"");
        sb.Append(HtmlContentProvider.GetNeutralForegroundColor(this.GetStyleRegistry()).ToWebColor());
        // The bold label is closed before the namespace, so the namespace text is drawn without
        // the smaller neutral font.
        sb.Append("\"><b>" + SR.GetString(SRName.IntelliPromptPopupContentNamespace) + "</b></font>");
        sb.Append(HtmlContentProvider.Escape(this.schemaAttribute.QualifiedName.Namespace));
        sb.Append("</p>");
      }

      // Documentation is read from the schema attribute itself, not from its type.
      this.AppendDocumentation(sb, this.schemaAttribute);

      return sb.ToString();
    }
  }
}

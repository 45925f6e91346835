/*
 * Renders a schema element definition as an HTML snippet for an IntelliPrompt popup. It shows a
 * keyword-colored title with the element's local name, then a namespace line when the qualified
 * name has one. Last comes any documentation the schema resolver finds for the element.
 */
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
  /// Represents a <see cref="IContentProvider"/> that provides an XML element in HTML format.
  /// </summary>
  internal class SchemaElementContentProvider : ContentProviderBase {
    /// <summary>
    /// Set once by the constructor, which rejects null, so GetHtmlSnippet reads its qualified name
    /// without checks.
    /// </summary>
    private XmlSchemaElement schemaElement;
    /// <summary>
    /// Gets an HTML snippet.
    /// </summary>
    public override String GetHtmlSnippet() {
      StringBuilder sb = new StringBuilder();

      sb.Append("<font color=\"");
      sb.Append(HtmlContentProvider.GetKeywordForegroundColor(this.GetStyleRegistry()).ToWebColor());
      sb.Append(
        "\"><b>" + SR.GetString(SRName.IntelliPromptPopupContentElement) +
        "</b>&nbsp;" + HtmlContentProvider.Escape(this.schemaElement.QualifiedName.Name) +
        "</font>"
      );

	  // An empty namespace drops the whole paragraph; the small neutral-colored font closes after
	  // the bold label, so the namespace text itself uses the default color.
	  if (!String.IsNullOrEmpty(this.schemaElement.QualifiedName.Namespace)) {
        sb.Append("<p style=\"line-height: 110%\"><font size=\"-1\" color=\"");
        sb.Append(HtmlContentProvider.GetNeutralForegroundColor(this.GetStyleRegistry()).ToWebColor());
        sb.Append("\"><b>" + SR.GetString(SRName.IntelliPromptPopupContentNamespace) + "</b></font>");
        sb.Append(HtmlContentProvider.Escape(this.schemaElement.QualifiedName.Namespace));
        sb.Append("</p>");
      }

      // Adds nothing when the base has no schema resolver or the element has no documentation
      // text.
      this.AppendDocumentation(sb, this.schemaElement);

      return sb.ToString();
    }

	/// <summary>
    /// Initializes a new instance of the <see cref="SchemaElementContentProvider" /> class.
    /// </summary>
    /// <param name="schemaElement">The target schema element.</param>
    public SchemaElementContentProvider(IHighlightingStyleRegistry highlightingStyleRegistry, IXmlSchemaResolver xmlSchemaResolver, XmlSchemaElement schemaElement) : base(highlightingStyleRegistry, xmlSchemaResolver) {
      if (schemaElement == null)
        throw new ArgumentNullException(nameof(schemaElement));

      this.schemaElement = schemaElement;
    }
    
  }
}

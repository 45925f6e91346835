namespace QuaneniaSoftware.Internal {
  using System;
  using System.Text;
  using System.Xml.Schema;
  using QuaneniaSoftware.Products.SyntaxEditor.Addons.Xml;
  using QuaneniaSoftware.Text.Languages.Xml;
  using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting;
  using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt.Implementation;

  /// <summary>
  /// Represents a <see cref="IContentProvider"/> that provides an XML schema enumeration facet in HTML format.
  /// </summary>
  internal class FacetContentProvider : ContentProviderBase {
    private XmlSchemaEnumerationFacet enumerationFacet;

	/// <summary>
    /// Initializes a new instance of the <see cref="FacetContentProvider" /> class.
    /// </summary>
    /// <param name="enumerationFacet">The target enumeration facet.</param>
    public FacetContentProvider(IHighlightingStyleRegistry highlightingStyleRegistry, IXmlSchemaResolver xmlSchemaResolver, XmlSchemaEnumerationFacet enumerationFacet) : base(highlightingStyleRegistry, xmlSchemaResolver) {
      // Null is rejected here because GetHtmlSnippet reads the facet value without checking.
      if (enumerationFacet == null)
        throw new ArgumentNullException(nameof(enumerationFacet));

      this.enumerationFacet = enumerationFacet;
    }
    
    /// <summary>
    /// Gets an HTML snippet.
    /// </summary>
    public override String GetHtmlSnippet() {
      StringBuilder sb = new StringBuilder();

      sb.Append("<font color=\"");
      sb.Append(HtmlContentProvider.GetKeywordForegroundColor(this.GetStyleRegistry()).ToWebColor());
      sb.Append(
        "\"><b>" + SR.GetString(SRName.IntelliPromptPopupContentFacet) +
        "</b>&nbsp;" + HtmlContentProvider.Escape(this.enumerationFacet.Value) +
        "</font>"
      );
      // Facets carry their own annotations, so the documentation shown belongs to this one
      // enumeration value.
      this.AppendDocumentation(sb, this.enumerationFacet);

      return sb.ToString();
    }
  }
}

/*
 * Renders the attribute at an XML context as an HTML snippet for an IntelliPrompt popup. In order,
 * it holds a keyword-colored title with the attribute name, an optional namespace line, any schema
 * documentation and the parent element's name. ContentProviderBase.GetContent wraps the result,
 * and a null result here leaves the popup with no content.
 */
namespace QuaneniaSoftware.Internal {
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Text;
  using QuaneniaSoftware.Products.SyntaxEditor.Addons.Xml;
  using QuaneniaSoftware.Text.Languages.Xml;
  using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.Highlighting;
  using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt.Implementation;

  /// <summary>
  /// Represents a <see cref="IContentProvider"/> that provides an XML attribute in HTML format.
  /// </summary>
  internal class AttributeContentProvider : ContentProviderBase {
    /// <summary>
    /// Supplies both the target attribute and its parent element, read fresh each time
    /// GetHtmlSnippet runs, so the snippet follows the context at call time.
    /// </summary>
    private IXmlContext targetContext;
    /// <summary>
    /// Gets an HTML snippet.
    /// </summary>
    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.HtmlContentProvider.Escape(System.String)")]
    public override String GetHtmlSnippet() {
      IXmlAttribute targetAttribute = this.targetContext.TargetAttribute;
      if (targetAttribute != null) {
        IXmlElement targetElement = this.targetContext.TargetElement;
        StringBuilder sb = new StringBuilder();

        sb.Append("<font color=\"");
        sb.Append(HtmlContentProvider.GetKeywordForegroundColor(this.GetStyleRegistry()).ToWebColor());
        sb.Append(
          "\"><b>" + SR.GetString(SRName.IntelliPromptPopupContentAttribute) +
          "</b>&nbsp;" + HtmlContentProvider.Escape(targetAttribute.Name) +
          "</font>"
        );

        // The attribute's own namespace wins over the parent's; with a prefix the line reads
        // prefix, colon, namespace, e.g. prefix "x" and namespace "urn:a" give "x:urn:a".
        if (!String.IsNullOrEmpty(targetAttribute.Namespace)) {
          if (!String.IsNullOrEmpty(targetAttribute.NamespacePrefix)) {
            sb.Append(
              "<p style=\"line-height: 150%\"><font size=\"-1\" color=\"" + HtmlContentProvider.GetNeutralForegroundColor(this.GetStyleRegistry()).ToWebColor() +
              "\"><b>" + SR.GetString(SRName.IntelliPromptPopupContentNamespace) + "</b>&nbsp;" +
              HtmlContentProvider.Escape(targetAttribute.NamespacePrefix) + ":" +
              HtmlContentProvider.Escape(targetAttribute.Namespace) + "</font></p>");
          } else {
            sb.Append(
              "<p style=\"line-height: 150%\"><font size=\"-1\" color=\"" + HtmlContentProvider.GetNeutralForegroundColor(this.GetStyleRegistry()).ToWebColor() +
              "\"><b>" + SR.GetString(SRName.IntelliPromptPopupContentNamespace) + "</b>&nbsp;" +
              HtmlContentProvider.Escape(targetAttribute.Namespace) + "</font></p>");
          }
        } else if ((targetElement != null) && !String.IsNullOrEmpty(targetElement.Namespace)) {
          // The parent element's namespace is shown, unprefixed, only when the attribute has none;
          // if neither has one, no namespace line appears.
          sb.Append(
            "<p style=\"line-height: 150%\"><font size=\"-1\" color=\"" + HtmlContentProvider.GetNeutralForegroundColor(this.GetStyleRegistry()).ToWebColor() +
            "\"><b>" + SR.GetString(SRName.IntelliPromptPopupContentNamespace) + "</b>&nbsp;" +
            HtmlContentProvider.Escape(targetElement.Namespace) + "</font></p>");
        }
        
        // Documentation comes only from a matched schema attribute, and AppendDocumentation still
        // adds nothing when no resolver is set or the text is empty.
        if (targetAttribute.SchemaAttribute != null) {
          this.AppendDocumentation(sb, targetAttribute.SchemaAttribute);
        }

        if (targetElement != null) {
          // The prefix and colon appear in the neutral color only when the element has a prefix,
          // then the name in the XmlName color, which falls back to dark red.
          sb.Append(
            "<p style=\"line-height: 110%\"><b>" + SR.GetString(SRName.IntelliPromptPopupContentParentElement) +
            "</b> " + (!String.IsNullOrEmpty(targetElement.NamespacePrefix) ? "<font color=\"" + HtmlContentProvider.GetNeutralForegroundColor(this.GetStyleRegistry()).ToWebColor() + "\">" + HtmlContentProvider.Escape(targetElement.NamespacePrefix + ":") + "</font>" : String.Empty) +
            "<font color=\"" + ContentProviderBase.ResolveXmlNameColor(this.GetStyleRegistry()).ToWebColor() + "\">" + HtmlContentProvider.Escape(targetElement.Name) + "</font></p>");
        }

        return sb.ToString();
      }

      return null;
    }
  }
}

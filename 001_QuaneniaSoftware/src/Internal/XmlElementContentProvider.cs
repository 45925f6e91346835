/*
 * Builds the HTML shown in a popup for the XML element at the centre of an IXmlContext. It shows
 * the element's name, then its namespace when it has one, then schema documentation, then the
 * chain of ancestor elements. Markup fragments come from StringResolver.hBG and labels from SR.
 * Colours are read from the style registry, and every name, prefix or namespace taken from the
 * document goes through HtmlContentProvider.Escape.
 */
using QuaneniaSoftware.Products.SyntaxEditor.Addons.Xml;
using QuaneniaSoftware.Text.Languages.Xml;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using QuaneniaSoftware.UI.WinForms.Controls.SyntaxEditor.IntelliPrompt.Implementation;

namespace QuaneniaSoftware.Internal
{
	internal class XmlElementContentProvider : ContentProviderBase
	{
		/// <summary>
		/// Every part of the snippet is read from this context, and GetHtmlSnippet dereferences it
		/// without a null check, so it must be assigned before the call.
		/// </summary>
		private IXmlContext context;

		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.HtmlContentProvider.Escape(System.String)")]
		public override string GetHtmlSnippet()
		{
	
	// With no target element there is nothing to describe, so the method returns null rather than
	// an empty snippet.
	if (this.context.TargetElement == null)
	{
		return null;
	}
	StringBuilder stringBuilder = new StringBuilder();
	// The element name is escaped so that markup characters in it show as text instead of breaking
	// the generated HTML.
	stringBuilder.Append(StringResolver.hBG(1450) + HtmlContentProvider.GetKeywordForegroundColor(this.GetStyleRegistry()).ToWebColor() + StringResolver.hBG(1494) + SR.GetString(SRName.IntelliPromptPopupContentElement) + StringResolver.hBG(1504) + HtmlContentProvider.Escape(this.context.TargetElement.Name) + StringResolver.hBG(1530));
	if (!string.IsNullOrEmpty(this.context.TargetElement.Namespace))
	{
		// A prefix chooses the longer form: prefix "x" with namespace "urn:a" shows both "x" and
		// "urn:a", while with no prefix only "urn:a" appears.
		if (!string.IsNullOrEmpty(this.context.TargetElement.NamespacePrefix))
		{
			stringBuilder.Append(StringResolver.hBG(1542) + HtmlContentProvider.GetNeutralForegroundColor(this.GetStyleRegistry()).ToWebColor() + StringResolver.hBG(1494) + SR.GetString(SRName.IntelliPromptPopupContentNamespace) + StringResolver.hBG(1444) + HtmlContentProvider.Escape(this.context.TargetElement.NamespacePrefix) + StringResolver.hBG(1596) + HtmlContentProvider.Escape(this.context.TargetElement.Namespace) + StringResolver.hBG(1604));
		}
		else
		{
			stringBuilder.Append(StringResolver.hBG(1542) + HtmlContentProvider.GetNeutralForegroundColor(this.GetStyleRegistry()).ToWebColor() + StringResolver.hBG(1494) + SR.GetString(SRName.IntelliPromptPopupContentNamespace) + StringResolver.hBG(1444) + HtmlContentProvider.Escape(this.context.TargetElement.Namespace) + StringResolver.hBG(1624));
		}
	}
	if (this.context.TargetElement.SchemaElement != null)
	{
		// Only elements bound to a schema element get documentation added by the base class
		// helper.
		this.AppendDocumentation(stringBuilder, this.context.TargetElement.SchemaElement);
	}
	// A null or empty hierarchy skips the whole ancestor section, heading included.
	if (this.context.ElementHierarchy != null && this.context.ElementHierarchy.Count > 0)
	{
		stringBuilder.Append(StringResolver.hBG(1642) + SR.GetString(SRName.IntelliPromptPopupContentAncestorElementHierarchy) + StringResolver.hBG(2040));
		for (int i = 0; i < this.context.ElementHierarchy.Count; i++)
		{
			IXmlElementContext xmlElementContext = this.context.ElementHierarchy[i];
			// The fragment from hBG(970) is added to the prefix before escaping. The prefix span
			// is left out entirely when the prefix is empty, while the name always uses the XML
			// name colour.
			stringBuilder.Append((!string.IsNullOrEmpty(xmlElementContext.NamespacePrefix) ? StringResolver.hBG(1450) + HtmlContentProvider.GetNeutralForegroundColor(this.GetStyleRegistry()).ToWebColor() + StringResolver.hBG(1494) + HtmlContentProvider.Escape(xmlElementContext.NamespacePrefix + StringResolver.hBG(970)) + StringResolver.hBG(1624) : string.Empty) + StringResolver.hBG(1450) + ContentProviderBase.ResolveXmlNameColor(this.GetStyleRegistry()).ToWebColor() + StringResolver.hBG(1494) + HtmlContentProvider.Escape(xmlElementContext.Name) + StringResolver.hBG(1624));
			// Separators go only between entries, so three ancestors give two separators and none
			// follows the last.
			if (i < this.context.ElementHierarchy.Count - 1)
			{
				stringBuilder.Append(StringResolver.hBG(1450) + HtmlContentProvider.GetNeutralForegroundColor(this.GetStyleRegistry()).ToWebColor() + StringResolver.hBG(2090));
			}
		}
	}
	return stringBuilder.ToString();
		}
	}
}

namespace PrideRen;

using System;
using System.Xml.Serialization;

/// <summary>
/// Exposes the white lists as a serializable class.
/// </summary>
[Serializable]
public class HtmlValidationWhiteLists
{
    /// <summary>
    /// Unified tags whitelist for partial sanitization (h1, h2, h3, h4, h5, h6, blockquote, div, ol, li, ul, p, pre, span, a, b, br, code, em, i, s, span, strike, strong, sub, sup, u, img, table, thead, th, tbody, tr, td).
    /// </summary>
    [XmlArrayItem("tag")]
    public string[] AllowedTags;

    /// <summary>
    /// Unified attributes whitelist for partial sanitization (allowfullscreen, alt, class, data-*, frameborder, height, href, id, rel, spellcheck, src, style, target, width).
    /// </summary>
    [XmlArrayItem("attr")]
    public string[] AllowedAttributes;

    /// <summary>
    /// Unified uris schemes whitelist for partial sanitization (http, https, mailto, news, tel).
    /// </summary>
    [XmlArrayItem("scheme")]
    public string[] AllowedUriSchemes;

    /// <summary>
    /// The white lists to use in rich text sanitization.
    /// </summary>
    public static readonly HtmlValidationWhiteLists Default = new HtmlValidationWhiteLists
    {
        AllowedTags = new[] { "h1", "h2", "h3", "h4", "h5", "h6", "blockquote", "div", "ol", "li", "ul", "p", "pre", "span", "a", "b", "br", "code", "em", "i", "s", "span", "strike", "strong", "sub", "sup", "u", "img", "table", "thead", "th", "tbody", "tr", "td" },
        AllowedAttributes = new[] { "allowfullscreen", "alt", "class", "data-*", "frameborder", "height", "href", "id", "rel", "spellcheck", "src", "style", "target", "width" },
        AllowedUriSchemes = new[] { "http", "https", "mailto", "news", "tel" }
    };
}

/*
 * Checks user-supplied rich-text HTML against configurable allow-lists of tags, attributes and URI
 * schemes, and returns the parsed body markup and its plain text. The lists come from a named XML
 * object fetched through a view manager, or from built-in defaults when none is found. They are
 * built once into a shared cache under a write lock, and every validation call reads that cache.
 * Validation parses the fragment into a sandboxed document, walks every element and throws on the
 * first violation. A wrapper turns that failure into a translated, user-facing message.
 */
using AlfaCore;
using QuanoLix;
using QuanoLix.Exceptions;
using QuanoLix.Utilities;
using Aspose.Html;
using Aspose.Html.Dom.Traversal;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

using static QuanoLix.LogHelper;

namespace PrideRen
{
    public class HtmlContentValidator
    {
        /// <summary>
        /// Immutable snapshot of the allow-lists, published as one object so readers see all four
        /// lists from the same load.
        /// </summary>
        private class WhiteListData
        {
            internal ISet<string> TagsWhiteList;
            internal ISet<string> AttrsWhiteList;
            internal ISet<string> SchemesWhiteList;
            /// <summary>
            /// Attribute-name prefixes taken from entries ending in '*'; any attribute starting
            /// with one of them is accepted without value checks.
            /// </summary>
            internal IList<string> WildCardAttrsWhiteList;
        }

        /// <summary>
        /// Null means not loaded yet, or cleared by ResetWhiteLists; the next validation then
        /// rebuilds it.
        /// </summary>
        private static WhiteListData _whiteListData = null;
        private static readonly ReaderWriterLockSlim _listsLock = new(LockRecursionPolicy.NoRecursion);

        private const string XmlObjectName = "HtmlSanitizerWhilteLists";

        /// <summary>
        /// An anchor with an href must carry both values in its rel list, in any letter case.
        /// </summary>
        private static readonly ISet<string> _obligatoryRelValues = new HashSet<string>(["noopener", "noreferrer"], StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Applies the Aspose license once, before any document is parsed by this class.
        /// </summary>
        static HtmlContentValidator()
        {
            using var fileStream = AsposeLicense.GetStream();
            new Aspose.Html.License().SetLicense(fileStream);
        }

        private static void EnsureInitialized(AlfaViewManager aViewManager)
        {
            // Splits the allowed attributes into exact names and wildcard prefixes. For example,
            // "data-*" becomes the prefix "data-". A lone "*" is dropped, so it cannot allow every
            // attribute.
            void initializeWhiteLists(HtmlValidationWhiteLists aLists)
            {
                var attrsWildCardWhiteList = new List<string>();
                var attrsWhiteList = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
                foreach (var attr in aLists.AllowedAttributes)
                {
                    if (attr.EndsWith('*'))
                    {
                        if (attr.Length > 1)
                        {
                            attrsWildCardWhiteList.Add(attr[..^1]);
                        }
                    }
                    else
                    {
                        attrsWhiteList.Add(attr);
                    }
                }
                var tagsWhiteList = new HashSet<string>(aLists.AllowedTags, StringComparer.InvariantCultureIgnoreCase);
                var schemesWhiteList = new HashSet<string>(aLists.AllowedUriSchemes, StringComparer.InvariantCultureIgnoreCase);
                _whiteListData = new WhiteListData
                {
                    AttrsWhiteList = attrsWhiteList,
                    TagsWhiteList = tagsWhiteList,
                    WildCardAttrsWhiteList = attrsWildCardWhiteList.ToArray(),
                    SchemesWhiteList = schemesWhiteList
                };
            }
            // Unlocked fast check; the repeated check under the lock stops two threads from both
            // loading the lists.
            if (_whiteListData == null)
            {
                _listsLock.EnterWriteLock();
                try
                {
                    if (_whiteListData != null) { return; }
                    // With no view manager or an empty definition, the default lists are used and
                    // a warning is logged.
                    var xmlObject = aViewManager?.GetXmlObjectDef(XmlObjectName);
                    if (string.IsNullOrEmpty(xmlObject?.XmlDef))
                    {
                        WriteWarning(LogSubjects.Error, "HTML Validation White List object was not found. Default white list is used.");
                        initializeWhiteLists(HtmlValidationWhiteLists.Default);
                        return;
                    }
                    // If deserialization throws, the exception propagates, the cache stays null
                    // and the finally block still releases the lock.
                    var ws = new XmlSerializer(typeof(HtmlValidationWhiteLists));
                    using var sr = new StringReader(xmlObject.XmlDef);
                    initializeWhiteLists((HtmlValidationWhiteLists)ws.Deserialize(sr));
                }
                finally
                {
                    _listsLock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Only reports whether a non-empty XML definition exists; it neither reads nor fills the
        /// cache.
        /// </summary>
        public bool IsWhileListsDefined(AlfaViewManager aViewManager) =>
            !string.IsNullOrEmpty(aViewManager?.GetXmlObjectDef(XmlObjectName)?.XmlDef);


        public static ValidatedHtml ValidateRichTextHtmlFragment(string anHtmlFragment, AlfaViewManager aViewManager)
        {
            WhiteListData whiteListData;
            // Loops because ResetWhiteLists can clear the cache between initialization and this
            // read; the snapshot held afterwards stays usable even if it is cleared later.
            while ((whiteListData = Volatile.Read(ref _whiteListData)) == null)
            {
                EnsureInitialized(aViewManager);
            }
            var tagsWhiteList = whiteListData.TagsWhiteList;
            var attrsWhiteList = whiteListData.AttrsWhiteList;
            var schemesWhiteList = whiteListData.SchemesWhiteList;
            var attrsWildCardPrefWhiteList = whiteListData.WildCardAttrsWhiteList;
            using var config = new Configuration();
            // Sandbox everything
            config.Security |= Sandbox.Navigation | Sandbox.AuxiliaryNavigation | Sandbox.TopLevelNavigation | Sandbox.Plugins
                | Sandbox.Origin | Sandbox.Forms | Sandbox.PointerLock | Sandbox.Scripts | Sandbox.AutomaticFeatures;
            // The fragment is parsed with the sandbox flags above. The parser's normalized output,
            // not the raw input, is what gets returned.
            using var document = new HTMLDocument(anHtmlFragment, ".", config);
            // Validate the fragment content
            var dscanner = document.CreateNodeIterator(document.Body, Aspose.Html.Dom.Traversal.Filters.NodeFilter.SHOW_ELEMENT);
            Aspose.Html.Dom.Element node;
            while ((node = (Aspose.Html.Dom.Element)dscanner.NextNode()) != null)
            {
                // The body element comes from the parser rather than the fragment, so it is exempt
                // from the tag and attribute checks.
                if (node != document.Body)
                {
                    var tagName = node.TagName;
                    if (!tagsWhiteList.Contains(tagName)) { throw new AlfaHtmlValidationException(tagName); }
                    // Anchor validation
                    if (node is HTMLAnchorElement anchor && !string.IsNullOrEmpty(anchor.Href))
                    {
                        var relAttrsStr = anchor.Rel;
                        if (string.IsNullOrEmpty(relAttrsStr))
                        {
                            throw new AlfaHtmlValidationException(tagName);
                        }
                        // Splitting on spaces and dropping empties means a value such as "   "
                        // yields an empty set and is rejected. "nofollow noopener noreferrer"
                        // passes, while "noopener" alone fails.
                        var relAttrs = relAttrsStr.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToHashSet(StringComparer.InvariantCultureIgnoreCase);
                        if (relAttrs.Count == 0 || !relAttrs.IsSupersetOf(_obligatoryRelValues))
                        {
                            throw new AlfaHtmlValidationException(tagName);
                        }
                    }
                    for (var ndx = 0; ndx < node.Attributes.Length; ndx++)
                    {
                        var attr = node.Attributes[ndx];
                        if (attr != null)
                        {
                            var attrName = attr.Name;
                            // An attribute passes only if it is on the exact-name list or matches
                            // a wildcard prefix; anything else throws with the tag and attribute
                            // name.
                            if (attrsWhiteList.Contains(attrName))
                            {
                                if (string.Equals("src", attrName))
                                {
                                    var srcVal = attr.Value;
                                    var uriScheme = GetUriScheme(srcVal);
                                    // data: URLs in src are rejected even if the scheme list
                                    // allows them. The trimmed-prefix test catches " data:...",
                                    // and the parsed scheme catches forms such as "da\tta:...",
                                    // which GetUriScheme reads as "data".
                                    if (srcVal.HasContent() && (srcVal.TrimStart().StartsWith("data:", StringComparison.OrdinalIgnoreCase)
                                        || string.Equals(uriScheme, "data", StringComparison.OrdinalIgnoreCase)))
                                    {
                                        throw new AlfaHtmlValidationException(tagName, "src");
                                    }
                                    // A relative URL has no scheme, so it yields an empty string
                                    // and is allowed.
                                    if (uriScheme.HasContent() && !schemesWhiteList.Contains(uriScheme))
                                    {
                                        throw new AlfaHtmlValidationException(tagName, uriScheme);
                                    }
                                }
                                else if (string.Equals("href", attrName))
                                {
                                    var href = attr.Value;
                                    // An empty href skips the scheme check; the rel requirement
                                    // above also applies only to a non-empty href.
                                    if (href.HasContent())
                                    {
                                        var uriScheme = GetUriScheme(href);
                                        if (uriScheme.HasContent() && !schemesWhiteList.Contains(uriScheme))
                                        {
                                            throw new AlfaHtmlValidationException(tagName, uriScheme);
                                        }
                                    }
                                }
                            }
                            else if (attrsWildCardPrefWhiteList.Any(wcel => attrName.StartsWith(wcel, StringComparison.InvariantCultureIgnoreCase)))
                            {
                                // Wildcard-matched attributes skip every value check, including
                                // scheme checks.
                                continue;
                            }
                            else
                            {
                                throw new AlfaHtmlValidationException(tagName, attrName);
                            }
                        }
                    }
                }
            }
            var body = document.Body;
            // Returns the re-serialized inner HTML of the body together with its text content.
            return new ValidatedHtml(body.InnerHTML, body.TextContent);
        }

        /// <summary>
        /// Only AlfaHtmlValidationException is translated into a message; any other exception
        /// propagates unchanged.
        /// </summary>
        public static ValidatedHtml ValidateRichTextHtmlFragmentWithUserFriendlyExceptionMessage(string anHtmlFragment, AlfaViewManager aViewManager)
        {
            try
            {
                return ValidateRichTextHtmlFragment(anHtmlFragment, aViewManager);
            }
            catch (AlfaHtmlValidationException ex)
            {
                string messageTemplate = Tr.Translate("The text provided is not compliant with the HTML-content policy. The following non-permitted HTML-content was detected: {0}. Please correct the content and save again.");
                var invalidSourceName = BuildUserFriendlyInvalidHtmlSourceName(ex);
                throw new AlfaSolutionException(string.Format(messageTemplate, invalidSourceName));
            }
        }

        /// <summary>
        /// Parses without the sandbox configuration and without validation, and only returns the
        /// body markup as the parser emits it.
        /// </summary>
        public static string ParseHtmlAndGetBody(string htmlFragment)
        {
            using var document = new HTMLDocument(htmlFragment, ".");
            var body = document.Body;
            return body.InnerHTML;
        }

        public record ValidatedHtml(string Html, string ClearText);

        public static string BuildUserFriendlyInvalidHtmlSourceName(AlfaHtmlValidationException anException)
        {
            // Only the tag name picks the category; the attribute or scheme in the exception is
            // not shown. A rejected anchor scheme reads as "URL scheme", and any unlisted tag
            // falls back to the active-content message.
            return anException.TagName.ToUpperInvariant() switch
            {
                "SOURCE" or "AUDIO" or "IMG" => Tr.Translate("Embedded image content"),
                "IFRAME" => Tr.Translate("In-line Frame embedding external content"),
                "EMBED" => Tr.Translate("Embedded external content"),
                "A" => Tr.Translate("URL scheme"),
                _ => Tr.Translate("Java Script or similar active content"),
            };
        }

        /// <summary>
        /// Clears the cache so the next validation reloads the lists from the view manager.
        /// </summary>
        public static void ResetWhiteLists()
        {
            _listsLock.EnterWriteLock();
            try
            {
                _whiteListData = null;
            }
            finally
            {
                _listsLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns the lower-cased scheme, or an empty string when the value has no valid scheme.
        /// For example, "  Java\nScript:alert(1)" yields "javascript", while "/a:b", "foo bar:x"
        /// and "noscheme" each yield an empty string.
        /// </summary>
        private static string GetUriScheme(string anUri)
        {
            if (string.IsNullOrEmpty(anUri)) { return string.Empty; }
            // Read the scheme the way browsers do: ASCII tab and newline characters are dropped
            // and leading control characters and spaces are ignored.
            var normalized = new string(anUri.Where(c => c != '\t' && c != '\n' && c != '\r').ToArray());
            var start = 0;
            // Every character up to and including the space is skipped as leading whitespace or a
            // control character.
            while (start < normalized.Length && normalized[start] <= ' ') { start++; }
            if (start >= normalized.Length || !char.IsAsciiLetter(normalized[start])) { return string.Empty; }
            for (var i = start + 1; i < normalized.Length; i++)
            {
                var c = normalized[i];
                // The scheme must start with a letter and may go on with letters, digits, '+', '-'
                // or '.'; the first ':' ends it.
                if (c == ':') { return normalized[start..i].ToLowerInvariant(); }
                if (!char.IsAsciiLetterOrDigit(c) && c != '+' && c != '-' && c != '.') { return string.Empty; }
            }
            return string.Empty;
        }
    }
}

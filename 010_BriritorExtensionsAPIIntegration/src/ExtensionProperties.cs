/*
 * Pairs the "x-" OpenAPI extension keys with display captions and maps a key to its caption. The
 * captions are translated once, when the class is first initialized, through the Translate
 * extension, while the keys are compile-time constants.
 */
using static Briritor.Extensions.Helpers.ExtensionsTr;

namespace Briritor.Extensions.APIIntegration
{
    public class ExtensionProperties
    {
        public static readonly string ResourceCap = "Resource Name".Translate();
        public static readonly string PaginationCap = "Pagination".Translate();
        public static readonly string PageSizeCap = "Page Size".Translate();
        public static readonly string PageStartCap = "Page Start".Translate();
        public static readonly string PageLinkCap = "Page Link".Translate();
        public static readonly string PageTokenCap = "Page Token".Translate();
        public static readonly string DomainPrefixCap = "Domain Prefix".Translate();
        public static readonly string CaptionCap = "Caption".Translate();
        public static readonly string VisibleCap = "Visible".Translate();

        /// <summary>
        /// GetCaption compares against these keys by exact, case-sensitive text.
        /// </summary>
        public const string Resource = "x-resource";
        public const string Operation = "x-operation";
        public const string Pagination = "x-pagination";
        public const string PageSize = "x-page-size";
        public const string PageStart = "x-page-start";
        public const string PageLink = "x-page-link";
        public const string PageToken = "x-page-token";
        public const string DomainPrefix = "x-domain-prefix";
        public const string Caption = "x-caption";
        public const string Visible = "x-visible";
        public const string TextFormat = "x-text-format";

        /// <summary>
        /// Returns the translated caption for a known key, e.g. "x-page-size" gives PageSizeCap.
        /// Operation and TextFormat have no caption, so like any unknown key they reach the default
        /// branch and come back unchanged; a null key also reaches the default and returns null.
        /// </summary>
        public static string GetCaption(string xKey)
        {
            switch (xKey)
            {
                case Resource:
                    return ResourceCap;
                case Pagination:
                    return PaginationCap;
                case PageSize:
                    return PageSizeCap;
                case PageStart:
                    return PageStartCap;
                case PageLink:
                    return PageLinkCap;
                case PageToken:
                    return PageTokenCap;
                case DomainPrefix:
                    return DomainPrefixCap;
                case Caption:
                    return CaptionCap;
                case Visible:
                    return VisibleCap;
                default:
                    return xKey;
            }
        }
    }
}

using static Briritor.Extensions.Helpers.ExtensionsTr;

namespace Briritor.Extensions.APIIntegration
{
    /// <summary>
    /// Translated captions and the OpenAPI extension keys they label; each "x-" key is read from
    /// the extensions of an OpenAPI element.
    /// </summary>
    public class ExtensionProperties
    {
        public static readonly string ResourceCap = Translate("Resource Name");
        public static readonly string PaginationCap = Translate("Pagination");
        public static readonly string PageSizeCap = Translate("Page Size");
        public static readonly string PageStartCap = Translate("Page Start");
        public static readonly string PageLinkCap = Translate("Page Link");
        public static readonly string PageTokenCap = Translate("Page Token");
        public static readonly string DomainPrefixCap = Translate("Domain Prefix");
        public static readonly string CaptionCap = Translate("Caption");
        public static readonly string VisibleCap = Translate("Visible");

        public const string Resource = "x-resource";
        public const string Operation = "x-operation";
        public const string Pagination = "x-pagination";
        public const string PageSize = "x-page-size";
        public const string PageStart = "x-page-start";
        public const string PageLink = "x-page-link";
        public const string PageToken = "x-page-token";
        public const string DomainPrefix = "x-domain-prefix";
        /// <summary>
        /// "x-text-format" has no caption, so GetCaption returns the key itself for it.
        /// </summary>
        public const string Caption = "x-caption";
        public const string Visible = "x-visible";
        public const string TextFormat = "x-text-format";

        /// <summary>
        /// Returns the translated caption for a known extension key, otherwise the key unchanged,
        /// so unknown or custom "x-" keys still display as their raw name.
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

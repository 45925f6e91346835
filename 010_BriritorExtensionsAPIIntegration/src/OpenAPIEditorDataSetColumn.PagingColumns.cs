using QuanoLix;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.APIIntegration
{
    /// <summary>
    /// The paging columns of the OpenAPI editor grid (start, size and token of a paged operation);
    /// DataSetManager adds them after KeyType, as strings, with literal headers.
    /// </summary>
    public static partial class OpenAPIEditorDataSetColumn
    {
        public static class PageStart
        {
            public static readonly string Header = ExtensionsTr.Translate("Page Start");
            public const string Name = "PageStart";
            public const AlfaValueType Type = AlfaValueType.String;
        }

        public static class PageSize
        {
            public static readonly string Header = ExtensionsTr.Translate("Page Size");
            public const string Name = "PageSize";
            public const AlfaValueType Type = AlfaValueType.String;
        }

        public static class PageToken
        {
            public static readonly string Header = ExtensionsTr.Translate("Page Token");
            public const string Name = "PageToken";
            public const AlfaValueType Type = AlfaValueType.String;
        }
    }
}

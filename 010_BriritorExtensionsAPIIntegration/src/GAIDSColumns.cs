/*
 * Defines column definitions for a data source, each nested class pairing a stored column name
 * with its value type and a header that is translated once, when that nested class is first
 * initialized.
 */
using Briritor.Extensions.Helpers;
using QuanoLix;

namespace Briritor.Extensions.APIIntegration
{
    public static class GAIDSColumns
    {
        public static class RequestBody
        {
            public const string Name = "RequestBody";

            public const AlfaValueType Type = AlfaValueType.String;

            public static readonly string Header = ExtensionsTr.Translate("RequestBody");
        }

        public static class Method
    {
        public const string Name = "Method";
        public const AlfaValueType Type = AlfaValueType.String;
        public static readonly string Header = ExtensionsTr.Translate("Method");
    }
    }
}

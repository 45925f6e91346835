/*
 * Defines two string columns, RequestBody and Method, for a dataset. Each pairs a fixed column
 * name and value type with a header that is translated once, when its class is first used.
 */
using PrideRen;
using Briritor.Extensions.Helpers;
using System;
using QuanoLix;
namespace Briritor.Extensions.AzureDevOpsInterface
{
    public static class ADODsColumns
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

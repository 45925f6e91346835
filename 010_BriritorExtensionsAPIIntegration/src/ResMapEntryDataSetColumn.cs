/*
 * Defines the four string columns of the resource map entry data set, each with a translated
 * Header, a column Name, a value type and an Index from 0 to 3.
 */
using QuanoLix;
using Briritor.Extensions.Helpers;
using System;

namespace Briritor.Extensions.APIIntegration
{
    public static class ResMapEntryDataSetColumn
    {
        public static class Resource
        {
            public static readonly string Header = ExtensionsTr.Translate("Resource");
            public const string Name = "Resource";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 0;
        }

        public static class Operation
        {
            public static readonly string Header = ExtensionsTr.Translate("Operation");
            public const string Name = "Operation";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 1;
        }

        public static class OperationId
        {
            /// <summary>
            /// OperationId directly follows Operation, at 2 here but at 3 in
            /// ResourceFilterDataSetColumn, where InputType sits before them.
            /// </summary>
            public static readonly string Header = ExtensionsTr.Translate("Operation ID");
            public const string Name = "OperationId";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 2;
        }

        public static class EntryName
        {
            /// <summary>
            /// The Header is "ADIF Entry Name", while the Name is just "EntryName".
            /// </summary>
            public static readonly string Header = ExtensionsTr.Translate("ADIF Entry Name");
            public const string Name = "EntryName";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 3;
        }
    }
}

/*
 * Defines the four string columns of the resource filter data set, each with a translated Header,
 * a column Name, a value type and an Index from 0 to 3.
 */
using QuanoLix;
using Briritor.Extensions.Helpers;
using System;

namespace Briritor.Extensions.APIIntegration
{
    public static class ResourceFilterDataSetColumn
    {
        public static class ResourceName
        {
            public static readonly string Header = ExtensionsTr.Translate("Resource");
            /// <summary>
            /// The Header reads "Resource" but the Name is "ResourceName", unlike the plain
            /// "Resource" Name in ResMapEntryDataSetColumn.
            /// </summary>
            public const string Name = "ResourceName";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 0;
        }

        public static class InputType
        {
            /// <summary>
            /// InputType at Index 1 pushes Operation and OperationId to 2 and 3.
            /// </summary>
            public static readonly string Header = ExtensionsTr.Translate("Input Type");
            public const string Name = "InputType";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 1;
        }

        public static class Operation
        {
            public static readonly string Header = ExtensionsTr.Translate("Operation");
            public const string Name = "Operation";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 2;
        }

        public static class OperationId
        {
            public static readonly string Header = ExtensionsTr.Translate("Operation ID");
            public const string Name = "OperationId";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 3;
        }
    }
}

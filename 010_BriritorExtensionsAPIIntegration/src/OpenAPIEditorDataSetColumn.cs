/*
 * Names the columns of the OpenAPI editor data set. Each nested class pairs a translated Header
 * with the column Name, value type and zero-based Index, running 0 to 7 in declaration order.
 * Mandatory is the only Boolean column; all others are strings.
 */
using QuanoLix;
using Briritor.Extensions.Helpers;
using System;

namespace Briritor.Extensions.APIIntegration
{
    public static partial class OpenAPIEditorDataSetColumn
    {
        public static class Element
        {
            public static readonly string Header = ExtensionsTr.Translate("Element");
            public const string Name = "Element";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 0;
        }

        public static class Method
        {
            public static readonly string Header = ExtensionsTr.Translate("Operation");
            /// <summary>
            /// The nested class is Method, but both its Name and its Header use "Operation", so
            /// lookups by Name must use "Operation".
            /// </summary>
            public const string Name = "Operation";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 1;
        }

        public static class FieldName
        {
            public static readonly string Header = ExtensionsTr.Translate("Field Name");
            public const string Name = "FieldName";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 2;
        }

        public static class Value
        {
            public static readonly string Header = ExtensionsTr.Translate("Value");
            public const string Name = "Value";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 3;
        }

        public static class KeyType
        {
            public static readonly string Header = ExtensionsTr.Translate("KeyType");
            public const string Name = "KeyType";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 4;
        }

        public static class Key
        {
            public static readonly string Header = ExtensionsTr.Translate("Key");
            public const string Name = "Key";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 5;
        }

        public static class OperationId
        {
            /// <summary>
            /// The Header reads "Operation Id" here, while the resource map and resource filter
            /// sets use "Operation ID" for the same OperationId column Name.
            /// </summary>
            public static readonly string Header = ExtensionsTr.Translate("Operation Id");
            public const string Name = "OperationId";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 6;
        }
         
        public static class Mandatory
        {
            public static readonly string Header = ExtensionsTr.Translate("Mandatory");
            public const string Name = "Mandatory";
            /// <summary>
            /// Mandatory sits at the last Index, 7.
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.Boolean;
            public const int Index = 7;
        }
    }
}

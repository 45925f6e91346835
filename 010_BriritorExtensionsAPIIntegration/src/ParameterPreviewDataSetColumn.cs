/*
 * Defines the seven columns of the parameter preview data set, each nested class giving a
 * translated Header, a column Name, a value type and an Index from 0 to 6. It keeps the Names of
 * the parameter data set but drops the value, report column and class property columns. Later
 * Indices therefore shift: Description is 4 here and 6 in ParameterDataSetColumn.
 */
using QuanoLix;
using Briritor.Extensions.Helpers;
using System;

namespace Briritor.Extensions.APIIntegration
{
    public static class ParameterPreviewDataSetColumn
    {
        public static class ParameterName
        {
            public static readonly string Header = ExtensionsTr.Translate("Parameter Name");
            public const string Name = "ParameterName";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 0;
        }

        public static class ParameterType
        {
            public static readonly string Header = ExtensionsTr.Translate("Parameter Type");
            public const string Name = "ParameterType";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 1;
        }

        public static class Mandatory
        {
            public static readonly string Header = ExtensionsTr.Translate("Mandatory");
            public const string Name = "Mandatory";
            /// <summary>
            /// Mandatory is the only Boolean column in this set.
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.Boolean;
            public const int Index = 2;
        }

        public static class ParameterDefaultValue
        {
            public static readonly string Header = ExtensionsTr.Translate("Default Value");
            public const string Name = "ParameterDefaultValue";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 3;
        }

        public static class ParameterDescColumn
        {
            public static readonly string Header = ExtensionsTr.Translate("Description");
            public const string Name = "Description";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 4;
        }

        public static class ParameterSubType
        {
            /// <summary>
            /// The Header text here is "Sub Type" without the hyphen the other sets use, while the
            /// Name stays "ParameterSubType".
            /// </summary>
            public static readonly string Header = ExtensionsTr.Translate("Sub Type");
            public const string Name = "ParameterSubType";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 5;
        }

        public static class ParameterFormat
        {
            public static readonly string Header = ExtensionsTr.Translate("Format");
            public const string Name = "ParameterFormat";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 6;
        }
    }
}

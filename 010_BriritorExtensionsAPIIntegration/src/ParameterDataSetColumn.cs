/*
 * Defines the ten columns of the parameter data set, pairing each translated Header with the
 * column Name, value type and zero-based Index from 0 to 9. Mandatory is the only Boolean column.
 * The Names repeat those in the export mapping, export report mapping and parameter preview sets,
 * but the Index for a given Name can differ between sets. For example, Mandatory is at 2 here and
 * at 6 in ExportMappingDataSetColumn, so positions cannot be shared across sets.
 */
using QuanoLix;
using Briritor.Extensions.Helpers;
using System;

namespace Briritor.Extensions.APIIntegration
{
    public static class ParameterDataSetColumn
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

        public static class ParameterValue
        {
            public static readonly string Header = ExtensionsTr.Translate("Parameter Value");
            public const string Name = "ParameterValue";
            public const AlfaValueType Type = AlfaValueType.String;
            /// <summary>
            /// ParameterValue appears only in this set; the preview set has no column for a value.
            /// </summary>
            public const int Index = 4;
        }

        public static class ParameterReportColumn
        {
            public static readonly string Header = ExtensionsTr.Translate("Report Column");
            /// <summary>
            /// The Name "ReportColumn" matches ExportReportMappingDataSetColumn, where the same
            /// Name sits at Index 2 instead of 5.
            /// </summary>
            public const string Name = "ReportColumn";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 5;
        }

        public static class ParameterDescColumn
        {
            public static readonly string Header = ExtensionsTr.Translate("Description");
            public const string Name = "Description";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 6;
        }

        public static class ParameterSubType
        {
            public static readonly string Header = ExtensionsTr.Translate("Sub-Type");
            public const string Name = "ParameterSubType";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 7;
        }

        public static class ParameterFormat
        {
            public static readonly string Header = ExtensionsTr.Translate("Format");
            public const string Name = "ParameterFormat";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 8;
        }

        public static class ClassPropertyColumn
        {
            public static readonly string Header = ExtensionsTr.Translate("Class Property");
            /// <summary>
            /// The nested class is ClassPropertyColumn, but the Name is "ClassProperty", the same
            /// Name the export mapping and response map sets use.
            /// </summary>
            public const string Name = "ClassProperty";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 9;
        }
    }
}

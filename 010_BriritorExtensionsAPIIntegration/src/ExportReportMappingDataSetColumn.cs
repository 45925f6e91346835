/*
 * Defines the ten columns of the export report mapping data set, each with a translated Header, a
 * column Name, a value type and a zero-based Index from 0 to 9. Two columns, PrimaryReport and
 * SecondaryReport, hold Reference values; the rest hold strings. Indices 0 to 7 are static int
 * fields, while ParameterDefaultValue and SchemaType use const, so only those last two are
 * compile-time constants.
 */
using QuanoLix;
using Briritor.Extensions.Helpers;
using System;

namespace Briritor.Extensions.APIIntegration
{
    public static class ExportReportMappingDataSetColumn
    {
        public static class ParameterName
        {
            public static readonly string Header = ExtensionsTr.Translate("Parameter Name");
            public const string Name = "ParameterName";
            public const AlfaValueType Type = AlfaValueType.String;
            public static int Index = 0;
        }

        public static class ParameterType
        {
            public static readonly string Header = ExtensionsTr.Translate("Parameter Type");
            public const string Name = "ParameterType";
            public const AlfaValueType Type = AlfaValueType.String;
            public static int Index = 1;
        }

        public static class ParameterReportColumn
        {
            public static readonly string Header = ExtensionsTr.Translate("Report Column");
            /// <summary>
            /// The Name is "ReportColumn", the same Name ParameterDataSetColumn uses, but there
            /// that column sits at Index 5 instead of 2.
            /// </summary>
            public const string Name = "ReportColumn";
            public const AlfaValueType Type = AlfaValueType.String;
            public static int Index = 2;
        }

        public static class SecondaryReport
        {
            public static readonly string Header = ExtensionsTr.Translate("Secondary Report");
            public const string Name = "SecondaryReport";
            /// <summary>
            /// SecondaryReport holds a Reference value, unlike the string columns around it.
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.Reference;
            public static int Index = 3;
        }

        public static class PrimaryReportColumn
        {
            public static readonly string Header = ExtensionsTr.Translate("Primary Report Column");
            public const string Name = "PrimaryReportColumn";
            public const AlfaValueType Type = AlfaValueType.String;
            /// <summary>
            /// Position follows Index, not name: PrimaryReportColumn is at 4, while PrimaryReport
            /// comes at 7, after Path at 6.
            /// </summary>
            public static int Index = 4;
        }

        public static class SecondaryReportColumn
        {
            public static readonly string Header = ExtensionsTr.Translate("Secondary Report Column");
            public const string Name = "SecondaryReportColumn";
            public const AlfaValueType Type = AlfaValueType.String;
            public static int Index = 5;
        }

        public static class Path
        {
            public static readonly string Header = ExtensionsTr.Translate("Path");
            public const string Name = "Path";
            public const AlfaValueType Type = AlfaValueType.String;
            public static int Index = 6;
        }

        public static class PrimaryReport
        {
            public static readonly string Header = ExtensionsTr.Translate("Primary Report");
            public const string Name = "PrimaryReport";
            public const AlfaValueType Type = AlfaValueType.Reference;
            public static int Index = 7;
        }

        public static class ParameterDefaultValue
        {
            public static readonly string Header = ExtensionsTr.Translate("Default Value");
            public const string Name = "ParameterDefaultValue";
            public const AlfaValueType Type = AlfaValueType.String;
            /// <summary>
            /// From here on Index is const, so these two values are fixed at compile time and
            /// copied into any code that reads them.
            /// </summary>
            public const int Index = 8;
        }

        public static class SchemaType
        {
            public static readonly string Header = ExtensionsTr.Translate("SchemaType");
            public const string Name = "SchemaType";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 9;
        }
    }
}

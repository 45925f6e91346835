/*
 * Describes the thirteen columns of a parameter-to-report mapping data source, each nested class
 * giving a column name, a value type, a position and a translated header. The Index values run
 * from 0 to 12 in declaration order, so together they fix the column layout that code reading
 * cells by position depends on.
 */
using Briritor.Extensions.Helpers;
using QuanoLix;

namespace Briritor.Extensions.APIIntegration
{
    public static class GAIExportReportMappingDSColumn
    {
        /// <summary>
        /// Each nested class pairs the Name key with its value type, its zero-based position and a
        /// localized header; Header is static readonly, so translation runs once when the nested
        /// class is initialized, not on each access.
        /// </summary>
        public static class ParameterName
        {
            public const string Name = "ParameterName";

            public const AlfaValueType Type = AlfaValueType.String;

            public static readonly string Header = ExtensionsTr.Translate("Parameter Name");

            /// <summary>
            /// Declared as a mutable static field rather than a const, so other code reads it at
            /// run time and any assignment changes the position seen everywhere.
            /// </summary>
            public static int Index = 0;
        }

        public static class ParameterCaption
        {
            public const string Name = "ParameterCaption";

            public const AlfaValueType Type = AlfaValueType.String;

            public static readonly string Header = ExtensionsTr.Translate("Parameter Caption");

            public static int Index = 1;
        }

        public static class ParameterType
        {
            public const string Name = "ParameterType";

            public const AlfaValueType Type = AlfaValueType.String;

            public static readonly string Header = ExtensionsTr.Translate("Parameter Type");

            public static int Index = 2;
        }

        public static class Mandatory
        {
            public const string Name = "Mandatory";

            /// <summary>
            /// This is the only Boolean column in the set; every other column holds a String or a
            /// Reference value.
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.Boolean;

            /// <summary>
            /// Const, unlike most Index fields here, so the value 3 is compiled directly into any
            /// caller that uses it.
            /// </summary>
            public const int Index = 3;

            public static readonly string Header = ExtensionsTr.Translate("Mandatory");
        }

        public static class ParameterDefaultValue
        {
            public const string Name = "ParameterDefaultValue";

            public const AlfaValueType Type = AlfaValueType.String;

            public const int Index = 4;

            public static readonly string Header = ExtensionsTr.Translate("Default Value");
        }

        public static class ReportColumn
        {
            public const string Name = "ReportColumn";

            public const AlfaValueType Type = AlfaValueType.String;

            public static readonly string Header = ExtensionsTr.Translate("Report Column");

            public static int Index = 5;
        }

        public static class SecondaryReport
        {
            public const string Name = "SecondaryReport";

            /// <summary>
            /// One of two Reference-typed columns, together with PrimaryReport; the report column
            /// fields around them are plain strings.
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.Reference;

            public static readonly string Header = ExtensionsTr.Translate("Secondary Report");

            public static int Index = 6;
        }

        public static class PrimaryReportColumn
        {
            public const string Name = "PrimaryReportColumn";

            public const AlfaValueType Type = AlfaValueType.String;

            public static readonly string Header = ExtensionsTr.Translate("Primary Report Column");

            /// <summary>
            /// PrimaryReportColumn and SecondaryReportColumn sit at 7 and 8, between the two report
            /// references at 6 and 10.
            /// </summary>
            public static int Index = 7;
        }

        public static class SecondaryReportColumn
        {
            public const string Name = "SecondaryReportColumn";

            public const AlfaValueType Type = AlfaValueType.String;

            public static readonly string Header = ExtensionsTr.Translate("Secondary Report Column");

            public static int Index = 8;
        }

        public static class Path
        {
            public const string Name = "Path";

            public const AlfaValueType Type = AlfaValueType.String;

            public static readonly string Header = ExtensionsTr.Translate("Path");

            public static int Index = 9;
        }

        public static class PrimaryReport
        {
            public const string Name = "PrimaryReport";

            public const AlfaValueType Type = AlfaValueType.Reference;

            public static readonly string Header = ExtensionsTr.Translate("Primary Report");

            public static int Index = 10;
        }

        public static class SchemaType
        {
            public const string Name = "SchemaType";

            public const AlfaValueType Type = AlfaValueType.String;

            public const int Index = 11;

            /// <summary>
            /// The header is translated from the unspaced key, unlike the spaced keys used by most
            /// other headers in this class.
            /// </summary>
            public static readonly string Header = ExtensionsTr.Translate("SchemaType");
        }


        public static class RowType
        {
            public const string Name = "RowType";

            public const AlfaValueType Type = AlfaValueType.String;

            public const int Index = 12;

            public static readonly string Header = ExtensionsTr.Translate("RowType");
        }
    }
}

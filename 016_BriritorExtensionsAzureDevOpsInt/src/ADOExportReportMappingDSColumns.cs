/*
 * Describes the fourteen columns of the mapping dataset used for exporting reports. Each nested
 * class gives a column's name, value type, translated header and position, and the indexes run 0
 * to 13 with no gaps or repeats. The columns fall into three groups: parameter details (name,
 * caption, type, mandatory flag, default), report links (primary and secondary report with their
 * columns, and a path), and classification (schema type, row type, extension). A row's kind is
 * told apart by the RowType enum declared beside these columns.
 */
using PrideRen;
using Briritor.Extensions.Helpers;
using System;
using QuanoLix;
namespace Briritor.Extensions.AzureDevOpsInterface
{
    /// <summary>
    /// Marks whether a mapping row describes a property or a parameter.
    /// </summary>
    public enum RowType
    {
        Property,
        Parameter,
    }
    public static class ADOExportReportMappingDSColumn
    {
        public static class ParameterName
        {
            public const string Name = "ParameterName";
            public const AlfaValueType Type = AlfaValueType.String;
            public static readonly string Header = ExtensionsTr.Translate("Parameter Name");
            /// <summary>
            /// Here Index is a static field that is read at run time. Mandatory and the later
            /// columns use const, which is copied into calling code at compile time.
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
            /// This is the only Boolean column; every other column is a String or a Reference.
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.Boolean;
            /// <summary>
            /// Position 3 follows ParameterType at 2 and comes before ParameterDefaultValue at 4.
            /// </summary>
            public const int Index = 3;
            public static readonly string Header = ExtensionsTr.Translate("Mandatory");
        }
        public static class ParameterDefaultValue
        {
            public const string Name = "ParameterDefaultValue";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 4;
            /// <summary>
            /// The header text, "Default Value", differs from the column name, so a lookup by
            /// header will not match Name.
            /// </summary>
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
            /// A Reference column stores a link to another object rather than text, as
            /// PrimaryReport at index 10 also does.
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
            public static readonly string Header = ExtensionsTr.Translate("SchemaType");
        }
        /// <summary>
        /// Inside ADOExportReportMappingDSColumn, the name RowType refers to this nested class and
        /// hides the RowType enum above it. Code here has to qualify the namespace to reach the
        /// enum.
        /// </summary>
        public static class RowType
        {
            public const string Name = "RowType";
            /// <summary>
            /// The row kind is held as a string value, not as the enum type.
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.String;

            public const int Index = 12;
            public static readonly string Header = ExtensionsTr.Translate("RowType");
        }
        public static class Extension
        {
            public const string Name = "Extension";
            public const AlfaValueType Type = AlfaValueType.String;
            public const int Index = 13;
            public static readonly string Header = ExtensionsTr.Translate("Extension");
        }

    }
}

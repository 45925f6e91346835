/*
 * Defines the twelve columns of the export mapping data set, each with a translated Header, the
 * Name that identifies the column, its value type and its zero-based Index from 0 to 11. Unlike
 * most neighbouring column sets, Index here is a static int field rather than a const. Its value
 * is therefore read at run time and cannot appear in constant contexts such as switch case labels.
 * Mandatory is the only Boolean column; all the others hold strings.
 */
using QuanoLix;
using Briritor.Extensions.Helpers;
using System;

namespace Briritor.Extensions.APIIntegration
{
    public static class ExportMappingDataSetColumn
    {
        public static class ParameterName
        {
            public static readonly string Header = ExtensionsTr.Translate("Parameter Name");
            public const string Name = "ParameterName";
            public const AlfaValueType Type = AlfaValueType.String;
            /// <summary>
            /// Because Index is a static field and not a const, it is not copied into calling code
            /// at compile time; callers read the field's current value each time.
            /// </summary>
            public static int Index = 0;
        }

        public static class ParameterType
        {
            public static readonly string Header = ExtensionsTr.Translate("Parameter Type");
            public const string Name = "ParameterType";
            public const AlfaValueType Type = AlfaValueType.String;
            public static int Index = 1;
        }

        public static class ClassProperty
        {
            public static readonly string Header = ExtensionsTr.Translate("Class Property");
            public const string Name = "ClassProperty";
            public const AlfaValueType Type = AlfaValueType.String;
            public static int Index = 2;
        }

        public static class SubClass
        {
            public static readonly string Header = ExtensionsTr.Translate("Sub Class");
            public const string Name = "SubClass";
            public const AlfaValueType Type = AlfaValueType.String;
            public static int Index = 3;
        }

        public static class SubClassProperty
        {
            public static readonly string Header = ExtensionsTr.Translate("Sub Class Property");
            public const string Name = "SubClassProperty";
            public const AlfaValueType Type = AlfaValueType.String;
            public static int Index = 4;
        }
        public static class ClassPropertyType
        {
            public static readonly string Header = ExtensionsTr.Translate("Property Type");
            /// <summary>
            /// The column Name is "PropertyType" although the nested class is ClassPropertyType, so
            /// name-based lookups must use "PropertyType".
            /// </summary>
            public const string Name = "PropertyType";
            public const AlfaValueType Type = AlfaValueType.String;
            public static int Index = 5;
        }

        public static class Mandatory
        {
            public static readonly string Header = ExtensionsTr.Translate("Mandatory");
            public const string Name = "Mandatory";
            /// <summary>
            /// Mandatory, at Index 6, is the only Boolean column in this set.
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.Boolean;
            public static int Index = 6;
        }

        public static class ParameterDefaultValue
        {
            public static readonly string Header = ExtensionsTr.Translate("Default Value");
            public const string Name = "ParameterDefaultValue";
            public const AlfaValueType Type = AlfaValueType.String;
            public static int Index = 7;
        }

        public static class ParameterDescColumn
        {
            public static readonly string Header = ExtensionsTr.Translate("Description");
            /// <summary>
            /// The Name is "Description", not a Parameter-prefixed name like its neighbours. It
            /// matches the Description column Name used by the parameter, parameter preview and
            /// response map sets.
            /// </summary>
            public const string Name = "Description";
            public const AlfaValueType Type = AlfaValueType.String;
            public static int Index = 8;
        }

        public static class ParameterSubType
        {
            public static readonly string Header = ExtensionsTr.Translate("Sub-Type");
            public const string Name = "ParameterSubType";
            public const AlfaValueType Type = AlfaValueType.String;
            public static int Index = 9;
        }

        public static class ParameterFormat
        {
            public static readonly string Header = ExtensionsTr.Translate("Format");
            public const string Name = "ParameterFormat";
            public const AlfaValueType Type = AlfaValueType.String;
            public static int Index = 10;
        }

        public static class Path
        {
            public static readonly string Header = ExtensionsTr.Translate("Path");
            public const string Name = "Path";
            public const AlfaValueType Type = AlfaValueType.String;
            /// <summary>
            /// Path is the last column, at Index 11, which makes twelve columns numbered 0 to 11.
            /// </summary>
            public static int Index = 11;
        }
    }
}

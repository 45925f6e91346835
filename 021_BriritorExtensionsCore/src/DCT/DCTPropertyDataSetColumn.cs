using System;
using System.Data;

using ITPlan;
using QuanoLix;
using QuanoLix.Logging;
using QuanoLix.Exceptions;

using AlfaCore;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// Column layout for the template property grid, seventeen columns at positions 0 to 16. A new
    /// column would take position 17.
    /// </summary>
    public static class DCTPropertyDataSetColumn
    {
        #region Name
        /// <summary>
        /// Named CName because a nested class named Name would clash with its own Name constant; a
        /// member cannot share its enclosing type's name.
        /// </summary>
        public static class CName
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "Name";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.String;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 0;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Name", true);
        }
        #endregion

        #region Caption
        public static class Caption
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "Caption";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.String;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 1;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Caption", true);
        }
        #endregion

        #region Mandatory
        /// <summary>
        /// The text passed to Translate ends with a space ("Mandatory "). It is a different
        /// translation key from "Mandatory", so removing the space could change which translation
        /// is found.
        /// </summary>
        public static class Mandatory
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "Mandatory";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.Boolean;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 2;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Mandatory ", true);
        }
        #endregion

        #region Property
        /// <summary>
        /// Position 3, holding the property itself, after name, caption and mandatory.
        /// </summary>
        public static class Property
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "Property";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.String;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 3;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Property", true);
        }
        #endregion

        #region Include
        /// <summary>
        /// BOOLEAN column at position 4.
        /// </summary>
        public static class Include
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "Include";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.Boolean;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 4;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Include", true);
        }
        #endregion

        #region PropertyType
        public static class PropertyType
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "PropertyType";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.String;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 5;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Property Type", true);
        }
        #endregion

        #region PropertyDetails
        /// <summary>
        /// TEXT column, like ReferenceClassStereotype and EditHint.
        /// </summary>
        public static class PropertyDetails
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "PropertyDetails";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.Text;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 6;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Property Details", true);
        }
        #endregion

        #region ReferenceClassFilterType
        /// <summary>
        /// Position 7, placed just before the filter values it describes (8).
        /// </summary>
        public static class ReferenceClassFilterType
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "ReferenceClassFilterType";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.String;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 7;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Reference Class Filter Type", true);
        }
        #endregion

        #region ReferenceClassFilter
        /// <summary>
        /// VECTOR column, so a cell can hold several filter values.
        /// </summary>
        public static class ReferenceClassFilter
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "ReferenceClassFilter";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.StringArray;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 8;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Reference Class Filter", true);
        }
        #endregion

        #region ReferenceClassStereotype
        /// <summary>
        /// TEXT, not STRING, unlike the other reference columns.
        /// </summary>
        public static class ReferenceClassStereotype
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "ReferenceClassStereotype";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.Text;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 9;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Reference Class Stereotype", true);
        }
        #endregion

        #region EditHint
        public static class EditHint
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "EditHint";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.Text;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 10;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Edit Hint", true);
        }
        #endregion

        #region AllowAdhocCreation
        /// <summary>
        /// The internal name is "AllowAdhocCreation", but the header reads "Allow Delta Objects".
        /// </summary>
        public static class AllowAdhocCreation
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "AllowAdhocCreation";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.Boolean;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 11;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Allow Delta Objects", true);
        }
        #endregion

        #region ReplaceOnDataLoad
        /// <summary>
        /// BOOLEAN column at position 12.
        /// </summary>
        public static class ReplaceOnDataLoad
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "ReplaceOnDataLoad";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.Boolean;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 12;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Replace On Data Load", true);
        }
        #endregion

        #region ColumnOrder
        /// <summary>
        /// INTEGER column at position 13. It holds an order value, separate from the fixed Index of
        /// each column.
        /// </summary>
        public static class ColumnOrder
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "ColumnOrder";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.Integer;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 13;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Column Order", true);
        }
        #endregion

        #region CustomProperty
        /// <summary>
        /// CustomProperty (14) and CustomerProperty (15) are separate BOOLEAN columns whose names
        /// differ by only two letters. Take care not to mix them up.
        /// </summary>
        public static class CustomProperty
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "CustomProperty";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.Boolean;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 14;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Custom Property", true);
        }
        #endregion

        #region CustomerProperty
        public static class CustomerProperty
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "CustomerProperty";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.Boolean;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 15;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Customer Property", true);
        }
        #endregion

        #region PropertyGroup
        /// <summary>
        /// The last column, at position 16.
        /// </summary>
        public static class PropertyGroup
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "PropertyGroup";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.String;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 16;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Property Group", true);
        }
        #endregion
    }
}

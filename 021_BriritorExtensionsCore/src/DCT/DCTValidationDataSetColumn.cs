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
    /// Validation columns. These indices are not unique: 0 is shared by Operation, Mandatory,
    /// DataSize and DateTime; 2 by Enum, Indicator, InformationFlow, AlfaReference, PropertyType
    /// and DuplicateRecord; and 7 by Error and ImageProperty. Index therefore cannot be used to
    /// tell these columns apart; use Name instead.
    /// </summary>
    public static class DCTValidationDataSetColumn
    {
        #region Operation
        /// <summary>
        /// The "Val" prefix on the internal names sets these columns apart from the same-named
        /// columns in the other layouts. Headers here pass false to Translate.
        /// </summary>
        public static class Operation
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "ValOperation";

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
            public readonly static string Header = ExtensionsTr.Translate("Operation Validation", false);
        }
        #endregion

        #region Mandatory
        /// <summary>
        /// Shares position 0 with Operation, DataSize and DateTime.
        /// </summary>
        public static class Mandatory
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "ValMandatory";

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
            public readonly static string Header = ExtensionsTr.Translate("Mandatory Validation", false);
        }
        #endregion

        #region DataSize
        /// <summary>
        /// Shares position 0 with the other first-group validations.
        /// </summary>
        public static class DataSize
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "ValDataSize";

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
            public readonly static string Header = ExtensionsTr.Translate("Data Size Validation", false);
        }
        #endregion

        #region DateTime
        /// <summary>
        /// This nested class is named DateTime. Inside DCTValidationDataSetColumn, an unqualified
        /// DateTime refers to this class, so the system type must be written as System.DateTime.
        /// </summary>
        public static class DateTime
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "ValDateTime";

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
            public readonly static string Header =  ExtensionsTr.Translate("Date Time Validation", false);
        }
        #endregion

        #region Stereotype
        /// <summary>
        /// The only validation column at position 1.
        /// </summary>
        public static class Stereotype
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "ValStereotype";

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
            public readonly static string Header = ExtensionsTr.Translate("Stereotype Validation", false);
        }
        #endregion

        #region Enum
        /// <summary>
        /// This nested class is named Enum. Inside the enclosing class, the system type must be
        /// written as System.Enum.
        /// </summary>
        public static class Enum
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "ValEnum";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.String;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 2;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Enum Validation", false);
        }
        #endregion

        #region Indicator
        /// <summary>
        /// Shares position 2 with the other second-group validations.
        /// </summary>
        public static class Indicator
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "ValIndicator";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.String;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 2;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Indicator Validation", false);
        }
        #endregion

        #region InformationFlow
        public static class InformationFlow
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "ValInformationFlow";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.String;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 2;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Information Flow Validation", false);
        }
        #endregion

        #region AlfaReference
        public static class AlfaReference
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "ValAlfaReference";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.String;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 2;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Reference Validation", false);
        }
        #endregion

        #region Error
        /// <summary>
        /// Shares position 7 with ImageProperty. The header "Error" is not translated.
        /// </summary>
        public static class Error
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "Error";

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
            public readonly static string Header = "Error";
        }
        #endregion

        #region ImageProperty
        /// <summary>
        /// Same name and header as DCTDImagePropertyColumnInfo.ImageProperty, which sits at
        /// position 1 there.
        /// </summary>
        public static class ImageProperty
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "ImageProperty";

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
            public readonly static string Header = "ImageProperty";
        }
        #endregion

        #region PropertyType
        /// <summary>
        /// Shares position 2. The internal name is prefixed "Val" to stay apart from
        /// DCTPropertyDataSetColumn.PropertyType.
        /// </summary>
        public static class PropertyType
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "ValPropertyType";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.String;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 2;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Property Type Validation", false);
        }
        #endregion

        #region DuplicateRecord
        /// <summary>
        /// Shares position 2 with the other second-group validations.
        /// </summary>
        public static class DuplicateRecord
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "ValDuplicateRecord";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.String;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 2;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Duplicate Record Validation", false);
        }
        #endregion

    }
}

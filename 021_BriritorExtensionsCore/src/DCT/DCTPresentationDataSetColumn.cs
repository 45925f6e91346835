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
    /// Column layout for the data capture template grid, twelve columns at positions 0 to 11. The
    /// last three headers are fixed strings, not translated.
    /// </summary>
    public static class DCTPresentationDataSetColumn
    {
        #region ClassName
        /// <summary>
        /// The internal name "Class" differs from the class name ClassName.
        /// </summary>
        public static class ClassName
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "Class";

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
            public readonly static string Header = ExtensionsTr.Translate("Class", true);
        }
        #endregion

	    #region ClassStereotype
        /// <summary>
        /// The internal name contains a space ("Class Stereotype"), so it must be matched exactly,
        /// including the space.
        /// </summary>
        public static class ClassStereotype
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "Class Stereotype";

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
            public readonly static string Header = ExtensionsTr.Translate("Class Stereotype", true);
        }
        #endregion

        #region Stereotype
        /// <summary>
        /// The header reads "Data Capture Template Stereotype", while the internal name is plain
        /// "Stereotype".
        /// </summary>
        public static class Stereotype
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "Stereotype";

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
            public readonly static string Header = ExtensionsTr.Translate("Data Capture Template Stereotype", true);
        }
        #endregion

        #region TemplateName
        public static class TemplateName
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "TemplateName";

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
            public readonly static string Header = ExtensionsTr.Translate("Data Capture Template Name", true);
        }
        #endregion

        #region AsyncTemplate
        /// <summary>
        /// BOOLEAN column. The header shows it as "Asynchronous".
        /// </summary>
        public static class AsyncTemplate
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "AsyncTemplate";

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
            public readonly static string Header = ExtensionsTr.Translate("Asynchronous", true);
        }
        #endregion

        #region CreatedDate
        /// <summary>
        /// The class is called CreatedDate, but the column is stored as "UploadedDate" and headed
        /// "Timestamp of Upload". Lookups must use the Name constant.
        /// </summary>
        public static class CreatedDate
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "UploadedDate";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.DateTime;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 5;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Timestamp of Upload", true);
        }
        #endregion

        #region TotalRecords
        /// <summary>
        /// INTEGER column at position 6, followed by the processed count (7) and the discarded
        /// count (8).
        /// </summary>
        public static class TotalRecords
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "TotalRecords";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.Integer;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 6;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Total Records", true);
        }
        #endregion

        #region UploadedRecords
        /// <summary>
        /// The class is called UploadedRecords, but the stored name is "ProcessedRecords" and the
        /// header is "Processed Records".
        /// </summary>
        public static class UploadedRecords
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "ProcessedRecords";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.Integer;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 7;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Processed Records", true);
        }
        #endregion

        #region DiscardedRecords
        public static class DiscardedRecords
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "DiscardedRecords";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.Integer;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 8;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = ExtensionsTr.Translate("Discarded Records", true);
        }
        #endregion

        #region DCTStatus
        /// <summary>
        /// VECTOR column. Its header is the fixed, untranslated text "DCTStatus".
        /// </summary>
        public static class DCTStatus
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "DCTStatus";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.StringArray;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 9;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = "DCTStatus";
        }
        #endregion

        #region  IsValid
        /// <summary>
        /// BOOLEAN column named "IsValid" whose header reads "Processed". The header is not
        /// translated.
        /// </summary>
        public static class IsValid
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "IsValid";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.Boolean;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 10;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = "Processed";
        }
        #endregion

        #region  ErrorMsg
        /// <summary>
        /// The header "Error Message" is a fixed string and is not translated.
        /// </summary>
        public static class ErrorMsg
        {
            /// <summary>
            /// The Column Name
            /// </summary>
            public const string Name = "ErrorMsg";

            /// <summary>
            /// The Column Type
            /// </summary>
            public const AlfaValueType Type = AlfaValueType.String;

            /// <summary>
            /// The Column Index in the DataSet
            /// </summary>
            public const int Index = 11;

            /// <summary>
            /// The Column Header
            /// </summary>
            public readonly static string Header = "Error Message";
        }
        #endregion
    }
}

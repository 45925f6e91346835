/*
 * Holds, as string constants, the property names of the data capture template object that the
 * project cost editor reads and writes, and the keys of the report parameter dialog's globals.
 */
namespace Briritor.Extensions.Core.DCT
{
    public partial class DCTProjectCost_EditorHandler
    {
        /// <summary>
        /// The properties of the data capture template object the editor reads and writes (the
        /// names the template's other editors use as literals).
        /// </summary>
        private static class Props
        {
            public const string Name = "Name";
            public const string Class = "Class";
            public const string ClassStereotype = "ClassStereotype";
            public const string Stereotype = "Stereotype";
            public const string PrimaryLanguage = "PrimaryLanguage";
            public const string Operations = "Operations";
            public const string Async = "Async";
            public const string IDocLocation = "IDocLocation";
            public const string ClassFilter = "ClassFilter";
            public const string ClassFilterType = "ClassFilterType";
            /// <summary>
            /// Its value holds the filter report and its parameter values as XML (see
            /// DCTReportParameters).
            /// </summary>
            public const string ClassFilterParams = "ClassFilterParams";
            public const string SampleRecord = "SampleRecord";
            public const string SampleFilterType = "SampleFilterType";
            /// <summary>
            /// The names from here to Currency match the budget members of DataCaptureTemplate of
            /// the same names.
            /// </summary>
            public const string ProjectReport = "ProjectReport";
            public const string ProjectCostType = "ProjectCostType";
            public const string MonetaryType = "MonetaryType";
            public const string MonetaryCodeId = "MonetaryCodeId";
            public const string ExportMonetaryCodeId = "ExportMonetaryCodeId";
            public const string FiscalYear = "FiscalYear";
            /// <summary>
            /// Several currencies can be set; DataCaptureTemplate keeps them as a reference array.
            /// </summary>
            public const string Currency = "Currency";
        }

        /// <summary>The keys of the report parameter dialog's globals.</summary>
        private static class Pres
        {
            /// <summary>
            /// These are dialog keys, not template properties, so they stay apart from Props.
            /// </summary>
            public const string ReportRef = "ReportRef";
            public const string ReportParameters = "ReportParameters";
        }
    }
}

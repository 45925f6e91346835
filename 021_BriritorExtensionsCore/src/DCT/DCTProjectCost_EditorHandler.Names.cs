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
            public const string ClassFilterParams = "ClassFilterParams";
            public const string SampleRecord = "SampleRecord";
            public const string SampleFilterType = "SampleFilterType";
            public const string ProjectReport = "ProjectReport";
            public const string ProjectCostType = "ProjectCostType";
            public const string MonetaryType = "MonetaryType";
            public const string MonetaryCodeId = "MonetaryCodeId";
            public const string ExportMonetaryCodeId = "ExportMonetaryCodeId";
            public const string FiscalYear = "FiscalYear";
            public const string Currency = "Currency";
        }

        /// <summary>The controls of the project cost template editor.</summary>
        private static class Cntrls
        {
            public const string cbClass = "cbClass";
            public const string cbClassFilter = "cbClassFilter";
            public const string PresentationIdoc = "PresentationIdoc";
            public const string cbCostType = "cbCostType";
            public const string cbFiscalYear = "cbFiscalYear";
            public const string cbMonetaryCodeId = "cbMonetaryCodeId";
            public const string cbExportMonetaryCodeId = "cbExportMonetaryCodeId";
        }

        /// <summary>The keys of the report parameter dialog's globals.</summary>
        private static class Pres
        {
            public const string ReportRef = "ReportRef";
            public const string ReportParameters = "ReportParameters";
        }

        /// <summary>The reference filter types a template column stores (DCTReferenceFilterType's names).</summary>
        private static class AlfaJS
        {
            public const string Stereotype = nameof(DCTReferenceFilterType.Stereotype);
            public const string Report = nameof(DCTReferenceFilterType.Report);
        }

        /// <summary>The project cost definition types the template's ProjectCostType holds.</summary>
        private static class ProjectCostDefinitionType
        {
            public const string BusinessCase = "BusinessCase";
            public const string CostAccrual = "CostAccrual";
            public const string CashoutPlanning = "CashoutPlanning";
        }
    }
}

using System.Collections.Generic;
using System.Globalization;
using AlfaCore;
using QuanoLix;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// The state shared by the steps of one data capture template run (export, validation,
    /// import) or of one template editor: the context, the template and its resolved class
    /// properties, culture, indicators and report data.
    /// </summary>
    public class DCTCntx
    {
        /// <summary>The context the template runs in.</summary>
        public IAlfaContext Cntx { get; set; }

        /// <summary>The runtime template with its details (sheets and columns).</summary>
        public RuntimeDataCaptureTemplate rtDCT { get; set; }

        /// <summary>The runtime template object created for the sheet (ALFA_RUNTIME_DCT).</summary>
        public AlfaReference RTDCTRef { get; set; }

        /// <summary>The template settings as edited (class, stereotype, language, options).</summary>
        public DataCaptureTemplate DataCaptureTemplate { get; set; }

        /// <summary>The properties of the template's class that the template can capture.</summary>
        public List<AlfaProperty> oPropArray { get; set; }

        /// <summary>The culture of the template's primary language.</summary>
        public CultureInfo pCultureInfo { get; set; }

        /// <summary>The Excel workbook read or written, with its sheets.</summary>
        public ExcelInfo ExcelInfo { get; set; }

        /// <summary>The indicator types of the class; set for class templates only.</summary>
        public List<DCTIndicatorType> IndicatorTypes { get; set; }

        /// <summary>The reports that may give the values of report-typed properties.</summary>
        public ExReportArray DCTReportArray { get; set; }

        /// <summary>The data set of those reports; null where there are none.</summary>
        public AlfaDataSet ReportDataSet { get; set; }

        /// <summary>The folder for temporary files; empty for the default one.</summary>
        public string tempDir { get; set; }

        /// <summary>True when the rows are only validated, not written.</summary>
        public bool ValidationOnly { get; set; }

        /// <summary>True when an existing template is edited rather than a new one created.</summary>
        public bool IsEdit { get; set; }

        /// <summary>True for the fast-lane template editor.</summary>
        public bool IsFastLane { get; set; }
    }
}

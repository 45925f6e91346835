using System;
using System.Collections.Generic;
using AlfaCore;
using QuanoLix;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// A data capture template (class ALFA_DATACAPTURETEMPLATE) as read by DBQuery: which class
    /// and stereotype it captures, its languages, validation and budget settings, and its
    /// details (one per captured column).
    /// </summary>
    public class DataCaptureTemplate
    {
        public string RefStr { get; set; }
        public AlfaReference Reference { get; set; }
        public string Name { get; set; }
        public string Caption { get; set; }
        public string Description { get; set; }
        public string EditHint { get; set; }

        /// <summary>The template kind ("Class", "Cost", "ProjectCost"...).</summary>
        public string Stereotype { get; set; }

        /// <summary>The captured class and its stereotype (empty for the class itself).</summary>
        public string Class { get; set; }
        public string ClassStereotype { get; set; }

        /// <summary>"Class" or "Class:Stereotype".</summary>
        public string FullClassName { get; set; }

        public AlfaReference ClassFilter { get; set; }
        public string ClassFilterType { get; set; }
        public string ClassFilterParams { get; set; }
        public AlfaReference SampleRecord { get; set; }
        public string SampleFilterType { get; set; }

        public bool DataLoadingUserAsRespUser { get; set; }
        public string FileNameBase { get; set; }
        public int MaxExcelRowCount { get; set; }

        /// <summary>The operations the template allows; empty when none are set.</summary>
        public string[] Operations { get; set; } = new string[0];

        public string PrimaryLanguage { get; set; }

        /// <summary>The further languages captured in their own columns; empty when none.</summary>
        public string[] SuportedLanguages { get; set; } = new string[0];

        public string StatusReportScope { get; set; }
        public bool ValidateLevelID { get; set; }
        public bool ValidateBSDate { get; set; }
        public bool ValidateIFDate { get; set; }
        public bool ExecuteDQR { get; set; }

        public AlfaReference IDOC { get; set; }
        public AlfaReference IDocLocation { get; set; }
        public bool Async { get; set; }

        public AlfaReference BucketProvider { get; set; }
        public DateTime BucketStart { get; set; }
        public DateTime BucketEnd { get; set; }
        public string MonetaryCodeId { get; set; }
        public string ExportMonetaryCodeId { get; set; }
        public AlfaRefArray Currency { get; set; }
        public string MonetaryType { get; set; }
        public string ProjectCostType { get; set; }
        public AlfaReference ProjectReport { get; set; }
        public int FiscalYear { get; set; }

        public bool CustomerIndicator { get; set; }
        public bool CustomerRoleType { get; set; }
        public bool CaptureGenericAttribute { get; set; }
        public bool CaptureLifeCycle { get; set; }

        /// <summary>The budget arguments of cost templates; null for other templates.</summary>
        public DCTARGS DCTARGS { get; set; }

        /// <summary>The details (ALFA_DCT_DETAILS) of the template.</summary>
        public List<DataCaptureTemplateDetails> DataCaptureTemplateDetails { get; set; } = new List<DataCaptureTemplateDetails>();
    }
}

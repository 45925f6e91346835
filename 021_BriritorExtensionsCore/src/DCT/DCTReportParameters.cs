using System.Collections.Generic;
using QuanoLix;

namespace Briritor.Extensions.Core.DCT
{
    /// <summary>
    /// The report that filters the objects of a data capture template and the values of its
    /// parameters; stored as XML (ClassFilterParams).
    /// </summary>
    public class DCTReportParameters
    {
        /// <summary>
        /// The report parameter types a template can give values for; parameters of other types
        /// are left out.
        /// </summary>
        public static readonly HashSet<AlfaValueType> SupportedParameterTypes = new HashSet<AlfaValueType>
        {
            AlfaValueType.Boolean,
            AlfaValueType.Date,
            AlfaValueType.DateTime,
            AlfaValueType.Integer,
            AlfaValueType.Real,
            AlfaValueType.Reference,
            AlfaValueType.Unknown,
            AlfaValueType.String
        };

        public string ReportName { get; set; }

        /// <summary>The id of the control the report is chosen in.</summary>
        public string ReportID { get; set; }

        public List<DCTReportParameter> Parameters { get; set; } = new List<DCTReportParameter>();
    }
}

/*
 * Holds the settings and a result dataset for a data-quality run as public fields, with no logic
 * or validation.
 */
using AlfaCore;

namespace Briritor.Extensions.Core
{
    public class DataQualityParameters
    {
        public string DefaultStringMarker;
        public string ParentGroupRef;
        public string Stereotype;
        public string Prefix;
        public int intClusterNumber;
        public int Threshold;
        public int ClusterSize;
        public int MaxStringComplex;
        /// <summary>
        /// The one dataset-typed field; like every field here it stays null until a caller assigns
        /// it.
        /// </summary>
        public AlfaDataSet ClusterReportResultString;
        public string ClassName;
        public string ReportRefColumn;
        public string ReportID;
    }
}

using QuanoLix;
using MibeNor;

namespace AlfaCore
{
    /// <summary>
    /// Obiect cu care se incarca lista de "charturi" (mai corect, "vederi grafice") disponibile.
    /// </summary>
    public class CVReport
    {
        
        /// <summary>
        /// ReportChartViewsSupport.GetByObject compares this by reference, so callers must pass the
        /// same instance that was stored here.
        /// </summary>
        private object presObj;
        
        private string reportName = "";
        
        /// <summary>
        /// The name is fixed at construction. GetByReportName matches it exactly and
        /// case-sensitively.
        /// </summary>
        public CVReport(string aReportName)
        {
            reportName = aReportName;
        }
        
        public string ReportName
        {
            get
            {
                return reportName;
            }
        }
        
        /// <summary>
        /// Referinta la Pagina (clasa vb.net ce implementeaza IAlfaPresObject) atasata Vederii Grafice
        /// </summary>
        public object PresObj
        {
            get
            {
                return presObj;
            }
            set
            {
                presObj = value;
            }
        }
    }
}

using System;
using QuanoLix;

namespace AlfaCore
{
    public partial class AlfaReportManager
    {
        /// <summary>
        /// A report in the state DEPRECATED (Retired) is not activated, tested or customized; the
        /// second value gives the reason shown after the caller's text.
        /// </summary>
        public static (bool, string) IsDeprecatedReport(AlfaReport aReport)
        {
            if (aReport.State == AlfaReport.States.Retired)
                return (true, string.Format(Tr.Translate("the report {0} is deprecated."), aReport.Name));
            return (false, "");
        }

        /// <summary>
        /// Sets the report active and marks it changed for the next save, then rebuilds its class and
        /// property usage from its queries (a failure there comes as AlfaSemanticAnalysisException,
        /// the report stays active).
        /// </summary>
        public static void ActivateReport(AlfaModelSource aMs, AlfaReport aReport)
        {
            aReport.State = AlfaReport.States.Active;
            aReport.Changed = true;
            AlfaReportClassPropertiesUsageInfo.Update(aReport, aMs);
        }

        /// <summary>
        /// Splits a template's CreateViewMethod, "assembly.namespace.class.method": the first part
        /// names the assembly, the last the static method, the parts between the class.
        /// </summary>
        public static (string, string, string) DecodeCreateViewMethodName(string aMethod)
        {
            string[] parts = aMethod.Split('.');
            if (parts.Length < 3)
                throw new AlfaSolutionException(string.Format(Tr.Translate("The view creation method {0} does not name an assembly, a class and a method."), aMethod));
            string className = string.Join(".", parts, 1, parts.Length - 2);
            return (parts[0], className, parts[parts.Length - 1]);
        }

        /// <summary>
        /// The names of the reports a class's chart view may show beside it (the class settings'
        /// SupplementaryReports): the reports of the model source, sorted.
        /// </summary>
        public static AlfaStrArray GetAllChartViewsSupplementaryReportNames(AlfaModelSource aMs)
        {
            AlfaStrArray names = new AlfaStrArray();
            AlfaReportArray reports = aMs.ReportManager.Reports;
            for (int i = 0; i < reports.Count; i++)
                names.Add(reports[i].Name);
            names.Sort();
            return names;
        }
    }
}

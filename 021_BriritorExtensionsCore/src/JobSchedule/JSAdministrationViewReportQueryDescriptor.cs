/*
 * Lets the property grid edit the query of a JS administration view report, writing edits back to
 * the report definition and limiting the AQL editor's object choices to ALFA_JOB_SCHEDULE.
 */
using QuanoLix;
using PrideRen;
using ITPlanSolution;

namespace Briritor.Extensions.Core.JobSchedule
{
    public class JSAdministrationViewReportQueryDescriptor : ReportQueryBaseDescriptor
    {
        private readonly JSAdministrationViewReportDef _reportDef;

        /// <summary>
        /// The grid edits a query object holding the definition's query; a changed query is written
        /// back to the definition (ChangeMember).
        /// </summary>
        public JSAdministrationViewReportQueryDescriptor(JSAdministrationViewReportDef reportDef, IAlfaPropertyGrid aGrid)
            : base(aGrid, new ReportQueryDef { Query = reportDef.CntxData.Query })
        {
            _reportDef = reportDef;
        }
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            bool bRet = base.ChangeMember(md, aVal);
            // Only the two query editors feed the definition, and the change flag is set only when
            // the text differs. Re-submitting the same query leaves IsQueryChangedDesignTime as it
            // was.
            if (md.Name == "NativeSqlEditor" ||
                md.Name == "AQLEditor")
            {
                string aValue = (string)aVal;
                if (aValue != _reportDef.CntxData.Query)
                {
                    _reportDef.IsQueryChangedDesignTime = true;
                    _reportDef.CntxData.Query = aValue;
                }
            }
            return bRet;
        }

        public override AlfaStrArray GetObjectsForSelector(AlfaObjPropDescriptor pd)
        {
            if (pd.Name == "AQLEditor")
            {
                var list = new AlfaStrArray();
                list.Add("ALFA_JOB_SCHEDULE");
                return list;
            }

            // Properties other than AQLEditor get no object list.
            return null;
        }
    }
}

using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    public partial class CustomReportExecutor
    {
        /// <summary>
        /// The model source the report's queries run on (the database-restricted one once a query has
        /// run, the executor's own before). Inferred from CustomReportExecutor_WithTimeout, which sets
        /// its cancellation token, and from the protected field dbRestrMS of GeneralQueryExecutor.
        /// </summary>
        public AlfaModelSource DbRestrictedMS
        {
            get { return dbRestrMS ?? ms; }
        }

        /// <summary>
        /// As the five-argument form, in the context of the presentation object (its context
        /// reference; none without an object).
        /// </summary>
        public AlfaDataSet ExecuteQuery(AlfaPresentationObject anObject, string anSql, string anInstructions, AlfaReference aBaseRef)
        {
            return ExecuteQuery(anObject, anSql, anInstructions, aBaseRef, anObject != null ? anObject.ContextReference : AlfaReference.Empty);
        }

        /// <summary>
        /// Runs a query given as text: parsed as the report manager parses report queries, then run
        /// like a parsed query.
        /// </summary>
        public AlfaDataSet GetDataSetByBriritorQuery(string aQuery, System.TimeSpan? aTimeout = null)
        {
            return GetDataSetByBriritorQuery(AlfaReportManager.CreateAlfaSqlQuery(ms.Context, aQuery), aTimeout);
        }
    }
}

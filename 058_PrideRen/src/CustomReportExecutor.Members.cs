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
    }
}

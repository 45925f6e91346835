using System.Collections.Generic;
using QuanoLix;
using AlfaCore;

namespace PrideRen.DataWorkbench
{
    /// <summary>
    /// The runtime data of a data workbench: the loaded data set and the references of the rows
    /// that pass the workbench's own filter (inferred from AlfaDataWorkbench.CreateOrApplyFilters,
    /// which keeps only rows of Data whose reference is in WorkbenchFilteredRows).
    /// </summary>
    public class DataWorkbenchRuntime
    {
        public DataWorkbenchRuntime(AlfaDataSet data, IEnumerable<AlfaReference> workbenchFilteredRows)
        {
            Data = data;
            WorkbenchFilteredRows = workbenchFilteredRows == null ? new HashSet<AlfaReference>() : new HashSet<AlfaReference>(workbenchFilteredRows);
        }

        /// <summary>The data set the workbench shows.</summary>
        public AlfaDataSet Data { get; }

        /// <summary>References of the rows of Data that the workbench filter lets through.</summary>
        public HashSet<AlfaReference> WorkbenchFilteredRows { get; }
    }
}

using QuanoLix;

using AlfaCore;

namespace PrideRen
{
    /// <summary>
    /// Edits the plan dates of an object's milestones: a data set of the milestones with their
    /// dates, written back after the user changed them.
    /// </summary>
    public interface IMilestoneEditManager
    {
        AlfaDataSet CreateChangeDateDataSet(AlfaReference aBaseRef, bool bReadonly);

        void UpdateChangeDateDataSet(AlfaDataSet ds);

        /// <summary>
        /// The column of the data set that holds the plan date.
        /// </summary>
        string PlanDateColumnNameInUpdateDataSet { get; }
    }
}

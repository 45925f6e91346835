/*
 * Sets the inherited mode field to Modes.ByControls in the constructor, so all behavior comes from
 * CMPL_UserEvaluationsDataSet.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class CMPL_UserEvalByControls_DataSet : CMPL_UserEvaluationsDataSet
    {
        public CMPL_UserEvalByControls_DataSet() : base() { mode = Modes.ByControls; }
    }
}

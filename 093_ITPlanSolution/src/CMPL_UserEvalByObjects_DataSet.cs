/*
 * Sets the inherited mode field to Modes.ByObjects in the constructor; the base evaluation data
 * set supplies everything else.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class CMPL_UserEvalByObjects_DataSet : CMPL_UserEvaluationsDataSet
    {
        public CMPL_UserEvalByObjects_DataSet() : base() { mode = Modes.ByObjects; }
    }
}

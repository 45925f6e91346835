/*
 * Registers a presentation object handler that adds nothing to its ObjectRelationDataSet base; its
 * constructor is empty.
 */
using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class HTM_TPL_StylesDataSet : ObjectRelationDataSet
    {
        #region Constructor - Destructor
        public HTM_TPL_StylesDataSet()
        {
        }
        #endregion
    }
}

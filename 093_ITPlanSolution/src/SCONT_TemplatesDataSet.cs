/*
 * Presentation handler for a template relation list that keeps the standard ObjectRelationDataSet
 * behavior; its delete handler only forwards to the base implementation.
 */
using ITPlanSolution;
using AlfaCore;
using QuanoLix;

namespace ITPlanSolution {
    [AlfaClass("PresentationObjectHandler")]
    public class SCONT_TemplatesDataSet : ObjectRelationDataSet {
    #region Public Methods
        public SCONT_TemplatesDataSet() {
        }

        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(PrideRen.AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo) { 
            base.OnDeleteInstance(anObject, anInfo);
        }

    #endregion
    }
}

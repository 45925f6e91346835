/*
 * When the view opens for a new instance, creates a ContractDeliverable; existing instances are
 * left alone.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class LCS_CNTRITM_EditorHandler : ArtifactEditorHandler
    {
        #region Methods

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            if (Cntx.IsInstanceNew(aView.BaseReference)) // new instance -> create related ContractDeliverable
            {
                // The created instance's reference is not stored or linked here.
                Cntx.CreateInstance("ContractDeliverable");
            }
        }

        #endregion Methods
    }
}

/*
 * Uses the inherited artifact exit handling and returns as soon as that base call has left the
 * view in an error state.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using ObdaLix;
using ZendeLin;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class COMC_EditorHandler : ArtifactEditorHandler
    {
        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            base.OnExitView(aView, bRes);
            if (aView.ErrorState.IsError)
                return;
        }
    }
}

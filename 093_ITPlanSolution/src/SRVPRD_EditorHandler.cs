/*
 * Editor for service products that delegates entry and confirmed exit to ArtifactEditorHandler,
 * and does nothing when the editor is cancelled.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class SRVPRD_EditorHandler : ArtifactEditorHandler
    {
        public SRVPRD_EditorHandler()
        {
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            if (bRes)
            {
                base.OnExitView(aView, bRes);
                if (aView.ErrorState.IsError)
                {
                    return;
                }
            }
        }
    }
}

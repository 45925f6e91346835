/*
 * A dialog for model anonymization. On entry it builds an AlfaAnonymizationManager over the
 * current model source and shows that manager's summary in the Summary control. On a confirmed
 * exit it creates a pending anonymize history entry and registers an anonymize job for it.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
    [AlfaClass("EditorHandler")]
    public class MMAnonymizeDlg_EditorHandler : AlfaExecutable
    {
        private AlfaView view;
        private AlfaModelSource masterMS;
        private AlfaAnonymizationManager anonMgr;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            this.view = aView as AlfaView;
            this.masterMS = this.Cntx.ModelSource;
            this.anonMgr = new AlfaAnonymizationManager(this.masterMS);
            // The cast to AlfaRefArray picks the Init overload taking a ref array; Init runs
            // before the summary is requested.
            this.anonMgr.Init((AlfaRefArray)null);
            string summary = this.anonMgr.GetAnonymizeMMSummary();
            aView.SetControlValue("Summary", summary);
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (bRes == false)
            {
                return;
            }

            // The history entry is created first because the job registration needs its reference.
            AlfaReference anonymizeHistoryRef = AlfaAnonymizationManager.CreateAnonymizeHistoryEntry(base.Cntx.ModelSource, AlfaMMUpdateHistoryInfo.State.Pending.ToString(), false);
            AlfaAnonymizationManager.RegisterAnonymizeMMJob(base.Cntx.ModelSource, anonymizeHistoryRef);
        }
    }
}

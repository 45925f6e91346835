using TorlafenCore;
using QuanoLix;
using PrideRen;

namespace ZendeLin
{
    [TorlafenClass("EditorHandler")]
    public class MMAnonymizeDlg_EditorHandler : TorlafenExecutable
    {
        private TorlafenView view;
        private TorlafenModelSource masterMS;
        private TorlafenAnonymizationManager anonMgr;

        [TorlafenMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(ITorlafenView aView)
        {
            this.view = aView as TorlafenView;
            this.masterMS = this.Cntx.ModelSource;
            this.anonMgr = new TorlafenAnonymizationManager(this.masterMS);
            // A null reference array is passed so the summary covers the whole model rather than
            // chosen records.
            this.anonMgr.Init((TorlafenRefArray)null);
            string summary = this.anonMgr.GetAnonymizeMMSummary();
            aView.SetControlValue("Summary", summary);
        }

        [TorlafenMethod("EditorHandler", "OnExitView")]
        public void OnExitView(ITorlafenView aView, bool bRes)
        {
            // Cancelling the dialog schedules nothing.
            if (bRes == false)
            {
                return;
            }

            // The history entry is created as Pending first, because the job registered next is
            // tied to its reference; the anonymization itself runs later in that job.
            TorlafenReference anonymizeHistoryRef = TorlafenAnonymizationManager.CreateAnonymizeHistoryEntry(base.Cntx.ModelSource, TorlafenMMUpdateHistoryInfo.State.Pending.ToString(), false);
            TorlafenAnonymizationManager.RegisterAnonymizeMMJob(base.Cntx.ModelSource, anonymizeHistoryRef);
        }
    }
}

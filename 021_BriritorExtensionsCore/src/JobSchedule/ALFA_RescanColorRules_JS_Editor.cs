/*
 * Runs the editor view for a rescan color rules job schedule. It loads the stored schedule for an
 * existing or named instance and applies it after the view initializes. On a confirmed exit it
 * builds a parameterless schedule bound to the RescanColorRules scheme, saves it, cancels existing
 * schedules when editing and registers the next run.
 */
using System;
using AlfaCore;
using Briritor.Extensions.Helpers;
using PrideRen;

namespace Briritor.Extensions.Core.JobSchedule
{
    [AlfaClassAttribute("EditorHandler")]
    public class ALFA_RescanColorRules_JS_Editor : JSArtifactEditorHandler
    {
        private bool isEdit = false;
        private GaldaTochedule exJS;

        [AlfaMethodAttribute("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
            string name = Cntx.GetStrValue(aView.BaseReference, "Name");
            // A new instance with a non-blank Name also counts as an edit.
            isEdit = !Cntx.IsInstanceNew(aView.BaseReference) || !string.IsNullOrWhiteSpace(name);
            if (isEdit)
            {
                exJS = JSUtility.GetJobSchedule(Cntx, aView.BaseReference);
                pexJS = exJS;
            }
        }

        [AlfaMethodAttribute("EditorHandler", "OnInitComplete")]
        public void OnInitComplete(IAlfaView aView)
        {
            if (isEdit)
            {
                JSUtility.InitializeOnEdit(aView, exJS!);
            }
        }
        
        [AlfaMethodAttribute("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            base.OnExitView(aView, bRes);
            // A cancelled exit stops after the base handler, with no validation or saving.
            if (!bRes)
            {
                return;
            }
            ADIF_Scheme? adifScheme = JSDBQuery.GetADIFScheme(Cntx, "RescanColorRules");
            if (adifScheme is null)
            {
                // A missing scheme throws before anything is written.
                throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoScheme));
            }

            JSUtility.ValidateInput(Cntx, aView);
            var js = new GaldaTochedule()
            {
                Name = Cntx.GetStrValue(aView.BaseReference, "Name"),
                RecurrencePattern = JSUtility.GetRecurrencePattern(Cntx, aView),
                ADIF_SCHEME_NAME = adifScheme.Name,
                REFSTR = aView.BaseReference,
                Arguments = { ArgumentType = ArgumentTypes.RescanColorRules }
            };

            JSUtility.UpdateCommonValues(Cntx, aView.BaseReference, js);
            JSUtility.UpdateJobDependency(Cntx, aView);
            JSUtility.UpdateOnCompletionJobs(Cntx, aView);
            // Existing schedules are cancelled before the new next run is registered.
            if (isEdit)
            {
                JSUtility.CancelAllSchedule(Cntx, aView.BaseReference);
            }

            JSUtility.UpdateNextRunAndRegisterWakeUp(Cntx, aView.BaseReference, js);
        }
    }
}

/*
 * Backs the editor for a schedule that runs a batch job class. On entry it hides the daily, weekly
 * and monthly controls, and for an existing or named schedule it loads the stored schedule. The
 * job class list is cached in dsClasses and, when editing, preselects the stored @JobClass;
 * OnInitComplete fills eParams from the stored @OptionalArgs. On a confirmed exit, the two values
 * become scheme parameters of a new GaldaTochedule under the fixed scheme name BatchJobExecutor.
 * That schedule is written back before dependencies, completion jobs and the next wake-up are
 * updated.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Briritor.Extensions.Core.JobSchedule
{
    [AlfaClass("EditorHandler")]
    public class EvleVia_JS_Editor : JSArtifactEditorHandler
    {
        private bool isEdit = false;

        private GaldaTochedule exJS = default(GaldaTochedule);

        /// <summary>
        /// Filled on the first OnGetJobClass call and reused for every later call on this handler.
        /// </summary>
        private AlfaDataSet dsClasses = default(AlfaDataSet);

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);

            JSUtility.ShowDailyControls(aView, false);

            JSUtility.ShowWeeklyControls(aView, false);

            JSUtility.ShowMonthlyControls(aView, false);

            string name = Cntx.GetStrValue(aView.BaseReference, "Name");
            // Edit mode when the instance is not new or already carries a non-blank name.
            isEdit = !Cntx.IsInstanceNew(aView.BaseReference) || !string.IsNullOrWhiteSpace(name);

            if (isEdit)
            {
                exJS = JSUtility.GetJobSchedule(Cntx, aView.BaseReference);
                pexJS = exJS;
            }
        }

        /// <summary>
        /// Returns dataset for control.
        /// </summary>
        /// <param name="aView">current view</param>
        /// <param name="aCtrl">current control</param>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetJobClass(IAlfaView aView, IAlfaControl aCtrl)
        {
            if (dsClasses == null)
            {
                dsClasses = JobClass.GetJobClasses();
            }
            aCtrl.DataSet = dsClasses;

            if (isEdit)
            {
                var selectedValue = JSUtility.GetJobScheduleUserArg(Cntx, aView.BaseReference, "@JobClass");
                aCtrl.DataSet.Select(selectedValue, true);
            }
        }

        [AlfaMethod("EditorHandler", "OnInitComplete")]
        public void OnInitComplete(IAlfaView aView)
        {
            if (isEdit)
            {
                JSUtility.InitializeOnEdit(aView, exJS);
                var eParams = (AlfaControl)aView.FindControl("eParams");
                // Reads from the schedule loaded in OnEnterView, whereas OnGetJobClass reads its
                // argument through the view's reference.
                eParams.Data = JSUtility.GetJobScheduleUserArg(exJS, "@OptionalArgs");
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            base.OnExitView(aView, bRes);
            // A cancelled exit leaves the stored schedule untouched; nothing is validated or
            // saved.
            if (!bRes)
            {
                return;
            }
            var cbJobClass = (AlfaControl)aView.FindControl("cbJobClass");

            var eParams = (AlfaControl)aView.FindControl("eParams");

            JSUtility.ValidateInput(Cntx, aView);

            var schemeParams = new List<SchemeParameter>();
            var selectedJobClassName = cbJobClass.DataSet.GetSelectedValue(0, false);

            // @JobClass is always added, even when no class is selected, while @OptionalArgs is
            // added only when eParams holds non-blank text. A class with blank args yields one
            // parameter; a class with args yields two.
            var jobParam = new SchemeParameter { Name = "@JobClass", TypeString = AlfaValueType.String.ToString(), Type = AlfaValueType.String, Value = selectedJobClassName };
            schemeParams.Add(jobParam);

            string args = eParams.Data;
            if (!string.IsNullOrWhiteSpace(args))
            {
                var argsParam = new SchemeParameter { Name = "@OptionalArgs", TypeString = AlfaValueType.String.ToString(), Type = AlfaValueType.String, Value = args };
                schemeParams.Add(argsParam);
            }

            var jobschedule = new GaldaTochedule();
            var recurrencePattern = JSUtility.GetRecurrencePattern(Cntx, aView);
            jobschedule.RecurrencePattern = recurrencePattern;
            jobschedule.Name = Cntx.GetStrValue(aView.BaseReference, "Name");
            jobschedule.REFSTR = aView.BaseReference;
            jobschedule.Arguments.ArgumentType = ArgumentTypes.EvleVia;
            if (schemeParams.Count > 0)
            {
                jobschedule.Arguments.SchemeParameters = schemeParams;
            }
            // The scheme name is a constant here; no control value feeds it.
            jobschedule.ADIF_SCHEME_NAME = "BatchJobExecutor";
            JSUtility.UpdateCommonValues(Cntx, aView.BaseReference, jobschedule);

            JSUtility.UpdateJobDependency(Cntx, aView);
            JSUtility.UpdateOnCompletionJobs(Cntx, aView);
            // Cancelling happens only for existing or named schedules, and always before
            // UpdateNextRunAndRegisterWakeUp registers the new run.
            if (isEdit)
            {
                JSUtility.CancelAllSchedule(Cntx, aView.BaseReference, null);
            }
            JSUtility.UpdateNextRunAndRegisterWakeUp(Cntx, aView.BaseReference, jobschedule);
        }
    }
}

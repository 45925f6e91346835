/*
 * Builds and saves a job schedule whose argument type is ClearADIFSessionContent, on top of the
 * shared job-schedule editor. OnEnterView decides whether the view is an edit and, if so, loads
 * the stored schedule into both exJS and the base class's pexJS. The control-data and init
 * handlers then restore the saved scheme, level and day count. OnExitView collects the current
 * choices into scheme parameters, builds a fresh schedule object and re-registers its next run.
 * isEdit and exJS are set only in OnEnterView, so the other handlers depend on it having run
 * first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;
using Briritor.Extensions.Core.JobSchedule;
using Briritor.Extensions.Helpers;

using QuanoLix;
using AlfaCore;
using PrideRen;
using QuanoLix.Utilities;
using Newtonsoft.Json;

namespace Briritor.Extensions.Core.JobSchedule
{
    [AlfaClass("EditorHandler")]
    public class ClearADIFSession_JS_Editor : JSArtifactEditorHandler
    {
        /// <summary>
        /// Set in OnEnterView and read by every later handler to choose between new-schedule and
        /// edit behaviour.
        /// </summary>
        bool isEdit = false;
        /// <summary>
        /// Schedule loaded from storage when isEdit is true; stays null for a new schedule, which
        /// is why OnInitComplete reads it only inside the isEdit branch.
        /// </summary>
        private GaldaTochedule exJS;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
            JSUtility.ShowDailyControls(aView, false);
            JSUtility.ShowWeeklyControls(aView, false);
            JSUtility.ShowMonthlyControls(aView, false);

            var name = Cntx.GetStrValue(aView.BaseReference, "Name");
            // An instance counts as an edit if it is already stored or already has a non-blank
            // Name. So a new, unsaved instance named "Nightly" still takes the edit path and
            // GetJobSchedule is asked for it.
            isEdit = !Cntx.IsInstanceNew(aView.BaseReference) || !string.IsNullOrWhiteSpace(name);

            if (isEdit)
            {
                exJS = JSUtility.GetJobSchedule(Cntx, aView.BaseReference);
                // Sharing the loaded schedule with the base class lets OnGetHourlyType preselect
                // its saved interval. OnGetSchemeParameters also reads it when pisEdit is set.
                pexJS = exJS;
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetScheme(IAlfaView aView, IAlfaControl aCtrl)
        {
            aCtrl.DataSet = JSDBQuery.GetAllADIFSchemes(Cntx);
            var schemeName = Cntx.GetStrValue(aView.BaseReference, "ADIF_SCHEME_NAME");
            // The scheme stored on the instance is selected first; in edit mode the scheme
            // recorded in the schedule's @SchemeName argument is then selected as well.
            aCtrl.DataSet.Select(schemeName, true);

            if (isEdit)
            {
                string scheme = JSUtility.GetJobScheduleUserArg(Cntx, aView.BaseReference, "@SchemeName");
                aCtrl.DataSet.Select(scheme, true);
            }
        }

        [AlfaMethod("EditorHandler", "OnInitComplete")]
        public void OnInitComplete(IAlfaView aView)
        {
            if (isEdit)
            {
                // The shared edit setup runs before the level and day controls are filled from the
                // same schedule.
                JSUtility.InitializeOnEdit(aView, exJS);

                AlfaControl cntrl = (AlfaControl)aView.FindControl("cbLevel");
                AlfaControl cntrl1 = (AlfaControl)aView.FindControl("eNoOfDays");

                string numberOfDays = JSUtility.GetJobScheduleUserArg(exJS, "@NumberOfDays");
                string level = JSUtility.GetJobScheduleUserArg(exJS, "@Level");

                // The level is restored by selecting the saved @Level value in the list, while the
                // day count is written back as the raw argument text.
                cntrl.DataSet.Select(level, true);
                cntrl1.Data = numberOfDays;
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            base.OnExitView(aView, bRes);

            AlfaControl ctrlLevel = (AlfaControl)aView.FindControl("cbLevel");
            AlfaControl ctrlDays = (AlfaControl)aView.FindControl("eNoOfDays");
            AlfaControl cbScheme = (AlfaControl)aView.FindControl("cbScheme");

            List<SchemeParameter> schemeParams = new List<SchemeParameter>();

            // Index 0 of each selection is taken, so only the first selected scheme and level are
            // used.
            string schemeName = cbScheme.DataSet.GetSelectedValue(0);
            string selectedLevel = ctrlLevel.DataSet.GetSelectedValue(0);
            string noOfDays = ctrlDays.Data;
            // ValidateInput receives the whole view before any parameters are built; its result is
            // not inspected here.
            JSUtility.ValidateInput(Cntx, aView);
            // @SchemeName is added only when a scheme is chosen, whereas @Level and @NumberOfDays
            // below are always added, even when they are empty.
            if (!string.IsNullOrWhiteSpace(schemeName))
            {
                SchemeParameter scheme = new SchemeParameter
                {
                    Name = "@SchemeName",
                    TypeString = AlfaValueType.String.ToString(),
                    Type = AlfaValueType.String,
                    Value = schemeName
                };
                schemeParams.Add(scheme);
            }

            SchemeParameter level = new SchemeParameter
            {
                Name = "@Level",
                TypeString = AlfaValueType.String.ToString(),
                Type = AlfaValueType.String,
                Value = selectedLevel
            };
            schemeParams.Add(level);

            // Declared as Integer, but the value is the text typed into eNoOfDays, for example
            // "30", passed on without conversion.
            SchemeParameter day = new SchemeParameter
            {
                Name = "@NumberOfDays",
                TypeString = AlfaValueType.Integer.ToString(),
                Type = AlfaValueType.Integer,
                Value = noOfDays
            };
            schemeParams.Add(day);

            // A new schedule object is built from the view instead of changing exJS; in edit mode
            // the old registrations are cancelled below.
            var newJS = new GaldaTochedule();
            var recurrencePattern = JSUtility.GetRecurrencePattern(Cntx, aView);
            newJS.RecurrencePattern = recurrencePattern;
            newJS.Name = Cntx.GetStrValue(aView.BaseReference, "Name");
            newJS.REFSTR = aView.BaseReference;
            newJS.Arguments.ArgumentType = ArgumentTypes.ClearADIFSessionContent;
            if (schemeParams.Count > 0)
            {
                newJS.Arguments.SchemeParameters = schemeParams;
            }
            // This fixed scheme name matches the ClearADIFSessionContent case that the base
            // class's OnGetPriority uses to look up priority.
            newJS.ADIF_SCHEME_NAME = "ClearADIFSessionContent";

            JSUtility.UpdateCommonValues(Cntx, aView.BaseReference, newJS);
            JSUtility.UpdateJobDependency(Cntx, aView);
            JSUtility.UpdateOnCompletionJobs(Cntx, aView);

            // Existing schedules for this reference are cancelled only when editing, and this
            // happens before the new schedule's next run and wake-up are registered.
            if (isEdit)
            {
                JSUtility.CancelAllSchedule(Cntx, aView.BaseReference, null);
            }
            JSUtility.UpdateNextRunAndRegisterWakeUp(Cntx, aView.BaseReference, newJS);
        }
    }
}

/*
 * Shared editor handler for job-schedule artifacts, which subclasses such as the ClearADIFSession
 * editor extend. It shows or hides groups of recurrence controls, fills the lists for month type,
 * hourly interval, priority, notification type, user profile and scheme parameters, and shows the
 * database server time. On exit it stores the notification choice and fills in the executing user
 * when none is set. Subclasses supply the loaded schedule through pexJS (and pisEdit) so the data
 * handlers can preselect saved values. The recurrence button handler shows exactly one of the
 * hourly, daily, weekly and monthly groups for the chosen type, and hides the range controls only
 * for Once.
 */
using System;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using Briritor.Extensions.Core.JobSchedule;
using Briritor.Extensions.Helpers;

using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using PrideRen.Utilities;
using ITPlanSolution;
using IOPath = System.IO.Path;
using System.Security;


namespace Briritor.Extensions.Core.JobSchedule
{
    [AlfaClass("EditorHandler")]
    public class JSArtifactEditorHandler : ArtifactEditorHandler
    {
        /// <summary>
        /// Cache of the selected scheme's parameters. It is queried again only while it is null or
        /// empty.
        /// </summary>
        public AlfaDataSet pdsParameters;
        /// <summary>
        /// Schedule loaded by a subclass in edit mode, and null for a new schedule. OnGetHourlyType
        /// and OnGetSchemeParameters read it to preselect saved values.
        /// </summary>
        public GaldaTochedule pexJS;
        /// <summary>
        /// When true, OnGetSchemeParameters copies the values from pexJS into the parameter
        /// dataset. It is not set anywhere in this class.
        /// </summary>
        public bool pisEdit=false;
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
            bool indirectlyTriggered = Cntx.GetBoolValue(aView.BaseReference, "IndirectlyTriggered");
            // All four recurrence groups start hidden; they are shown later by
            // OnRecurrencePatternClick according to the chosen pattern.
            JSUtility.ShowHourlyControls(aView, false);

            JSUtility.ShowDailyControls(aView, false);
            JSUtility.ShowWeeklyControls(aView, false);
            JSUtility.ShowMonthlyControls(aView, false);
            if (indirectlyTriggered)
            {
                // The argument is the negated flag, so this call always passes false. When the
                // flag is false the call is skipped and the schedule controls keep their state.
                JSUtility.HideScheduleControls(aView, !indirectlyTriggered);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetMonthType(IAlfaView aView, IAlfaControl aCtrl)
        {
            var ds = MonthType.Values.CreateEnumDataSet(false, false);
            aCtrl.DataSet = ds;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetHourlyType(IAlfaView aView, IAlfaControl aCtrl)
        {
            // The saved recurrence interval becomes text, for example an interval of 2 gives "2",
            // which is selected in the list and also written as the control's data. A new schedule
            // gets no preselection.
            string selectedInterval = pexJS==null?null:pexJS.RecurrencePattern.Recurrence.Interval.ToString();
            AlfaDataSet ds = null;
            ds = HourlyType.GetDataSet();
            if (!String.IsNullOrEmpty(selectedInterval))
            {
                ds.Select(selectedInterval, true);
                aCtrl.Data = selectedInterval;
            }
            aCtrl.DataSet = ds;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetServerTime(IAlfaView aView, IAlfaControl aCtrl)
        {
            string ServerLocalTime;
            ServerLocalTime = JSUtility.GetDBServerTime(Cntx);
            // The translated ServerTime label and a space come before the time string from the
            // database.
            aCtrl.Data = JSConstantsTr.ServerTime.Tr()+" " + ServerLocalTime;
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetSchemeParameters(AlfaPresentationDataSet anObject)
        {
            var scheme = Cntx.GetStrValue(anObject.BaseReference, "ADIF_SCHEME_NAME");
            // A scheme that has no parameters leaves the dataset empty, so the query runs again on
            // every call.
            if (pdsParameters == null || pdsParameters.Count == 0)
            {
                pdsParameters = JSDBQuery.GetADIFSchemeParameters(Cntx, scheme);
            }

            if (pisEdit)
            {
                // Saved values are filled into the cached dataset each time this runs in edit
                // mode.
                JSUtility.FillSchemeParameters(pdsParameters, pexJS);
            }
            anObject.DataSet = pdsParameters;
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            base.OnExitView(aView, bRes);

            var user = Cntx.GetRefValue(aView.BaseReference, "ExecutingUser");
            var notificationDataSet = aView.GetControlDataSet("cbNotificationType");
            // If the notification control has no dataset, the result is null and null is stored as
            // the Notification value.
            var notification = notificationDataSet?.GetSelectedValue(0);
            Cntx.PutValue(aView.BaseReference, "Notification", notification);
            
            // The current user and that user's current profile are filled in only when no
            // executing user is set; an existing user is left unchanged.
            if (AlfaReference.IsNullOrEmpty(user))
            {
                Cntx.PutValue(aView.BaseReference, "ExecutingUser", Cntx.GetCurrentUser().Reference);
                Cntx.PutValue(aView.BaseReference, "ExecutingUserProfile", Cntx.GetCurrentUser().CurrentProfile.Reference);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetUserProfile(IAlfaView aView, IAlfaControl aCtrl)
        {
            var user = Cntx.GetRefValue(aView.BaseReference, "ExecutingUser");
            // Presence is set to Always in both branches, but without an executing user no profile
            // list is loaded.
            if (AlfaReference.IsNullOrEmpty(user))
            {
                aCtrl.ControlDef.Presence = PropPresence.Always;
                return;
            }

            aCtrl.ControlDef.Presence = PropPresence.Always;
            aCtrl.DataSet = CommonUtils.GetUserProfileDataSet(Cntx, user);

            var profile = Cntx.GetRefValue(aView.BaseReference, "ExecutingUserProfile");
            // The stored profile is selected in the list of profiles belonging to the executing
            // user.
            aCtrl.DataSet.Select(profile, true);
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnRecurrencePatternClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            if (!string.IsNullOrWhiteSpace(aCtrl.Data))
            {
                // The button's text must exactly match a RecurrenceType name, because Enum.Parse
                // is case-sensitive here and other text throws. Blank text changes nothing.
                switch ((RecurrenceGenerator.RecurrenceType)Enum.Parse(typeof(RecurrenceGenerator.RecurrenceType), aCtrl.Data))
                {
                    case RecurrenceGenerator.RecurrenceType.Daily:
                        JSUtility.ShowHourlyControls(aView, false);
                        JSUtility.ShowDailyControls(aView, true);
                        JSUtility.ShowWeeklyControls(aView, false);
                        JSUtility.ShowMonthlyControls(aView, false);
                        JSUtility.ShowRangeControls(aView, true);
                        break;
                    case RecurrenceGenerator.RecurrenceType.Hourly:
                        JSUtility.ShowHourlyControls(aView, true);
                        JSUtility.ShowDailyControls(aView, false);
                        JSUtility.ShowWeeklyControls(aView, false);
                        JSUtility.ShowMonthlyControls(aView, false);
                        JSUtility.ShowRangeControls(aView, true);
                        break;
                    case RecurrenceGenerator.RecurrenceType.Monthly:
                        JSUtility.ShowHourlyControls(aView, false);
                        JSUtility.ShowDailyControls(aView, false);
                        JSUtility.ShowWeeklyControls(aView, false);
                        JSUtility.ShowMonthlyControls(aView, true);
                        JSUtility.ShowRangeControls(aView, true);
                        break;
                    case RecurrenceGenerator.RecurrenceType.Weekly:
                        JSUtility.ShowHourlyControls(aView, false);
                        JSUtility.ShowDailyControls(aView, false);
                        JSUtility.ShowWeeklyControls(aView, true);
                        JSUtility.ShowMonthlyControls(aView, false);
                        JSUtility.ShowRangeControls(aView, true);
                        break;
                    case RecurrenceGenerator.RecurrenceType.Once:
                        JSUtility.ShowHourlyControls(aView, false);
                        JSUtility.ShowDailyControls(aView, false);
                        JSUtility.ShowWeeklyControls(aView, false);
                        JSUtility.ShowMonthlyControls(aView, false);
                        JSUtility.ShowRangeControls(aView, false);
                        break;
                }
            }
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnRangeTypeClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            AlfaControl after = (AlfaControl)aView.FindControl("eOccurence");
            AlfaControl on = (AlfaControl)aView.FindControl("eEndDate");
            // Only the exact captions "End after:" and "End on:" are handled; each enables either
            // the occurrence count or the end date and disables the other. Any other text leaves
            // both controls as they are.
            switch (aCtrl.Data)
            {
                case "End after:":
                    after.Enabled = true;
                    on.Enabled = false;
                    break;
                case "End on:":
                    on.Enabled = true;
                    after.Enabled = false;
                    break;
            }
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnMonthlyTypeClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            AlfaControl monthlyTypeCntrl = (AlfaControl)aView.FindControl("rbgMonthType");
            // The comparison ignores case; text matching neither month type leaves both groups as
            // they are.
            if (monthlyTypeCntrl.Data.Equals(MonthType.Date, StringComparison.OrdinalIgnoreCase))
            {
                JSUtility.ShowMonthlyDateControls(aView, true);
                JSUtility.ShowMonthlyWeekDayControls(aView, false);
            }
            else if (monthlyTypeCntrl.Data.Equals(MonthType.WeekDay, StringComparison.OrdinalIgnoreCase))
            {
                JSUtility.ShowMonthlyDateControls(aView, false);
                JSUtility.ShowMonthlyWeekDayControls(aView, true);
            }
        }        

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnIndirectlyTriggeredClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            var indirectlyTriggered = Cntx.GetBoolValue(aView.BaseReference, "IndirectlyTriggered");
            // Runs the same negated-flag call as OnEnterView, but here it runs whether the
            // checkbox is on or off.
            JSUtility.HideScheduleControls(aView, !indirectlyTriggered);
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetPriority(IAlfaView aView, IAlfaControl aCtrl)
        {
            string schemeName = null;
            var stereotype = Cntx.GetStrValue(aView.BaseReference, "Stereotype");
            // Maps the stereotype to the scheme that holds its priority. ADIF export and import
            // read the scheme from the instance, and the others use fixed names; for example
            // RescanColorRule maps to "RescanColorRules". Any other stereotype returns below and
            // leaves Priority untouched.
            switch (stereotype)
            {
                case "ADIFExport":
                    schemeName = Cntx.GetStrValue(aView.BaseReference, "ADIF_SCHEME_NAME");
                    break;
                case "ADIFImport":
                    schemeName = Cntx.GetStrValue(aView.BaseReference, "ADIF_SCHEME_NAME");
                    break;
                case "EvleVia":
                    schemeName = "BatchJobExecutor";
                    break;
                case "AlfaWorkflow":
                    schemeName = "WorkflowCommandPrompt";
                    break;
                case "ClearADIFSessionContent":
                    schemeName = "ClearADIFSessionContent";
                    break;
                case "FullTextSearchUtil":
                    schemeName = "FullTextSearchUtil";
                    break;
                case "RescanColorRule":
                    schemeName = "RescanColorRules";
                    break;
                case "RescanIndicator":
                    schemeName = "RescanIndicators";
                    break;
            }
            if (string.IsNullOrWhiteSpace(schemeName))
            {
                return;
            }
            var scheme = JSDBQuery.GetADIFScheme(Cntx, schemeName);
            // The priority is shown as text in the control and also stored on the instance as an
            // integer.
            aCtrl.Data = scheme.Priority.ToString();
            Cntx.PutValue(aView.BaseReference, "Priority", (int)scheme.Priority);
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetNotificationType(IAlfaView aView, IAlfaControl aCtrl)
        {
            string notification = Cntx.GetStrValue(aView.BaseReference, "Notification");
            AlfaDataSet notificationTypeDataSet = AlfaCore.Events.NotificationType.None.CreateEnumDataSet(true, false);
            // With no stored notification, an existing schedule shows None and a new one shows
            // All.
            if (string.IsNullOrWhiteSpace(notification))
            {
                if (!Cntx.IsInstanceNew(aView.BaseReference))
                {
                    notificationTypeDataSet.Select(AlfaCore.Events.NotificationType.None.ToString(), true);
                }
                else
                {
                    notificationTypeDataSet.Select(AlfaCore.Events.NotificationType.All.ToString(), true);
                }
            }
            else
            {
                notificationTypeDataSet.Select(notification, true);
            }
            aCtrl.DataSet = notificationTypeDataSet;
        }
    }
}

/*
 * Drives the job schedule admin view: it fills the schedule list from the filter controls, the
 * event-state and stereotype pick lists, and a server-time label, and it handles the row actions.
 * The list is filled once at init completion and again on each presentation-data request. Pick
 * lists restore earlier selections from the view's context values. The actions act on the chosen
 * schedule reference through the job-schedule helpers, or copy an instance for "CreateAsCopy".
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Core.MV.Manager;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.Core.JobSchedule;

namespace Briritor.Extensions.Core {
    [AlfaClass("ViewHandler")]
    public class ADMIN_Job_Schedule_View : AlfaExecutable {

       
        #region Domain methods
        [AlfaMethod("ViewHandler", "OnInitComplete")]
        public void OnInitComplete(IAlfaView aView) {
            var hashValues = ((PrideRen.AlfaView)aView).ContextValueHash;
            // The list control is filled right after initialisation by calling OnGetData directly,
            // so it shows data without waiting for a separate request.
            AlfaControl ctrl =(AlfaControl) aView.FindControl("pJobSchedules");
            AlfaPresentationDataSet dso = ctrl.PresentationObject as AlfaPresentationDataSet;
            OnGetData(dso);
        }
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationDataSet anObject) {
            ViewFilters filters = new ViewFilters();
            AlfaControl ccbEventStates = (AlfaControl) anObject.View.FindControl("ccbEventState");
            AlfaControl eExEndDate = (AlfaControl) anObject.View.FindControl("eExEndDate");
            AlfaControl eExStartDate = (AlfaControl) anObject.View.FindControl("eExStartDate");
            AlfaControl ccbStereotype = (AlfaControl) anObject.View.FindControl("ccbStereotype");
            AlfaControl eName = (AlfaControl) anObject.View.FindControl("eSearchName");
         
            AlfaDataSet dsStates = ccbEventStates.DataSet;
            // Selected states are upper-cased, and any selection puts the filter level at 3.
            for (int i = 0; i < dsStates.Count; i++) {
                if(dsStates[i].IsSelected) {
                    filters.FilterLevel = 3;
                    string evState = dsStates[i].GetString(0, false);
                    filters.EventStates.Add(evState.ToUpper());
                }
            }
            if(!string.IsNullOrWhiteSpace(eExStartDate.Data)) {
                filters.FilterLevel = 3;
                // DateTime.Parse throws on text it cannot read, so a malformed date in either
                // field stops the refresh with an exception.
                filters.ExecutionStartTime = DateTime.Parse(eExStartDate.Data);
            }
            if( !string.IsNullOrWhiteSpace(eExEndDate.Data)) {
                filters.FilterLevel = 3;
                filters.ExecutionEndTime = DateTime.Parse(eExEndDate.Data);
            }
            AlfaDataSet dsStype = ccbStereotype.DataSet;
            for (int i = 0; i < dsStype.Count; i++) {
                if (dsStype[i].IsSelected) {
                    // Stereotype and name filters only raise the level to at least 1 and 2, and
                    // never lower a 3 set above. For example, stereotype plus name with no state
                    // or date gives 2; a state plus name stays 3.
                    filters.FilterLevel= filters.FilterLevel >1 ? filters.FilterLevel : 1;
                    filters.Stereotype.Add(dsStype[i].GetString(0,false));
                }
            }
            if (!string.IsNullOrWhiteSpace(eName.Data)) {
                filters.FilterLevel = filters.FilterLevel > 2 ? filters.FilterLevel : 2;
                filters.Name = eName.Data;
            }
            // At most 10 schedules are requested per refresh.
            filters.MaxCount = 10;
            AlfaDataSet dsTs = JSDBQuery.GetJSDataSet(Cntx, filters);
            // Column 5 of the result holds the event state and is turned to title case for
            // display.
            JSUtility.UpdateEventStateToTitleCase(dsTs, 5);
            anObject.DataSet = dsTs;
            // A pending confirmation message is shown once as an info caption and then cleared, so
            // the next refresh does not repeat it.
            if(!string.IsNullOrWhiteSpace(anObject.View.ConfirmMessage)) {
                anObject.CaptionBarType = CaptionBarType.Info;
                anObject.CaptionBarString = anObject.View.ConfirmMessage;
                anObject.View.ConfirmMessage = string.Empty;
            }
            return;
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetEventStates(IAlfaView aView, IAlfaControl aCtrl) {
            aCtrl.DataSet = JSUtility.GetEventStateDataSet();
            // The fresh data set is built first so earlier selections can be marked on its rows.
            PreselectDSRows(aView, aCtrl);
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetSteretypes(IAlfaView aView, IAlfaControl aCtrl) {
            aCtrl.DataSet = Cntx.GetStereotypeDateSet("ALFA_JOB_SCHEDULE", true);
            PreselectDSRows(aView, aCtrl);
        }

        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
            switch (anInfo.Name) {
                // Every case works on the clicked row's reference; an unmatched action name falls
                // through with no effect.
                case "CancelAllSchedule":
                    JSUtility.CancelAllSchedule(Cntx, anInfo.Reference, null);
                    break;
                case "CancelSchedule":
                    JSUtility.CancelEvent(Cntx, anInfo.Reference);
                    break;
                case "CreateNextRun":
                    // The next run time is updated before the wake-up event is registered.
                    JSUtility.UpdateNextRunTime(Cntx, anInfo.Reference, true);
                    JSManager.RegisterWakeUpEvent(Cntx, anInfo.Reference, null);
                    break;
                case "ResumeAllJobs":
                    JSUtility.ResumeAllJobs(Cntx);
                    break;
                case "UnCancelSchedule":
                    JSUtility.UnCancelEvent(Cntx, anInfo.Reference);
                    break;
                case "ShiftExecutionTime":
                   // Both shift actions hand back a temporary "CntxDummy" instance with a Save
                   // operation, and no schedule is changed in this method.
                   anInfo.Instance = Cntx.CreateTmpInstance("CntxDummy");
                    anInfo.NextOperation = ButtonOperation.Save;
                    break;
                case "AsyncShiftExecutionTime":
                    anInfo.Instance = Cntx.CreateTmpInstance("CntxDummy");
                    anInfo.NextOperation = ButtonOperation.Save;
                    break;
                case "ShowLog":
                    anInfo.ResultFile = JSUtility.GetJobLog(Cntx, anInfo.Reference);
                    anInfo.NextOperation = ButtonOperation.DownloadResultFile;
                    break;
                case "ExecuteNow":
                    DateTime dbTdate =DateTimeExtensions.GetDBTime(Cntx);
                    // The maintenance check uses the database clock, not the local one, and any
                    // non-null result blocks the run.
                    if(MVManager.IsInMaintenanceWindow(Cntx, dbTdate) != null) {
                        throw new Exception("There is a maintenance window defined; please try later.");
                    }
                    if (!JSUtility.ValidateUserProfile(Cntx, anInfo.Reference)) {
                        throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoUserProfile));
                    }
                    // Registration only happens after both the maintenance and user-profile checks
                    // pass; either failure throws to the caller.
                    JSManager.RegisterImmediateWakeUpEvent(Cntx, anInfo.Reference);
                    break;
            }
        }
        [AlfaMethod("ViewHandler", "OnDuplicateInstance")]
        public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef) {
            try {
                if (anInfo.Name == "CreateAsCopy") {
                    AlfaInstance srcInst = Cntx.GetInstance(aSrcRef);
                    AlfaInstance tmpInstance = anInfo.Instance;
                    // A caller-supplied instance is reused as the copy target; otherwise a new
                    // instance of the source's class is created.
                    if(tmpInstance == null) {
                        tmpInstance = Cntx.CreateInstance(srcInst.Class.Name);
                    }
                    anInfo.Instance = tmpInstance;
                    AlfaClassUtils.CreateInstanceCopy(Cntx, tmpInstance, srcInst);
                }
                return;
            }
            catch (Exception e) {
                // Failures are recorded on the presentation object's error state instead of being
                // rethrown.
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetServerTime(IAlfaView aView, IAlfaControl aCtrl) {
            String serverTime = JSUtility.GetDBServerTime(Cntx);
            // The label is the translated prefix, a single space, then the server time string.
            aCtrl.Data = ExtensionsTr.Tr(JSConstantsTr.ServerTimeInView) + " "+ serverTime;
        }
        #endregion

     
        private void PreselectDSRows(IAlfaView aView,IAlfaControl aCtrl) {
            var hashValues = ((PrideRen.AlfaView)aView).ContextValueHash;
            // Earlier selections are stored in the view's context hash under the control's name; a
            // missing value or empty datum leaves every row unselected.
            AlfaValue refv = (AlfaValue)hashValues[aCtrl.Name];
            if (refv == null || refv.Datum == null) return;

            var prevList = refv.ToStringArray();
                foreach (AlfaDataSetRow row in aCtrl.DataSet.Rows) {
                    var rowAsString = row.GetString(0, false);
                    // Matching is an exact comparison of each row's first-column string with the
                    // stored values.
                    if (prevList.Contains(rowAsString))
                        row.IsSelected = true;
                }
        }
    }
}

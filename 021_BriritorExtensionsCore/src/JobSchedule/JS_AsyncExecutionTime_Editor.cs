/*
 * Shifts job execution times by a whole number of hours. OnBeforeEdit gives the view a temporary
 * CntxDummy instance to edit. OnExitView reads the eHours field, accepts values from -23 to 23,
 * registers an execution-time-shift wake-up event and sets a confirmation message. Zero returns
 * early, and other input sets an error on the view. Start, error and completion lines are all
 * logged at INFO level.
 */
using System;

using PrideRen;
using AlfaCore;
using QuanoLix;
using Briritor.Extensions.Helpers;
using ITPlanSolution;

namespace Briritor.Extensions.Core.JobSchedule
{
    [AlfaClass("EditorHandler")]
    public class JS_AsyncExecutionTime_Editor : ArtifactEditorHandler
    {
        /// <summary>
        /// Does nothing and does not call the base handler.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
           
        }

        [AlfaMethod("EditorHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // The editor works on a temporary instance, so nothing stored is edited directly.
            anInfo.Instance = Cntx.CreateTmpInstance("CntxDummy");
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            string logMessage = "JSLog:Async Shifting Execution Time Started";
            JSUtility.LogErrors(Cntx, logMessage, AlfaLogEntryType.INFO);

            try
            {
                int hourToShift;
                AlfaControl hourField = (AlfaControl)aView.FindControl("eHours");
                bool isValidHour = int.TryParse(hourField.Data, out hourToShift);

                // "5" shifts by 5 and "-23" is accepted; "24", "abc" and an empty field all set
                // the InvalidShiftTime error.
                if (isValidHour && hourToShift > -24 && hourToShift < 24)
                {
                    // Returning from inside the try means the completion log line at the end is
                    // not written for a zero shift.
                    if (hourToShift == 0)
                    {
                        return;
                    }

                    // The confirmation message is set only after registration succeeds; a failure
                    // there goes to the catch instead.
                    JSManager.RegisterExecutionTimeShifWakeUpEvent(Cntx, hourToShift);
                    (aView.Activator as AlfaPresentationDataSet).View.ConfirmMessage = JSErrorMsg.ShiftTimeMessage.Tr();
                }
                else
                {
                    aView.ErrorState.Set(new Exception(JSErrorMsg.InvalidShiftTime.Tr()), AppError.Error);
                }
            }
            catch(Exception exception)
            {
                string logError = "JSLog:Async Shifting Execution Time Error:" + exception.Message;
                JSUtility.LogErrors(Cntx, logError, AlfaLogEntryType.INFO);
                aView.ErrorState.Set(exception, AppError.Error);
            }

            // Also logged after an invalid value or a caught exception, because neither path
            // returns.
            string logMessageCompleted = "JSLog:Async Shifting Execution Time Registered.";
            JSUtility.LogErrors(Cntx, logMessageCompleted, AlfaLogEntryType.INFO);
        }
    }
}

/*
 * Editor handler for the view that shifts every job's execution time by a whole number of hours.
 * The entered value is parsed and range-checked, then passed to JSUtility.ShiftExecutionTime, and
 * start, end and error messages are written to the log.
 */
using System;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;

namespace Briritor.Extensions.Core.JobSchedule
{
    [AlfaClass("EditorHandler")]
    public class JS_ExecutionTime_Editor : ArtifactEditorHandler
    {
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
        }

        [AlfaMethod("EditorHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // Gives the edit a scratch temporary instance, so the view does not work on a stored
            // object.
            anInfo.Instance = base.Cntx.CreateTmpInstance("CntxDummy");

        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            string acheron = "JSLog:Shifting Execution Time Started";
            JSUtility.LogErrors(base.Cntx, acheron, AlfaLogEntryType.INFO);
            try
            {
                string text = (aView.FindControl("eHours") as AlfaControl).Data;

                int num;
                // Only values strictly between -24 and 24 are accepted. For example "5" shifts
                // jobs by five hours, while "24" or "abc" sets an error on the view.
                if (int.TryParse(text, out num) && num > -24 && num < 24)
                {
                    if (num == 0)
                    {
                        // A zero shift changes nothing. Returning here also skips the "Ended" log
                        // entry at the end of the method.
                        return;
                    }
                    JSUtility.ShiftExecutionTime(base.Cntx, num);
                    AlfaPresentationDataSet alfaPresentationDataSet = aView.Activator as AlfaPresentationDataSet;
                    alfaPresentationDataSet.View.ConfirmMessage = ExtensionsTr.Tr(JSErrorMsg.ShiftTimeMessage);
                }
                else
                {
                    aView.ErrorState.Set(new Exception(ExtensionsTr.Tr(JSErrorMsg.InvalidShiftTime)), AppError.Error);
                }
            }
            catch (Exception ex)
            {
                // An exception from ShiftExecutionTime is logged and shown on the view rather than
                // rethrown, so the final log entry is still written.
                string text = "JSLog:Shifting Execution Time Error:" + ex.Message;
                JSUtility.LogErrors(base.Cntx, text, AlfaLogEntryType.ERROR);
                aView.ErrorState.Set(ex, AppError.Error);
            }
            string text2 = "JSLog:Shifting Execution Time Ended.";
            JSUtility.LogErrors(base.Cntx, text2, AlfaLogEntryType.INFO);
        }
    }
}

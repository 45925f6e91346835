using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using System;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Apptio
{
    /// <summary>
    /// Responsible for executing Export Status Check Task Performer of ADIF Export Task
    /// </summary>
    [AlfaClass("EvenCodeHandler")]
    public class Apptio_ADIFExportTaskEventHandler : AlfaExecutable
    {
        /// <summary>
        /// Compared ignoring case against each environment status of the build group.
        /// </summary>
        private const string sPendingStatus = "Pending";
        /// <summary>
        /// Appends one "name : value" line for each status that has a value.
        /// </summary>
        private const string sFormatStatus = "{0} : {1}\n";

        /// <summary>
        /// Performs the export status check and takes defined actions
        /// </summary>       
        /// <param name="arg">Event information</param>
        [AlfaMethod("EvenCodeHandler", "OnExecute")]
        public QuanoLix.ErrorState OnExecuteStatusCheck(AEMF_TaskEventArg arg)
        {
            var anRetVal = new QuanoLix.ErrorState { Error = AppError.None };
            string sMsg = ExtensionsTr.Tr(ApptioCommon.msgInfo_ExportStatusNoArgs);
            // The same "missing arguments" message is used for both early exits.
            if (arg.Parameters == null || arg.Parameters.Count <= 0 || arg.Event == null || AlfaReference.IsNullOrEmpty(arg.Event.Reference))
            {
                FileHelper.WriteToLogHelper(sMsg, LogSubjects.Event, LogHelperType.Error); anRetVal.Error = AppError.Error; anRetVal.Message = sMsg;
                return anRetVal;
            }
            //Reads Current Event instance
            var dctEvent = this.Cntx.ModelSource.EventManager.ReadEvent(arg.Event.Reference);

            //Reads Export Attributes from Event Instance
            var sMultipartUploadRef = arg.Parameters[ApptioConstants.UploadProcessID];
            // The group ID is not checked for blank here; only the process ID and the connection
            // reference are required.
            var sDBConRef = arg.Parameters[ApptioConstants.DBConRef];
            var sMultipartUploadGroupRef = arg.Parameters[ApptioConstants.UploadGroupID];
            if (string.IsNullOrWhiteSpace(sMultipartUploadRef) || string.IsNullOrWhiteSpace(sDBConRef))
            {
                FileHelper.WriteToLogHelper(sMsg, LogSubjects.Event, LogHelperType.Error); anRetVal.Error = AppError.Error; anRetVal.Message = sMsg;
                return anRetVal;
            }

            //Connects to Apptio For Performing Checks
            var anDBConRef = new AlfaReference(sDBConRef);
            // Must run before the reregister check, because PerformStatusCheck sets ReregisterMin
            // on the event.
            var anResDetail = this.PerformStatusCheck(sMultipartUploadRef, sMultipartUploadGroupRef, anDBConRef, dctEvent);

            //Update Registered Entry
            if (dctEvent.ReregisterMin > 0)
            {
                // A positive ReregisterMin means the upload or build is still pending, so the
                // event is scheduled again instead of finishing.
                this.Cntx.ModelSource.EventManager.ReregisterEvent(dctEvent, null, "");
                arg.Event.NextState_RT = EventStates.PENDING;
                FileHelper.WriteToLogHelper("Registering event :" + dctEvent.Reference, LogSubjects.ADIF, LogHelperType.Info);
            }
            FileHelper.WriteToLogHelper(anResDetail.Detail, LogSubjects.ADIF, LogHelperType.Error);
            // A result that is not an error is returned whatever the status, with the status
            // detail as the message.
            anRetVal.Error = AppError.Ok;
            anRetVal.Message = anResDetail.Detail;
            return anRetVal;
        }


        /// <summary>
        /// Performs the required checks on Apptio and decides of the execution again or proceeds for data fetch       
        /// </summary>
        private ApptioExportDetails PerformStatusCheck(string sMultipartUploadRef, string sMultipartUploadGroupRef, AlfaReference anDBConRef, Event dctEvent)
        {
            var anTableConnector = new ApptioTableConnector(this.Cntx, anDBConRef); //Initializes reader class
            var anExportRes = anTableConnector.CheckMultiPartUploadStatus(anDBConRef, sMultipartUploadRef); //Performs web api to read the status

            var sMsg = ExtensionsTr.Tr(ApptioCommon.msgUploadStatus);
            sMsg = string.Format(sMsg, anExportRes.MultipartUploadProcessId, anExportRes.Statuscode, anExportRes.MultipartCalcStatusSessionId);
            FileHelper.WriteToLogHelper(sMsg, LogSubjects.ADIF, LogHelperType.Info);
            anExportRes.Detail = sMsg;

            //check for reregistering the event
            if (string.Equals(anExportRes.Statuscode, "InProgress", StringComparison.OrdinalIgnoreCase))
            {
                dctEvent.ReregisterMin = anTableConnector.GetRePollTimeInMinutes(); //Overrides the registered event to re-register at mentioned time                
                return anExportRes;
            }

            //Continues with the ULS Build Group status check only after a successful upload.
            if (!string.Equals(anExportRes.Statuscode, "Success", StringComparison.OrdinalIgnoreCase))
            {
                return anExportRes;
            }

            // The build group is checked only after the upload reports "Success"; any other status
            // ends the check without rescheduling.
            var anBuildRes = anTableConnector.GetULSBuildStatus(anDBConRef, sMultipartUploadGroupRef);
            if (this.CheckPendingStatus(anBuildRes))
            {
                dctEvent.ReregisterMin = anTableConnector.GetRePollTimeInMinutes(); //Overrides the registered event to re-register at mentioned time
            }
            if (anBuildRes == null)
            {
                return anExportRes;
            }
            anExportRes = anBuildRes;

            // The shown code does not assign this message to Detail, so only the log receives it;
            // Detail keeps the status lines added by CheckPendingStatus.
            sMsg = string.Format(ExtensionsTr.Tr(ApptioCommon.msgUploadStatus), anExportRes.MultipartUploadProcessId, anExportRes.Statuscode, anExportRes.MultipartCalcStatusSessionId);
            FileHelper.WriteToLogHelper(sMsg, LogSubjects.ADIF, LogHelperType.Info);
            return anExportRes;
        }

        /// <summary>
        /// Treats a null result as pending, so the check is retried. As a side effect, appends
        /// every status that has a value to Detail.
        /// </summary>
        private bool CheckPendingStatus(ApptioExportDetails anExportRes)
        {
            //Decides if pending status handling is required
            if (anExportRes == null)
            {
                return true;
            }
            if (!string.IsNullOrWhiteSpace(anExportRes.devEnvStatus))
            {
                anExportRes.Detail += string.Format(sFormatStatus, nameof(anExportRes.devEnvStatus), anExportRes.devEnvStatus);
            }
            if (!string.IsNullOrWhiteSpace(anExportRes.stgEnvStatus))
            {
                anExportRes.Detail += string.Format(sFormatStatus, nameof(anExportRes.stgEnvStatus), anExportRes.stgEnvStatus);
            }
            if (!string.IsNullOrWhiteSpace(anExportRes.prdEnvStatus))
            {
                anExportRes.Detail += string.Format(sFormatStatus, nameof(anExportRes.prdEnvStatus), anExportRes.prdEnvStatus);
            }
            if (!string.IsNullOrWhiteSpace(anExportRes.Message))
            {
                anExportRes.Detail += string.Format(sFormatStatus, nameof(anExportRes.Message), anExportRes.Message);
            }
            //Decides if pending status handling is required
            if (string.Equals(anExportRes.devEnvStatus, sPendingStatus, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(anExportRes.stgEnvStatus, sPendingStatus, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(anExportRes.prdEnvStatus, sPendingStatus, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }       
    }
}

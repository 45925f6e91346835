using QuanoLix;
using AlfaCore;
using AlfaCore.Events;
using PrideRen;
using Briritor.Extensions.Helpers;
using System.Data;

namespace Briritor.Extensions.Core.JobSchedule
{
    /// <summary>
    /// This class is used to implement custom logic for JobExecutionStaus in Briritor.
    /// </summary>
    /// <remarks>
    /// This class is the entry point for custom specific logic for JobExecutionStaus in Briritor.
    /// </remarks>
    [AlfaClass(AlfaClasses.PresentationObjectHandler)]
    public class JobExecutionStaus : AlfaExecutable
    {
        /// <summary>
        /// Cached for the life of this handler, so later OnGetData calls show the first result
        /// until a new handler is created.
        /// </summary>
        private AlfaDataSet dsJobSchedules;

        [AlfaMethod(AlfaClasses.PresentationObjectHandler, AlfaMethodNames.ON_GET_DATA)]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            if(dsJobSchedules == null)
            {
                ViewFilters filters = new ViewFilters();
                filters.JobRefs.Add(anObject.BaseReference);
                dsJobSchedules = JSDBQuery.GetJSDataSet(this.Cntx, filters);
                // Column 5 holds the event state, which is changed to title case for display.
                JSUtility.UpdateEventStateToTitleCase(dsJobSchedules, 5);
            }

            anObject.DataSet = dsJobSchedules;
        }

        [AlfaMethod(AlfaClasses.PresentationObjectHandler, AlfaMethodNames.ON_EXECUTE_ACTION)]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // Only the "ShowLog" action is handled here. Any other action name is ignored.
            if (anInfo.Name == "ShowLog")
            {
                anInfo.ResultFile = JSUtility.GetJobLog(Cntx, anInfo.Reference);
                anInfo.NextOperation = ButtonOperation.DownloadResultFile;
            }
        }
    }
}

/*
 * Draws the execution graph for the job schedule that owns the event the view is based on, and
 * offers a log download for an event. Without an owning schedule or schedule info nothing is
 * drawn.
 */
namespace Briritor.Extensions.Core.JobSchedule {

	using QuanoLix;
	using AlfaCore;
	using PrideRen;
	using Briritor.Extensions.Core;

	[AlfaClass(AlfaClasses.ViewHandler)]
	public class JobScheduleEvents : AlfaExecutable {
		#region Class methods.
		[AlfaMethod(AlfaClasses.ViewHandler, AlfaMethodNames.OnGetPresentationData)]
		public void OnGetData(AlfaPresentationBusinessGraphics anObject)
		{
			//get the session.
			var refJS = JSDBQuery.GetJobScheduleByEvent(Cntx, anObject.View.BaseReference);
			if(AlfaReference.IsNullOrEmpty(refJS))
				return;

			// Passes the event reference as well as the schedule, so the info is loaded in the
			// context of that event.
			var jobInfo = JSDBQuery.GetJobScheduleInfo(Cntx, refJS, anObject.View.BaseReference);
			if(jobInfo != null) {
				var graph = JSUtility.GetEventExecutionGraph(Cntx, jobInfo, refJS);
				anObject.GraphicObject = (AlfaSvgChartBusinessGraphics)graph;
				}
			}
		[AlfaMethod(AlfaClasses.ViewHandler, AlfaMethodNames.ON_EXECUTE_ACTION)]
		public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			switch(anInfo.Name) {
				case "miDownloadLog":
					// NextOperation makes the client download the log placed in ResultFile.
					anInfo.ResultFile = JSUtility.GetJobLog(Cntx, anInfo.Reference);
					anInfo.NextOperation = ButtonOperation.DownloadResultFile;
					break;
			}
		}
		#endregion
	}
}

/*
 * Draws the execution graph for the job schedule the view is based on, using the first
 * JobScheduleInfo returned for that reference; with no base reference or no result, nothing is
 * drawn.
 */
namespace Briritor.Extensions.Core.JobSchedule {

	using QuanoLix;
	using AlfaCore;
	using PrideRen;
	using Briritor.Extensions.Core;

	[AlfaClass(AlfaClasses.ViewHandler)]
	public class JobExecutionStatistics : AlfaExecutable {
		#region Class methods.
		[AlfaMethod(AlfaClasses.ViewHandler, AlfaMethodNames.OnGetPresentationData)]
		public void OnGetData(AlfaPresentationBusinessGraphics anObject)
		{
			//the view is based on the job schedule itself.
			var refJS = anObject.View.BaseReference;
			if(AlfaReference.IsNullOrEmpty(refJS))
				return;

			var jobInfos = JSDBQuery.GetJobScheduleInfo(Cntx, new AlfaRefArray(refJS), 30);
			if(jobInfos.Count > 0) {
				var graph = JSUtility.GetEventExecutionGraph(Cntx, jobInfos[0], refJS);
				anObject.GraphicObject = (AlfaSvgChartBusinessGraphics)graph;
				}
			}
		#endregion
	}
}

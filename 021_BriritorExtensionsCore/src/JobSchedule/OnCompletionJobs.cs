/*
 * Keeps the list of jobs to run when a job schedule completes, as a cached dataset of name and
 * stereotype rows. OnGetData must run first: it builds the dataset from the schedule's
 * OnCompleteJobs references. The add and detach handlers then edit that same dataset in place.
 */
namespace Briritor.Extensions.Core.JobSchedule {
	#region Usings


	using QuanoLix;
	using AlfaCore;
	using AlfaCore.Events;
	using PrideRen;

	using Briritor.Extensions.Core;
	#endregion

	[AlfaClass(AlfaClasses.PresentationObjectHandler)]
	public class OnCompletionJobs : AlfaExecutable {

		[AlfaMethod(AlfaClasses.PresentationObjectHandler, AlfaMethodNames.ON_GET_DATA)]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			// Built only once per handler instance, so later edits to the list are not overwritten
			// by a reload.
			if(ds == null) {

				ds = JSDataSetManager.CreateJobDependencyDataSet(Cntx);

				var collOnCmpRef = Cntx.GetRefArrayValue(anObject.BaseReference, "OnCompleteJobs");
				foreach(AlfaReference refOnCmp in collOnCmpRef) {
					var dsRow = ds.AddEmptyRow();
					dsRow.Reference = refOnCmp;
					// Column 0 holds the job's Name and column 1 its Stereotype, the layout the
					// add handler also fills.
					dsRow.Values[0].Set(Cntx.GetStrValue(refOnCmp, "Name"));
					dsRow.Values[1].Set(Cntx.GetStrValue(refOnCmp, "Stereotype"));
				}
			}
			anObject.DataSet = ds;
		}

		[AlfaMethod(AlfaClasses.PresentationObjectHandler, AlfaMethodNames.ON_ADD_INSTANCE)]
		public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			// Adding a job already in the list is ignored, so rows stay unique by reference.
			if(ds.Rows.FindRowByReference(anInfo.Reference) != null)
				return;

			var dsRow = ds.AddEmptyRow();
			dsRow.Reference = anInfo.Reference;
			dsRow.Values[0].Set(Cntx.GetStrValue(anObject.CurrentActionInfo.Reference, "Name"));
			dsRow.Values[1].Set(Cntx.GetStrValue(anObject.CurrentActionInfo.Reference, "Stereotype"));
		}

		[AlfaMethod(AlfaClasses.PresentationObjectHandler, AlfaMethodNames.OnDetachInstance)]
		public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			// Both selections are cleared and the dataset is reassigned so the view shows the list
			// without the removed job.
			ds.RemoveRow(anInfo.Reference);
			ds.ClearSelect();
			AlfaPresentationDataSet poUD = (AlfaPresentationDataSet)anObject;

			poUD.ClearSelect();
			poUD.DataSet = ds;
		}

		#region Member variables.

		AlfaDataSet ds;

		#endregion
	}
}

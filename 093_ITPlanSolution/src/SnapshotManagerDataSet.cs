/*
 * Lists the Snapshot records whose ObjectID matches the string form of the base object's
 * reference, showing their date, name and description.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class SnapshotManagerDataSet : AlfaExecutable
	{
		public SnapshotManagerDataSet() {}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Cleared first, so a failed query leaves no stale list behind.
				anObject.DataSet = null;
				AlfaSql sqlJob = new AlfaSql("Snapshot", "Date,Name,Description", "Date");
				sqlJob.Where = "ObjectID = '" + anObject.BaseReference.ToString() + "'";
				AlfaDataSet ds = Cntx.GetDataSet(sqlJob);

				anObject.DataSet = ds;
			}
			catch(Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}

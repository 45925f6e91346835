/*
 * Builds a solutions overview report for a presentation data set: it gathers the references of
 * every Project whose SolutionOf contains the base reference and passes them to
 * ArchitecturePlanManager, which returns the data set to show.
 */
using System;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class PRJ_SolutionOverviewReport: AlfaExecutable
	{
		public PRJ_SolutionOverviewReport()
		{ }

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				AlfaSql sql = new AlfaSql("Project", "");
				sql.Where = "SolutionOf CONTAINS '" + anObject.BaseReference + "'";
				AlfaDataSet ds = Cntx.GetDataSet(sql);
				AlfaRefArray solutions = ds.GetRowsReferences();

				ds = ArchitecturePlanManager.CreateSolutionsOverviewReport(Cntx, solutions);
				((PageableDataSetBasedPO)anObject).DataSet = ds;
            }
			catch (Exception e)
			{
				// Failures are reported through the object's error state, not thrown, so the view
				// keeps whatever data set it had before.
				anObject.ErrorState.Set(e);
			}
		}
	}
}

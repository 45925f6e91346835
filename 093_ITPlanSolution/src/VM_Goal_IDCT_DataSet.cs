/*
 * Lists the indicator templates attached to a goal and handles adding, deleting and selecting
 * them. OnGetData queries the templates linked to the base goal, sorted by SortOrder and Name.
 * OnAddInstance and OnDeleteInstance hand template work to ValueManager30 and ignore other
 * classes. OnGetSelector limits picking existing templates to the approved release status.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Zusammenfassende Beschreibung für VM_Goal_IDCT_DataSet.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class VM_Goal_IDCT_DataSet: AlfaSolutionPresentationObject
	{
		public VM_Goal_IDCT_DataSet()
		{
			bAllowClipboard = false;
		}

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				AlfaSql aSql = new AlfaSql("GoalIndicatorTemplate", "SortOrder,Name,Unit,Benchmark,Source,DeviationYellow,DeviationRed", "SortOrder,Name");
				// A null base reference becomes an empty string here instead of throwing.
				aSql.Where = "Goal CONTAINS '" + anObject.BaseReference?.ToString() + "' ";

				anObject.DataSet = Cntx.ExecuteQuery(aSql);
			}
			catch (Exception e) 
			{
				anObject.ErrorState.SetError(e.Message);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try 
			{
				if (Cntx.GetClassName(anInfo.Reference.ClassId) == "GoalIndicatorTemplate")
				{
					AlfaReference goalRef = anObject.BaseReference;
					// The created template replaces the requested reference and is linked to the
					// base goal; the client then opens it for editing in the named view.
					anInfo.Reference = ValueManager30.CreateGoalIndicatorTemplate(Cntx, goalRef, anInfo.Reference);
                    anInfo.NextOperation = ButtonOperation.Edit;
					anInfo.View = "GoalOwnIndicatorTemplate";
				}
			}
			catch(Exception e) 
			{
				anObject.ErrorState.SetError(e.Message);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
		public void OnDeleteInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (Cntx.GetClassName(anInfo.Reference.ClassId) == "GoalIndicatorTemplate")
				{
					ValueManager30.DeleteGoalIndicatorTemplate(Cntx, anInfo.Reference);
				}
			}
			catch(Exception e) 
			{
				anObject.ErrorState.SetError(e.Message);
			}
		}

		
		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				string approvedStatus = Cntx.ReleaseStatusManager.GetApprovedStatus("GoalIndicatorTemplate");
				// The LIKE condition is built from the approved status name configured for this
				// class.
				string having = "Status like '" + approvedStatus + "'";
				anInfo.SelectorInfo.AddClassSql("GoalIndicatorTemplate", having);
			}  
			catch(Exception e) 
			{
				anObject.ErrorState.SetError(e.Message);
			}
		}
	}
}

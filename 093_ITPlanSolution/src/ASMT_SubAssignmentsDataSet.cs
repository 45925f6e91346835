/*
 * Shows an assignment's sub-assignments and handles the create, delete and add actions on that
 * list. OnGetData reads the base object's SubAssignments references and sets bAssignedToCol before
 * Init so the AssignedTo column is included. It then runs the inherited Init, GetResultDataSet and
 * FinishDataSet steps. The action handlers pass their work to manager classes and, like OnGetData,
 * report exceptions through the presentation object's ErrorState.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution 
{
	[AlfaClass("PresentationObjectHandler")]
	public class ASMT_SubAssignmentsDataSet : ASMT_CreatorAssignmentsDataSet
	{
		public ASMT_SubAssignmentsDataSet()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{		
				AlfaRefArray subAssignmentRefs = this.Cntx.GetRefArrayValue(anObject.BaseReference, "SubAssignments");
				this.bAssignedToCol = true;			

				this.Init(anObject);

				AlfaDataSet dsAssignments = this.Cntx.GetDataSet(subAssignmentRefs, this.assignShowProps.ToCommaString(), "");
				dsAssignments = this.GetResultDataSet(dsAssignments);
				this.FinishDataSet(dsAssignments);
				((PageableDataSetBasedPO)anObject).DataSet = dsAssignments;
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Action names other than this one do nothing.
				if (anInfo.Name == "CreateSubAssignment") 
				{
					AssignmentManager.CreateSubAssignment(Cntx, anObject.BaseReference, anInfo.Reference);
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
		public void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				ArtifactManager manager = SolutionFactory.CreateArtifactManager(Cntx);
				// Only CanDeleteInstance is called here; an exception it raises is reported as an
				// error state.
				manager.CanDeleteInstance(anInfo.Reference);
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "ReuseAssignment") 
				{
					AlfaRefArray refs = anObject.GetSelection();
					// An empty selection returns without reusing anything.
					if (refs.Count == 0)
					{
						return;
					}
					// The selected assignments are reused under anInfo.Reference, with the current
					// person passed along.
					AssignmentManager.ReuseAssignments(Cntx, refs, PersonManager.GetCurrentPerson(Cntx), anInfo.Reference, true);
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}		    
	}
}

/*
 * Manages the sub-processes of a business process: creating or attaching one, detaching one, and
 * limiting the selector to the process's model. Creating and attaching both go through
 * BusinessProcessManager.AddSubProcess. Detaching also removes the ConsistsOf relation. Apart from
 * the confirmation raised in the enable check, exceptions are set on the object's error state.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
	public class PROC_SubProcessesDataSet : ObjectRelationDataSet
	{
		public PROC_SubProcessesDataSet()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				BusinessProcessManager.AddSubProcess(Cntx, anObject.BaseReference, anInfo.Reference);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			// In the enable check, a process that already has a parent raises a confirmation
			// question. A process without a parent passes, and nothing is attached in this phase.
			if (anInfo.EnableAction)
			{
				if(!Cntx.GetRefValue(anInfo.Reference, "BelongsTo").IsEmpty)
					throw new ActionEnableException(SolTr.Translate("Would you like to change the parent business process of the selected business process?"));
				return;
			}
			try
			{
				AlfaReference modelRef = Cntx.GetRefValue(anObject.BaseReference, "Model");
				AlfaReference procModelRef = Cntx.GetRefValue(anInfo.Reference, "Model");
				// A process from another model is rejected.
				if (!modelRef.Equals(procModelRef))
					throw new AlfaSolutionException(SolTr.Translate("You cannot attach a business process that is assigned to another business process model."));
				// Rejects the process if it appears among the objects reached from the base
				// process through BelongsTo, since attaching it would make a cycle.
				if (Cntx.GetAllObjectsRecursive(anObject.BaseReference, "BelongsTo").Contains(anInfo.Reference))
					throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the business process model hierarchy. Please select a subordinate business process."));
					
				BusinessProcessManager.AddSubProcess(Cntx, anObject.BaseReference, anInfo.Reference);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
		public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				BusinessProcessManager.RemoveSubProcess(Cntx, anObject.BaseReference, anInfo.Reference);
				Cntx.RemoveRelation(anObject.BaseReference, "ConsistsOf", anInfo.Reference);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
        string objClassName = Cntx.GetClassName(anInfo.Reference);
				// For a process the selector is filtered by its model. For any other object the
				// reference itself is used as the model.
				AlfaReference modelRef = anInfo.Reference;
				if (objClassName.Equals("BusinessProcess"))
					modelRef = Cntx.GetRefValue(anInfo.Reference, "Model");
				// The reference is wrapped in quotes so it goes into the selector query as a
				// string literal.
				anInfo.SelectorInfo.SqlParams[":MODEL"] = "'" + modelRef.ToString() + "'";
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}

/*
 * Maintains the perspective templates attached to the base object through its PerspectiveTemplates
 * relation. OnGetData lists them sorted by SortOrder, then Name. A newly created
 * PerspectiveTemplate is added to that relation, and a deleted one is removed from it. Instances
 * of other classes change nothing. Errors are reported as the exception message on the object's
 * error state.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    // ReSharper disable InconsistentNaming
    [AlfaClass("PresentationObjectHandler")]
    public class VM_SCT_PerspectiveTemplates_DataSet : AlfaSolutionPresentationObject
	{
        public VM_SCT_PerspectiveTemplates_DataSet()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				AlfaRefArray templates = this.Cntx.GetRefArrayValue(anObject.BaseReference, "PerspectiveTemplates");
				anObject.DataSet = this.Cntx.GetDataSet(templates, "SortOrder,Name", "SortOrder,Name");
			}
			catch (Exception ex)
			{
				anObject.ErrorState.SetError(ex.Message);
			}
		}


		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public void OnCreateInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// The class check keeps instances of other classes created from this view out of
				// the relation.
				if (this.Cntx.GetClassName(anInfo.Reference.ClassId) == "PerspectiveTemplate")
				{
					AlfaReference aScorecardT = anObject.BaseReference;
					this.Cntx.AddRelation(aScorecardT, "PerspectiveTemplates", anInfo.Reference);
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.SetError(ex.Message);
			}
		}


		[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
		public void OnDeleteInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (this.Cntx.GetClassName(anInfo.Reference.ClassId) == "PerspectiveTemplate")
				{
					AlfaReference aScorecardT = anObject.BaseReference;
					this.Cntx.RemoveRelation(aScorecardT, "PerspectiveTemplates", anInfo.Reference);
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.SetError(ex.Message);
			}
		}
	}
}

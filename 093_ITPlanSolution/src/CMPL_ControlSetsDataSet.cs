/*
 * Lists control sets related to the current object. After the base class creates or duplicates
 * one, it has the compliance manager build that control set, copying from the source when
 * duplicating. The manager is assigned only in OnGetData, so create and duplicate depend on a data
 * load having run on this handler first. Otherwise the call throws, and the error lands in
 * ErrorState.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class CMPL_ControlSetsDataSet : ObjectRelationDataSet
	{
		private ComplianceManager manager = null;

		public CMPL_ControlSetsDataSet() : base()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				if (manager == null)
					manager = SolutionFactory.CreateComplianceManager(Cntx);

				base.OnGetData(anObject);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				base.OnCreateInstance(anObject, anInfo);

				manager.CreateControlSet(anInfo.Reference, AlfaReference.Empty);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
		public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				base.OnDeleteInstance(anObject, anInfo);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				base.OnDuplicateInstance(anObject, anInfo, aSrcRef);

				// Creation passes an empty source reference, while duplication passes aSrcRef so
				// the new set is built from the original.
				manager.CreateControlSet(anInfo.Reference, aSrcRef);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

	}
}

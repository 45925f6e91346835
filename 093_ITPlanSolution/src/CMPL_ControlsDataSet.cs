/*
 * Lists compliance controls related to the current object and renames the Type column header to a
 * translated caption. After the base class creates a control, it asks the compliance manager to
 * set it up, passing the current base object first and the new reference second. As in the other
 * handlers, the manager field is filled only by OnGetData.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class CMPL_ControlsDataSet : ObjectRelationDataSet
	{
		protected ComplianceManager manager = null;

		public CMPL_ControlsDataSet() : base()
		{
		}

		[ AlfaMethod("PresentationObjectHandler", "OnGetData") ]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				if (manager == null)
					manager = SolutionFactory.CreateComplianceManager(Cntx);

				base.OnGetData(anObject);
	
				AlfaDataSetColInfo ci = anObject.DataSet.GetColInfo("Type");
				// The header is renamed only when the loaded data set actually has a Type column.
				if (ci != null)
					ci.ShowName = SolTr.Translate("Compliance Control Type");
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}

		[ AlfaMethod("PresentationObjectHandler", "OnCreateInstance") ]
		public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				base.OnCreateInstance(anObject, anInfo);

				manager.CreateControl(anObject.BaseReference, anInfo.Reference);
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

	}
}

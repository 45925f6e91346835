/*
 * Handles the policies list of a compliance control set instance: after the base class loads the
 * data, it reads that instance's Status and hides the New and Delete buttons when the status is
 * set but not in the compliance manager's editable status set. Creating and deleting go straight
 * to the base class, and each handler records exceptions in the presented object's ErrorState
 * rather than throwing them.
 */
using System;
using QuanoLix;
using AlfaCore;
using MibeNor;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class CMPLI_PoliciesDataSet : ObjectRelationDataSet
	{
		protected ComplianceManager cmplMngr = null;

		public CMPLI_PoliciesDataSet() : base()
		{
		}

		[ AlfaMethod("PresentationObjectHandler", "OnGetData") ]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				base.OnGetData(anObject);

				// A new manager is created on every data load, and its status definition supplies
				// the editable status list used below.
				cmplMngr = SolutionFactory.CreateComplianceManager(Cntx);

				string status = "";
				AlfaSelectSql sql = new AlfaSelectSql("ComplianceControlSetInstance", anObject.BaseReference, "Status");
				AlfaDataSet ds = Cntx.GetDataSet(sql);
				if (ds.Count > 0)
					status = ds.GetString(0, "Status", false);

				AlfaReleaseStatusDef statusDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef("ComplianceControlSetInstance");

				// The editable set is stored as one comma-separated string and split here.
				AlfaStrArray allowedStatusSet = new AlfaStrArray(cmplMngr.CMPLIStatusDef.EditableStatusSet, ',');
				// An empty status (no matching row) keeps both buttons. For example, with an
				// editable set of A,B, status C hides them and status A keeps them.
				if (status != "" && ! allowedStatusSet.Contains(status))
				{
					AlfaButton btn = anObject.FindButtonByName("&New");
					if (btn != null)
						btn.Visible = false;
					btn = anObject.FindButtonByName("Delete");
					if (btn != null)
						btn.Visible = false;
				}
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

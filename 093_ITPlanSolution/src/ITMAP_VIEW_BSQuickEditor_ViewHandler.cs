/*
 * Fills a selection control with the preferred objects of the view's map and keeps the
 * ViewApplication context value on one of its rows. OnEnterView does nothing; all the work happens
 * when the control requests its data.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    
	[AlfaClass("ViewHandler")]
	public class ITMAP_VIEW_BSQuickEditor_ViewHandler : AlfaExecutable
	{
		public ITMAP_VIEW_BSQuickEditor_ViewHandler() {}

		[AlfaMethod("ViewHandler", "OnEnterView")]
		virtual public void OnEnterView(IAlfaView aView)
		{
		}

		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetApplications(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// The map comes from the base object's ITMap property. Two copies of its
				// PreferedObjects are passed through RemoveIfClass, one with the Application class
				// id and one with the OrgaUnit class id, and then merged.
				AlfaReference mapRef = Cntx.GetRefValue(aView.BaseReference, "ITMap");
				AlfaRefArray prefObjRefs = Cntx.GetRefArrayValue(mapRef, "PreferedObjects");
				int appClassId = Cntx.GetClassId("Application");
				AlfaRefArray tempRefs = new AlfaRefArray(prefObjRefs);
				tempRefs.RemoveIfClass(appClassId, false);
				int orgClassId = Cntx.GetClassId("OrgaUnit");
				AlfaRefArray orgaUnits = new AlfaRefArray(prefObjRefs);
				orgaUnits.RemoveIfClass(orgClassId, false);
				tempRefs.Add(orgaUnits);
				AlfaDataSet ds = Cntx.GetDataSet(tempRefs, "Name,Version", "Name,Version");
				AlfaReference appRef = Cntx.GetRefValue(aView.ContextReference, "ViewApplication");
				// A stored ViewApplication that matches no row is cleared, so the first row is
				// then selected and written back. With no rows, nothing is selected or stored.
				if (ds.Rows.IndexOf(appRef) == -1)
				{
					Cntx.ClearValue(aView.ContextReference, "ViewApplication");
					appRef = AlfaReference.Empty;
				}
				if (appRef.IsEmpty)
				{
					if (ds.Count > 0)
					{
						ds.Select(ds[0].Reference, true);
						Cntx.PutValue(aView.ContextReference, "ViewApplication", ds[0].Reference);
					}
				}
				else
				{
					ds.Select(appRef, true);
				}
				aCtrl.DataSet = ds;
			}
			catch (System.Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}
	}
}

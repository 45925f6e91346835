/*
 * Backs a Save As dialog for pivot table layouts. The PivotTableManager comes from the "PTM"
 * global, the stored layouts fill the list, and a unique default name is proposed. On a confirmed
 * exit the current pivot definition is saved under the typed name, targeting the selected stored
 * layout or an empty reference when none is selected.
 */
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class PivotSaveAsEditorHandler : AlfaExecutable
    {
		private PivotTableManager ptm;
		private AlfaDataSet dsSettings = null;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
			try 
			{
				// A missing PTM global is turned into a translated error rather than failing later
				// in OnExitView.
				ptm = (PivotTableManager)aView.Globals["PTM"];
				if (ptm == null)
					throw new AlfaSolutionException(SolTr.Translate("Invalid context for Save As action"));
				dsSettings = ptm.GetDevExpressUserStoredLayouts();
				IAlfaControl edt = aView.FindControl("NAME");
				if (edt != null)
					edt.Data = ptm.GetUniqueName(SolTr.Translate("New Settings"), dsSettings);
			}
			catch (Exception e) 
			{
                aView.ErrorState.Set(e, AppError.Cancelled);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetSettings(AlfaPresentationDataSet anObject)
		{
			try 
			{
                anObject.HasToolBar = false;
				anObject.DataSet = dsSettings;
			}
			catch (Exception e) 
			{
				anObject.ErrorState.Set(e, AppError.Cancelled);
			}
		}

    
    
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes) return; 
			try 
			{
				string name = "";
				IAlfaControl edt = aView.FindControl("NAME");
				if (edt != null)
					name = edt.Data;
				// A cleared name field falls back to a fresh unique name, so the save always gets
				// a name.
				if (name == "")
					name = ptm.GetUniqueName(SolTr.Translate("New Settings"), dsSettings);
				// Stays empty when no stored layout is selected; only the first selected row
				// counts.
				AlfaReference aSettingsRef = AlfaReference.Empty;
				for (int i = 0; i < dsSettings.Count; i++)
				{
					if (dsSettings[i].IsSelected)
					{
						aSettingsRef = dsSettings[i].Reference;
						break;
					}
				}
				ptm.SaveCurrentPivotTableDef(aSettingsRef, name);
			}
			catch (Exception e) 
			{
                aView.ErrorState.Set(e, AppError.Cancelled);
			}
		}
	}
}

/*
 * Edits an object's version links. It fills the previous and next version lists with other objects
 * of the same class that share its ICTObject, and fills the object-state list. For Application
 * objects it adjusts controls depending on whether the object is a variant, and on a confirmed
 * exit it rejects identical previous and next versions. OnEnterView fills the two fields, while
 * OnGetVersions reads ICTObject again into a local variable of the same name.
 */
namespace ITPlanSolution {
using System;
using QuanoLix;
using PrideRen;
using AlfaCore;
[AlfaClass("EditorHandler")]
public class APP_NextPrevEditorHandler : AlfaExecutable
{
	AlfaReference ictObject = AlfaReference.Empty;
	AlfaRefArray appRefs = new AlfaRefArray();

	public APP_NextPrevEditorHandler()
    { }

	[AlfaMethod("EditorHandler", "OnEnterView")]
	public void OnEnterView(IAlfaView aView)
    {
        try
        {
			AlfaClass instClass = Cntx.FindClassById(aView.BaseReference.ClassId);
			ictObject = Cntx.GetRefValue(aView.BaseReference, "ICTObject");
			// The list of objects is loaded only when an ICTObject is set; otherwise appRefs stays
			// empty.
			if (!ictObject.IsEmpty) {
				appRefs = ICTObjectManager.GetObjects(Cntx, ictObject);
				appRefs.RemoveIfClass(instClass.Id, false);
			}
			// Only Application objects are affected: variants get both version lists disabled, and
			// other applications get the comments control hidden.
			if (instClass.Name.Equals("Application")) {
				if (ApplicationManager.IsVariant(Cntx, aView.BaseReference)) {
					// variants cannot have previous versions
					IAlfaControl ctlPrevious = aView.FindControl("cmbPrevious");
					if (ctlPrevious != null) {
						ctlPrevious.Enabled = false;
					}
					// variants cannot have next versions
					IAlfaControl ctlNext = aView.FindControl("cmbNext");
					if (ctlNext != null) {
						ctlNext.Enabled = false;
					}
				}
				else {
					// hide comments for applications that are not variants
					IAlfaControl ctlComments = aView.FindControl("statComments");
					if (ctlComments != null) {
						ctlComments.Visible = false;
					}
				}
			}
        }
        catch (Exception E)
        {
            aView.ErrorState.Set(E, AppError.Error);
        }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
	public void OnGetVersions(IAlfaView aView, IAlfaControl aCtrl)
    {
        try
        {
			AlfaClass instClass = Cntx.FindClassById(aView.BaseReference.ClassId);
			AlfaReference ictObject = Cntx.GetRefValue(aView.BaseReference, "ICTObject");
			// Without an ICTObject the control's data set is left untouched.
			if (ictObject.IsEmpty) {
				return;
			}

			AlfaSql sql = new AlfaSql(instClass.Name, "StartDate,EndDate,Name,Version", "EndDate,Version");
			// The query excludes the base object itself and keeps objects of its class linked to
			// the same ICTObject, ordered by EndDate and then Version.
			sql.Where = "(AND REFSTR NOT LIKE '" + aView.BaseReference + "' ICTObject CONTAINS '" + ictObject + "')";

			AlfaDataSet ds = Cntx.GetDataSet(sql);
			int nameIdx = ds.GetColIndex("Name");
			// The Name cell is rewritten as start date, a dash, end date, then name and version. A
			// date equal to DateTime.MinValue counts as unset and is shown as xx.xx.xxxx.
			for (int i = 0; i < ds.Count; i++) {
				string strVersion = "";
				DateTime sDate = ds.GetDate(i, "StartDate");
				if (sDate != DateTime.MinValue) {
					strVersion = strVersion + sDate.ToShortDateString() + " - ";
				}
				else
					strVersion += "xx.xx.xxxx - ";

				DateTime eDate = ds.GetDate(i, "EndDate");
				if (eDate != DateTime.MinValue) {
					strVersion = strVersion + eDate.ToShortDateString();
				}
				else
					strVersion += "xx.xx.xxxx";

				strVersion = strVersion + " " + ds.GetCombinedString(i, "Name,Version", " ", true);
				ds[i][nameIdx].Set(new AlfaStrValue(strVersion));
			}

			// The date and version columns are dropped once they have been folded into Name, and a
			// row is inserted ahead of the versions.
			ds.RemoveColumns("StartDate,EndDate,Version");
			ds.InsertRow(0);
			
			// position the value
			ictObject = Cntx.GetRefValue(aView.BaseReference, aCtrl.PropertyName);
			if (!ictObject.IsEmpty) {
				ds.Select(ictObject, true);
			}
			aCtrl.DataSet = ds;
        }
        catch (Exception E)
        {
            aView.ErrorState.Set(E, AppError.Error);
        }
    }

    [AlfaMethod("EditorHandler", "OnGetControlData")]
	public void OnGetObjectStates(IAlfaView aView, IAlfaControl aCtrl)
    {
        try
        {
			// object states
			AlfaStrArray names = ObjectStateManager.GetStateNames(Cntx);
			// State names become a string data set, which is translated, and the base object's
			// current ObjectState is selected.
			AlfaDataSet ds = Cntx.CreateStringDataSet(names, false, false, false);
			CommonUtil.TranslateMMDataSet(ds);
			string value = Cntx.GetStrValue(aView.BaseReference, "ObjectState", false);
            ds.Select(value, true);

            aCtrl.DataSet = ds;
        }
        catch (Exception E)
        {
            aView.ErrorState.Set(E, AppError.Error);
        }
    }

	[AlfaMethod("EditorHandler", "OnExitView")]
	public void OnExitView(IAlfaView aView, bool bRes)
	{
        if (!bRes) {
			return;
		}

		try {
			AlfaReference prevVers = Cntx.GetRefValue(aView.BaseReference, "PreviousVersion");
			AlfaReference nextVers = Cntx.GetRefValue(aView.BaseReference, "NextVersion");

			// Only a non-empty reference used for both links is rejected; two empty links pass.
			// The error is recorded on the view's error state.
			if (!prevVers.IsEmpty && prevVers.Equals(nextVers)) {
				throw new AlfaSolutionException(SolTr.Translate("A previous version and next version cannot be identical."));
			}
        }
		catch (Exception E) {
			aView.ErrorState.Set(E, AppError.Error);
		}
	}

}
}

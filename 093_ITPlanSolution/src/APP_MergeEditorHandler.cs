/*
 * Runs a merge dialog. Items related to the object named by the view global MergeWithObject are
 * listed, and if the user confirms they are moved onto the view's base object. OnEnterView loads
 * each list into a field and disables rows whose counterpart the base object already has. The
 * OnGetPresentationData handlers hand those fields to the view, the button handlers select or
 * unselect rows, and OnExitView moves whatever is still selected. The fields are the only state
 * the handlers share, so they stay null until OnEnterView fills them. dsBS and dsVariants are
 * filled only when the base object's class is Application.
 */
namespace ITPlanSolution {
using System;
using System.Collections;
using System.Drawing;
using QuanoLix;
using PrideRen;
using AlfaCore;

[AlfaClass("EditorHandler")]
public class APP_MergeEditorHandler : AlfaExecutable
{
	/// <summary>
	/// The object the view is editing; it receives everything that is moved.
	/// </summary>
	protected AlfaInstance baseInst;
	/// <summary>
	/// The object being merged in, resolved from MergeWithObject; OnExitView does nothing while
	/// this is null.
	/// </summary>
	protected AlfaInstance fromInst;
	/// <summary>
	/// Each data set holds one list shown to the user; a row whose reference was cleared to Empty
	/// marks an item the base object already has.
	/// </summary>
	protected AlfaDataSet dsIF;
	protected AlfaDataSet dsBS;
	protected AlfaDataSet dsBServ;
	protected AlfaDataSet dsComp;
	protected AlfaDataSet dsData;
	protected AlfaDataSet dsVariants;
	protected AlfaDataSet dsProps;

	public APP_MergeEditorHandler()
    { }

	[AlfaMethod("EditorHandler", "OnEnterView")]
	public virtual void OnEnterView(IAlfaView aView)
    {
		// Any exception, including the two thrown below, is recorded on the view's error state
		// rather than propagated, and the lists not yet built stay null.
		try
		{
			AlfaReference fromRef = (AlfaReference)aView.Globals["MergeWithObject"];
			if (fromRef == null) {
				throw new AlfaSolutionException(SolTr.Translate("Cannot find the global variable MergeWithObject."));
			}

			fromInst = Cntx.GetInstanceForUpdate(fromRef);
			if (fromInst == null) {
				throw new AlfaSolutionException(SolTr.Translate("The object has not been found."));
			}
			baseInst = Cntx.GetInstanceForUpdate(aView.BaseReference);

			// get a list of related information flows
			dsIF = ApplicationManager.GetConnectionsDataSet(Cntx, new AlfaRefArray(fromInst.Reference));
			dsIF.Info = new AlfaDataSetInfo();
			dsIF.Info.CreateColInfo(SolTr.Translate("Name"), dsIF.Columns.IndexOf("Name"), 70, true);
			dsIF.Info.CreateColInfo(SolTr.Translate("Object State"), dsIF.Columns.IndexOf("ObjectState"), 10, true);
			dsIF.Info.CreateColInfo(SolTr.Translate("Start Date"), dsIF.Columns.IndexOf("StartDate"), 10, true);
			dsIF.Info.CreateColInfo(SolTr.Translate("End Date"), dsIF.Columns.IndexOf("EndDate"), 10, true);

			AlfaReference fromOwner, toOwner;
			// Each end owned by the merged object is replaced by the base object, so the check
			// asks whether the base would already have this flow after the merge; a flow X to
			// fromInst is tested as X to baseInst.
			for (int idx = 0; idx < dsIF.Count; idx++) {
				fromOwner = dsIF.GetReference(idx, "FromOwner");
				toOwner = dsIF.GetReference(idx, "ToOwner");

				if (fromOwner.Equals(fromInst.Reference)) {
					fromOwner = baseInst.Reference;
				}
				if (toOwner.Equals(fromInst.Reference)) {
					toOwner = baseInst.Reference;
				}

				// check whether an information flow with the same properties already exists in the base object
				if (InformationFlowManager.InformationFlowExists(Cntx, fromOwner, toOwner)) {
					// Clearing the reference is what marks the row as taken: SelectDataSet skips
					// rows with an empty reference, and the row is also greyed out and made
					// unselectable.
					dsIF[idx].Reference = AlfaReference.Empty;
					dsIF[idx].RowInfo = new AlfaDataSetRowInfo(Color.DarkGray);
					dsIF[idx].IsSelectable = false;
				}
			}

			// Business support is gathered only for Application base objects; otherwise dsBS stays
			// null, which OnGlobalSelect and OnExitView check for.
			if (baseInst.Class.Name == "Application") {
				// get a list of related business support
				dsBS = BusinessSupportManager.GetObjectBusinessSupportDataSet(Cntx, fromRef);
				for (int idx = 0; idx < dsBS.Count; idx++) {
					AlfaReference xRef = dsBS.GetReference(idx, "XObject");
					AlfaReference yRef = dsBS.GetReference(idx, "YObject");
					DateTime sDate = dsBS.GetDate(idx, "StartDate");
					DateTime eDate = dsBS.GetDate(idx, "EndDate");
					// The Aspect column is read as a comma-separated list of references.
					AlfaRefArray aspects = new AlfaRefArray(dsBS.GetString(idx, "Aspect"), ',');

					if (BusinessSupportManager.BusinessSupportExists(Cntx, "BusinessSupport", AlfaReference.Empty, baseInst.Reference, xRef, yRef, sDate, eDate, aspects)) {
						dsBS[idx].Reference = AlfaReference.Empty;
						dsBS[idx].RowInfo = new AlfaDataSetRowInfo(Color.DarkGray);
						dsBS[idx].IsSelectable = false;
					}
				}
				// The sort keys are set to every column of the data set before sorting.
				dsBS.SortColumns.Set(dsBS.Columns);
				dsBS.Sort();
			}

			// mark the services of the merged object that the base object already has
			dsBServ = BusinessServiceManager.GetObjectServices(Cntx, baseInst.Reference);
			// The first query is used only to collect the base object's Function references;
			// dsBServ is then reloaded with the merged object's services, and a row is disabled
			// when its Function already belongs to the base.
			AlfaRefArray baseServicesRefArr = dsBServ.GetColumnRefArray("Function");

			dsBServ = BusinessServiceManager.GetObjectServices(Cntx, fromInst.Reference);
			for (int idx = 0; idx < dsBServ.Count; idx++) {
				AlfaReference serviceRef = dsBServ.GetReference(idx, "Function");
				if (baseServicesRefArr.Contains(serviceRef)) {
					dsBServ[idx].Reference = AlfaReference.Empty;
					dsBServ[idx].RowInfo = new AlfaDataSetRowInfo(Color.DarkGray);
					dsBServ[idx].IsSelectable = false;
				}
			}

			dsBServ.Info = new AlfaDataSetInfo();
			dsBServ.Info.CreateColInfo(SolTr.Translate("Name"), dsBServ.Columns.IndexOf("Name"), 100, true);
			
			// get a list of local components
			dsComp = ApplicationManager.GetLocalComponentsDataSet(Cntx, fromInst.Reference);
			AlfaDataSet selfSet = ApplicationManager.GetLocalComponentsDataSet(Cntx, baseInst.Reference);

			// A merged local component counts as present when a base component has the same
			// non-empty Component reference, or, if its Component is empty, the same Name; Tier
			// and Layer must match in both cases. For example, an unlinked component named DB on
			// tier T and layer L matches a base row DB, T, L. The break stops at the first match.
			for (int i = 0; i < dsComp.Count; i++) {
				string fName = dsComp.GetString(i, "Name");
				AlfaReference fExtCmpRef = dsComp.GetReference(i, "Component");
				AlfaReference fTierRef = dsComp.GetReference(i, "Tier");
				AlfaReference fLayerRef = dsComp.GetReference(i, "Layer");

				for (int j = 0; j < selfSet.Count; j++) {
					string sName = selfSet.GetString(j, "Name");
					AlfaReference selfExtCmpRef = selfSet.GetReference(j, "Component");
					AlfaReference selfTierRef = selfSet.GetReference(j, "Tier");
					AlfaReference selfLayerRef = selfSet.GetReference(j, "Layer");

					if ((!fExtCmpRef.IsEmpty && fExtCmpRef.Equals(selfExtCmpRef) && fTierRef.Equals(selfTierRef) && fLayerRef.Equals(selfLayerRef))
						|| fExtCmpRef.IsEmpty && fName == sName && fTierRef.Equals(selfTierRef) && fLayerRef.Equals(selfLayerRef)) {
						dsComp[i].Reference = AlfaReference.Empty;
						dsComp[i].RowInfo = new AlfaDataSetRowInfo(Color.DarkGray);
						dsComp[i].IsSelectable = false;
						break;
					}
				}
			}

            // get a list of data objects
            AlfaSql sql = new AlfaSql("BusinessData", "BusinessData.Name,BusinessData.Version", "BusinessData.Name,BusinessData.Version");
			// Both queries list BusinessData rows joined to their BusinessDataUsage entries for
			// one object, ordered by name and version.
			sql.Join = "INNERJOIN BusinessDataUsage AS BDU ON BDU.Data = BusinessData.REFSTR";
			sql.Where = string.Format("BDU.Object = '{0}'", fromInst.Reference);
			dsData = Cntx.GetDataSet(sql);

			sql = new AlfaSql("BusinessData", "BusinessData.Name,BusinessData.Version", "BusinessData.Name,BusinessData.Version");
			sql.Join = "INNERJOIN BusinessDataUsage AS BDU ON BDU.Data = BusinessData.REFSTR";
			sql.Where = string.Format("BDU.Object = '{0}'", baseInst.Reference);
			selfSet = Cntx.GetDataSet(sql);

			for (int i = 0; i < dsData.Count; i++) {
				// A data row is disabled when its reference also appears among the base object's
				// data rows.
				if (selfSet.Rows.IndexOf(dsData[i].Reference) != -1) {
					dsData[i].Reference = AlfaReference.Empty;
					dsData[i].RowInfo = new AlfaDataSetRowInfo(Color.DarkGray);
					dsData[i].IsSelectable = false;
				}
			}
									
			// get a list of variants, if the base object is an application
			if (baseInst.Class.Name == "Application") {
				AlfaRefArray variants = ApplicationManager.GetVariants(Cntx, fromInst.Reference);
				dsVariants = Cntx.GetDataSet(variants, "Name,Version", "Name,Version");
			}

			// Reads fromInst and baseInst, so it must run after both are loaded.
			CreatePropertiesDataSet();
        }
		catch (Exception E) {
			aView.ErrorState.Set(E, AppError.Error);
		}
	}

	[AlfaMethod("EditorHandler", "OnGetPresentationData")]
	public virtual void OnGetInformationFlows(AlfaPresentationDataSet anObject)
    {
		try
		{
			// Each OnGetPresentationData handler only hands over its field; an error is shown both
			// in the error state and in the caption bar.
			anObject.DataSet = dsIF;
        }
		catch (Exception E) {
			anObject.ErrorState.Set(E, AppError.Error);
			anObject.CaptionBarString = E.Message;
		}
	}

	[AlfaMethod("EditorHandler", "OnGetPresentationData")]
	public virtual void OnGetBusinessSupport(AlfaPresentationDataSet anObject)
    {
		try
		{
			anObject.DataSet = dsBS;
        }
		catch (Exception E) {
			anObject.ErrorState.Set(E, AppError.Error);
			anObject.CaptionBarString = E.Message;
		}
	}

	[AlfaMethod("EditorHandler", "OnGetPresentationData")]
	public virtual void OnGetBusinessServices(AlfaPresentationDataSet anObject)
    {
		try
		{
			anObject.DataSet = dsBServ;
        }
		catch (Exception E) {
			anObject.ErrorState.Set(E, AppError.Error);
			anObject.CaptionBarString = E.Message;
		}
	}

	[AlfaMethod("EditorHandler", "OnGetPresentationData")]
	public virtual void OnGetComponents(AlfaPresentationDataSet anObject)
    {
		try
		{
			anObject.DataSet = dsComp;
        }
		catch(Exception E) {
			anObject.ErrorState.Set(E, AppError.Error);
			anObject.CaptionBarString = E.Message;
		}
	}

	[AlfaMethod("EditorHandler", "OnGetPresentationData")]
	public virtual void OnGetData(AlfaPresentationDataSet anObject)
    {
		try
		{
			anObject.DataSet = dsData;
        }
		catch (Exception E) {
			anObject.ErrorState.Set(E, AppError.Error);
			anObject.CaptionBarString = E.Message;
		}
	}

	[AlfaMethod("EditorHandler", "OnGetPresentationData")]
	public virtual void OnGetVariants(AlfaPresentationDataSet anObject)
    {
		try {
			anObject.DataSet = dsVariants;
        }
		catch (Exception E) {
			anObject.ErrorState.Set(E, AppError.Error);
			anObject.CaptionBarString = E.Message;
		}
	}

	[AlfaMethod("EditorHandler", "OnGetPresentationData")]
	public virtual void OnGetProperties(AlfaPresentationDataSet anObject)
    {
		try {
			anObject.DataSet = dsProps;
        }
		catch (Exception E) {
			anObject.ErrorState.Set(E, AppError.Error);
			anObject.CaptionBarString = E.Message;
		}
	}

	/// <summary>
	/// Any Parameters value other than Unselect selects. Rows with an empty reference are skipped,
	/// so items the base already has are never selected and never moved.
	/// </summary>
	protected virtual void SelectDataSet(AlfaDataSet ds, IAlfaControl aBtn)
    {
		bool bSelect =  true;
		if (aBtn.Parameters == "Unselect") {
			bSelect =  false;
		}
		for (int i = 0; i < ds.Count; i++) {
			if (!ds[i].Reference.IsEmpty) {
				ds.Select(i, bSelect);
			}
		}
	}

	/// <summary>
	/// Covers every list that was built, skipping the null ones, then clears the runtime settings
	/// of all controls in the view.
	/// </summary>
	[AlfaMethod("EditorHandler", "OnButtonClick")]
	public virtual void OnGlobalSelect(IAlfaView aView, IAlfaControl aBtn)
    {
		try {
			if (dsIF != null) {
				SelectDataSet(dsIF, aBtn);
			}
			if (dsBS != null) {
				SelectDataSet(dsBS, aBtn);
			}
			if (dsComp != null) {
				SelectDataSet(dsComp, aBtn);
			}
			if (dsBServ != null) {
				SelectDataSet(dsBServ, aBtn);
			}
			if (dsData != null) {
				SelectDataSet(dsData, aBtn);
			}
			if (dsVariants != null) {
				SelectDataSet(dsVariants, aBtn);
			}

			ClearRunTimeSettings(aView);
        }
		catch (Exception E) {
			aView.ErrorState.Set(E, AppError.Error);
		}
	}

	[AlfaMethod("EditorHandler", "OnButtonClick")]
	public virtual void OnSelectAllInformationFlows(IAlfaView aView, IAlfaControl aBtn)
    {
		try
		{
			SelectDataSet(dsIF, aBtn);
			// Unlike OnGlobalSelect, only the control bound to this list has its runtime settings
			// cleared.
			AlfaControl CTRL = (AlfaControl)aView.FindControl("dsInformationFlows");
			if (CTRL != null) {
				CTRL.ClearCoreRunTimeSettings();
			}
        }
		catch (Exception E) {
			aView.ErrorState.Set(E, AppError.Error);
		}
	}

	[AlfaMethod("EditorHandler", "OnButtonClick")]
	public virtual void OnSelectAllBusinessSupport(IAlfaView aView, IAlfaControl aBtn)
    {
		try {
			SelectDataSet(dsBS, aBtn);
			AlfaControl CTRL = (AlfaControl)aView.FindControl("dsBusinessSupport");
			if (CTRL != null) {
				CTRL.ClearCoreRunTimeSettings();
			}
        }
		catch (Exception E) {
			aView.ErrorState.Set(E, AppError.Error);
		}
	}

	[AlfaMethod("EditorHandler", "OnButtonClick")]
	public virtual void OnSelectAllBusinessServices(IAlfaView aView, IAlfaControl aBtn)
    {
		try {
			SelectDataSet(dsBServ, aBtn);
			AlfaControl CTRL = (AlfaControl)aView.FindControl("dsBusinessServices");
			if (CTRL != null) {
				CTRL.ClearCoreRunTimeSettings();
			}
        }
		catch (Exception E) {
			aView.ErrorState.Set(E, AppError.Error);
		}
	}

	[AlfaMethod("EditorHandler", "OnButtonClick")]
	public virtual void OnSelectAllComponents(IAlfaView aView, IAlfaControl aBtn)
    {
		try
		{
			SelectDataSet(dsComp, aBtn);
			AlfaControl CTRL = (AlfaControl)aView.FindControl("dsComponents");
			if (CTRL != null) {
				CTRL.ClearCoreRunTimeSettings();
			}
        }
		catch (Exception E) {
			aView.ErrorState.Set(E, AppError.Error);
		}
	}

	[AlfaMethod("EditorHandler", "OnButtonClick")]
	public virtual void OnSelectAllData(IAlfaView aView, IAlfaControl aBtn)
    {
		try
		{
			SelectDataSet(dsData, aBtn);
			AlfaControl CTRL = (AlfaControl)aView.FindControl("dsData");
			if (CTRL != null) {
				CTRL.ClearCoreRunTimeSettings();
			}
        }
		catch (Exception E) {
			aView.ErrorState.Set(E, AppError.Error);
		}
	}

	[AlfaMethod("EditorHandler", "OnButtonClick")]
	public virtual void OnSelectAllVariants(IAlfaView aView, IAlfaControl aBtn)
    {
		try {
			SelectDataSet(dsVariants, aBtn);
			AlfaControl CTRL = (AlfaControl)aView.FindControl("dsVariants");
			if (CTRL != null) {
				CTRL.ClearCoreRunTimeSettings();
			}
        }
		catch (Exception E) {
			aView.ErrorState.Set(E, AppError.Error);
		}
	}

	[AlfaMethod("EditorHandler", "OnExitView")]
	public virtual void OnExitView(IAlfaView aView, bool bRes)
    {
		// Nothing is moved unless the view was closed with bRes true.
		if (!bRes) {
			return;
		}

		try {
			if (fromInst == null) {
				return;
			}

			// Maps each moved component's reference to itself and is passed to the flow and
			// service moves. Components are therefore moved first, so the map is complete before
			// those calls use it.
			Hashtable selfCmpMap = new Hashtable();
			AlfaRefArray dataIDs;

			// move selected local components
			for (int i = 0; i < dsComp.Count; i++) {
				if (dsComp[i].IsSelected) {
					AlfaInstance extCompInst = Cntx.GetInstanceForUpdate(dsComp[i].Reference);
					// move local component
					ApplicationManager.MoveLocalComponent(Cntx, fromInst, baseInst, extCompInst);
					selfCmpMap[extCompInst.Reference] = extCompInst.Reference;
				}
			}

			// move selected information flows
			for (int idx = 0; idx < dsIF.Count; idx++) {
				if (dsIF[idx].IsSelected) {
					AlfaInstance ifInst = Cntx.GetInstanceForUpdate(dsIF[idx].Reference);

					ApplicationManager.MoveInformationFlow(Cntx, fromInst, baseInst, ifInst, selfCmpMap);
				}
			}

			// move business support related with the App
			if (dsBS != null) {
				for (int idx = 0; idx < dsBS.Count; idx++) {
					if (dsBS[idx].IsSelected) {
						AlfaInstance bsInst = Cntx.GetInstanceForUpdate(dsBS[idx].Reference);

						ApplicationManager.MoveBusinessSupport(Cntx, fromInst, baseInst, bsInst);
					}
				}
			}

			// move selected business services
			for (int idx = 0; idx < dsBServ.Count; idx++) {
				if (dsBServ[idx].IsSelected) {
					AlfaInstance serviceInst = Cntx.GetInstanceForUpdate(dsBServ[idx].Reference);
					ApplicationManager.MoveBusinessService(Cntx, fromInst, baseInst, serviceInst, selfCmpMap);
				}
			}


			// Selected data items are gathered and moved in a single call, which is skipped when
			// none are selected.
			dataIDs = new AlfaRefArray();
			for (int i = 0; i < dsData.Count; i++) {
				if (dsData[i].IsSelected) {
					dataIDs.Adjoin(dsData[i].Reference);
				}
			}

			if (dataIDs.Count > 0) {
				ApplicationManager.MoveBusinessData(Cntx, fromInst, baseInst, dataIDs);
			}
						

			// move variants related with the App
			if (dsVariants != null) {
				for (int idx = 0; idx < dsVariants.Count; idx++) {
					if (dsVariants[idx].IsSelected) {
						AlfaInstance diagInst = Cntx.GetInstanceForUpdate(dsVariants[idx].Reference);

						ApplicationManager.MoveVariant(Cntx, fromInst, baseInst, diagInst);
					}
				}
			}

			// attachments
			if (aView.GetControlValue("cbxAttachments", true).ToUpperInvariant() == "TRUE") {
				// get list of attachments
				AlfaRefArray attachments = Cntx.GetRefArrayValue(fromInst, "Documents");
				for (int i = 0; i < attachments.Count; i++) {
					Cntx.AddRelation(baseInst.Reference, "Documents", attachments[i]);
					Cntx.RemoveRelation(fromInst.Reference, "Documents", attachments[i]);
				}
				
				AlfaUpdateSql sqlUpdate = new AlfaUpdateSql("ALFA_URI");
                sqlUpdate.Where = "OBJECT = '" + fromInst.Reference + "'";
                sqlUpdate.Update = "OBJECT = '" + baseInst.Reference + "'";
                Cntx.ModelSource.ExecuteCommandSql(sqlUpdate);
			}
			
			// roles
			if (aView.GetControlValue("cbxRoles", true).ToUpperInvariant() == "TRUE") {
				// Role rows whose Object contains the merged reference get their Object set to the
				// base reference.
				AlfaUpdateSql sqlUpdate = new AlfaUpdateSql("Role");
                sqlUpdate.Where = "Object CONTAINS '" + fromInst.Reference + "'";
                sqlUpdate.Update = "Object = '" + baseInst.Reference + "'";
                Cntx.ModelSource.ExecuteCommandSql(sqlUpdate);
			}

			// plan for change
			ProjectManager.MergeProjectArch(Cntx, baseInst.Reference, new AlfaRefArray(fromInst.Reference));
			DemandManager.MergeDemandArch(Cntx, baseInst.Reference, new AlfaRefArray(fromInst.Reference));
        }
		catch(Exception E) {
			aView.ErrorState.Set(E, AppError.Error);
		}
	}

	/// <summary>
	/// Builds a comparison table with one row for each global property of the merged object's class
	/// that is simple, non-static, persistent and visible. ATTR holds the property name with its
	/// translated caption, FROM and TO hold the two objects' values as text, and COPY starts as
	/// true.
	/// </summary>
	protected void CreatePropertiesDataSet()
    {
		dsProps = Cntx.CreateDataSet();
		dsProps.AddColumn("ATTR", AlfaValueType.String, true);
		dsProps.AddColumn("FROM", AlfaValueType.String, false);
		dsProps.AddColumn("TO", AlfaValueType.String, false);
		dsProps.AddColumn("COPY", AlfaValueType.Boolean, false);

		for (int iIdx = 0; iIdx < fromInst.Class.GlobalProperties.Count; iIdx++) {
			AlfaProperty curAlfaProperty = (AlfaProperty)fromInst.Class.GlobalProperties[iIdx];
			if (curAlfaProperty.IsSimple() && !curAlfaProperty.IsStatic && curAlfaProperty.IsPersistent && curAlfaProperty.IsVisible) {
				dsProps.AddEmptyRow();
				AlfaStrValue atrValue = new AlfaStrValue(curAlfaProperty.Name);
				atrValue.PutTranslation(Cntx.GetPropertyCaption(fromInst.Class, curAlfaProperty, true), Cntx.ModelSource.DataCulture);
				dsProps.PutValue(dsProps.Count - 1, "ATTR", atrValue);
				// Both values are read by the same position iIdx in the merged object's class
				// property list.
				dsProps.PutValue(dsProps.Count - 1, "FROM", fromInst.GetValue(iIdx).ToString());
				dsProps.PutValue(dsProps.Count - 1, "TO", baseInst.GetValue(iIdx).ToString());
				dsProps.PutValue(dsProps.Count - 1, "COPY", true);
			}
		}
	}

	/// <summary>
	/// Casts the view to AlfaView to reach every control and clears each control's runtime
	/// settings.
	/// </summary>
	protected void ClearRunTimeSettings(IAlfaView aView) {
		AlfaControlArray ctrls = ((AlfaView)aView).GetAllControls();
		for (int idx = 0; idx < ctrls.Count; idx++) {
			((AlfaControl)ctrls[idx]).ClearCoreRunTimeSettings();
		}
	}

}
}

/*
 * Drives the editor for an information flow. OnEnterView loads the flow's interface object and
 * preselects the existing target service and its operations. It also stores the source and target
 * interfaces' technical services and operations in view context under the keys "<Type>TS" and
 * "<Type>TOP". The control-data handlers build the selection lists, and the dsServices and
 * dsOperations fields carry earlier selections from one list rebuild to the next. The button
 * handlers write interface and technical service changes at once. OnExitView reconciles the
 * TargetService instance, syncs the technical relations and rewrites InterfaceSystem predecessors
 * and successors. Every other handler dereferences ifObject, so OnEnterView must run first.
 */
using System;
using System.Collections.Generic;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClassAttribute("EditorHandler")]
  public class IF_EditorHandler :ArtifactEditorHandler
  {
		/// <summary>
		/// Service list whose selection holds the chosen target service; OnEnterView seeds it from
		/// the existing service with all rows selected, OnGetTargetService replaces it on every
		/// rebuild, and OnExitView uses only its first selected row.
		/// </summary>
		protected AlfaDataSet dsServices;
		/// <summary>
		/// Operation list for the chosen service; it is set to null whenever no service or no
		/// operations are available, and OnExitView then links no operations.
		/// </summary>
		protected AlfaDataSet dsOperations;
		/// <summary>
		/// Set in OnEnterView; its From and To values are the ones UpdateISystemRelations compares
		/// with the current links on exit.
		/// </summary>
		protected InformationFlowObject ifObject;

    public IF_EditorHandler()
    {
    }

		[AlfaMethodAttribute("EditorHandler", "OnEnterView")]
		public override void OnEnterView(IAlfaView aView)
		{
			base.OnEnterView(aView);
			if (aView.ErrorState.IsError)
				return;

			try
			{
				// initialize info, required for interface handling

				ifObject = InformationFlowManager.GetIFObject(Cntx, aView.BaseReference);
				// Owner info is filled in when either owner is missing, not only when both are.
				if (ifObject.FromOwner.IsEmpty || ifObject.ToOwner.IsEmpty)
				{
					InformationFlowManager.SetOwnerInfo(Cntx, ifObject);
				}

				// initialize values of service definition and operations control

				AlfaReference srvRef = Cntx.GetRefValue(aView.BaseReference, "TargetService");
				if (!srvRef.IsEmpty)
				{
					AlfaReference apiRef = Cntx.GetRefValue(srvRef, "Service");
					if (!apiRef.IsEmpty)
					{
						// The TargetService instance points at one Service, so this dataset has a
						// single row and SelectAll marks it as the preselected service.
						dsServices = Cntx.GetDataSet(apiRef, "Name", "Name");
						dsServices.SelectAll(true);
					
						// Operations come from the TargetService instance itself, so only those
						// already linked are offered and preselected here.
						AlfaRefArray ops = Cntx.GetRefArrayValue(srvRef, "Operations");
						if (ops.Count > 0)
						{
							dsOperations = Cntx.GetDataSet(ops, "Name", "Name");
							dsOperations.SelectAll(true);
						}
					}
				}

        // prepare technical services of from/to systems

        InitInterfaceObjectInfo((AlfaView)aView, ifObject.Source);
        InitInterfaceObjectInfo((AlfaView)aView, ifObject.Target);
      }
      catch (Exception exc)
			{
				aView.ErrorState.Set(exc, AppError.Exception);
			}
		}

    [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
    public void OnGetFromObjects(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // Cleared first so that an empty owner or an exception leaves the control without a list.
        aCtrl.DataSet = null;

        AlfaReference fromRef = Cntx.GetRefValue(aView.BaseReference, "FromOwner");
        if (!fromRef.IsEmpty)
        {
          AlfaRefArray comps = ApplicationManager.GetLocalComponents(Cntx, fromRef);

          Dictionary<AlfaReference, string> types = GetComponentTypes(comps);
          // The owner is inserted after GetComponentTypes runs, so it gets no type entry. It goes
          // at index 0 so that its row can be taken off ds[0] below.
          comps.Insert(0, fromRef);

          AlfaDataSet ds = Cntx.GetDataSet(comps, "Name,Version", "");
          AlfaDataSetRow ownerRow = ds[0];
          // The owner row is taken out before formatting and sorting so it gets no prefix and
          // stays on top. Example: owner "CRM" with a component "Api" of type "X" lists as "CRM"
          // then " - Api (X)".
          ds.Rows.RemoveAt(0);
          OrganizeComponentDataset(ds, types, " - ");
          ds.Rows.Insert(0, ownerRow);

          AlfaReference curFrom = Cntx.GetRefValue(aView.BaseReference, "From");
          // Preselects the currently linked From object; the list includes the owner itself, so
          // From may be the owner.
          ds.Select(curFrom, true);
          aCtrl.DataSet = ds;
        }
      }
      catch (Exception exc)
      {
        aView.ErrorState.Set(exc, AppError.Exception);
      }
    }

    [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
    public void OnGetToObjects(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        aCtrl.DataSet = null;

        // Same as OnGetFromObjects, but for the ToOwner and To properties.
        AlfaReference toRef = Cntx.GetRefValue(aView.BaseReference, "ToOwner");
        if (!toRef.IsEmpty)
        {
          AlfaRefArray comps = ApplicationManager.GetLocalComponents(Cntx, toRef);

          Dictionary<AlfaReference, string> types = GetComponentTypes(comps);
          comps.Insert(0, toRef);

          AlfaDataSet ds = Cntx.GetDataSet(comps, "Name,Version", "");
          AlfaDataSetRow ownerRow = ds[0];
          ds.Rows.RemoveAt(0);
          OrganizeComponentDataset(ds, types, " - ");
          ds.Rows.Insert(0, ownerRow);

          AlfaReference curTo = Cntx.GetRefValue(aView.BaseReference, "To");
          ds.Select(curTo, true);
          aCtrl.DataSet = ds;
        }
      }
      catch (Exception exc)
      {
        aView.ErrorState.Set(exc, AppError.Exception);
      }
    }

    // generate service list for new interface service object

    [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
    public void OnGetTargetService(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // add api to to-objects

        AlfaReference toRef = Cntx.GetRefValue(aView.BaseReference, "To");
        // The services come from the current To object, so changing To changes the offered list.
        AlfaDataSet dsApi = BusinessServiceManager.GetObjectProvidedServices(Cntx, toRef);

        // clear non-relevant columns (e.g. Service relation)

        for (int i = dsApi.Columns.Count - 1; i >= 0; i--)
        {
          if (dsApi.Columns[i] != "Name")
            dsApi.RemoveColumn(dsApi.Columns[i]);
        }
        // The blank first row stands for "no service"; OnGetTargetServiceOperations and OnExitView
        // treat an empty reference as no selection.
        dsApi.InsertRow(0);

        if (dsServices != null)
        {
          // Reapplies the previous selection by reference, so a choice survives when the list is
          // rebuilt.
          AlfaRefArray sel = dsServices.Selection;
          for (int i = 0; i < sel.Count; i++)
          {
            dsApi.Select(sel[i], true);
          }
        }
        // With nothing selected, the blank row is selected, which means no service.
        if (dsApi.Selection.Count == 0)
          dsApi.Select(0, true);

        // Replaces the field so that the operations handler and OnExitView read this list's
        // selection.
        dsServices = dsApi;
        aCtrl.DataSet = dsServices;
      }
      catch (Exception exc)
      {
        aView.ErrorState.Set(exc, AppError.Exception);
      }
    }

    // generate operation list for new interface service object

    [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
    public void OnGetTargetServiceOperations(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // Each early exit clears dsOperations, so OnExitView then stores no operations for the
        // flow.
        if (dsServices == null)
        {
          dsOperations = null;
          aCtrl.DataSet.Clear();
          return;
        }

        AlfaRefArray selApis = dsServices.Selection;
        // An empty reference at index 0 is the blank "no service" row added in OnGetTargetService.
        if (selApis.Count == 0 || selApis[0].IsEmpty)
        {
          dsOperations = null;
          aCtrl.DataSet.Clear();
          return;
        }

        // Only the first selected service is used.
        AlfaRefArray ops = Cntx.GetRefArrayValue(selApis[0], "Operations");
        if (ops.Count == 0)
        {
          dsOperations = null;
          aCtrl.DataSet.Clear();
          return;
        }

        AlfaDataSet dsOps = Cntx.GetDataSet(ops, "Name", "Name");
        // Operations selected in the previous list are reselected by reference in the new one.
        if (dsOperations != null)
        {
          ops = dsOperations.Selection;
          for (int i = 0; i < ops.Count; i++)
          {
            dsOps.Select(ops[i], true);
          }
        }
        dsOperations = dsOps;
        aCtrl.DataSet = dsOperations;
      }
      catch (Exception exc)
      {
        aView.ErrorState.Set(exc, AppError.Exception);
      }
    }

    [AlfaMethodAttribute("EditorHandler", "OnExitView")]
    public override void OnExitView(IAlfaView aView, bool bRes)
		{
			// A cancelled exit writes nothing.
			if (!bRes)
				return;

			base.OnExitView(aView, bRes);
			if (aView.ErrorState.IsError)
				return;

			try
			{
				AlfaInstance inst = Cntx.GetInstance(aView.BaseReference);
				// Dates and state are checked only when all three controls are on this view.
				if (CommonUtil.IsPropertyControlAvailable(aView, "StartDate") &&
						CommonUtil.IsPropertyControlAvailable(aView, "EndDate") &&
						CommonUtil.IsPropertyControlAvailable(aView, "ObjectState"))
				{
					InformationFlowManager.CheckDatesAndState(Cntx, inst);
				}
				InformationFlowManager.CreateName(Cntx, inst);

        // prepare from-to links

        AlfaReference fromRef = Cntx.GetRefValue(aView.BaseReference, "From");
        AlfaReference toRef = Cntx.GetRefValue(aView.BaseReference, "To");

				// prepare information flow service

				// a. extract selected service

        AlfaDataSet dsApi = BusinessServiceManager.GetObjectProvidedServices(Cntx, toRef);
				AlfaReference selApi = AlfaReference.Empty;
				AlfaRefArray selOps = new AlfaRefArray();

				if (dsServices != null)
				{
					AlfaRefArray sel = dsServices.Selection;
					if (sel.Count > 0)
						selApi = sel[0];
					// A service that the To object no longer provides is dropped, for example
					// after To was changed, and this removes the service link below.
					if (dsApi.Rows.IndexOf(selApi) == -1)
						selApi = AlfaReference.Empty;
				}

				// b. extract selected operations

				if (!selApi.IsEmpty && dsOperations != null)
				{
					selOps = dsOperations.Selection;
					AlfaRefArray ops = Cntx.GetRefArrayValue(selApi, "Operations");
					// Keeps only operations that belong to the chosen service, discarding
					// selections left over from another service.
					selOps = selOps.Intersection(ops);
				}

				// c. determine wether service needs to be created/deleted or updated

				AlfaReference rVccRef = Cntx.GetRefValue(aView.BaseReference, "TargetService");
				// Three cases: no service deletes the TargetService instance, no instance yet
				// creates an IFTargetService, and otherwise the existing instance is updated.
				if (selApi.IsEmpty)
				{
					// remove all service links

					if (!rVccRef.IsEmpty)
					{
						Cntx.RemoveRelation(aView.BaseReference, "TargetService", rVccRef);
						Cntx.DeleteInstance(rVccRef);
					}
				}
				else if (rVccRef.IsEmpty)
				{
					// create initial link

					AlfaInstance vccInst = Cntx.CreateInstance("IFTargetService");
					Cntx.AddRelation(vccInst.Reference, "InformationFlow", aView.BaseReference);
					Cntx.AddRelation(vccInst.Reference, "Service", selApi);
					for (int i = 0; i < selOps.Count; i++)
						Cntx.AddRelation(vccInst.Reference, "Operations", selOps[i]);
				}
				else
				{
					// update service link

					Cntx.AddRelation(rVccRef, "Service", selApi);

					// update operations links

					AlfaRefArray curOps = Cntx.GetRefArrayValue(rVccRef, "Operations");
					// Operation links are diffed in two passes, removing the unselected ones and
					// adding the new ones, so links that stay selected are not touched.
					for (int i = 0; i < curOps.Count; i++)
					{
						if (!selOps.Contains(curOps[i]))
						{
							Cntx.RemoveRelation(rVccRef, "Operations", curOps[i]);
						}
					}
					for (int i = 0; i < selOps.Count; i++)
					{
						if (!curOps.Contains(selOps[i]))
						{
							Cntx.AddRelation(rVccRef, "Operations", selOps[i]);
						}
					}
				}

        // update interface technical service relations

        UpdateInterfaceRelations((AlfaView)aView, ifObject.Source, "Source");
        UpdateInterfaceRelations((AlfaView)aView, ifObject.Target, "Target");

        // update IS object name if required

        UpdateISystemRelations(fromRef, toRef);
      }
			catch (Exception exc)
			{
				aView.ErrorState.Set(exc, AppError.Exception);
			}
		}

		/// <summary>
		/// Maps each component reference to its Type value; components with a null or empty type
		/// are left out, so they get no type suffix.
		/// </summary>
		private Dictionary<AlfaReference, string> GetComponentTypes(AlfaRefArray refs)
		{
			AlfaDataSet ds = Cntx.GetDataSet(refs, "Type", "");
			Dictionary<AlfaReference, string> result = new Dictionary<AlfaReference, string>();
			for (int i = 0; i < ds.Count; i++)
			{
				string type = ds.GetString(i, "Type");
				if (!string.IsNullOrEmpty(type))
					result[ds[i].Reference] = type;
			}
			return result;
		}

		/// <summary>
		/// Rewrites the Name of each row as prefix + name + " (translated type)", doing the same
		/// for the translated datum whether it is a string or an array of values. Example: prefix "
		/// - ", name "Billing" and a translated type "Service" give " - Billing (Service)".
		/// </summary>
		protected void OrganizeComponentDataset(AlfaDataSet ds, Dictionary<AlfaReference, string> types, string aPrefix)
		{
			// prepare list (e.g. expand values by type etc.)

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaStrValue val = ds.GetValue(i, "Name") as AlfaStrValue;
				// Rows with an undefined name are left unchanged but are still sorted.
				if (val == null || val.Defined() == false)
					continue;

				// expand by type

        string typeValue = "";
        if (types.TryGetValue(ds[i].Reference, out typeValue))
        {
          typeValue = Tr.TranslateMM(typeValue);
        }
        else
        {
          // Null, rather than the empty string, is what suppresses the type suffix below.
          typeValue = null;
        }

        string local = aPrefix + val.Datum;
				if (typeValue != null)
					local += " (" + typeValue + ")";
				val.Datum = local;

				if (val.TranslatedDatum != null)
				{
					if (val.TranslatedDatum is string)
					{
						local = aPrefix + val.TranslatedDatum.ToString();
						if (typeValue != null)
							local += " (" + typeValue + ")";
						val.TranslatedDatum = local;
					}
					else
					if (val.TranslatedDatum is AlfaTrValueArray)
					{
						foreach (AlfaTrValue tVal in val.TranslatedDatum as AlfaTrValueArray)
						{
							local = aPrefix + tVal.Datum;
							if (typeValue != null)
								local += " (" + typeValue + ")";
							tVal.Datum = local;
						}
					}
				}
			}

      // resort

      ds.SortColumns.Add("Name");
      ds.SortColumns.Add("Version");
      ds.Sort();
      ds.SortColumns.Clear();
    }
    
    [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
    public void OnGetInterfaces(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // get interface object

        InformationFlowManager.InterfaceObject ifObj = ifObject.Source;
        // Controls whose name starts with "Target" work on the target interface and all others on
        // the source; the same rule is used in each interface handler.
        if (aCtrl.Name.StartsWith("Target"))
        {
          ifObj = ifObject.Target;
        }

        // initialize control values

        AlfaReference owner = AlfaReference.Empty;
        owner = Cntx.GetRefValue(aView.BaseReference, ifObj.OwnerProperty);
        // Components of the owner named by the interface's owner property become the candidates.
        AlfaRefArray comps = ApplicationManager.GetLocalComponents(Cntx, owner);

        Dictionary<AlfaReference, string> types = GetComponentTypes(comps);

        AlfaDataSet ds = Cntx.GetDataSet(comps, "Name,Version", "");
        OrganizeComponentDataset(ds, types, "");

        // The blank first row lets the user choose no component, which OnSubmitInterfaces turns
        // into clearing the interface.
        ds.InsertRow(0);
        AlfaReference curComp = ifObj.Component;
        if (!curComp.IsEmpty)
        {
          ds.Select(curComp, true);
        }
        aCtrl.DataSet = ds;
      }
      catch (Exception exc)
      {
        aView.ErrorState.Set(exc, AppError.Exception);
      }
    }

    [AlfaMethodAttribute("EditorHandler", "OnButtonClick")]
    public void OnSubmitInterfaces(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // get interface object

        InformationFlowManager.InterfaceObject ifObj = ifObject.Source;
        if (aCtrl.Name.StartsWith("Target"))
        {
          ifObj = ifObject.Target;
        }

        // An empty property clears the interface. A changed component is switched and then
        // relinked using ifObj.Component as updated by ChangeInterfaceComponent. An unchanged one
        // needs nothing.
        AlfaReference curRef = Cntx.GetRefValue(aView.BaseReference, ifObj.InterfaceProperty);
        if (curRef.IsEmpty)
        {
          ClearInterfaceObject(aView, ifObj);
        }
        else if (!curRef.Equals(ifObj.Component))
        {
          ifObj.ChangeInterfaceComponent(Cntx, curRef);
          Cntx.AddRelation(aView.BaseReference, ifObj.InterfaceProperty, ifObj.Component);
        }
      }
      catch (Exception exc)
      {
        aView.ErrorState.Set(exc, AppError.Exception);
      }
    }

    // prepare technical services according to relevant component

    [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
    public void OnGetTechnicalServices(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // Cleared first so that with no component, or on an exception, the control shows no list.
        aCtrl.DataSet = null;

        // get interface object

        InformationFlowManager.InterfaceObject ifObj = ifObject.Source;
        if (aCtrl.Name.StartsWith("Target"))
        {
          ifObj = ifObject.Target;
        }
        AlfaReference owner = ifObj.Component;
        if (owner.IsEmpty)
          return;

        // get technical services of interface object

        AlfaRefArray ts = new AlfaRefArray();
        // Stored selections are applied only when an interface instance exists; otherwise the list
        // starts with nothing selected.
        if (!ifObj.Reference.IsEmpty)
        {
          ts = (aView as AlfaView).GetCntxRefArrayValue(ifObj.Type + "TS");
        }

        // load technical service dataset

        if (!owner.IsEmpty)
        {
          ServiceManager srvMgr = new ServiceManager(Cntx);
          AlfaDataSet ds = srvMgr.GetComponentTechnicalServices(owner);
          ds.Select(ts, true);
          aCtrl.DataSet = ds;
        }
      }
      catch (Exception exc)
      {
        aView.ErrorState.Set(exc, AppError.Exception);
      }
    }

    [AlfaMethodAttribute("EditorHandler", "OnButtonClick")]
    public void OnSubmitTechnicalServices(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        // get interface object

        InformationFlowManager.InterfaceObject ifObj = ifObject.Source;
        if (aCtrl.Name.StartsWith("Target"))
        {
          ifObj = ifObject.Target;
        }

        // get selected technical services

        AlfaRefArray tServices = (aView as AlfaView).GetCntxRefArrayValue(ifObj.Type + "TS");

        // get current interface reference

        AlfaReference curRef = Cntx.GetRefValue(aView.BaseReference, ifObj.InterfaceProperty);
        // With no interface instance yet, the current component is passed to
        // ChangeInterfaceComponent before relations are written to ifObj.Reference.
        if (ifObj.Reference.IsEmpty)
        {
          ifObj.ChangeInterfaceComponent(Cntx, curRef);
        }

        AlfaRefArray curServices = Cntx.GetRefArrayValue(ifObj.Reference, "TechnicalServices");
        // Makes the instance's TechnicalServices match the selection, using the current relations
        // as the starting point.
        ArchitecturePlanManager.UpdateRelations(Cntx, ifObj.Reference, curServices, tServices, "TechnicalServices");
      }
      catch (Exception exc)
      {
        aView.ErrorState.Set(exc, AppError.Exception);
      }
    }

    // prepare technical operations of selected service

    [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
    public void OnGetTechnicalServiceOperations(IAlfaView aView, IAlfaControl aCtrl)
    {
      try
      {
        aCtrl.DataSet = null;

        // get interface object

        InformationFlowManager.InterfaceObject ifObj = ifObject.Source;
        if (aCtrl.Name.StartsWith("Target"))
        {
          ifObj = ifObject.Target;
        }

        // With no interface chosen or no interface instance there are no operations to offer.
        if (Cntx.GetRefValue(aView.BaseReference, ifObj.InterfaceProperty).IsEmpty || ifObj.Reference.IsEmpty)
        {
          return;
        }

        // get relevant references

        AlfaRefArray selServices = (aView as AlfaView).GetCntxRefArrayValue(ifObj.Type + "TS");
        AlfaRefArray selTServiceOps = (aView as AlfaView).GetCntxRefArrayValue(ifObj.Type + "TOP");

        // load technical service dataset

        if (selServices.Count > 0)
        {
          ServiceManager srvMgr = new ServiceManager(Cntx);
          AlfaDataSet ds = srvMgr.GetTechnicalOperations(selServices);
          ds.Select(selTServiceOps, true);
          aCtrl.DataSet = ds;
        }
      }
      catch (Exception exc)
      {
        aView.ErrorState.Set(exc, AppError.Exception);
      }
    }

    // update existing interface relations with non-cardinality restricted relations

    private void UpdateInterfaceRelations(AlfaView aView, InformationFlowManager.InterfaceObject anObj, string aType)
    {
      if (anObj.Reference.IsEmpty)
        return;

      AlfaRefArray curServices = Cntx.GetRefArrayValue(anObj.Reference, "TechnicalServices");
      AlfaRefArray tServices = aView.GetCntxRefArrayValue(aType + "TS");
      ArchitecturePlanManager.UpdateRelations(Cntx, anObj.Reference, curServices, tServices, "TechnicalServices");

      curServices = Cntx.GetRefArrayValue(anObj.Reference, "TechnicalOperations");
      tServices = aView.GetCntxRefArrayValue(aType + "TOP");
      ArchitecturePlanManager.UpdateRelations(Cntx, anObj.Reference, curServices, tServices, "TechnicalOperations");
    }

    // initialize required/implemented technical services of associated interface

    private void InitInterfaceObjectInfo(AlfaView aView, InformationFlowManager.InterfaceObject anObj)
    {
      if (!anObj.Reference.IsEmpty)
      {
        // assure modifiable instances if any transaction is active

        if (Cntx.ModelSource.GetActiveTransaction() != null)
        {
          Cntx.GetInstanceForUpdate(anObj.Reference);
        }

        AlfaRefArray tServices = Cntx.GetRefArrayValue(anObj.Reference, "TechnicalServices");
        // The context value is the working copy that the technical-service controls edit and that
        // UpdateInterfaceRelations writes back on exit.
        aView.PutCntxValue(anObj.Type + "TS", new AlfaRefCValue(tServices)); // store element for adding new (inner) relations

        tServices = Cntx.GetRefArrayValue(anObj.Reference, "TechnicalOperations");
        aView.PutCntxValue(anObj.Type + "TOP", new AlfaRefCValue(tServices)); // store element for adding new (inner) relations
      }
    }

    // delete associated interface, set component reference to nil 

    protected void ClearInterfaceObject( IAlfaView aView, InformationFlowManager.InterfaceObject anObj)
    {
      // Each reference is reset to Empty after removal, so later handlers treat this interface as
      // unset.
      if (!anObj.Component.IsEmpty)
      {
        Cntx.RemoveRelation(aView.BaseReference, anObj.InterfaceProperty, anObj.Component);
        anObj.Component = AlfaReference.Empty;
      }
      if (!anObj.Reference.IsEmpty)
      {
        Cntx.DeleteInstance(anObj.Reference);
        anObj.Reference = AlfaReference.Empty;
      }
    }

    // update instance name of interface system objects if from or to system changed

    private void UpdateISystemRelations(AlfaReference fromRef, AlfaReference toRef)
    {
      // update predecessor in all e2e relations

      if (!ifObject.From.Equals(fromRef))
      {
        AlfaUpdateSql updateSql = new AlfaUpdateSql("InterfaceSystem");
        updateSql.Where = "(AND InterfaceType IS NULL InformationFlow = " + ifObject.Reference.ToSqlString() + " Predecessor = " + ifObject.From.ToSqlString() + ")";
        updateSql.Update = "Predecessor = " + fromRef.ToSqlString();
        Cntx.ModelSource.ExecuteCommandSql(updateSql);
      }

      // update successor in all e2e relations

      if (!ifObject.To.Equals(toRef))
      {
        AlfaUpdateSql updateSql = new AlfaUpdateSql("InterfaceSystem");
        updateSql.Where = "(AND InterfaceType IS NULL InformationFlow = " + ifObject.Reference.ToSqlString() + " Successor = " + ifObject.To.ToSqlString() + ")";
        updateSql.Update = "Successor = " + toRef.ToSqlString();
        Cntx.ModelSource.ExecuteCommandSql(updateSql);
      }
    }
  }
}

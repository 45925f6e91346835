/*
 * Drives the IT map views. On entry it fills the view context from the base object's class and
 * from view-wide globals, and on the matrix report it locks some level controls to fixed values.
 * Each OnGetControlData method builds the list for one control, marks the current context value as
 * selected, and often clears or replaces a stored value that is not in the list. Values written on
 * entry with PutCntxValue take priority over the context instance when OnGetAggregateValue,
 * OnGetXLevel and OnGetYLevel run. Most errors go to the view's ErrorState; OnGetSummary drops
 * them silently.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
 [AlfaClass("ViewHandler")]
public class ITMAP_ViewHandler : AlfaExecutable
{
	public ITMAP_ViewHandler() {}
	
	[AlfaMethod("ViewHandler", "OnEnterView")]
	virtual public void OnEnterView( IAlfaView aView)
    {
        try
        {
            // Only MarketProduct and OrgaUnit base objects set YClass; for any other class the
            // existing context value stays as it is.
            switch (Cntx.GetClassName(aView.BaseReference))
            {
                case "MarketProduct":
                    Cntx.PutValue(aView.ContextReference, "YClass", "Product");
                    break;
                case "OrgaUnit":
                    Cntx.PutValue(aView.ContextReference, "YClass", "Organization");
                    break;
            }

            // Dates and relevance stored in the view's Globals carry over into this view's
            // context. A missing entry is skipped. An entry of another type makes the cast throw,
            // and the exception is caught and reported below.
            object oldStartDate = aView.Globals["StartDate"];
            object oldEndDate = aView.Globals["EndDate"];
            object oldRelevance = aView.Globals["Relevance"];
            if (oldStartDate != null)
            {
                Cntx.PutValue(aView.ContextReference, "StartDate", (DateTime)oldStartDate);
            }
            if (oldEndDate != null)
            {
                Cntx.PutValue(aView.ContextReference, "EndDate", (DateTime)oldEndDate);
            }
            if (oldRelevance != null)
            {
                Cntx.PutValue(aView.ContextReference, "Relevance", (string)oldRelevance);
            }

            // The level locks apply only to the ITMPM_ObjectMatrixReport view, and the class name
            // is read again for this switch.
            if (aView.ViewDef.Name == "ITMPM_ObjectMatrixReport")
            {
                string className = Cntx.GetClassName(aView.BaseReference);

                switch (className)
                {
                    // OrgaUnit and MarketProduct bases pin XLevel to 0 and disable its control.
                    // YLevel and Aggregate stay editable.
                    case "OrgaUnit":
                    case "MarketProduct":
                        aView.PutCntxValue("XLevel", new AlfaIntValue(0));
                        IAlfaControl ctrl = aView.FindControlByProperty("XLevel");
                        if (ctrl != null)
                        {
                            ctrl.Enabled = false;
                        }
                        break;

                    // BusinessProcess and Domain bases pin YLevel to 0 and disable its control,
                    // which leaves XLevel editable.
                    case "BusinessProcess":
                    case "Domain":
                        aView.PutCntxValue("YLevel", new AlfaIntValue(0));
                        IAlfaControl ctrl2 = aView.FindControlByProperty("YLevel");
                        if (ctrl2 != null)
                        {
                            ctrl2.Enabled = false;
                        }
                        break;

                    // Any other class pins both levels to 0 and Aggregate to false, then disables
                    // all three controls. A control that is not found is skipped.
                    default:
                        aView.PutCntxValue("XLevel", new AlfaIntValue(0));
                        aView.PutCntxValue("YLevel", new AlfaIntValue(0));
                        aView.PutCntxValue("Aggregate", new AlfaBoolValue(false));
                        IAlfaControl ctrl3 = aView.FindControlByProperty("YLevel");
                        if (ctrl3 != null)
                        {
                            ctrl3.Enabled = false;
                        }
                        ctrl3 = aView.FindControlByProperty("XLevel");
                        if (ctrl3 != null)
                        {
                            ctrl3.Enabled = false;
                        }
                        ctrl3 = aView.FindControlByProperty("Aggregate");
                        if (ctrl3 != null)
                        {
                            ctrl3.Enabled = false;
                        }
                        break;

                }

            }
        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e, AppError.Error);
        }
    }

	/// <summary>
	/// Sends the aggregate flag to the control as text, either "True" or "False". A view-level
	/// value set on entry wins over the value stored on the context instance.
	/// </summary>
	[AlfaMethod("ViewHandler", "OnGetControlData")]
	virtual public void OnGetAggregateValue( IAlfaView aView, IAlfaControl aCtrl )
    {
        try
        {
            bool aggregate = false;
            if (aView.ContainsCntxValue("Aggregate"))
            {
                aggregate = aView.GetCntxBoolValue("Aggregate");
            }
            else
            {
                aggregate = Cntx.GetBoolValue(aView.ContextReference, "Aggregate");
            }
            aCtrl.Data = aggregate.ToString();
        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e, AppError.Error);
        }
    }

	/// <summary>
	/// Picks the view-level XLevel if one was set on entry, otherwise the context instance's value,
	/// and builds the control's enum list around it. The casts need the concrete AlfaView; any
	/// other view type throws, and the exception is reported through ErrorState.
	/// </summary>
	[AlfaMethod("ViewHandler", "OnGetControlData")]
	virtual public void OnGetXLevel( IAlfaView aView, IAlfaControl aCtrl )
    {
        try
        {
            AlfaValue level;
            if (aView.ContainsCntxValue("XLevel"))
            {
                level = aView.GetCntxValue("XLevel");
            }
            else
            {
                level = Cntx.GetValue(aView.ContextReference, "XLevel");
            }
            ((AlfaView)aView).CreateStringEnumDataSet(aCtrl as AlfaControl, level);
        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e, AppError.Error);
        }
    }

	/// <summary>
	/// Same as OnGetXLevel but for YLevel, so on the matrix report a pinned 0 is shown instead of
	/// the stored value.
	/// </summary>
	[AlfaMethod("ViewHandler", "OnGetControlData")]
	virtual public void OnGetYLevel( IAlfaView aView, IAlfaControl aCtrl )
    {
        try
        {
            AlfaValue level;
            if (aView.ContainsCntxValue("YLevel"))
            {
                level = aView.GetCntxValue("YLevel");

            }
            else
            {
                level = Cntx.GetValue(aView.ContextReference, "YLevel");
            }
            ((AlfaView)aView).CreateStringEnumDataSet(aCtrl as AlfaControl, level);
        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e, AppError.Error);
        }
    }

	/// <summary>
	/// The status list always comes from the BusinessSupport class, whatever the view's base object
	/// is. The flags passed to CreateStringDataSet are fixed, and the list is translated before the
	/// stored ReleaseStatus string is selected.
	/// </summary>
	[AlfaMethod("ViewHandler", "OnGetControlData")]
	virtual public void OnGetReleaseStatuses( IAlfaView aView, IAlfaControl aCtrl )
    {
        try
	    {
		    string className = "BusinessSupport";
		    AlfaStrArray refs = Cntx.ReleaseStatusManager.GetObjectStatusSet(className);  
		    AlfaDataSet ds = Cntx.CreateStringDataSet(refs, false, true, false);
		    CommonUtil.TranslateMMDataSet( ds ); 
		    string relStatus = Cntx.GetStrValue( aView.ContextReference, "ReleaseStatus", false );
		    ds.Select(relStatus, true);
		    aCtrl.DataSet = ds;
	    } 
	    catch ( Exception e ) 
	    {  
		    aView.ErrorState.Set( e, AppError.Error );
	    }
    }

	/// <summary>
	/// Lists every ITMasterPlan by name. An empty result goes to the control as it is, with no
	/// blank row. Otherwise a blank first row is added so that no plan can be chosen, and the
	/// stored ITMasterPlan is selected if set.
	/// </summary>
	[AlfaMethod("ViewHandler", "OnGetControlData")]
	virtual public void OnGetMasterPlans( IAlfaView aView, IAlfaControl aCtrl )
    {
        try
        {
            AlfaSql ITSql = new AlfaSql("ITMasterPlan", "Name", "Name");
            AlfaDataSet ds = Cntx.GetDataSet(ITSql);
            if (ds.Count == 0)
            {
                aCtrl.DataSet = ds;
                return;
            }
            ds.InsertRow(0);
            AlfaReference mapRef = Cntx.GetRefValue(aView.ContextReference, "ITMasterPlan");
            if (!mapRef.IsEmpty)
            {
                ds.Select(mapRef, true);
            }
            aCtrl.DataSet = ds;
        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e, AppError.Error);
        }
    }

	/// <summary>
	/// Merges blueprint master plans and blueprint strategies into one list, then removes the
	/// object the view itself belongs to.
	/// </summary>
	[AlfaMethod("ViewHandler", "OnGetControlData")]
	virtual public void OnGetBluePrints( IAlfaView aView, IAlfaControl aCtrl )
    {
        try
        {
            AlfaSql ITSql = new AlfaSql("ITMasterPlan", "Name", "Name");
            ITSql.Where = "IsBluePrint = 1";
            AlfaDataSet ds = Cntx.GetDataSet(ITSql);
            ITSql = new AlfaSql("ITStrategy", "Name", "Name");
            ITSql.Where = "IsBluePrint = 1";
            AlfaDataSet ds2 = Cntx.GetDataSet(ITSql);
            ds.AddDataSet(ds2, false);

            // The owning object is found in steps. An ITMapView base is first replaced by its
            // ITMap. Then an ITMasterPlanMap follows its ITMasterPlan property, or an ITStrategy
            // follows its ITStrategy property. For example, a view of a master plan map ends on
            // that master plan, whose row is dropped if present.
            AlfaReference baseMapRef = aView.BaseReference;
            string baseClassName = Cntx.GetClassName(baseMapRef);
            if (baseClassName.Equals("ITMapView"))
            {
                baseMapRef = Cntx.GetRefValue(aView.BaseReference, "ITMap");
                baseClassName = Cntx.GetClassName(baseMapRef);
            }
            if (baseClassName.Equals("ITMasterPlanMap"))
            {
                baseMapRef = Cntx.GetRefValue(baseMapRef, "ITMasterPlan");
            }
            // baseClassName is not updated after the ITMasterPlanMap step, so at most one of these
            // two follow-ups runs.
            if (baseClassName.Equals("ITStrategy"))
            {
                baseMapRef = Cntx.GetRefValue(baseMapRef, "ITStrategy");
            }
            if (!baseMapRef.IsEmpty)
            {
                int baseIndex = ds.Rows.IndexOf(baseMapRef);
                if (baseIndex != -1)
                {
                    ds.Rows.RemoveAt(baseIndex);
                }
            }
            // When nothing remains, the stored BluePrint is cleared and the control gets the empty
            // set without a blank row.
            if (ds.Count == 0)
            {
                aCtrl.DataSet = ds;
                Cntx.ClearValue(aView.ContextReference, "BluePrint");
                return;
            }
            // The blank first row allows "no blueprint". A stored BluePrint that is not in the
            // list is cleared rather than selected.
            ds.InsertRow(0);
            AlfaReference mapRef = Cntx.GetRefValue(aView.ContextReference, "BluePrint");
            if (!mapRef.IsEmpty)
            {
                if (ds.Rows.IndexOf(mapRef) != -1)
                {
                    ds.Select(mapRef, true);
                }
                else
                {
                    Cntx.ClearValue(aView.ContextReference, "BluePrint");
                }

            }
            aCtrl.DataSet = ds;
        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e, AppError.Error);
        }
    }

	/// <summary>
	/// Reads every business process model filter straight from the model source with SQL, joined to
	/// its model to get the model name.
	/// </summary>
	[AlfaMethod("ViewHandler", "OnGetControlData")]
    virtual public void OnGetModelFilters(IAlfaView aView, IAlfaControl aCtrl)
    {
        try
        {
            string sql = "SELECT F.REFSTR REFSTR, F.NAME NAME, M.NAME MNAME";
            sql += " FROM BPMFILTER F";
            sql += " INNER JOIN BUSINESSPROCESSMODEL M ON F.BPMODEL = M.REFSTR";
            AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
            // A null or empty result is passed to the control unchanged, and no further shaping
            // happens.
            if (AlfaDataSet.IsNullOrEmpty(ds))
            {
                aCtrl.DataSet = ds;
                return;
            }
            // REFSTR becomes each row's reference and is then removed as a visible column. NAME
            // and MNAME are combined into NAME with a hyphen between them, so the filter and its
            // model show in one column.
            ds.SetRowReferenceFromColumn("REFSTR");
            ds.RemoveColumn("REFSTR");
            ds.JoinColumns("NAME,MNAME", "NAME", "-");
            // A blank first row is added before the stored ModelFilter, if any, is selected.
            ds.InsertRow(0);
            AlfaReference filterRef = Cntx.GetRefValue(aView.ContextReference, "ModelFilter");
            if (!filterRef.IsEmpty)
            {
                ds.Select(filterRef, true);
            }
            aCtrl.DataSet = ds;
        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e, AppError.Error);
        }
    }

	/// <summary>
	/// Offers the object state names in the order ObjectStateManager returns them, translated, with
	/// a blank first row added before the stored ObjectState is selected.
	/// </summary>
	[AlfaMethod("ViewHandler", "OnGetControlData")]
    public void OnGetObjectStates(IAlfaView aView, IAlfaControl aCtrl)
    {
        try
        {
            AlfaStrArray states = ObjectStateManager.GetStateNames(Cntx);
            AlfaDataSet states_ds = Cntx.CreateStringDataSet(states, false, false, false);
            CommonUtil.TranslateMMDataSet(states_ds);
            string globalState = Cntx.GetStrValue(aView.ContextReference, "ObjectState", false);
            states_ds.InsertRow(0);
            states_ds.Select(globalState, true);
            aCtrl.DataSet = states_ds;
        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e, AppError.Error);
        }
    }

	/// <summary>
	/// Lists the aspects of the configured aspect classes plus one extra "Aspectless" choice. With
	/// no aspect classes the method returns without giving the control any data set.
	/// </summary>
	[AlfaMethod("ViewHandler", "OnGetControlData")]
    public void OnGetAspects(IAlfaView aView, IAlfaControl aCtrl)
    {
        try
        {
            ITMapDef mapDef = ITMapDef.CreateMapDef(Cntx);
            if (mapDef.AspectClasses.Count == 0)
            {
                return;
            }
            AlfaDataSet aspects_ds = ITMap.GetAspectsDataSet(Cntx, mapDef.AspectClasses);
            // The inserted first row gets a constant reference, the short name Aspectless, and
            // translated text for its first cell. It then takes part in selection like any aspect
            // row.
            aspects_ds.InsertRow(0);
            aspects_ds[0].Reference = new AlfaReference(1, 1, 0);
            aspects_ds.PutValue(0, "ShortName", "Aspectless");
            aspects_ds[0][0].TranslatedDatum = SolTr.Translate("Has No Aspects");
            // Aspects holds several references, and each one found among the rows is selected.
            AlfaRefArray pickedRefs = Cntx.GetRefArrayValue(aView.ContextReference, "Aspects");
            aspects_ds.Select(pickedRefs, true);
            aCtrl.DataSet = aspects_ds;
        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e, AppError.Error);
        }
    }

	/// <summary>
	/// Shows the relevance values from the map definition and keeps the stored Relevance in line
	/// with them.
	/// </summary>
	[AlfaMethod("ViewHandler", "OnGetControlData")]
	public void OnGetRelevance( IAlfaView aView, IAlfaControl aCtrl )
    {
        try
        {
		    ITMapDef mapDef = ITMapDef.CreateMapDef(Cntx);
            AlfaStrArray relevances = mapDef.GetRelevanceValues();
            // The data set is given to the control before translation and before the empty check,
            // so an empty list still reaches the control.
            AlfaDataSet relevances_ds = Cntx.CreateStringDataSet(relevances, true, true, false);
            aCtrl.DataSet = relevances_ds;
            CommonUtil.TranslateMMDataSet(relevances_ds);

            if (relevances_ds.Count == 0)
            {
                return;
            }

            // get relevance value
            string relevanceValue = Cntx.GetStrValue(aView.ContextReference, "Relevance", false);
            
            // The check runs against the untranslated values. A stored value not in that list is
            // reset to an empty string and the first row is selected. An empty or valid value is
            // selected as it is.
            if (relevanceValue != "" && (relevances.IndexOf(relevanceValue)== -1))
            {
                // clear context instance
                Cntx.PutValue(aView.ContextReference, "Relevance", "");
                // select first value
                relevances_ds.Select(0, true);
            }
            else
            {
                // select value
                relevances_ds.Select(relevanceValue, true);
            }
        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e, AppError.Error);
        }
    }

	/// <summary>
	/// Builds the X-axis object list from two levels, level 1 followed by level 2, and keeps
	/// XObject on one of them.
	/// </summary>
	[AlfaMethod("ViewHandler", "OnGetControlData")]
	public void OnGetMapXObjects( IAlfaView aView, IAlfaControl aCtrl )
    {
        try {
            string className = Cntx.GetClassName(aView.BaseReference);
            AlfaRefArray levelObjRefs = new AlfaRefArray();
            AlfaDataSet objectsDs;
            AlfaDataSet levelObjs;

        // For an ITMapView base, each level is read through its ITMap and the view's own hidden
        // objects for that level are removed. Other bases use their own XObjects1 and XObjects2.
        if (className == "ITMapView")
        {
            levelObjRefs = Cntx.GetRefArrayValue(aView.BaseReference, "ITMap.XObjects1");
            AlfaRefArray hide = Cntx.GetRefArrayValue(aView.BaseReference, "HiddenXObjects1");
            levelObjRefs = levelObjRefs.Difference(hide);
        }
        else
        {
            levelObjRefs = Cntx.GetRefArrayValue(aView.BaseReference, "XObjects1");
        }
        // Each level is sorted by LevelIDNum on its own, and level 2 rows are appended after all
        // level 1 rows. LevelIDNum is needed only for sorting and is removed after the merge.
        objectsDs = CommonUtil.GetDataSetEx(Cntx, levelObjRefs, "LevelID,Name,LevelIDNum", "LevelIDNum");

        if (className == "ITMapView")
        {
            levelObjRefs = Cntx.GetRefArrayValue(aView.BaseReference, "ITMap.XObjects2");
            AlfaRefArray hide = Cntx.GetRefArrayValue(aView.BaseReference, "HiddenXObjects2");
            levelObjRefs = levelObjRefs.Difference(hide);
        }
        else
        {
            levelObjRefs = Cntx.GetRefArrayValue(aView.BaseReference, "XObjects2");
        }
        levelObjs = CommonUtil.GetDataSetEx(Cntx, levelObjRefs, "LevelID,Name,LevelIDNum", "LevelIDNum");
        objectsDs.AddDataSet(levelObjs, false);
        objectsDs.RemoveColumn("LevelIDNum");
        AlfaReference xObject = Cntx.GetRefValue(aView.ContextReference, "XObject");
        // A stored XObject that matches no row is cleared. An empty value then falls back to the
        // first row, which is selected and written back. With no rows, XObject stays empty.
        if (objectsDs.Rows.IndexOf(xObject) == -1)
        {
            Cntx.ClearValue(aView.ContextReference, "XObject");
            xObject = AlfaReference.Empty;
        }
        if (xObject.IsEmpty)
        {
            if (objectsDs.Count > 0)
            {
                objectsDs.Select(objectsDs[0].Reference, true);
                Cntx.PutValue(aView.ContextReference, "XObject", objectsDs[0].Reference);
            }
        }
        else
        {
            objectsDs.Select(xObject, true);
        }
        aCtrl.DataSet = objectsDs;
        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e, AppError.Error);
        }
    }

	/// <summary>
	/// Same flow as OnGetMapXObjects for the Y axis and YObject, except that each level shows only
	/// Name and is sorted by Name.
	/// </summary>
	[AlfaMethod("ViewHandler", "OnGetControlData")]
	public void OnGetMapYObjects( IAlfaView aView, IAlfaControl aCtrl )
    {
        try {
            string className = Cntx.GetClassName(aView.BaseReference);
            AlfaRefArray levelObjRefs = new AlfaRefArray();
            AlfaDataSet objectsDs;
            AlfaDataSet levelObjs;

        if (className == "ITMapView")
        {
            levelObjRefs = Cntx.GetRefArrayValue(aView.BaseReference, "ITMap.YObjects1");
            AlfaRefArray hide = Cntx.GetRefArrayValue(aView.BaseReference, "HiddenYObjects1");
            levelObjRefs = levelObjRefs.Difference(hide);
        }
        else
        {
            levelObjRefs = Cntx.GetRefArrayValue(aView.BaseReference, "YObjects1");
        }
        objectsDs = CommonUtil.GetDataSetEx(Cntx, levelObjRefs, "Name", "Name");

        if (className == "ITMapView")
        {
            levelObjRefs = Cntx.GetRefArrayValue(aView.BaseReference, "ITMap.YObjects2");
            AlfaRefArray hide = Cntx.GetRefArrayValue(aView.BaseReference, "HiddenYObjects2");
            levelObjRefs = levelObjRefs.Difference(hide);
        }
        else
        {
            levelObjRefs = Cntx.GetRefArrayValue(aView.BaseReference, "YObjects2");
        }
        levelObjs = CommonUtil.GetDataSetEx(Cntx, levelObjRefs, "Name", "Name");
        objectsDs.AddDataSet(levelObjs, false);

        AlfaReference yObject = Cntx.GetRefValue(aView.ContextReference, "YObject");
        if (objectsDs.Rows.IndexOf(yObject) == -1)
        {
            Cntx.ClearValue(aView.ContextReference, "YObject");
            yObject = AlfaReference.Empty;
        }
        if (yObject.IsEmpty)
        {
            if (objectsDs.Count > 0)
            {
                objectsDs.Select(objectsDs[0].Reference, true);
                Cntx.PutValue(aView.ContextReference, "YObject", objectsDs[0].Reference);
            }
        }
        else
        {
            objectsDs.Select(yObject, true);
        }
        aCtrl.DataSet = objectsDs;
        }
        catch (Exception e)
        {
            aView.ErrorState.Set(e, AppError.Error);
        }
    }


	/// <summary>
	/// Adds summary lines for the first presentation object's context instance: start date, end
	/// date, release status and relevance, each only when it has a value.
	/// </summary>
	[AlfaMethod("ViewHandler", "OnGetSummary")]
	public void OnGetSummary( IAlfaView aView, AlfaViewSummary aSummary )
    {
        try
        {
            AlfaView av = (AlfaView)aView;
            AlfaPresentationObject presobj = av.GetFirstPresentationObject();
            // Without a presentation object or context instance, the summary is left unchanged.
            if (presobj == null || presobj.ContextInstance == null)
            {
                return;
            }
            AlfaInstance instance = presobj.ContextInstance;
            AlfaValue startDate = instance.GetValue("StartDate");
            if (!AlfaValue.IsNullOrEmpty(startDate))
            {
                AlfaViewSummaryItem startDateItem = new AlfaViewSummaryItem();
                startDateItem.Caption = SolTr.Translate("Start Date");
                startDateItem.Value = startDate.ToString();
                aSummary.RootItem.Items.Add(startDateItem);
            }
            AlfaValue endDate = instance.GetValue("EndDate");
            if (!AlfaValue.IsNullOrEmpty(endDate))
            {
                AlfaViewSummaryItem endDateItem = new AlfaViewSummaryItem();
                endDateItem.Caption = SolTr.Translate("End Date");
                endDateItem.Value = endDate.ToString();
                aSummary.RootItem.Items.Add(endDateItem);
            }
            AlfaValue releaseStatus = instance.GetValue("ReleaseStatus");
            if (!AlfaValue.IsNullOrEmpty(releaseStatus))
            {
                AlfaViewSummaryItem releaseStatusItem = new AlfaViewSummaryItem();
                releaseStatusItem.Caption = SolTr.Translate("Release Status");
                releaseStatusItem.Value = releaseStatus.ToString();
                aSummary.RootItem.Items.Add(releaseStatusItem);
            }
            AlfaValue relevance = instance.GetValue("Relevance");
            if (!AlfaValue.IsNullOrEmpty(relevance))
            {
                AlfaViewSummaryItem relevanceItem = new AlfaViewSummaryItem();
                relevanceItem.Caption = SolTr.Translate("Relevance");
                relevanceItem.Value = relevance.ToString();
                aSummary.RootItem.Items.Add(relevanceItem);
            }
            // Aspects are listed only when the view definition's Parameters is exactly
            // "AspectsRelevant". Each aspect becomes one line of the form "ShortName - Name"
            // ending in CRLF, sorted by short name.
            if (av.ViewDef.Parameters.Equals("AspectsRelevant"))
            {
                AlfaRefArray refArray = Cntx.GetRefArrayValue(instance, "Aspects");
                if (refArray.Count > 0)
                {
                    AlfaDataSet ds = Cntx.GetDataSet(refArray, "ShortName,Name", "ShortName");
                    AlfaViewSummaryItem aspectsItem = new AlfaViewSummaryItem();
                    aspectsItem.Caption = SolTr.Translate("Aspects");
                    for (int i = 0; i < ds.Count; i++)
                    {
                        aspectsItem.Value = aspectsItem.Value + ds.GetCombinedString(i, "ShortName,Name", " - ", true) + "\r\n";
                    }
                    aSummary.RootItem.Items.Add(aspectsItem);
                }
            }
        }
        catch { }
    }
}
}

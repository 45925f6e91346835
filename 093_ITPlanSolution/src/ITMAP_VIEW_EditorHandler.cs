/*
 * Drives an editor dialog for a map view. On entering, it computes which objects of the map's four
 * object lists are visible, meaning each list with the view's matching hidden list taken away by
 * Difference. It stores those results, plus a copy of the hidden-objects list, in Tmp properties
 * of the view instance. The OnGetControlData handlers build datasets from the map's lists and
 * preselect either the rows held in those Tmp properties or a single stored aspect reference.
 * SelectAll and UnselectAll rewrite one Tmp property, and a confirmed exit writes the control
 * selections back as hidden-object and color-rule relations.
 */
using System;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using ITPlanSolution;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
    public class ITMAP_VIEW_EditorHandler : AlfaExecutable
    {
        /// <summary>
        /// Map instance found through the view's "ITMap" reference. It is set only in OnEnterView,
        /// and every other handler returns early while it is null.
        /// </summary>
        AlfaInstance mapInst;
        /// <summary>
        /// Instance behind aView.BaseReference, which holds the hidden lists and the Tmp working
        /// lists. It is reassigned on every OnEnterView, so a failed lookup there leaves it null
        /// and disables the other handlers.
        /// </summary>
        AlfaInstance mapViewInst;

		/// <summary>
		/// Must run before the data, button and exit handlers, because they all depend on the two
		/// fields set here and on the Tmp properties written here.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public virtual void OnEnterView(IAlfaView aView)
		{
            try
            {
                // If the view has no instance, the method returns with mapViewInst null. mapInst
                // may still hold an older map, but the handlers check both fields.
                mapViewInst = Cntx.GetInstance(aView.BaseReference);
                if (mapViewInst == null)
                    return;

                AlfaReference mapRef = Cntx.GetRefValue(mapViewInst, "ITMap");
                mapInst = Cntx.GetInstance(mapRef);
                if (mapInst == null)
                    return;

                // For example, if XObjects1 holds A, B and C and HiddenXObjects1 holds B, then
                // TmpXObjects1 becomes A and C, and those are the rows shown as selected later.
                AlfaRefArray objects = Cntx.GetRefArrayValue(mapInst, "XObjects1");
                AlfaRefArray hiddenObjects = Cntx.GetRefArrayValue(mapViewInst, "HiddenXObjects1");
                objects = objects.Difference(hiddenObjects);
                Cntx.PutValue(mapViewInst, "TmpXObjects1", objects);

                objects = Cntx.GetRefArrayValue(mapInst, "XObjects2");
                hiddenObjects = Cntx.GetRefArrayValue(mapViewInst, "HiddenXObjects2");
                objects = objects.Difference(hiddenObjects);
                Cntx.PutValue(mapViewInst, "TmpXObjects2", objects);

                objects = Cntx.GetRefArrayValue(mapInst, "YObjects1");
                hiddenObjects = Cntx.GetRefArrayValue(mapViewInst, "HiddenYObjects1");
                objects = objects.Difference(hiddenObjects);
                Cntx.PutValue(mapViewInst, "TmpYObjects1", objects);

                objects = Cntx.GetRefArrayValue(mapInst, "YObjects2");
                hiddenObjects = Cntx.GetRefArrayValue(mapViewInst, "HiddenYObjects2");
                objects = objects.Difference(hiddenObjects);
                Cntx.PutValue(mapViewInst, "TmpYObjects2", objects);

                // HiddenObjects is copied as it is, so in the hidden-objects list every hidden
                // object starts out selected.
                objects = Cntx.GetRefArrayValue(mapViewInst, "HiddenObjects");
                Cntx.PutValue(mapViewInst, "TmpObjects", objects);
            }
            catch (Exception e)
            {
                // Exceptions are recorded on the view's error state instead of being rethrown. The
                // same pattern is used in every handler.
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

		/// <summary>
		/// Fills a control with the XObjects1 list and preselects the entries that OnEnterView or
		/// the select buttons left in TmpXObjects1.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetBusinessProcesses(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (mapViewInst == null || mapInst == null)
                    return;

                AlfaRefArray objects = Cntx.GetRefArrayValue(mapInst, "XObjects1");
                // LevelIDNum is requested only so it can be passed as the third argument. It is
                // then removed, so the control gets only the LevelID and Name columns.
                AlfaDataSet ds = Cntx.GetDataSet(objects, "LevelIDNum,LevelID,Name", "LevelIDNum");
                ds.RemoveColumn("LevelIDNum");

                AlfaRefArray view = Cntx.GetRefArrayValue(mapViewInst, "TmpXObjects1");
                ds.Select(view, true);

                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

		/// <summary>
		/// Same as OnGetBusinessProcesses, but for XObjects2 with the TmpXObjects2 selection.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetDomains(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (mapViewInst == null || mapInst == null)
                    return;

                AlfaRefArray objects = Cntx.GetRefArrayValue(mapInst, "XObjects2");
                AlfaDataSet ds = Cntx.GetDataSet(objects, "LevelIDNum,LevelID,Name", "LevelIDNum");
                ds.RemoveColumn("LevelIDNum");

                AlfaRefArray view = Cntx.GetRefArrayValue(mapViewInst, "TmpXObjects2");
                ds.Select(view, true);

                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

		/// <summary>
		/// Offers the XObjects1 list for choosing one aspect entry and preselects the entry already
		/// stored in AspectBusinessProcess.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetAspectBusinessProcesses(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (mapViewInst == null || mapInst == null)
                    return;

                AlfaRefArray objects = Cntx.GetRefArrayValue(mapInst, "XObjects1");
                AlfaDataSet ds = Cntx.GetDataSet(objects, "LevelIDNum,LevelID,Name", "LevelIDNum");
                ds.RemoveColumn("LevelIDNum");

                AlfaReference view = Cntx.GetRefValue(mapViewInst, "AspectBusinessProcess");
                // A stored reference that is no longer in the map's list is cleared from the view
                // instance and nothing is preselected. Otherwise that single row is selected.
                if (!objects.Contains(view))
                    Cntx.ClearValue(mapViewInst, "AspectBusinessProcess");
                else
                    ds.Select(view, true);

                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

		/// <summary>
		/// Same single-aspect logic as OnGetAspectBusinessProcesses, applied to XObjects2 and the
		/// AspectDomain property.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetAspectDomains(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (mapViewInst == null || mapInst == null)
                    return;

                AlfaRefArray objects = Cntx.GetRefArrayValue(mapInst, "XObjects2");
                AlfaDataSet ds = Cntx.GetDataSet(objects, "LevelIDNum,LevelID,Name", "LevelIDNum");
                ds.RemoveColumn("LevelIDNum");

                AlfaReference view = Cntx.GetRefValue(mapViewInst, "AspectDomain");
                if (!objects.Contains(view))
                    Cntx.ClearValue(mapViewInst, "AspectDomain");
                else
                    ds.Select(view, true);

                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

		/// <summary>
		/// Lists YObjects1 by Name only, with no level columns, and preselects the TmpYObjects1
		/// entries.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetOrganizations(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (mapViewInst == null || mapInst == null)
                    return;

                AlfaRefArray objects = Cntx.GetRefArrayValue(mapInst, "YObjects1");
                AlfaDataSet ds = Cntx.GetDataSet(objects, "Name", "Name");

                AlfaRefArray view = Cntx.GetRefArrayValue(mapViewInst, "TmpYObjects1");
                ds.Select(view, true);

                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

		/// <summary>
		/// Single-aspect selection over YObjects1. AspectOrgaUnit is cleared when it is not in that
		/// list.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetAspectOrganizations(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (mapViewInst == null || mapInst == null)
                    return;

                AlfaRefArray objects = Cntx.GetRefArrayValue(mapInst, "YObjects1");
                AlfaDataSet ds = Cntx.GetDataSet(objects, "Name", "Name");

                AlfaReference view = Cntx.GetRefValue(mapViewInst, "AspectOrgaUnit");
                if (!objects.Contains(view))
                    Cntx.ClearValue(mapViewInst, "AspectOrgaUnit");
                else
                    ds.Select(view, true);

                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

		/// <summary>
		/// Lists YObjects2 by Name and preselects the TmpYObjects2 entries.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetProducts(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (mapViewInst == null || mapInst == null)
                    return;

                AlfaRefArray objects = Cntx.GetRefArrayValue(mapInst, "YObjects2");
                AlfaDataSet ds = Cntx.GetDataSet(objects, "Name", "Name");

                AlfaRefArray view = Cntx.GetRefArrayValue(mapViewInst, "TmpYObjects2");
                ds.Select(view, true);

                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

		/// <summary>
		/// Single-aspect selection over YObjects2. AspectMarketProduct is cleared when it is not in
		/// that list.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetAspectMarketProducts(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (mapViewInst == null || mapInst == null)
                    return;

                AlfaRefArray objects = Cntx.GetRefArrayValue(mapInst, "YObjects2");
                AlfaDataSet ds = Cntx.GetDataSet(objects, "Name", "Name");

                AlfaReference view = Cntx.GetRefValue(mapViewInst, "AspectMarketProduct");
                if (!objects.Contains(view))
                    Cntx.ClearValue(mapViewInst, "AspectMarketProduct");
                else
                    ds.Select(view, true);

                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

		/// <summary>
		/// Lists the view's own hidden objects, not the map's lists, and preselects the entries in
		/// TmpObjects.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetHiddenObjects(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (mapViewInst == null || mapInst == null)
                    return;

                AlfaRefArray objects = Cntx.GetRefArrayValue(mapViewInst, "HiddenObjects");
                AlfaDataSet ds = Cntx.GetDataSet(objects, "Name,Version", "Name,Version");

                AlfaRefArray view = Cntx.GetRefArrayValue(mapViewInst, "TmpObjects");

                // The Type column is added and filled with each row's class name before selection,
                // so every row shows its class even if it is unselected.
                ds.AddColumn("Type", AlfaValueType.String, false);
                for (int i = 0; i < ds.Count; i++)
                {
                    ds.PutValue(i, "Type", Cntx.GetClassName(ds[i].Reference));
                }

                ds.Select(view, true);

                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Takes its rows from ColorRuleManager and preselects the rules related to the view
        /// through ColorRules. It reads that relation directly from aView.BaseReference rather than
        /// from mapViewInst.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public virtual void OnGetColorRules(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (mapViewInst == null || mapInst == null)
                    return;

                AlfaDataSet ds = ColorRuleManager.GetColorRulesDataSetForEditor(Cntx);
                AlfaRefArray colorRules = Cntx.GetRefArrayValue(aView.BaseReference, "ColorRules");
                ds.Select(colorRules, true);
                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

		/// <summary>
		/// The button's Parameters string names the list to change. It puts the full source list
		/// into the matching Tmp property, so hidden entries become selected too. An unmatched
		/// parameter changes nothing.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnButtonClick")]
        public void SelectAll(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (mapViewInst == null || mapInst == null)
                    return;

                string s = aCtrl.Parameters;
                switch (s)
                {
                case "XObjects1":
                    AlfaRefArray objects = Cntx.GetRefArrayValue(mapInst, "XObjects1");
                    mapViewInst.PutValue("TmpXObjects1", objects);
                    break;

                case "XObjects2":
                    objects = Cntx.GetRefArrayValue(mapInst, "XObjects2");
                    mapViewInst.PutValue("TmpXObjects2", objects);
                    break;

                case "YObjects1":
                    objects = Cntx.GetRefArrayValue(mapInst, "YObjects1");
                    mapViewInst.PutValue("TmpYObjects1", objects);
                    break;

                case "YObjects2":
                    objects = Cntx.GetRefArrayValue(mapInst, "YObjects2");
                    mapViewInst.PutValue("TmpYObjects2", objects);
                    break;

                // For this list the source is the view's HiddenObjects, not the map.
                case "HiddenObjects":
                    objects = Cntx.GetRefArrayValue(mapViewInst, "HiddenObjects");
                    mapViewInst.PutValue("TmpObjects", objects);
                    break;
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

		/// <summary>
		/// Clears the Tmp property named by the button's Parameters, so that list shows nothing
		/// selected. Unmatched parameters fall through with no change.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnButtonClick")]
        public void UnselectAll(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (mapViewInst == null || mapInst == null)
                    return;

                switch (aCtrl.Parameters)
                {
                case "XObjects1":
                    mapViewInst.ClearValue("TmpXObjects1", false);
                    break;

                case "XObjects2":
                    mapViewInst.ClearValue("TmpXObjects2", false);
                    break;

                case "YObjects1":
                    mapViewInst.ClearValue("TmpYObjects1", false);
                    break;

                case "YObjects2":
                    mapViewInst.ClearValue("TmpYObjects2", false);
                    break;

                case "HiddenObjects":
                    mapViewInst.ClearValue("TmpObjects", false);
                    break;
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

		/// <summary>
		/// Writes changes back only when bRes is true and both instances were found. This check
		/// sits outside the try block, so it cannot report an error.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnExitView")]
		public virtual void OnExitView(IAlfaView aView, bool bRes)
		{
            if (bRes == false || mapViewInst == null || mapInst == null)
                return;
            try
            {
                // In each list control, selected rows mean visible. ReadDataSet stores the
                // unselected rows as the view's hidden relations.
                ReadDataSet(aView, "cbxBP", "HiddenXObjects1");
                ReadDataSet(aView, "cbxDomain", "HiddenXObjects2");
                ReadDataSet(aView, "cbxOU", "HiddenYObjects1");
                ReadDataSet(aView, "cbxMP", "HiddenYObjects2");

		        // The hidden-objects list is saved from the TmpObjects property, not from a
		        // control dataset. Only the select buttons change that property here, so
		        // HiddenObjects keeps what TmpObjects holds at exit.
		        AlfaRefArray hiddenObjects = Cntx.GetRefArrayValue(mapViewInst, "TmpObjects");
                mapViewInst.PutValue("HiddenObjects", hiddenObjects);

                ReadColorRuleDataSet(aView);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Replaces every relation under aPropName on the view with the rows of the named control
        /// that are not selected. A null or empty dataset returns first, so the existing relations
        /// stay untouched.
        /// </summary>
        void ReadDataSet(IAlfaView aView, string aCtrlName, string aPropName)
        {
            AlfaDataSet ds = aView.GetControlDataSet(aCtrlName);
            if (AlfaDataSet.IsNullOrEmpty(ds))
                return;

            AlfaRefArray arr = Cntx.GetRefArrayValue(aView.BaseReference, aPropName);
            // All current relations are removed before new ones are added, so the result reflects
            // only the dataset. For example, if the rows are A, B and C and A is selected, the
            // relations end up as B and C.
            for (int i = 0; i < arr.Count; ++i)
                Cntx.RemoveRelation(aView.BaseReference, aPropName, arr[i]);

            arr = ds.GetRowsReferences();
            arr = arr.Difference(ds.Selection);
            for (int i = 0; i < arr.Count; ++i)
                Cntx.AddRelation(aView.BaseReference, aPropName, arr[i]);
        }

        /// <summary>
        /// Syncs the view's ColorRules relation with the selected rows of lbxColorRules. It adds
        /// only what is missing and removes only what is no longer chosen, rather than rebuilding
        /// the whole relation.
        /// </summary>
        protected void ReadColorRuleDataSet(IAlfaView aView)
        {
            AlfaDataSet ds = aView.GetControlDataSet("lbxColorRules");
            if (AlfaDataSet.IsNullOrEmpty(ds))
                return;

            AlfaRefArray refArr = new AlfaRefArray();
            for (int i = 0; i < ds.Count; ++i)
            {
                // Unselected rows add nothing, even if some of their child rows are selected.
                if (!ds[i].IsSelected)
                    continue;

                //检查是否选择了所有色块
                if (ds[i].Level == 0) 
                {
                    // A selected level-0 row stands for all rows collected by GetAllChildRows. The
                    // loop starts at index 1, so the first collected row is never added, and rows
                    // with empty references are skipped.
                    AlfaDataSetRowArray allRows = new AlfaDataSetRowArray();
                    ds[i].GetAllChildRows(allRows);

                    for (int j = 1; j < allRows.Count; j++)
                    {
                        AlfaReference tempRef = allRows[j].Reference;
                        if (!tempRef.IsEmpty)
                            refArr.Adjoin(tempRef);
                    }
                }
                else
                {
                    // A selected row below level 0 contributes its own reference when that
                    // reference is not empty. Adjoin is used on refArr in both branches.
                    AlfaReference tempRef = ds[i].Reference;
                    if (!tempRef.IsEmpty)
                        refArr.Adjoin(ds[i].Reference);
                }
            }

            AlfaRefArray colorRulesArr = Cntx.GetRefArrayValue(aView.BaseReference, "ColorRules");
            // For example, if ColorRules holds R1 and R2 and refArr holds R2 and R3, then R3 is
            // added here and R1 is removed below.
            AlfaRefArray newArr = refArr.Difference(colorRulesArr);

            for (int i = 0; i < newArr.Count; ++i)
                Cntx.AddRelation(aView.BaseReference, "ColorRules", newArr[i]);

            newArr = colorRulesArr.Difference(refArr);
            for (int i = 0; i < newArr.Count; ++i)
                Cntx.RemoveRelation(aView.BaseReference, "ColorRules", newArr[i]);
        }
	}
}

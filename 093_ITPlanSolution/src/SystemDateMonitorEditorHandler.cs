/*
 * Editor handler for a system date monitor record, which pairs a monitor definition with an item
 * (the definition itself or one of its items) and a date property. On entering the view it loads
 * the record's values and resolves the definition. The control-data handlers fill the item and
 * property choices and write corrected selections back to the record. On a confirmed exit the
 * handler rejects a duplicate combination for the same definition and, if item or property
 * changed, deletes the monitor date review. Every handler relies on the state loaded in
 * OnEnterView, so that method must run first.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class SystemDateMonitorEditorHandler : AlfaExecutable
    {
        //The state monitor def from the selected monitor def, null if the selected object is not a monitor def
        AlfaStateMonitorDef monitorDef = null;
        //The name of the monitor def from the reference
        string monitorDefName = "";
        //The selected item name on enter view (if exists)
        string itemName = "";
        //The selected property name (if exists)
        string propertyName = "";
        #region Event handlers
        #region OnEnterView
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // These values are captured once at entry, and OnExitView compares against them to
                // decide whether the review must be deleted.
                monitorDefName = Cntx.GetStrValue(aView.BaseReference, "MonitorDef");
                itemName = Cntx.GetStrValue(aView.BaseReference, "Item");
                propertyName = Cntx.GetStrValue(aView.BaseReference, "Property");
                monitorDef = Cntx.ModelSource.ViewManager.GetMonitorDef(monitorDefName);
                if (monitorDef != null)
                {
                    // An empty item means the definition itself, so it is defaulted to the
                    // definition's name and written back to the record.
                    if (itemName == "")
                    {
                        itemName = monitorDef.Name;
                        Cntx.PutValue(aView.BaseReference, "Item", itemName);
                    }
                }
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }
        #endregion
        #region OnGetControlData
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetMonitorName(IAlfaView aView, IAlfaControl aCtrl)
        {
            // When the definition cannot be resolved, the raw stored name is shown instead of a
            // translated caption.
            if (monitorDef == null)
            {
                aCtrl.Data = monitorDefName;
                return;
            }
            aCtrl.Data = Tr.TranslateMM(monitorDef.Caption);
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetMonitorItems(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string selItem = Cntx.GetStrValue(aView.BaseReference, "Item");
                AlfaStrArray values = new AlfaStrArray();
                AlfaStrArray captions = new AlfaStrArray();
                // Without a resolved definition the list holds only the stored item. That item may
                // be empty, and it then becomes the only value.
                if (monitorDef == null)
                {
                    values.Add(selItem);
                    captions.Add(selItem);
                }
                else
                {
                    // The definition itself, and each enabled item, is offered only if it resolves
                    // to at least one monitored date property.
                    if (HasDateProperties(monitorDef.Name))
                    {
                        values.Add(monitorDef.Name);
                        captions.Add(Tr.TranslateMM(monitorDef.Caption));
                    }
                    for (int _i = 0; _i < monitorDef.Items.Count; _i++)
                    {
                        AlfaStateMonitorItemDef item = monitorDef.Items[_i];
                        if (item.Enabled == true && HasDateProperties(item.Name))
                        {
                            values.Add(item.Name);
                            captions.Add(Tr.TranslateMM(item.Caption));
                        }
                    }
                }
                AlfaDataSet ds = Cntx.CreateStringDataSet(values, false, false, false);
                for (int _i = 0; _i < ds.Count; _i++)
                {
                    // Captions are assigned by row index, so this depends on the dataset rows
                    // keeping the same order and count as values.
                    ds[_i][0].TranslatedDatum = captions[_i];
                }
                if (values.Count > 0)
                {
                    // An empty stored item, or one no longer offered, falls back to the first
                    // entry. For example, with values ["Def", "ItemA"] and a stored "Old", "Def"
                    // is selected and written to Item.
                    if (selItem == "")
                        selItem = values[0];
                    if (!values.Contains(selItem))
                        selItem = values[0];
                    Cntx.PutValue(aView.BaseReference, "Item", selItem);
                    ds.Select(selItem, true);
                }
                aCtrl.DataSet = ds;
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetProperties(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Without a definition the control gets no dataset at all.
                if (monitorDef == null)
                {
                    return;
                }
                string className = "";
                AlfaPropertyArray properties = new AlfaPropertyArray();
                StateMonitor.GetMonitoredDateProperties(Cntx, monitorDef.ClassName, monitorDef.Properties, properties);
                string selItem = Cntx.GetStrValue(aView.BaseReference, "Item");
                // The definition's own properties apply when the item is empty or names the
                // definition. Any other item switches to the properties of its context monitor's
                // class, and an unknown item or monitor leaves the list empty.
                if (selItem != "" && selItem != monitorDef.Name)
                {
                    properties.Clear();
                    AlfaStateMonitorItemDef item = monitorDef.Items.FindByName(selItem);
                    if (item != null)
                    {
                        AlfaStateMonitorDef _monitor = Cntx.ModelSource.ViewManager.GetMonitorDef(item.ContextMonitor);
                        if (_monitor != null)
                        {
                            StateMonitor.GetMonitoredDateProperties(Cntx, _monitor.ClassName, _monitor.Properties, properties);
                            // The class name is only set on the item branch, so for
                            // definition-level properties an empty class name is passed to
                            // GetPropertyCaption.
                            className = _monitor.ClassName;
                        }
                    }
                }
                string selProp = Cntx.GetStrValue(aView.BaseReference, "Property");
                bool bExists = false;
                AlfaDataSet ds = Cntx.CreateDataSet("", "");
                ds.AddColumn("Name", AlfaValueType.String, false);
                for (int _i = 0; _i < properties.Count; _i++)
                {
                    AlfaProperty property = properties[_i];
                    if (selProp == property.Name)
                    {
                        bExists = true;
                    }
                    ds.AddRow(property.Name)[0].TranslatedDatum = Cntx.GetPropertyCaption(className, property, true);
                }
                // The extra empty row lets the selection be blank when the stored property is not
                // offered.
                ds.AddEmptyRow();
                // A stored property that no longer appears among the date properties is cleared in
                // the record, not just left unselected.
                if (!bExists)
                {
                    selProp = "";
                    Cntx.ClearValue(aView.BaseReference, "Property");
                }
                // Sorting happens after all rows are added, so the empty row sorts in with the
                // others.
                ds.SortByColumn("Name");
                ds.Select(selProp, true);
                aCtrl.DataSet = ds;
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }
        #endregion
        #region OnExitView
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (bRes == false)
            {
                return;
            }
            try
            {
                if (monitorDef == null)
                {
                    return;
                }
                string item = Cntx.GetStrValue(aView.BaseReference, "Item");
                string property = Cntx.GetStrValue(aView.BaseReference, "Property");
                bool matchEmptyItem = false;
                // An empty item and one equal to the definition's name both mean the definition
                // itself. Such records are matched against rows with either form, and item is
                // normalized to the name.
                if (item == "" || item == monitorDef.Name)
                {
                    matchEmptyItem = true;
                    item = monitorDef.Name;
                }
                string where = "MonitorDef = '" + monitorDef.Name + "'";
                AlfaSql sql = new AlfaSql("SystemDateMonitor", "");
                sql.Where = where;
                AlfaDataSet ds = Cntx.GetDataSet(sql);
                bool bExists = false;
                for (int i = 0; i < ds.Count; i++)
                {
                    // The edited record itself is skipped, so saving an unchanged record does not
                    // count as a duplicate.
                    if (ds[i].Reference.Equals(aView.BaseReference))
                        continue;
                    string rowItem = Cntx.GetStrValue(ds[i].Reference, "Item") ?? "";
                    string rowProperty = Cntx.GetStrValue(ds[i].Reference, "Property") ?? "";
                    // For example, the definition "D" with this record's item empty and property
                    // "EndDate" clashes with another row that has item "" or "D" and property
                    // "EndDate".
                    bool itemMatches = rowItem == item || (matchEmptyItem && rowItem == "");
                    if (itemMatches && rowProperty == (property ?? ""))
                    {
                        bExists = true;
                        break;
                    }
                }
                if (bExists)
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("The monitor of the type {0} with the context {1} for the attribute {2} already exists."), monitorDef.Name, item, property));
                // The comparison uses the normalized item, so a record whose item was defaulted to
                // the definition name at entry counts as unchanged.
                if (itemName != item || propertyName != property)
                {
                    MonitorManager.DeleteMonitorDateReview(Cntx, aView.BaseReference);
                }
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }
        #endregion
        #endregion
        #region Utils
        /// <summary>
        /// Resolves properties the same way OnGetProperties does, and returns whether the
        /// definition or the named item has any monitored date property.
        /// </summary>
        private bool HasDateProperties(string anItemName)
        {
            if (monitorDef == null)
            {
                return false;
            }
            AlfaPropertyArray properties = new AlfaPropertyArray();
            StateMonitor.GetMonitoredDateProperties(Cntx, monitorDef.ClassName, monitorDef.Properties, properties);
            if (anItemName != "" && anItemName != monitorDef.Name)
            {
                properties.Clear();
                AlfaStateMonitorItemDef item = monitorDef.Items.FindByName(anItemName);
                if (item != null)
                {
                    AlfaStateMonitorDef _monitor = Cntx.ModelSource.ViewManager.GetMonitorDef(item.ContextMonitor);
                    if (_monitor != null)
                    {
                        StateMonitor.GetMonitoredDateProperties(Cntx, _monitor.ClassName, _monitor.Properties, properties);
                    }
                }
            }
            return properties.Count > 0;
        }
        #endregion
    }
}

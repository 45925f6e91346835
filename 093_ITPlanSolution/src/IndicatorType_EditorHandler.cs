/*
 * Backs the indicator type editor view by supplying datasets to its combos and grids: icon groups
 * and icons, custom UI style groups and items, visualization types, widgets, property groups,
 * drill-down view types and names, and measurement units. Most providers cache what they build in
 * fields, so repeated refresh requests reuse the same dataset and keep the user's selection or
 * edits. Two flags record whether icon-related or widget-related data was touched, and only then
 * does OnExitView write Icons or UIItemsRange back. EnterView must run before OnGetPropertyGroups,
 * and OnInitComplete must run before the item grids and drill-down names are requested, because
 * they rely on the lazy provider and the indicator read there. On a confirmed exit, the handler
 * validates Range and the default Value, then stores icons, UI items and the drill-down view as
 * "Type:Name".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;
using QuanoLix.Widgets;
using AlfaCore;
using AlfaCore.DataWorkbench;
using AlfaCore.UIThemes;
using AlfaCore.UIThemes.Models;
using PrideRen;
using ITPlan;

namespace ITPlanSolution
{
    [AlfaClass(ClassName = "EditorHandler")]
    public class IndicatorType_EditorHandler : AlfaExecutable
    {
        AlfaDataSet dsIcons; // this dataset is base
        AlfaDataSet dsUIItems;
        string currIconGroup = "";
        string currUIGroup = string.Empty;
        IndicatorType.Visualizaitons? currentVisualizationType; // ViewType combo box
        /// <summary>
        /// Set when the UI style items or the color value combo are loaded; OnExitView only touches
        /// UIItemsRange while this is true.
        /// </summary>
        bool bWidgetRelatedDataLoaded;
        /// <summary>
        /// Set when the icon gallery or icon grid is loaded; OnExitView only touches Icons while
        /// this is true.
        /// </summary>
        bool bIconRelatedDataLoaded;
        private AlfaDataSet widgetsDs;
        record DrillDownViewTypeElement(AlfaViewType ViewType, string ViewTypeName);
        /// <summary>
        /// The array order is the order shown in the drill-down type combo. Array index i
        /// corresponds to dataset row i + 1 in OnGetDrillDownViewTypes.
        /// </summary>
        DrillDownViewTypeElement[] drillDownViewTypesCollection = {
            new DrillDownViewTypeElement(AlfaViewType.ObjectView, Tr.Translate("Standard View")),
            new DrillDownViewTypeElement(AlfaViewType.Report, Tr.Translate("Custom Report")),
            new DrillDownViewTypeElement(AlfaViewType.DataWorkbench, Tr.Translate("Data Workbench")),
        };
        AlfaDataSet drillDownViewTypesDs;
        /// <summary>
        /// Display element for a drill-down target. ToString shows the caption plus the internal
        /// name when they differ, for example Name "SalesRpt", Text "Sales" gives "Sales
        /// (SalesRpt)". OnExitView matches the selected combo text against this string to recover
        /// Name.
        /// </summary>
        record DrillDownViewElement(string Name, string Text)
        {
            public override string ToString()
            {
                return Text != Name ? Text + " (" + Name + ")" : Text;
            }
        }
        AlfaDataSet drillDownViewNamesDs;
        /// <summary>
        /// Starts as the stored type and is replaced whenever the type combo changes;
        /// OnGetDrillDownViewNames lists views for this type.
        /// </summary>
        AlfaViewType currentDrillDownViewType;
        /// <summary>
        /// Once the user changes the type, the stored view name no longer applies, so it is not
        /// preselected in the names combo.
        /// </summary>
        bool bCurrentDrillDownViewTypeChanged;
        IndicatorType it;

        /// <summary>
        /// Deferred so the property groups dataset is only built when its combo first asks for
        /// data.
        /// </summary>
        private Lazy<AlfaDataSet> _propertyGroupsDataSetLazy;

        /// <summary>
        /// Parallel lists built once from the Visualizaitons enum: internal enum names as values,
        /// translated descriptions as display text.
        /// </summary>
        AlfaStrArray? _availableVizualizationTypes;
        AlfaStrArray? _availableVizualizationNames;

        /// <summary>
        /// Per-handler caches of visible reports and data workbenches; null means not yet queried,
        /// an empty array means none were found.
        /// </summary>
        DrillDownViewElement[] _reportViewNames;
        DrillDownViewElement[] _dataWorkBenchViewNames;

        const string CTRL_Widgets = "cmbWidgets";
        const string CTRL_IconGallery = "cmbIconGallery";
        const string CTRL_UIGroups = "cmbUIGroups";
        const string CTRL_Items = "dsItems";
        const string CTRL_DrillDownViewType = "cmbDrillDownViewType";
        const string CTRL_DrillDownViewName = "cmbDrillDownViewName";
        const string CTRL_MeasurementUnit = "edtMeasurementUnit";
        const string CTRL_Caption = "edtCaption";
        const string CTRL_ColorValue = "cmbColorValue";

        [AlfaMethod(ClassName = "EditorHandler", MethodName = "OnEnterView")]
        public void EnterView(IAlfaView aView)
        {
            // Captures aView so the groups dataset is built against its base reference on the
            // first OnGetPropertyGroups call.
            _propertyGroupsDataSetLazy = new Lazy<AlfaDataSet>(() =>
            {
                return new PropertyGroupsDatasetProvider()
                    .CreateGroupsDataSet(Cntx, Cntx.ModelSource.ClassModelManager.PropertyGroups, aView.BaseReference);
            });
        }

        [AlfaMethod(ClassName = "EditorHandler", MethodName = "OnInitComplete")]
        public virtual void OnInitComplete(IAlfaView aView)
        {
            // Kept for the whole session; the icon and UI item loaders and the stored drill-down
            // view name are read from it.
            it = new IndicatorType();
            it.ReadFromReference(Cntx, aView.BaseReference);

            currentDrillDownViewType = it.DrillDownViewType;
        }

        [AlfaMethod(ClassName = "EditorHandler", MethodName = "OnGetPresentationData")]
        public virtual void OnGetIconItems(AlfaPresentationDataSet anObject)
        {
            // The grid is cleared first so it stays empty when no icon group is chosen or loading
            // fails.
            var itemsBehaviour = anObject as PageableDataSetBasedPO;
            itemsBehaviour.DataSet = null;

            string iconGroup = Cntx.GetStrValue(anObject.BaseReference, "IconGroup");
            // A different group discards the cached icons so SetIconsDataset reloads them; with
            // the same group the cached dataset, including user edits, is reused.
            if (iconGroup != currIconGroup)
            {
                dsIcons = null;
                currIconGroup = iconGroup;
            }

            if (string.IsNullOrEmpty(iconGroup))
                return;

            SetIconsDataset(anObject);
        }

        [AlfaMethod(ClassName = "EditorHandler", MethodName = "OnGetPresentationData")]
        public virtual void OnGetUIItems(AlfaPresentationDataSet anObject)
        {
            var itemsBehaviour = anObject as PageableDataSetBasedPO;
            itemsBehaviour.DataSet = null;

            string uiGroupName = Cntx.GetStrValue(anObject.BaseReference, "UIGroupName");
            if (uiGroupName != currUIGroup)
            {
                // Also clears the flag, so an emptied group does not make OnExitView touch
                // UIItemsRange, unless another handler sets it again.
                dsUIItems = null;
                currUIGroup = uiGroupName;
                bWidgetRelatedDataLoaded = false;
            }

            if (string.IsNullOrEmpty(uiGroupName))
                return;

            SetUIItemsDataset(anObject);
        }

        /// <summary>
        /// Loads icons for currIconGroup only when no cached dataset exists; a failure is recorded
        /// on the presentation object rather than thrown.
        /// </summary>
        void SetIconsDataset(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (dsIcons is null)
                {
                    dsIcons = it.GetIconDataSet(Cntx.ModelSource, this.currIconGroup);
                    bIconRelatedDataLoaded = true;
                }

                var itemsBehaviour = anObject as PageableDataSetBasedPO;
                itemsBehaviour.DataSet = dsIcons;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// Same pattern as SetIconsDataset for UI style items of currUIGroup; loading sets the flag
        /// that lets OnExitView save UIItemsRange.
        /// </summary>
        void SetUIItemsDataset(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (dsUIItems is null)
                {
                    dsUIItems = it.GetUIItemsDataSet(Cntx.ModelSource, this.currUIGroup);
                    bWidgetRelatedDataLoaded = true;
                }

                var itemsBehaviour = anObject as PageableDataSetBasedPO;
                itemsBehaviour.DataSet = dsUIItems;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod(ClassName = "EditorHandler", MethodName = "OnGetControlData")]
        public void OnGetIconGallery(IAlfaView aView, IAlfaControl aCtrl)
        {
            aCtrl.DataSet = null;

            SetIconGalleryDataset(aView, aCtrl);
        }

        [AlfaMethod(ClassName = "EditorHandler", MethodName = "OnGetControlData")]
        public void OnGetUIGroups(IAlfaView aView, IAlfaControl aCtrl)
        {
            aCtrl.DataSet = null;

            // A color value UI item and a style group are mutually exclusive: with a color item
            // chosen, the groups combo is disabled and nothing is preselected.
            string currVal, colorValueItem = Cntx.GetStrValue(aView.BaseReference, "ColorValueUIItem");
            if (string.IsNullOrEmpty(colorValueItem))
            {
                currVal = Cntx.GetStrValue(aView.BaseReference, "UIGroupName");
                aCtrl.Enabled = true;
            }
            else
            {
                currVal = string.Empty;
                aCtrl.Enabled = false;
            }
            SetUIGroupsDataSet(aView, aCtrl, currVal);
        }

        [AlfaMethod(ClassName = "EditorHandler", MethodName = "OnGetControlData")]
        public void OnGetColorValueUIGroupsAndItems(IAlfaView aView, IAlfaControl aCtrl)
        {
            aCtrl.DataSet = null;

            // Lists qualified UI item names restricted to style groups of type Custom.
            var ds = UIThemeUtility.CreateOrderedUIItemsQualifiedNamesDataSet(Cntx.ModelSource, 
                gr => gr.Type == UIStyleGroupType.Custom,
                true);

            // Null is folded to empty so the comparison below and the control data are never null.
            string selectedValue = Cntx.GetStrValue(aView.BaseReference, "ColorValueUIItem") ?? string.Empty;

            if (selectedValue != string.Empty)
            {
                ds.Select(selectedValue);
            }

            aCtrl.DataSet = ds;
            aCtrl.Data = selectedValue;

            // Setting the flag here makes OnExitView clear UIItemsRange when no style group is set,
            // even when the items grid was never opened.
            this.bWidgetRelatedDataLoaded = true;
        }

        void SetIconGalleryDataset(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Reads NAME from ALFA_GUIDEF rows of type IconGroupDef. A blank row inserted at
                // index 0 allows choosing no group.
                AlfaSql sqlText = new AlfaSql("ALFA_GUIDEF", "NAME", "NAME");
                sqlText.Where = "TYPE ='IconGroupDef'";
                AlfaDataSet ds = Cntx.GetDataSet(sqlText);
                ds.InsertRow(0);
                string iconGroup = Cntx.GetStrValue(aView.BaseReference, "IconGroup");
                ds.Select(iconGroup);
                aCtrl.DataSet = ds;
                // Setting the flag here lets OnExitView clear Icons when the group was emptied,
                // even if the icon grid was never shown.
                bIconRelatedDataLoaded = true;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        void SetUIGroupsDataSet(IAlfaView aView, IAlfaControl aCtrl, string selectedValue)
        {
            try
            {
                // Only Custom style groups are offered, matching the filter used for the color
                // value items.
                var gr = Cntx.ModelSource.ThemeManager.StyleGroups
                    .Where(gr => gr.Type == UIStyleGroupType.Custom)
                    .Select(gr => gr.Name);
                var ds = Cntx.CreateStringDataSet(gr, true, true, false);

                ds.Select(selectedValue);

                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        [AlfaMethod(ClassName = "EditorHandler", MethodName = "OnGetControlData")]
        public virtual void OnGetVisualizationTypes(IAlfaView aView, IAlfaControl aCtrl)
        {
            // The enum lists are built only on the first call and reused afterwards; the dataset
            // itself is recreated each time.
            if (_availableVizualizationTypes == null)
            {
                AlfaStrArray internalNames = new();
                AlfaStrArray externalNames = new();

                foreach (IndicatorType.Visualizaitons vType in Enum.GetValues(typeof(IndicatorType.Visualizaitons)))
                {
                    internalNames.Add(vType.ToString());
                    externalNames.Add(Tr.Translate(vType.GetDescription()));
                }

                _availableVizualizationTypes = internalNames;
                _availableVizualizationNames = externalNames;
            }

            try
            {
                AlfaDataSet ds = Cntx.CreateStringDataSet(
                    _availableVizualizationTypes,
                    _availableVizualizationNames, true, false);

                string viewType = Cntx.GetStrValue(aView.BaseReference, "ViewType");

                // A record with no ViewType shows Widget as selected.
                if (string.IsNullOrEmpty(viewType))
                {
                    viewType = IndicatorType.Visualizaitons.Widget.ToString();
                }

                ds.Select(viewType);
                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        [AlfaMethod(ClassName = "EditorHandler", MethodName = "OnGetControlData")]
        public void OnGetPropertyGroups(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Requires EnterView to have set the lazy field; the first access builds the dataset,
            // later ones reuse it.
            aCtrl.DataSet = _propertyGroupsDataSetLazy.Value;
        }

        [AlfaMethod(ClassName = "EditorHandler", MethodName = "OnGetControlData")]
        public virtual void OnGetWidgets(IAlfaView aView, IAlfaControl aCtrl)
        {
            aCtrl.DataSet = null;

            // View widgets sorted by internal name, with caption and hint translated.
            var watSortedWidgets = this.Cntx.ModelSource.ViewManager.GetWidgetsOfType(AlfaWidget.Types.View, false)
                .Select(wdg => new
                {
                    Name = wdg.Name,
                    Hint = Tr.TranslateMM(wdg.Hint),
                    Caption = Tr.TranslateMM(wdg.Caption),
                })
                .OrderBy(n => n.Name);

            var dsHeader = new AlfaStrArray();
            dsHeader.Add("Caption");
            dsHeader.Add("Hint");
            dsHeader.Add("Name");
            var widgetsDs = new AlfaDataSet(dsHeader);
            // Leading empty row so no widget can be selected.
            widgetsDs.AddEmptyRow();

            foreach (var item in watSortedWidgets)
            {
                var row = widgetsDs.AddEmptyRow();

                // Widgets without a caption show their name instead.
                string captionToAdd = string.IsNullOrEmpty(item.Caption) ? item.Name : item.Caption;
                row[0].Set(captionToAdd);
                row[1].Set(item.Hint);
                row[2].Set(item.Name);
            }

            string activeViewReference = Cntx.GetStrValue(aView.BaseReference, "ViewName");
            // The stored ViewName is looked up in the Name column; -1 leaves nothing selected.
            int activeViewIndex = widgetsDs.FindRowIndexByValue("Name", activeViewReference);
            if (activeViewIndex != -1)
            {
                widgetsDs.Select(activeViewIndex, true);
            }

            aCtrl.DataSet = widgetsDs;
        }

        [AlfaMethod(ClassName = "EditorHandler", MethodName = "OnGetControlData")]
        public void OnGetDrillDownViewTypes(IAlfaView aView, IAlfaControl aCtrl)
        {
            aCtrl.DataSet = null;
            // Built once and then reused, so the selection held in the cached dataset survives
            // later refreshes.
            if (this.drillDownViewTypesDs is null)
            {
                var ds = Cntx.CreateStringDataSet(this.drillDownViewTypesCollection.Select(itm => itm.ViewTypeName), false, true, false);

                // The stored type is read from the view's current base reference.
                IndicatorType ind = new();
                ind.ReadFromReference(this.Cntx, aView.BaseReference);

                var vt = ind.DrillDownViewType;
                this.currentDrillDownViewType = vt; // setting the backing field to store its first value and allow comparison in the OnChange action
                if ( vt != AlfaViewType.None)
                {
                    var i = Array.FindIndex(this.drillDownViewTypesCollection, itm => itm.ViewType == vt );
                    // Example: Report is array index 1, so dataset row 2 is selected.
                    if (i >= 0)
                        ds.Select(i + 1); // SELECT THE ITEM FROM THE DATASET, NOT FROM THE ARRAY
                }
                
                this.drillDownViewTypesDs = ds;
            }
            aCtrl.DataSet = this.drillDownViewTypesDs;
        }

        [AlfaMethod(ClassName = "EditorHandler", MethodName = "OnPutControlData")]
        public void OnDownViewTypeChange(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Runs when the type combo is changed. The names cache is dropped so the next names
            // request rebuilds the list for the new type.
            this.currentDrillDownViewType = GetDrillDownViewTypeFromDs();
            this.drillDownViewNamesDs = null;
            this.bCurrentDrillDownViewTypeChanged = true;
        }

        AlfaViewType GetDrillDownViewTypeFromDs()
        {
            // Column 0 holds the translated type name; it is mapped back through ViewTypeName.
            // Text matching no entry yields the enum's default value.
            string currentStr = this.drillDownViewTypesDs.GetSelectedValue(0);
            if (string.IsNullOrEmpty(currentStr))
                return AlfaViewType.None;

            else
                return this.drillDownViewTypesCollection.Where(itm => itm.ViewTypeName == currentStr)
                    .Select(itm => itm.ViewType).FirstOrDefault();
        }

        [AlfaMethod(ClassName = "EditorHandler", MethodName = "OnGetControlData")]
        public void OnGetDrillDownViewNames(IAlfaView aView, IAlfaControl aCtrl)
        {
            aCtrl.DataSet = null;
            if (this.drillDownViewNamesDs == null)
            {
                // With no type there is nothing to list; no cache is stored, so a later call
                // retries after a type is chosen.
                if (this.currentDrillDownViewType == AlfaViewType.None)
                    return;

                var vMan = Cntx.ModelSource.ViewManager;
                DrillDownViewElement[] toolBoxes = this.GetDrillDownViewNames(this.currentDrillDownViewType).ToArray();


                var ds = Cntx.CreateStringDataSet(toolBoxes.Select(itm => itm.ToString()), false, true, false);

                // The stored view name is preselected only while the type is still the one loaded
                // from the record, matched by Name, not by display text.
                if (!this.bCurrentDrillDownViewTypeChanged)
                {
                    var currVal = this.it.DrillDownViewName; // setting the new value if the view name has not been changed
                    if (!string.IsNullOrEmpty(currVal))
                    {
                        var i = Array.FindIndex( toolBoxes, itm => itm.Name == currVal);
                        if (i >= 0)
                            ds.Select(i + 1); // SELECT THE ITEM FROM THE DATASET, NOT FROM THE ARRAY
                    }
                }

                this.drillDownViewNamesDs = ds;
            }
            
            aCtrl.DataSet = this.drillDownViewNamesDs;
        }

        IEnumerable<DrillDownViewElement> GetReportViewNames()
        {
            if (this._reportViewNames is null)
            {
                // Only reports whose VISIBILITY column equals "Visible" are offered.
                var sql = new AlfaSql("ALFA_REPORT", String.Join(",", new string[] { "NAME", "CAPTION" }))
                {
                    Where = "VISIBILITY" + "='" + QuanoLix.Visibility.Visible.ToString() + "'"
                };
                var ds = Cntx.GetDataSet(sql);
                if ( AlfaDataSet.IsNullOrEmpty(ds))
                {
                    this._reportViewNames = [];
                }
                else
                {
                    int nameIdx = ds.GetColIndex("NAME");
                    int captIdx = ds.GetColIndex("CAPTION");

                    // Reports without a caption use their name as Text, so ToString shows the name
                    // alone.
                    DrillDownViewElement StringMapper(AlfaDataSetRow row)
                    {
                        string name = row.GetString(nameIdx, false);
                        string caption = row.GetString(captIdx, true);
                        return new DrillDownViewElement(name, string.IsNullOrEmpty(caption) ? name : caption);
                    }

                    // Sorted by display text and cached for later calls.
                    this._reportViewNames = ds.Rows.Enumerate().Select(r=> StringMapper(r)).OrderBy(el=>el.Text).ToArray();
                }
            }

            return this._reportViewNames;
        }

        IEnumerable<DrillDownViewElement> GetDataWorkBenchViewNames()
        {
            if (this._dataWorkBenchViewNames is null)
            {
                var sql = new AlfaSql("ALFA_DATAWORKBENCH", String.Join(",", new string[] { "NAME", "CONTENT" }));
                var ds = Cntx.GetDataSet(sql);
                if (AlfaDataSet.IsNullOrEmpty(ds))
                {
                    this._dataWorkBenchViewNames = [];
                }
                else
                {
                    int nameIdx = ds.GetColIndex("NAME");
                    int contentIdx = ds.GetColIndex("CONTENT");

                    // Yields at most one element per row: rows with empty CONTENT, or whose parsed
                    // definition is not Visible, produce nothing.
                    IEnumerable<DrillDownViewElement> StringMapper(AlfaDataSetRow row)
                    {
                        string content = row.GetString(contentIdx, false);
                        if ( !string.IsNullOrEmpty(content))
                        {
                            DataWorkbenchDef dw = new DataWorkbenchDef();
                            XmlSerializableUtils.ReadXml(dw, dw.XmlElementTag, content);
                            if ( dw.Visibility == Visibility.Visible )
                            {
                                string name = row.GetString(nameIdx, false);
                                // Name doubles as Text, so these entries display just the name.
                                yield return new DrillDownViewElement(name, name);
                            }
                        }
                    }

                    // SelectMany drops the skipped rows; the result is sorted by name and cached.
                    this._dataWorkBenchViewNames = ds.Rows.SelectMany(r => StringMapper(r)).OrderBy(itm=>itm.Text).ToArray();
                }
            }

            return this._dataWorkBenchViewNames;
        }


        /// <summary>
        /// Object views are filtered from the view manager on every call, while reports and data
        /// workbenches come from their caches. Any other type, including None, throws, so callers
        /// check for None before calling.
        /// </summary>
        IEnumerable<DrillDownViewElement> GetDrillDownViewNames(AlfaViewType vt)
        {
            AlfaModelSource ms = this.Cntx.ModelSource;
            IEnumerable<DrillDownViewElement> names = null;
            switch (vt)
            {
                case AlfaViewType.ObjectView:
                    names = ms.ViewManager.Views.Where(vw => vw.Visibility == Visibility.Visible)
                        .Select(vw => new DrillDownViewElement(vw.Name, string.IsNullOrEmpty(vw.Caption) ? vw.Name : vw.Caption))
                        .OrderBy(itm => itm.Text);
                        
                    break;
                case AlfaViewType.DataWorkbench:
                    names = this.GetDataWorkBenchViewNames();
                    break;
                case AlfaViewType.Report:
                    names = this.GetReportViewNames();
                    break;

                default: throw new AlfaSolutionException(string.Format(Tr.Translate("View Type {0} cannot be used."),vt));
            }

            return names;
        }

        [AlfaMethod(ClassName = "EditorHandler", MethodName = "OnGetControlData")]
        public void OnGetMeasurementUnits(IAlfaView aView, IAlfaControl aCtrl)
        {
            // When the cbDefaultCurrency checkbox data parses as true, the unit combo is disabled
            // and gets no dataset.
            var ctrl = aView.FindControl("cbDefaultCurrency");

            if (!string.IsNullOrEmpty(ctrl.Data) && bool.Parse(ctrl.Data))
            {
                aCtrl.Enabled = false;
                return;
            }

            aCtrl.Enabled = true;
            // Currencies and measurement units are combined into one list. REFSTR becomes the row
            // reference and NAME the displayed value.
            const string sql = "SELECT REFSTR, NAME FROM CURRENCY\r\nUNION\r\nSELECT REFSTR, NAME FROM MEASUREMENTUNIT";
            var ds = Cntx.ModelSource.GetDataSetSql(sql);
            var measurment = Cntx.GetRefValue(aView.BaseReference, "MeasurementUnit");

            var newDs = new AlfaDataSet("Name");

            for (var i = 0; i < ds.Rows.Count; i++)
            {
                var row = ds.Rows[i];

                var rowToAdd = new AlfaDataSetRow()
                {
                    Reference = new AlfaReference(row.GetString(0, true))
                };
                rowToAdd.Values.Add(AlfaValue.MakeValue(row.GetString(1, true)));

                newDs.Rows.Add(rowToAdd);

                // The row whose reference equals the stored MeasurementUnit is selected.
                if (measurment.Equals(rowToAdd.Reference))
                {
                    newDs.Select(i);
                }
            }

            //inserting empty row
            var emptyRow = new AlfaDataSetRow();
            // Empty first row so no unit can be chosen.
            newDs.Rows.Insert(0, emptyRow);

            aCtrl.DataSet = newDs;
        }

        /// <summary>
        /// Writes back only on a confirmed exit with no earlier error. Range and default value
        /// checks run first; if either throws, the catch records the error and no later values are
        /// written.
        /// </summary>
        [AlfaMethod(ClassName = "EditorHandler", MethodName = "OnExitView")]
        public virtual void OnExitView(IAlfaView aView, bool bRes)
        {
            if (bRes == false)
                return;

            if (aView.ErrorState.IsError)
                return;

            try
            {
                var ref1 = aView.BaseReference;

                var range = CheckRange(ref1);
                CheckDefaultValue(ref1, range);
                if (bIconRelatedDataLoaded)
                {
                    string iconGroup = Cntx.GetStrValue(ref1, "IconGroup");
                    // An empty group clears Icons. A chosen group writes the icon dataset only if
                    // it was loaded; otherwise the stored Icons are left unchanged.
                    if (iconGroup != "")
                    {
                        if (dsIcons is not null)
                        {
                            string icons = IndicatorVisualization.GetIconDataSetText(dsIcons);
                            Cntx.PutValue(ref1, "Icons", icons);
                        }
                    }
                    else
                    {
                        Cntx.ClearValue(ref1, "Icons");
                    }
                }

                if (this.bWidgetRelatedDataLoaded)
                {
                    // Same rule as Icons: an empty style group clears UIItemsRange, and a loaded
                    // item dataset is written back as text.
                    if (string.IsNullOrEmpty(Cntx.GetStrValue(ref1, "UIGroupName")))
                    {
                        Cntx.ClearValue(ref1, "UIItemsRange");
                    }
                    else if (dsUIItems is not null)
                    {
                        string uiItems = IndicatorType.GetUIItemsDataSetText(dsUIItems);
                        Cntx.PutValue(ref1, "UIItemsRange", uiItems);
                    }
                }

                // Runs only if the type combo was populated. The selected name text is matched
                // against the display strings to recover the internal name.
                if (this.drillDownViewTypesDs is not null)
                {
                    var vt = this.GetDrillDownViewTypeFromDs();
                    if (vt != AlfaViewType.None)
                    {
                        var vCaption = this.drillDownViewNamesDs.GetSelectedValue(0);
                        if (string.IsNullOrEmpty(vCaption))
                        {
                            vt = AlfaViewType.None;
                        }
                        else
                        {
                            var vName = this.GetDrillDownViewNames(vt)
                                .Where(itm=> itm.ToString() == vCaption)
                                .Select(itm => itm.Name)
                                .FirstOrDefault();

                            if (string.IsNullOrEmpty(vName))
                            {
                                vt = AlfaViewType.None;
                            }
                            else
                            {
                                // Example: type Report with name SalesRpt is stored as
                                // "Report:SalesRpt".
                                string vTypeAndName = vt.ToString() + ":" + vName;
                                Cntx.PutValue(ref1, "DrillDownView", vTypeAndName);
                            }
                        }
                    }

                    // A missing type, an empty name selection or an unmatched name all clear
                    // DrillDownView.
                    if (vt == AlfaViewType.None)
                        Cntx.ClearValue(ref1, "DrillDownView");

                }
                // Called last, after all values have been written.
                EvaluationManager.Reset(Cntx);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// Checks that the default Value fits the parsed range. It is skipped when the range or the
        /// value is empty, and throws when no entry matches.
        /// </summary>
        void CheckDefaultValue(AlfaReference aBaseRef, AlfaStrArray range)
        {
            if (range == null || range.Count == 0)
                return;

            string def = Cntx.GetStrValue(aBaseRef, "Value", false).Trim();
            if (string.IsNullOrEmpty(def))
                return;

            bool bDefFound = false;

            for (int i = 0; i < range.Count; i++)
            {
                string interval = range[i].Replace(" ", "");

                // Spaces are removed before matching, so "6 - 10" becomes "6-10". Example: default
                // "6" matches "6-10" by its "6-" prefix.
                if (interval.StartsWith(def + "-"))
                {
                    bDefFound = true;
                    break;
                }


                // Covers a special case, where the range contains a singula number, representing the upper limit of a real valued interval.
                if (range.Count == 1 && i == 0)
                {
                    double lowerBound = double.MinValue, upperBound = double.MinValue,
                        defVal;

                    // Example: single entry "0-100" and default "50": the prefix test fails, but
                    // if IsInterval returns bounds 0 and 100, then 50 lies within them and is
                    // accepted.
                    if (IndicatorLookupTableSourceRange.IsInterval(interval, ref lowerBound, ref upperBound)
                        && double.TryParse(def, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out defVal)
                        )
                    {
                        if (defVal <= upperBound && defVal >= lowerBound)
                            bDefFound = true;
                    }
                }
            }

            if (!bDefFound)
                throw new AlfaSolutionException(
                    string.Format(Tr.Translate(AlfaError.INDICATORTYPE_DEFAULTVALUE_NOTVALID), def));
        }

        /// <summary>
        /// Returns null when Range is blank, which makes CheckDefaultValue skip its check.
        /// Otherwise returns the non-blank entries.
        /// </summary>
        AlfaStrArray? CheckRange(AlfaReference aBaseRef)
        {
            string range = Cntx.GetStrValue(aBaseRef, "Range", false).Trim();

            if (string.IsNullOrEmpty(range))
                return null;

            AlfaStrArray rangeLst = new AlfaStrArray();
            rangeLst.Set(range);

            // Removing empty entries for the list
            for (int i = rangeLst.Count - 1; i >= 0; i--)
            {
                if (rangeLst[i].Trim() == "")
                    rangeLst.RemoveAt(i);
            }

            if (rangeLst.Count == 0)
                return rangeLst;

            // A single "Number:" entry is returned without the length check.
            if (rangeLst.Count == 1 && rangeLst[0].IndexOf("Number:") == 0)
                return rangeLst;


            // Each entry may be at most 128 characters; a 130-character entry throws with the
            // entry and the limit in the message.
            int nMaxSize = 128;
            for (int i = 0; i < rangeLst.Count; i++)
            {
                if (rangeLst[i].Length > nMaxSize)
                    throw new Exception(string.Format(SolTr.Translate("Value {0} exceeds allowed length {1}."), rangeLst[i], nMaxSize));
            }

            return rangeLst;
        }
    }
}

/*
 * Drives a "set all" editor: one value chosen in a template row is copied to many objects for the
 * included properties, role types or indicators. Entering the view inserts that template as row 0
 * of objectDs and builds a checklist of eligible entries of the current mode's type. Presentation
 * callbacks show the checklist, then rebuild objectDs columns for the ticked entries with ranges
 * and read-only flags. The update button copies row 0 into every other row. A confirmed exit
 * writes the row 0 values to the instances behind rows 1 onward. Column numbers double as indexes
 * into includedProperties, and exit writes nothing unless the object data set was built first.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Linq;
using Attribute = AlfaCore.AlfaMethodAttribute;
using Class = AlfaCore.AlfaClassAttribute;

namespace ITPlanSolution
{
    [Class("EditorHandler")]
    public class EditableClassView_SetAllEditorHandler : EditableClassView_EditorHandlerBase
    {
        /// <summary>
        /// Checklist of eligible entries for the current mode; each row's Tag is its
        /// AlfaQueryProperty.
        /// </summary>
        private AlfaDataSet allPropertiesToSet;

        /// <summary>
        /// Properties list taken from the view's configuration data; rows are copied from it, never
        /// edited in place.
        /// </summary>
        private AlfaDataSet originalPropsDs;

        /// <summary>
        /// Entries ticked in the checklist, captured when the object data set is built; null or
        /// empty makes exit write nothing.
        /// </summary>
        private List<AlfaQueryProperty> selectedPropsToSet;

        // CONSTANT:
        private const string captionControlName = "IncludedPropertiesCaptionText";

        /// <summary>
        /// Each of the three set-all modes has its own translated caption; any other mode value
        /// yields an empty caption.
        /// </summary>
        public static string GetViewCaption(EditableClassView_EditData.SetAllModeType aMode)
        {
            switch (aMode)
            {
                case EditableClassView_EditData.SetAllModeType.Properties:
                    return SolTr.Translate("Set identical values on previously selected objects for all included properties");

                case EditableClassView_EditData.SetAllModeType.Roles:
                    return SolTr.Translate("Set identical values on previously selected objects for all included role types");

                case EditableClassView_EditData.SetAllModeType.Indicators:
                    return SolTr.Translate("Set identical values on previously selected objects for all included indicators");

                default:
                    return string.Empty;
            }
        }

        [Attribute("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                InitEditData(aView);

                // The caption control is optional; when it is absent, the caption is simply not
                // shown.
                var controlToSetHeader = aView.FindControl(captionControlName);
                if (controlToSetHeader != null)
                {
                    controlToSetHeader.Data = GetViewCaption(editData.SetAllMode);
                }

                // Row 0 becomes the highlighted, selected template row. Every later step reads the
                // new values from Rows[0] and treats rows from index 1 onward as the objects to
                // change.
                var firstRow = objectDs.InsertRow(0);
                firstRow.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.Color.Bisque);
                firstRow.IsSelected = true;

                // Rows after the template cannot be selected, so the template stays the only
                // selected row; cell info is created for every column of these rows.
                foreach (var row in objectDs.Rows.Enumerate().Skip(1))
                {
                    row.IsSelectable = false;
                    for (int index = 0; index < objectDs.Columns.Count; index++)
                        row.CreateCellInfo(index, true);
                }

                // The configuration must be placed in the view globals before entry; without it
                // the exception below is caught and shown as the view's error.
                var configData = (EditableClassView_ConfigurationData)aView.Globals["EditableClassView_ConfigurationData"];
                if (configData == null)
                    throw new AlfaSolutionException(AlfaCore.Tr.TranslateMM("No configuration data provided."));

                originalPropsDs = configData.PropertiesDs;
                // Starts from an empty copy that keeps the column info, so the checklist has the
                // same layout as the original properties list.
                var setAllPropsDs = originalPropsDs.CreateEmptyCopy(bCopyInfo: true);

                // Maps the mode to the query property type string; Roles and any unlisted mode
                // both map to "RoleType".
                var propTypeToSelect = editData.SetAllMode == EditableClassView_EditData.SetAllModeType.Properties ? "Property" :
                                       editData.SetAllMode == EditableClassView_EditData.SetAllModeType.Indicators ? "Indicator" : "RoleType";

                // Keeps names of included entries of that type that are neither hidden in the
                // editor nor view-only, that have a field definition, and whose custom enum
                // provider is absent or undefined.
                var includedPropsToSelect = this.includedProperties
                    .Where(aQp =>
                        aQp.Type == propTypeToSelect && !this.reportDef.IsHiddenInEditorProperty(aQp)
                            && !this.reportDef.IsViewOnlyProperty(aQp)
                            && this.reportDef.GetFieldDef(aQp) is { } fieldDef
                            && (fieldDef.CustomEnumProvider == null || !fieldDef.CustomEnumProvider.IsDefined())
                    )
                    .Select(p => p.Name)
                    .ToArray();

                // Copies the matching rows of the original list by type and name, keeping that
                // list's order; included entries with no row there do not appear.
                foreach (var row in originalPropsDs.Rows.Enumerate()
                                .Select(row => new { row, qp = (AlfaQueryProperty)row.Tag })
                                .Where(r => r.qp.Type == propTypeToSelect && includedPropsToSelect.Any(p => p == r.qp.Name))
                                .Select(a => a.row.CreateCopy(true)))
                    setAllPropsDs.AddRow(row, false);

                // Every copied row starts unticked through the report definition, so the user opts
                // each entry in.
                EditableClassViewReportDef.SetAllPropsSelected(setAllPropsDs, false);

                // Hide the property type column and rename the selection column.
                AlfaDataSetInfo setAllInfo = setAllPropsDs.Info;
                
                // Only the display info loses the type column; the row values keep it, and a
                // missing column is ignored.
                AlfaDataSetColInfo typeColumnInfo = setAllInfo.FindColumnByIndex(this.reportDef.GetPropertyTypeColumnIndex(setAllPropsDs));
                if (typeColumnInfo != null)
                {
                    setAllInfo.RemoveColInfo(typeColumnInfo);
                }
                // The selection column is relabelled "Include" to act as the tick box for set-all.
                AlfaDataSetColInfo selectionColumnInfo = setAllInfo.FindColumnByIndex(this.reportDef.GetSelectedColumnIndex(setAllPropsDs));
                if (selectionColumnInfo != null)
                {
                    selectionColumnInfo.ShowName = SolTr.Translate("Include");
                }
                
                allPropertiesToSet = setAllPropsDs;

                // Fills objectDs with the values of the included properties, with role filling
                // requested, so the rows below the template show current values.
                ExtendedDataSetHelper.FillExtendedDataSetWithOptions(
                    ms,
                    objectDs,
                    this.includedProperties,
                    true,
                    ExtendedDataSetHelper.DataSetFillOptions.FillRoles,
                    false,
                    false);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Supplies the checklist built on entry; the presentation object is used as a
        /// PageableDataSetBasedPO.
        /// </summary>
        [Attribute("EditorHandler", "OnGetPresentationData")]
        public void OnGetPropertiesDataSet(AlfaPresentationDataSet anObject)
        {
            (anObject as PageableDataSetBasedPO)!.DataSet = this.allPropertiesToSet;
        }

        [Attribute("EditorHandler", "OnGetPresentationData")]
        public void OnGetObjectDataSet(AlfaPresentationDataSet anObject) {
            // Records, by row index, which checklist rows are ticked. This runs before each
            // rebuild of the object data set, so it reflects the ticks at that moment.
            selectedPropsToSet = this.allPropertiesToSet.Rows.Enumerate().Where((row, index) => EditableClassViewReportDef.IsPropertySelected(index, this.allPropertiesToSet)).Select(r => (AlfaQueryProperty)r.Tag).ToList();

            // All columns are dropped and only ticked entries get column info again, so unticked
            // entries are neither shown nor written.
            objectDs.Info.Columns.Clear();
            objectDs.Info.FixedColCount = 0;

            // The roles enum provider is created only in Roles mode; the RoleType branch below
            // relies on it.
            if (editData.SetAllMode == EditableClassView_EditData.SetAllModeType.Roles) {
                rolesEnumProvider = new RolesEnumProvider(this);
            }

            // The indicator type cache and the evaluation manager exist only in Indicators mode;
            // the Indicator branch below uses both.
            Dictionary<AlfaReference, IndicatorType> indicatorTypes = null;
            EvaluationManager evaluationManager = null;
            if (editData.SetAllMode == EditableClassView_EditData.SetAllModeType.Indicators) {
                indicatorTypes = new Dictionary<AlfaReference, IndicatorType>();
                evaluationManager = new EvaluationManager(this.Cntx);
            }

            AlfaPropertyArray propertyArray = null;
            // Class properties are looked up only in Properties mode, for the Property branch.
            if (editData.SetAllMode == EditableClassView_EditData.SetAllModeType.Properties) {
                propertyArray = ms.GetClassProperties(reportDef.ClassName);
            }

            // Original column captions come from the objects being edited, looked up by the same
            // column index.
            var origColInfos = editData.ObjectsToEdit.Info.Columns;
            ISet<EditableClassViewReportDef.EditableClassViewFieldIdDef> disabledMassUpdateFields = this.reportDef.GetMassUpdateDisabledFields(ms);

            // Column index equals the position in includedProperties. The update methods rely on
            // this when they read includedProperties[colNo].
            for (int qpIndex = 0; qpIndex < includedProperties.Count; qpIndex++) {
                AlfaQueryProperty qp = includedProperties[qpIndex];
                //Property should be masss updated <=> property is present in the dataset provided by handler
                if (selectedPropsToSet.Any(sp => sp.Type == qp.Type && sp.Name == qp.Name)) {
                    // Uses the original caption when a column info exists for that index,
                    // otherwise the raw property name.
                    var origInfo = origColInfos.FindByColIndex(qpIndex);
                    var colName = origInfo == null ? qp.Name : origInfo.ShowName;
                    var col = objectDs.Info.CreateColInfo(colName, qpIndex);
                    // Fields the report definition blocks for mass update still appear, but
                    // read-only, and get no range.
                    if (disabledMassUpdateFields.Contains(new EditableClassViewReportDef.EditableClassViewFieldIdDef(qp))) {
                        col.ReadOnly = true;
                        continue;
                    }
                    col.ReadOnly = false;
                    switch (qp.Type) {
                        case "Property": {
                            var prop = propertyArray.Find(qp.Name);
                            // A name not found among the class properties yields a read-only
                            // column, which UpdateProperties then skips.
                            if (prop == null) {
                                col.ReadOnly = true;
                                continue;
                            }

                            // Properties with enum info get an enum range; only true Enum
                            // properties are limited to a fixed list.
                            if (prop.EnumInfo.HasContent()) {
                                var enumDs = ms.Context.CreateEnumDataSet(prop.EnumInfo, true, true);

                                col.Range = enumDs;
                                if (prop.Type == AlfaValueType.Enum) {
                                    col.ChoicePresentationStyle = InplaceEditChoicePresentationStyle.FixedList;
                                }
                            }

                            // For reference properties, only fixed-list styles get a range. The
                            // range is kept only when the reference data is reported as
                            // SameForAllRows; otherwise the column becomes read-only.
                            if (prop.Type == AlfaValueType.Reference) {
                                var listPresentationStyle = GetListPresentationStyle(qp);
                                col.ChoicePresentationStyle = listPresentationStyle;
                                if (!IsChoicePresentationStyleFixedList(listPresentationStyle)) {
                                    continue;
                                }
                                var rangeDataSet = CreateRangeDataSet();

                                var propReferenceData = AddPropertyReferenceDataToRangeDataSet(prop, rangeDataSet, AlfaReference.Empty);
                                if (propReferenceData != SelectorQueryType.SameForAllRows) {
                                    col.ReadOnly = true;
                                    continue;
                                }
                                col.Range = rangeDataSet;
                                continue;
                            }

                            // Status offers the comma-separated status set of the class's release
                            // status definition; without a definition it stays editable with no
                            // range.
                            if (qp.Name == "Status") {
                                var relStatus = this.Cntx.ReleaseStatusManager.GetReleaseStatusDef(reportDef.ClassName);
                                if (relStatus == null) {
                                    continue;
                                }
                                var relStatusDs = this.Cntx.CreateStringDataSet(new AlfaStrArray(relStatus.StatusSet, ','), false, false);
                                col.Range = relStatusDs;
                                continue;
                            }

                            // ObjectState offers the translated state names, then falls through to
                            // the color check because no continue follows.
                            if (qp.Name == "ObjectState") {
                                var stateNames = ObjectStateManager.GetStateNames(this.Cntx);
                                var stateDataSet = this.Cntx.CreateStringDataSet(stateNames, false, false);
                                CommonUtil.TranslateMMDataSet(stateDataSet);
                                
                                col.Range = stateDataSet;
                            }

                            if (reportDef.IsColorProperty(qp)) {
                                col.SubType = AlfaDataSetColSubType.Color;
                            }

                            break;
                        }
                        // Role types with a non-fixed-list style stay editable without a range. A
                        // fixed list needs global or instance-dependent providers and a non-null
                        // roles data set; otherwise the column is read-only.
                        case "RoleType": {
                            var listPresentationStyle = GetListPresentationStyle(qp);
                            col.ChoicePresentationStyle = listPresentationStyle;
                            if (!IsChoicePresentationStyleFixedList(listPresentationStyle)) {
                                continue;
                            }
                            (bool allowsGlobal, bool allowsInstanceDependent) = this.GetAllowedRoleTypeProviders(qp);
                            if (!allowsGlobal && !allowsInstanceDependent) {
                                col.ReadOnly = true;
                                continue;
                            }
                            var instanceIndependentRolesDataSet = rolesEnumProvider.GetInstanceIndependentRolesDataSet(allowsGlobal, allowsInstanceDependent);
                            if (instanceIndependentRolesDataSet != null) {
                                col.Range = instanceIndependentRolesDataSet;
                            } else {
                                col.ReadOnly = true;
                            }
                            break;
                        }
                        // Indicator types are fetched once per reference and cached. Non-editable
                        // types make the column read-only; editable ones use the type's range when
                        // it has one.
                        case "Indicator": {
                            if (!indicatorTypes.TryGetValue(qp.Reference, out IndicatorType indicatorType)) {
                                indicatorType = evaluationManager.GetIndicatorType(qp.Reference);
                                indicatorTypes.Add(qp.Reference, indicatorType);
                            }

                            if (!indicatorType.IsEditable) {
                                col.ReadOnly = true;
                            }
                            else if (indicatorType.RangeDataSet != null) {
                                col.Range = indicatorType.RangeDataSet;
                            }

                            break;
                        }
                    }
                    
                }
            }

            (anObject as PageableDataSetBasedPO)!.DataSet = objectDs;
        }

        /// <summary>
        /// Passes the selector info and column of the look-ahead request to the shared selector
        /// setup.
        /// </summary>
        [Attribute("EditorHandler", "OnGetSelector")]
        public void OnGetLookAheadSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
            this.SetLookAheadSelectorInfo(anInfo.SelectorInfo, anInfo.Column);
        }

        /// <summary>
        /// Copies each writable template value from row 0 into every other row so the user sees the
        /// result before confirming.
        /// </summary>
        [Attribute("EditorHandler", "OnButtonClick")]
        public void OnUpdate(IAlfaView aView, IAlfaControl aBtn)
        {
            if (AlfaDataSet.IsNullOrEmpty(this.objectDs))
                return;
            var ds = this.objectDs;

            var infoArray = ds.Info.Columns;

            // Groups columns by referenced object so each image is fetched once. For example, if
            // columns 2 and 5 both hold reference R, refProps[R] is {2, 5}, and one image for R is
            // written to both columns.
            Dictionary<AlfaReference, ISet<int>> refProps = new Dictionary<AlfaReference, ISet<int>>();
            ISet<int> emptyRefProps = new HashSet<int>();

            var firstRow = ds.Rows[0];
            var setAllValues = firstRow.Values;

            for (int colNo = 0; colNo < ds.Columns.Count; colNo++) {
                var ci = infoArray.FindByColIndex(colNo);
                // Columns without info or marked read-only keep their per-row values.
                if (ci == null || ci.ReadOnly)
                    continue;

                AlfaValue val = setAllValues[colNo];

                if (val is AlfaRefValue refValue) {
                    if (refValue.Defined()) {
                        AlfaReference r = refValue.Datum;
                        if (!refProps.TryGetValue(r, out ISet<int> colNoSet)) {
                            colNoSet = new HashSet<int>();
                            refProps.Add(r, colNoSet);

                        }

                        colNoSet.Add(colNo);
                    } else {
                        emptyRefProps.Add(colNo);
                    }
                } else {
                    // Non-reference values are copied straight from the template into each row.
                    foreach (var row in ds.Rows.Enumerate().Skip(1)) {
                        row.Values[colNo].Set(val);
                    }
                }
            }

            // Display images for all distinct references are fetched in one batch, with " " passed
            // as the separator argument.
            if (refProps.Keys.Any()) {
                AlfaRefArray refs = new AlfaRefArray(refProps.Keys);
                var refImages = this.ms.GetRefImages(refs, " ");

                foreach (AlfaRefImage refImage in refImages) {
                    AlfaRefImageValue value = new AlfaRefImageValue(refImage);

                    foreach (int colNo in refProps[refImage.Reference]) {
                        foreach (var row in ds.Rows.Enumerate().Skip(1)) {
                            row[colNo].Set(value);
                        }
                    }
                }
            }

            // An undefined template reference clears that column in every object row with a new
            // empty reference value.
            if (emptyRefProps.Any()) {
                AlfaRefValue emptyRefValue = new AlfaRefValue();
                foreach (int colNo in emptyRefProps) {
                    foreach (var row in ds.Rows.Enumerate().Skip(1)) {
                        row[colNo].Set(emptyRefValue);
                    }
                }
            }
        }

        [Attribute("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes) {
            // Writes nothing on cancel or when no entries were ticked.
            if (!bRes) {
                return;
            }
            if (selectedPropsToSet == null || selectedPropsToSet.Count == 0) {
                return;
            }

            try {
                AlfaInstRefArray instanceRefs = new  AlfaInstRefArray();
                // Rows from index 1 onward are the objects to update; the template row is
                // excluded.
                instanceRefs.AddRange(this.objectDs.Rows.Enumerate().Skip(1).Select(r => new AlfaInstRef(r.Reference)).ToArray());
                if ( instanceRefs.Count == 0)
                   return;

                // Loads the instances for update; references left without an instance are filtered
                // out. The query is lazy and runs again each time it is enumerated.
                ms.GetInstancesForUpdate(instanceRefs);
                var instances = instanceRefs.Cast<AlfaInstRef>().Select(air => air.Instance).Where(i => i != null);

                // The mode decides which writer runs; a mode outside the three listed writes
                // nothing.
                switch (editData.SetAllMode) {
                    case EditableClassView_EditData.SetAllModeType.Properties: UpdateProperties(instances); break;
                    case EditableClassView_EditData.SetAllModeType.Roles: UpdateRoles(instances); break;
                    case EditableClassView_EditData.SetAllModeType.Indicators: UpdateIndicators(instances); break;
                }
            } catch (Exception ex) {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        
        /// <summary>
        /// For each instance, builds its indicator data set and sets the template value on the row
        /// of each writable indicator column. It then submits the data set, even when no row
        /// changed.
        /// </summary>
        private void UpdateIndicators(IEnumerable<AlfaInstance> instances)
        {
            EvaluationManager evaluationManager = new EvaluationManager(this.Cntx);
            var origColInfos = this.objectDs.Info.Columns;
            foreach (var instance in instances)
            {
                AlfaReference instanceRef = instance.Reference;

                AlfaDataSet evalDs = null;
                int evalDsValueColIndex = -1;

                evalDs = evaluationManager.CreateIndicatorDataSet(instanceRef, false);
                // Finds the "Value" column once per instance data set so each matching row's value
                // can be set by index.
                evalDsValueColIndex = evalDs.GetColIndex("Value");

                for (int colNo = 0; colNo < this.objectDs.Columns.Count; colNo++)
                {
                    var colInfo = origColInfos.FindByColIndex(colNo);
                    if (colInfo == null || colInfo.ReadOnly)
                    {
                        continue;
                    }

                    AlfaValue newVal = this.objectDs.Rows[0].Values[colNo];
                    AlfaQueryProperty qp = this.includedProperties[colNo];
                    string propName = qp.Name;

                    // Matches the evaluation row by the indicator reference of the column's query
                    // property; an indicator absent for this instance is skipped.
                    var evalRow = evalDs.Rows.Enumerate().FirstOrDefault(r => r.Reference.Equals(qp.Reference));
                    if (evalRow != null)
                    {
                        try
                        {
                            // Locks the instance before changing the value; an AlfaLockException
                            // leaves this value unchanged and the loop continues.
                            evaluationManager.LockInstance(instanceRef);
                            evalRow.Values[evalDsValueColIndex].Set(newVal);
                            evalRow.Changed = true;
                        }
                        catch (AlfaLockException)
                        {
                        }
                    }
                }

                evaluationManager.UpdateEvaluation(instanceRef, evalDs, true);
            }
        }
        
        /// <summary>
        /// Builds the roles hash for the ticked role types and object rows, applies the template
        /// role of each writable column to every instance, and only then appends the roles that
        /// were created.
        /// </summary>
        private void UpdateRoles(IEnumerable<AlfaInstance> instances) {
            RolesUpdater rolesUpdater;
            rolesUpdater = rolesUpdater = new RolesUpdater(this.ms);
            rolesUpdater.CreateRolesHash(this.selectedPropsToSet, this.objectDs.Rows.Enumerate().Skip(1).Select(r => r.Reference));

            var origColInfos = this.objectDs.Info.Columns;
            for (int colNo = 0; colNo < this.objectDs.Columns.Count; colNo++) {
                var colInfo = origColInfos.FindByColIndex(colNo);
                if (colInfo == null || colInfo.ReadOnly) {
                    continue;
                }

                // The role to apply is the reference image held in the template row for this
                // column.
                AlfaRefImage setAllRole = this.objectDs.Rows[0].GetRefImageValue(colNo);
                AlfaQueryProperty qp = this.includedProperties[colNo];
                string propName = qp.Name;

                //  update role value for all selected instances
                foreach (var instance in instances) {
                    rolesUpdater.UpdateRole(instance.Reference, qp.Reference, setAllRole);
                }
            }

            rolesUpdater.AppendCreatedRoles();
        }

        /// <summary>
        /// Writes each writable template value to every instance: plain values through PutValue,
        /// references through the shared reference update using the template's image.
        /// </summary>
        private void UpdateProperties(IEnumerable<AlfaInstance> instances) {
            AlfaPropertyArray properties = ms.GetClassProperties(reportDef.ClassName);
            var origColInfos = this.objectDs.Info.Columns;
            for (int colNo = 0; colNo < this.objectDs.Columns.Count; colNo++) {
                var colInfo = origColInfos.FindByColIndex(colNo);
                if (colInfo == null || colInfo.ReadOnly) {
                    continue;
                }
                AlfaValue newVal = this.objectDs.Rows[0].Values[colNo];
                AlfaQueryProperty qp = this.includedProperties[colNo];
                string propName = qp.Name;
                // Find is expected to succeed here, because columns whose property was not found
                // were made read-only when the object data set was built.
                var prop = properties.Find(qp.Name);

                if (prop.Type != AlfaValueType.Reference)
                {
                    //  update property value for all selected instances
                    foreach (var instance in instances) {
                        instance.PutValue(propName, newVal);
                    }
                }
                else {
                    //  reference property
                    AlfaRefImage setAllVal = this.objectDs.Rows[0].GetRefImageValue(colNo);

                    foreach (var instance in instances) {
                        UpdateReferencePropertyValue(instance, propName, setAllVal);
                    }
                }
            }
        }
    }
}

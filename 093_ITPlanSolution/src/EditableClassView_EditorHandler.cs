/*
 * Backs an editable grid of class instances with editor event handlers. On entering the view it
 * drops properties hidden in the editor, keeping the property list and the data set columns
 * aligned by index, and fills the data set. When presentation data is requested it sets up each
 * column's editability and value ranges from enums, indicator types, role providers, report-based
 * providers and dependency definitions, and limits Status choices per row. On a master value
 * change it recomputes the dependent columns' ranges, and on a successful exit it can validate
 * pending edits and then writes changed values back in one transaction. Provider caches and row
 * references live only for one presentation request, while the dependent provider results and the
 * editability map stay for the later events.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ITPlanSolution
{
    /// <summary>
    /// The public methods below carry AlfaMethod attributes with the same handler name and the
    /// event each one answers.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class EditableClassView_EditorHandler : EditableClassView_EditorHandlerBase
    {
        /// <summary>
        /// References of the object data set's rows, loaded lazily with ??= and used to drop
        /// provider rows bound to objects not in the grid; set back to null at the end of
        /// OnGetObjectDataSet so the next request reloads them.
        /// </summary>
        private AlfaRefArray rowRefs;
        /// <summary>
        /// Report results for class-property custom enum providers, keyed by provider name, so each
        /// report runs once per presentation request; cleared at the end of that request.
        /// </summary>
        private readonly IDictionary<string, AlfaDataSet> customEnumProvidersHash = new Dictionary<string, AlfaDataSet>();
        /// <summary>
        /// Same cache as the property one but for role-type providers, kept in a separate map and
        /// cleared at the same point.
        /// </summary>
        private readonly IDictionary<string, AlfaDataSet> customRolesEnumProvidersHash = new Dictionary<string, AlfaDataSet>();
        /// <summary>
        /// Dependent provider results keyed by provider name; rebuilt by FillDependentValuesHash
        /// and not cleared after the presentation request, because HandleMasterPropertyValueChanged
        /// reads them when a master value changes later.
        /// </summary>
        private readonly IDictionary<string, AlfaDataSet> dependentValuesProvidersHash = new Dictionary<string, AlfaDataSet>();
        /// <summary>
        /// Column index to property name for properties whose editability follows the rules; stored
        /// only when it has entries and handed to ShadowObjEditor during validation in
        /// HandleFieldEdit.
        /// </summary>
        private IDictionary<int, string> _editablePropsHash = null;
        /// <summary>
        /// Set when OnExitView rejects the pending edits; the next OnMasterPropertyValueChanged
        /// resets it and asks for a rescan instead of handling the event.
        /// </summary>
        private bool bOnExitFailed = false;

        /// <summary>
        /// Column layout of dependent provider reports: the offered item reference, the object it
        /// applies to (empty means every object), the master value it belongs to, and its label.
        /// </summary>
        private const int _depDsItemRefColIndex = 0;
        private const int _depDsObjRefColIndex = 1;
        private const int _depDsMasterValueRefColIndex = 2;
        private const int _depDsLabelColIndex = 3;
        /// <summary>
        /// A non-empty dependent provider result with fewer columns than this is rejected with an
        /// exception.
        /// </summary>
        private const int _depDsMinColumnsCount = 4;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            // Any failure is recorded on the view's error state instead of being thrown.
            try
            {
                InitEditData(aView);

                // Cleared on every entry so a failure from an earlier exit does not carry over.
                bOnExitFailed = false;

                // Because we should not support the hidden properties in the editor, we remove them from the list
                // so the editor will not try to create the editable data set for them.                
                for (int i = 0; i < includedProperties.Count;)
                {
                    var qp = includedProperties[i];
                    if (reportDef.IsHiddenInEditorProperty(qp))
                    {
                        includedProperties.RemoveAt(i);
                        // The column is removed together with the property so column i keeps
                        // matching includedProperties[i]; every later loop reads columns and row
                        // values by that shared index.
                        objectDs.RemoveColumn(i);
                        // The index is not advanced here because removal shifts the next property
                        // and column into position i.
                        continue;
                    }

                    i++;
                }

                // Fills the data set only for the remaining, non-hidden properties.
                ExtendedDataSetHelper.FillExtendedDataSetWithOptions(ms,
                    objectDs,
                    includedProperties,
                    true,
                    ExtendedDataSetHelper.DataSetFillOptions.FillRoles,
                    false,
                    false
                );
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }


        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetObjectDataSet(AlfaPresentationDataSet anObject)
        {
            // The data set is handed to the presentation object before the empty check, so an
            // empty set is still shown but gets no column setup.
            anObject.DataSet = objectDs;
            if (AlfaDataSet.IsNullOrEmpty(objectDs))
            {
                return;
            }

            var dsInfo = objectDs.Info;

            // A fresh provider for this request, used by the role columns and set back to null at
            // the end of the method.
            rolesEnumProvider = new RolesEnumProvider(this);
            var propsSet = ms.GetClassProperties(reportDef.ClassName);

            // Indicator types cached by reference, so an indicator used in several columns is
            // looked up once per request.
            var indTypeHash = new Dictionary<AlfaReference, IndicatorType>();
            var evMgr = new EvaluationManager(Cntx);

            // Must run before the column loop: dependent columns built in the loop read
            // dependentValuesProvidersHash through GetRangeDataSetForDependentColumn.
            FillDependentValuesHash(anObject, objectDs);

            // The editability map exists only when either rule flag is set; it stays null
            // otherwise and is only touched under the same flag.
            var bHandleEditabilityByRules = reportDef.EnforceClassEditingRules || reportDef.RestrictPropertiesEditabilityByEditorDefinition;
            var editablePropsHash = bHandleEditabilityByRules ? new Dictionary<int, string>() : null;
            // Stays -1 when no Status column is included; the Status column is handled after the
            // loop because its choices depend on each row's current value.
            int iStateColIndex = -1;
            for (var i = 0; i < includedProperties.Count; i++)
            {
                try
                {
                    var qp = includedProperties[i];
                    // Valid because OnEnterView removed hidden properties and their columns
                    // together.
                    var aColumn = dsInfo.Columns[i];

                    // View only props are not set as ReadOnly, but we do not want to set anything here.
                    // They should be handled to be read only anyway
                    if (reportDef.IsViewOnlyProperty(qp))
                    {
                        continue;
                    }

                    // Every column that is not view-only is opened for editing here; the indicator
                    // branch can set it back to read-only.
                    aColumn.ReadOnly = false;

                    switch (qp.Type)
                    {
                        case "Property":
                            // The branches are tried in order, so a property with enum info gets
                            // the enum range even if it is a reference, and only non-enum,
                            // non-reference properties are checked by name and color.
                            var po = propsSet.Find(qp.Name);
                            if (po.EnumInfo.HasContent())
                            {
                                var propEnumDs = Cntx.CreateEnumDataSet(po.EnumInfo, true, true);
                                aColumn.Range = propEnumDs;
                                // Integer enums are shown as a fixed list; other enum types keep
                                // the column's default choice style.
                                if (po.Type == AlfaValueType.Integer)
                                {
                                    aColumn.ChoicePresentationStyle =
                                        InplaceEditChoicePresentationStyle.FixedList;
                                }
                            }
                            else if (po.Type == AlfaValueType.Reference)
                            {
                                CreateEditableViewForReferenceColumn(po, objectDs,
                                    i, anObject);
                            }
                            else if (qp.Name == "Status")
                            {
                                // Only the index is recorded; the per-row status ranges are built
                                // after all columns are set up.
                                iStateColIndex = i;
                            }
                            else if (qp.Name == nameof(IAlfaInstance.ObjectState))
                            {
                                // State names are translated before being used as the column's
                                // range.
                                var stateNames = ObjectStateManager.GetStateNames(Cntx);
                                var stateDs = Cntx.CreateStringDataSet(stateNames, false, false, false);
                                CommonUtil.TranslateMMDataSet(stateDs);
                                aColumn.Range = stateDs;
                            }
                            else if (reportDef.IsColorProperty(qp))
                            {
                                aColumn.SubType = AlfaDataSetColSubType.Color;
                            }

                            if (bHandleEditabilityByRules)
                            {
                                // Every "Property" column that is not view-only is registered,
                                // whatever branch it took; indicator and role columns never are.
                                editablePropsHash.Add(i, qp.Name);
                            }

                            break;

                        case "Indicator":
                            if (!indTypeHash.TryGetValue(qp.Reference, out var indType))
                            {
                                // First use of this indicator in the request: its type is
                                // evaluated and cached.
                                indType = evMgr.GetIndicatorType(qp.Reference);
                                indTypeHash.Add(qp.Reference, indType);
                            }

                            if (!indType.IsEditable)
                            {
                                // A non-editable indicator returns to read-only and gets no range.
                                aColumn.ReadOnly = true;
                                break;
                            }

                            if (indType.RangeDataSet is not null)
                            {
                                aColumn.Range = indType.RangeDataSet;
                            }

                            break;

                        case "RoleType":
                            CreateEditableViewForRoleColumn(qp, objectDs, i, anObject);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Logged and rethrown, so a failure on one column ends the whole call.
                    LogHelper.WriteDebug(QuanoLix.LogSubjects.Application, "error while preparing the editable data set properties", ex);
                    throw;
                }
            }

            // Rows whose editability ShadowObjEditor changed; the Status step below leaves their
            // cells alone.
            var indEditOverridden = new HashSet<int>();

            // Runs only when rules apply and at least one property column was registered.
            if (bHandleEditabilityByRules && editablePropsHash.Any())
            {
                _editablePropsHash = editablePropsHash;
                var presView = anObject.View;
                for (var i = 0; i < objectDs.Count; i++)
                {
                    var aRow = objectDs[i];
                    // One ShadowObjEditor per row, built from the row reference, the view, the
                    // editability map and the report definition; its result marks the row as
                    // overridden.
                    var shadowEditor = new ShadowObjEditor(aRow.Reference, presView, editablePropsHash, reportDef);
                    bool overridden = shadowEditor.SetEditablePropertiesByInstanceEditor(aRow);
                    if (overridden)
                    {
                        indEditOverridden.Add(i);
                    }
                }
            }

            if (iStateColIndex >= 0)
            {
                // Admins may choose any status in the definition's comma-separated status set;
                // other users only the statuses the definition allows from the row's current
                // value.
                bool bIsAdmin = Cntx.RightsManager.IsAdminUser();
                for (int r = 0; r < objectDs.Count; r++)
                {
                    if (indEditOverridden.Contains(r))
                    {
                        continue;
                    }

                    var aRow = objectDs[r];
                    string stateVal = aRow.GetString(iStateColIndex, false);
                    // The definition is found by the row's class and stereotype; rows without one
                    // keep the column's default settings.
                    var releaseStatusDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef(Cntx.GetClassAndStereotypeName(aRow.Reference, aRow.Stereotype));
                    if (releaseStatusDef is not null)
                    {
                        var allowedSet = bIsAdmin
                            ? new AlfaStrArray(releaseStatusDef.StatusSet, ',')
                            : releaseStatusDef.GetChangeToStatusSet(stateVal);
                        // The current value is adjoined so it stays selectable; for example
                        // current "Draft" with allowed targets "Review" gives the choices "Review"
                        // and "Draft", with "Draft" selected.
                        allowedSet.Adjoin(stateVal);
                        var rangeDs = Cntx.CreateStringDataSet(allowedSet, false, false, false);
                        rangeDs.Select(stateVal, true);
                        // The range is attached to this row's Status cell only.
                        objectDs.CreateCellInfo(r, iStateColIndex, rangeDs);
                    }
                }
            }

            // Per-request state is reset here; dependentValuesProvidersHash and _editablePropsHash
            // are kept for later events.
            rowRefs = null;
            customEnumProvidersHash.Clear();
            customRolesEnumProvidersHash.Clear();
            rolesEnumProvider = null;

            CheckIfNumberOfRecordsReduced(anObject);
        }


        private AlfaDataSet ExecuteReportDataSet(AlfaReport aReport,
            EditableClassViewReportDef.EditableClassViewEnumProvider anEnumProvider,
            AlfaPresentationObject aPresObj, AlfaReference aBaseRef, AlfaReference aContextRef)
        {
            // The executor is built from the provider's parameter mapping and the saved mapping
            // context, then the report's own query runs with the edit's base and context
            // references.
            var executor = (CustomReportExecutor)EditableClassViewEnumProviderParametersMappingManager
                .Create(ms, aReport, anEnumProvider, editData.SavedParametersMappingContext);

            return executor.ExecuteQuery(aPresObj, aReport.Query, string.Empty, aBaseRef, aContextRef);
        }


        /// <summary>
        /// Gives every row its own range for one column from a report provider. Each report runs
        /// once per provider name and is cached in the passed map; a missing or inactive report
        /// leaves the column untouched. The result's column 0 holds the object a choice applies to
        /// (empty for all objects), column 1 its label, and the row reference is the offered item.
        /// </summary>
        private void CreateEditableColumnViewWithEnumProvider(EditableClassViewReportDef.EditableClassViewEnumProvider anEnumProvider,
            AlfaDataSet aDataSet, int aColumnIndex, AlfaPresentationObject aPresObj,
            IDictionary<string, AlfaDataSet> aProvidersHash, bool bSetTriggerPropertyValueChanged)
        {
            // Row references are loaded once and shared by all provider-based columns in the
            // request.
            rowRefs ??= aDataSet.GetRowsReferences();
            var providerName = anEnumProvider.ProviderName;

            if (!aProvidersHash.TryGetValue(providerName, out var refDs))
            {
                var report = ms.ReportManager.GetReport(providerName);
                if (report is null || report.State != AlfaReport.States.Active)
                {
                    // Returns before any cell is created, so the column keeps its plain settings.
                    return;
                }

                refDs = ExecuteReportDataSet(report, anEnumProvider, aPresObj, editData.BaseRef, editData.ContextRef);

                // Null or empty results skip the column-count check; a non-empty result needs the
                // object reference and label columns.
                if (!AlfaDataSet.IsNullOrEmpty(refDs) && refDs.Columns.Count < 2)
                {
                    throw new AlfaSolutionException(SolTr.Translate("At least two data columns must be in the data set of the report " + providerName));
                }

                // Trimmed before caching, so later columns using the same provider see only rows
                // for objects in the grid or for all objects.
                RemoveUnrelatedRows(refDs);
                aProvidersHash.Add(providerName, refDs);
            }

            foreach(var aRow in aDataSet.Rows.Enumerate())
            {
                var rowRangeDs = FillReferenceDataSet(refDs, aRow.Reference);
                var cellInf = aRow.CreateCellInfo(aColumnIndex, rowRangeDs);
                // Cells of master properties fire a value-changed action so their dependent
                // columns can be refreshed.
                cellInf.ValueChangeBehaviour = bSetTriggerPropertyValueChanged
                    ? DsInfoBase.ValueChangeAction.TriggerValueChanged
                    : DsInfoBase.ValueChangeAction.None;

                cellInf.ReadOnly = false;
            }
        }


        private void CreateEditableViewForReferenceColumnWithEnumProvider(
            EditableClassViewReportDef.EditableClassViewEnumProvider anEnumProvider,
            AlfaProperty aProperty, AlfaDataSet aDataSet, int aColumnIndex, AlfaPresentationObject aPresObj)
        {
            // Class properties that other fields depend on trigger value-changed events.
            var bSetTriggerPropertyValueChanged = reportDef.IsMasterProperty(aProperty.Name,
                EditableClassViewReportDef.EditableFieldType.ClassProperty);

            CreateEditableColumnViewWithEnumProvider(anEnumProvider, aDataSet, aColumnIndex, aPresObj,
                customEnumProvidersHash, bSetTriggerPropertyValueChanged);
        }


        /// <summary>
        /// Returns false when the property has no dependency definition or the dependent column
        /// cannot be built, so the caller falls back to the normal reference range.
        /// </summary>
        private bool CreateEditableViewForDependentReferenceColumn(AlfaProperty aProperty, AlfaDataSet aDataSet, int aColumnIndex)
        {
            var depFieldDef = reportDef.GetDependencyDefinition(aProperty.Name, EditableClassViewReportDef.EditableFieldType.ClassProperty);
            if (depFieldDef is null)
            {
                return false;
            }

            return CreateEditableViewForDependentColumn(depFieldDef, aDataSet, aColumnIndex);
        }


        /// <summary>
        /// Builds each row's range from the current value of the master column. The master is found
        /// in includedProperties by its field type and name; if it is not in the grid, false is
        /// returned and no cell is touched. Each row then gets the provider items matching its
        /// object and master reference.
        /// </summary>
        private bool CreateEditableViewForDependentColumn(EditableClassViewReportDef.EditableClassViewFieldDef aDepDef, AlfaDataSet aDataSet, int aColumnIndex)
        {
            var masterFieldDef = aDepDef.CustomEnumProvider.MasterFieldIdDef;
            string qpType = masterFieldDef.FieldType == EditableClassViewReportDef.EditableFieldType.ClassProperty
                ? "Property"
                : "RoleType";

            var masterPropQpIndex = includedProperties.FindIndex(p => p.Type == qpType && p.Name == masterFieldDef.Name);
            if (masterPropQpIndex < 0)
            {
                return false;
            }
            
            foreach (var aRow in aDataSet.Rows)
            {
                // A null or non-reference master value counts as Empty, so only provider rows
                // whose master reference equals Empty match.
                if (aRow.Values[masterPropQpIndex]?.Datum is not AlfaReference masterRef)
                {
                    masterRef = AlfaReference.Empty;
                }
                
                var rowRangeDs = GetRangeDataSetForDependentColumn(aDepDef.CustomEnumProvider.ProviderName, aRow.Reference, masterRef);
                var cellInf = aRow.CreateCellInfo(aColumnIndex, rowRangeDs);            
                cellInf.ReadOnly = false;
            }

            return true;
        }


        /// <summary>
        /// Sets up a reference property column in this order: a defined custom enum provider, a
        /// non-fixed-list choice style applied to the whole column, a dependency definition, and
        /// finally ranges built by AddPropertyReferenceDataToRangeDataSet.
        /// </summary>
        private void CreateEditableViewForReferenceColumn(AlfaProperty aProperty, AlfaDataSet aDataSet,
            int aColumnIndex, AlfaPresentationObject aPresObj)
        {
            var enumProvider = reportDef.GetCustomEnumProvider(aProperty.Name, EditableClassViewReportDef.EditableFieldType.ClassProperty);
            if(enumProvider is not null && enumProvider.IsDefined())
            {
                CreateEditableViewForReferenceColumnWithEnumProvider(enumProvider, aProperty, 
                    aDataSet, aColumnIndex, aPresObj);
                return;
            }

            // Holds a ValueChangeAction despite its name: master properties trigger value-changed
            // events, others none.
            var bSetTriggerPropertyValueChanged = reportDef.IsMasterProperty(
                    aProperty.Name, EditableClassViewReportDef.EditableFieldType.ClassProperty)
                ? DsInfoBase.ValueChangeAction.TriggerValueChanged
                : DsInfoBase.ValueChangeAction.None;

            InplaceEditChoicePresentationStyle choicePresentationStyle = GetListPresentationStyleForClassProperty(aProperty.Name);

            // A non-fixed-list style gets only column-level style and value-change settings, with
            // no range.
            if (!IsChoicePresentationStyleFixedList(choicePresentationStyle))
            {
                var cellInf = aDataSet.Info.GetColInfo(aColumnIndex);
                cellInf.ChoicePresentationStyle = choicePresentationStyle;
                cellInf.ValueChangeBehaviour = bSetTriggerPropertyValueChanged;
                return;
            }

            if (reportDef.IsDependentField(aProperty.Name, 
                EditableClassViewReportDef.EditableFieldType.ClassProperty)
                && CreateEditableViewForDependentReferenceColumn(aProperty, aDataSet, aColumnIndex))
            {
                return;
            }            

            foreach (var aRow in aDataSet.Rows)
            {
                var rangeDs = CreateRangeDataSet();

                var rangeStatus = AddPropertyReferenceDataToRangeDataSet(aProperty, rangeDs, aRow.Reference);
                // When the range is not unique for each row, the first row's range is used for the
                // whole column and the loop stops after one row.
                if (rangeStatus != SelectorQueryType.UniqueForEachRow)
                {
                    var colReadOnlyCellInf = aDataSet.Info.GetColInfo(aColumnIndex);
                    colReadOnlyCellInf.Range = rangeDs;
                    colReadOnlyCellInf.ValueChangeBehaviour = bSetTriggerPropertyValueChanged;
                    return;
                }

                // Unique ranges are attached to each row's own cell.
                var cellInf = aRow.CreateCellInfo(aColumnIndex, rangeDs);
                cellInf.ValueChangeBehaviour = bSetTriggerPropertyValueChanged;                
                cellInf.ReadOnly = false;
            }
        }


        /// <summary>
        /// Sets up a role column in the same order as reference properties: a custom enum provider,
        /// a non-fixed-list style, a dependency definition, then the role type's allowed providers.
        /// It relies on rolesEnumProvider, which only OnGetObjectDataSet creates.
        /// </summary>
        private void CreateEditableViewForRoleColumn(AlfaQueryProperty aRoleQueryProperty, AlfaDataSet aDataSet,
            int aColumnIndex, AlfaPresentationObject aPresObj)
        {
            var bSetTriggerPropertyValueChanged = reportDef.IsMasterProperty(
                aRoleQueryProperty.Name, EditableClassViewReportDef.EditableFieldType.RoleType);

            var enumProvider = reportDef.GetCustomEnumProvider(aRoleQueryProperty.Name, EditableClassViewReportDef.EditableFieldType.RoleType);
            if (enumProvider is not null && enumProvider.IsDefined())
            {
                CreateEditableColumnViewWithEnumProvider(enumProvider, aDataSet, aColumnIndex, aPresObj, 
                    customRolesEnumProvidersHash, bSetTriggerPropertyValueChanged);
                return;
            }

            InplaceEditChoicePresentationStyle choicePresentationStyle = GetListPresentationStyle(aRoleQueryProperty);
            if (!IsChoicePresentationStyleFixedList(choicePresentationStyle))
            {
                var cellInf = aDataSet.Info.GetColInfo(aColumnIndex);
                cellInf.ChoicePresentationStyle = choicePresentationStyle;
                cellInf.ValueChangeBehaviour = bSetTriggerPropertyValueChanged
                    ? DsInfoBase.ValueChangeAction.TriggerValueChanged
                    : DsInfoBase.ValueChangeAction.None;
                return;
            }

            if (reportDef.IsDependentField(aRoleQueryProperty))
            {
                var depDef = reportDef.GetDependencyDefinition(aRoleQueryProperty.Name, EditableClassViewReportDef.EditableFieldType.RoleType);
                if (depDef is not null && CreateEditableViewForDependentColumn(depDef, aDataSet, aColumnIndex))
                {
                    return;
                }
            }

            // The column becomes read-only when the role is single-valued and the range is not
            // limited to forbidden references; the ranges are filled in either case.
            var (bRoleIsMultivalued, bRangeForForbiddenRefOnly) = GetAllowedRoleTypeProviders(aRoleQueryProperty);
            
            if (!bRoleIsMultivalued && !bRangeForForbiddenRefOnly)
            {
                aDataSet.Info.GetColInfo(aColumnIndex).ReadOnly = true;
            }

            rolesEnumProvider.FillRolesRange(aDataSet, aColumnIndex, bRoleIsMultivalued, bRangeForForbiddenRefOnly, bSetTriggerPropertyValueChanged);
            return;
        }


        /// <summary>
        /// Runs every active provider report used by an included dependent field, once per provider
        /// name, and stores each trimmed result by name. A non-empty result needs at least the
        /// dependent layout's column count.
        /// </summary>
        private void FillDependentValuesHash(AlfaPresentationObject aPresObj, AlfaDataSet anObjDs)
        {
            // Cleared first so providers from an earlier request do not linger.
            dependentValuesProvidersHash.Clear();
            rowRefs ??= anObjDs.GetRowsReferences();            

            var includedDependentFields = includedProperties.Where(qp => reportDef.IsDependentField(qp))
                .Select(qp => EditableClassViewReportDef.CreateEditableClassViewFieldIdDef(qp)).ToArray();
            // Finds the definitions of included dependent fields and keeps one provider per name,
            // the first in field order, so a report shared by several fields runs once.
            var masterFieldEnumProvs = reportDef.OrderedFields.Where(df => includedDependentFields.Any(f => EditableClassViewReportDef.FieldIdComparer.Equals(f, df))).Select(df => df.CustomEnumProvider)
                .Where(p => p.ProviderName.HasContent())
                .GroupBy(p => p.ProviderName).Select(g => g.First());


            foreach (var aProv in masterFieldEnumProvs)
            {
                var provName = aProv.ProviderName;
                var report = ms.ReportManager.GetReport(provName);
                if (report is null || report.State != AlfaReport.States.Active)
                {
                    continue;
                }

                var refDs = ExecuteReportDataSet(report, aProv, aPresObj, editData.BaseRef, editData.ContextRef);

                if (!AlfaDataSet.IsNullOrEmpty(refDs) && refDs.Columns.Count < _depDsMinColumnsCount)
                {
                    throw new AlfaSolutionException(SolTr.Translate(
                        $"At least {_depDsMinColumnsCount} data columns must be in the data set of the report '{provName}'"));
                }

                // Walks backwards so removing a row doesn't shift rows not yet checked; rows with
                // an empty object reference apply to all objects and are kept.
                for (var k = refDs.Count - 1; k >= 0; k--)
                {
                    var propRef = refDs[k].GetReference(_depDsObjRefColIndex);
                    if (propRef.IsEmpty || rowRefs.Contains(propRef))
                    {
                        continue;
                    }

                    refDs.Rows.RemoveAt(k);
                }

                dependentValuesProvidersHash.Add(provName, refDs);
            }
        }


        /// <summary>
        /// Returns an empty range when the provider name is empty or unknown. Otherwise keeps
        /// provider rows whose object is empty or equals anObjRef and whose master reference equals
        /// aMasterFieldRef; for example with master M1, the rows (A, empty, M1) and (B, obj, M2)
        /// give only A. Each kept row becomes a range row with the item reference and the label
        /// column.
        /// </summary>
        private AlfaDataSet GetRangeDataSetForDependentColumn(string aProviderName, AlfaReference anObjRef, AlfaReference aMasterFieldRef)
        {
            var rangeDs = CreateRangeDataSet();

            if (aProviderName.IsEmptyOrNull() || !dependentValuesProvidersHash.TryGetValue(aProviderName, out var ds))
            {
                return rangeDs;
            }

            var adjustedRows = ds.Rows.Cast<AlfaDataSetRow>().Select(r => new {
                row = r,
                rowObjRef = r.GetReference(_depDsObjRefColIndex)
            }).Where(a => (a.rowObjRef.IsEmpty || a.rowObjRef.Equals(anObjRef))
            && aMasterFieldRef.Equals(a.row.GetReference(_depDsMasterValueRefColIndex))
            ).Select(a => a.row);
            
            foreach (var aRow in adjustedRows)
            {
                var rowRef = aRow.GetReference(_depDsItemRefColIndex);
                var newRow = rangeDs.AddEmptyRow();
                newRow.Reference = rowRef;
                newRow[0].Set(new AlfaRefImage(rowRef, aRow.GetString(_depDsLabelColIndex, true)));
            }

            return rangeDs;
        }



        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // Nothing is validated or saved when the view is left without a positive result.
            if (!bRes)
            {
                return;
            }

            try
            {
                // Only the data set shown in the "dsObjects" control is saved; without it the
                // method just returns.
                var dsCtrl = aView.FindControl("dsObjects");
                if (dsCtrl?.PresentationObject is not AlfaPresentationDataSet ds)
                {
                    return;
                }

                var objectDs = ds.DataSet;
                if (AlfaDataSet.IsNullOrEmpty(objectDs))
                {
                    return;
                }

                // With editing rules enforced, pending edits are validated first; a rejection sets
                // the error, marks bOnExitFailed and returns before any value is written.
                if (reportDef.EnforceClassEditingRules)
                {
                    var latestUpdateInfo = ds.LatestUpdateInfo;
                    if (latestUpdateInfo is not null && latestUpdateInfo.Any())
                    {
                        var actionInfo = new AlfaActionInfo("Submit", ButtonOperation.Apply);
                        HandleFieldEdit(ds, actionInfo);
                        // HandleFieldEdit sets EnableAction with a message only when at least one
                        // update was rejected and reverted.
                        if (actionInfo.EnableAction && actionInfo.Message.HasContent())
                        {
                            aView.ErrorState.SetError(actionInfo.Message);
                            bOnExitFailed = true;
                            return;
                        }
                    }
                }

                var propsSet = ms.GetClassProperties(reportDef.ClassName);
                var evMgr = new EvaluationManager(Cntx);

                var includesIndicators = includedProperties.Any(qp => qp.Type == "Indicator");
                
                RolesUpdater rolesUpdater = null;
                var bUpdateRoles = includedProperties.Any(qp => qp.Type == "RoleType");
                if (bUpdateRoles)
                {
                    var roleProps = includedProperties.Where(qp => qp.Type == "RoleType").ToArray();
                    rolesUpdater = new RolesUpdater(ms);
                    // The roles of all rows are collected before any change, so UpdateRole and
                    // AppendCreatedRoles can work from them.
                    rolesUpdater.CreateRolesHash(roleProps, objectDs.Rows.Enumerate().Select(r => r.Reference));
                }

                bool bTransactionSucceeded = false;
                // All instance, indicator and role writes share one transaction; any exception
                // leaves bTransactionSucceeded false when EndTransaction runs.
                Cntx.StartTransaction();
                try
                {
                    var aInstRefArr = new AlfaInstRefArray();
                    aInstRefArr.AddRange(objectDs.Rows.Cast<AlfaDataSetRow>().Select(r => new AlfaInstRef(r.Reference)).ToArray());
                    // Instances for every row, changed or not, are loaded for update in one batch.
                    ms.GetInstancesForUpdate(aInstRefArr);
                    foreach (AlfaDataSetRow aRow in objectDs.Rows)
                    {
                        if (!aRow.Changed)
                        {
                            continue;
                        }

                        var curRef = aRow.Reference;
                        var thisInstanceFromDB = aInstRefArr.Find(curRef).Instance;
                        if (thisInstanceFromDB is null)
                        {
                            // A changed row whose instance is not found is skipped without error.
                            continue;
                        }

                        AlfaDataSet indicatorDs = null;
                        int iValCol = -1;
                        if (includesIndicators)
                        {
                            // Indicator values are collected per row in a fresh indicator data set
                            // and written through its "Value" column.
                            indicatorDs = evMgr.CreateIndicatorDataSet(curRef, false, null);
                            iValCol = indicatorDs.GetColIndex("Value");
                        }

                        for (int iProp = 0; iProp < includedProperties.Count; iProp++)
                        {
                            var aQp = includedProperties[iProp];
                            var aVal = aRow.Values[iProp];
                            // Skips view-only properties, columns read-only at column level and
                            // values that were not changed.
                            if (reportDef.IsViewOnlyProperty(aQp) || objectDs.Info.GetColInfo(iProp).ReadOnly || !aVal.IsChanged())
                            {
                                continue;
                            }

                            switch (aQp.Type)
                            {
                                case "Property":
                                    var prop = propsSet.Find(aQp.Name);
                                    if (prop.Type != AlfaValueType.Reference)
                                    {
                                        thisInstanceFromDB.PutValue(prop.Name, aVal);
                                        break;
                                    }

                                    // Reference properties are written from the cell's reference
                                    // image instead of its raw value.
                                    UpdateReferencePropertyValue(thisInstanceFromDB, prop.Name, aRow.GetRefImageValue(iProp));
                                    break;

                                case "Indicator":
                                    // An indicator without a row for this object is skipped.
                                    var indRow = indicatorDs.Rows.Cast<AlfaDataSetRow>().FirstOrDefault(r => r.Reference.Equals(aQp.Reference));
                                    if (indRow is null)
                                    {
                                        break;
                                    }

                                    // If the instance lock fails, the exception is passed on, so
                                    // the whole save is rolled back and the error is reported.
                                    try
                                    {
                                        evMgr.LockInstance(curRef);
                                        indRow.Values[iValCol].Set(aVal);
                                        indRow.Changed = true;
                                    }
                                    catch (AlfaLockException)
                                    {
                                        throw;
                                    }

                                    break;

                                case "RoleType":
                                    rolesUpdater.UpdateRole(curRef, aQp.Reference, aRow.GetRefImageValue(iProp));
                                    break;
                            }
                        }

                        if (includesIndicators)
                        {                            
                            // The evaluation is updated once per row, after all its indicator
                            // cells are set.
                            evMgr.UpdateEvaluation(curRef, indicatorDs, true);
                        }
                    }

                    if (bUpdateRoles)
                    {
                        // Roles created during the loop are appended after all rows are processed.
                        rolesUpdater.AppendCreatedRoles();
                    }

                    bTransactionSucceeded = true;
                }
                finally
                {
                    Cntx.EndTransaction(bTransactionSucceeded);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }            
        }


        [AlfaMethod("EditorHandler", "OnGetSelector")]
        public void OnGetLookAheadSelector(AlfaPresentationObject anObject,
            AlfaActionInfo anInfo)
        {
            // Passes the selector and the requested column to the look-ahead setup.
            SetLookAheadSelectorInfo(anInfo.SelectorInfo, anInfo.Column);
        }

        [AlfaMethod("EditorHandler", "OnMasterPropertyValueChanged")]
        public void OnMasterPropertyValueChanged(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            // The first event after a rejected exit only clears the flag and asks for a rescan.
            if (bOnExitFailed)
            {
                bOnExitFailed = false;
                anInfo.RescanAfterExecution = true;
                return;
            }

            // The "Submit" action validates pending edits; any other action is treated as a master
            // value change.
            if (anInfo.Name == "Submit")
            {
                HandleFieldEdit(anObject, anInfo);
                return;
            }

            HandleMasterPropertyValueChanged(anObject, anInfo);
        }


        /// <summary>
        /// When a master cell changes, recomputes the range of each dependent field shown in the
        /// grid for that row, keeps the choices that stay selected, and returns the updates as an
        /// AlfaDataSetUpdateInfo in anInfo.Tag. Invalid columns, unknown rows and non-reference
        /// values end the call without a Tag.
        /// </summary>
        private void HandleMasterPropertyValueChanged(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            if (anObject is not AlfaPresentationDataSet ds)
            {
                return;
            }

            var aDs = ds.DataSet;
            if (AlfaDataSet.IsNullOrEmpty(aDs))
            {
                return;
            }

            var iRow = anInfo.Row;
            var iCol = anInfo.Column;
            // anInfo.Row is a row ID, not a row index, so the row is looked up by ID.
            if (iCol < 0 || iCol >= aDs.Columns.Count || aDs.FindRowByRowID(iRow) is not AlfaDataSetRow aRow)
            {
                return;
            }

            if (anInfo.Argument is not AlfaValue aVal || aVal.Type != AlfaValueType.Reference && aVal.Type != AlfaValueType.RefImage)
            {
                return;
            }

            // A datum that is not an AlfaReference counts as Empty, matching only provider rows
            // with an empty master.
            var masterRef = aVal.Datum as AlfaReference ?? AlfaReference.Empty;
            var ui = new AlfaDataSetUpdateInfo(aDs);

            foreach (var dDef in reportDef.GetDependentFields(includedProperties[iCol]))
            {
                string qpType = dDef.FieldType == EditableClassViewReportDef.EditableFieldType.ClassProperty
                    ? "Property"
                    : "RoleType";
                // Dependent fields not included in the grid have no column and are skipped.
                var propIndex = includedProperties.FindIndex(p => p.Type == qpType && p.Name == dDef.Name);
                if (propIndex < 0)
                {
                    continue;
                }

                var cellInfo = aRow.GetCellInfo(propIndex);
                if (cellInfo is null)
                {
                    // A row without its own cell info for the column gets one built from the
                    // column settings and added to the row.
                    cellInfo = AlfaPresentationDataSet.GetWebCellInfo(aDs.Info, aRow, aDs.Info.GetColInfo(propIndex));
                    aRow.Cells.Add(cellInfo);
                }

                var refsDataSet = GetRangeDataSetForDependentColumn(dDef.CustomEnumProvider.ProviderName, aRow.Reference, masterRef);
                // Items still offered stay selected; for example if B was selected and the new
                // range holds A and B, B stays selected and A does not.
                var selectedRefs = new HashSet<AlfaReference>(cellInfo.Range.Rows.Enumerate().Where(r => r.IsSelected).Select(r => r.Reference));

                foreach (var range in refsDataSet.Rows.Enumerate())
                {
                    range.IsSelected = selectedRefs.Contains(range.Reference);
                }

                ui.AddCellRangeUpdate(aRow.RowID, propIndex, refsDataSet);
            }

            anInfo.Tag = ui;
        }


        /// <summary>
        /// Validates each pending update with a ShadowObjEditor that uses the editability map.
        /// Updates rejected with EnableAction set are reverted and their messages joined with CRLF;
        /// anInfo then carries EnableAction true and the message, which callers read as a
        /// rejection.
        /// </summary>
        private void HandleFieldEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            var updInfoColl = anObject.LatestUpdateInfo;
            if (updInfoColl is null || !updInfoColl.Any())
            {
                return;
            }

            anInfo.Message = string.Empty;
            anInfo.EnableAction = false;
            var msgs = new List<string>();
            var view = anObject.View;

            foreach (var updInf in updInfoColl)
            {
                objectDs.Rows.GetRowIndexByID(updInf.Row.RowID);
                // Each update gets its own copy of the action with a cleared message and flag, so
                // one result doesn't leak into the next.
                var action = new AlfaActionInfo(anInfo) { Message = string.Empty, EnableAction = false};
                var shadowEditor = new ShadowObjEditor(updInf.Row.Reference, view, _editablePropsHash, reportDef);
                var succeed = shadowEditor.ValidateUpdate(updInf, action);

                // A failure without EnableAction set keeps the update and adds no message.
                if (!succeed && action.EnableAction)
                {                    
                    updInf.Revert();
                    msgs.Add(action.Message);
                }
            }

            if (msgs.Any())
            {
                anInfo.Message = string.Join("\r\n", msgs);
                anInfo.EnableAction = true;
            }
        }


        /// <summary>
        /// Removes rows whose column 0 object reference is set and not among rowRefs, walking
        /// backwards so indexes stay valid; rows with an empty reference apply to all objects and
        /// stay.
        /// </summary>
        private void RemoveUnrelatedRows(AlfaDataSet aDs)
        {
            for (var k = aDs.Count - 1; k >= 0; k--)
            {
                var objRef = aDs[k].GetReference(0);
                if (objRef.IsEmpty || rowRefs.Contains(objRef))
                {
                    continue;
                }

                aDs.Rows.RemoveAt(k);
            }
        }


        /// <summary>
        /// Builds one row's range from a provider result: rows whose column 0 reference equals
        /// aRowRef or is empty are offered, each with its row reference and column 1 label. For
        /// example rows (X, empty) and (Y, other object) give only X.
        /// </summary>
        private AlfaDataSet FillReferenceDataSet(AlfaDataSet aDs, AlfaReference aRowRef)
        {
            var rangeDs = CreateRangeDataSet();

            var relatedRows = aDs.Rows.Enumerate().Select(r => new {
                r,
                objRef = r.GetReference(0)
            }).Where(a => aRowRef.Equals(a.objRef) || a.objRef.IsEmpty
            ).Select(a => a.r);

            foreach (var aRow in relatedRows)
            {
                var rowRef = aRow.Reference;
                var newRow = rangeDs.AddEmptyRow();
                newRow.Reference = rowRef;
                newRow[0].Set(new AlfaRefImage(rowRef, aRow.GetString(1, true)));
            }

            return rangeDs;
        }
    }
}

/*
 * Extends the data workbench with usage refresh, a filter button, capability checks that are
 * switched off for hierarchical workbenches, reading of card grouping values, and in-memory row
 * filtering. It also stores the workbench on a view through extension methods. A settings manager
 * reads and writes the client-side state of the current perspective on the workbench's Cnfg
 * object. When it is built to consider context updates, it also refreshes the usage record after
 * each save, and it returns no state while saving runtime state is off.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.DataWorkbench;
using PrideRen.PresentationDataSet;
using AlfaCore.DataWorkbench.DataWorkbenchCard;
using MibeNor;

namespace PrideRen.DataWorkbench
{
    public partial class AlfaDataWorkbench
    {
        #region Fileds
        /// <summary>
        /// These names are public static fields rather than constants, so any code can reassign
        /// them for the whole process.
        /// </summary>
        public static string HierarchicalDWB_SubLevelsColName = "SYS_DWB_ROW_HAS_SUBLEVELS";
        public static string DQ_BarCaption_ColName = "BAR_CAPTION";
        public static string DQ_DataQualitySeverity_ColName = "DQ_DATAQUALITYMAXSERVERITY";
        public static string DQ_Value_ColName = "A_VALUE";

        public static string DWB_NavTo_Filter = "DWBNavToFilter";
        public static string DWB_NavTo_Filter_InternalSelectedRefs = "InternalSelectedRefs";
        public static string IsNavToDrillDown = "IsNavToDrillDown";
        public static string DWB_NavTo_Filter_Sep = "___";

        #endregion

        #region Methods
        /// <summary>
        /// Only acts when saving runtime state is enabled.
        /// </summary>
        internal void RefreshUsage()
        {
            if (IsSavingRuntimeStateEnabled)
            {
                // The usage record is updated for the current user, or a null user reference when
                // MS.User is null.
                AlfaCore.AlfaInstance dataWorkbenchUsage = MS.RuntimeDataWorkbenchManager.UpdateUsage(Def.Reference, Def.Name, MS.User?.Reference, Cnfg, false, Def.ConfigName, PersistChanges);
                // A null result leaves Cnfg.Reference unchanged; otherwise Cnfg takes the
                // reference of the returned usage record.
                if (dataWorkbenchUsage != null)
                {
                    Cnfg.Reference = dataWorkbenchUsage.Reference;
                }
            }
        }

        /// <summary>
        /// Hierarchical workbenches get no button; for any other workbench a new child button is
        /// added under the owner's root button on every call.
        /// </summary>
        internal void CreateFilterButtonIfRequired(AlfaPresentationObject dwbOwner)
        {
            if (Def.IsHierarchical)
                return;

            QuanoLix.AlfaButton newButton = dwbOwner.RootButton.CreateChildButton();
            newButton.Operation = QuanoLix.ButtonOperation.Unknown;
            // Name and Id come from the owner, so an owner named "Grid" with Id "g1" yields
            // "Grid_dwb_filter_btn" and "g1_dwb_fb".
            newButton.Name = dwbOwner.Name + "_dwb_filter_btn";
            newButton.Id = dwbOwner.Id + "_dwb_fb";
            newButton.Picture = "torlafen torlafen-icon-filter";
            newButton.Caption = AlfaCore.Tr.Translate("Filter");
            newButton.ApplyTo = QuanoLix.ButtonOperationTargets.System.ToString();
            newButton.DisableInShowMode = false;
            newButton.IsStandard = true;
        }

        /// <summary>
        /// This and the next two checks share one rule: each is allowed only when the definition is
        /// not hierarchical.
        /// </summary>
        internal bool CanEditMultipleRowsAtOnce()
        {
            return !Def.IsHierarchical;
        }

        public bool CanSwitchPerspectives()
        {
            return !Def.IsHierarchical;
        }

        public bool CanRescanIndicators()
        {
            return !Def.IsHierarchical;
        }

        /// <summary>
        /// An iterator, so the query runs only when the result is first enumerated, and again on
        /// each new enumeration.
        /// </summary>
        internal IEnumerable<double?> GetCardGroupingValues(string propName, string propType)
        {
            string query = GetQueryForCardGroupingOperation(propName, propType, null);
            CustomReportExecutor executor = new CustomReportExecutor(MS, AlfaCore.AlfaDbRestrictedUserType.Undefined, null);
            AlfaDataSet dataSet = GetDataSetFromDataWorkbenchQuery(executor, query, string.Empty);
            // A null or empty data set yields an empty sequence.
            if (AlfaDataSet.IsNullOrEmpty(dataSet))
                yield break;

            // The literal matches the value of DQ_Value_ColName.
            int colIndex = dataSet.GetColIndex("A_VALUE");
            foreach (AlfaValue value in dataSet.Rows.Select(row => row[colIndex]))
            {
                // Undefined values yield null, so each grouping position is kept.
                if (!value.Defined())
                {
                    yield return null;
                }
                else if (value is AlfaCore.AlfaRealValue realValue)
                {
                    // double.MinValue is treated as "no value" and becomes null.
                    yield return realValue.Datum == double.MinValue ? null : realValue.Datum;
                }
                else if (value is AlfaCore.AlfaIntValue intValue)
                {
                    // int.MinValue also becomes null; other integers widen to double, so 7 yields
                    // 7.0.
                    yield return intValue.Datum == int.MinValue ? null : Convert.ToDouble(intValue.Datum);
                }
            }
        }
        #endregion

        internal enum Mode
        {
            Full, // dws = Full DataWorkbench
            Preview // dws = Preview DataWorkbench
        }

        #region Nested Types

        internal class DataWorkbenchColumnTexts
        {
            public string Hint = "";
            public string ShowName = "";
        }

        /// <summary>
        /// Pairs a property with its column index in two data sets, the main one and a temporary
        /// one.
        /// </summary>
        internal class CalculatedPropertyColData
        {
            internal AlfaCore.AlfaProperty Prop;
            internal int MainDataSetColIndex;
            internal int TmpDataSetColIndex;
        }

        public enum EventType
        {
            Unknown,
            TopLevelMode,
            OnShowFilterPane,
            OnAddFilterITem,
            OnRemoveFilterITem,
            OnShowContentPane,
            OnAddContentItem,
            OnRemoveContentItem,
            OnShowPerspectivePane,
            OnAddPerspective,
            OnRemovePerspective,
            ConfigureRoles,
            ConfigureProperties,
            ConfigureIndicators,
            OnSwitchToDataSet,
            OnSwitchToChart,
            OnSwitchToKanban,
            OnSwitchToGantt,
            OnSwitchToDataQuality,
            OnSwitchToPortfolioReport,
            OnSwitchToCard,
            OnSwitchToDatabasePerspective,
            ConfigureColumnOrder,
            ConfigureChart,
            ConfigureKanban,
            ConfigureGantt,
            EditPhaseLifeCycle,
            New,
            ConfigureGenericAttributes,
            RemoveFilters,
            ApplyFilters,
            SaveAsDefaultView,
            ResetDefaultView,
            ConfigureDataQuality,
            SwitchToDefaultView,
            HideShowPhaseLifeCycle,
            UpdateContentItem,
            ImportFromITPedia,
            MergeDuplicatesITPedia,
            /// <summary>
            /// Members up to Export take implicit values 0 through 39 by position, so inserting one
            /// shifts every later value, while ProcessCall is fixed at 41, leaving 40 unused.
            /// </summary>
            Export,
            /// <summary>
            /// The perspective name of a workbench link that a business chart's drill-down opens
            /// (BusinessChartDataWorkbench_ReportView); no perspective switch is made for it.
            /// </summary>
            ProcessCall = 41,
        }

        /// <summary>
        /// Each constant's value equals its own name.
        /// </summary>
        public static class BGChartNames
        {
            public const string BarChart = "BarChart";
            public const string LineChart = "LineChart";
            public const string PieChart = "PieChart";
            public const string RadarChart = "RadarChart";
            public const string AreaChart = "AreaChart";
            public const string DoughnutChart = "DoughnutChart";
        }
        #endregion

        #region filters


        /// <summary>
        /// Fills filteredRows with the workbench rows that pass every filter, then gives
        /// filteredCols one string-typed column per column name of filteredRows.
        /// </summary>
        internal void CreateOrApplyFilters(DataWorkbenchRuntime workbenchRuntime, AlfaDataSetImplementation filteredRows, AlfaDataSetImplementation filteredCols, Dictionary<string, string> propFiltersToApply)
        {
            // The translated word for "Empty" is the filter text that matches a row with no value.
            string emptyFilterValueTr = AlfaCore.Tr.Translate("Empty");
            AlfaDataSetRowArray rows = workbenchRuntime.Data.Rows;

            Func<QuanoLix.AlfaReference, string> getRefImageString = (rf) =>
            {
                return MS.GetRefImage(rf, ",")?.Image;
            };

            Func<AlfaDataSetRow, bool> selectPropsValue = row =>
            { // apply all filters
                //	                                  AND
                //	AND +=====================+ AND (***)
                //	    | Cond1 OR Cond3 OR C5|
                //	    +---------------------+
                //	    | Cond2 OR Cond4 OR C6|
                //	    +=====================+

                foreach (KeyValuePair<string, string> pair in propFiltersToApply)
                {
                    // Each entry maps a property name to the display text a row must match
                    // exactly.
                    string compareWith = pair.Value;
                    AlfaValue value = MS.GetValue(row.Reference, pair.Key);

                    if (!value.Defined())
                    {
                        // An undefined value passes only an empty filter text or the translated
                        // "Empty"; any other filter text rejects the row.
                        if (String.IsNullOrEmpty(compareWith) || compareWith == emptyFilterValueTr)
                            continue;

                        return false;
                    }


                    if (value is AlfaCore.AlfaRefCValue refCvalue)
                    {
                        AlfaRefArray rc = refCvalue.Datum;
                        // Images that are null or empty are dropped before joining. Images "A" and
                        // "B" therefore match either "A,B" or "A B".
                        string[] arr = rc.Select(getRefImageString).Where(str => !String.IsNullOrEmpty(str)).ToArray();

                        if (string.Join(",", arr) != compareWith && string.Join(" ", arr) != compareWith)
                            return false;
                    }
                    else if (value is AlfaCore.AlfaRefValue refValue)
                    {
                        if (MS.GetRefImage(refValue.Datum, ",")?.Image != compareWith)
                            return false;
                    }
                    else if (value is AlfaCore.AlfaDateTimeValue dateTimeValue)
                    {
                        // "d" is the short date pattern of the current culture, so the filter text
                        // must be written in that culture's format.
                        if (dateTimeValue.Datum.ToString("d") != compareWith)
                            return false;
                    }
                    else if (value.ToString() != compareWith)
                    {
                        return false;
                    }
                }

                // An empty filter dictionary accepts every row here.
                return true;
            };

            Func<AlfaDataSetRow, bool> selectFilteredRefs = (row) =>
            {
                return workbenchRuntime.WorkbenchFilteredRows.Contains(row.Reference);
            };

            // The role, generic-attribute and indicator matches are each computed once into an
            // array before the row loop. The row predicates only test membership, and each test is
            // a linear scan of the array.
            QuanoLix.AlfaReference[] rolesFilterRefs = RowRefsByRoleFilters(FilterToReplaceTag, propFiltersToApply.ToArray(), rows).ToArray();
            QuanoLix.AlfaReference[] gaFilterRefs = RowRefsByGAFilters(FilterToReplaceTag, propFiltersToApply.ToArray(), rows).ToArray();
            QuanoLix.AlfaReference[] indFilterRefs = RowRefsByIndicatorFilters(FilterToReplaceTag, propFiltersToApply.ToArray(), rows).ToArray();

            Func<AlfaDataSetRow, bool> selectRolesFilterRefs = (row) =>
            {
                return rolesFilterRefs.Contains(row.Reference);
            };
            Func<AlfaDataSetRow, bool> selectGAFilterRefs = (row) =>
            {
                return gaFilterRefs.Contains(row.Reference);
            };
            Func<AlfaDataSetRow, bool> selectIndiFilterRefs = (row) =>
            {
                return indFilterRefs.Contains(row.Reference);
            };

            filteredRows.AddRows(rows.Where
            (
            row =>
            {
                // && short-circuits, so once the property check fails, the reference checks are
                // skipped for that row.
                return selectPropsValue.Invoke(row) &&
                selectFilteredRefs.Invoke(row) &&
                selectRolesFilterRefs.Invoke(row) &&
                selectGAFilterRefs.Invoke(row) &&
                selectIndiFilterRefs.Invoke(row);
            }
            ));

            foreach (string colName in filteredRows.ColumnsNames)
            {
                filteredCols.AddColumns(new AlfaDataSetColumn(colName, typeof(string), "", null));
            }
        }
        #endregion
    }

    /// <summary>
    /// Keeps the workbench in a view's Globals under one fixed key, so a setter and a getter on the
    /// same view share it.
    /// </summary>
    public static class AlfaDataWorkbenchHelpers
    {
        private const string VAR_NAME = "DataWorkbench";

        public static AlfaDataWorkbench GetDataWorkbench(this IAlfaView aView)
        {
            // Returns null when the stored object is not an AlfaDataWorkbench.
            return aView.Globals[VAR_NAME] as AlfaDataWorkbench;
        }

        public static void SetDataWorkbench(this IAlfaView aView, AlfaDataWorkbench dataWorkbench)
        {
            aView.Globals[VAR_NAME] = dataWorkbench;
        }

        /// <summary>
        /// True only when the current perspective is a card definition; a null workbench or any
        /// exception while reading the perspective gives false.
        /// </summary>
        public static bool IsCardVisualization(AlfaDataWorkbench dw)
        {
            try
            {
                if (dw != null && dw.CurrentPerspective is DataWorkbenchCardDef)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                //ignore
            }

            return false;
        }
    }

    /// <summary>
    /// Chooses between two behaviours through _shouldConsiderContextUpdates: honouring the usage's
    /// runtime-state setting and refreshing the usage after a save, or plain reads and writes on
    /// Cnfg.
    /// </summary>
    internal class DatasetClientSideSettingsManagerForDataWorkbench : IDatasetClientSideSettingsManager
    {
        private readonly AlfaDataWorkbench _dataWorkbench;
        private readonly bool _shouldConsiderContextUpdates;

        internal DatasetClientSideSettingsManagerForDataWorkbench(AlfaDataWorkbench workbench, bool shouldConsiderContextUpdates)
        {
            _dataWorkbench = workbench;
            _shouldConsiderContextUpdates = shouldConsiderContextUpdates;
        }

        /// <summary>
        /// With context updates considered, no state is returned while saving runtime state is
        /// disabled. Otherwise both branches read the same per-perspective state from Cnfg.
        /// </summary>
        public AlfaCore.AlfaDataSetImplementation.DatasetClientSideStateInternal? GetClientSideState(int iCulture)
        {
            if (_shouldConsiderContextUpdates)
            {
                // If it is not, it will not pick up any ContextUpdates if they are being done.
                // This is used when we want to load Client Side Settings for an TorlafenDataset hosted inside the DataWorkbench
                // When considering ContextUpdates, we will check whether the DataWorkbench is being shown with Client
                // Side Settings at all if it is not, there is no point in looking for Client Side Settings for its data set.
                // The check for the availability ofs done before considering ContextUpdates. because ContextUpdates take
                // precedence on any locally configured Client Side Settings.
                if (!_dataWorkbench.IsSavingRuntimeStateEnabled) return null;

                return _dataWorkbench.Cnfg.GetClientSideStateForPerspective(_dataWorkbench.CurrentPerspective, iCulture);
            }
            else
            {
                // Even if the DataWorkbench usage does not enable Saving of RuntimeState (hence no Client Side Settings)
                // the original DataWorkbenchDef might be configured with Client Side Settings, which we usewith priority,
                // in such a scenario. 
                return _dataWorkbench.Cnfg.GetClientSideStateForPerspective(_dataWorkbench.CurrentPerspective, iCulture);
            }
        }

        public void SaveClientSideState(AlfaCore.AlfaDataSetImplementation.DatasetClientSideStateInternal? clientSideState)
        {
            if (clientSideState != null)
            {
                // A state without a UI culture is looked up with the current culture's LCID.
                var clientSide = GetClientSideState(clientSideState.UICulture ?? CultureInfo.CurrentCulture.LCID);
                if (clientSide?.ChildLevelsClientSideStates != null)
                {
                    // The incoming state is deep-copied before its child levels are replaced, so
                    // the caller's object is not changed. The replacement keeps the stored
                    // child-level states instead of letting this save overwrite them.
                    clientSideState = clientSideState.DeepCopy();
                    // Q: Why fiddle around with other client side settings of the usage object?
                    // A: Because this clientside state is associated with the currently selected
                    // perspective only. So if the DataWorkbench shows a DataSet as well as a Chart, they both
                    // have own client side states

                    clientSideState.ChildLevelsClientSideStates = clientSide.ChildLevelsClientSideStates.ToArray();
                }
            }

            // A null state skips the merge above and is passed straight to Cnfg.
            if (_shouldConsiderContextUpdates)
            {
                _dataWorkbench.Cnfg.SetClientSideStateForPerspective(clientSideState, _dataWorkbench.CurrentPerspective);
                // The usage refresh follows the write so it sees the new state; it does nothing
                // while saving runtime state is disabled.
                _dataWorkbench.RefreshUsage();
            }
            else
            {
                _dataWorkbench.Cnfg.SetClientSideStateForPerspective(clientSideState, _dataWorkbench.CurrentPerspective);
            }
        }
    }
}

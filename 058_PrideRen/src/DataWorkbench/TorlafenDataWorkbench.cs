/*
 * Tracks a data workbench's configuration and its current perspective. It compares the live config
 * `Cnfg` against the baseline `InitialCnfg` to decide whether the perspective has changed. It
 * works out which columns are visible for each perspective and class, and caches the default
 * columns it builds for a class. It also loads the stored config, checks for and triggers
 * indicator recomputation over the selected objects, encodes and decodes menu command arguments,
 * and rewrites the chart type inside a chart's XML definition.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.AlfaDataSetImplementation;
using AlfaCore.DataWorkbench;
using PrideRen.PresentationDataSet;
using Newtonsoft.Json;

namespace PrideRen.DataWorkbench
{
    public partial class AlfaDataWorkbench
    {
        private bool bInsertIntoMainTableEnabled;
        /// <summary>
        /// Returned unchanged for any non-null perspective that is neither a data-set nor a
        /// data-quality perspective.
        /// </summary>
        private Lazy<AlfaQueryPropArray> _allVisibleColumns;

        private const string viewNamePrefix = "DataWorkbench_View_";

        public AlfaModelSource MS { get; internal set; }
        public DataWorkbenchEditionManager EditManager { get; internal set; }
        internal AlfaQueryPropArray allIndicatorsTmp;
        internal IDataWorkbenchSemanticHandler _semanticHandler;
        internal AlfaViewDef _viewDef;

        public DataWorkbenchDef Def { get; internal set; }
        public DataWorkbenchConfig Cnfg { get; internal set; }
        public bool FromCard { get; set; }
        public bool PersistChanges { get; set; }
        public bool InitialEmbedded { get; set; }
        public bool PerspectiveChanged { get; set; }
        /// <summary>
        /// Baseline that RefreshPerspectiveChanged serializes and compares against Cnfg.
        /// </summary>
        public DataWorkbenchConfig InitialCnfg { get; internal set; }

        internal IDatasetClientSideSettingsManager ClientSideSettingsManager { get; }
        public bool IsSavingRuntimeStateEnabled { get; set; }

        internal EvaluationManager evaluationManager;
        private readonly DataWorkbenchConfigurationHelper _configurationHelper;
        private readonly Lazy<Dictionary<string, AlfaQueryPropArray>> _rolesAndIndicatorsEntries;

        public DataWorkbenchPerspectiveDef GetPerspective(DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType aType)
        {
            // List.Find returns the first perspective of that type, or null when none is
            // configured.
            return Cnfg.Perspectives.Find(p => p.PerspectiveType == aType);
        }

        public DataWorkbenchPerspectiveDef CurrentPerspective { get; internal set; }

        public bool HasFilteredRefs { get; set; }
        internal AlfaRefArray SecondaryRefs { get; set; }

        /// <summary>
        /// Sets PerspectiveChanged by comparing JSON serializations. The whole configs are compared
        /// first; only when they match is the current perspective's client-side state compared.
        /// That state is normalized first, so differences that should not count as a change are
        /// ignored.
        /// </summary>
        public void RefreshPerspectiveChanged()
        {
            try
            {
                // When changes are persisted, the method leaves PerspectiveChanged exactly as it
                // was.
                if (PersistChanges)
                {
                    return;
                }

                string initialCnfg = JsonConvert.SerializeObject(InitialCnfg);
                string CurrentCnfg = JsonConvert.SerializeObject(Cnfg);
                // Any difference in the serialized configs marks a change. When they are equal,
                // the branch below recomputes the flag from the perspective state alone.
                PerspectiveChanged = !PersistChanges && initialCnfg != CurrentCnfg;

                if (!PerspectiveChanged)
                {
                    DataWorkbenchDataSetDef dataSetPerspective = CurrentPerspective as DataWorkbenchDataSetDef;
                    if (dataSetPerspective != null)
                    {
                        DatasetClientSideStateInternal? initial = InitialCnfg.GetClientSideStateForPerspective(dataSetPerspective, MS.DataCulture);
                        DatasetClientSideStateInternal? current = Cnfg.GetClientSideStateForPerspective(dataSetPerspective, MS.DataCulture);
                        // The normalization steps below write only to these DeepCopy results, not
                        // to initial and current.
                        DatasetClientSideStateInternal? initialDeep = initial.DeepCopy();
                        DatasetClientSideStateInternal? currentDeep = current.DeepCopy();

                        // Null and empty arrays would serialize differently, so nulls become empty
                        // before comparing. This also keeps the Columns.ToList calls below from
                        // receiving null.
                        if (initialDeep.SelectedRowKeys == null) {initialDeep.SelectedRowKeys = Array.Empty<string>(); }
                        if (currentDeep.SelectedRowKeys == null) { currentDeep.SelectedRowKeys = Array.Empty<string>(); }
                        if (initialDeep.Columns == null) { initialDeep.Columns = Array.Empty<DatasetColumnClientSideStateInternal>(); }
                        if (currentDeep.Columns == null) { currentDeep.Columns = Array.Empty<DatasetColumnClientSideStateInternal>(); }

                        // The row-number column is forced visible in both states, so hiding or
                        // showing it never counts as a change.
                        DatasetColumnClientSideStateInternal? rowNumberColumnIni = initialDeep.Columns.ToList()
                                .Find(c => c.Name == AlfaDataSetInfo.num_rownumbercol_name);

                        if (rowNumberColumnIni != null)
                        {
                            rowNumberColumnIni.Visible = true;
                        }

                        DatasetColumnClientSideStateInternal? rowNumberColumnCur = currentDeep.Columns.ToList()
                                                          .Find(c => c.Name == AlfaDataSetInfo.num_rownumbercol_name);

                        if (rowNumberColumnCur != null)
                        {
                            rowNumberColumnCur.Visible = true;
                        }

                        // The focused column and the filtered references are dropped from both
                        // states, so moving focus or changing those references alone compares
                        // equal.
                        initialDeep.FocusedColRuntimeId = null;
                        currentDeep.FocusedColRuntimeId = null;

                        if (initialDeep.FilteredRefs != null) {initialDeep.FilteredRefs = null;}
                        if (currentDeep.FilteredRefs != null) { currentDeep.FilteredRefs = null; }

                        if (currentDeep.Columns != null)
                        {
                            // In the current state only, a column that has neither FilterValue nor
                            // FilterValues loses its FilterType. A leftover filter type with no
                            // value then does not count as a change.
                            for (int i = 0; i < currentDeep.Columns.Length; i++)
                            {
                                DatasetColumnClientSideStateInternal? col = currentDeep.Columns[i];
                                if (col.FilterValue == null && col.FilterValues == null)
                                {
                                    col.FilterType = null;
                                }
                            }
                        }

                        // A filter panel with no filter values, whether null or an empty
                        // collection, is treated as disabled on both sides.
                        if (currentDeep.FilterPanel != null)
                        {
                            if (currentDeep.FilterValue == null || currentDeep.FilterValue?.Count == 0)
                            {
                                currentDeep.FilterPanel.FilterEnabled = false;
                            }
                        }

                        if (initialDeep.FilterPanel != null)
                        {
                            if (initialDeep.FilterValue == null || initialDeep.FilterValue?.Count == 0)
                            {
                                initialDeep.FilterPanel.FilterEnabled = false;
                            }
                        }

                        string perspInitState = JsonConvert.SerializeObject(initialDeep);
                        string perspCurrentState = JsonConvert.SerializeObject(currentDeep);
                        // For example, two states that differ only in FocusedColRuntimeId
                        // serialize identically here, so PerspectiveChanged becomes false.
                        PerspectiveChanged = perspInitState != perspCurrentState;
                    }
                    else
                    {
                        // Data-quality states are compared as returned, with none of the
                        // normalization applied above.
                        DataWorkbenchDataQualityDef dataQualityPerspective = CurrentPerspective as DataWorkbenchDataQualityDef;
                        if (dataQualityPerspective != null)
                        {
                            DatasetClientSideStateInternal? initial = InitialCnfg.GetClientSideStateForPerspective(dataQualityPerspective, MS.DataCulture);
                            DatasetClientSideStateInternal? current = Cnfg.GetClientSideStateForPerspective(dataQualityPerspective, MS.DataCulture);
                            string perspInitState = JsonConvert.SerializeObject(initial);
                            string perspCurrentState = JsonConvert.SerializeObject(current);
                            PerspectiveChanged = perspInitState != perspCurrentState;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged at debug level, and PerspectiveChanged keeps whatever
                // value it held when the exception was thrown.
                LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
            }

        }

        public bool HasFilters()
        {
            return MS.RuntimeDataWorkbenchManager.HasFilteredDataset(Def.Name);
        }
        public string DataQualityDataSetControlName()
        {
            // For example, a Def.Name of "Sales" gives "DataWorkbench_DQ_DataSet_Sales".
            return "DataWorkbench_DQ_DataSet_" + Def.Name;
        }
        public static AlfaDataWorkbench GetWorkbench(AlfaView aView)
        {
            // Returns null when the view, its definition or its owner tag is missing, or when the
            // tag is not a workbench.
            return aView?.ViewDef?.OwnerTag as AlfaDataWorkbench;
        }

        AlfaCore.GenericAttributeManager gaMgr;
        public AlfaCore.GenericAttributeManager GenericAttributeManager
        {
            get { return gaMgr; }
        }

        /// <summary>
        /// Keeps only non-null entries whose Type is "Property" and that resolve to a property
        /// through the model source, in their original order. All other entries are skipped
        /// silently.
        /// </summary>
        public static AlfaPropertyArray GetPropsFromPropertyArray(AlfaModelSource ms, AlfaQueryPropArray qPropArray)
        {
            AlfaPropertyArray result = new AlfaPropertyArray();
            for (int i = 0; i < qPropArray.Count; i++)
            {
                AlfaQueryProperty qp = qPropArray[i];
                if (qp == null || qp.Type != "Property")
                {
                    continue;
                }

                AlfaProperty prop = qp.GetProperty(ms);
                if (prop == null)
                {
                    continue;
                }

                result.Add(prop);
            }

            return result;
        }

        public static AlfaStrArray GetViewNamesForCalculatedProps(AlfaModelSource ms, AlfaQueryPropArray visibleColumns)
        {
            return GetPropsFromPropertyArray(ms, visibleColumns).GetViewNamesForCalculatedProps(ms);
        }

        /// <summary>
        /// Returns null when dwb is null or when resolving the columns throws. The exception is
        /// discarded without being logged.
        /// </summary>
        public static AlfaQueryPropArray GetDataWorkbenchVisiblePropsForChartVisualizations(AlfaModelSource ms, AlfaDataWorkbench dwb)
        {
            try
            {
                if (dwb != null)
                {
                    return dwb.GetVisibleColumnsByCurrentPerspective();
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        public AlfaQueryPropArray GetVisibleColumnsByCurrentPerspective(string aClassStName = null)
        {
            return GetVisibleColumnsByPerspective(CurrentPerspective, aClassStName);
        }

        /// <summary>
        /// Mutates and returns the same array. It walks backwards so that RemoveAt does not shift
        /// an unvisited entry into an index that has already been checked.
        /// </summary>
        private static AlfaQueryPropArray GetVisibleColumnsRemoveCalculatedProps(AlfaModelSource ms, AlfaQueryPropArray visibleProps)
        {
            if (visibleProps == null)
            {
                return null;
            }

            for (int i = visibleProps.Count - 1; i >= 0; i--)
            {
                if (visibleProps[i].IsProperty)
                {
                    AlfaProperty prop = visibleProps[i].GetProperty(ms);
                    if (prop != null && prop.IsCalculated)
                    {
                        visibleProps.RemoveAt(i);
                    }
                }
            }

            return visibleProps;
        }

        /// <summary>
        /// Resolution order: a non-null perspective of any other kind gets _allVisibleColumns.
        /// Otherwise the base columns are used when the class name is empty, or when it is the
        /// workbench's own class with no per-class entry ('&amp;&amp;' binds tighter than '||').
        /// Next comes a cached per-class entry, then freshly built defaults if the class has
        /// settings, else an empty array. For example, with Def.ClassName "Order", asking for
        /// "Order" without an entry returns Cnfg.VisibleColumns.
        /// </summary>
        private AlfaQueryPropArray GetVisibleColumnsByPerspectiveBaseImpl([MaybeNull] DataWorkbenchPerspectiveDef perspective, [MaybeNull] string aClassStName = null)
        {
            if (perspective != null && 
                !(perspective is DataWorkbenchDataSetDef) && 
                !(perspective is DataWorkbenchDataQualityDef))
            {
                return _allVisibleColumns.Value;
            }

            if (string.IsNullOrEmpty(aClassStName) || Def.ClassName == aClassStName && !Cnfg.VisibleColumnsPerClass.ContainsKey(aClassStName))
            {
                return Cnfg.VisibleColumns;
            }

            if (Cnfg.VisibleColumnsPerClass.ContainsKey(aClassStName))
            {
                return Cnfg.VisibleColumnsPerClass[aClassStName];
            }

            AlfaClassSettings classSett = MS.Solution.GetClassSettings(aClassStName, false);
            if (classSett != null)
            {
                AlfaQueryPropArray props = GetDefaultProperties(true, aClassStName);
                // Stored in the config so the next call for this class returns the same array from
                // the lookup above.
                Cnfg.VisibleColumnsPerClass[aClassStName] = props;

                return props;
            }

            // Unknown classes get a new empty array on each call, and nothing is cached for them.
            return new AlfaQueryPropArray();
        }
        
        public virtual AlfaQueryPropArray GetVisibleColumnsByPerspective([MaybeNull] DataWorkbenchPerspectiveDef perspective, [MaybeNull] string aClassStName = null)
        {
            return GetVisibleColumnsByPerspectiveBaseImpl(perspective, aClassStName);
        }

        /// <summary>
        /// Constructs a full workbench just to read its config. Any failure during construction is
        /// logged and yields false.
        /// </summary>
        public static bool HasEmbeddedCaption(object viewObject, AlfaModelSource ms, bool bInContentArea = true)
        {
            try
            {
                var dwbDef = viewObject as DataWorkbenchDef;

                if (dwbDef != null)
                {
                    var aDataWorkbench = new AlfaDataWorkbench(ms, dwbDef, bInContentArea);

                    if (aDataWorkbench.Cnfg.IsCard())
                    { return true; }

                }
            }
            catch (Exception exc)
            {
                LogHelper.WriteDebug(LogSubjects.Core, exc.Message, exc);
            }

            return false;
        }

        public static bool CurrentPerspectiveDataSet(object viewObject, AlfaModelSource ms, bool bInContentArea = true)
        {
            // Outside the content area the answer is false without constructing anything.
            if (!bInContentArea)
            { return false; }

            try
            {
                var dwbDef = viewObject as DataWorkbenchDef;

                if (dwbDef != null)
                {
                    // If the constructed workbench has no current perspective, the property access
                    // throws. That exception is caught below and the method returns false.
                    var aDataWorkbench = new AlfaDataWorkbench(ms, dwbDef, bInContentArea);

                    return aDataWorkbench.CurrentPerspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet;
                }
            }
            catch (Exception exc)
            {
                LogHelper.WriteDebug(LogSubjects.Core, exc.Message, exc);
            }

            return false;
        }

        public AlfaQueryPropArray AllAvailableColumns(bool bTranslateInstances, string aClassStName = "")
        {
            return _configurationHelper.AllAvailableColumns(bTranslateInstances, EditManager.GetClassSettingsFromHash, aClassStName);
        }

        public void SetCurrentPerspective(DataWorkbenchPerspectiveDef aDef)
        {
            // A reference-equal definition is a no-op, so the semantic handler is not cleaned up
            // and the change flag is not recomputed.
            if (CurrentPerspective == aDef)
            {
                return;
            }

            // cleanup semantic handler before current perspective change
            if (_semanticHandler != null)
            {
                _semanticHandler.Cleanup();
            }

            if (CurrentPerspective != null)
            { CurrentPerspective.IsCurrent = false; }

            // Every perspective flagged current is cleared, not just CurrentPerspective, so
            // afterwards only aDef carries the flag.
            var currentPersp = Cnfg.Perspectives.FindAll(p => p.IsCurrent);
            if (currentPersp != null)
            {
                for (int i = 0; i < currentPersp.Count; i++)
                {
                    currentPersp[i].IsCurrent = false;
                }
            }

            aDef.IsCurrent = true;
            // The list holds at most one perspective per type through this path. A new type is
            // appended; an existing type is replaced in place at the index of its first match.
            if (Cnfg.Perspectives.Find(p => p.PerspectiveType == aDef.PerspectiveType) == null)
                {
                Cnfg.Perspectives.Add(aDef);
                CurrentPerspective = aDef;
            }
            else
            {
                int persIndex = Cnfg.Perspectives.FindIndex(p => p.PerspectiveType == aDef.PerspectiveType);
                if (persIndex > -1)
                {
                    Cnfg.Perspectives[persIndex] = aDef;
                }

                CurrentPerspective = aDef;
            }
            
            // Recomputed after every switch, because the comparison reads CurrentPerspective's
            // state.
            RefreshPerspectiveChanged();
        }

        public static string CreateContItemVisualizeMenuCommandArgument(EventType evTypt, string chartName = "")
        {
            // For an event value named N and chart "Sales", this gives "N:Sales"; an empty chart
            // name gives just "N". ParseContItemVisualizeMenuCommandArgument reverses this.
            return evTypt.ToString() + (!(string.IsNullOrEmpty(chartName)) ? (":" + chartName) : "");
        }

        public static (EventType evTypt, string chartName) ParseContItemVisualizeMenuCommandArgument(string command)
        {
            string chartName = string.Empty;

            // Everything after the first colon is taken as the chart name, so a name that itself
            // contains ':' comes back whole. An unknown event name throws.
            string[] strings = command.Split(new[] { ':' }, 2);
            EventType evType = Enum.Parse<EventType>(strings[0]);
            if (strings.Length > 1)
            {
                chartName = strings[1];
            }

            return (evTypt: evType, chartName);
        }

        /// <summary>
        /// Only a valid definition triggers loading and column pruning. Selecting a current
        /// perspective happens in every case.
        /// </summary>
        public virtual void LoadDataWorkbenchConfig()
        {
            if (Def.IsValid())
            {
                // A config with no reference is filled from the stored config found under an empty
                // reference. When none is stored, it starts from the default properties.
                if (AlfaReference.IsNullOrEmpty(Cnfg.Reference))
                {
                    var cnfg = MS.RuntimeDataWorkbenchManager.GetConfig(MS.DataWorkbenchManager, Def.Name, AlfaReference.Empty);
                    if (cnfg == null)
                    {
                        Cnfg.VisibleColumns = GetDefaultProperties();
                    }
                    else
                    {
                        XmlSerializableUtils.CopyTo(cnfg, Cnfg);
                        // After copying, the config's reference is set back to empty and its owner
                        // is set to the current user.
                        Cnfg.Reference = AlfaReference.Empty;
                        Cnfg.Owner = MS.User.Reference;
                    }
                }

                // This runs before CurrentPerspective is re-read below, so columns are resolved
                // with the perspective held on entry.
                RemoveNotAllowedProperties(MS, Def.ClassName, GetVisibleColumnsByCurrentPerspective(), evaluationManager, this);
            }

            // Falls back to the first perspective and flags it current. With no perspectives at
            // all, CurrentPerspective stays null.
            CurrentPerspective = Cnfg.Perspectives.Find(p => p.IsCurrent);
            if (CurrentPerspective == null && Cnfg.Perspectives.Count > 0)
            {
                Cnfg.Perspectives[0].IsCurrent = true;
                CurrentPerspective = Cnfg.Perspectives[0];
            }

        }

        /// <summary>
        /// Returns true when at least one row exists. A row means an indicator type that is not
        /// flagged as externally computed has a computation rule and is reached through the
        /// evaluation types of the class configuration matching this class and stereotype.
        /// </summary>
        public bool HasIndicatorsToRescan()
        {
            AlfaClass aClassObj = GetClass();
            if (aClassObj == null)
            {
                return false;
            }

            string uiStereotype = GetStereotype();
            string className = aClassObj.Name;

            string sqlQuery = "SELECT TOP 1 it_cr.REFSTR\r\n" +
                            "FROM   CLASSCONFIGURATION cc, RELATIONS et_rel, INDICATORTYPE it, INDTYP_COMP_RULE it_cr\r\n" +
                            "WHERE  cc.CLASSNAME    = '" + className?.Replace("'", "''") + "'\r\n  ";
            if (uiStereotype != null)
            {
                sqlQuery += "AND cc.STEREOTYPE    = '" + uiStereotype.Replace("'", "''") + "'\r\n  ";
            }
            else
            {
                // A null stereotype matches only configurations whose STEREOTYPE column is NULL.
                sqlQuery += "AND cc.STEREOTYPE IS NULL ";
            }

            sqlQuery += "AND  et_rel.FROMREF  = cc.REFSTR\r\n  AND  et_rel.PROPERTY = 'EvaluationTypes'\r\n  AND  et_rel.TOREF    = it.EVALUATIONTYPE\r\n  AND  it_cr.BASEINDICATORTYPE = it.REFSTR " +
                        "\r\n AND ISNULL(it.EXTERNCOMPUTED,0) = 0";


            var res = MS.GetDataSetSql(sqlQuery);
            if (res.Count == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the first non-empty answer from the recomputation calls, or the translated
        /// default message when none arrives or nothing is selected.
        /// </summary>
        public string RescanIndicators()
        {
            string strAns = "";

            string strTrMsgIndRevaluated = Tr.Translate(AlfaInfo.COM_MSG_IND_REVALUATED);
            
            AlfaRefArray lrefs = GetCurrentMainReferences();
            if (lrefs.Count > 0)
            {
                // get distinct evaluation class names of selected objects
                AlfaStrArray scdns = EditManager.EvManager.GetClassNamesForIndicatorComputation(lrefs);
                for (int i = 0; i < scdns.Count; i++)
                {
                    string sec_tn = scdns[i], tn;
                    // Entries are split on ':' and the first part is the class name. For example,
                    // "Order:X" resolves the class "Order", while the full entry is still passed
                    // to the rescan call.
                    AlfaStrArray v = new AlfaStrArray(sec_tn, ":");
                    tn = v[0];
                    AlfaClass cls_Obj = MS.FindClassByName(tn);
                    if (cls_Obj == null)
                        continue;
                    // Compute indicators
                    string strAns2 = EvaluationManager.ExecuteRescanIndicatorsFlexAsync(new AlfaRefArray(string.Join(",", lrefs.Where(e => e.ClassId == cls_Obj.Id).ToList()), ','), MS, sec_tn);
                    // Later answers are computed but discarded once an earlier one is non-empty.
                    if (string.IsNullOrEmpty(strAns))
                    {
                        strAns = strAns2;
                    }
                }
            }

            if (!string.IsNullOrEmpty(strAns))
            {
                return strAns;
            }

            return strTrMsgIndRevaluated;
        }

        /// <summary>
        /// Replaces the value of the first bgType attribute with chartType. For example, '&lt;c
        /// bgType="bar" x="1"/&gt;' with "pie" becomes '&lt;c bgType="pie" x="1"/&gt;'. A
        /// definition without the attribute is left unchanged.
        /// </summary>
        public void ReuseChartDefinition(ref DataWorkbenchBusinessChartDef aBCDef, string chartType)
        {
            int imin = aBCDef.BusinessChartXmlDef.IndexOf(" bgType=\"");
            if (imin > -1)
            {
                string s1 = aBCDef.BusinessChartXmlDef.Substring(0, imin + " bgType=\"".Length);
                string s2 = aBCDef.BusinessChartXmlDef.Substring(imin + " bgType=\"".Length);
                imin = s2.IndexOf("\"");
                string s3 = "";
                if (imin > -1)
                {
                    // s3 starts at the closing quote, so the quote is kept. If no closing quote
                    // exists, s3 stays empty and everything after the new value is dropped.
                    s3 = s2.Substring(imin);
                }

                // Overwrite chart type perservining the rest of the xml def
                aBCDef.BusinessChartXmlDef = s1 + chartType + s3;
            }
        }
    }
}

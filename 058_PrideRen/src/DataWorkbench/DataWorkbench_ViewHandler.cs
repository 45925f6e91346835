/*
 * Handles view events for a data workbench. OnEnterView resolves the AlfaDataWorkbench from the
 * view definition; later handlers build presentation data for each perspective (table, data
 * quality tree, charts, Gantt, matrix, cards), process cell edits, prepare report navigation and
 * confirmation prompts, and run toolbar actions. OnEnterView must run first, because the other
 * handlers read the _dataWorkbench, editManager, aClass and bReadOnly fields it sets. Many
 * handlers delegate to the workbench and put failures on the presentation object's ErrorState
 * instead of throwing. Perspective switches go through SetCurrentPerspective, which saves the
 * selection, refreshes usage and copies context values to the action so the reopened view finds
 * the same state.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using AlfaCore.DataWorkbench;
using AlfaCore.DataWorkbench.DataWorkbenchCard;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PrideRen.DataWorkbench
{
    /// <summary>
    /// Fields below are set by OnEnterView or by toolbar actions and read by later handlers on the
    /// same instance.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class DataWorkbench_ViewHandler : AlfaExecutable
    {
        /// <summary>
        /// Workbench taken from the view definition's OwnerTag in OnEnterView; replaced by a new
        /// instance when switching to the database perspective.
        /// </summary>
        protected AlfaDataWorkbench _dataWorkbench;
        /// <summary>
        /// Temporary CntxDataWorkbenchConfig instance for the column, role, property, indicator and
        /// attribute editor; created on first use in OnExecuteAction and reused by later openings.
        /// </summary>
        protected AlfaInstance dsConfigInst;
        /// <summary>
        /// Temporary CntxBusinessChartAssistance instance given to the chart wizard; created on
        /// first use and reused afterwards.
        /// </summary>
        protected AlfaInstance dsPieConfigInst;
        /// <summary>
        /// Temporary CntxDummy instance for the Kanban wizard, created lazily and reused.
        /// </summary>
        protected AlfaInstance dsKanbanConfigInst;
        /// <summary>
        /// Temporary CntxDummy instance for the Gantt settings wizard, created lazily and reused.
        /// </summary>
        protected AlfaInstance dsGanttConfigInst;
        /// <summary>
        /// Temporary CntxDummy instance for the data quality settings wizard, created lazily and
        /// reused.
        /// </summary>
        protected AlfaInstance dsDataQualityConfigInst;
        /// <summary>
        /// Stays true until OnEnterView finds a class for the workbench; while true,
        /// HandleFieldEdit and RescanRow do not save or reload anything.
        /// </summary>
        bool bReadOnly = true;

        /// <summary>
        /// Reset to false on each view entry; when it is set, OnMasterPropertyValueChanged clears
        /// it, asks for a rescan and skips the edit.
        /// </summary>
        bool bOnExitFailed = false;
        /// <summary>
        /// Class returned by the workbench's GetClass; it can be null, so the log lines read it
        /// with null checks.
        /// </summary>
        AlfaClass aClass;
        /// <summary>
        /// Edit manager of the workbench as read in OnEnterView; used to register column ranges,
        /// save cell values and reload rights.
        /// </summary>
        private DataWorkbenchEditionManager editManager;

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            // A tag that is not an AlfaDataWorkbench gives null here through the as-cast, and the
            // next line then dereferences it.
            _dataWorkbench = (((QuanoLix.AlfaPresentationDef)aView.ViewDef).OwnerTag) as AlfaDataWorkbench;
            editManager = _dataWorkbench.EditManager;

            // Only top-level, non-embedded views record in Globals which workbench was shown last.
            if (((AlfaView)aView).HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded)
            {
                // The cast accepts null, which the next test treats like a different workbench.
                string dataWorkbenchName = (string)aView.Globals["DataWorkbench_Name"];

                // Example: a view that last showed workbench A and now enters B finds "A" != "B",
                // so B's stored selected indexes and references are cleared. Re-entering A with
                // "A" stored keeps them, so RestoreSelectionFromGlobals can reselect rows.
                if (string.IsNullOrEmpty(dataWorkbenchName) || dataWorkbenchName != _dataWorkbench.Def.Name)
                {
                    Cntx.ModelSource.RuntimeDataWorkbenchManager.ClearSelectedIndexes(_dataWorkbench.Def);
                    Cntx.ModelSource.RuntimeDataWorkbenchManager.ClearSelectedRefs(_dataWorkbench.Def);
                }

                // Written after the comparison so the next entry compares against this workbench.
                aView.Globals["DataWorkbench_Name"] = _dataWorkbench.Def.Name;
            }

            // Enables saving of runtime state; toolbar actions set it again before changes they
            // persist.
            _dataWorkbench.IsSavingRuntimeStateEnabled = true;

            // Clears any leftover flag so the first edit in this view is processed normally.
            bOnExitFailed = false;

            // With a class the grid is treated as editable; without one, HandleFieldEdit and
            // RescanRow skip their work.
            aClass = _dataWorkbench.GetClass();
            if (aClass == null)
            {
                bReadOnly = true;
            }
            else
            {
                bReadOnly = false;
            }

            // Refreshes the usage record once the workbench and flags are set up.
            _dataWorkbench.RefreshUsage();
        }

        /// <summary>
        /// Runs after an editor closes. Only the bulk update dialog resets the bulk-editor flag,
        /// and it does so whether or not the edit succeeded, because bRes is not read.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnAfterEdit")]
        public void OnAfterBulkEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
        {
            try
            {
                if (anInfo.View == "BulkUpdateDialog")
                {
                    _dataWorkbench.EditManager.IsBulkEditor = false;
                }
            }
            catch (Exception except)
            {
                anObject.ErrorState.Set(except, AppError.Error);
            }
        }

        /// <summary>
        /// Builds the data quality tree: one top row for each referenced object that loads, showing
        /// ID, score and maximum severity, and one sub-row for each unwaived finding, showing rule
        /// name, resolution link and severity. References come from FilterByDataQualityGroup and
        /// are queried in chunks. Findings are grouped per object in changesByRef before the object
        /// rows are built. Severity cells then get one-value ranges registered with the edit
        /// manager, rows are sorted on a composite SORT_COL key, and the helper SEVERITY column is
        /// removed. The outer finally runs DeleteMainTableRefs, also when building fails.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public virtual void OnGetDataQualityDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Shares the workbench's client-side settings so the grid keeps state across
                // loads.
                anObject.ClientSideSettingsManager = _dataWorkbench.ClientSideSettingsManager;
                anObject.ToolbarProviderForCAItem = true;
                // Start time for the elapsed-seconds log written in the inner finally.
                DateTime dt = DateTime.UtcNow;

                LogHelper.WriteDebug(LogSubjects.Diagram, "DataWorkbench_ViewHandler.OnGetDataQualityDataSet started.");
                try
                {
                    // The toolbar is created before the data set is fetched, in the same order as
                    // OnGetDataSet.
                    _dataWorkbench.CreateToolbarMenu(anObject);

                    // dsMain is passed by ref to the group filter on the next statement, which
                    // also returns the object references, the group names and the change impact
                    // references.
                    AlfaDataSet dsMain = _dataWorkbench.GetDataSet(anObject);

                    AlfaRefArray issueRefs;
                    AlfaStrArray allDQGroups;
                    AlfaRefArray changeImpactRefs;
                    _dataWorkbench.FilterByDataQualityGroup(anObject, ref dsMain, out issueRefs, out allDQGroups, out changeImpactRefs);

                    // Stored on the workbench so OnBeforeNavigate can fall back to MainRefs when
                    // no row is selected.
                    _dataWorkbench.MainRefs = issueRefs;
                    _dataWorkbench.SecondaryRefs = changeImpactRefs;

                    // ID, DataQualityScore and DataQualityMaxSeverity are filled from the object
                    // on top rows. NAME, RESOLUTION and SEVERITY come from the finding rows of the
                    // query. SORT_COL only holds the sort key. SEVERITY and SORT_COL get no column
                    // info below, and SEVERITY is removed before the data set is returned.
                    AlfaDataSet ds = Cntx.CreateDataSet();
                    ds.AddColumn("ID", AlfaValueType.String, true);
                    ds.AddColumn("DataQualityScore", AlfaValueType.Integer, true);
                    ds.AddColumn("DataQualityMaxSeverity", AlfaValueType.String, true);
                    ds.AddColumn("NAME", AlfaValueType.String, true);
                    ds.AddColumn("RESOLUTION", AlfaValueType.Text, true);
                    ds.AddColumn("SEVERITY", AlfaValueType.String, true);
                    ds.AddColumn("SORT_COL", AlfaValueType.String, true);

                    ds.Info = new AlfaDataSetInfo();
                    // A two-level tree: objects on the first level, their findings as sub-rows.
                    ds.IsTree = true;
                    ds.Info.TreeLevel = 2;
                    ds.Info.ShowRowNumbers = false;
                    ds.Info.ShowSelectRowColumn = false;
                    // Only the six visible columns get translated headers.
                    ds.Info.CreateColInfo(Tr.Translate(AlfaUIControlTexts.ID), ds.GetColIndex("ID"));
                    ds.Info.CreateColInfo(Tr.Translate(AlfaUIControlTexts.Score), ds.GetColIndex("DataQualityScore"));
                    ds.Info.CreateColInfo(Tr.Translate(AlfaUIControlTexts.MaximumSeverity), ds.GetColIndex("DataQualityMaxSeverity"));
                    ds.Info.CreateColInfo(Tr.Translate(AlfaUIControlTexts.Name), ds.GetColIndex("NAME"));
                    ds.Info.CreateColInfo(Tr.Translate(AlfaUIControlTexts.Resolution.GetDescription()), ds.GetColIndex("RESOLUTION"));
                    ds.Info.CreateColInfo(Tr.Translate("Data Quality Severity"), ds.GetColIndex("SEVERITY"));


                    // Looked up once; its class id is used at the end to tell which sub-rows get
                    // their severity copied.
                    AlfaClass dataQualityRuleClass = Cntx.ModelSource.FindClassByName("DataQualityRule");
                    AlfaEnum enumSeverity = Cntx.ModelSource.EnumManager.FindEnum("DataQualityRuleSeverity");
                    
                    // Read now because SEVERITY is removed at the end; the index is used on
                    // sub-row values before that.
                    int nSeverityIndex = ds.GetColIndex("SEVERITY");
                    // Maps an object reference to the list of finding rows returned for it. It is
                    // filled across all chunks and read when that object's row is built.
                    Hashtable changesByRef = new Hashtable();
                    // refs is the reference list from the filter.
                    AlfaRefArray refs = issueRefs;
                    // A fixed reference is added when the list is empty, so the chunking and the
                    // query below get at least one entry.
                    if (refs.Count == 0)
                        refs.Add(new AlfaReference("-1-0-0"));

                    // Splits the references into chunks sized for an IN expression; each chunk
                    // gets its own query and its own instance load.
                    AlfaDatabase DB = Cntx.ModelSource.DB;
                    foreach (IEnumerable<AlfaReference> refsChunk in DB.GetSizeAwareSequenceChunksForInExpression(refs))
                    {
                        // The chunk is wrapped as an array for the IN expression and for loading
                        // instances.
                        AlfaRefArray currentRefs = new AlfaRefArray(refsChunk);

                        // OBJECT is selected twice, once under the alias DUMMYREF; findings are
                        // grouped below by the OBJECT column.
                        string sqlSelect = "SELECT F.OBJECT DUMMYREF, F.OBJECT, ";
                        
                        AlfaClass DataQualityRuleClass = Cntx.ModelSource.FindClassByName("DataQualityRule");
                        if (DataQualityRuleClass != null && DataQualityRuleClass.EnableInstanceTranslation)
                        {
                            AlfaProperty nameProperty = DataQualityRuleClass.GlobalProperties.Find("Name");
                            if (nameProperty != null && nameProperty.IsTranslatable)
                            {
                                // The alias keeps the result column named NAME whichever variant
                                // is used.
                                sqlSelect += " ISNULL(R.NAME/*CULTURE_CODE*/, R.NAME) AS NAME, ";
                            }
                            else
                            {
                                sqlSelect += " R.NAME, ";
                            }

                            AlfaProperty resolutionProperty = DataQualityRuleClass.GlobalProperties.Find("Resolution");
                            if (resolutionProperty != null && resolutionProperty.IsTranslatable)
                            {
                                // RESOLUTION is prefixed with the rule ID and ': '. For example,
                                // rule ID "R7" with text "Fill owner" becomes "R7: Fill owner".
                                // GenerateResolutionLink checks for the bare prefix to detect a
                                // missing text.
                                sqlSelect += " CONCAT(CONCAT(R.ID,': '), ISNULL(R.RESOLUTION/*CULTURE_CODE*/,R.RESOLUTION)) AS RESOLUTION, ";
                            }
                            else
                            {
                                sqlSelect += " CONCAT(CONCAT(R.ID,': '),R.RESOLUTION) AS RESOLUTION, ";
                            }
                        }
                        else
                        {
                            // Without instance translation, the plain name and the ID-prefixed
                            // resolution are used.
                            sqlSelect += " R.NAME, ";
                            sqlSelect += " CONCAT(CONCAT(R.ID,': '),R.RESOLUTION) AS RESOLUTION, ";
                        }

                        // TARGETPROPERTIES, TARGETCLASSES and RESOLUTIONVIEW are read by
                        // GenerateResolutionLink for each finding row.
                        sqlSelect += " R.ID, R.SEVERITY, R.TARGETPROPERTIES, R.TARGETCLASSES, F.REFSTR AS FINDING_REF, R.RESOLUTIONVIEW \r\n";
                        sqlSelect += " FROM OBJECTDATAQUALITYFINDING F, DATAQUALITYRULE R \r\n";

                        // The group and relation tables are joined only when group names were
                        // supplied; the WHERE clause adds the matching conditions under the same
                        // test.
                        if (allDQGroups?.Count > 0)
                        {
                            sqlSelect += " , DATAQUALITYRULEGROUP G, RELATIONS REL \r\n";
                        }

                        // Joins each finding to its rule through the rule's REFSTR.
                        sqlSelect += " WHERE R.REFSTR = F.DATAQUALITYRULE \r\n";
                        // Findings with a granted waiver are left out; a NULL waiver counts as not
                        // granted.
                        sqlSelect += " AND ( F.WAIVERGRANTED = 0 OR F.WAIVERGRANTED IS NULL ) \r\n";

                        if (allDQGroups?.Count > 0)
                        {
                            // A rule qualifies when a RELATIONS row links a group with one of the
                            // listed names to it through the DataQualityRules property.
                            sqlSelect += " AND REL.FROMREF = G.REFSTR AND REL.TOREF = R.REFSTR AND REL.PROPERTY = 'DataQualityRules' \r\n";
                            sqlSelect += " AND G.NAME IN " + allDQGroups.ToString_NativeSql() + " \r\n";
                        }

                        // An empty chunk gets a condition that matches nothing instead of an empty
                        // IN list.
                        if (currentRefs != null && currentRefs.Count > 0)
                        {
                            // The IN list is built by the database helper for this chunk only.
                            sqlSelect += $" AND F.OBJECT IN ({DB.GetInExpressionForAlfaReferenceList(currentRefs)}) \r\n";
                        }
                        else
                        {
                            sqlSelect += " AND 1 = 0 \r\n";
                        }

                        // SEVERITY
                        sqlSelect += " ORDER BY R.SEVERITY DESC \r\n";

                        AlfaCore.GeneralQueryExecutor executor = new AlfaCore.GeneralQueryExecutor(Cntx.ModelSource);
                        // The same instruction text is passed to CreateQuery and set again on the
                        // native query with execution turned on. It names the SEVERITY column and
                        // the DataQualityRuleSeverity enumeration. The cell info found on SEVERITY
                        // in the result is copied to sub-rows below.
                        string strExecuteInstructions = "ShowEnumeration(\"SEVERITY\",\"DataQualityRuleSeverity\",\"true\",\"true\");\r\n";
                        // The as-cast gives null if the executor returns a different query type.
                        AlfaCore.AlfaNativeSql nativeSql = executor.CreateQuery(sqlSelect, strExecuteInstructions, AlfaReference.Empty, null, null) as AlfaCore.AlfaNativeSql;
                        nativeSql.ExecuteInstructions = true;
                        nativeSql.Instructions = strExecuteInstructions;

                        // The nullable TimeSpan is passed as null, so no timeout value is given.
                        AlfaCore.AlfaDataSet subDS = executor.GetDataSetByNativeQuery(nativeSql, new TimeSpan?());

                        // Rows with an empty OBJECT reference are dropped. Each other row is
                        // appended to its object's list, so an object with three findings maps to
                        // three rows in the query's descending severity order.
                        for (int i = 0; i < subDS.Count; i++)
                        {
                            AlfaReference refDQ = (AlfaReference)subDS.GetReference(i, "OBJECT");
                            if (!AlfaReference.IsNullOrEmpty(refDQ))
                            {
                                // A missing key gives null, and a new list is started for that
                                // object.
                                List<AlfaDataSetRow> list = changesByRef[refDQ] as List<AlfaDataSetRow>;
                                if (list == null)
                                    list = new List<AlfaDataSetRow>();
                                list.Add(subDS[i]);
                                changesByRef[refDQ] = list;
                            }
                        }

                        // Loads the chunk's objects; references whose instance cannot be loaded
                        // get no row.
                        AlfaInstRefArray refInstances = new AlfaInstRefArray(currentRefs);
                        Cntx.ModelSource.GetInstances(refInstances);

                        for (int k = 0; k < refInstances.Count; k++)
                        {
                            AlfaInstRef instRef = refInstances[k];
                            if ((AlfaReference)instRef != null && instRef.Instance != null)
                            {
                                // The loaded instance's own reference is used as the row key, so
                                // the changesByRef lookup below uses the same reference.
                                AlfaReference instRef2 = instRef.Instance.Reference;

                                if (!AlfaReference.IsNullOrEmpty(instRef2))
                                {

                                    // One top row is added for each loaded object, even one
                                    // without findings.
                                    AlfaDataSetRow drMain = ds.AddEmptyRow();
                                    drMain.Reference = instRef2;
                                    // Stays empty if the object has no defined maximum severity;
                                    // its sub-row keys then start with "_".
                                    string dataQualityMaxSeverityShort = "";
                                    // Scans all global properties but copies only ID,
                                    // DataQualityScore and DataQualityMaxSeverity, and only
                                    // defined values, into the row just added.
                                    for (int i = 0; i < instRef.Instance.Class.GlobalProperties.Count; i++)
                                    {
                                        AlfaProperty prop = instRef.Instance.Class.GlobalProperties[i];
                                        if (prop.Name == "ID" || prop.Name == "DataQualityScore" || prop.Name == "DataQualityMaxSeverity")
                                        {
                                            if (ds.Columns.Contains(prop.Name))
                                            {
                                                AlfaValue value = instRef.Instance.GetValue(i);
                                                if (value != null && value.Defined())
                                                {
                                                    // ds.Count - 1 is the row added above for this
                                                    // object.
                                                    ds.PutValue(ds.Count - 1, prop.Name, value);
                                                    if (prop.Name == "DataQualityMaxSeverity")
                                                    {
                                                        // The enumeration item is found by its native text
                                                        // and used for the cell's enumeration display.
                                                        AlfaEnumItem item = enumSeverity.Items.FindByNative(value.ToString());
                                                        if (item != null)
                                                        {
                                                            drMain.ApplyShowEnumeration(ds.GetColIndex(prop.Name), true, true, item, Cntx.ModelSource);
                                                        }
                                                        if (value != null && value is AlfaStrValue sValue)
                                                        {
                                                            // The text before the first '-' becomes the short
                                                            // severity. For example, "3 - High" gives "3" and
                                                            // SORT_COL "3_99", so the object row shares its key
                                                            // prefix with its findings.
                                                            dataQualityMaxSeverityShort = sValue.Datum.Split('-')[0].Trim();
                                                            ds.PutValue(ds.Count - 1, "SORT_COL", dataQualityMaxSeverityShort + "_99");
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // find resolutions for this object
                                    List<AlfaDataSetRow> changList = changesByRef[drMain.Reference] as List<AlfaDataSetRow>;
                                    // Objects without findings stay as rows without children.
                                    if (changList != null && changList.Count > 0)
                                    {
                                        for (int j = 0; j < changList.Count; j++)
                                        {
                                            // Each finding becomes a sub-row whose SORT_COL is the
                                            // object's short severity, '_' and the finding's short
                                            // severity; object "3" with a finding of "2 - Medium"
                                            // gives "3_2".
                                            AlfaDataSetRow drSub = drMain.CreateSubRow();
                                            AlfaDataSetRow secondaryRow = changList[j];
                                            AlfaValue sevVal = secondaryRow.Values[subDS.GetColIndex("SEVERITY")];
                                            if (sevVal != null && sevVal is AlfaStrValue fullSev)
                                            {
                                                string serShotr = fullSev.Datum.Split('-')[0].Trim();
                                                drSub.Values[ds.GetColIndex("SORT_COL")] = new AlfaStrValue(dataQualityMaxSeverityShort + "_" + serShotr);
                                            }
                                            // A temporary CntxDummy instance gives each sub-row
                                            // its own reference. The class check at the end tests
                                            // this reference's class id.
                                            drSub.Reference = Cntx.CreateTmpInstance("CntxDummy").Reference;
                                            // Values are copied by column name, because the query
                                            // result and the tree have different column orders.
                                            drSub.Values[ds.GetColIndex("NAME")] = secondaryRow.Values[subDS.GetColIndex("NAME")];
                                            // Passed by ref so the helper writes RESOLUTION and
                                            // its navigation link into this sub-row.
                                            GenerateResolutionLink(ds, secondaryRow, subDS, ref drSub);
                                            // This severity is the finding's own; it is copied to
                                            // DataQualityMaxSeverity in the final pass.
                                            drSub.Values[ds.GetColIndex("SEVERITY")] = secondaryRow.Values[subDS.GetColIndex("SEVERITY")];
                                           
                                            // The query's SEVERITY cell info, including SubType
                                            // and Data, is copied so the sub-row's severity shows
                                            // like the query result.
                                            AlfaDataSetCellInfo ch1 = secondaryRow.GetCellInfo(subDS.GetColIndex("SEVERITY"));
                                            if (ch1 != null)
                                            {
                                                AlfaDataSetCellInfo ch2 = drSub.GetCellInfo(ds.GetColIndex("SEVERITY"));
                                                if (ch2 == null)
                                                    ch2 = drSub.CreateCellInfo(ds.GetColIndex("SEVERITY"));
                                                ch2.Set(ch1);
                                                ch2.SubType = ch1.SubType;
                                                ch2.Data = ch1.Data;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Clears earlier registrations before new severity ranges are registered and
                    // saved at the end.
                    editManager.ClearRegisteredColumnValues(ds);
                    // Only these two columns get value ranges.
                    AlfaStrArray listFullValidStatus = new AlfaStrArray("DataQualityMaxSeverity" + "," + "SEVERITY", ",");

                    // A row or sub-row needs existing cell info and a defined string value. For
                    // each such cell, a one-row data set holding that value is built and Select is
                    // called with the value text. It becomes the cell's Range and is registered
                    // for the column header.
                    for (int k = 0; k < ds.Columns.Count; k++)
                    {
                        string sCol = ds.Columns[k];
                        if (listFullValidStatus.Contains(sCol))
                        {
                            for (int es = 0; es < ds.Count; es++)
                            {
                                AlfaDataSetCellInfo cellInfo = ds.GetCellInfo(es, k);
                                if (cellInfo != null)
                                {
                                    AlfaValue aValue = ds.GetValue(es, sCol);
                                    if (aValue != null)
                                    {
                                        AlfaStrValue sValue = aValue as AlfaStrValue;
                                        if (sValue != null && sValue.Defined())
                                        {
                                            AlfaDataSet dsRowRange = new AlfaDataSet();
                                            dsRowRange.AddColumn("Name", AlfaValueType.String, false);
                                            dsRowRange.AddEmptyRow();
                                            dsRowRange.PutValue(dsRowRange.Count - 1, "Name", sValue);

                                            dsRowRange.Select(sValue.Datum, true);
                                            cellInfo.Range = dsRowRange;

                                            editManager.RegisterColumnHeadersRange(dsRowRange, k);
                                        }

                                    }
                                }

                                // Sub-rows are handled even when their top row had no cell info.
                                for (int rs = 0; rs < ds[es].Rows?.Count; rs++)
                                {
                                    AlfaValue aValue = ds[es].Rows[rs].Values[k];
                                    cellInfo = ds[es].Rows[rs].GetCellInfo(k);
                                    if (cellInfo != null && aValue != null)
                                    {
                                        AlfaStrValue sValue = aValue as AlfaStrValue;
                                        if (sValue != null && sValue.Defined())
                                        {
                                            AlfaDataSet dsSubRange = new AlfaDataSet();
                                            dsSubRange.AddColumn("Name", AlfaValueType.String, false);
                                            dsSubRange.AddEmptyRow();
                                            dsSubRange.PutValue(dsSubRange.Count - 1, "Name", sValue);

                                            dsSubRange.Select(sValue.Datum, true);
                                            cellInfo.Range = dsSubRange;

                                            editManager.RegisterColumnHeadersRange(dsSubRange, k);
                                        }
                                    }
                                }



                            }
                        }
                    }

                    // Sorts on the composite string keys, such as "3_99" for an object row and
                    // "3_2" for one of its findings.
                    ds.SortByColumn("SORT_COL", true);

                    if (nSeverityIndex != -1) //Show the Maximum Severity only
                    {
                        // Despite its name, this is the DataQualityMaxSeverity column index.
                        int nSortColIndex = ds.GetColIndex("DataQualityMaxSeverity");
                        // For sub-rows whose reference class is not DataQualityRule, the SEVERITY
                        // value is copied into DataQualityMaxSeverity with enumeration display and
                        // a one-value range. SEVERITY itself is removed below.
                        for (int i = 0; i < ds.Rows?.Count; i++)
                        {
                            for (int j = 0; j < ds[i].Rows?.Count; j++)
                            {
                                if (!AlfaReference.IsNullOrEmpty(ds[i].Rows[j].Reference) 
                                    && ds[i].Rows[j].Reference.ClassId != dataQualityRuleClass.Id)
                                {
                                    AlfaValue aValue = ds[i].Rows[j].Values[nSeverityIndex];
                                    if (aValue != null)
                                    {
                                        if (aValue.Defined())
                                        {
                                            ds[i].Rows[j].Values[nSortColIndex] = aValue;
                                            AlfaEnumItem item = enumSeverity.Items.FindByNative(aValue.ToString());
                                            if (item != null)
                                            {
                                                ds[i].Rows[j].ApplyShowEnumeration(nSortColIndex, true, true, item, Cntx.ModelSource);
                                            }
                                            if (aValue != null && aValue is AlfaStrValue fullSev)
                                            {
                                                if (fullSev != null && fullSev.Defined())
                                                {
                                                    AlfaDataSet dsRowRange = new AlfaDataSet();
                                                    dsRowRange.AddColumn("Name", AlfaValueType.String, false);
                                                    dsRowRange.AddEmptyRow();
                                                    dsRowRange.PutValue(dsRowRange.Count - 1, "Name", fullSev);

                                                    dsRowRange.Select(fullSev.Datum, true);
                                                    // GetOrCreateCellInfo is used because a sub-row may
                                                    // have no cell info on this column yet.
                                                    ds[i].Rows[j].GetOrCreateCellInfo(nSortColIndex, true).Range = dsRowRange;
                                                    editManager.RegisterColumnHeadersRange(dsRowRange, nSortColIndex);
                                                }
                                            }

                                        }
                                    }
                                }

                            }
                        }

                    }
                    // Registered values are saved while the SEVERITY column still exists; the
                    // removal follows.
                    editManager.SaveDataSetRegisteredColumnValues(ds);
                    ds.RemoveColumn("SEVERITY");

                    // The finished tree replaces the presentation's data set. View.Tag carries the
                    // workbench here, while OnGetDataSet clears it.
                    anObject.DataSet = ds;
                    anObject.View.Tag = _dataWorkbench;
                }
                catch (Exception except)
                {
                    anObject.ErrorState.Set(except, AppError.Error);
                }
                finally
                {

                    // Logs the elapsed seconds whether building succeeded or failed.
                    TimeSpan dtResponse = DateTime.UtcNow.Subtract(dt);

                    LogHelper.WriteDebug(LogSubjects.Diagram, $"Time to generate DW (DQ) - {aClass?.Name} - dataset response: {dtResponse.TotalSeconds} seconds");
                }
            }
            finally
            {
                // Runs after the inner catch and logging, and also if an exception escaped before
                // the inner try.
                _dataWorkbench.DeleteMainTableRefs();
            }

        }

        /// <summary>
        /// Fills RESOLUTION on a finding sub-row and, when a resolution view is known, turns the
        /// cell into a navigation hotspot. parentRow is a row of the query result, not the tree
        /// parent. A RESOLUTIONVIEW value on the rule takes priority. Only when it is empty is
        /// FindResolutionView called, with the query row's reference and the rule's target
        /// properties and classes split on CRLF. A resolution that is empty or only "ID: " is
        /// replaced with the ID and a translated navigation label.
        /// </summary>
        private void GenerateResolutionLink(AlfaDataSet dsMain,
        AlfaDataSetRow parentRow, AlfaDataSet secondaryDS,
        ref AlfaDataSetRow subRow)
        {
            AlfaReference curRef = parentRow.Reference;
            AlfaValue valResVal = parentRow.Values[secondaryDS.GetColIndex("RESOLUTION")];
            AlfaValue valResID = parentRow.Values[secondaryDS.GetColIndex("ID")];

            // Remains empty when the query row has no ID value, and the prefix test below then
            // compares against ": ".
            string sRulenID = "";
            if(valResID != null)
            {
                sRulenID = valResID.ToString();
            }

            // Written before the link check so the text is present even when no resolution view is
            // found.
            subRow.Values[dsMain.GetColIndex("RESOLUTION")] = valResVal;

            string sResolution = "";
            if (valResVal != null)
            {
                sResolution = valResVal.ToString();
            }

            string sTargetPropsText = parentRow.GetString(secondaryDS.GetColIndex("TARGETPROPERTIES"), true);
            string sTargetClassesText = parentRow.GetString(secondaryDS.GetColIndex("TARGETCLASSES"), true);

            // Each line of the target columns becomes one entry.
            AlfaStrArray targetProps = new AlfaStrArray(sTargetPropsText, "\r\n");
            AlfaStrArray targetClasses = new AlfaStrArray(sTargetClassesText, "\r\n");
            string sResView = parentRow.GetString(secondaryDS.GetColIndex("RESOLUTIONVIEW"), true);

            string sResolutionView = "";
            string sResolutionViewArg = "";
            // Initial value used only when FindResolutionView is not reached.
            AlfaViewType viewType = AlfaViewType.GraphicView;
            // The || short-circuits, so FindResolutionView runs only when the rule has no
            // RESOLUTIONVIEW, and its out values are used only in that case.
            if (!string.IsNullOrEmpty(sResView) || 
                secondaryDS.FindResolutionView(curRef, targetProps, targetClasses, false, out viewType, out sResolutionView, out sResolutionViewArg, ""))
            {
                // The cell info is created on demand so the link can be attached.
                AlfaDataSetColInfo nameColInfo = dsMain.GetColInfo("RESOLUTION");
                AlfaDataSetCellInfo ch = subRow.GetCellInfo(nameColInfo.ColIndex);
                if (ch == null)
                {
                    ch = subRow.CreateCellInfo(nameColInfo.ColIndex);
                }
                AlfaDsFilter filter = new AlfaDsFilter("NAVIGATETORESOLUTION");
                if (!string.IsNullOrEmpty(sResView))
                {
                    // The view type is the text before the first ':' of RESOLUTIONVIEW, and the
                    // whole value becomes the link argument. If the prefix is not an enum name,
                    // TryParse sets viewType to the enum's default value, not to the GraphicView
                    // set above.
                    Enum.TryParse(sResView.Split(":")[0], out viewType);
                    filter.LinkType = viewType;
                    filter.Arg = sResView;
                    filter.Data = "UseBaseObject:true";
                }
                else
                {
                    // The view and argument come from FindResolutionView's out values.
                    filter.LinkType = viewType;
                    filter.Arg = sResolutionView;
                    filter.Data = sResolutionViewArg;
                }

                // Example: rule "R7" with no text arrives as "R7: ". That matches the prefix test,
                // so the cell becomes "R7: " followed by the translated navigation label.
                if (string.IsNullOrEmpty(sResolution) || sResolution == sRulenID + ": ")
                {
                    valResVal = new AlfaStrValue(sRulenID + ": " + Tr.Translate(AlfaUIControlTexts.NavResolution.GetDescription()));
                    subRow.Values[dsMain.GetColIndex("RESOLUTION")] = valResVal;
                }
                // The filter names the column by its display name. The cell becomes a hotspot, and
                // ApplyNavigateToResolution attaches the navigation with the query row's
                // reference.
                filter.ColumnName = nameColInfo.ShowName;
                ch.LinkFilter = filter;
                ch.SubType = AlfaDataSetColSubType.HotSpot;
                subRow.ApplyNavigateToResolution(filter, nameColInfo.ColIndex, curRef);
            }
        }

        /// <summary>
        /// Builds the table perspective. It fetches the main data set, lets the workbench turn it
        /// into the presented table, restores the last selected cell and the row selection, sets
        /// the caption count and saves runtime settings. Exceptions go to ErrorState, and the
        /// elapsed time is logged in finally either way.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public virtual void OnGetDataSet(AlfaPresentationDataSet anObject)
        {
            DateTime dt = DateTime.UtcNow;
            LogHelper.WriteDebug(LogSubjects.Diagram, "DataWorkbench_ViewHandler.OnGetDataSet started.");

            try
            {
                anObject.ClientSideSettingsManager = _dataWorkbench.ClientSideSettingsManager;
                // Clears View.Tag, while the data quality handler stores the workbench there.
                _dataWorkbench.RefreshPerspectiveChanged();
                anObject.View.Tag = null;

                _dataWorkbench.CreateToolbarMenu(anObject);

                AlfaDataSet dsMain = _dataWorkbench.GetDataSet(anObject);

                TimeSpan dtResponse = DateTime.UtcNow.Subtract(dt);
                // Logs the time to fetch the main data set before the table is built.
                LogHelper.WriteDebug(LogSubjects.Diagram, $"Time to generate the main DWB dataset - {aClass?.Name}: {dtResponse.TotalSeconds} seconds");
                // The table is built from dsMain with the read-only flag from OnEnterView. dsMain
                // is still used below for cell bounds and the unfiltered count.
                _dataWorkbench.CreateTableDataSet(dsMain, anObject, editManager, bReadOnly, aClass, _dataWorkbench.Def.ClassName, false, true);

                //select last selected cell
                object ch = anObject.View.Globals["last-selected-cell"];
                // Point.X is the row and Y the column. The cell is reselected only when both lie
                // inside dsMain; for example, X=5 with 3 rows is ignored.
                if (ch != null && ch is Point)
                {
                    Point selectedCell = (Point)ch;

                    int nRow = selectedCell.X;
                    int nCol = selectedCell.Y;
                    if (dsMain.Count > nRow && dsMain.Columns.Count > nCol)
                    {
                        dsMain.SelectCell(nRow, nCol, true);
                    }
                }

                // Cleared so the cell is reselected on one load only.
                anObject.View.Globals["last-selected-cell"] = null;

                // A drill-down navigation clears the stored selection before it could be restored.
                // The flag is removed either way, so it affects one load only.
                if (anObject.View.Globals.AllKeys.Contains(AlfaDataWorkbench.IsNavToDrillDown))
                {
                    if ((bool)(anObject.View.Globals[AlfaDataWorkbench.IsNavToDrillDown] ?? false))
                    {
                        Cntx.ModelSource.RuntimeDataWorkbenchManager.ClearSelectedRefs(_dataWorkbench.Def);
                        Cntx.ModelSource.RuntimeDataWorkbenchManager.ClearSelectedIndexes(_dataWorkbench.Def);
                    }
                    anObject.View.Globals.Remove(AlfaDataWorkbench.IsNavToDrillDown, true);
                }

                // Runs after the drill-down clearing, so a cleared selection is not restored.
                RestoreSelectionFromGlobals(anObject);

                if (_dataWorkbench.Def.ClassName.Equals("InformationFlow"))
                {
                    // Only the InformationFlow class gets this action context.
                    anObject.Globals["ActionContext"] = "CaptureIF";
                }

                var clientSideState = anObject.ClientSideSettingsManager.GetClientSideState(Cntx.ModelSource.DataCulture);
                // Filtered columns are adapted before the count below is taken.
                _dataWorkbench.CheckAndAdaptFilteredColumns(clientSideState, dsMain);

                // Hierarchical workbenches get no caption count. With a filter applied the count
                // is FilteredRefs, or 0 if it is null; otherwise it is the number of rows in
                // dsMain.
                if (!_dataWorkbench.Def.IsHierarchical)
                {
                    if (clientSideState?.IsFilterApplied == true)
                    {
                        var totalFilteredCount = clientSideState.FilteredRefs?.Count ?? 0;
                        anObject.CaptionBarString = string.Format(Tr.Translate("Found: {0}"), totalFilteredCount);
                    }
                    else
                    {
                        anObject.CaptionBarString = string.Format(Tr.Translate("Found: {0}"), dsMain.Count);
                    }
                }

                // Saves the runtime settings after selection and caption are set.
                anObject.SaveRunTimeSettings(); 
            }
            catch (Exception except)
            {
                anObject.ErrorState.Set(except, AppError.Error);
            }
            finally
            {
                // The class name falls back to an empty string when no class was resolved in
                // OnEnterView.
                TimeSpan dtResponse = DateTime.UtcNow.Subtract(dt);

                string sClassName = "";
                if (aClass != null)
                {
                    sClassName = aClass.Name;
                }
                LogHelper.WriteDebug(LogSubjects.Diagram, $"Time to generate DW - {sClassName} - dataset response: {dtResponse.TotalSeconds} seconds");
            }
        }

        /// <summary>
        /// Writes the restored selection into the client-side state as 1-based row-key strings and
        /// marks the matching rows as selected. It either returns early or falls through to the
        /// index-based restore.
        /// </summary>
        private void RestoreSelectionFromGlobals(AlfaPresentationDataSet anObject)
        {
            // Stored references are used only for user-repository workbenches on the data set
            // perspective. Otherwise, selection comes from the stored indexes, and only when the
            // grid is hosted as a view.
            bool isSavedProperly = _dataWorkbench.Cnfg.IsUserContentRepositoryDwbInstance &&
                                   _dataWorkbench.CurrentPerspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet;

            // An embedded grid that is not the user-repository case restores nothing.
            if (!isSavedProperly && anObject.View.HostingContentAreaItemType != AlfaView.HostingContentAreaItemTypes.NotEmbedded)
            {
                return;
            }

            // If the perspective has no stored references, control falls through to the
            // index-based restore below.
            if (isSavedProperly)
            {
                var clientSideState = anObject.ClientSideSettingsManager.GetClientSideState(Cntx.ModelSource.DataCulture);
                if(clientSideState == null)
                {
                    return;
                }
                AlfaRefArray alfaRefArray1 = _dataWorkbench.CurrentPerspective.GetSelectedReferences();
                if (alfaRefArray1.Count > 0)
                {
                    // Maps each stored reference to every 1-based row index holding it. Removing
                    // and re-adding the entry keeps one key per reference while its list grows;
                    // for example, a reference in rows 0 and 4 maps to "1" and "5".
                    Dictionary<AlfaReference, List<string>> dictionary = new Dictionary<AlfaReference, List<string>>();
                    
                    for (int index = 0; index < anObject.DataSet.Count; ++index)
                    {
                        AlfaDataSetRow row = anObject.DataSet[index];
                        if (alfaRefArray1.Contains(row.Reference))
                        {
                            row.IsSelected = true;
                            List<string> selection;
                            if (dictionary.TryGetValue(row.Reference, out selection))
                            {
                                dictionary.Remove(row.Reference);
                            }

                            string rowIndex = (index + 1).ToString();
                            selection ??= new List<string>();
                            selection.Add(rowIndex);
                            dictionary.Add(row.Reference, selection);
                        }
                    }

                    var rowKeys = new List<string>();
                    // Keys are collected in the order of the stored references, not in row order.
                    for (int index = 0; index < alfaRefArray1.Count; ++index)
                    {
                        List<string> stringList;
                        if (dictionary.TryGetValue(alfaRefArray1[index], out stringList))
                        {
                            rowKeys.AddRange(stringList);
                        }
                    }

                    clientSideState.SelectedRowKeys = rowKeys.ToArray();

                    return;
                }
            }

            // Index-based restore: stored 0-based indexes outside the data set are dropped. For
            // example, indexes 2 and 9 with 5 rows give the key "3" and mark row 2 selected.
            var alfaIntArray = Cntx.ModelSource.RuntimeDataWorkbenchManager.GetSelectedIndexes(_dataWorkbench.Def);
            if (alfaIntArray == null || alfaIntArray.Count == 0)
            {
                return;
            }
            // Without client-side state there is nowhere to write keys, so nothing is marked.
            var state = anObject.ClientSideSettingsManager.GetClientSideState(Cntx.ModelSource.DataCulture);
            if (state == null)
            {
                return;
            }

            var preSelectedItems = new AlfaIntArray();
            foreach (var listItem in alfaIntArray)
            {
                if (anObject.DataSet.Count > listItem && listItem >= 0)
                { 
                    preSelectedItems.Add(listItem);
                }
            }

            // Sized after dropping out-of-range indexes, so every slot is filled.
            state.SelectedRowKeys = new string[preSelectedItems.Count];
            var itemCounter = 0;
            foreach (var item in preSelectedItems)
            {
                // Row keys are 1-based, while the data set indexer used next is 0-based.
                var itemForDsCollection = item + 1;
                state.SelectedRowKeys[itemCounter] = itemForDsCollection.ToString();
                anObject.DataSet[item].IsSelected = true;
                itemCounter++;
            }

            return;
        }

        /// <summary>
        /// Entry point for cell edits. A Submit action saves all confirmed changes through
        /// HandleFieldEdit and then reloads the edited row; any other action saves a single value
        /// through OnValueChanged. Embedded, non-hierarchical grids then ask for a GUI rescan.
        /// There is no catch here, so an exception thrown by HandleFieldEdit reaches the caller.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnMasterPropertyValueChanged")]
        public void OnMasterPropertyValueChanged(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            if (bOnExitFailed)
            {
                bOnExitFailed = false;
                anInfo.RescanAfterExecution = true;
                return;
            }

            // HandleFieldEdit must come first so the database holds the new value that RescanRow
            // reads back.
            if (anInfo.Name == "Submit")
            {
                HandleFieldEdit(anObject, anInfo);

                RescanRow(anObject, anInfo);
            }
            else
            {
                OnValueChanged(anObject, anInfo);
            }

            // Hierarchical workbenches and non-embedded views get no GUI rescan from this handler.
            if (!_dataWorkbench.Def.IsHierarchical && anObject.View.HostingContentAreaItemType != AlfaView.HostingContentAreaItemTypes.NotEmbedded)
            {
                anInfo.RescanGUIAfterExecution = true;
            }
        }
        /// <summary>
        /// Reloads one edited row from the database so values that the save changed elsewhere in
        /// the row appear. Wizards, read-only or empty data sets, several changes at once, and
        /// unchanged or failed changes are skipped. Values are compared as strings; each differing
        /// value is replaced and rescanned, and the cached instance is removed from memory at the
        /// first difference only. Errors are logged at debug level and not rethrown.
        /// </summary>
        void RescanRow(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anObject.View.Parent is AlfaCore.AlfaWizard)
                {
                    return;
                }

                var confirmedChanges = anObject.LatestUpdateInfo;
                if (confirmedChanges == null || !confirmedChanges.Any())
                {
                    return;
                }

                if (!bReadOnly && !AlfaDataSet.IsNullOrEmpty(anObject.DataSet))
                {
                    // Only a single confirmed change leads to a reload.
                    if (confirmedChanges.Count == 1)
                    {
                        CellUpdateInfo cellInfo = confirmedChanges.ElementAt(0);
                        if (!cellInfo.IsChanged)
                        {
                            return;
                        }
                        if (!string.IsNullOrEmpty(cellInfo.FailedMessage))
                        {
                            return;
                        }

                        var confirmedRow = cellInfo.Row;

                        // Only the data set perspective is reloaded; here the workbench is read
                        // from the view's owner tag, not from the field.
                        if ((anObject.View.ViewDef.OwnerTag as AlfaDataWorkbench).CurrentPerspective is DataWorkbenchDataSetDef)
                        {
                            // Requests the table row for this single reference; if it no longer
                            // appears, nothing more is done.
                            var rowDataSet = _dataWorkbench.GetTableVisualizationDataSet(
                                anObject, new AlfaRefArray() { confirmedRow.Reference }, false);

                            var rowsInTable = rowDataSet.FindRowsByReference(confirmedRow.Reference);
                            if (rowsInTable == null || rowsInTable.Count == 0)
                            {
                                return;
                            }

                            var rowInDatabase = rowsInTable[0];
                            var rowChanged = true;
                            // Values are compared only when both rows have the same number of
                            // columns; the row is still prepared for editing otherwise.
                            if (confirmedRow.Values.Count == rowInDatabase.Values.Count)
                            {
                                for (int valueIndex = 0; valueIndex < confirmedRow.Values.Count; ++valueIndex)
                                {
                                    if (confirmedRow.Values[valueIndex].ToString() !=
                                       rowInDatabase.Values[valueIndex].ToString())
                                    {
                                        confirmedRow.Values[valueIndex] = rowInDatabase.Values[valueIndex];
                                        // Rescans the cell after its value has been replaced from
                                        // the database.
                                        editManager.RescanUpdatedCell(anObject.DataSet, confirmedRow.Values[valueIndex], confirmedRow, valueIndex);
                                        if (rowChanged)
                                        {
                                            // rowChanged guards this call so the instance is
                                            // removed once, even if several values differ.
                                            Cntx.ModelSource.RemoveInstanceFromMemory(confirmedRow.Reference);
                                            rowChanged = false;
                                        }
                                    }
                                }
                            }
                            // Prepares the confirmed row for editing against the freshly read data
                            // set, whether or not any value differed.
                            editManager.PrepareRowsChunkForEditing(rowDataSet, new List<AlfaDataSetRow>() { confirmedRow }, _dataWorkbench.Def.ClassName, null);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
            }
        }

        /// <summary>
        /// Saves one changed cell outside a Submit. The previous value is kept in the cell's Tag.
        /// The new value is saved and instance rights are reloaded when no previous value is stored
        /// or it differs from the stored one. A null argument clears the Tag without saving. The
        /// row is found by its row id, not by position.
        /// </summary>
        void OnValueChanged(AlfaPresentationDataSet aPoDs, AlfaActionInfo anInfo)
        {
            AlfaDataSet dataSet = aPoDs.DataSet;
            if (AlfaDataSet.IsNullOrEmpty(dataSet))
            {
                return;
            }

            int nRow = anInfo.Row;
            int nCol = anInfo.Column;
            // Columns outside the data set are ignored.
            if (nCol < 0 || nCol >= dataSet.Columns.Count)
            {
                return;
            }

            // Unknown row ids are ignored.
            var confirmedRow = dataSet.FindRowByRowID(nRow);
            if (confirmedRow == null)
            {
                return;
            }

            AlfaValue value = anInfo.Argument as AlfaValue;
            AlfaDataSetCellInfo cell = confirmedRow.GetCellInfo(nCol);

            if (value != null)
            {
                AlfaValue valueOld = cell.Tag as AlfaValue;
                if ((valueOld == null && value != null) || ((valueOld != null && value == null) || (!(valueOld).Equals(value))))
                {
                    editManager.SaveCellNewValue(dataSet, value, confirmedRow, nCol);

                    editManager.ReloadInstanceRights(confirmedRow.Reference.ToEnumerable());
                }
                // GetCopy of the value becomes the baseline for the next comparison.
                cell.Tag = value.GetCopy();
            }
            else
                cell.Tag = null;
        }

        /// <summary>
        /// Saves every changed cell of a Submit in list order: rescan, save, reload instance
        /// rights, refresh the row's access rights. A change with a FailedMessage throws an
        /// AlfaSolutionException with that message, and changes earlier in the list have already
        /// been saved by then. Nothing happens when the data set is read-only or empty.
        /// </summary>
        private void HandleFieldEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            var confirmedChanges = anObject.LatestUpdateInfo;
            if (confirmedChanges == null || !confirmedChanges.Any())
            {
                return;
            }

            if (!bReadOnly && !AlfaDataSet.IsNullOrEmpty(anObject.DataSet))
            {
                for (int i = 0; i < confirmedChanges.Count; ++i)
                {
                    CellUpdateInfo cellInfo = confirmedChanges.ElementAt(i);
                    if (cellInfo.IsChanged)
                    {
                        if (!string.IsNullOrEmpty(cellInfo.FailedMessage))
                        {
                            // The exception leaves OnMasterPropertyValueChanged as well, so
                            // RescanRow does not run.
                            throw new AlfaSolutionException(cellInfo.FailedMessage);
                        }

                        if (cellInfo.IsChanged)
                        {
                            editManager.RescanUpdatedCell(anObject.DataSet, cellInfo);
                            editManager.SaveCellNewValue(anObject.DataSet, cellInfo.NewValue, cellInfo.Row, cellInfo.CellInfo.Col);

                            editManager.ReloadInstanceRights(cellInfo.Row.Reference.ToEnumerable());
                            editManager.RefreshRowAccessRighs(anObject.DataSet, cellInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks the graphic as a data quality view before the workbench builds it; no toolbar menu
        /// is created in this handler.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public virtual void OnGetDataQualityBusinessGraphic(AlfaPresentationBusinessGraphics anObject)
        {
            _dataWorkbench.RefreshPerspectiveChanged();
            anObject.IsDataQualityView = true;
            _dataWorkbench.OnGetBusinessGraphic(anObject);
        }

        /// <summary>
        /// Refreshes the perspective and the toolbar before the workbench builds the business
        /// graphic.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public virtual void OnGetBusinessGraphic(AlfaPresentationBusinessGraphics anObject)
        {
            _dataWorkbench.RefreshPerspectiveChanged();
            _dataWorkbench.CreateToolbarMenu(anObject);

            _dataWorkbench.OnGetBusinessGraphic(anObject);
        }

        /// <summary>
        /// Same order as OnGetBusinessGraphic, with the portfolio report builder.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public virtual void OnGetPortfolioReportBusinessGraphic(AlfaPresentationBusinessGraphics anObject)
        {
            _dataWorkbench.RefreshPerspectiveChanged();
            _dataWorkbench.CreateToolbarMenu(anObject);

            _dataWorkbench.OnGetPortfolioReportBusinessGraphic(anObject);
        }

        /// <summary>
        /// Control-level handler for cards. The presentation object is cast to
        /// AlfaPresentationWidget, and the cast throws for any other type.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public virtual void OnGetCardData(AlfaView view, AlfaControl control)
        {
            AlfaPresentationWidget widget = (AlfaPresentationWidget)control.PresentationObject;
            _dataWorkbench.CreateToolbarMenu(widget);
            _dataWorkbench.OnGetCardData(widget);
        }

        /// <summary>
        /// After the Gantt data is built, the workbench is also attached to the view through the
        /// helper.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public virtual void OnGetGanttData(AlfaPresentationGanttDiagram anObject)
        {
            _dataWorkbench.RefreshPerspectiveChanged();
            _dataWorkbench.CreateToolbarMenu(anObject);
            _dataWorkbench.OnGetGanttData(anObject);
            AlfaDataWorkbenchHelpers.SetDataWorkbench(anObject.View, _dataWorkbench);
        }

        /// <summary>
        /// After a successful Gantt settings edit, context values are copied to the action,
        /// controls are rescanned, and the workbench view is opened again. Its name is the
        /// DataWorkbench view type joined to the definition name by ':'.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnAfterEdit")]
        public void OnAfterGanttSettings(AlfaPresentationGanttDiagram anObject,
            AlfaActionInfo anInfo, bool bRes)
        {
            if (bRes)
            {
                AddLocalVars(anObject.View, anInfo);
                anObject.View.RescanControls();
                anInfo.RescanAfterExecution = true;
                anInfo.NextOperation = ButtonOperation.Open;
                anInfo.View = AlfaViewType.DataWorkbench + ":" + _dataWorkbench.Def.Name;
            }
        }

        /// <summary>
        /// Opens the workbench view again like OnAfterGanttSettings, but asks for no rescan and
        /// copies the local vars last.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnAfterEdit")]
        public void OnAfterDataQualitySettings(AlfaPresentationDataSet anObject,
            AlfaActionInfo anInfo, bool bRes)
        {
            if (bRes)
            {
                anInfo.RescanAfterExecution = false;
                anInfo.NextOperation = ButtonOperation.Open;
                anInfo.View = AlfaViewType.DataWorkbench + ":" + _dataWorkbench.Def.Name;
                AddLocalVars(anObject.View, anInfo);
            }
        }

        /// <summary>
        /// Refreshes the perspective and the toolbar before the workbench fills the matrix.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public virtual void OnGetMatrixData(AlfaMatrix anObject)
        {
            _dataWorkbench.RefreshPerspectiveChanged();
            _dataWorkbench.CreateToolbarMenu(anObject);

            _dataWorkbench.OnGetMatrixData(anObject);
        }


        /// <summary>
        /// Has no try block, so exceptions from the workbench reach the caller.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnDetachInstance")]
        public void OnDetachInstanceMatrix(AlfaMatrix anObject, AlfaActionInfo anInfo)
        {
            _dataWorkbench.OnDetachInstanceMatrix(anObject, anInfo);
        }

        /// <summary>
        /// The create, add, drop-check and move matrix handlers each delegate to the workbench and
        /// put errors on ErrorState.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnCreateInstance")]
        public void OnCreateInstanceMatrix(AlfaMatrix anObject, AlfaActionInfo anInfo)
        {
            try
            {
                _dataWorkbench.OnCreateInstanceMatrix(anObject, anInfo);
            }
            catch (Exception except)
            {
                anObject.ErrorState.Set(except, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnAddInstance")]
        public void OnAddInstanceMatrix(AlfaMatrix anObject, AlfaActionInfo anInfo)
        {
            try
            {
                _dataWorkbench.OnAddInstanceMatrix(anObject, anInfo);
            }
            catch (Exception except)
            {
                anObject.ErrorState.Set(except, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnCanDropItem")]
        public void OnCanDropItemMatrix(AlfaMatrix anObject, AlfaActionInfo anInfo)
        {
            try
            {
                _dataWorkbench.OnCanDropItemMatrix(anObject, anInfo);
            }
            catch (Exception except)
            {
                anObject.ErrorState.Set(except, AppError.Error);
            }
        }

        /// <summary>
        /// Only for report buttons, whose Tag is an AlfaReport, it builds the report parameters in
        /// anInfo.Tag. The bases are the grid selection. Without a selection they are MainRefs,
        /// narrowed to the filtered references when a client filter is active, and an empty result
        /// becomes a single empty reference. Context values are added with the prefix
        /// InternalCntxParam_, followed by the workbench name and object.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Button != null && anInfo.Button.Tag is AlfaReport)//Generate Report
                {
                    var alfaRefArray = new AlfaRefArray();

                    // Presentations other than a data set have no selection here.
                    if (anObject is AlfaPresentationDataSet dsPresentation)
                    {
                        alfaRefArray = dsPresentation.GetSelection();
                    }

                    if (alfaRefArray.Count == 0)//Get All if no Selection
                    {
                        alfaRefArray = _dataWorkbench.MainRefs;
                        var clientSideState = _dataWorkbench.Cnfg.GetClientSideStateForPerspective(_dataWorkbench.CurrentPerspective, Cntx.ModelSource.DataCulture);
                        if (clientSideState?.IsFilterApplied == true)
                        {
                            var filteredResults = clientSideState.FilteredRefs;
                            // Example: MainRefs {A,B,C} and FilteredRefs {B,C,D} give {B,C}; a
                            // null FilteredRefs gives an empty list.
                            alfaRefArray = new AlfaRefArray(filteredResults?.Intersect(alfaRefArray) ?? Enumerable.Empty<AlfaReference>());
                        }
                    }

                    // Makes sure the report gets at least one entry under :BASES and @BASES.
                    if (alfaRefArray == null || alfaRefArray.Count == 0)
                    {
                        alfaRefArray = new AlfaRefArray();
                        alfaRefArray.Add(AlfaReference.Empty);
                    }

                    var parameters = new Dictionary<string, object>();
                    // The same array is passed under both prefixes.
                    parameters.Add(":BASES", alfaRefArray);
                    parameters.Add("@BASES", alfaRefArray);
                    foreach (DictionaryEntry env in anObject.View.ContextValueHash)
                    {
                        string key = (string)env.Key;
                        // The prefix keeps context keys apart from the fixed parameter names; the
                        // hashtable's keys are unique, so these Add calls do not collide with each
                        // other.
                        parameters.Add("InternalCntxParam_" + key, env.Value);
                    }
                    parameters.Add("DataWorkbench_Name", _dataWorkbench.Def.Name);
                    parameters.Add("DataWorkbench_Object", _dataWorkbench);

                    anInfo.Tag = parameters;
                }

            }
            catch (Exception except)
            {
                anObject.ErrorState.Set(except, AppError.Error);
            }
        }

        /// <summary>
        /// The generic report handling runs first and then the matrix-specific navigation.
        /// OnBeforeNavigate catches its own errors, and errors from the matrix step go to
        /// ErrorState here.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigateMatrix(AlfaMatrix anObject, AlfaActionInfo anInfo)
        {
            try
            {
                OnBeforeNavigate(anObject, anInfo);

                _dataWorkbench.OnBeforeNavigateMatrix(anObject, anInfo);

            }
            catch (Exception except)
            {
                anObject.ErrorState.Set(except, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnMoveItem")]
        public void OnMoveItemMatrix(AlfaMatrix anObject, AlfaActionInfo anInfo)
        {
            try
            {
                _dataWorkbench.OnMoveItemMatrix(anObject, anInfo);
            }
            catch (Exception except)
            {
                anObject.ErrorState.Set(except, AppError.Error);
            }
        }

        /// <summary>
        /// Builds confirmation prompts for two toolbar events. Switching to the default view gets a
        /// popup caption, a confirm and a cancel button, and an HTML list of what will be reset.
        /// Resetting the default view asks to confirm the deletion.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetConformationMessage")]
        public void OnGetConformationMessage(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            AlfaDataWorkbench.EventType eventType = AlfaDataWorkbench.GetEventType(anInfo.Button.Name);
            if(eventType == AlfaDataWorkbench.EventType.SwitchToDefaultView)
            {
                string switchToDefault = Tr.Translate("Reset/switch to default view");
                anInfo.Button.PopupCpation = switchToDefault;
                // The Contains check stops repeated calls from adding the two buttons again.
                if (!anInfo.Button.ButtonNames.Contains(switchToDefault)
                     ) {
                    anInfo.Button.ButtonNames.Add(switchToDefault);
                    anInfo.Button.ButtonNames.Add(Tr.Translate("Cancel"));
                }
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                builder.AppendLine(Tr.Translate("Switching to the default view will reset:"));
                builder.AppendLine($"<ul> <li> {Tr.Translate("Filters")} </li>");
                builder.AppendLine($"\t  <li> {Tr.Translate("Column structure")} </li> </ul>");
                anInfo.Button.ConfirmMessage = builder.ToString();
            }
            else if(eventType == AlfaDataWorkbench.EventType.ResetDefaultView)
            {
                anInfo.Button.ConfirmMessage = Tr.Translate("Are you sure that you want to delete the default view?");
            } 
        }

        /// <summary>
        /// Copies each view context value, turned into a string with ToString, into the action's
        /// LocalVars so the next view receives them. Any exception ends the copy silently, and
        /// entries already added remain.
        /// </summary>
        private void AddLocalVars(AlfaView aView, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaHashTable ht = aView.ContextValueHash;
                if (ht != null)
                {
                    IDictionaryEnumerator enumerator = ht.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        string key = (string)enumerator.Key;
                        string obj = enumerator.Value.ToString();
                        anInfo.LocalVars.Add(key, obj);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Dispatches toolbar actions by event type. Known events recreate the workbench, open
        /// configuration wizards, toggle filters, switch perspectives (returning early when already
        /// there), save, reset or switch to the default view, persist content-item changes, or
        /// toggle Gantt phase display. Unknown events reach the workbench's matrix handler only on
        /// the Kanban perspective. Errors in both branches go to ErrorState.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            if (AlfaDataWorkbench.GetEventType(anInfo.Name) != AlfaDataWorkbench.EventType.Unknown)
            {

                try
                {
                    switch (AlfaDataWorkbench.GetEventType(anInfo.Name))
                    {
                        case AlfaDataWorkbench.EventType.OnSwitchToDatabasePerspective:
                            {
                                // An embedded view builds the new workbench in grid mode.
                                var isFromGenGrid = anObject.View.HostingContentAreaItemType != AlfaView.HostingContentAreaItemTypes.NotEmbedded;

                                AlfaDataWorkbench w = new AlfaDataWorkbench(Cntx.ModelSource, _dataWorkbench.Def,
                                    isFromGenGrid, "", false);

                                // The new workbench replaces the field and is published in
                                // Globals.
                                _dataWorkbench = w;

                                anObject.Globals["DataWorkbench_Object"] = _dataWorkbench;
                            }
                            break;
                        case AlfaDataWorkbench.EventType.ConfigureChart:
                            {
                                // The wizards read the workbench from Globals under
                                // DataWorkbenchObject.
                                anObject.Globals["DataWorkbenchObject"] = _dataWorkbench;

                                if (dsPieConfigInst == null)
                                    dsPieConfigInst = Cntx.CreateTmpInstance("CntxBusinessChartAssistance");

                                anInfo.Instance = dsPieConfigInst;

                                // Opens the named designer as a wizard on the reused temporary
                                // instance.
                                anInfo.NextOperation = ButtonOperation.WizardShow;
                                anInfo.View = "BusinessChartDataWorkbench_ReportDesignerWeb";
                            }
                            break;
                        case AlfaDataWorkbench.EventType.ConfigureKanban:
                            {
                                anObject.Globals["DataWorkbenchObject"] = _dataWorkbench;

                                if (dsKanbanConfigInst == null)
                                    dsKanbanConfigInst = Cntx.CreateTmpInstance("CntxDummy");

                                anInfo.Instance = dsKanbanConfigInst;

                                anInfo.NextOperation = ButtonOperation.WizardShow;
                                anInfo.View = "KanbanDataWorkbench_ReportDesignerWeb";
                            }
                            break;

                        case AlfaDataWorkbench.EventType.ConfigureDataQuality:
                            {
                                anObject.Globals["DataWorkbenchObject"] = _dataWorkbench;

                                if (dsDataQualityConfigInst == null)
                                    dsDataQualityConfigInst = Cntx.CreateTmpInstance("CntxDummy");

                                anInfo.Instance = dsDataQualityConfigInst;

                                anInfo.NextOperation = ButtonOperation.WizardShow;
                                anInfo.View = "DataWorkbenchDataQuality_DesignerWeb";
                            }
                            break;
                        case AlfaDataWorkbench.EventType.ConfigureGantt:
                            {
                                anObject.Globals["DataWorkbenchObject"] = _dataWorkbench;

                                if (dsGanttConfigInst == null)
                                    dsGanttConfigInst = Cntx.CreateTmpInstance("CntxDummy");

                                anInfo.Instance = dsGanttConfigInst;

                                anInfo.NextOperation = ButtonOperation.WizardShow;
                                anInfo.View = "DataWorkbenchGanttReport_DesignerWeb";
                            }
                            break;
                        // These five events share one editor view built in code and one temporary
                        // instance. The operation name in Globals tells the editor what to
                        // configure, and the caption is chosen by event type.
                        case AlfaDataWorkbench.EventType.ConfigureRoles:
                        case AlfaDataWorkbench.EventType.ConfigureProperties:
                        case AlfaDataWorkbench.EventType.ConfigureIndicators:
                        case AlfaDataWorkbench.EventType.ConfigureColumnOrder:
                        case AlfaDataWorkbench.EventType.ConfigureGenericAttributes:
                            {
                                anObject.Globals["DataWorkbenchObject"] = _dataWorkbench;
                                anObject.Globals["DataWorkbenchOperation"] = anInfo.Name;
                                if (anObject is AlfaPresentationDataSet dataSet)
                                {
                                    // The presentation data set is passed on only when the action
                                    // comes from a grid.
                                    anObject.Globals["DataWorkbenchPresentationDataSet"] = dataSet;
                                }

                                if (dsConfigInst == null)
                                    dsConfigInst = Cntx.CreateTmpInstance("CntxDataWorkbenchConfig");

                                anInfo.Instance = dsConfigInst;

                                anInfo.NextOperation = ButtonOperation.WizardShow;
                                anInfo.ViewDef = CreateConfigEditorViewDef();
                                string sTitle = "";

                                switch (AlfaDataWorkbench.GetEventType(anInfo.Name))
                                {
                                    case AlfaDataWorkbench.EventType.ConfigureColumnOrder:
                                        sTitle = Tr.Translate("Configure Columns Order");
                                        break;
                                    case AlfaDataWorkbench.EventType.ConfigureProperties:
                                        sTitle = Tr.Translate("Configure Properties");
                                        break;
                                    case AlfaDataWorkbench.EventType.ConfigureRoles:
                                        sTitle = Tr.Translate("Configure Roles");
                                        break;
                                    case AlfaDataWorkbench.EventType.ConfigureIndicators:
                                        sTitle = Tr.Translate("Configure Indicators");
                                        break;
                                    case AlfaDataWorkbench.EventType.ConfigureGenericAttributes:
                                        sTitle = Tr.Translate("Configure Generic Attributes");
                                        break;
                                }

                                anInfo.ViewDef.Caption = sTitle;
                            }
                            break;
                        case AlfaDataWorkbench.EventType.RemoveFilters:
                            {
                                // Changes the stored filtered-data-set setting by workbench name;
                                // false here and true under ApplyFilters.
                                Cntx.ModelSource.RuntimeDataWorkbenchManager.FilteredDatasetSetApply(_dataWorkbench.Def.Name, false);
                            }
                            break;
                        case AlfaDataWorkbench.EventType.ApplyFilters:
                            {
                                Cntx.ModelSource.RuntimeDataWorkbenchManager.FilteredDatasetSetApply(_dataWorkbench.Def.Name, true);
                            }
                            break;
                        case AlfaDataWorkbench.EventType.OnSwitchToDataSet:
                            {
                                // Already on the data set perspective, so nothing changes.
                                if (_dataWorkbench.CurrentPerspective is DataWorkbenchDataSetDef dataSetDef)//Check if we are on the DB Perspective
                                {
                                    return;
                                }

                                // Reuses the data set perspective definition from the
                                // configuration, or a new one if the configuration has none.
                                DataWorkbenchPerspectiveDef backupDef = _dataWorkbench.Cnfg.Perspectives.Find(p => p is DataWorkbenchDataSetDef);
                                if (backupDef == null)
                                {
                                    backupDef = new DataWorkbenchDataSetDef();
                                }

                                SetCurrentPerspective(anObject, anInfo, backupDef);
                            }
                            break;
                        case AlfaDataWorkbench.EventType.OnSwitchToDataQuality:
                            {
                                // The data quality switch follows the same pattern: return if
                                // current, otherwise reuse the stored definition or create one.
                                if (_dataWorkbench.CurrentPerspective is DataWorkbenchDataQualityDef dataQualityDef)//Check if we are on the Data Quality Perspective
                                {
                                    return;
                                }

                                DataWorkbenchPerspectiveDef backupDef = _dataWorkbench.Cnfg.Perspectives.Find(p => p is DataWorkbenchDataQualityDef);
                                if (backupDef == null)
                                {
                                    backupDef = new DataWorkbenchDataQualityDef();
                                }

                                SetCurrentPerspective(anObject, anInfo, backupDef);
                            }
                            break;

                        case AlfaDataWorkbench.EventType.OnSwitchToKanban:
                            {
                                // The Kanban, portfolio report and Gantt switches compare the
                                // perspective type and look for a definition of the matching class
                                // and type.
                                if (_dataWorkbench.CurrentPerspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.Kanban)//Check if we are on the Kanban Perspective
                                {
                                    return;
                                }

                                DataWorkbenchPerspectiveDef backupDef = _dataWorkbench.Cnfg.Perspectives.Find(
                                    p => p is DataWorkbenchKanbanReportDef kanbanDef && p.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.Kanban);
                                if (backupDef == null)
                                {
                                    backupDef = new DataWorkbenchKanbanReportDef(DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.Kanban);
                                }

                                SetCurrentPerspective(anObject, anInfo, backupDef);
                            }
                            break;

                        case AlfaDataWorkbench.EventType.OnSwitchToPortfolioReport:
                            {
                                if (_dataWorkbench.CurrentPerspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.PortfolioReport)//Check if we are on the Portfolio Report Perspective
                                {
                                    return;
                                }

                                DataWorkbenchPerspectiveDef backupDef = _dataWorkbench.Cnfg.Perspectives.Find(
                                    p => p is DataWorkbenchPortfolioReportDef portfolioReportDef &&
                                         p.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.PortfolioReport);

                                if (backupDef == null)
                                {
                                    backupDef = new DataWorkbenchPortfolioReportDef(DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.PortfolioReport);
                                }

                                SetCurrentPerspective(anObject, anInfo, backupDef);
                            }
                            break;

                        case AlfaDataWorkbench.EventType.OnSwitchToGantt:
                            {
                                if (_dataWorkbench.CurrentPerspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.Gantt)//Check if we are on the Gantt Perspective
                                {
                                    return;
                                }

                                DataWorkbenchPerspectiveDef backupDef = _dataWorkbench.Cnfg.Perspectives.Find(
                                    p => p is DataWorkbenchGanttReportDef ganttDef && p.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.Gantt);
                                if (backupDef == null)
                                {
                                    backupDef = new DataWorkbenchGanttReportDef(DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.Gantt);
                                }

                                SetCurrentPerspective(anObject, anInfo, backupDef);
                            }
                            break;

                        case AlfaDataWorkbench.EventType.OnSwitchToChart:
                            {
                                // A chart switch is skipped only when the current chart has the
                                // same type as the button's Tag1.
                                DataWorkbenchBusinessChartDef current = _dataWorkbench.CurrentPerspective as DataWorkbenchBusinessChartDef;
                                if (current != null && current.ChartType == (string)anInfo.Button.Tag1)
                                {
                                    return;
                                }

                                // Round-trips the configuration through XML, so the definition
                                // found and changed below is a separate object from the live
                                // configuration.
                                string configXml = XmlSerializableUtils.WriteXmlContent(_dataWorkbench.Cnfg);
                                DataWorkbenchConfig newConfig = new DataWorkbenchConfig();
                                XmlSerializableUtils.ReadXml(newConfig, configXml);

                                DataWorkbenchPerspectiveDef backupDef = newConfig.Perspectives.Find(
                                    p => p is DataWorkbenchBusinessChartDef businessChartDef &&
                                         p.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.Chart);
                                // A missing chart definition becomes a new one of the requested
                                // type. An existing one with no type reuses its chart definition
                                // only when its XML lacks a bgType for the requested type. One
                                // with a different type always reuses it. In each case the type
                                // ends up as Tag1.
                                var newBackupDef = backupDef as DataWorkbenchBusinessChartDef;
                                if (newBackupDef == null)
                                {
                                    newBackupDef = new DataWorkbenchBusinessChartDef(DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.Chart);
                                    newBackupDef.ChartType = (string)anInfo.Button.Tag1;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(newBackupDef.ChartType))
                                    {
                                        if (!string.IsNullOrEmpty(newBackupDef.BusinessChartXmlDef))
                                        {
                                            if (!newBackupDef.BusinessChartXmlDef.Contains($" bgType=\"{anInfo.Button.Tag1}\" "))
                                            {
                                                newBackupDef.ChartType = (string)anInfo.Button.Tag1;
                                                _dataWorkbench.ReuseChartDefinition(ref newBackupDef, (string)anInfo.Button.Tag1);
                                            }
                                        }
                                    }
                                    else if (newBackupDef.ChartType != (string)anInfo.Button.Tag1)
                                    {
                                        newBackupDef.ChartType = (string)anInfo.Button.Tag1;
                                        _dataWorkbench.ReuseChartDefinition(ref newBackupDef, (string)anInfo.Button.Tag1);
                                    }
                                    newBackupDef.ChartType = (string)anInfo.Button.Tag1;
                                }

                                backupDef = newBackupDef;
                                SetCurrentPerspective(anObject, anInfo, backupDef);
                            }
                            break;

                        case AlfaDataWorkbench.EventType.OnSwitchToCard:
                            {
                                if (_dataWorkbench.CurrentPerspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.Card)
                                {
                                    return;
                                }

                                // Takes the first card definition, or a new one; either gets the
                                // default template when its template is empty.
                                var cardDef = _dataWorkbench.Cnfg.Perspectives.OfType<DataWorkbenchCardDef>().FirstOrDefault() ?? new DataWorkbenchCardDef();

                                if (string.IsNullOrEmpty(cardDef.CardTemplate))
                                {
                                    cardDef.SetDefaultCardTemplate(Cntx.ModelSource);
                                }

                                SetCurrentPerspective(anObject, anInfo, cardDef);
                            }
                            break;
                        case AlfaDataWorkbench.EventType.SaveAsDefaultView:
                            {
                                _dataWorkbench.IsSavingRuntimeStateEnabled = true;

                                // Stores the current configuration as the default under an empty
                                // user reference, the same key that SwitchToDefault reads.
                                RefreshDefaultConfig();
                                anInfo.NextOperation = ButtonOperation.Message;
                                anInfo.Message = Tr.Translate("Data workbench default View saved.");
                                break;
                            }
                        case AlfaDataWorkbench.EventType.ResetDefaultView:
                            {
                                _dataWorkbench.IsSavingRuntimeStateEnabled = true;

                                // The same call with delete set, which removes the stored default.
                                RefreshDefaultConfig(true);
                                anInfo.NextOperation = ButtonOperation.Message;
                                anInfo.Message = Tr.Translate("Data workbench default View cleared.");
                                break;
                            }
                        case AlfaDataWorkbench.EventType.SwitchToDefaultView:
                            {
                                _dataWorkbench.IsSavingRuntimeStateEnabled = true;

                                // Loads the default configuration and records it as this user's
                                // usage.
                                SwitchToDefault(anObject);
                                break;
                            }
                        case AlfaDataWorkbench.EventType.UpdateContentItem:
                            {
                                _dataWorkbench.IsSavingRuntimeStateEnabled = true;

                                // PersistChanges is forced on only for RefreshUsage and restored
                                // in finally, even if that call throws.
                                bool oldPersistChanges = _dataWorkbench.PersistChanges;
                                try
                                {
                                    _dataWorkbench.PersistChanges = true;
                                    _dataWorkbench.RefreshUsage();
                                }
                                finally
                                {
                                    _dataWorkbench.PersistChanges = oldPersistChanges;
                                }
                                // Clears the perspective-changed flag once the usage has been
                                // persisted.
                                _dataWorkbench.PerspectiveChanged = false;
                                // Makes two separate copies of the current configuration. One
                                // becomes the working configuration and the other the initial
                                // snapshot, so later edits to the working one leave the baseline
                                // unchanged.
                                DataWorkbenchConfig newConfig = new DataWorkbenchConfig();
                                DataWorkbenchConfig oldConfig = new DataWorkbenchConfig();
                                XmlSerializableUtils.CopyTo(_dataWorkbench.Cnfg, oldConfig);
                                XmlSerializableUtils.CopyTo(_dataWorkbench.Cnfg, newConfig);
                                _dataWorkbench.Cnfg = newConfig;
                                _dataWorkbench.InitialCnfg = oldConfig;

                                // Publishes the workbench in the view Globals and rescans after
                                // showing the message.
                                anObject.View.Globals["DataWorkbench_Object"] = _dataWorkbench;
                                anInfo.NextOperation = ButtonOperation.Message;
                                anInfo.Message = Tr.Translate(AlfaInfo.NotSavedChanges);
                                anInfo.RescanAfterExecution = true;
                                break;
                            }
                        case AlfaDataWorkbench.EventType.HideShowPhaseLifeCycle:
                            {
                                // Clones the current Gantt definition through XML, flips
                                // ShowPhaseLifeCycle on the clone, makes the clone current, and
                                // navigates back to the workbench view with the context values.
                                DataWorkbenchGanttReportDef current = _dataWorkbench.CurrentPerspective as DataWorkbenchGanttReportDef;
                                string configXml = XmlSerializableUtils.WriteXmlContent(current);
                                DataWorkbenchGanttReportDef newConfig = new DataWorkbenchGanttReportDef();
                                XmlSerializableUtils.ReadXml(newConfig, configXml);
                                newConfig.ShowPhaseLifeCycle = !current.ShowPhaseLifeCycle;
                                _dataWorkbench.SetCurrentPerspective(newConfig);
                                _dataWorkbench.IsSavingRuntimeStateEnabled = true;
                                _dataWorkbench.RefreshUsage();

                                anInfo.NextOperation = ButtonOperation.Navigate;
                                anInfo.View = AlfaViewType.DataWorkbench + ":" + _dataWorkbench.Def.Name;
                                AddLocalVars(anObject.View, anInfo);
                                break;
                            }
                    }

                }
                catch (Exception except)
                {
                    anObject.ErrorState.Set(except, AppError.Error);
                }
            }
            else
            {
                try
                {
                    // Actions that map to no event type are forwarded only on the Kanban
                    // perspective.
                    if (_dataWorkbench.CurrentPerspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.Kanban)
                    {
                        _dataWorkbench.OnExecuteActionMatrix(anObject, anInfo);
                    }
                }
                catch (Exception except)
                {
                    anObject.ErrorState.Set(except, AppError.Error);
                }
            }
        }

        /// <summary>
        /// Switches the workbench to aDef. Saving the selection has to happen before the
        /// workbench's SetCurrentPerspective call, which changes CurrentPerspective. After that,
        /// runtime saving is enabled, usage is refreshed and context values are copied to the
        /// action.
        /// </summary>
        private void SetCurrentPerspective(AlfaPresentationObject anObject, AlfaActionInfo anInfo,
            DataWorkbenchPerspectiveDef aDef)
        {
            // For user-repository workbenches, the grid selection is stored on the data set
            // perspective before leaving it. RestoreSelectionFromGlobals reads it back later. This
            // assumes anObject is a data set presentation whenever the current perspective is the
            // data set one.
            if (_dataWorkbench.Cnfg.IsUserContentRepositoryDwbInstance)
            {
                var currentPerspective = _dataWorkbench.CurrentPerspective;
                if (currentPerspective.PerspectiveType == DataWorkbenchPerspectiveDef.DataWorkbenchPerspectiveType.DataSet)
                {
                    // The selection is stored as a comma-separated string on the perspective being
                    // left.
                    AlfaRefArray refs = ((AlfaPresentationDataSet)anObject).GetSelection();
                    currentPerspective.SelectedReferences = refs.ToCommaString();
                }
            }

            _dataWorkbench.SetCurrentPerspective(aDef);
            _dataWorkbench.IsSavingRuntimeStateEnabled = true;
            _dataWorkbench.RefreshUsage();
            AddLocalVars(anObject.View, anInfo);
        }

        /// <summary>
        /// Loads the default configuration, stored under an empty reference, applies it to the
        /// workbench and records it as the current user's usage. Nothing happens without a current
        /// user.
        /// </summary>
        protected void SwitchToDefault(AlfaPresentationObject anObject)
        {
            var user = Cntx.ModelSource.User;
            if (user != null)
            {
                DataWorkbenchConfig config = Cntx.ModelSource.RuntimeDataWorkbenchManager.GetConfig(Cntx.ModelSource.DataWorkbenchManager, _dataWorkbench.Def.Name, AlfaReference.Empty, true, "");
                _dataWorkbench.Cnfg = config;
                _dataWorkbench.LoadDataWorkbenchConfig();
                Cntx.ModelSource.RuntimeDataWorkbenchManager.UpdateUsage(_dataWorkbench.Def.Reference, _dataWorkbench.Def.Name, Cntx.ModelSource.User?.Reference, config, false, "", false);
            }
        }

        /// <summary>
        /// Writes the current configuration as the default under an empty user reference; with
        /// bDelete true it removes the default instead.
        /// </summary>
        protected void RefreshDefaultConfig(bool bDelete = false)
        {
            Cntx.ModelSource.RuntimeDataWorkbenchManager.UpdateUsage(_dataWorkbench.Def.Reference, _dataWorkbench.Def.Name, AlfaReference.Empty, _dataWorkbench.Cnfg, bDelete, "", true);
        }


        /// <summary>
        /// Builds in code the configuration editor view handled by
        /// DataWorkbench_Configuration_EditorHandler: 800 by 600, calling OnEnterView, with a top
        /// panel 50 high holding an instruction text, and a submitting generic list filling the
        /// rest.
        /// </summary>
        private AlfaViewDef CreateConfigEditorViewDef()
        {
            AlfaViewDef ViewDef = new AlfaViewDef()
            {
                Name = "DWB_conf_editor",
                Width = 800,
                Height = 600,
                AssemblyName = "PrideRen",
                AssemblyClass = "PrideRen.DataWorkbench_Configuration_EditorHandler"
            };

            AlfaMethod m1 = new AlfaMethod();
            m1.Type = "OnEnterView";
            m1.Name = "OnEnterView";
            ViewDef.AddMethod(m1);

            AlfaControlDef c1 = new AlfaControlDef();
            ViewDef.Controls.Add(c1);
            c1.Name = "Panel";
            c1.Type = "Panel";
            c1.Dock = "Top";
            c1.Height = 50;
            // c2 keeps the panel, so the static text created next is nested inside it while c1 is
            // reused.
            AlfaControlDef c2 = c1;

            c1 = new AlfaControlDef();
            c2.Controls.Add(c1);
            c1.Name = "StaticText1";
            c1.Type = "StaticText";
            c1.Caption = Tr.Translate("Configure the columns you would like to see in the search result data set.");
            c1.Top = 4;
            c1.Left = 4;
            c1.Width = 700;
            c1.Height = 35;


            // The list is added at view level, beside the panel rather than inside it.
            c1 = new GenericListDef();
            ViewDef.Controls.Add(c1);
            c1.Name = "List";
            c1.Dock = "Fill";
            // Submit makes the list's edits arrive as a submit action.
            c1.Submit = true;

            return ViewDef;
        }
    }

}

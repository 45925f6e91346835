/*
 * Shows, for one application, which x objects (business processes or domains) it supports under
 * each y object and aspect, as a grid of check marks. OnGetData reads the application from the
 * context and builds a map with most filters reset, then shows the grid read-only. OnBeforeEdit
 * builds the same grid editable and passes it, the application reference and the map to the edit
 * action through Globals. The grid has a fixed label column, then one boolean column per y object
 * and aspect named "y_aspect". The aspects known for each x/y pair decide whether a cell is
 * editable or greyed. GetCellBusinessSupport and CreateNewBusinessSupport look up and create
 * business support records for one cell.
 */
using System;
using System.Collections;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Quick editor for the Business Support of the applications. Zusatzmaß: Vereinfachter BS-Editor
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ITMPM_VIEW_BSQuickEditor : ITMap_Handler
    {
        /// <summary>
        /// Looked up by name on the first OnGetData and reused afterwards. It supplies the table
        /// name for the lookup query and the class name for new instances.
        /// </summary>
        private AlfaClass bsClass = null;
        /// <summary>
        /// Set on every OnGetData. The grid ticks only state rows whose Object equals it, and
        /// OnBeforeEdit hands it on, so editing uses the application from the last data load.
        /// </summary>
        private AlfaReference appRef = AlfaReference.Empty;

        public ITMPM_VIEW_BSQuickEditor() : base()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public virtual void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (bsClass == null)
                    bsClass = Cntx.FindClassByName("BusinessSupport");
                // The grid is cleared first, so a missing application or a failure further down
                // leaves no stale grid on screen.
                anObject.DataSet = null;
                SetButtons(anObject);
                appRef = Cntx.GetRefValue(anObject.ContextReference, "ViewApplication");
                if (appRef.IsEmpty)
                {
                    // Without an application no map is built, and all buttons are disabled while
                    // the info caption is shown.
                    anObject.CaptionBarString = SolTr.Translate("Please select an application.");
                    anObject.CaptionBarType = CaptionBarType.Info;
                    anObject.EnableAllButtons(false);
                }
                else
                {

                    map = CreateMap(anObject);
                    SetButtons(anObject);
                    AlfaDataSet data = CreateBusinessSupportDataSet(anObject, true);
                    anObject.DataSet = data;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The view-options action gets the map through Globals and edits the context
                // instance, not the grid.
                if (anInfo.Name.Equals("ViewOptions"))
                {
                    anObject.Globals["ITMap"] = map;
                    anInfo.Instance = anObject.ContextInstance;
                    return;
                }

                // Builds the editable variant from the map and application stored by the last
                // OnGetData. A null result, meaning no x or y objects, turns into the error state
                // through the catch below.
                AlfaDataSet data = CreateBusinessSupportDataSet((AlfaPresentationDataSet)anObject, false);
                if (data == null)
                    throw new AlfaSolutionException(SolTr.Translate("Cannot open the editor. The edit content is empty."));
                anObject.Globals["BS_QuickEditor_DataSet"] = data;
                anObject.Globals["BS_QuickEditor_AppRef"] = appRef;
                anObject.Globals["BS_QuickEditor_ITMap"] = map;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        protected ITMap CreateMap(AlfaPresentationObject anObject)
        {
            // Unlike the report handler, the map reference comes from the base object's "ITMap"
            // value.
            AlfaReference itmapRef = Cntx.GetRefValue(anObject.BaseReference, "ITMap");
            ITMap map = ITMap.CreateITMap(Cntx, itmapRef);
            map.ReadSettings(anObject.ContextReference, null);
            // These assignments come after ReadSettings so they override stored view settings, and
            // before Read so they take effect. They force operational support with retired items,
            // no consolidation, no date window, no release or relevance filter, no aspect filter
            // and levels 0.
            map.StrategyRef = AlfaReference.Empty;
            map.AppConsolidation = false;
            map.ICTConsolidation = false;
            map.ShowTacticalBusinessSupport = false;
            map.ShowOperationalBusinessSuport = true;
            map.ShowRetiredBS = true;
            map.StartDate = DateTime.MinValue;
            map.EndDate = DateTime.MinValue;
            map.ReleaseStatus = "";
            map.Relevance = "";
            map.ShowAttributes = false;
            map.ShowBaseItemOnly = false;
            map.Aspects.Clear();
            map.ShowNotepad = false;
            map.ShowTimeInfo = false;
            map.ShowServices = false;
            map.XLevel = 0;
            map.YLevel = 0;
            map.AggregateStates = false;
            map.Orientation = "Process";
            map.Read();
            return map;
        }

        private AlfaDataSet CreateBusinessSupportDataSet(AlfaPresentationDataSet anObject, bool bReadOnly)
        {
            // The grid needs both axes; if either is empty the method returns null and no grid is
            // built.
            if (AlfaDataSet.IsNullOrEmpty(map.XObjects) || AlfaDataSet.IsNullOrEmpty(map.YObjects))
                return null;
            AlfaDataSet app_bs = Cntx.CreateDataSet("", "");
            app_bs.AddColumn("XObject", AlfaValueType.Reference, true);
            app_bs.Info = new AlfaDataSetInfo();
            app_bs.Info.Layout = AlfaDataSetLayout.Fixed;
            app_bs.Info.FixedColCount = 1;
            app_bs.Info.RowHeight = 22;
            AlfaDataSetColInfo colInfo = app_bs.Info.CreateColInfo("", -1);
            colInfo.CreateColInfo(SolTr.Translate("Business Process / Domain"), app_bs.GetColIndex("XObject"));
            Hashtable bsHash = new Hashtable();
            for (int yIdx = 0; yIdx < map.YObjects.Count; yIdx++)
            {
                AlfaReference yRef = map.YObjects[yIdx].Reference;
                AlfaRefArray yRef_aspects = new AlfaRefArray();
                for (int xIdx = 0; xIdx < map.XObjects.Count; xIdx++)
                {
                    AlfaReference xRef = map.XObjects[xIdx].Reference;
                    // Each y object's columns are the union of its aspects over all x objects. The
                    // per-pair list is kept in bsHash under "x_y" for the cell styling at the end.
                    AlfaRefArray xRef_aspects = ITMap.GetCellAspects(Cntx, xRef, yRef);
                    yRef_aspects.Adjoin(xRef_aspects);
                    if (xRef_aspects.Count != 0)
                        bsHash[xRef + "_" + yRef] = xRef_aspects;
                }
                AlfaRefImageArray aspectArr = new AlfaRefImageArray(yRef_aspects);
                for (int i = 0; i < yRef_aspects.Count; i++)
                    aspectArr[i].Image = ITMap.GetAspectShortName(Cntx, yRef_aspects[i]);
                aspectArr.SortByImage();
                // The "-" column uses the empty reference and holds support recorded without an
                // aspect. It is inserted after sorting so it stays first.
                aspectArr.Insert(0, new AlfaRefImage(AlfaReference.Empty, "-"));
                colInfo = app_bs.Info.CreateColInfo("", -1);
                colInfo.ShowName = map.YObjects.GetRefImage(yIdx, " ").Image;
                for (int i = 0; i < aspectArr.Count; i++)
                {
                    // The cell loop below splits this column name on '_' and takes parts 0 and 1
                    // as the y and aspect references.
                    string aspect = yRef + "_" + aspectArr[i].Reference;
                    app_bs.AddColumn(aspect, AlfaValueType.Boolean, false);
                    colInfo.CreateColInfo(aspectArr[i].Image, app_bs.GetColIndex(aspect), 10);
                }
            }
            for (int i = 0; i < map.XObjects.Count; i++)
            {
                app_bs.AddEmptyRow();
                // The row reference is the x object, which is what Rows.IndexOf(xRef) looks up
                // when ticking cells.
                app_bs[app_bs.Count - 1].Reference = map.XObjects[i].Reference;
                app_bs.PutValue(app_bs.Count - 1, "XObject", map.XObjects.GetRefImage(i, " ").Image);
            }
            if (!AlfaDataSet.IsNullOrEmpty(map.States))
            {
                for (int i = 0; i < map.States.Count; i++)
                {
                    if (map.States.GetReference(i, "Object").Equals(appRef))
                    {
                        AlfaReference xRef = map.States.GetReference(i, "XObject");
                        AlfaReference yRef = map.States.GetReference(i, "YObject");
                        // AspectRef is a comma-separated list. An empty list becomes the empty
                        // reference, so the row ticks the "-" column.
                        AlfaRefArray aspects = new AlfaRefArray(map.States.GetString(i, "AspectRef"), ',');
                        int rowIdx = app_bs.Rows.IndexOf(xRef);
                        if (rowIdx != -1)
                        {
                            if (aspects.Count == 0)
                                aspects.Add(AlfaReference.Empty);
                            for (int j = 0; j < aspects.Count; j++)
                            {
                                string aspectKey = yRef + "_" + aspects[j];
                                int aspectIdx = app_bs.GetColIndex(aspectKey);
                                // An aspect with no column under this y object is skipped without
                                // error.
                                if (aspectIdx != -1)
                                    app_bs[rowIdx][aspectIdx].Set(true);
                            }
                        }
                    }
                }
            }
            /// Cell tpyes:
            /// - false: an editor with an empty value
            /// - true: blue editor with a value
            /// - WhiteSmoke: read only empty cell
            for (int rowIndex = 0; rowIndex < app_bs.Count; rowIndex++)
            {
                AlfaReference xRef = app_bs[rowIndex].Reference;
                // Column 0 is the XObject label column and gets no cell info.
                for (int colIndex = 1; colIndex < app_bs.Columns.Count; colIndex++)
                {
                    AlfaStrArray header = new AlfaStrArray(app_bs.Columns[colIndex], '_');
                    AlfaReference yRef = new AlfaReference(header[0]);
                    AlfaReference aspectRef = new AlfaReference(header[1]);
                    // The "-" column is editable in edit mode for every x/y pair, whether or not
                    // the pair has aspects.
                    if (aspectRef.IsEmpty)
                    {
                        AlfaDataSetCellInfo cellInfo = app_bs.CreateCellInfo(rowIndex, colIndex, bReadOnly);
                        if (!bReadOnly)
                            cellInfo.SubType = AlfaDataSetColSubType.CheckMarks;
                        continue;
                    }
                    AlfaRefArray aspectArr = (AlfaRefArray)bsHash[xRef + "_" + yRef];
                    // A pair with no aspects at all gets a greyed, always read-only cell in every
                    // aspect column.
                    if (aspectArr == null)
                    {
                        AlfaDataSetCellInfo cellInfo = app_bs.CreateCellInfo(rowIndex, colIndex, true);
                        cellInfo.BgColor = Color.WhiteSmoke;
                    }
                    else if (aspectArr.Contains(aspectRef))
                    {
                        AlfaDataSetCellInfo cellInfo = app_bs.CreateCellInfo(rowIndex, colIndex, bReadOnly);
                        if (!bReadOnly)
                            cellInfo.SubType = AlfaDataSetColSubType.CheckMarks;
                    }
                    else
                    {
                        // An aspect that belongs to the y object but not to this x/y pair is
                        // greyed out and always read-only, like the case with no aspects at all.
                        AlfaDataSetCellInfo cellInfo = app_bs.CreateCellInfo(rowIndex, colIndex, true);
                        cellInfo.BgColor = Color.WhiteSmoke;
                    }
                }
            }
            return app_bs;
        }

        private AlfaReference GetCellBusinessSupport(AlfaReference xRef, AlfaReference yRef, AlfaReference anObjRef)
        {
            string retiredStateName = ObjectStateManager.GetRetiredStateName(Cntx);
            // Values are quoted with EscapeSql, and the retired state is excluded. Because REFSTR
            // is ordered descending, row 0 holds the highest matching reference.
            string sql = string.Format("SELECT REFSTR FROM {0} WHERE XOBJECT = '{1}' AND YOBJECT = '{2}' AND OBJECT = '{3}' AND OBJECTSTATE <> N'{4}' ORDER BY REFSTR DESC",
                bsClass.DBTableName, EscapeSql(xRef), EscapeSql(yRef), EscapeSql(anObjRef), EscapeSql(retiredStateName));
            AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
            if (ds.Count == 0)
                return AlfaReference.Empty;
            return new AlfaReference(ds.GetString(0, "REFSTR"));
        }

        private static string EscapeSql(object value)
        {
            string text = value?.ToString();
            // Null stays null; each single quote is doubled, so a'b becomes a''b.
            return text?.Replace("'", "''");
        }

        private AlfaInstance CreateNewBusinessSupport(AlfaReference xRef, AlfaReference yRef, AlfaReference anObjRef)
        {
            DateTime startDate = Cntx.GetDateTimeValue(anObjRef, "StartDate");
            DateTime endDate = Cntx.GetDateTimeValue(anObjRef, "EndDate");
            // If either date is missing, both are replaced, giving a span from today to today plus
            // five years.
            if (startDate == DateTime.MinValue || endDate == DateTime.MinValue)
            {
                startDate = DateTime.Today;
                endDate = DateTime.Today.AddYears(5);
            }
            Cntx.GetStrValue(anObjRef, "ObjectState", false);
            // The new instance is filled with the application, the x and y objects and the dates,
            // and returned to the caller.
            AlfaInstance instance = Cntx.CreateInstance(bsClass.Name);
            instance.PutValue("Object", anObjRef);
            instance.PutValue("XObject", xRef);
            instance.PutValue("YObject", yRef);
            instance.PutValue("StartDate", startDate);
            instance.PutValue("EndDate", endDate);
            return instance;
        }
    }
}

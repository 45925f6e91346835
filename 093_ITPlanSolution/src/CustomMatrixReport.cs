/*
 * Builds a matrix report in which column queries and row queries from a stored report definition
 * fill the header row and header column of an AlfaMatrix, and cell queries fill the body cells
 * where a column item meets a row item. OnGetMatrixData drives each refresh: it clears the matrix
 * and the shared color table, loads the definition once, reads the view's context settings and
 * calls CreateMapItems. It then removes equal items, lays out the matrix and draws a legend from
 * the colors collected while items were created. OnExecuteAction only changes those context
 * settings, so its effect shows on the next data fetch. The static CreateView builds the view
 * definition a report uses, and two scanning methods expose the definition's query texts for
 * translation and query listing.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using QuanoLix;
using AlfaCore;
using QuanoLix.Utilities;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Keeps per-refresh state in its fields: ReadSettings fills the axis, orientation and flag
    /// fields and CreateMapItems reads them, so ReadSettings has to run before CreateMapItems in
    /// each refresh.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class CustomMatrixReport : CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner
    {
        /// <summary>
        /// Parsed query definition and cell reference mode, built on first use by CreateReportDef
        /// and then reused by later refreshes of the same handler instance.
        /// </summary>
        private CustomMatrixReportDef reportDef;
        /// <summary>
        /// Reference passed to every query as its base artifact; it is set again on each refresh
        /// from the view context or from the matrix's master reference.
        /// </summary>
        private AlfaReference baseArtifact = AlfaReference.Empty;
        /// <summary>
        /// Holds "XY" or "YX"; ReadSettings replaces an empty context value with "XY" and writes
        /// that default back.
        /// </summary>
        private String axis = "XY";
        /// <summary>
        /// ReadSettings treats any value other than exactly "Horizontal" as vertical.
        /// </summary>
        private string orientation = "Horizontal";
        /// <summary>
        /// When true, items in horizontal matrices get up to three attribute lines from
        /// CreateItemAttributes.
        /// </summary>
        private bool bShowAttributes = true;
        /// <summary>
        /// When true, items are joined after layout in the matrix's orientation.
        /// </summary>
        private bool bJoinItems;
        /// <summary>
        /// Legend entries that map a caption or statement name to a back color; cleared at the
        /// start of each refresh so the legend shows only colors from the current one, and a later
        /// write for the same key replaces the earlier color.
        /// </summary>
        private readonly Hashtable colorHash = new Hashtable();
        #region Reports

        public CustomMatrixReport()
        {
        }

        /// <summary>
        /// Finds the first control in the view definition that is a Presentation of subtype
        /// AffinityMatrix or Diagram; a null view definition, or no such control, yields null.
        /// </summary>
        private static AlfaControlDef GetGraphicControlDef(AlfaViewDef aViewDef)
        {
            if (aViewDef == null)
                return null;
            return aViewDef.TraverseControlDefs().
                FirstOrDefault(c => c.Type == "Presentation" && (c.SubType == "AffinityMatrix" || c.SubType == "Diagram"));
        }
        
        /// <summary>
        /// Collects translatable strings from each command text in the graphic control's stored
        /// definition; an empty array comes back when there is no such control or its XML is empty.
        /// </summary>
        public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
        {
            AlfaStrArray strArray = new AlfaStrArray();
            var graphicControl = GetGraphicControlDef(aReport.ViewDef);
            if (graphicControl == null || string.IsNullOrEmpty(graphicControl.XmlDef))
                return strArray;
            CustomMatrixReportDef def = new CustomMatrixReportDef();
            // Parsing happens outside the try block, so bad XML throws to the caller instead of
            // being logged.
            def.ReadXml(graphicControl.XmlDef);
            try
            {
                // An exception from one command is logged and ends the scan, and the strings
                // gathered up to that point are still returned.
                for (int index = 0; index < def.Commands.Count; ++index)
                    AlfaTranslationScanner.ScanReportQuery(def.Commands[index].Text, strArray, this.Cntx.ModelSource);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex, false, "GetTranslatableStrings");
            }
            return strArray;
        }

        /// <summary>
        /// Registers each command of the report's stored definition with the query info object
        /// under the command's name; owners that are not an AlfaReport are ignored.
        /// </summary>
        public void ScanForQueries(QueryInfoObject aQueryInfoObj)
        {
            if (!(aQueryInfoObj.Owner is AlfaReport report))
                return;
            var graphicControl = GetGraphicControlDef(report.ViewDef);
            if (graphicControl == null || string.IsNullOrEmpty(graphicControl.XmlDef))
                return;
            var def = new CustomMatrixReportDef();
            def.ReadXml(graphicControl.XmlDef);
            try
            {
                // As in GetTranslatableStrings, an exception stops the loop after logging, leaving
                // the queries already added in place.
                foreach (AlfaSqlStatement alfaSqlStatement in def.Commands)
                    aQueryInfoObj.AddQuery(alfaSqlStatement.Text, alfaSqlStatement.Name);
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex, false, "ScanForQueries");
            }
        }
        
        /// <summary>
        /// Builds the view definition for a new report from an embedded XML resource, sets its
        /// properties, and stores it on the report both as an object and as serialized XML.
        /// </summary>
        public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
        {
            AlfaViewDef alfaViewDef = new AlfaViewDef();
            string xmlString = SolutionCommonUtil.ReadResourceAsString(
                "ITPlan.CustomReportHandlers.Resources.CustomMatrixReportView.xml");

            MemoryStream memoryStream = null;
            XmlTextReader xmlTextReader = null;
            try
            {
                // The resource text is written into a memory stream and rewound so XmlTextReader
                // reads it from the start.
                memoryStream = new MemoryStream();
                StreamWriter streamWriter = new StreamWriter(memoryStream);
                streamWriter.Write(xmlString);
                streamWriter.Flush();
                memoryStream.Position = 0L;
                xmlTextReader = new XmlTextReader(memoryStream);
                while (xmlTextReader.Read())
                {
                    switch (xmlTextReader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Only the AlfaView element is handed to the view definition's own
                            // reader; other elements are passed over.
                            if (xmlTextReader.Name == "AlfaView")
                            {
                                alfaViewDef.ReadXml(xmlTextReader);
                                break;
                            }
                            break;
                        // The first end-element node the loop sees ends the method through this
                        // return, so the assignments after the finally block run only when the
                        // reader reaches the end of the stream without meeting one.
                        case XmlNodeType.EndElement:
                            return;
                    }
                }
            }
            finally
            {
                // Closing the memory stream runs on both the early return and the normal exit.
                if (memoryStream != null)
                    memoryStream.Close();
            }
            alfaViewDef.CanCreateBookmark = true;
            // The report is kept as the owner tag; OnGetMatrixData later casts the tag of the
            // view's definition back to AlfaReport.
            alfaViewDef.OwnerTag = (object)aReport;
            alfaViewDef.Name = "Report_View";
            alfaViewDef.Caption = AlfaCore.Tr.TranslateMM(aReport.Caption);
            alfaViewDef.SaveContext = true;
            alfaViewDef.Type = AlfaViewDef.Types.GraphicView;
            alfaViewDef.DesignType = AlfaViewDef.DesignTypes.ReportView;
            alfaViewDef.Accessibility = AlfaAccessibility.Public;
            aReport.ViewDef = alfaViewDef;
            // The serialized form keeps the report's View text in step with the ViewDef object set
            // just above.
            aReport.View = XmlSerializableUtils.WriteXml(alfaViewDef);
        }

        /// <summary>
        /// Walks every control of the live view and parses the XmlDef of each Presentation control
        /// whose XML is not blank; when several qualify, the last one wins because each match
        /// replaces reportDef. Unlike GetGraphicControlDef, the subtype is not checked here.
        /// </summary>
        private void CreateReportDef(IAlfaView aView)
        {
            var controlsInTabOrder = ((AlfaView)aView).GetAllControls();
            for(int i = 0; i < controlsInTabOrder.Count; i++)
            {
                var controlDef = controlsInTabOrder[i].ControlDef;
                if (controlDef.Type == "Presentation" && controlDef.XmlDef.Trim() != "")
                {
                    reportDef = new CustomMatrixReportDef();
                    reportDef.ReadXml(controlDef.XmlDef);
                }
            }
        }

        /// <summary>
        /// Refresh entry point for presentation data. Clearing comes first, settings are read
        /// before CreateMapItems because item placement depends on axis and orientation, and
        /// layout, joining and the legend follow once all items exist. Any exception is shown on
        /// the caption bar instead of propagating.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public virtual void OnGetMatrixData(AlfaMatrix anObject)
        {
            try
            {
                // While bExecute is false the method returns before clearing anything, so the
                // matrix keeps its current content.
                if (!this.bExecute)
                    return;
                this.colorHash.Clear();
                anObject.Clear();
                if (reportDef == null)
                {
                    // The definition is parsed only when none is cached yet.
                    CreateReportDef(anObject.View);
                }
                anObject.EnableAllButtons(true);
                // The context's base artifact is the default; a non-empty master reference
                // replaces it.
                this.baseArtifact = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
                AlfaReference masterReference = anObject.MasterReference;
                if (!masterReference.IsEmpty)
                    this.baseArtifact = masterReference;
                // The owner tag set by CreateView is cast back to the report; when that report has
                // an ApplyToClass value and no base artifact is available, the already cleared
                // matrix stays empty.
                wj = (AlfaReport)((AlfaPresentationDef)anObject.View.ViewDef).OwnerTag;
                if (!string.IsNullOrEmpty(this.wj.ApplyToClass) && this.baseArtifact.IsEmpty)
                    return;
                anObject.CaptionBarString = "";

                ReadSettings(anObject);
                CreateMapItems(anObject);

                MatrixUtil matrixUtil = new MatrixUtil();
                // Removal of equal items comes before the layout pass, and joining, when enabled,
                // comes after it in the same orientation.
                matrixUtil.RemoveEqualItems(anObject, bJoinItems);
                if (anObject.Orientation == POOrientation.Horizonatl)
                    matrixUtil.OptimizeLayoutHor(anObject, "");
                else
                    matrixUtil.OptimizeLayoutVer(anObject, "");
                if (bJoinItems)
                {
                    if (anObject.Orientation == POOrientation.Horizonatl)
                        matrixUtil.JoinItemsHor(anObject, true);
                    else
                        matrixUtil.JoinItemsVer(anObject, true);
                }
                // The legend is built last because colorHash is filled while CreateMapItems
                // creates items.
                CreateLegend(anObject);
            }
            catch (Exception ex)
            {
                anObject.CaptionBarException = ex;
            }
        }

        /// <summary>
        /// Sets or toggles the view context values behind the toolbar buttons, which ReadSettings
        /// picks up on the next data fetch. Unknown action names do nothing, and errors go to the
        /// object's error state.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public override void OnExecuteAction(
          AlfaPresentationObject anObject,
          AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "FlipAxis":
                        // Only an exact "XY" becomes "YX"; any other current value, including
                        // empty, becomes "XY".
                        if (anObject.View.GetCntxStrValue("Axis") == "XY")
                        {
                            anObject.View.PutCntxValue("Axis", (AlfaValue)new AlfaStrValue("YX"));
                            break;
                        }
                        anObject.View.PutCntxValue("Axis", (AlfaValue)new AlfaStrValue("XY"));
                        break;
                    case "XOriented":
                        anObject.View.PutCntxValue("Orientation", (AlfaValue)new AlfaStrValue("Horizontal"));
                        break;
                    case "YOriented":
                        anObject.View.PutCntxValue("Orientation", (AlfaValue)new AlfaStrValue("Vertical"));
                        break;
                    case "ShowAttributes":
                        // Each press stores the negation of the value currently in the context.
                        bool cntxBoolValue1 = anObject.View.GetCntxBoolValue("ShowAttributes");
                        anObject.View.PutCntxValue("ShowAttributes", (AlfaValue)new AlfaBoolValue(!cntxBoolValue1));
                        break;
                    case "JoinItems":
                        bool cntxBoolValue2 = anObject.View.GetCntxBoolValue("JoinItems");
                        anObject.View.PutCntxValue("JoinItems", (AlfaValue)new AlfaBoolValue(!cntxBoolValue2));
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Copies the view context into fields and syncs the toolbar check states with them. Empty
        /// Axis or Orientation values are replaced by defaults and written back, so FlipAxis and
        /// later reads see a concrete value.
        /// </summary>
        private void ReadSettings(AlfaMatrix anObject)
        {
            this.axis = anObject.View.GetCntxStrValue("Axis");
            if (this.axis == "")
            {
                this.axis = "XY";
                anObject.View.PutCntxValue("Axis", (AlfaValue)new AlfaStrValue(this.axis));
            }
            this.orientation = anObject.View.GetCntxStrValue("Orientation");
            if (this.orientation == "")
            {
                this.orientation = "Horizontal";
                anObject.View.PutCntxValue("Orientation", (AlfaValue)new AlfaStrValue(this.orientation));
            }
            // Orientation text other than exactly "Horizontal" gives a vertical matrix.
            if (this.orientation.Equals("Horizontal"))
            {
                anObject.SetButtonCheckState("XOriented", true);
                anObject.SetButtonCheckState("YOriented", false);
                anObject.Orientation = POOrientation.Horizonatl;
            }
            else
            {
                anObject.SetButtonCheckState("XOriented", false);
                anObject.SetButtonCheckState("YOriented", true);
                anObject.Orientation = POOrientation.Vertical;
            }
            this.bShowAttributes = anObject.View.GetCntxBoolValue("ShowAttributes");
            anObject.SetButtonCheckState("ShowAttributes", this.bShowAttributes);
            this.bJoinItems = anObject.View.GetCntxBoolValue("JoinItems");
            anObject.SetButtonCheckState("JoinItems", this.bJoinItems);
        }
        
        /// <summary>
        /// Maps the text in a STEREOTYPE column to the stereotype index of each row's class. It
        /// runs only when the flag is true, which CreateMapItems sets from AlfaSqlParser.IsAQL on
        /// the statement text, and only when the dataset has that column; rows whose class is
        /// unknown or has no stereotypes keep their value.
        /// </summary>
        protected virtual void PostProcessQuery(AlfaDataSet ds, bool bNativeSql)
        {
            if (!bNativeSql)
                return;
            int index = ds.GetColIndex("STEREOTYPE");
            if (index == -1)
                return;
            for (int i = 0; i < ds.Count; ++i)
            {
                AlfaClass byId = Cntx.FindClassById(ds[i].Reference.ClassId);
                if (byId != null && byId.HasStereotypes)
                {
                    int stereotypeIndex = byId.GetStereotypeIndex(ds[i].GetString(index));
                    ds[i].Stereotype = stereotypeIndex;
                }
            }
        }
        
        /// <summary>
        /// Fills the matrix in four passes: header items from active ColumnQuery and RowQuery
        /// statements, fallback hints for body cells, then body items from CellQuery statements,
        /// matched either by one query per cell (Explicit) or by a table keyed on reference values
        /// (Implicit). Every query runs with baseArtifact, and each item takes colors from class
        /// settings first and then from its statement.
        /// </summary>
        protected virtual void CreateMapItems(AlfaMatrix anObject)
        {
            AlfaDataSet colDs = null;
            AlfaDataSet rowDs = null;
            CustomReportExecutor customReportExecutor 
                = new CustomReportExecutor(Cntx.ModelSource, AlfaDbRestrictedUserType.Undefined, GetReport(anObject));
            customReportExecutor.AutoWildCard = Cntx.ModelSource.SearchManager.AutoWildCard;
            // Results of all active column queries are appended into one dataset in statement
            // order; each row is tagged with its statement so that statement's colors can be
            // applied to its item.
            AlfaSqlStatementArray sqlStatementArray = reportDef.Commands.GetByType("ColumnQuery");
            for (int index = 0; index < sqlStatementArray.Count; ++index)
            {
                if (sqlStatementArray[index].IsActive)
                {
                    AlfaDataSet ds = customReportExecutor.ExecuteQuery(anObject, sqlStatementArray[index].Text, "", baseArtifact);
                    if (!AlfaDataSet.IsNullOrEmpty(ds))
                    {
                        PostProcessQuery(ds, AlfaSqlParser.IsAQL(sqlStatementArray[index].Text));
                        for (int i = 0; i < ds.Count; i++)
                            ds[i].Tag = sqlStatementArray[index];
                        if (colDs == null)
                            colDs = ds;
                        else
                            colDs.AddDataSet(ds, false);
                    }
                }
            }
            sqlStatementArray = reportDef.Commands.GetByType("RowQuery");
            for (int index = 0; index < sqlStatementArray.Count; ++index)
            {
                if (sqlStatementArray[index].IsActive)
                {
                    AlfaDataSet ds = customReportExecutor.ExecuteQuery(anObject, sqlStatementArray[index].Text, "", baseArtifact);
                    if (!AlfaDataSet.IsNullOrEmpty(ds))
                    {
                        PostProcessQuery(ds, AlfaSqlParser.IsAQL(sqlStatementArray[index].Text));
                        for (int i = 0; i < ds.Count; i++)
                            ds[i].Tag = sqlStatementArray[index];
                        if (rowDs == null)
                            rowDs = ds;
                        else
                            rowDs.AddDataSet(ds, false);
                    }
                }
            }
            // With no column items or no row items nothing is placed and the matrix stays empty.
            if (AlfaDataSet.IsNullOrEmpty(colDs) || AlfaDataSet.IsNullOrEmpty(rowDs))
                return;
            int num1 = 0;
            int num2 = 0;
            // Example: 3 column items and 2 row items under "XY" give a Size of (4, 3), width then
            // height, with the extra row and column holding the headers; under "YX" the same data
            // gives (3, 4).
            if (this.axis == "XY")
                num2 = colDs.Count;
            else
                num1 = colDs.Count;
            if (this.axis == "XY")
                num1 = rowDs.Count;
            else
                num2 = rowDs.Count;
            anObject.MatrixSize = new System.Drawing.Size(num2 + 1, num1 + 1);
            AlfaMatrixItem alfaMatrixItem = (AlfaMatrixItem)null;
            for (int index = 0; index < colDs.Count; ++index)
            {
                // Column items go in row 0 at columns 1..n under "XY", or in column 0 at rows 1..n
                // under "YX"; cell (0, 0) gets no item here.
                int row = 0;
                int column = index + 1;
                if (this.axis == "YX")
                {
                    row = index + 1;
                    column = 0;
                }
                alfaMatrixItem = anObject.CreateItem(row, column, colDs.GetRefImage(index, " "));
                alfaMatrixItem.Stereotype = colDs[index].Stereotype;
                if (!string.IsNullOrEmpty(colDs[index].Category))
                    alfaMatrixItem.Categories.Set(colDs[index].Category, new char[1] { ',' });
                // Class settings are applied first, so a statement back color set just below
                // overrides the class color.
                SetDefaultItemAttributes(anObject, alfaMatrixItem);
                AlfaSqlStatement tag1 = (AlfaSqlStatement)colDs[index].Tag;
                // A statement with its own back color enters the legend under the statement name;
                // otherwise the item's current color is recorded under its class or stereotype
                // caption.
                if (tag1.BackColor != System.Drawing.Color.Empty)
                {
                    alfaMatrixItem.BColor = tag1.BackColor;
                    this.colorHash[tag1.Name] = (object)tag1.BackColor;
                }
                else
                    this.AddItemIntoHashColor(alfaMatrixItem);
                if (tag1.ForeColor != System.Drawing.Color.Empty)
                    alfaMatrixItem.FColor = tag1.ForeColor;
                anObject.GetCell(alfaMatrixItem.Row, alfaMatrixItem.Column).Hint = alfaMatrixItem.Image;
            }
            // Row items mirror the column items: column 0 at rows 1..n under "XY", row 0 at
            // columns 1..n under "YX".
            for (int index = 0; index < rowDs.Count; ++index)
            {
                int row = index + 1;
                int column = 0;
                if (this.axis == "YX")
                {
                    row = 0;
                    column = index + 1;
                }
                alfaMatrixItem = anObject.CreateItem(row, column, rowDs.GetRefImage(index, " "));
                alfaMatrixItem.Stereotype = rowDs[index].Stereotype;
                if (!string.IsNullOrEmpty(rowDs[index].Category))
                    alfaMatrixItem.Categories.Set(rowDs[index].Category, new char[1] { ',' });
                SetDefaultItemAttributes(anObject, alfaMatrixItem);
                AlfaSqlStatement tag2 = (AlfaSqlStatement)rowDs[index].Tag;
                if (tag2.BackColor != System.Drawing.Color.Empty)
                {
                    alfaMatrixItem.BColor = tag2.BackColor;
                    this.colorHash[tag2.Name] = (object)tag2.BackColor;
                }
                else
                    this.AddItemIntoHashColor(alfaMatrixItem);
                if (tag2.ForeColor != System.Drawing.Color.Empty)
                    alfaMatrixItem.FColor = tag2.ForeColor;
                anObject.GetCell(alfaMatrixItem.Row, alfaMatrixItem.Column).Hint = alfaMatrixItem.Image;
            }
            // Every body cell still without a hint gets the column item's image and the row item's
            // image on two lines. GetCell takes the row first, so under "XY" the row item index
            // selects the row.
            for (int index1 = 0; index1 < colDs.Count; ++index1)
            {
                for (int index2 = 0; index2 < rowDs.Count; ++index2)
                {
                    int num3 = index2 + 1;
                    int num4 = index1 + 1;
                    if (this.axis == "YX")
                    {
                        num3 = index1 + 1;
                        num4 = index2 + 1;
                    }
                    AlfaMatrixCell cell = anObject.GetCell(num3, num4);
                    if (cell.Hint == "")
                        cell.Hint = colDs.GetRefImage(index1, " ")?.ToString() + "\r\n" + rowDs.GetRefImage(index2, " ")?.ToString();
                }
            }
            Hashtable hashtable1 = new Hashtable();
            // Implicit mode runs each active cell query once and groups its rows by the text of
            // two reference columns. ColumnRefIndex and RowRefIndex are 1-based: with 1 and 2,
            // columns 0 and 1 are read, and a row holding A and B is filed under "A_B". Matching
            // later relies on those values printing the same as the column and row references.
            if (reportDef.CellReference == CustomMatrixReportDef.CellReferenceType.Implicit)
            {
                int colRefIndex = reportDef.ColumnRefIndex - 1;
                int rowRefIndex = reportDef.RowRefIndex - 1;
                sqlStatementArray = reportDef.Commands.GetByType("CellQuery");
                for (int index = 0; index < sqlStatementArray.Count; ++index)
                {
                    if (sqlStatementArray[index].IsActive)
                    {
                        string commandText = sqlStatementArray[index].Text;
                        AlfaDataSet ds = customReportExecutor.ExecuteQuery(anObject, commandText, "", baseArtifact);
                        if (!AlfaDataSet.IsNullOrEmpty(ds))
                        {
                            PostProcessQuery(ds, AlfaSqlParser.IsAQL(sqlStatementArray[index].Text));
                            // A dataset with too few columns for either reference index is skipped
                            // as a whole.
                            if (rowRefIndex < ds.Columns.Count && colRefIndex < ds.Columns.Count)
                            {
                                for (int i = 0; i < ds.Count; ++i)
                                {
                                    ds[i].Tag = sqlStatementArray[index];
                                    // Each row keeps its dataset and position so its item can be
                                    // built from that dataset once the matching cell is reached.
                                    ds[i].UserData = ds;
                                    ds[i].RowID = i;
                                    string key = ds[i][colRefIndex]?.ToString() + "_" + ds[i][rowRefIndex];
                                    // Rows from different statements that share a key end up in
                                    // one list, so one cell can get items from several queries.
                                    if (!(hashtable1[key] is AlfaDataSetRowArray alfaDataSetRowArray))
                                        alfaDataSetRowArray = new AlfaDataSetRowArray();
                                    alfaDataSetRowArray.Add(ds[i]);
                                    hashtable1[key] = alfaDataSetRowArray;
                                }
                            }
                        }
                    }
                }
            }
            // Body items are placed for each pair of column item and row item, in column-then-row
            // order.
            for (int index1 = 0; index1 < colDs.Count; ++index1)
            {
                AlfaReference reference1 = colDs[index1].Reference;
                for (int index2 = 0; index2 < rowDs.Count; ++index2)
                {
                    AlfaReference reference2 = rowDs[index2].Reference;
                    // Explicit mode runs every active cell query once per pair with the references
                    // pasted in, so 3 columns, 2 rows and 2 statements make 12 queries. Each
                    // reference is inserted as quoted text in place of @COLUMNREF, :COLUMNREF,
                    // @ROWREF and :ROWREF.
                    if (reportDef.CellReference == CustomMatrixReportDef.CellReferenceType.Explicit)
                    {
                        sqlStatementArray = reportDef.Commands.GetByType("CellQuery");
                        for (int index3 = 0; index3 < sqlStatementArray.Count; ++index3)
                        {
                            if (sqlStatementArray[index3].IsActive)
                            {
                                string str = sqlStatementArray[index3].Text;
                                string originalString1 = str.Replace("@COLUMNREF", "'" + reference1.ToString() + "'");
                                string originalString2 = originalString1.Replace(":COLUMNREF", "'" + reference1.ToString() + "'");
                                string originalString3 = originalString2.Replace("@ROWREF", "'" + reference2.ToString() + "'");
                                string commandText = originalString3.Replace(":ROWREF", "'" + reference2.ToString() + "'");
                                AlfaDataSet ds = customReportExecutor.ExecuteQuery(anObject, commandText, "", baseArtifact);
                                if (!AlfaDataSet.IsNullOrEmpty(ds))
                                {
                                    PostProcessQuery(ds, AlfaSqlParser.IsAQL(sqlStatementArray[index3].Text));
                                    // Cell position follows the same axis rule as the hints: under
                                    // "XY" the row item index selects the row.
                                    int cellColumn = index1 + 1;
                                    int cellRow = index2 + 1;
                                    if (this.axis == "YX")
                                    {
                                        cellRow = index1 + 1;
                                        cellColumn = index2 + 1;
                                    }
                                    // All result columns feed the item's image here, while the
                                    // implicit branch leaves out the two reference columns.
                                    string attributesColumns = ds.Columns.ToCommaString();
                                    for (int i = 0; i < ds.Count; ++i)
                                    {
                                        AlfaRefImage refImage = ds.GetRefImage(i, attributesColumns, " ", true);
                                        alfaMatrixItem = anObject.CreateItem(cellRow, cellColumn, refImage);
                                        SetDefaultItemAttributes(anObject, alfaMatrixItem);
                                        alfaMatrixItem.Tag1 = (object)ds[i].Reference;
                                        alfaMatrixItem.Tag = (object)ds[i].Reference;
                                        if (!string.IsNullOrEmpty(ds[i].Category))
                                            alfaMatrixItem.Categories.Set(ds[i].Category, new char[1] { ',' });
                                        AlfaSqlStatement statement = sqlStatementArray[index3];
                                        if (statement.BackColor != System.Drawing.Color.Empty)
                                        {
                                            alfaMatrixItem.BColor = statement.BackColor;
                                            this.colorHash[statement.Name] = (object)statement.BackColor;
                                        }
                                        else
                                            this.AddItemIntoHashColor(alfaMatrixItem);
                                        if (statement.ForeColor != System.Drawing.Color.Empty)
                                            alfaMatrixItem.FColor = statement.ForeColor;
                                        // Attribute lines are added only in horizontal orientation
                                        // with ShowAttributes on.
                                        if (anObject.Orientation == POOrientation.Horizonatl && this.bShowAttributes)
                                            this.CreateItemAttributes(alfaMatrixItem, ds, i);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // The key is built the same way as the implicit table's keys, from the
                        // string forms of the two references.
                        string key = reference1.ToString() + "_" + reference2.ToString();
                        if (hashtable1[key] is AlfaDataSetRowArray alfaDataSetRowArray)
                        {
                            // The column list is taken from each row's own dataset, since rows
                            // under one key can come from different queries.
                            AlfaDataSet userData = (AlfaDataSet)alfaDataSetRowArray[0].UserData;
                            string attributesColumns = "";
                            // The reference columns are left out of the image because they only
                            // served for matching; with columns REF_C, REF_R, NAME and indexes 1
                            // and 2, only NAME remains.
                            int colRefIndex = this.reportDef.ColumnRefIndex - 1;
                            int rowRefIndex = this.reportDef.RowRefIndex - 1;
                            for (int index4 = 0; index4 < userData.Columns.Count; ++index4)
                            {
                                if (index4 != colRefIndex && index4 != rowRefIndex)
                                {
                                    if (attributesColumns != "")
                                        attributesColumns += ",";
                                    attributesColumns += userData.Columns[index4];
                                }
                            }
                            for (int index4 = 0; index4 < alfaDataSetRowArray.Count; ++index4)
                            {
                                AlfaDataSetRow alfaDataSetRow = alfaDataSetRowArray[index4];
                                // The column list is rebuilt only when this row comes from a
                                // different dataset than the one the current list was built from.
                                if (!ReferenceEquals(alfaDataSetRow.UserData, userData))
                                {
                                    userData = (AlfaDataSet)alfaDataSetRow.UserData;
                                    attributesColumns = "";
                                    for (int index5 = 0; index5 < userData.Columns.Count; ++index5)
                                    {
                                        if (index5 != colRefIndex && index5 != rowRefIndex)
                                            attributesColumns += (attributesColumns != "" ? "," : "") + userData.Columns[index5];
                                    }
                                }
                                AlfaSqlStatement tag = (AlfaSqlStatement)alfaDataSetRow.Tag;
                                int rowId = alfaDataSetRow.RowID;
                                int cellColumn = index1 + 1;
                                int cellRow = index2 + 1;
                                if (this.axis == "YX")
                                {
                                    cellRow = index1 + 1;
                                    cellColumn = index2 + 1;
                                }
                                // RowID, stored while grouping, points back to the row's position
                                // within its own dataset.
                                AlfaRefImage refImage = userData.GetRefImage(rowId, attributesColumns, " ", true);
                                alfaMatrixItem = anObject.CreateItem(cellRow, cellColumn, refImage);
                                SetDefaultItemAttributes(anObject, alfaMatrixItem);
                                alfaMatrixItem.Tag1 = (object)userData[rowId].Reference;
                                alfaMatrixItem.Tag = (object)userData[rowId].Reference;
                                if (!string.IsNullOrEmpty(userData[rowId].Category))
                                    alfaMatrixItem.Categories.Set(userData[rowId].Category, new char[1] { ',' });
                                if (tag.BackColor != System.Drawing.Color.Empty)
                                {
                                    alfaMatrixItem.BColor = tag.BackColor;
                                    this.colorHash[tag.Name] = (object)tag.BackColor;
                                }
                                else
                                    AddItemIntoHashColor(alfaMatrixItem);
                                if (tag.ForeColor != System.Drawing.Color.Empty)
                                    alfaMatrixItem.FColor = tag.ForeColor;
                                if (anObject.Orientation == POOrientation.Horizonatl && this.bShowAttributes)
                                    CreateItemAttributes(alfaMatrixItem, userData, rowId);
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Gives an item the picture and back color of its class settings, looked up first as
        /// "Class:Stereotype" and then by class name alone; class Server with stereotype Virtual
        /// tries "Server:Virtual", then "Server". A stereotype of -1, or one with an empty name,
        /// skips the combined lookup, and items with an unknown class or no settings stay
        /// unchanged.
        /// </summary>
        protected virtual void SetDefaultItemAttributes(AlfaMatrix anObject, AlfaMatrixItem anItem)
        {
            AlfaClass byId = Cntx.FindClassById(anItem.Reference.ClassId);
            if (byId == null)
                return;
            string aClassName = byId.Name;
            if (anItem.Stereotype != -1)
            {
                string stereotypeName = byId.GetStereotypeName(anItem.Stereotype);
                if (!string.IsNullOrEmpty(stereotypeName))
                    aClassName = aClassName + ":" + stereotypeName;
            }
            AlfaClassSettings classSettings = Cntx.ModelSource.Solution.GetClassSettings(aClassName);
            if (classSettings == null)
                classSettings = Cntx.ModelSource.Solution.GetClassSettings(byId.Name);
            if (classSettings == null)
                return;
            anItem.Picture = classSettings.Picture;
            anItem.BColor = classSettings.BackColor;
        }
        
        /// <summary>
        /// Adds up to three attribute lines, numbered 0 to 2, from one dataset row. Column 0 is
        /// never used; only columns whose names start with "Attr_" in any letter case count, and
        /// values whose translated text is empty use no slot. Example: columns NAME, ATTR_OS,
        /// Attr_Ver, Owner holding x, "", 2, y give one attribute, "2", at position 0.
        /// </summary>
        public void CreateItemAttributes(AlfaMatrixItem anItem, AlfaDataSet ds, int dsIndex)
        {
            if (ds.Columns.Count <= 1)
                return;
            int num = 0;
            for (int index = 1; index < ds.Columns.Count; ++index)
            {
                if (num == 3)
                    break;
                if (ds.Columns[index].StartsWith("Attr_", StringComparison.InvariantCultureIgnoreCase))
                {
                    String attrValue = ds[dsIndex][index].ToTranslatedString();
                    if (!string.IsNullOrEmpty(attrValue))
                    {
                        anItem.AddAttribute(new MatrixAttribute(attrValue, num));
                        ++num;
                    }
                }
            }
        }

        /// <summary>
        /// Records an item's current back color in the legend under its translated class caption,
        /// or under its stereotype's caption when the stereotype index lies within the class's list
        /// and that entry is not null; an item whose class is not found adds nothing.
        /// </summary>
        private void AddItemIntoHashColor(AlfaMatrixItem anItem)
        {
            AlfaClass byId = this.Cntx.FindClassById(anItem.Reference.ClassId);
            if (byId == null)
                return;
            string key = Tr.TranslateMM(byId.Caption);
            if (anItem.Stereotype != -1 && anItem.Stereotype < byId.Stereotypes.Count)
            {
                AlfaStereotype stereotype = byId.Stereotypes[anItem.Stereotype];
                if (stereotype != null)
                    key = Tr.TranslateMM(stereotype.Caption);
            }
            this.colorHash[key] = (object)anItem.BColor;
        }

        /// <summary>
        /// Builds a horizontal legend with one group of four columns and one colored rectangle per
        /// colorHash entry. Entries follow the Hashtable's enumeration order, which is not
        /// insertion order.
        /// </summary>
        public virtual AlfaPOLegend CreateLegend(AlfaMatrix anObject)
        {
            AlfaPOLegend legend = anObject.CreateLegend();
            legend.Layout = AlfaPOLegendLayoutType.Horizontal;
            AlfaPOLegendGroup group = legend.CreateGroup();
            group.Text = SolTr.Translate("Color map");
            group.ColumnCount = 4;
            IDictionaryEnumerator enumerator = this.colorHash.GetEnumerator();
            while (enumerator.MoveNext())
            {
                string caption = (string)enumerator.Key;
                System.Drawing.Color backColor = (System.Drawing.Color)enumerator.Value;
                group.CreateRectangle(caption, backColor);
            }
            return legend;
        }
        
        #endregion
    }
}

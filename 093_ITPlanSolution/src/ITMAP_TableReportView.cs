/*
 * Shows a matrix report and lets the user edit the business support records behind it. The grid
 * rows come from a vertical query, and there is one tick-box column for each leaf of a horizontal
 * query; cells are ticked where a matching business support record exists. CreateView builds the
 * view definition and binds its controls to the handler methods by name. OnGetITMapTable rebuilds
 * the grid on each data request and fills colOffset, rowDepth, colDepth, bsType and cellHash,
 * which the later steps read. Edit mode starts through the Edit action or OnBeforeEdit, which
 * validate the filters and snapshot the ticks into map. OnPutITMapTable or OnAfterEdit then run
 * ApplyChanges, which compares each cell with that snapshot and deletes or creates records of the
 * class that bsType selects.
 */
using System;
using System.Drawing;
using System.Text;
using System.Collections;
using System.Linq;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// The fields below carry state from OnGetITMapTable to the edit methods. Those calls must
    /// therefore run on the same instance, after a grid has been built.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class ITMAP_TableReportView : CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner
    {
        /// <summary>
        /// Matrix definition parsed by CreateReportDef from the presentation control's XmlDef, and
        /// null until a method first needs it. Its X, Y and Z strings are compared with BASE, ROW
        /// and COL throughout, and its level values are compared with rowDepth and colDepth.
        /// </summary>
        ITMAP_TableReportDef			reportDef;
        /// <summary>
        /// Read from the base artifact selector in OnGetITMapTable. GetXYZReference returns it for
        /// any place equal to BASE, and the SQL filters, the Edit button state and
        /// PrepareForEditMode all require it to be non-empty in that case.
        /// </summary>
        AlfaReference					baseArtifact = AlfaReference.Empty;
        /// <summary>
        /// TreeDepth of the vertical result. GetBSRowPath and GetXYZReference compare row levels
        /// with this value and with rowDepth - 1, so only the two deepest row levels resolve to a
        /// reference.
        /// </summary>
        int								rowDepth;
        /// <summary>
        /// TreeDepth of the horizontal result, used like rowDepth for column levels. It is also the
        /// number of blank header levels placed above the row-header columns.
        /// </summary>
        int								colDepth;
        /// <summary>
        /// Number of columns the vertical query returned. These leading columns hold the row
        /// headers, every loop over tick-box columns starts at this index, and it becomes
        /// FixedColCount.
        /// </summary>
        int								colOffset;
        /// <summary>
        /// Temporary ContextClassTmp instance, created on the first OnBeforeEdit and handed to
        /// every later edit through anInfo.Instance.
        /// </summary>
        AlfaInstance					tmpInst;
        /// <summary>
        /// Snapshot taken by InitMap before editing, indexed [end column, row]: 1 ticked, 0 not
        /// ticked, 2 locked. ApplyChanges compares the edited grid with it, so the grid shape must
        /// not change in between.
        /// </summary>
        byte[,]							map;
        /// <summary>
        /// Created on the first data request. Its SBSProviders, TBSProviders and OBSProviders lists
        /// limit which object classes CreateBusinessSupport accepts.
        /// </summary>
        ITMapDef						mapDef;
        /// <summary>
        /// Set by the Edit action and cleared by OnPutITMapTable. While it is true, the grid is
        /// built editable, booleans are not drawn as colour, and the Edit button is disabled.
        /// </summary>
        bool							_isEditMode;
        /// <summary>
        /// Used as the button's name, caption and picture, and matched against the action name in
        /// OnExecuteAction and the button name in EnableButtons.
        /// </summary>
        private const string			EditButtonName = "Edit";
        /// <summary>
        /// Counts business support records per key of the form xRef_yRef_zRef for the current grid.
        /// SetCellValue locks any cell whose key count is above one.
        /// </summary>
        private Hashtable				cellHash = new Hashtable();
        /// <summary>
        /// Business support type last read from :BSTYPE by GetBusinessSupport. It selects the
        /// record class for reading, deleting and creating, and PrepareForEditMode checks it.
        /// </summary>
        string							bsType = "Operational Business Support";
        /// <summary>
        /// Master plan read for the tactical type. Tactical deletes and creates do nothing while it
        /// is empty.
        /// </summary>
        AlfaReference					planRef = AlfaReference.Empty;
        /// <summary>
        /// Strategy read for the strategic type. Strategic deletes and creates do nothing while it
        /// is empty.
        /// </summary>
        AlfaReference					strategyRef = AlfaReference.Empty;

        /// <summary>
        /// Finds the first control whose Type is Presentation and SubType is DataSet, which is the
        /// grid control CreateView adds. Returns null for a null view or when no such control
        /// exists.
        /// </summary>
        static AlfaControlDef GetGraphicControlDef(AlfaViewDef aViewDef)
        {
            if (aViewDef == null)
                return null;

            return aViewDef.TraverseControlDefs().FirstOrDefault(c => c.Type == "Presentation" && c.SubType == "DataSet");
        }

        /// <summary>
        /// Collects translatable strings from the horizontal and vertical queries, each combined
        /// with its instructions. Returns an empty array when the grid control or its XmlDef is
        /// missing. A scan failure is logged at debug level, and the strings gathered up to that
        /// point are still returned.
        /// </summary>
        public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
        {
            AlfaStrArray oStrings = new AlfaStrArray();
            AlfaControlDef ctrl = GetGraphicControlDef(aReport.ViewDef);
            if ((ctrl == null) || ctrl.XmlDef.IsEmptyOrNull())
                return oStrings;
            // A local definition is parsed here, so this works even when the reportDef field has
            // never been filled.
            ITMAP_TableReportDef reportDef = new ITMAP_TableReportDef();
            reportDef.ReadXml(ctrl.XmlDef);
            try
            {
                AlfaTranslationScanner.ScanReportQuery(this.CombineQueryTextAndInstructions(reportDef.HorzQuery, reportDef.HorzQueryInstructions), oStrings, Cntx.ModelSource);
                AlfaTranslationScanner.ScanReportQuery(this.CombineQueryTextAndInstructions(reportDef.VertQuery, reportDef.VertQueryInstructions), oStrings, Cntx.ModelSource);
            }
            catch (System.Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
            }
            return oStrings;
        }

        /// <summary>
        /// Registers the horizontal and vertical queries, each combined with its instructions,
        /// under captions that name the grid control. Does nothing unless the owner is an
        /// AlfaReport with a grid control that has a non-empty XmlDef. If the second query fails,
        /// the first stays registered and the error is only logged.
        /// </summary>
        public void ScanForQueries(QueryInfoObject aQueryInfoObj)
        {
            AlfaReport aReport = aQueryInfoObj.Owner as AlfaReport;
            if (aReport == null)
                return;

            AlfaControlDef ctrl = GetGraphicControlDef(aReport.ViewDef);
            if ((ctrl == null) || ctrl.XmlDef.IsEmptyOrNull())
                return;
            ITMAP_TableReportDef reportDef = new ITMAP_TableReportDef();
            reportDef.ReadXml(ctrl.XmlDef);
            try
            {
                String strQuery = this.CombineQueryTextAndInstructions(reportDef.HorzQuery, reportDef.HorzQueryInstructions);
                aQueryInfoObj.AddQuery(strQuery, string.Format(SolTr.Translate("'{0}' - Horizontal Query Instructions"), ctrl.Name));
                strQuery = this.CombineQueryTextAndInstructions(reportDef.VertQuery, reportDef.VertQueryInstructions);
                aQueryInfoObj.AddQuery(strQuery, string.Format(SolTr.Translate("'{0}' - Vertical Query Instructions"), ctrl.Name));
            }
            catch (System.Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
            }
        }

        /// <summary>
        /// Builds the report's view definition and assigns it to aReport.ViewDef. The view has a
        /// top panel with strategy, master plan and business support type selectors and an Update
        /// button, plus a grid control that fills the rest. Each AlfaMethod pairs a handler method
        /// name with an event name, so a renamed handler needs its string here changed too.
        /// </summary>
        public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
        {
            ITMapDef mapDef = ITMapDef.CreateMapDef(ms.Context);

            AlfaStrArray oAspectStrValues = new AlfaStrArray();
            // Builds group:aspect:value strings for every value of the first aspect of the first
            // aspect group, when both exist. For example, group Status with aspect Health and
            // values Red and Green gives Status:Health:Red and Status:Health:Green.
            if (mapDef.AspectGroups.Count > 0)
            {
                ITMapAspectGroup aspectGrp = mapDef.AspectGroups[0];
                if (aspectGrp.Aspects.Count > 0)
                {
                    ITMapAspect aspect = aspectGrp.Aspects[0];
                    for (int i = 0; i < aspect.Values.Count; i++)
                    {
                        oAspectStrValues.Adjoin(aspectGrp.Name + ":" + aspect.Name + ":" + aspect.Values[i]);
                    }
                }
            }

            AlfaViewDef view = new AlfaViewDef();			// Generate view
            view.CanCreateBookmark = true;
            view.OwnerTag = aReport;							// Link report and view
            // The name embeds the report's instance id, so each report gets a distinct view name.
            view.Name = "Report_" + aReport.InstanceId;
            view.Caption = aReport.Caption;
            view.SaveContext = true;
            view.Type = AlfaViewDef.Types.GraphicView;
            view.DesignType = AlfaViewDef.DesignTypes.Undefined;
            view.Accessibility = AlfaAccessibility.Public;
            // These two values name this class as the view's handler.
            view.AssemblyName = "ITPlan";
            view.AssemblyClass = "ITPlanSolution.ITMAP_TableReportView";

            AlfaMethod method = new AlfaMethod("OnEnterView", "OnEnterView");
            view.Methods.Add(method);

            AlfaControlDef panel = new AlfaControlDef()		// Add parameter panel
            {
                Name = "ParametersPanel",
                Collapsable = true,
                Type = "Panel",
                Dock = "Top",
                Height = 87,
                TabIndex = 0
            };
            view.Controls.Add(panel);

            // x and y act as a layout cursor inside the panel. Each 200-wide selector moves x on
            // by 208, leaving an 8-pixel gap; the second row starts at y = 55 with x back at 0.
            // tabIndex counts up across the panel controls.
            int x = 0;
            int y = 14;
            int tabIndex = 0;
            // Both plan selectors are SqlEnum combos filled from their Range query, and neither
            // submits on change. Their context values are read later as :ITSTRATEGY and
            // :ITMASTERPLAN.
            AlfaControlDef ctrl = new AlfaControlDef()
            {
                Name = ":ITSTRATEGY",
                Type = "ComboBox",
                ValueType = AlfaValueType.String,
                Width = 200,
                Caption = "IT Strategy",
                Submit = false,
                Left = x,
                Top = y,
                TabIndex = tabIndex++,
                SubType = "SqlEnum",
                Range = "BRIRITOR_QUERY_500 FIND ITStrategy SHOW ITStrategy.Name SORT ITStrategy.Name"
            };
            panel.Controls.Add(ctrl);
            x = x + 200 + 8;

            ctrl = new AlfaControlDef()
            {
                Name = ":ITMASTERPLAN",
                Type = "ComboBox",
                ValueType = AlfaValueType.String,
                Width = 200,
                Caption = "Master Plan",
                Submit = false,
                Left = x,
                Top = y,
                TabIndex = tabIndex++,
                SubType = "SqlEnum",
                Range = "BRIRITOR_QUERY_500 FIND ITMasterPlan SHOW ITMasterPlan.Name SORT ITMasterPlan.Name"
            };
            panel.Controls.Add(ctrl);
            x = x + 200 + 8;

            x = 0;
            y = 55;
            // This combo has no Range: GetBSType fills its items through the OnGetControlData
            // binding below.
            ctrl = new AlfaControlDef()
            {
                Name = ":BSTYPE",
                Type = "ComboBox",
                ValueType = AlfaValueType.String,
                Width = 200,
                Caption = "Business Support Type",
                Submit = false,
                Left = x,
                Top = y,
                TabIndex = tabIndex++
            };
            method = new AlfaMethod("GetBSType", "OnGetControlData");
            ctrl.Methods.Add(method);
            panel.Controls.Add(ctrl);
            x = x + 200 + 8;

            // Update is the only panel control with Submit set. The grid has RefreshOnSubmit, so a
            // submit reloads the grid's data.
            ctrl = new AlfaControlDef()
            {
                Name = "SubmitButton",
                Type = "Button",
                DefaultButton = true,
                Height = 20,
                Width = 100,
                Caption = "Update",
                Submit = true,
                Left = x,
                Top = y,
                TabIndex = tabIndex++
            };
            ctrl.Methods.Add(new AlfaMethod("OnClickSubmit", "OnButtonClick"));
            panel.Controls.Add(ctrl);

            // The grid control gets its data from OnGetITMapTable, its toolbar actions go to
            // OnExecuteAction, and its submitted values go to OnPutITMapTable. InlineEdit allows
            // cells to be edited in place.
            ctrl = new AlfaControlDef()				// Add graphic
            {
                Name = "DataSet",
                Type = "Presentation",
                SubType = "DataSet",
                Dock = "Fill",
                RefreshOnSubmit = true,
                Source = "PO",
                TabIndex = 1,
                InlineEdit = true
            };

            method = new AlfaMethod("OnPutITMapTable", "OnPutControlData");
            ctrl.Methods.Add(method);

            method = new AlfaMethod("OnExecuteAction", "OnExecuteAction");
            ctrl.Methods.Add(method);

            method = new AlfaMethod("OnGetITMapTable", "OnGetPresentationData");
            ctrl.Methods.Add(method);
            view.Controls.Add(ctrl);

            // The built-in edit button of presentation object PO is turned off and replaced by the
            // custom Edit button. That button's Operation Nothing and its name are exactly what
            // EnableButtons looks for.
            AlfaPresentationDef presObject = new AlfaPresentationDef();
            presObject.Name = "PO";
            presObject.HasToolBar = true;
            presObject.HasEditButton = false;

            AlfaButton btn = new AlfaButton();
            btn.Name = EditButtonName;
            btn.Caption = EditButtonName;
            btn.ApplyTo = "System";
            btn.Operation = ButtonOperation.Nothing;
            btn.Transaction = false;
            btn.Picture = EditButtonName;
            btn.DisableInShowMode = true;

            presObject.Buttons.Add(btn);
            view.PresentationObjects.Add(presObject);

            // A publication control is inserted only when the report has publication definitions.
            if (aReport.PublicationDefs.Count > 0)
                aReport.InsertPublicationControl(view, ctrl);
            aReport.ViewDef = view;
        }

        /// <summary>
        /// Parses reportDef from a Presentation control's XmlDef. Every Presentation control with
        /// non-blank XmlDef is parsed in turn, so the last one wins; with none, reportDef keeps its
        /// previous value.
        /// </summary>
        private void CreateReportDef(IAlfaView aView)
        {
            AlfaControlArray oCtrls = ((AlfaView)aView).GetAllControls();
            for (int i = 0; i < oCtrls.Count; i++)
            {
                AlfaControlDef oDef = oCtrls[i].ControlDef;
                if (oDef.Type == "Presentation" && oDef.XmlDef.Trim() != "")
                {
                    reportDef = new ITMAP_TableReportDef();
                    reportDef.ReadXml(oDef.XmlDef);
                }
            }
        }

        /// <summary>
        /// Fills the :BSTYPE combo with the business support types the definition enables, in the
        /// order strategic, tactical, operational. If the stored context value is empty or not
        /// offered, the first offered type is stored instead; with only tactical and operational
        /// enabled, a stored strategic value becomes Tactical Business Support. With no type
        /// enabled, the control gets no data. Any error is shown as a warning.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetBSType(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                if (reportDef == null)
                    CreateReportDef(aView);

                AlfaStrArray bsTypes = new AlfaStrArray();
                if (reportDef.Strategic)
                {
                    bsTypes.Add("Strategic Business Support");
                    SolTr.Translate("Strategic Business Support");
                }
                if (reportDef.Tactical)
                {
                    bsTypes.Add("Tactical Business Support");
                    SolTr.Translate("Tactical Business Support");
                }
                if (reportDef.Operational)
                {
                    bsTypes.Add("Operational Business Support");
                    SolTr.Translate("Operational Business Support");
                }
                if (bsTypes.Count == 0)
                    return;

                // Only the data set passes through TranslateSolutionDataSet. bsTypes keeps the
                // untranslated names used for the Contains check and for ds.Select.
                AlfaDataSet ds = Cntx.CreateStringDataSet(bsTypes, false, false, false);
                CommonUtil.TranslateSolutionDataSet(ds);

                String selVal = aView.GetCntxStrValue(aCtrl.Name);
                if (string.IsNullOrEmpty(selVal) || !bsTypes.Contains(selVal))
                {
                    selVal = bsTypes[0];
                    aView.PutCntxValue(aCtrl.Name, new AlfaStrValue(selVal));
                }
                ds.Select(selVal, true);
                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Warning);
            }
        }

        /// <summary>
        /// Builds the matrix grid. It runs the vertical query for the rows and the horizontal query
        /// for the column tree, then rearranges the headers and adds one boolean column per
        /// horizontal leaf. After that it creates cell infos, ticks cells from existing records,
        /// and unlocks cells when in edit mode. Exceptions go to the caption bar, and the finally
        /// block disables all buttons whenever no data set resulted.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public virtual void OnGetITMapTable(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (!bExecute)
                    return;

                if (mapDef == null)
                    mapDef = ITMapDef.CreateMapDef(Cntx);

                baseArtifact = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
                wj = (AlfaReport)anObject.View.ViewDef.OwnerTag;
                // A report that applies to a class needs a base artifact. Without one, this
                // returns before the caption and the data set are reset.
                if (!string.IsNullOrEmpty(wj.ApplyToClass) && baseArtifact.IsEmpty)
                    return;

                anObject.CaptionBarString = "";
                anObject.DataSet = null;

                if (reportDef == null)
                    CreateReportDef(anObject.View);
                // CreateReportDef leaves reportDef null when no control carries a definition,
                // hence this second check.
                if (reportDef == null)
                    throw new AlfaSolutionException(SolTr.Translate("A matrix definition has not been found. Start the report assistant to create a matrix definition."));
                reportDef.Check();				// Check that report definition is ok

                EnableButtons(anObject);

                // Both queries run through an executor restricted to this report. The executor
                // receives the base artifact and the search manager's auto wildcard setting.
                CustomReportExecutor executor = new CustomReportExecutor(Cntx.ModelSource, AlfaDbRestrictedUserType.Report, (IAlfaDbRestrictedObject)GetReport(anObject));
                executor.AutoWildCard = Cntx.ModelSource.SearchManager.AutoWildCard;
                String query = reportDef.VertQuery;						// Vertical and horizontal graph
                AlfaDataSet vert = executor.ExecuteQuery(anObject, query, reportDef.VertQueryInstructions, baseArtifact, AlfaReference.Empty);

                query = reportDef.HorzQuery;
                AlfaDataSet horz = executor.ExecuteQuery(anObject, query, reportDef.HorzQueryInstructions, baseArtifact, AlfaReference.Empty);
                // An empty row or column result leaves DataSet null, which the finally block turns
                // into disabled buttons.
                if ((horz.Count == 0) || (vert.Count == 0))
                    return;

                // These values must be read before any columns are added. colOffset counts only
                // the vertical query's own columns, and both depths come from the unmodified
                // trees.
                colOffset = vert.Columns.Count;
                rowDepth = vert.TreeDepth();
                colDepth = horz.TreeDepth();
                // Rows are expanded so that row positions reach every row. The row hash, the map
                // and ApplyChanges all index rows by position.
                vert.ExpandAllRows();

                // The vertical query's end columns are re-created beneath a chain of colDepth
                // empty headers with index -1, so the header rows above the row-header captions
                // stay blank. For colDepth 2, the chain is two blank levels and the captions form
                // the third.
                if (colDepth > 0)
                {
                    AlfaDataSetColInfoArray endCols = vert.Info.GetEndColumns();
                    vert.Info.Columns.Clear();
                    AlfaDataSetColInfo col = vert.Info.CreateColInfo("", -1);
                    for (int i = 0; i < colDepth - 1; i++)
                        col = col.CreateColInfo("", -1);

                    for (int i = 0; i < endCols.Count; i++)
                        col.CreateColInfo(endCols[i].ShowName, endCols[i].ColIndex);
                }

                // Each top-level horizontal row becomes a top-level column header. CreateColumn
                // recurses into its children and adds a data column for each leaf.
                for (int i = 0; i < horz.Count; i++)
                    CreateColumn(vert, null, horz[i]);

                // For a tree of rows, TreeLevel is one more than the row depth. SetColInfoLevel
                // then assigns levels to the headers just built.
                if (vert.IsTree)
                    vert.Info.TreeLevel = rowDepth + 1;
                vert.Info.SetColInfoLevel();

                // Outside edit mode, booleans are drawn as colour, using dark red (128, 0, 0).
                if (!_isEditMode)
                {
                    vert.Info.DrawBooleanAsColor = true;
                    vert.Info.BooleanColor = Color.FromArgb(128, 0, 0);
                }

                vert.SelectionMode = DataSetSelMode.None;

                // CreateCellInfo runs first, so that GetBusinessSupport can then mark cells
                // holding several records. MakeDataSetEditable afterwards keeps exactly those
                // marked cells locked.
                CreateCellInfo(vert);

                GetBusinessSupport(anObject, vert);

                if (_isEditMode)
                    MakeDataSetEditable(vert, true);

                // The row-header columns stay fixed while the tick-box columns scroll.
                vert.Info.FixedColCount = colOffset;
                anObject.DataSet = vert;
            }
            catch (Exception e)
            {
                anObject.CaptionBarException = e;
            }
            finally
            {
                if (anObject.DataSet == null)
                    anObject.EnableAllButtons(false);
            }
        }

        /// <summary>
        /// Sets the state of the custom Edit button, found among the toolbar's end buttons by name
        /// and Operation Nothing. It is disabled in edit mode. Otherwise it is also disabled when
        /// any place equals BASE and the base artifact is empty or the user lacks edit rights on
        /// it. Other buttons are left unchanged.
        /// </summary>
        protected override void EnableButtons(AlfaPresentationObject anObject)
        {
            AlfaButtonArray oBtns = new AlfaButtonArray();
            anObject.RootButton.GetEndChildren(oBtns);
            for (int i = 0; i < oBtns.Count; i++)
            {
                AlfaButton btn = oBtns[i];
                if (btn.Operation == ButtonOperation.Nothing && btn.Name == EditButtonName)
                {
                    if (_isEditMode)
                        btn.Enabled = false;
                    else
                    {
                        btn.Enabled = true;
                        if (reportDef.X.Equals("BASE") || reportDef.Y.Equals("BASE") || reportDef.Z.Equals("BASE"))
                        {
                            if (baseArtifact.IsEmpty)
                                btn.Enabled = false;
                            else if (!(Cntx.RightsManager.HasEditRights(baseArtifact)))
                                btn.Enabled = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles only the Edit action. It sets edit mode, disables the Edit button, and validates
        /// and snapshots the grid through PrepareForEditMode. _isEditMode is set before validation,
        /// so it is still true when PrepareForEditMode throws; the exception becomes a warning.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject aPresObject, AlfaActionInfo anInfo)
        {
            if (anInfo.Name != EditButtonName)
                return;

            AlfaPresentationDataSet anObject = aPresObject as AlfaPresentationDataSet;
            if (anObject == null)
                return;

            try
            {
                _isEditMode = true;
                EnableButtons(anObject);
                PrepareForEditMode(anObject, anInfo);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Warning);
            }
        }

        /// <summary>
        /// Receives the submitted grid while in edit mode. It leaves edit mode first, re-enables
        /// the Edit button, then writes the differences from map to the database through
        /// ApplyChanges. Outside edit mode, or when the control has no data set presentation, it
        /// does nothing.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnPutControlData")]
        public void OnPutITMapTable(IAlfaView aView, IAlfaControl aControl)
        {
            if (!_isEditMode)
                return;

            AlfaPresentationDataSet anObject = (aControl as AlfaControl)?.PresentationObject as AlfaPresentationDataSet;
            if (anObject == null)
                return;

            AlfaDataSet ds = anObject.DataSet;
            try
            {
                _isEditMode = false;
                EnableButtons(anObject);
                ApplyChanges(ds);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Warning);
            }
        }

        /// <summary>
        /// Second edit entry point. It validates and snapshots through PrepareForEditMode, gives
        /// the edit a temporary ContextClassTmp instance, unlocks the leaf cells, and stores the
        /// data set in the view globals under SYS_DataSet. A missing ContextClassTmp class stops it
        /// with a warning before any cell is unlocked.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnBeforeEdit")]
        public virtual void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                PrepareForEditMode(anObject, anInfo);

                string cmCls = "ContextClassTmp";
                AlfaClass baseClass = Cntx.FindClassByName(cmCls);
                if (baseClass == null)
                    throw new AlfaSolutionException(string.Format(Tr.Translate("Cannot find the class {0}."), cmCls));
                if (tmpInst == null)
                    tmpInst = Cntx.ModelSource.CreateTmpInstance(baseClass);
                anInfo.Instance = tmpInst;

                MakeDataSetEditable(anObject.DataSet, true);
                anObject.View.Globals["SYS_DataSet"] = anObject.DataSet;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Warning);
            }
        }

        /// <summary>
        /// Checks what editing needs and throws an AlfaSolutionException with a user message at the
        /// first missing item. It requires a non-empty grid, a business support type, the strategy
        /// or plan that type needs, and the base artifact when any place equals BASE. bsType is the
        /// type last used to fill the grid, which can differ from the current combo choice. After
        /// the checks it expands all rows and records the current ticks in map.
        /// </summary>
        private void PrepareForEditMode(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            if (AlfaDataSet.IsNullOrEmpty(anObject.DataSet))
                throw new AlfaSolutionException(SolTr.Translate("Filter settings are not complete or no result has been generated."));

            if (bsType == "")
                throw new AlfaSolutionException(SolTr.Translate("You must select a business support type."));
            if (bsType.Equals("Strategic Business Support") && anObject.View.GetCntxRefValue(":ITSTRATEGY").IsEmpty)
                throw new AlfaSolutionException(SolTr.Translate("You must select an IT strategy."));
            if (bsType.Equals("Tactical Business Support") && anObject.View.GetCntxRefValue(":ITMASTERPLAN").IsEmpty)
                throw new AlfaSolutionException(SolTr.Translate("You must select a master plan."));
            if(reportDef.X.Equals("BASE") || reportDef.Y.Equals("BASE") || reportDef.Z.Equals("BASE"))
            {
                if (baseArtifact.IsEmpty)
                    throw new AlfaSolutionException(SolTr.Translate("Please select base artifact."));
            }
            anObject.DataSet.ExpandAllRows();
            InitMap(anObject.DataSet);
        }

        /// <summary>
        /// Ends the OnBeforeEdit path. When bRes is true, the changes are written through
        /// ApplyChanges; in every case, the finally block locks all cells again.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnAfterEdit")]
        public virtual void OnAfterEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo, bool bRes)
        {
            AlfaDataSet ds = anObject.DataSet;
            try
            {
                if (!bRes)
                    return;
                ApplyChanges(ds);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Warning);
            }
            finally
            {
                MakeDataSetEditable(ds, false);
            }
        }

        /// <summary>
        /// Compares each row and each tick-box column with map. A cell no longer ticked that was 1
        /// deletes its records, and a newly ticked cell that was 0 creates one. Cells marked 2,
        /// unchanged cells, and cells without cell info or marked read-only are skipped. A failure
        /// while creating is discarded, so the remaining cells are still processed.
        /// </summary>
        private void ApplyChanges(AlfaDataSet ds)
        {
            // Expanding again keeps row positions the same as those InitMap recorded.
            ds.ExpandAllRows();
            AlfaDataSetColInfoArray endColumns = ds.Info.GetEndColumns();
            for (int i = 0; i < ds.Count; i++)										// Rows
            {
                for (int j = colOffset; j < endColumns.Count; j++)						// Columns
                {
                    AlfaDataSetCellInfo cellInfo = ds[i].GetCellInfo(j);
                    if (cellInfo == null || cellInfo.ReadOnly)
                        continue;

                    bool bChecked = ds[i].GetBool(j);
                    // map is indexed column first. j is both the end-column position and the value
                    // index, so end-column order must match value order for GetBool(j) and map[j,
                    // i] to describe the same cell.
                    byte val = map[j, i];
                    if (val == 2)
                        continue;		            // Skip disabled cells
                    if (!bChecked && val == 1)		    // Delete
                        DeleteBusinessSupport(ds, endColumns, i, j);
                    else if (bChecked && val == 0)   // Create new
                    {
                        try { CreateBusinessSupport(ds, endColumns, i, j); }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Switches the grid between edit and view state. For the tick-box columns, it turns
        /// copy/paste and its hint on or off. For every row under a top-level row, it first locks
        /// all cells and clears regular hints. Then, when aFlag is true and the row is a leaf, it
        /// unlocks tick-box cells whose hint type is Regular and offers copy/paste on the header
        /// cells. Cells carrying SetCellValue's error hint therefore stay locked in edit mode.
        /// </summary>
        private void MakeDataSetEditable(AlfaDataSet ds, bool aFlag)
        {
            if (ds == null)
                return;

            AlfaDataSetColInfoArray colInfos = ds.Info.GetEndColumns();		// Columns
            for (int i = colOffset; i < colInfos.Count; i++)
            {
                if (aFlag)
                {
                    colInfos[i].CanCopy = true;
                    colInfos[i].CanPaste = true;
                    colInfos[i].Hint = SolTr.Translate("Right-click for Copy/Paste operations.");
                }
                else
                {
                    colInfos[i].CanCopy = false;
                    colInfos[i].CanPaste = false;
                    colInfos[i].Hint = "";
                }
            }

            for (int i = 0; i < ds.Count; i++)										// Rows
            {
                if (ds[i].Level == 0)		// Only first level
                {
                    AlfaDataSetRowArray childRows = new AlfaDataSetRowArray();
                    ds[i].GetAllChildRows(childRows);
                    for (int j = 0; j < childRows.Count; j++)
                    {
                        AlfaDataSetRow aRow = childRows[j];
                        for (int k = 0; k < aRow.Values.Count; k++)				// Columns
                        {
                            AlfaDataSetCellInfo cellInfo = aRow.Cells[k];
                            if (cellInfo == null)
                                continue;
                            cellInfo.ReadOnly = true;				// Disable all
                            cellInfo.CanCopy = false;
                            cellInfo.CanPaste = false;
                            if (cellInfo.HintType == AlfaDataSetCellHintType.Regular)
                                cellInfo.Hint = "";
                            if (aFlag && !aRow.HasChildren)
                            {
                                if (cellInfo.Col >= colOffset)
                                {
                                    if (cellInfo.HintType == AlfaDataSetCellHintType.Regular)
                                        cellInfo.ReadOnly = false;			// Enable if no hint specified
                                }
                                else
                                {
                                    cellInfo.Hint = SolTr.Translate("Right-click for Copy/Paste operations.");
                                    cellInfo.CanCopy = true;
                                    cellInfo.CanPaste = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates cell infos for every row under a top-level row. Header cells below colOffset are
        /// drawn as headers. On leaf rows, each tick-box cell gets a cell info that is read-only
        /// outside edit mode. Rows with children get no tick-box cell infos.
        /// </summary>
        private void CreateCellInfo(AlfaDataSet dsRows)
        {
            for (int i = 0; i < dsRows.Count; i++)			// Create empty cell info
            {
                if (dsRows[i].Level == 0)		// Only first level
                {
                    AlfaDataSetRowArray childRows = new AlfaDataSetRowArray();
                    dsRows[i].GetAllChildRows(childRows);
                    for (int j = 0; j < childRows.Count; j++)
                    {
                        AlfaDataSetRow aRow = childRows[j];
                        for (int k = 0; k < colOffset; k++)						// Set header text
                            aRow.CreateCellInfo(k, true).DrawAsHeader = true;

                        if (aRow.HasChildren)
                            continue;
                        for (int k = colOffset; k < dsRows.Columns.Count; k++)
                        {
                            AlfaDataSetCellInfo info = aRow.GetCellInfo(k);
                            if (info == null)
                                info = aRow.CreateCellInfo(k, true);
                            info.ReadOnly = !_isEditMode;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the header for one horizontal row, under aColInfo or at top level when aColInfo is
        /// null, and recurses into the row's children. Only a leaf gets a data column: a boolean
        /// column named after its index, plus one new value in each row, and its header records
        /// that index. Non-leaf headers use -1. For example, with 3 row-header columns and leaves A
        /// and B, A becomes column 3 and B column 4.
        /// </summary>
        private void CreateColumn(AlfaDataSet dsRows, AlfaDataSetColInfo aColInfo, AlfaDataSetRow aColRow)
        {
            int val = -1;
            if (!aColRow.HasChildren)
            {
                val = dsRows.Columns.Count;
                dsRows.AddColumn(val.ToString(), AlfaValueType.Boolean, false);
                for (int i = 0; i < dsRows.Count; i++)
                    AddRowValue(dsRows[i]);
            }

            var aRef = aColRow.Reference;					// Retrieve reference from horizontal graph
            string img = aColRow.GetImage(" ");

            AlfaDataSetColInfo info = null;
            if (aColInfo == null)
            {
                // Only top-level headers can be hidden by the user.
                info = dsRows.Info.CreateColInfo(img, val);
                info.CanHide = true;
                info.Hint = SolTr.Translate("Right-click for Hide/Unhide operations.");
            }
            else
                info = aColInfo.CreateColInfo(img, val);
            info.Reference = aRef;

            if (val != -1)					// Only end columns
            {
                info.CaptionOrientation = TextOrientation.BottomToTop;
                // A MaxColLength of -1 means no shortening. Otherwise the caption keeps at most
                // that many characters; with 10, Finance Department becomes Finance De.
                if (reportDef.MaxColLength != -1)
                    info.ShowName = info.ShowName.Substring(0, Math.Min(info.ShowName.Length, reportDef.MaxColLength));
            }

            if (aColRow.HasChildren)
            {
                for (int i = 0; i < aColRow.Rows.Count; i++)
                    CreateColumn(dsRows, info, aColRow.Rows[i]);
            }
        }

        /// <summary>
        /// Appends one boolean value to the row and, recursively, to each of its child rows.
        /// </summary>
        private void AddRowValue(AlfaDataSetRow aRow)
        {
            aRow.Values.Add(AlfaValue.MakeValue(AlfaValueType.Boolean));
            if (aRow.HasChildren)
            {
                for (int i = 0; i < aRow.Rows.Count; i++)
                    AddRowValue(aRow.Rows[i]);
            }
        }

        /// <summary>
        /// Ticks the grid cells that have a business support record. It indexes leaf rows and end
        /// columns by reference path, reads bsType from :BSTYPE (defaulting to operational) and
        /// collects the references named by ZObject. It then queries the record class for that
        /// type, restricted to those objects, to the chosen strategy or plan, and to non-retired
        /// records. The query also filters XOBJECT or YOBJECT by the base artifact where
        /// reportDef.X or reportDef.Y equals BASE. Each result row is counted in cellHash and then
        /// placed in its cell.
        /// </summary>
        private void GetBusinessSupport(AlfaPresentationDataSet anObject, AlfaDataSet dsRows)
        {
            Hashtable rowHash = new Hashtable();				// Hashtable for all leaf rows
            CreateRowHash(dsRows, rowHash);
            Hashtable colHash = new Hashtable();				// Hashtable for end columns
            CreateColHash(dsRows, colHash);

            bsType = anObject.View.GetCntxStrValue(":BSTYPE");		// Type of business support
            if (bsType == "")
                bsType = "Operational Business Support";

            // With no referenced objects, no record can match, so the cells stay unticked.
            AlfaRefArray zRefs = GetZReferences(reportDef.ZObject, dsRows);
            if (zRefs.Count == 0)
                return;

            AlfaDataSet ds = null;
            // A bsType outside the three cases leaves ds null, so cellHash is emptied and no cell
            // is ticked.
            switch (bsType)
            {
                case "Strategic Business Support":			        // Strategic business support
                    strategyRef = anObject.View.GetCntxRefValue(":ITSTRATEGY");
                    // Without a selected strategy, the caption bar shows an error and no cell is
                    // ticked.
                    if (strategyRef.IsEmpty)
                    {
                        anObject.CaptionBarString = SolTr.Translate("You must select an IT strategy.");
                        anObject.CaptionBarType = PrideRen.CaptionBarType.Error;
                        return;
                    }

                    string strategicBSClassName = "StrategicBusinessSupport";
                    AlfaClass strategicBSClass = Cntx.FindClassByName(strategicBSClassName);
                    var strQuery = string.Format($"SELECT BS.REFSTR BSREF, BS.OBJECT Object, BS.XOBJECT XObject, BS.YOBJECT YObject FROM {strategicBSClass.DBTableName} BS WHERE BS.ITSTRATEGY = '{strategyRef}' AND BS.OBJECT IN {zRefs.ToString_NativeSql()}");
                    if (reportDef.X.Equals("BASE"))
                        strQuery += string.Format($" AND BS.XOBJECT = '{baseArtifact}'");
                    if (reportDef.Y.Equals("BASE"))
                        strQuery += string.Format($" AND BS.YOBJECT = '{baseArtifact}'");
                    strQuery += string.Format($" AND BS.OBJECTSTATE <> N'{ObjectStateManager.GetRetiredStateName(Cntx)}'");
                    strQuery += "\r\nORDER BY BS.REFSTR";
                    ds = Cntx.ModelSource.GetDataSetSql(strQuery);
                    break;

                case "Tactical Business Support":			// Tactical business support
                    planRef = anObject.View.GetCntxRefValue(":ITMASTERPLAN");
                    // Without a selected master plan, the caption bar shows an error and no cell
                    // is ticked.
                    if (planRef.IsEmpty)
                    {
                        anObject.CaptionBarString = SolTr.Translate("You must select a master plan.");
                        anObject.CaptionBarType = PrideRen.CaptionBarType.Error;
                        return;
                    }

                    string tacticalBSClassName = "TacticalBusinessSupport";
                    AlfaClass tacticalBSClass = Cntx.FindClassByName(tacticalBSClassName);
                    strQuery = string.Format($"SELECT BS.REFSTR BSREF, BS.OBJECT Object, BS.XOBJECT XObject, BS.YOBJECT YObject FROM {tacticalBSClass.DBTableName} BS WHERE BS.ITMASTERPLAN = '{planRef}' AND BS.OBJECT IN {zRefs.ToString_NativeSql()}");
                    if (reportDef.X.Equals("BASE"))
                        strQuery += string.Format($" AND BS.XOBJECT = '{baseArtifact}'");
                    if (reportDef.Y.Equals("BASE"))
                        strQuery += string.Format($" AND BS.YOBJECT = '{baseArtifact}'");
                    strQuery += string.Format($" AND BS.OBJECTSTATE <> N'{ObjectStateManager.GetRetiredStateName(Cntx)}'");
                    strQuery += "\r\nORDER BY BS.REFSTR";
                    ds = Cntx.ModelSource.GetDataSetSql(strQuery);
                    break;

                case "Operational Business Support":     // Operational Business Support
                    if (zRefs.Count > 0)
                    {
                        string bsClassName = "BusinessSupport";

                        AlfaClass opBSClass = Cntx.FindClassByName(bsClassName);
                        strQuery = string.Format($"SELECT BS.REFSTR BSREF, BS.OBJECT Object, BS.XOBJECT XObject, BS.YOBJECT YObject FROM {opBSClass.DBTableName} BS WHERE BS.OBJECT IN {zRefs.ToString_NativeSql()}");
                        if (reportDef.X.Equals("BASE"))
                            strQuery += string.Format($" AND BS.XOBJECT = '{baseArtifact}'");
                        if (reportDef.Y.Equals("BASE"))
                            strQuery += string.Format($" AND BS.YOBJECT = '{baseArtifact}'");
                        strQuery += string.Format($" AND BS.OBJECTSTATE <> N'{ObjectStateManager.GetRetiredStateName(Cntx)}'");
                        strQuery += "\r\nORDER BY BS.REFSTR";
                        ds = Cntx.ModelSource.GetDataSetSql(strQuery);
                    }
                    break;
            }

            cellHash.Clear();
            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                // Each row's reference becomes its record reference, and the BSREF column is
                // dropped before ConsolidateRowAspects. This leaves Object, XObject and YObject.
                ds.SetRowReferenceFromColumn("BSREF");
                ds.RemoveColumn("BSREF");
                ITMap.ConsolidateRowAspects(Cntx, ds, null);			// Remove duplicates (if more than one business support per artifact then the data set returns a cell for each business support which must be consolidated into one aspect)

                // The first pass counts records per cell key. Two records with the same x, y and
                // object give a count of 2, and SetCellValue then greys that cell and locks it
                // instead of ticking it. The second pass places rows only after all counts are
                // complete.
                for (int i = 0; i < ds.Count; i++)
                {
                    var zRef = ds.GetReference(i, "Object");
                    var xRef = ds.GetReference(i, "XObject");
                    var yRef = ds.GetReference(i, "YObject");
                    var zXY = xRef + "_" + yRef + "_" + zRef;
                    if (cellHash[zXY] == null)
                        cellHash[zXY] = 1;
                    else
                    {
                        int iCount = (int)cellHash[zXY];
                        cellHash[zXY] = iCount + 1;
                    }
                }
                for (int i = 0; i < ds.Count; i++)							// Iterate through all rows with the Z-object in the filter
                {
                    var zRef = ds.GetReference(i, "Object");
                    var xRef = ds.GetReference(i, "XObject");
                    var yRef = ds.GetReference(i, "YObject");
                    PlaceBusinessSupport(rowHash, colHash, dsRows, xRef.ToString(), yRef.ToString(), zRef.ToString());
                }
            }
        }

        /// <summary>
        /// Records every end column and row before editing, indexed [column, row]. A true boolean
        /// gives 1, anything else gives 0, and a cell whose hint type is not Regular gives 2, which
        /// marks the cells SetCellValue locked. Header columns are covered too, though ApplyChanges
        /// reads only from colOffset onward.
        /// </summary>
        private void InitMap(AlfaDataSet ds)
        {
            AlfaDataSetColInfoArray endColumns = ds.Info.GetEndColumns();
            map = new byte[endColumns.Count, ds.Count];		// Two dimensional map
            for (int j = 0; j < endColumns.Count; j++)					// Columns
            {
                for (int i = 0; i < ds.Count; i++)						// Rows
                {
                    AlfaValue v = ds[i][j];
                    if (v is AlfaBoolValue && ((AlfaBoolValue)v).Datum)
                        map[j, i] = 1;
                    else
                        map[j, i] = 0;
                    AlfaDataSetCellInfo info = ds[i].GetCellInfo(j);
                    if (info != null && info.HintType != AlfaDataSetCellHintType.Regular)
                        map[j, i] = 2;
                }
            }
        }

        /// <summary>
        /// Turns ZObject into the references whose business support is queried. BASE gives just the
        /// base artifact, or nothing when none is selected. Otherwise the string is split on ':'
        /// into a kind and a one-based level: ROW:2 collects row references at Level 1, and COL:1
        /// collects header references at Level 0. Fewer than two parts throws, a non-numeric level
        /// makes int.Parse throw, and any other kind gives an empty array.
        /// </summary>
        private AlfaRefArray GetZReferences(string aStr, AlfaDataSet dsRows)
        {
            if (aStr.Equals("BASE"))
            {
                AlfaRefArray zRefs = new AlfaRefArray();
                if(!baseArtifact.IsEmpty)
                    zRefs.Add(baseArtifact);
                return zRefs;
            }

            AlfaStrArray items = new AlfaStrArray(aStr, ':');
            if (items.Count < 2)
                throw new AlfaSolutionException(string.Format(SolTr.Translate("Invalid matrix definition."), aStr));

            if (items[0].Equals("ROW"))
            {
                int level = int.Parse(items[1]);
                return GetRowRefs(dsRows, level - 1);
            }

            if (items[0].Equals("COL"))
            {
                int level = int.Parse(items[1]);
                return GetColRefs(dsRows, level - 1);
            }

            return new AlfaRefArray();
        }

        /// <summary>
        /// Collects the non-empty references of rows at the given zero-based level, through Adjoin.
        /// </summary>
        private AlfaRefArray GetRowRefs(AlfaDataSet dsRows, int level)
        {
            AlfaRefArray zRefs = new AlfaRefArray();
            for (int i = 0; i < dsRows.Count; i++)
            {
                if (dsRows[i].Level == level && !dsRows[i].Reference.IsEmpty)
                    zRefs.Adjoin(dsRows[i].Reference);
            }
            return zRefs;
        }

        /// <summary>
        /// Collects the non-empty references of column headers at the given zero-based level,
        /// including non-leaf headers, through Adjoin.
        /// </summary>
        private AlfaRefArray GetColRefs(AlfaDataSet dsRows, int level)
        {
            AlfaRefArray zRefs = new AlfaRefArray();
            AlfaDataSetColInfoArray cols = dsRows.Info.GetAllColumns();
            for (int i = 0; i < cols.Count; i++)
            {
                if (cols[i].Level == level && !cols[i].Reference.IsEmpty)
                    zRefs.Adjoin(cols[i].Reference);
            }
            return zRefs;
        }

        /// <summary>
        /// Finds the grid cell for one record and sets it through SetCellValue. When X, Y or Z
        /// equals BASE (tested in that order), one of the two remaining places decides the axes.
        /// For example, with X BASE and Y COL, yRef picks the column and zRef the row; with Y ROW
        /// instead, zRef picks the column and yRef the row. Otherwise both lookups use composite
        /// paths. A record whose row or column is not found (-1) is not shown.
        /// </summary>
        private void PlaceBusinessSupport(Hashtable aRowHash, Hashtable aColHash, AlfaDataSet ds, string xRef, string yRef, string zRef)
        {
            int colVal = -1, rowVal = -1;
            string zxy = xRef + "_" + yRef + "_" + zRef;
            if (reportDef.X.Equals("BASE"))
            {
                if (reportDef.Y.Equals("COL"))
                {
                    colVal = GetHashValue(aColHash, yRef);
                    rowVal = GetHashValue(aRowHash, zRef);
                }
                if (reportDef.Y.Equals("ROW"))
                {
                    colVal = GetHashValue(aColHash, zRef);
                    rowVal = GetHashValue(aRowHash, yRef);
                }

                if (rowVal != -1 && colVal != -1)
                    SetCellValue(ds, zxy, rowVal, colVal, true);

            }
            else if (reportDef.Y.Equals("BASE"))
            {
                if (reportDef.X.Equals("COL"))
                {
                    colVal = GetHashValue(aColHash, xRef);
                    rowVal = GetHashValue(aRowHash, zRef);
                }
                if (reportDef.X.Equals("ROW"))
                {
                    colVal = GetHashValue(aColHash, zRef);
                    rowVal = GetHashValue(aRowHash, xRef);
                }
                if (rowVal != -1 && colVal != -1)
                    SetCellValue(ds, zxy, rowVal, colVal, true);
            }
            else if (reportDef.Z.Equals("BASE"))
            {
                if (reportDef.X.Equals("COL"))
                {
                    colVal = GetHashValue(aColHash, xRef);
                    rowVal = GetHashValue(aRowHash, yRef);
                }
                if (reportDef.X.Equals("ROW"))
                {
                    colVal = GetHashValue(aColHash, yRef);
                    rowVal = GetHashValue(aRowHash, xRef);
                }
                if (rowVal != -1 && colVal != -1)
                    SetCellValue(ds, zxy, rowVal, colVal, true);
            }
            else
            {
                string aStrCol = GetBSColPath(xRef, yRef, zRef);
                colVal = GetHashValue(aColHash, aStrCol);
                string aStrRow = GetBSRowPath(xRef, yRef, zRef);
                rowVal = GetHashValue(aRowHash, aStrRow);
                if (rowVal != -1 && colVal != -1)
                    SetCellValue(ds, zxy, rowVal, colVal, true);
            }
        }

        /// <summary>
        /// Sets the cell to aVal unless cellHash counts more than one record for the key. In that
        /// case the cell is greyed, forced to false, and given a hint with the Error hint type.
        /// That hint type makes InitMap store 2 and MakeDataSetEditable keep the cell read-only, so
        /// ApplyChanges never writes such a cell back.
        /// </summary>
        private void SetCellValue(AlfaDataSet ds, string aHashKey, int iRow, int iCol, bool aVal)
        {
            var oTmp = cellHash[aHashKey];
            if (oTmp != null && (int)oTmp > 1)
            {
                AlfaDataSetCellInfo info = ds[iRow].GetCellInfo(iCol);
                if (info == null)
                    info = ds[iRow].CreateCellInfo(iCol, true);
                info.BgColor = Color.LightGray;										// Change color of cell
                ds[iRow][iCol].Set(false);
                info.Hint = SolTr.Translate("More than one business support exists in the matrix cell. The matrix cell cannot be edited.");		// More than one artifact in cell, can't be editted
                info.HintType = AlfaDataSetCellHintType.Error;
            }
            else
                ds[iRow][iCol].Set(aVal);
        }

        /// <summary>
        /// Builds a record's column key in the same order GetColPath uses: first the reference
        /// whose place is COL at level colDepth, then the one at colDepth - 1. For example, with X
        /// COL at level 2, Y COL at level 1 and colDepth 2, the key is xRef + yRef. That matches a
        /// leaf column for xRef under a parent header for yRef.
        /// </summary>
        private string GetBSColPath(string xRef, string yRef, string zRef)
        {
            string path = "";
            if (reportDef.X.Equals("COL") && reportDef.XLevel == colDepth)
                path += xRef;
            if (reportDef.Y.Equals("COL") && reportDef.YLevel == colDepth)
                path += yRef;
            if (reportDef.Z.Equals("COL") && reportDef.ZLevel == colDepth)
                path += zRef;
            if (reportDef.X.Equals("COL") && reportDef.XLevel == colDepth - 1)
                path += xRef;
            if (reportDef.Y.Equals("COL") && reportDef.YLevel == colDepth - 1)
                path += yRef;
            if (reportDef.Z.Equals("COL") && reportDef.ZLevel == colDepth - 1)
                path += zRef;
            return path;
        }

        /// <summary>
        /// Row counterpart of GetBSColPath: levels are compared with rowDepth, and the result
        /// matches the keys built by GetRowPath.
        /// </summary>
        private string GetBSRowPath(string xRef, string yRef, string zRef)
        {
            string path = "";
            if (reportDef.X.Equals("ROW") && reportDef.XLevel == rowDepth)
                path += xRef;
            if (reportDef.Y.Equals("ROW") && reportDef.YLevel == rowDepth)
                path += yRef;
            if (reportDef.Z.Equals("ROW") && reportDef.ZLevel == rowDepth)
                path += zRef;
            if (reportDef.X.Equals("ROW") && reportDef.XLevel == rowDepth - 1)
                path += xRef;
            if (reportDef.Y.Equals("ROW") && reportDef.YLevel == rowDepth - 1)
                path += yRef;
            if (reportDef.Z.Equals("ROW") && reportDef.ZLevel == rowDepth - 1)
                path += zRef;
            return path;
        }

        /// <summary>
        /// -1 marks a missing key. Stored values are indexes, so callers test for -1 before using
        /// them.
        /// </summary>
        private int GetHashValue(Hashtable aHash, string aStr)
        {
            var oTmp = aHash[aStr];
            if (oTmp == null)
                return -1;
            return (int)oTmp;
        }

        /// <summary>
        /// Maps each leaf row's path to its position in the data set, the row index SetCellValue
        /// uses. When two leaves share a path, only the later index is kept.
        /// </summary>
        private void CreateRowHash(AlfaDataSet dsRows, Hashtable aRowHash)
        {
            for (int i = 0; i < dsRows.Count; i++)
            {
                AlfaDataSetRow row = dsRows[i];
                if (!row.HasChildren)
                {
                    string aStr = GetRowPath(row);
                    aRowHash[aStr] = i;
                }
            }
        }

        /// <summary>
        /// Maps the path of each end column that has a reference to its position among the end
        /// columns. End columns without a reference are left out.
        /// </summary>
        private void CreateColHash(AlfaDataSet dsRows, Hashtable aColHash)
        {
            AlfaDataSetColInfoArray cols = dsRows.Info.GetEndColumns();
            for (int i = 0; i < cols.Count; i++)
            {
                AlfaDataSetColInfo col = cols[i];
                if (!col.Reference.IsEmpty)
                {
                    string aStr = GetColPath(col);
                    aColHash[aStr] = i;
                }
            }
        }

        /// <summary>
        /// Key for an end column: its own reference, followed by its parent header's reference when
        /// at least two of X, Y and Z equal COL. The count is capped at 2 because the key uses at
        /// most the column and its parent.
        /// </summary>
        private string GetColPath(AlfaDataSetColInfo aCol)
        {
            StringBuilder oPath = new StringBuilder(aCol.Reference.ToString());   // Reference to element in horizontal graph (e.g., Finance Department)
            int maxLevel = 0;
            if (reportDef.X.Equals("COL"))
                maxLevel++;
            if (reportDef.Y.Equals("COL"))
                maxLevel++;
            if (reportDef.Z.Equals("COL"))
                maxLevel++;
            maxLevel = Math.Min(maxLevel, 2);
            if (maxLevel > 1 && aCol.Parent != null)
                oPath.Append(aCol.Parent.Reference.ToString());
            return oPath.ToString();
        }

        /// <summary>
        /// Key for a leaf row: its own reference, followed by its parent row's reference when at
        /// least two of X, Y and Z equal ROW.
        /// </summary>
        private string GetRowPath(AlfaDataSetRow aRow)
        {
            int maxLevel = 0;
            if (reportDef.X.Equals("ROW"))
                maxLevel++;
            if (reportDef.Y.Equals("ROW"))
                maxLevel++;
            if (reportDef.Z.Equals("ROW"))
                maxLevel++;
            maxLevel = Math.Min(maxLevel, 2);
            StringBuilder oPath = new StringBuilder(aRow.Reference.ToString()); ;
            if (maxLevel > 1 && aRow.Parent != null)
                oPath.Append(aRow.Parent.Reference.ToString());
            return oPath.ToString();
        }

        /// <summary>
        /// Deletes the records behind a cell that is no longer ticked. The three references come
        /// from the cell's row, its column or the base artifact; if any is empty, nothing happens.
        /// The delete filters on the three references, plus the strategy or plan for those types.
        /// The tactical and operational deletes also skip records in the retired state; the
        /// strategic one does not. Exceptions from the delete are discarded.
        /// </summary>
        private void DeleteBusinessSupport(AlfaDataSet ds, AlfaDataSetColInfoArray endColumns, int iRow, int iCol)
        {
            AlfaReference xRef = GetXYZReference(ds, endColumns, reportDef.X, reportDef.XLevel, iRow, iCol);
            AlfaReference yRef = GetXYZReference(ds, endColumns, reportDef.Y, reportDef.YLevel, iRow, iCol);
            AlfaReference zRef = GetXYZReference(ds, endColumns, reportDef.Z, reportDef.ZLevel, iRow, iCol);
            if (xRef.IsEmpty || yRef.IsEmpty || zRef.IsEmpty)
                return;

            string retStateName = ObjectStateManager.GetRetiredStateName(Cntx);
            switch (bsType)
            {
                case "Strategic Business Support":		// Strategic business support
                    if (strategyRef.IsEmpty)
                        return;
                    try
                    {
                        AlfaDeleteSql delSql = new AlfaDeleteSql("StrategicBusinessSupport");
                        delSql.Where = string.Format($"(AND XObject = '{xRef}' YObject = '{yRef}' Object = '{zRef}' ITStrategy = '{strategyRef}')");
                        Cntx.ModelSource.ExecuteCommandSqlDirect(delSql, true);
                    }
                    catch { }
                    break;

                case "Tactical Business Support":		// Tactical business support
                    if (planRef.IsEmpty)
                        return;
                    try
                    {
                        AlfaDeleteSql delSql = new AlfaDeleteSql("TacticalBusinessSupport");
                        delSql.Where = string.Format($"(AND XObject = '{xRef}' YObject = '{yRef}' Object = '{zRef}' ITMasterPlan = '{planRef}' ObjectState NOT LIKE '{retStateName}')");
                        Cntx.ModelSource.ExecuteCommandSqlDirect(delSql, true);
                    }
                    catch { }
                    break;

                case "Operational Business Support":     // Operational Business Support
                    try
                    {
                        AlfaDeleteSql delSql = new AlfaDeleteSql("BusinessSupport");
                        delSql.Where = string.Format($"(AND XObject = '{xRef}' YObject = '{yRef}' Object = '{zRef}' ObjectState NOT LIKE '{retStateName}')");
                        Cntx.ModelSource.ExecuteCommandSqlDirect(delSql, true);
                    }
                    catch { }
                    break;
            }
        }

        /// <summary>
        /// Creates one record for a newly ticked cell, in the class bsType selects. The object
        /// behind zRef must exist, and its class must be in mapDef's matching provider list. Each
        /// create runs in its own transaction. That transaction gets a Negative precondition on a
        /// query for an existing record with the same references, and the same strategy, plan or
        /// non-retired state.
        /// </summary>
        private void CreateBusinessSupport(AlfaDataSet ds, AlfaDataSetColInfoArray endCols, int iRow, int iCol)
        {
            AlfaReference xRef = GetXYZReference(ds, endCols, reportDef.X, reportDef.XLevel, iRow, iCol);
            AlfaReference yRef = GetXYZReference(ds, endCols, reportDef.Y, reportDef.YLevel, iRow, iCol);
            AlfaReference zRef = GetXYZReference(ds, endCols, reportDef.Z, reportDef.ZLevel, iRow, iCol);

            if (xRef.IsEmpty || yRef.IsEmpty || zRef.IsEmpty)
                return;

            AlfaInstance inst = Cntx.GetInstance(zRef);
            if (inst == null)
                return;

            string retStateName = ObjectStateManager.GetRetiredStateName(Cntx);
            switch (bsType)
            {
                case "Strategic Business Support":		// Strategic business support
                    if (strategyRef.IsEmpty)
                        return;

                    Cntx.StartTransaction();
                    bool bReturn = false;
                    try
                    {
                        // The provider check comes after StartTransaction, so the finally block
                        // still ends the transaction, with false, on this return.
                        if (!mapDef.SBSProviders.Contains(inst.Class.Name))
                            return;

                        AlfaMemTransaction aTrans = Cntx.ModelSource.GetActiveTransaction();
                        AlfaTACondition aCondition = new AlfaTACondition()
                        {
                            Query = string.Format($"BRIRITOR_QUERY_500 FIND StrategicBusinessSupport AS BS WHERE (AND BS.XObject = '{xRef}' BS.YObject = '{yRef}' BS.Object = '{zRef}' BS.ITStrategy = '{strategyRef}')"),
                            ResultType = AlfaRuleResultType.Negative
                        };
                        aTrans.AddPreCondition(aCondition);

                        AlfaInstance sbs = Cntx.CreateInstance("StrategicBusinessSupport");
                        sbs.PutValue("Object", zRef);
                        sbs.PutValue("XObject", xRef);
                        sbs.PutValue("YObject", yRef);
                        sbs.PutValue("ITStrategy", strategyRef);
                        // bReturn becomes true only after every value is set, so EndTransaction
                        // receives true only for a complete record.
                        bReturn = true;
                    }
                    catch
                    {
                    }
                    finally
                    {
                        Cntx.EndTransaction(bReturn);
                    }
                    break;

                case "Tactical Business Support":		// Tactical business support
                    if (planRef.IsEmpty)
                        return;
                    // Tactical records copy StartDate and EndDate from the object and start in the
                    // plan state.
                    DateTime startDate = Cntx.GetDateTimeValue(inst, "StartDate");
                    DateTime endDate = Cntx.GetDateTimeValue(inst, "EndDate");
                    Cntx.StartTransaction();
                    bReturn = false;
                    try
                    {
                        if (!mapDef.TBSProviders.Contains(inst.Class.Name))
                            return;

                        AlfaMemTransaction aTrans = Cntx.ModelSource.GetActiveTransaction();
                        AlfaTACondition aCondition = new AlfaTACondition()
                        {
                            Query = string.Format($"BRIRITOR_QUERY_500 FIND TacticalBusinessSupport AS BS WHERE (AND BS.XObject = '{xRef}' BS.YObject = '{yRef}' BS.Object = '{zRef}' BS.ObjectState NOT LIKE '{retStateName}' BS.ITMasterPlan = '{planRef}')"),
                            ResultType = AlfaRuleResultType.Negative
                        };
                        aTrans.AddPreCondition(aCondition);

                        AlfaInstance tbs = Cntx.CreateInstance("TacticalBusinessSupport");
                        tbs.PutValue("Object", zRef);
                        tbs.PutValue("XObject", xRef);
                        tbs.PutValue("YObject", yRef);
                        tbs.PutValue("StartDate", startDate);
                        tbs.PutValue("EndDate", endDate);
                        tbs.PutValue("ObjectState", ObjectStateManager.GetPlanStateName(Cntx));
                        tbs.PutValue("ITMasterPlan", planRef);
                        bReturn = true;
                    }
                    finally
                    {
                        Cntx.EndTransaction(bReturn);
                    }
                    break;

                case "Operational Business Support":		// Operational Business Support
                    // Here the provider check comes before StartTransaction, so no transaction is
                    // opened for a class that is not listed.
                    if (!mapDef.OBSProviders.Contains(inst.Class.Name))
                        return;
                    startDate = Cntx.GetDateTimeValue(inst, "StartDate");
                    endDate = Cntx.GetDateTimeValue(inst, "EndDate");
                    Cntx.StartTransaction();
                    bReturn = false;
                    try
                    {
                        AlfaMemTransaction aTrans = Cntx.ModelSource.GetActiveTransaction();
                        AlfaTACondition aCondition = new AlfaTACondition()
                        {
                            Query = string.Format($"BRIRITOR_QUERY_500 FIND BusinessSupport AS BS WHERE (AND BS.XObject = '{xRef}' BS.YObject = '{yRef}' BS.Object = '{zRef}' BS.ObjectState NOT LIKE '{retStateName}')"),
                            ResultType = AlfaRuleResultType.Negative
                        };
                        aTrans.AddPreCondition(aCondition);

                        AlfaInstance bs = Cntx.CreateInstance("BusinessSupport");
                        bs.PutValue("Object", zRef);
                        bs.PutValue("XObject", xRef);
                        bs.PutValue("YObject", yRef);
                        bs.PutValue("StartDate", startDate);
                        bs.PutValue("EndDate", endDate);
                        bs.PutValue("ObjectState", ObjectStateManager.GetPlanStateName(Cntx));
                        bReturn = true;
                    }
                    finally
                    {
                        Cntx.EndTransaction(bReturn);
                    }
                    break;
            }
        }

        /// <summary>
        /// Resolves the reference for one place and level at a grid cell. BASE gives the base
        /// artifact. ROW at rowDepth gives the row's own reference, and ROW at a lower level gives
        /// its parent's. COL at colDepth gives the end column with that ColIndex, and COL at a
        /// lower level gives that column's parent. Only one parent step is taken, so a level two
        /// below the depth also yields the parent. Levels above the depth, unknown places and
        /// missing parents give Empty, and the callers then skip the cell.
        /// </summary>
        private AlfaReference GetXYZReference(AlfaDataSet ds, AlfaDataSetColInfoArray aCols, string aPlace, int aLevel, int iRow, int iCol)
        {
            if (aPlace.Equals("BASE"))
                return baseArtifact;
            if (aPlace.Equals("ROW") && aLevel == rowDepth)
                return ds[iRow].Reference;
            else if (aPlace.Equals("ROW") && aLevel < rowDepth)
            {
                if (ds[iRow].Parent != null)
                    return ds[iRow].Parent.Reference;
            }
            else if (aPlace.Equals("COL") && aLevel == colDepth)
            {
                AlfaDataSetColInfo col = aCols.FindByColIndex(iCol);
                if (col != null)
                    return col.Reference;
            }
            else if (aPlace.Equals("COL") && aLevel < colDepth)
            {
                AlfaDataSetColInfo col = aCols.FindByColIndex(iCol);
                if (col != null && col.Parent != null)
                    return col.Parent.Reference;
            }
            return AlfaReference.Empty;
        }
    }
}

/*
 * Builds and serves a grid report of questionnaire indicator instances. CreateView writes the view
 * definition. At run time OnGetData parses the report definition, CreateDataSet and
 * ProcessEvaluationItem run each item's query, and PutValuesToRow turns every result row into a
 * display row with editable cells for comments, answers, free-text answers and custom properties.
 * Edits return through OnMasterPropertyValueChanged and HandleFieldEdit to SaveCell, while exit,
 * edit and Save actions persist the whole grid through Save. SetDSColor marks conditional target
 * rows, and the refresh methods clear or drop the ones that are no longer relevant. EnableButtons
 * must run before rows are built, because its flags decide which cells become editable.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using MibeNor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using static ITPlanSolution.QuestionnaireEvaluationReportDef;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class CustomQuestionnaireEvaluationReport : CustomReport_ViewHandler, 
        ITranslatableReportTemplate, IQueryOwner
    {
        /// <summary>
        /// Set when saving in OnExitView throws. OnMasterPropertyValueChanged checks it before
        /// anything else: it resets the flag and requests a rescan instead of saving the incoming
        /// edit. OnEnterView resets it when the view is entered again.
        /// </summary>
        private bool bOnExitFailed = false;
        /// <summary>
        /// Parsed from the presentation control's XML on the first OnGetData only, then reused for
        /// every later call on this instance. RowsLimit, the freeze counts, ComputeScores,
        /// ComputeAllScores, ReadOnly and GroupByQuestionSet therefore all come from that first
        /// read. EnableButtons and CreateDataSet rely on it being set.
        /// </summary>
        protected QuestionnaireEvaluationReportDef reportDef;
        /// <summary>
        /// The dataset last handed to the presentation control. Save, Copy, the Compute actions and
        /// ComputeIndicators work on its rows and selection. During OnGetData it still holds the
        /// previous build, because UpdateChangedRows compares the fresh dataset with it before it
        /// is replaced.
        /// </summary>
        protected AlfaDataSet dataSet;
        /// <summary>
        /// Counters that OnGetData resets and PutValuesToRow raises: one per display row, and one
        /// per answer, comment or free-text input cell. After the build, OnGetData compares them
        /// with maxInputCells and maxRows.
        /// </summary>
        protected int iCreatedInputCells;
        protected int iCreatedRows;
        /// <summary>
        /// A value of -1 turns the matching size check in OnGetData off. maxRows is copied from
        /// reportDef.RowsLimit on every OnGetData, so a definition with RowsLimit -1 allows any
        /// number of rows.
        /// </summary>
        protected int maxInputCells = -1;
        protected int maxRows = -1;
        /// <summary>
        /// Both stay -1 until OnGetData copies them from the report definition. The questionnaire
        /// count becomes the grid's FixedColCount only when it is greater than zero. The
        /// multi-editor count is handed to the multi-edit view through the Globals entry
        /// QUESI_NumberOfFreezeHeaderColumns.
        /// </summary>
        protected int numberOfFreezeHeaderColumnsMultiEditor = -1;
        protected int numberOfFreezeHeaderColumnsQuestionnaire = -1;
        /// <summary>
        /// Computed in EnableButtons as bReadOnly, or a read-only wizard step, or not being inside
        /// a wizard. Example: an editable definition shown outside a wizard gives false || false ||
        /// true = true, so rows get read-only cells. The same definition in an editable wizard step
        /// gives false, and inline cells are created.
        /// </summary>
        protected bool bRenderReadOnly;
        /// <summary>
        /// Starts true and is replaced by reportDef.ReadOnly when the definition is parsed. While
        /// it is true, Save, SaveCell, the compute methods and UpdateChangedRows return without
        /// writing, and EnableButtons hides the editing and action buttons.
        /// </summary>
        protected bool bReadOnly = true;
        /// <summary>
        /// Set by EnableButtons when the view's parent is an AlfaWizard. In a wizard no row
        /// categories are added, not-relevant indicators are not filtered out, link filters are not
        /// created and scores are not computed.
        /// </summary>
        protected bool bWizard;
        /// <summary>
        /// ProcessEvaluationItem appends the names of query columns that already existed in the
        /// display dataset. PutValuesToRow consults this list together with addedColumns and fills
        /// such columns from the query result rather than from the instance. Entries accumulate
        /// across calls and are never removed.
        /// </summary>
        List<string> replacedColumns = new List<string>();
        List<string> addedColumns = new List<string>();
        /// <summary>
        /// Maps each target-question indicator reference whose source indicator is not completed to
        /// false. SetDSColor clears and refills it on every call, and OnBeforeEdit hands the same
        /// table to the copy-answer editor through Globals.
        /// </summary>
        private Hashtable nonEditableTargetRefs = new Hashtable();

        /// <summary>
        /// Looked up by name at the start of each OnGetData run. Copy,
        /// ConsolidateCustomPropReferenceChanges, PutValuesToRow and SaveCell read properties from
        /// it, so they expect OnGetData to have run at least once.
        /// </summary>
        private AlfaClass QI_Class;

        /// <summary>
        /// Translation state recomputed in each OnGetData. Each property flag requires instance
        /// translation on the QuestionaryIndicator class plus a translatable AnswerText or Comment
        /// property. bIsTranslationCulture also requires a data culture other than the invariant
        /// and the default base culture; when it is true, comment and free-text edits are stored as
        /// translations of the data culture.
        /// </summary>
        bool bFreeAnswerTranslatable;
        bool bCommentTranslatable;
        bool bIsTranslationCulture = false;
        /// <summary>
        /// Name value given to the placeholder row that stands for no selected answer in an answer
        /// choice list. PutValuesToRow also searches the range for a row with this name and an
        /// empty reference.
        /// </summary>
        string NONE = "";
        /// <summary>
        /// Current row order, read by SortDs when it composes sort keys. The sort actions change it
        /// and store its name in the view context under SortBy, and ProcessEvaluationItem reads it
        /// back from there on every build.
        /// </summary>
        QuestionnaireIndicatorManager.CustomEvReportSortType sortedBy = QuestionnaireIndicatorManager.CustomEvReportSortType.QuestionSet_Object_Question;
        /// <summary>
        /// Caches keyed by reference that hold already padded pieces of the sort key built by
        /// SortDs. They are filled on first lookup and never cleared, so a name or sort number read
        /// once is reused for the lifetime of this handler instance.
        /// </summary>
        Hashtable hashQuestionSetSortNumberNum = new Hashtable();
        Hashtable hashQuestionaryName = new Hashtable();
        Hashtable hashObjectName = new Hashtable();
        Hashtable hashQuestionSortNumber = new Hashtable();

        /// <summary>
        /// Per-question cache filled by GetEditableQuestionProps.
        /// </summary>
        private Hashtable editableQProps = new Hashtable();
        /// <summary>
        /// The dataset produced by the last CreateDataSet call.
        /// ConsolidateCustomPropReferenceChanges reads its changed cells at the start of the next
        /// build, before it is replaced.
        /// </summary>
        AlfaDataSet ReportDataSet;
        /// <summary>
        /// Returns the editable custom property names configured for a question, asking
        /// QuestionnaireIndicatorManager only on the first request per question reference. A null
        /// answer is stored as an empty list. Callers can therefore call Find or Contains on the
        /// result without a null check, and the manager is not asked again for that question.
        /// </summary>
        public List<string> GetEditableQuestionProps(AlfaReference aRef)
        {
            List<string> editableProps = (List<string>)editableQProps[aRef];
            if (editableProps == null)
            {
                editableProps = QuestionnaireIndicatorManager.QI_EditableCustomProperties.GetQuestionCustomProps(aRef, Cntx.ModelSource);
                if (editableProps == null)
                {
                    editableProps = new List<string>();
                }
                editableQProps[aRef] = editableProps;
            }

            return editableProps;
        }

        public CustomQuestionnaireEvaluationReport()
        {
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal in the where
        /// clauses built below; null becomes an empty string. Example: a'b becomes a''b.
        /// </summary>
        private static string SqlText(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Returns the first control anywhere in the view's control tree whose Type is Presentation
        /// and SubType is DataSet; the Evaluation control written by CreateView matches this.
        /// Returns null when the view is null or no such control exists, and GetTranslatableStrings
        /// and ScanForQueries stop early in that case.
        /// </summary>
        private static AlfaControlDef GetGraphicControlDef(AlfaViewDef aViewDef)
        { 
            if (aViewDef == null) 
                return null; 

            return aViewDef.TraverseControlDefs().FirstOrDefault(c => c.Type == "Presentation" && c.SubType == "DataSet"); 
        }

        /// <summary>
        /// Collects translatable strings from the Query and ItemsQuery of every report item, nested
        /// ones included. Without the presentation control or its XML, an empty array is returned.
        /// An exception while scanning is only logged, and the strings gathered so far are
        /// returned.
        /// </summary>
        public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
        {
            AlfaStrArray translatableStrings = new AlfaStrArray();
            AlfaControlDef defGraphicValue = GetGraphicControlDef(aReport.ViewDef); 
            if (defGraphicValue == null)
            { 
                return translatableStrings; 
            }
            if (defGraphicValue.XmlDef.IsEmptyOrNull())
            {
                return translatableStrings;
            }

            // ReadXml sits outside the try block, so an error while parsing the definition reaches
            // the caller instead of being logged.
            QuestionnaireEvaluationReportDef report_def = new QuestionnaireEvaluationReportDef();
            report_def.ReadXml(defGraphicValue.XmlDef);
            try
            {
                List<QuestionnaireEvaluationReportItem> wklist =
                    new List<QuestionnaireEvaluationReportItem>();
                // Only top-level items are copied here; children are appended to the same list
                // while it is walked below.
                for (int i = 0; i < report_def.Items.Count; i++)
                {
                    wklist.Add((QuestionnaireEvaluationReportItem)
                        report_def.Items[i]);
                }
                // We search for all queries in all items
                for (int w = 0; w < wklist.Count; w++)
                {
                    QuestionnaireEvaluationReportItem anItem = wklist[w];

                    AlfaTranslationScanner.ScanReportQuery(anItem.Query.Trim(),
                        translatableStrings, Cntx.ModelSource);
                    AlfaTranslationScanner.ScanReportQuery(anItem.ItemsQuery.Trim(),
                        translatableStrings, Cntx.ModelSource);

                    // Appending children to wklist while the outer loop runs by index makes the
                    // loop reach them later, because wklist.Count is read again on each pass. This
                    // visits the item tree breadth first without recursion: with two top items
                    // each holding one child, the order is top1, top2, child1, child2.
                    for (int i = 0; i < anItem.Items.Count; i++)
                    {
                        wklist.Add((QuestionnaireEvaluationReportItem)
                            anItem.Items[i]);
                    }

                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Server, ex.Message, ex);
            }
            return translatableStrings;
        }

        /// <summary>
        /// Registers the ItemsQuery of every report item with the query info object, each under the
        /// item's name. The local function recurses into child items depth first. The Query
        /// property is not registered here.
        /// </summary>
        public void ScanForQueries(QueryInfoObject aQueryInfoObj)
        {
            void ProcessItem(QuestionnaireEvaluationReportItem anItem)
            {
                aQueryInfoObj.AddQuery(anItem.ItemsQuery, anItem.Name);
                foreach (QuestionnaireEvaluationReportItem aChildItem in anItem.Items.OfType<QuestionnaireEvaluationReportItem>())
                {
                    ProcessItem(aChildItem);
                }
            }

            // Only reports carry the view definition that holds the presentation control, so any
            // other owner is ignored.
            if (!(aQueryInfoObj.Owner is AlfaReport aReport))
                return;

            AlfaControlDef defGraphicValue = GetGraphicControlDef(aReport.ViewDef);
            if ((defGraphicValue == null) || defGraphicValue.XmlDef.IsEmptyOrNull())
                return;

            QuestionnaireEvaluationReportDef report_def = new QuestionnaireEvaluationReportDef();
            report_def.ReadXml(defGraphicValue.XmlDef);

            // A failure while walking the items is logged and the remaining items are skipped;
            // queries added before the failure stay registered.
            try
            {
                foreach (QuestionnaireEvaluationReportItem anItem in report_def.Items.OfType<QuestionnaireEvaluationReportItem>())
                {
                    ProcessItem(anItem);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Server, ex.Message, ex);
            }
        }

        /// <summary>
        /// Builds the default view definition of a report and stores it on the report both as an
        /// object and as serialized XML. It holds a collapsible parameter panel with an Update
        /// submit button, and a filling panel with the DataSet presentation control whose events
        /// are routed to this class. The presentation object named PO carries the Action menu, the
        /// multi-edit button and the sort menu.
        /// </summary>
        public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
        {
            AlfaViewDef vDef = new AlfaViewDef();
            vDef.ClassName = "CntxCustomQuestEvReport";
            vDef.CanCreateBookmark = true;
            vDef.OwnerTag = aReport;

            vDef.Name = "Report_View";
            vDef.Caption = Tr.TranslateMM(aReport.Caption);
            vDef.SaveContext = true;
            vDef.Type = AlfaViewDef.Types.GraphicView;
            vDef.DesignType = AlfaViewDef.DesignTypes.Undefined;
            vDef.Accessibility = AlfaAccessibility.Read;

            // AssemblyName and AssemblyClass make the platform use this class as the view handler.
            // The method entries added next name the OnEnterView and OnExitView handlers, matching
            // the AlfaMethod attributes below.
            vDef.AssemblyName = "ITPlan";
            vDef.AssemblyClass = "ITPlanSolution.CustomQuestionnaireEvaluationReport";
            AlfaMethod method = new AlfaMethod("OnEnterView", "OnEnterView");
            vDef.Methods.Add(method);
            method = new AlfaMethod("OnExitView", "OnExitView");
            vDef.Methods.Add(method);

            AlfaControlDef panel = new AlfaControlDef();
            panel.Name = "ParametersPanel";
            panel.Collapsable = true;
            panel.Type = "Panel";
            panel.Dock = "Top";
            panel.Height = 87;
            panel.TabIndex = 0;
            vDef.Controls.Add(panel);

            AlfaControlDef button = new AlfaControlDef();
            button.Name = "SubmitButton";
            button.Type = "Button";
            button.DefaultButton = true;
            button.Height = 20;
            button.Width = 100;
            button.Caption = "Update";
            button.Submit = true;
            button.Left = 300;
            button.Top = 20;
            button.TabIndex = 0;
            button.Methods.Add(new AlfaMethod("OnClickSubmit", "OnButtonClick"));
            panel.Controls.Add(button);

            AlfaControlDef pgPanel = new AlfaControlDef();
            pgPanel.Name = "DataSetPanel";
            pgPanel.Collapsable = false;
            pgPanel.Type = "Panel";
            pgPanel.Dock = "Fill";
            pgPanel.Height = 718;
            pgPanel.TabIndex = 1;
            vDef.Controls.Add(pgPanel);

            AlfaControlDef gControl = new AlfaControlDef();
            gControl.Name = "Evaluation";
            gControl.Type = "Presentation";
            gControl.SubType = "DataSet";
            gControl.Dock = "Fill";
            gControl.InlineEdit = true;
            gControl.RefreshOnSubmit = true;
            // Source PO ties the control to the presentation definition of that name built below;
            // renaming one requires renaming the other.
            gControl.Source = "PO";
            gControl.TabIndex = 1;
            // These four entries connect the control's events to the handler names in the
            // AlfaMethod attributes of OnGetData, OnExecuteAction, OnBeforeEdit and
            // OnMasterPropertyValueChanged.
            method = new AlfaMethod("OnGetData", "OnGetPresentationData");
            gControl.Methods.Add(method);
            method = new AlfaMethod("OnExecuteAction", "OnExecuteAction");
            gControl.Methods.Add(method);
            method = new AlfaMethod("OnBeforeEdit", "OnBeforeEdit");
            gControl.Methods.Add(method);
            method = new AlfaMethod("OnMasterPropertyValueChanged", "OnMasterPropertyValueChanged");
            gControl.Methods.Add(method);

            pgPanel.Controls.Add(gControl);

            // A new definition is serialized into the control's XML. With ComputeAllScores false,
            // EnableButtons keeps the ComputeAll button hidden until the definition is changed.
            QuestionnaireEvaluationReportDef reportDef = new QuestionnaireEvaluationReportDef();
            reportDef.ComputeAllScores = false;
            gControl.XmlDef = reportDef.WriteXmlContent();

            AlfaPresentationDef poDef = new AlfaPresentationDef();
            poDef.AllowWizardOverload = false;
            poDef.Name = "PO";
            poDef.HasToolBar = true;
            poDef.HasEditButton = true;
            poDef.HasNavigateButton = true;

            // Parent menu for the action entries; OnExecuteAction and OnBeforeEdit switch on the
            // child button names. EnableButtons hides the menu when the report is read-only or
            // shown in a wizard.
            AlfaButton btns = new AlfaButton();
            btns.Name = "&Action";
            btns.Caption = "Action";
            btns.Operation = QuanoLix.ButtonOperation.Custom;
            btns.DisableInShowMode = true;
            btns.Picture = "Action";
            poDef.Buttons.Add(btns);

            // ApplyToCategory CanCopyFrom limits this action to rows carrying that category.
            // PutValuesToRow gives it to completed rows outside a wizard. SetDSColor removes it
            // from target rows whose own indicator or source indicator is not completed.
            AlfaButton btn = btns.CreateChildButton();
            btn.Name = "CopyAnswerToOtherObjects";
            btn.Caption = "Copy Answer to Other Objects";
            btn.Operation = QuanoLix.ButtonOperation.Action;
            btn.Type = AlfaButtonType.Action;
            btn.RescanAfterExecution = true;
            btn.ViewMode = QuanoLix.AppViewMode.Edit;
            btn.ApplyTo = "SingleSelection";
            btn.ApplyToClass = "QuestionaryIndicator";
            btn.MultiSelect = true;
            btn.DisableInShowMode = true;
            btn.Transaction = true;
            btn.ApplyToCategory = "CanCopyFrom";

            // ComputeAll applies to System, so it needs no selection. It recomputes every row
            // through ComputeIndicators after a confirmation.
            AlfaButton parentBtn = btns.CreateChildButton();
            parentBtn.Name = "ComputeAll";
            parentBtn.Caption = "Compute Scores for All Objects in the Report";
            parentBtn.Hint = "Compute Scores for All Objects in the Report";
            parentBtn.Operation = QuanoLix.ButtonOperation.Action;
            parentBtn.ApplyTo = "System";
            parentBtn.DisableInShowMode = true;
            parentBtn.ConfirmMessage = SolTr.Translate("The computation of indicators can take some time. Would you like to perform the computation?");
            parentBtn.Transaction = true;


            // Compute handles only the first selected row; OnExecuteAction reads the selection
            // from the stored dataset.
            parentBtn = btns.CreateChildButton();
            parentBtn.Name = "Compute";
            parentBtn.Caption = "Compute Scores for Selection";
            parentBtn.Hint = "Compute Scores for Selection";
            parentBtn.Operation = QuanoLix.ButtonOperation.Action;
            parentBtn.ApplyTo = "SingleSelection";
            parentBtn.DisableInShowMode = true;
            parentBtn.ConfirmMessage = SolTr.Translate("Would you like to compute the selected object?");
            parentBtn.Transaction = true;

            // Opens the QUESI_MultiEditor view for the selected indicators. Before that view
            // opens, OnBeforeEdit saves pending edits and puts the selection and column list into
            // Globals.
            btn = new AlfaButton();
            btn.Name = "MultiEditSelection";
            btn.Caption = "Edit Selected Indicators";
            btn.Operation = QuanoLix.ButtonOperation.Edit;
            btn.DisableInShowMode = true;
            btn.Picture = "MultiEdit";
            btn.Type = AlfaButtonType.Action;
            btn.RescanAfterExecution = true;
            btn.Transaction = true;
            btn.ApplyTo = "Selection";
            btn.ApplyToClass = "QuestionaryIndicator";
            btn.MultiSelect = true;
            btn.View = "QUESI_MultiEditor";
            btn.ViewMode = QuanoLix.AppViewMode.Edit;
            poDef.Buttons.Add(btn);
            // Sort
            btn = new AlfaButton();
            btn.Name = "SortOptions";
            btn.Caption = "Sort Options";
            btn.Operation = QuanoLix.ButtonOperation.Custom;
            btn.DisableInShowMode = false;
            btn.Picture = "SortOrderMoveUp";
            poDef.Buttons.Add(btn);

            // Parent button Sort Options with operation Custom; its sub buttons are:
            parentBtn = btn.CreateChildButton();
            // Both sort entries run without a transaction, because OnExecuteAction only changes
            // sortedBy and the view context for them. They request a rescan, so the data is
            // rebuilt in the new order.
            parentBtn.Name = "SortBy_QS_O_Q";
            parentBtn.Caption = "Sort By Question Set, Object and Question";
            parentBtn.Operation = QuanoLix.ButtonOperation.Action;
            parentBtn.ApplyTo = "System";
            parentBtn.DisableInShowMode = false;
            parentBtn.Transaction = false;
            parentBtn.RescanAfterExecution = true;

            parentBtn = btn.CreateChildButton();
            parentBtn.Name = "SortBy_QS_Q_O";
            parentBtn.Caption = "Sort By Question Set, Question and Object";
            parentBtn.Operation = QuanoLix.ButtonOperation.Action;
            parentBtn.ApplyTo = "System";
            parentBtn.DisableInShowMode = false;
            parentBtn.Transaction = false;
            parentBtn.RescanAfterExecution = true;

            // Artifact rows can be navigated but not edited. QuestionaryIndicator rows can be
            // edited and navigated. Neither can be deleted or detached.
            AlfaPresentationItemDef itm = new AlfaPresentationItemDef();
            itm.ClassName = "Artifact";
            itm.CanDelete = false;
            itm.CanDetach = false;
            itm.CanEdit = false;
            itm.CanNavigate = true;
            itm.CanShow = false;
            poDef.Items.Add(itm);
            itm = new AlfaPresentationItemDef();
            itm.ClassName = "QuestionaryIndicator";
            itm.CanDelete = false;
            itm.CanDetach = false;
            itm.CanEdit = true;
            itm.CanNavigate = true;
            itm.CanShow = false;
            poDef.Items.Add(itm);

            vDef.PresentationObjects.Add(poDef);

            // A publication control is inserted only for reports that have publication
            // definitions.
            if (aReport.PublicationDefs.Count > 0)
            {
                aReport.InsertPublicationControl(vDef, gControl);
            }

            // The object is stored as ViewDef and the serialized form as View.
            // GetTranslatableStrings and ScanForQueries later read the control XML back from
            // ViewDef.
            aReport.ViewDef = vDef;
            aReport.View = vDef.WriteXml();
        }
        /// <summary>
        /// Clears a save failure left from a previous visit, so that edits submitted in this visit
        /// are processed again.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
            bOnExitFailed = false;
        }

        /// <summary>
        /// Saves pending grid edits when the view is left. A failure is placed in the view's error
        /// state and raises bOnExitFailed, which makes the next master value change trigger a
        /// rescan instead of saving.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
                this.Save(this.dataSet);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
                bOnExitFailed = true;
            }
        }

        /// <summary>
        /// Builds the data shown by the presentation control. In order, it refreshes translation
        /// flags, resets the counters, finds the base object, parses the report definition once,
        /// sets button state, builds the dataset and checks size limits. Any exception is shown in
        /// the caption bar instead of propagating, and the control is then left without a dataset.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // When bExecute is false the method returns before anything is reset, so the
                // object keeps whatever dataset it already had.
                if (!bExecute) { return; }

                #region Translation

                QI_Class = Cntx.ModelSource.FindClassByName("QuestionaryIndicator");

                bFreeAnswerTranslatable = QI_Class.EnableInstanceTranslation
                    && QI_Class.GlobalProperties.Find("AnswerText").Translatable;

                bCommentTranslatable = QI_Class.EnableInstanceTranslation
                    && QI_Class.GlobalProperties.Find("Comment").Translatable;

                // Example: with a translatable Comment, a data culture of German and a default
                // base culture of English, this is true, so comment edits become German
                // translations. With the data culture equal to the base culture it is false, and
                // plain values are written.
                bIsTranslationCulture = (bFreeAnswerTranslatable || bCommentTranslatable)
                    && Cntx.ModelSource.DataCulture != AlfaMultiCultureManager.Invariant
                    && Cntx.ModelSource.DataCulture != Cntx.ModelSource.MultiCultureManager.DefaultCulture.BaseCulture;

                #endregion

                iCreatedInputCells = 0;
                iCreatedRows = 0;
                // Cleared before building, so that an exception below leaves the control without
                // stale rows; the error then appears in the caption bar.
                anObject.DataSet = null;

                // Inline editing is switched on unless the control definition itself is read-only.
                if (anObject.Control != null && !anObject.Control.ControlDef.ReadOnly)
                {
                    anObject.Control.ControlDef.InlineEdit = true;
                }
                // The base object comes from the view's base artifact selector. A non-empty master
                // reference takes its place when the control shows detail data of a master.
                AlfaReference baseRef = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
                AlfaReference aMasterRef = anObject.MasterReference;
                if (!aMasterRef.IsEmpty)
                {
                    baseRef = aMasterRef;
                }

                // A report restricted to a class needs a base object; without one, nothing is
                // built and the control stays empty.
                if (!string.IsNullOrEmpty(((AlfaReport)anObject.View.ViewDef.OwnerTag).ApplyToClass))
                {
                    if (baseRef.IsEmpty)
                        return;
                }

                // The definition is parsed only on the first call for this instance, and bReadOnly
                // is taken from it only here.
                if (reportDef == null)
                {
                    this.reportDef = new QuestionnaireEvaluationReportDef(Cntx);
                    reportDef.ReadXml(anObject.Control.XmlDef);

                    bReadOnly = reportDef.ReadOnly;
                }

                maxRows = reportDef.RowsLimit;

                numberOfFreezeHeaderColumnsMultiEditor = reportDef.NumberOfFreezeHeaderColumnsMultiEditor;
                numberOfFreezeHeaderColumnsQuestionnaire = reportDef.NumberOfFreezeHeaderColumnsQuestionnaire;

                // EnableButtons must run before CreateDataSet, because it sets bWizard and
                // bRenderReadOnly, which decide in PutValuesToRow which cells become editable.
                this.EnableButtons(anObject);

                AlfaDataSet ds = CreateDataSet(anObject, baseRef);

                // Limits apply only to editable reports. Example: with RowsLimit 500 and 600
                // display rows built, the second check throws, the built dataset is dropped and
                // the message appears in the caption bar.
                if (!bReadOnly)
                {
                    if (maxInputCells != -1 && iCreatedInputCells > maxInputCells)
                    {
                        throw new AlfaSolutionException(string.Format(SolTr.Translate("The dataset is too large. The maximum number of input controls may be {0}. Refine your search."), maxInputCells));
                    }

                    if (maxRows != -1 && iCreatedRows > maxRows)
                    {
                        throw new AlfaSolutionException(string.Format(SolTr.Translate("The dataset is too large. The maximum number of rows may be {0}. Refine your search."), maxRows));
                    }
                }

                // Runs before dataSet is overwritten, so it can compare the new rows with the
                // previous build.
                this.UpdateChangedRows(ds);

                anObject.DataSet = ds;
                dataSet = anObject.DataSet;
            }
            catch (Exception e)
            {
                anObject.CaptionBarException = e;
            }
        }
        /// <summary>
        /// Saves pending edits, then prepares the editor opened for the action by putting the data
        /// it needs into the presentation object's Globals. Edit handles one QuestionaryIndicator
        /// row, while MultiEditSelection and CopyAnswerToOtherObjects work on the selection. Any
        /// error, including one rethrown by Save, ends in the error state and stops the
        /// preparation.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                this.Save(this.dataSet);
                // For Edit only the first selected row is used, and only a QuestionaryIndicator
                // row prepares the editor; other rows return without setting Globals.
                if (anInfo.Name.Equals("Edit"))
                {
                    if (anObject.DataSet == null)
                    {
                        return;
                    }

                    AlfaIntArray selectedIndex = anObject.DataSet.SelectedIndexes;
                    if (selectedIndex.Count == 0)
                    {
                        return;
                    }
                    int selectedRow = selectedIndex[0];

                    AlfaReference aRef = anObject.DataSet[selectedRow].Reference;
                    AlfaClass aClass = this.Cntx.FindClassById(aRef.ClassId);
                    if (aClass == null || !aClass.Name.Equals("QuestionaryIndicator"))
                    {
                        return;
                    }

                    // DirectUpdate, an empty Aspect and the original column list are passed on to
                    // the single-indicator editor.
                    anObject.Globals["DirectUpdate"] = true;
                    anObject.Globals["Aspect"] = AlfaReference.Empty;
                    anObject.Globals["QUESI_Editor_OriDatasetColumns"] = anObject.DataSet.Columns;
                }
                else if (anInfo.Name == "MultiEditSelection")
                {
                    if (anObject.DataSet == null)
                    {
                        return;
                    }

                    // An empty selection throws, which lands in the error state, so the
                    // multi-editor gets no data.
                    AlfaRefArray selection = anObject.GetSelection();
                    if (selection.Count == 0)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("No entries have been selected."));
                    }
                    anObject.Globals["QUESI_MultiEditor_Refs"] = selection;
                    anObject.Globals["QUESI_NumberOfFreezeHeaderColumns"] = this.numberOfFreezeHeaderColumnsMultiEditor;
                    anObject.Globals["QUESI_MultiEditor_OriDatasetColumns"] = anObject.DataSet.Columns;
                    // The multi-editor works on a temporary indicator instance; the real targets
                    // are the references stored in QUESI_MultiEditor_Refs.
                    anInfo.Instance = this.Cntx.CreateTmpInstance("QuestionaryIndicator");
                    anInfo.View = "QUESI_MultiEditor";
                }
                else if (anInfo.Name == "CopyAnswerToOtherObjects")
                {
                    if (anObject.DataSet == null)
                    {
                        return;
                    }
                    AlfaRefArray selection = anObject.GetSelection();
                    if (selection.Count == 0)
                    {
                        throw new AlfaSolutionException(SolTr.Translate("No entries have been selected."));
                    }
                    // The copy editor receives all row references of the grid, the first selected
                    // row as the source, and the non-editable targets from the last SetDSColor
                    // run.
                    anObject.Globals["QUESI_CopyAnswerTo_DSRefs"] = anObject.DataSet.GetRowsReferences();
                    anObject.Globals["QUESI_CopyAnswerTo_FromRef"] = selection[0];
                    anObject.Globals["QUESI_CopyAnswerTo_NonEditableTargetRefs"] = nonEditableTargetRefs;
                    anInfo.Instance = this.Cntx.CreateTmpInstance("QuestionaryIndicator");
                    anInfo.View = "QUESI_CopyToSelection_Editor";
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        /// <summary>
        /// Dispatches menu actions by name; names not listed are ignored. Each sort case disables
        /// its own menu entry and enables the other one. It then stores the order in the view
        /// context under SortBy, so ProcessEvaluationItem picks it up on the rebuild.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject,
            AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "SortBy_QS_O_Q":
                        sortedBy = QuestionnaireIndicatorManager.CustomEvReportSortType.QuestionSet_Object_Question;

                        AlfaButton sortOptionsSortButton = anObject.Buttons.FindByName("SortOptions");
                        if (sortOptionsSortButton != null)
                        {
                            AlfaButton sortButton = sortOptionsSortButton.MenuItems.FindByName(anInfo.Name);
                            if (sortButton != null)
                            {
                                sortButton.Enabled = false;
                            }

                            sortButton = sortOptionsSortButton.MenuItems.FindByName("SortBy_QS_Q_O");
                            if (sortButton != null)
                            {
                                sortButton.Enabled = true;
                            }
                        }
                        anObject.View.PutCntxValue("SortBy", new AlfaStrValue(sortedBy.ToString()));
                        break;
                    case "SortBy_QS_Q_O":
                        sortedBy = QuestionnaireIndicatorManager.CustomEvReportSortType.QuestionSet_Question_Object;
                        sortOptionsSortButton = anObject.Buttons.FindByName("SortOptions");
                        if (sortOptionsSortButton != null)
                        {
                            AlfaButton sortButton = sortOptionsSortButton.MenuItems.FindByName(anInfo.Name);
                            if (sortButton != null)
                            {
                                sortButton.Enabled = false;
                            }

                            sortButton = sortOptionsSortButton.MenuItems.FindByName("SortBy_QS_O_Q");
                            if (sortButton != null)
                            {
                                sortButton.Enabled = true;
                            }
                        }
                        anObject.View.PutCntxValue("SortBy", new AlfaStrValue(sortedBy.ToString()));
                        break;
                    // A message and a rescan follow only when Save returns true; when read-only or
                    // without a dataset, nothing is reported.
                    case "Save":
                        {
                            if (this.Save(this.dataSet))
                            {
                                anInfo.Message = SolTr.Translate("The data has been saved.");
                                anInfo.NextOperation = ButtonOperation.Operation_Rescan;
                            }
                        }
                        break;
                    case "Compute":
                        {
                            // Only the first selected row is computed, and with no selection
                            // nothing is computed. The same message and rescan follow either way.
                            int index = -1;
                            if (dataSet.SelectedIndexes.Count > 0)
                            {
                                index = dataSet.SelectedIndexes[0];
                            }

                            if (index > -1)
                            {
                                ComputeIndicators(index);
                            }

                            anInfo.Message = SolTr.Translate("Scores have been computed.");
                            anInfo.NextOperation = ButtonOperation.Operation_Rescan;
                        }
                        break;
                    case "ComputeAll":
                        {
                            // ComputeIndicators returns without work when the report is read-only
                            // or shown in a wizard.
                            ComputeIndicators();
                            anInfo.Message = SolTr.Translate("Scores have been computed.");
                            anInfo.NextOperation = ButtonOperation.Operation_Rescan;
                        }
                        break;
                    case "CopyAnswerToOtherObjects":
                        {

                            // Same preparation as in OnBeforeEdit, except that the action itself
                            // opens the copy editor by setting NextOperation to Edit.
                            AlfaRefArray selection = anObject.GetSelection();
                            if (selection.Count == 0)
                            {
                                throw new AlfaSolutionException(SolTr.Translate("No entries have been selected."));
                            }
                            anObject.Globals["QUESI_CopyAnswerTo_DSRefs"] = dataSet.GetRowsReferences();
                            anObject.Globals["QUESI_CopyAnswerTo_FromRef"] = selection[0];
                            anInfo.ClassName = "QuestionaryIndicator";
                            anInfo.Instance = this.Cntx.CreateTmpInstance("QuestionaryIndicator");
                            anInfo.View = "QUESI_CopyToSelection_Editor";
                            anInfo.NextOperation = ButtonOperation.Edit;
                        }
                        break;
                    case "Copy":
                        {
                            string msg = SolTr.Translate("Selected answer has been copied.");
                            // Copy returns false when no other row shares the source question,
                            // which selects the second message.
                            if (!Copy(anInfo))
                            {
                                msg = SolTr.Translate("No questionnaire indicators to copy the selected answer to.");
                            }
                            anInfo.Message = msg;
                            anInfo.NextOperation = ButtonOperation.Operation_Rescan;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
        /// <summary>
        /// Copies the answer fields and simple custom properties from the first selected indicator
        /// to every other indicator in the dataset that has the same question. Returns true if at
        /// least one target received them; errors are logged and rethrown.
        /// </summary>
        private bool Copy(AlfaActionInfo anInfo)
        {
            bool result = false;

            // Without a built dataset there is nothing to copy to.
            if (dataSet == null)
                return result;

            // The source is the first entry of the dataset's Selection; only a
            // QuestionaryIndicator source is copied from.
            AlfaReference refSource = dataSet.Selection[0];
            AlfaInstance instSource = this.Cntx.ModelSource.GetInstance(refSource);

            int iClaId = this.Cntx.GetClassId("QuestionaryIndicator");

            if (refSource.ClassId != iClaId)
                return result;
            try
            {
                AlfaInstArray destinations = new AlfaInstArray();
                // Another row is a target when it holds an instance of the same class and its
                // Question reference has the same string form as the source's. Rows with empty
                // references and the source row itself are skipped.
                for (int i = 0; i < dataSet.Count; i++)
                {
                    AlfaDataSetRow row = dataSet[i];
                    if (!AlfaReference.IsNullOrEmpty(row.Reference)
                        && row.Reference != refSource)
                    {
                        AlfaInstance instTmp = this.Cntx.GetInstance(row.Reference);

                        if (instTmp != null && instTmp.ClassId == instSource.ClassId
                                  && Cntx.GetRefValue(instSource, "Question").ToString() == Cntx.GetRefValue(instTmp, "Question").ToString())
                        {
                            // Five answer fields are always copied. The source question's editable
                            // custom properties are added only when they are simple properties of
                            // the indicator class, so reference and other non-simple properties
                            // are left alone.
                            List<string> names = new List<string>();
                            names.Add("IsCompleted");
                            names.Add("Answer");
                            names.Add("Comment");
                            names.Add("DoNotPropagate");
                            names.Add("AnswerText");

                            List<string> customEditableProps = GetEditableQuestionProps(Cntx.GetRefValue(instSource, "Question"));
                            if (customEditableProps != null)
                            {
                                foreach (string prop in customEditableProps)
                                {
                                    AlfaProperty p = QI_Class.GetProperty(prop);
                                    if (p != null
                                        && p.IsSimple())
                                    {
                                        names.Add(prop);
                                    }
                                }
                            }

                            // Joins the names with commas and cuts the trailing one. The list
                            // always holds at least the five fixed names, so it is never empty
                            // here. Example: IsCompleted,Answer,Comment,DoNotPropagate,AnswerText.
                            string propNames = "";
                            foreach (string s in names)
                            {
                                propNames += s + ",";
                            }
                            propNames = propNames.Substring(0, propNames.Length - 1);

                            // The comma list names the properties handed to CopyInstance; each
                            // target is collected after its copy.
                            this.Cntx.ModelSource.CopyInstance(instSource, instTmp, propNames);
                            destinations.Add(instTmp);
                        }
                    }
                }

                // True as soon as one target received the values.
                if (destinations.Count > 0)
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // The failure is logged and rethrown, so OnExecuteAction puts it into the error
                // state.
                LogHelper.WriteDebug(LogSubjects.Server, ex.Message);
                throw;
            }
            return result;
        }
        /// <summary>
        /// Decides wizard and read-only state and sets which buttons show. Every editing and action
        /// button is hidden when the definition is read-only or the view is in a wizard. Compute
        /// and ComputeAll also need ComputeScores or ComputeAllScores respectively. The flags set
        /// here are read later by the row builders.
        /// </summary>
        protected override void EnableButtons(AlfaPresentationObject anObject)
        {
            bWizard = false;
            bool bReadOnlyStep = false;
            if (anObject.View.Parent != null && anObject.View.Parent is AlfaWizard)
            {
                bWizard = true;
                if (((AlfaWizard)anObject.View.Parent).CurrentStep.IsReadOnly)
                {
                    bReadOnlyStep = true;
                }
            }

            bRenderReadOnly = bReadOnly || bReadOnlyStep || !bWizard;

            // Save is always hidden; saving happens through OnExitView, OnBeforeEdit and per-cell
            // submits.
            AlfaButton btn = anObject.FindButtonByName("Save");
            if (btn != null) { btn.Visible = false; }

            // The entry for the order already in use is disabled, so only the other order can be
            // chosen.
            btn = anObject.FindButtonByName("SortBy_QS_O_Q");
            if (btn != null)
            {
                btn.Enabled = (sortedBy != QuestionnaireIndicatorManager.CustomEvReportSortType.QuestionSet_Object_Question);
            }

            btn = anObject.FindButtonByName("SortBy_QS_Q_O");
            if (btn != null)
            {
                btn.Enabled = (sortedBy != QuestionnaireIndicatorManager.CustomEvReportSortType.QuestionSet_Question_Object);
            }

            // Outside a wizard, Edit applies only to rows with the IsEditable category.
            // PutValuesToRow adds that category, and SetDSColor removes it from target rows whose
            // source indicator is not completed.
            btn = anObject.FindButtonByName("Edit");
            if (btn != null)
            {
                btn.Visible = true;
                if (bReadOnly) { btn.Visible = false; }

                if (bWizard) { btn.Visible = false; }
                else
                {
                    btn.ApplyToCategory = "IsEditable";
                }
            }

            btn = anObject.FindButtonByName("&Action");
            if (btn != null)
            {
                if (bReadOnly) { btn.Visible = false; }

                if (bWizard) { btn.Visible = false; }
            }

            btn = anObject.FindButtonByName("Copy");
            if (btn != null)
            {
                btn.Visible = true;
                if (bReadOnly) { btn.Visible = false; }

                if (bWizard) { btn.Visible = false; }
            }

            btn = anObject.FindButtonByName("CopyAnswerToOtherObjects");
            if (btn != null)
            {
                btn.Visible = true;
                if (bReadOnly) { btn.Visible = false; }

                if (bWizard) { btn.Visible = false; }
            }

            // Compute starts hidden. It is shown only when the definition asks for scores and the
            // view is neither read-only nor in a wizard.
            btn = anObject.FindButtonByName("Compute");
            if (btn != null)
            {
                btn.Visible = false;
                if (reportDef != null && reportDef.ComputeScores)
                {
                    btn.Visible = true;
                }

                if (bReadOnly) { btn.Visible = false; }

                if (bWizard) { btn.Visible = false; }
            }

            btn = anObject.FindButtonByName("ComputeAll");
            if (btn != null)
            {
                btn.Visible = false;
                if (reportDef != null && reportDef.ComputeAllScores)
                {
                    btn.Visible = true;
                }

                if (bReadOnly) { btn.Visible = false; }

                if (bWizard) { btn.Visible = false; }
            }


            // MultiEditSelection is only ever hidden here, never made visible again.
            btn = anObject.FindButtonByName("MultiEditSelection");
            if (btn != null)
            {
                if (bReadOnly) { btn.Visible = false; }

                if (bWizard) { btn.Visible = false; }
            }
        }
        /// <summary>
        /// Before a new build, writes changed reference values of editable custom properties from
        /// the previous build back to their indicators. Does nothing when rendering read-only or
        /// when the previous dataset has no changes. For each changed QuestionaryIndicator row,
        /// changed cells in columns named QuestionaryIndicator plus an editable property of the
        /// row's question are examined. Only reference properties holding an AlfaRefImageValue are
        /// written.
        /// </summary>
        private void ConsolidateCustomPropReferenceChanges()
        {
            if (bRenderReadOnly)
            {
                return;
            }

            if (ReportDataSet == null || !ReportDataSet.Changed)
                return;

            for (int r = 0; r < ReportDataSet.Rows.Count; r++)
            {
                int row = r;
                if (!AlfaReference.IsNullOrEmpty(ReportDataSet[row].Reference)
                    && ReportDataSet[row].Reference.ClassId == QI_Class.Id
                    && ReportDataSet[row].Changed)
                {
                    var aQuestionRef = Cntx.GetRefValue(ReportDataSet[row].Reference, "Question");

                    for (int col = 0; col < ReportDataSet.Columns.Count; col++)
                    {
                        if (ReportDataSet[row][col].IsChanged())
                        {
                            // The property name is the part after the first dot of the column
                            // name; the Find below limits the work to columns named
                            // QuestionaryIndicator plus an editable property.
                            string propName = ReportDataSet.Columns[col].Split('.')[1];
                            if (GetEditableQuestionProps(aQuestionRef).Find(p => "QuestionaryIndicator." + p == ReportDataSet.Columns[col]) != null)
                            {
                                AlfaProperty p = QI_Class.GetProperty(propName);
                                if (p != null)
                                {

                                    if (p.Type == AlfaValueType.Reference)
                                    {
                                        // A defined value puts its reference and an undefined one
                                        // clears the property. Each cell gets its own transaction,
                                        // which is rolled back when a write throws; the error is
                                        // only logged.
                                        if (ReportDataSet[row][col] is AlfaRefImageValue v)
                                        {
                                            bool operationIsSuccessful = false;
                                            this.Cntx.StartTransaction();
                                            try
                                            {
                                                AlfaInstance inst = 
                                                    this.Cntx.GetInstanceForUpdate(ReportDataSet[row].Reference);

                                                if (v != null && v.Defined())
                                                {
                                                    inst.PutValue(p.Name, 
                                                        v.Datum.Reference);
                                                }
                                                else
                                                {
                                                    inst.ClearValue(p.Name, false);
                                                }

                                                operationIsSuccessful = true;
                                            }
                                            catch (Exception ex)
                                            {
                                                LogHelper.WriteDebug(LogSubjects.Server, 
                                                    ex.Message);
                                            }
                                            finally
                                            {
                                                this.Cntx.EndTransaction(operationIsSuccessful);
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new display dataset from the top-level items of the definition; child items are
        /// not processed here. It first writes back reference edits from the previous build, then
        /// sets fixed columns and tree mode and lets ProcessEvaluationItem fill the rows. Finally
        /// it expands all rows, sorts, and keeps the result in ReportDataSet for the next build.
        /// </summary>
        protected AlfaDataSet CreateDataSet(AlfaPresentationDataSet anObject,
            AlfaReference aBaseRef, bool bIsDataForMultiEdit = false)
        {
            bool bGroupByQuestionSet = this.reportDef.GroupByQuestionSet;

            // A failure while writing back earlier edits is only logged, so the new build still
            // proceeds.
            try
            {
                ConsolidateCustomPropReferenceChanges();
            }
            catch (Exception ex)
            {
                LogHelper.WriteDebug(LogSubjects.Server, 
                    "ConsolidateCustomPropReferenceChanges " + ex.Message);
            }

            AlfaDataSet ds = Cntx.CreateDataSet();

            ds.Info = new AlfaDataSetInfo();
            if (this.numberOfFreezeHeaderColumnsQuestionnaire > 0)
            {
                ds.Info.FixedColCount = this.numberOfFreezeHeaderColumnsQuestionnaire;
            }
            // Grouping by question set turns the dataset into a tree keyed by row id.
            ds.IsTree = bGroupByQuestionSet;
            ds.TreeInfoType = DSTreeInfoType.RowId;

            for (int i = 0; i < this.reportDef.Items.Count; i++)
            {
                QuestionnaireEvaluationReportItem anItem = 
                    (QuestionnaireEvaluationReportItem)this.reportDef.Items[i];

                this.ProcessEvaluationItem(anObject, ds, null, anItem, aBaseRef);
            }

            ds.ExpandAllRows();

            // This sort reads names and numbers from the display columns where present, and
            // includes the object and question parts of the key.
            SortDs(ds, true, true);

            ReportDataSet = ds;

            return ds;
        }

        /// <summary>
        /// Orders rows by a composed text key stored in INTERNAL_SortColumn. The key joins the
        /// questionnaire name padded to 300 characters and the question set sort number padded to 8
        /// digits. With bSortAllCols it adds the object text padded to 1000 characters and the
        /// question sort number padded to 4 digits, in the order chosen by sortedBy. Fixed widths
        /// make text comparison behave like field-by-field comparison; longer values are not cut.
        /// </summary>
        private void SortDs(AlfaDataSet ds, bool bCheckDsData = false, bool bSortAllCols = false)
        {
            try
            {
                // The column is added once; rebuilds reuse it and overwrite its values.
                if (!ds.Columns.Contains("INTERNAL_SortColumn"))
                {
                    ds.AddColumn("INTERNAL_SortColumn", AlfaValueType.String, true);
                }
                AlfaClass qiClass = this.Cntx.FindClassByName("QuestionaryIndicator");
                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaReference ref1 = ds[i].Reference;
                    // Only QuestionaryIndicator rows get a key; tree header, question set rows and
                    // other rows keep no value in the column.
                    if (!AlfaReference.IsNullOrEmpty(ref1)
                        && ref1.ClassId == qiClass.Id)
                    {
                        string j1 = "";

                        #region Questionary

                        // With bCheckDsData the name is read from the display column. Otherwise it
                        // is resolved from the indicator's Questionary reference and cached per
                        // questionnaire.
                        if (bCheckDsData && ds.Columns.Contains("Questionary.Name"))
                        {
                            j1 = ds.GetString(i, "Questionary.Name");
                            if (j1.Length < 300)
                            {
                                j1 = j1.PadRight(300, ' ');
                            }
                        }
                        else
                        {
                            AlfaReference af1 = Cntx.GetRefValue(ref1, "Questionary");
                            if (!AlfaReference.IsNullOrEmpty(af1))
                            {
                                j1 = (string)this.hashQuestionaryName[af1];
                                if (string.IsNullOrEmpty(j1))
                                {
                                    j1 = Cntx.GetStrValue(af1, "Name");
                                    if (j1 == null) { j1 = ""; }

                                    if (j1.Length < 300)
                                    {
                                        j1 = j1.PadRight(300, ' ');
                                    }

                                    this.hashQuestionaryName[af1] = j1;
                                }
                            }
                        }

                        #endregion Questionary

                        #region Label

                        AlfaReference exprRef1 = null;

                        string exprRef2 = "";

                        string exprRef3 = "";

                        // Without bSortAllCols, as in the call from ProcessEvaluationItem, the
                        // object and question parts stay empty. Rows there are ordered only by
                        // questionnaire name and question set sort number.
                        if (bSortAllCols)
                        {
                            if (bCheckDsData && ds.Columns.Contains("QuestionaryIndicator.Object"))
                            {
                                exprRef3 = ds.GetString(i, "QuestionaryIndicator.Object");
                                if (exprRef3 == null) { exprRef3 = ""; }

                                if (exprRef3.Length < 1000)
                                {
                                    exprRef3 = exprRef3.PadRight(1000, ' ');
                                }
                            }
                            else
                            {
                                AlfaReference af2 = Cntx.GetRefValue(ref1, "Object");
                                if (!AlfaReference.IsNullOrEmpty(af2))
                                {
                                    exprRef3 = (string)this.hashObjectName[af2];
                                    if (string.IsNullOrEmpty(exprRef3))
                                    {
                                        exprRef3 = QuestionnaireIndicatorManager.GetInstanceRefImage(Cntx, af2, true);

                                        if (exprRef3 == null) { exprRef3 = ""; }

                                        if (exprRef3.Length < 1000)
                                        {
                                            exprRef3 = exprRef3.PadRight(1000, ' ');
                                        }

                                        this.hashObjectName[af2] = exprRef3;
                                    }
                                }
                            }

                            exprRef2 = "";

                            if (bCheckDsData && ds.Columns.Contains("Question.SortNumber"))
                            {
                                exprRef2 = ds.GetString(i, "Question.SortNumber");
                                if (string.IsNullOrEmpty(exprRef2)) { 
                                    exprRef2 = ""; 
                                }
                                // Left padding with zeros makes numbers compare by value: 7 and 12
                                // become 0007 and 0012, so 7 sorts first. An empty sort number
                                // becomes 0000.
                                exprRef2 = exprRef2.PadLeft(4, '0');
                            }
                            else
                            {
                                exprRef1 = Cntx.GetRefValue(ref1, "Question");
                                if (!AlfaReference.IsNullOrEmpty(exprRef1))
                                {
                                    exprRef2 = (string)hashQuestionSortNumber[exprRef1];
                                    if (string.IsNullOrEmpty(exprRef2))
                                    {
                                        exprRef2 = Cntx.GetStrValue(exprRef1, "SortNumber");
                                        if (string.IsNullOrEmpty(exprRef2))
                                        {
                                            exprRef2 = ""; 
                                        }
                                        exprRef2 = exprRef2.PadLeft(4, '0');
                                        hashQuestionSortNumber[exprRef1] = exprRef2;
                                    }
                                }
                            }
                        }
                        #endregion

                        #region QuestionSetSortNumberNum

                        // Default used when no sort number can be found.
                        string intersectionData_Collection = "00000000";
                        if (bCheckDsData && ds.Columns.Contains("QuestionSet.SortNumberNum"))
                        {
                            intersectionData_Collection = ds.GetString(i, "QuestionSet.SortNumberNum");

                            if (string.IsNullOrEmpty(intersectionData_Collection))
                            {
                                intersectionData_Collection = "00000000";
                            }
                        }
                        else
                        {
                            // Resolved through the indicator's QuestionSet and then that
                            // instance's A_REF reference, whose SortNumberNum is used. The result,
                            // including the default, is cached per question set.
                            AlfaReference af3 = Cntx.GetRefValue(ref1, "QuestionSet");
                            if (!AlfaReference.IsNullOrEmpty(af3))
                            {
                                intersectionData_Collection = (string)this.hashQuestionSetSortNumberNum[af3];
                                if (string.IsNullOrEmpty(intersectionData_Collection))
                                {
                                    intersectionData_Collection = "00000000";
                                    AlfaReference af4 =
                                        Cntx.GetRefValue(af3, "A_REF");

                                    if (!AlfaReference.IsNullOrEmpty(af4))
                                    {
                                        intersectionData_Collection = Cntx.GetStrValue(af4, "SortNumberNum");
                                        if (string.IsNullOrEmpty(intersectionData_Collection))
                                        {
                                            intersectionData_Collection = "00000000";
                                        }
                                    }
                                    this.hashQuestionSetSortNumberNum[af3] =
                                        intersectionData_Collection;
                                }
                            }
                        }
                        // Example: 3 becomes 00000003; longer values keep their length.
                        intersectionData_Collection = intersectionData_Collection.PadLeft(8, '0');
                        #endregion

                        #region Sort column

                        string exprRef4 = "";
                        // Questionnaire name and question set number always lead; only the order
                        // of the object and question parts changes. Any other sortedBy value is
                        // treated like QuestionSet_Question_Object.
                        if (this.sortedBy == QuestionnaireIndicatorManager.
                            CustomEvReportSortType.QuestionSet_Object_Question)
                        {
                            exprRef4 = j1 + intersectionData_Collection + exprRef3 + exprRef2;
                        }
                        else if (this.sortedBy == QuestionnaireIndicatorManager.
                            CustomEvReportSortType.QuestionSet_Question_Object)
                        {
                            exprRef4 = j1 + intersectionData_Collection + exprRef2 + exprRef3;
                        }
                        else
                        {
                            exprRef4 = j1 + intersectionData_Collection + exprRef2 + exprRef3;
                        }

                        ds.PutValue(i, "INTERNAL_SortColumn", exprRef4);

                        #endregion
                    }
                }
                ds.SortByColumn("INTERNAL_SortColumn", false);

            }
            catch (Exception ex)
            {
                // Any failure is logged. When it happens before the final sort, the rows keep
                // their previous order.
                LogHelper.WriteDebug(LogSubjects.Server, ex.Message);
            }
        }
        /// <summary>
        /// Runs one item's ItemsQuery against the base object and adds its rows to the display
        /// dataset. It adds columns for the item's show properties and a few fixed helper columns,
        /// copies column settings from the query result, and drops indicators the manager reports
        /// as not relevant. Rows go into a question set tree or flat under aParentRow, and
        /// SetDSColor then marks conditional target rows.
        /// </summary>
        protected void ProcessEvaluationItem(AlfaPresentationDataSet anObject,
            AlfaDataSet ds, AlfaDataSetRow aParentRow,
            QuestionnaireEvaluationReportItem anItem, AlfaReference aBaseRef)
        {
            string query = anItem.ItemsQuery.Trim();
            // An item without ItemsQuery contributes nothing.
            if (string.IsNullOrEmpty(query)) { return; }

            AlfaValue sortedByValue = anObject.View.GetCntxValue("SortBy");
            // sortedBy follows the SortBy value stored by the sort actions. An unparsable value
            // resets it to the default order, while an undefined one leaves it unchanged.
            if (sortedByValue != null && sortedByValue.Defined()
                && !Enum.TryParse((string)sortedByValue.Datum, out sortedBy))
            {
                sortedBy = QuestionnaireIndicatorManager.
                    CustomEvReportSortType.QuestionSet_Object_Question;
            }
            // The query runs with the Report restricted user type and the search manager's
            // automatic wildcard setting.
            CustomReportExecutor exec = new CustomReportExecutor(Cntx.ModelSource,
                AlfaDbRestrictedUserType.Report, GetReport(anObject));

            exec.AutoWildCard = Cntx.ModelSource.SearchManager.AutoWildCard;

            AlfaDataSet setResultsToShow =
                exec.ExecuteQuery(anObject, query, "", aBaseRef, AlfaReference.Empty);

            // An empty result returns before any columns are added.
            if (AlfaDataSet.IsNullOrEmpty(setResultsToShow)) { return; }

            // Uses the default arguments, so the result is ordered only by questionnaire name and
            // question set sort number; CreateDataSet applies the full order later.
            SortDs(setResultsToShow);

            // In tree mode a TreeNode text column holds the captions of the header and question
            // set rows.
            if (ds.IsTree)
            {
                ds.AddColumn("TreeNode", AlfaValueType.String, true);
                ds.TreeInfoType = DSTreeInfoType.RowId;
                ds.Info.TreeLevel = 2;
                ds.Info.CreateColInfo(SolTr.Translate(" "), ds.GetColIndex("TreeNode"));
            }

            //List of available custom properties
            List<AlfaProperty> customProps =
                QuestionnaireIndicatorManager.QI_EditableCustomProperties.
                    GetQuestionaryIndicatorCustomProperties(Cntx.ModelSource);

            // Each show property has the form Class.Property. Answer columns become text because
            // several answers are joined into one cell. A reference becomes a reference column
            // only when it is one of the indicator's editable custom properties; otherwise its
            // image text is shown. String arrays become text, other types are kept, and unknown
            // classes are skipped.
            AlfaStrArray showProperties = anItem.ShowPropertiesList;
            for (int p = 0; p < showProperties.Count; p++)
            {
                string[] nameParts = showProperties[p].Split('.');
                AlfaClass aClass = this.Cntx.FindClassByName(nameParts[0]);
                if (aClass != null)
                {
                    AlfaProperty aProp = aClass.GetProperty(nameParts[1]);
                    if (aClass.Name == "Answer")
                    {
                        ds.AddColumn(showProperties[p],
                            AlfaValueType.Text, false);
                    }
                    else if (aProp.Type == AlfaValueType.Reference)
                    {
                        if (customProps.Contains(aProp))
                        {
                            ds.AddColumn(showProperties[p],
                                AlfaValueType.Reference, false);
                        }
                        else
                        {
                            ds.AddColumn(showProperties[p],
                                AlfaValueType.String, false);
                        }
                    }
                    else if (aProp.Type == AlfaValueType.StringArray)
                    {
                        ds.AddColumn(showProperties[p], 
                            AlfaValueType.Text, false);
                    }
                    else
                    {
                        ds.AddColumn(showProperties[p], aProp.Type, false);
                    }
                    // The header is the class caption plus the property caption, each falling back
                    // to the name when empty.
                    string className =
                        Tr.TranslateMM(aClass.Caption);
                    if (string.IsNullOrEmpty(className))
                    {
                        className = Tr.TranslateMM(aClass.Name);
                    }
                    string propertyName =
                        Cntx.GetPropertyCaption(aClass, aProp, true);
                    if (string.IsNullOrEmpty(propertyName))
                    {
                        propertyName = Tr.TranslateMM(aProp.Name);
                    }

                    AlfaDataSetColInfo colInfo =
                        ds.Info.CreateColInfo(className + " " + propertyName,
                            ds.GetColIndex(showProperties[p]));

                    // Date and time columns display with the current culture's full date-time
                    // pattern.
                    if (aProp.Type == AlfaValueType.DateTime
                          || aProp.Type == AlfaValueType.Time)
                    {
                        colInfo.ValueFormat =
                            this.Cntx.ModelSource.CurrentCulture.DateTimeFormat.
                                FullDateTimePattern;
                    }
                }
            }

            if (!ds.Columns.Contains("Question.Name"))
            {
                ds.AddColumn("Question.Name", AlfaValueType.String, true);
            }

            // SortDs reads this column during CreateDataSet to build the object part of the key.
            if (!ds.Columns.Contains("QuestionaryIndicator.Object"))
            {
                ds.AddColumn("QuestionaryIndicator.Object", AlfaValueType.String, true);
            }

            // SetDSColor sets IsTargetQuestion. Its header and the SourceQuestion_Internal column
            // exist only when the view is editable, so only editable builds record a source
            // indicator per row.
            ds.AddColumn("IsTargetQuestion", AlfaValueType.Boolean, false);
            if (!reportDef.ReadOnly && !bRenderReadOnly)
            {
                ds.Info.CreateColInfo(SolTr.Translate("Target in Question Dependency"),
                    ds.GetColIndex("IsTargetQuestion"));
                ds.AddColumn("SourceQuestion_Internal", AlfaValueType.Reference, false);
            }

            // Query columns already present in the display dataset are noted in replacedColumns,
            // and their settings are copied from the query result. If the copy would set the
            // header to the raw column name, the header built above is restored.
            for (int i = 0; i < setResultsToShow.Columns.Count; i++)
            {
                string colName = setResultsToShow.Columns[i];
                if (ds.Columns.Contains(colName))
                {
                    replacedColumns.Add(colName);

                    AlfaDataSetColInfo anInfo = ds.GetColInfo(colName);
                    if (anInfo == null)
                    {
                        anInfo = ds.Info.CreateColInfo(colName, ds.GetColIndex(colName));
                    }
                    string showName = anInfo.ShowName;
                    AlfaDataSetColInfo aSourceInfo = setResultsToShow.GetColInfo(colName);
                    if (aSourceInfo != null)
                    {
                        anInfo.Copy(aSourceInfo, false);
                        anInfo.ColIndex = ds.GetColIndex(colName);
                        if (anInfo.ShowName == colName)
                        {
                            anInfo.ShowName = showName;
                        }
                    }
                }
            }

            AlfaDataSetRow rowDataToShow = null;

            AlfaRefArray questionnaryRefs = new AlfaRefArray();
            // loop to get questionnaires for questionnaire indicators
            for (int i = 0; i < setResultsToShow.Count; i++)
            {
                AlfaReference xQuestionnaireRef =
                    Cntx.GetRefValue(setResultsToShow[i].Reference, "Questionary");
                if (!questionnaryRefs.Contains(xQuestionnaireRef))
                {
                    questionnaryRefs.Add(xQuestionnaireRef);
                }
            }


            AlfaRefArray notRelevantQuestIndicatorRefs;
            // In a wizard every indicator is shown. Otherwise the manager's not-relevant
            // indicators are left out in both tree and flat modes.
            if (bWizard)
            {
                notRelevantQuestIndicatorRefs = new AlfaRefArray();
            }
            else
            {
                notRelevantQuestIndicatorRefs =
                    QuestionnaireIndicatorManager.NotRelevantQuestionIndicators(Cntx.ModelSource, questionnaryRefs);
            }

            #region Tree Only

            // Tree mode: one header row, then one sub-row per question set, looked up under that
            // header by reference, with each relevant indicator placed under its question set row.
            // The method returns here, so the flat loop below does not run.
            if (ds.IsTree)
            {
                rowDataToShow = ds.AddEmptyRow();
                rowDataToShow.Values[ds.GetColIndex("TreeNode")].Set(SolTr.Translate("Questionnaire Indicators Grouped by Question Sets"));
                rowDataToShow.IsExpanded = true;
                rowDataToShow.Reference = AlfaReference.Empty;
                rowDataToShow.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black, System.Drawing.Color.FromArgb(245, 245, 245));


                for (int i = 0; i < setResultsToShow.Count; i++)
                {
                    if (!notRelevantQuestIndicatorRefs.Contains(setResultsToShow[i].Reference))
                    {
                        AlfaInstance InstanceSourceData =
                            Cntx.ModelSource.GetInstance(setResultsToShow[i].Reference);

                        AlfaReference refQuestion =
                                Cntx.GetRefValue(InstanceSourceData, "Question");

                        AlfaInstance InstanceQuestionData =
                            Cntx.ModelSource.GetInstance(refQuestion);

                        AlfaReference refQuestionSet =
                                Cntx.GetRefValue(InstanceQuestionData, "QuestionSet");

                        AlfaDataSetRow rowQuestionSet =
                                rowDataToShow.GetRowByRef(refQuestionSet);

                        // A question set row is created the first time one of its indicators is
                        // met, and later indicators of the same set reuse it.
                        if (rowQuestionSet == null)
                        {
                            AlfaInstance instQuestionSet =
                                    Cntx.ModelSource.GetInstance(refQuestionSet);

                            string strQuestionSetName = Cntx.GetStrValue(instQuestionSet, "Name");

                            rowQuestionSet = rowDataToShow.CreateSubRow();
                            rowQuestionSet.Values[ds.GetColIndex("TreeNode")].Set(strQuestionSetName);

                            rowQuestionSet.IsExpanded = true;
                            rowQuestionSet.Reference = refQuestionSet;
                            rowQuestionSet.RowInfo = new AlfaDataSetRowInfo(System.Drawing.Color.Black,
                                System.Drawing.Color.FromArgb(245, 245, 245));
                        }
                        PutValuesToRow(rowQuestionSet, setResultsToShow, i,
                            ds);
                    }
                }

                setResultsToShow.ExpandAllRows();
                ds.ExpandAllRows();
                // Marking runs once, after all rows of the item are in place.
                SetDSColor(ds, questionnaryRefs);
                return;
            }
            #endregion

            // Flat mode adds each relevant row under aParentRow. That is null when called from
            // CreateDataSet, so rows go to the top level. SetDSColor runs after every added row
            // and covers the whole display dataset each time.
            for (int i = 0; i < setResultsToShow.Count; i++)
            {
                if (!notRelevantQuestIndicatorRefs.Contains(setResultsToShow[i].Reference))
                {
                    PutValuesToRow(aParentRow, setResultsToShow, i, ds);

                    SetDSColor(ds, questionnaryRefs);
                }
            }
        }

        /// <summary>
        /// Re-checks every target row against its source indicator and removes the rows that turned
        /// out not relevant. Skipped when the view or the definition is read-only.
        /// </summary>
        private void RefreshTargetQuestionIndicatorCells(AlfaDataSet ds)
        {
            if (this.bRenderReadOnly || this.bReadOnly)
            {
                return;
            }

            AlfaRefArray refsToRemove = new AlfaRefArray();
            for (int i = 0; i < ds.Count; i++)
            {
                RefreshTargetQuestionIndicatorRowCells(ds, i, refsToRemove);
            }

            // Rows nested under a tree parent are first detached from that parent's row list;
            // RemoveRows then removes the collected references from the dataset.
            for (int i = 0; i < refsToRemove.Count; i++)
            {
                AlfaDataSetRow aRow = ds.Rows.FindRowByReference(refsToRemove[i]);
                if (aRow != null && aRow.Parent != null)
                {
                    aRow.Parent.Rows.Remove(aRow);
                }
            }
            ds.RemoveRows(refsToRemove);
        }
        /// <summary>
        /// Decides for one row whether its target question is still relevant and answerable, using
        /// the source indicator in SourceQuestion_Internal. Rows not flagged IsTargetQuestion, or
        /// without a source, are left alone. When the source row is in the grid, its current cell
        /// contents decide; otherwise the stored IsCompleted value and the manager's database check
        /// decide.
        /// </summary>
        private void RefreshTargetQuestionIndicatorRowCells(AlfaDataSet ds, int index, AlfaRefArray refsToRemove)
        {
            if (this.bRenderReadOnly || this.bReadOnly)
            {
                return;
            }

            // Column indices are -1 for columns absent from this build, and each use below checks
            // for that.
            int col_answer_name = ds.GetColIndex("Answer.Name");
            int col_answerText = ds.GetColIndex("QuestionaryIndicator.AnswerText");
            int col_comment = ds.GetColIndex("QuestionaryIndicator.Comment");

            AlfaDataSetRow row = ds.Rows[index];
            if (row == null) { return; }
            if (!ds.GetBool(index, "IsTargetQuestion")) { return; }

            AlfaReference instBeingEditedRef = row.Reference;
            AlfaReference sourceQuestionIndicatorRef = ds.GetReference(index, "SourceQuestion_Internal");
            bool bSourceAnswer = false;
            if (!AlfaReference.IsNullOrEmpty(sourceQuestionIndicatorRef))
            {
                AlfaDataSetRow sourceQuestIndRow = ds.Rows.FindRowByReference(sourceQuestionIndicatorRef);
                bool bStateSource = false;
                bool bNotRelevant = false;
                bool bEnablesFreeFormTextAnswers =
                    Cntx.GetBoolValue(Cntx.GetRefValue(sourceQuestionIndicatorRef, "Question"), "EnablesFreeFormTextAnswers");
                if (sourceQuestIndRow != null)
                {
                    // For a choice source, the selected rows of its answer range are the answer.
                    // The placeholder has an empty reference and is not counted. Example: the
                    // placeholder plus one real answer gives 2 > 1, so the source counts as
                    // answered; the placeholder alone gives 1 > 1, false.
                    if (!bEnablesFreeFormTextAnswers && col_answer_name >= 0)
                    {
                        AlfaDataSetCellInfo cell = sourceQuestIndRow.GetCellInfo(col_answer_name);
                        if (cell != null)
                        {
                            AlfaDataSet range = cell.Range;
                            AlfaRefArray values = new AlfaRefArray();
                            int iAdditonalItems = 0;
                            if (range != null)
                            {
                                values = range.GetSelection();
                                
                                if (values.Contains(AlfaReference.Empty))
                                {
                                    iAdditonalItems = 1;
                                }

                                bSourceAnswer = (values.Count > iAdditonalItems);
                            }
                            bStateSource = true;
                            // The manager's answer for the selected values becomes bNotRelevant.
                            bNotRelevant = QuestionnaireIndicatorManager.
                                NotRelevantTargetQuestionIndicator(Cntx.ModelSource, 
                                    sourceQuestionIndicatorRef, instBeingEditedRef, values);
                        }
                    }
                    // For a free-text source, non-empty text makes the target relevant and
                    // answered, and empty text makes it not relevant.
                    if (bEnablesFreeFormTextAnswers && col_answerText >= 0 &&
                        sourceQuestIndRow.GetCellInfo(col_answerText) != null)
                    {
                        string comment = sourceQuestIndRow.GetString(col_answerText, true);
                        bStateSource = true;
                        bNotRelevant = string.IsNullOrEmpty(comment);
                        bSourceAnswer = !string.IsNullOrEmpty(comment);
                    }
                }
                else
                {
                    // When the source row is not in the grid, its stored IsCompleted is used. A
                    // completed choice question is checked against the database; in every other
                    // case the target is not relevant when the source is not completed.
                    bStateSource = true;
                    bool bCompleted = Cntx.GetBoolValue(sourceQuestionIndicatorRef, "IsCompleted");
                    bSourceAnswer = bCompleted;
                    if (!bEnablesFreeFormTextAnswers)
                    {
                        if (bCompleted)
                        {
                            bNotRelevant = QuestionnaireIndicatorManager.
                                    NotRelevantTargetQuestionIndicatorDB(Cntx.ModelSource, sourceQuestionIndicatorRef, instBeingEditedRef);
                        }
                        else
                        {
                            bNotRelevant = !bCompleted;
                        }
                    }
                    else
                    {
                        bNotRelevant = !bCompleted;
                    }
                }

                // Not relevant or unanswered: the target's stored answer fields are cleared. Not
                // relevant rows are queued for removal. Relevant but unanswered rows stay, but
                // lose the editing cells and values of answer, free text and comment, so they
                // cannot be filled in until the source is answered.
                if (bStateSource)
                {
                    if (bNotRelevant || !bSourceAnswer)
                    {
                       this.ClearNonRelevantRowCells(ds, row.Reference);
                    }
                    if (bNotRelevant)
                    {
                        if (refsToRemove == null)
                        {
                            refsToRemove = new AlfaRefArray();
                        }
                        refsToRemove.Add(row.Reference);
                    }
                    else if (!bSourceAnswer)
                    {
                        if (col_answerText >= 0)
                        {
                            row.RemoveCellInfo(col_answerText);
                            row.Values[col_answerText].Clear();
                        }
                        if (col_answer_name >= 0)
                        {
                            row.RemoveCellInfo(col_answer_name);
                            row.Values[col_answer_name].Clear();
                        }
                        if (col_comment >= 0)
                        {
                            row.RemoveCellInfo(col_comment);
                            row.Values[col_comment].Clear();
                        }
                    }

                }
            }
        }
        /// <summary>
        /// Clears the stored answer fields of every row whose SourceQuestion_Internal equals the
        /// given indicator. Without that column, as in read-only builds, nothing happens. SaveCell
        /// calls this after an answer selection is emptied.
        /// </summary>
        private void ClearNonRelevantRowCellsForSource(AlfaDataSet ds, AlfaReference aRef)
        {
            if (ds != null)
            {
                if (!ds.Columns.Contains("SourceQuestion_Internal"))
                {
                    return;
                }
                for (int i = 0; i < ds.Count; i++)
                {
                    if (ds.GetReference(i, "SourceQuestion_Internal") == aRef)
                    {
                        this.ClearNonRelevantRowCells(ds, ds[i].Reference);
                    }
                }
            }
        }
        /// <summary>
        /// Clears in storage whatever the row's editable cells hold for the given indicator.
        /// Returns false when there is no dataset or no row with that reference. Otherwise it
        /// returns true, even when individual writes failed, because those failures are only
        /// logged.
        /// </summary>
        private bool ClearNonRelevantRowCells(AlfaDataSet ds, AlfaReference aRef)
        {
            if (ds == null)
            {
                return false;
            }
            AlfaDataSetRow rowToClear = ds.Rows.FindRowByReference(aRef);
            if (rowToClear == null)
            {
                return false;
            }
            for (int i = 0; i < ds.Columns.Count; i++)
            {
                string colName = ds.Columns[i];
                AlfaDataSetCellInfo cellInfo = rowToClear.GetCellInfo(i);
                if (cellInfo != null && !cellInfo.ReadOnly)
                {
                    // Of the range cells, only Answer.Name acts. In one transaction all Answer
                    // relations are removed, the Answer value is cleared and IsCompleted is set to
                    // false.
                    if (cellInfo.Range != null)
                    {
                        if (colName == "Answer.Name")
                        {
                            bool isOperationSuccessful = false;
                            this.Cntx.StartTransaction();
                            try
                            {
                                AlfaInstance inst = 
                                    Cntx.GetInstanceForUpdate(aRef);

                                AlfaRefArray toRemove = Cntx.GetRefArrayValue(aRef, "Answer");
                                if (toRemove != null)
                                {
                                    for (int j = 0; j < toRemove.Count; j++)
                                    {
                                        this.Cntx.ModelSource.RemoveRelation(aRef, "Answer", toRemove[j]);
                                    }
                                }
                                inst.ClearValue("Answer", false);
                                inst.PutValue("IsCompleted", false);

                                isOperationSuccessful = true;
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.Server, ex.Message);
                            }
                            finally
                            {
                                this.Cntx.EndTransaction(isOperationSuccessful);
                            }
                        }
                    }
                    else
                    {
                        // For other editable cells in QuestionaryIndicator columns, the property
                        // named after the dot is cleared, Comment included; clearing AnswerText
                        // also resets IsCompleted. Columns of other classes give no property name
                        // and are skipped.
                        string propName = "";
                        if (colName == "QuestionaryIndicator.AnswerText")
                        {
                            propName = "AnswerText";
                        }
                        else if (colName.StartsWith("QuestionaryIndicator."))
                        {
                            propName = colName.Split('.')[1];
                        }

                        if (!string.IsNullOrEmpty(propName))
                        {
                            // Each property write has its own transaction, committed only when no
                            // exception occurred.
                            bool tmpBool = false;
                            this.Cntx.StartTransaction();
                            try
                            {
                                AlfaInstance inst = 
                                    this.Cntx.GetInstanceForUpdate(aRef);

                                inst.ClearValue(propName, false);
                                if (colName == "QuestionaryIndicator.AnswerText")
                                {
                                    inst.PutValue("IsCompleted", false);
                                }
                                tmpBool = true;
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.Server, ex.Message);
                            }
                            finally
                            {
                                this.Cntx.EndTransaction(tmpBool);
                            }
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Marks rows affected by conditional questions of the given questionnaires, then refreshes
        /// their relevance. The manager's result may list questionnaire indicators or questions,
        /// and the class of its first row decides which branch runs for all rows. In the indicator
        /// branch each matching row is highlighted, flagged IsTargetQuestion and linked to its
        /// source indicator. Outside a wizard it also gets editing categories by completion state.
        /// </summary>
        private void SetDSColor(AlfaDataSet dsTmp, AlfaRefArray selected_questionnaires)
        {
            // Cleared first so the table reflects only this call; it is refilled below for targets
            // whose source is not completed.
            nonEditableTargetRefs.Clear();

            AlfaDataSet queryQuestions = QuestionnaireIndicatorManager.ConditionalQuestions(Cntx.ModelSource,
                selected_questionnaires, null);

            // Without conditional questions nothing is marked and the relevance refresh does not
            // run.
            if (queryQuestions == null
                || queryQuestions.Count == 0)
                return;

            AlfaClass qiClass = this.Cntx.ModelSource.FindClassByName("QuestionaryIndicator");

            if (queryQuestions[0].Reference.ClassId == qiClass.Id)
            {
                int indexC11 = dsTmp.GetColIndex("IsTargetQuestion");

                int indexC12 = dsTmp.GetColIndex("SourceQuestion_Internal");

                for (int ii = 0; ii < queryQuestions.Count; ii++)
                {

                    AlfaReference questionnaireIndicatorRef = queryQuestions[ii].Reference;

                    //We need to select row that contains questionnaireIndicatorRef
                    AlfaDataSetRow row = dsTmp.Rows.FindRowByReference(questionnaireIndicatorRef);
                    if (row != null)
                    {
                        row.RowInfo = new AlfaDataSetRowInfo(ColorTranslator.FromHtml("#000000"),
                            ColorTranslator.FromHtml("#eee8aa"));
                        if (indexC11 > -1)
                        {
                            row.Values[indexC11].Set(true);

                        }
                        // SOURCE_IND of the result row names the source indicator; it is stored
                        // only when the helper column exists.
                        AlfaReference sourceQuestionIndicatorRef = queryQuestions.GetReference(ii, "SOURCE_IND");
                        if (indexC12 > -1 && !AlfaReference.IsNullOrEmpty(sourceQuestionIndicatorRef))
                        {
                            row.Values[indexC12].Set(sourceQuestionIndicatorRef);
                        }

                        // Set Editable and CanCopyFrom categories
                        if (!AlfaReference.IsNullOrEmpty(sourceQuestionIndicatorRef) && !bWizard)
                        {
                            bool bSourceCompleted = Cntx.GetBoolValue(sourceQuestionIndicatorRef, "IsCompleted");
                            bool bSelfCompleted =
                                Cntx.GetBoolValue(row.Reference, "IsCompleted");

                            // Categories are a comma-joined string that is split into a list,
                            // adjusted and joined again. Source completed: IsEditable is added,
                            // and CanCopyFrom is added if the row itself is completed, removed
                            // otherwise. Source not completed: both are removed and the row is
                            // recorded in nonEditableTargetRefs. Example: a completed target with
                            // an uncompleted source loses both categories.
                            List<string> cats = new List<string>();
                            string[] strArray = { "," };
                            string[] split = row.Category.Split(strArray, StringSplitOptions.None);
                            cats.AddRange(split);

                            if (bSourceCompleted)
                            {
                                if (!cats.Contains("IsEditable"))
                                {
                                    cats.Add("IsEditable");
                                }
                                if (bSelfCompleted)
                                {
                                    if (!cats.Contains("CanCopyFrom"))
                                    {
                                        cats.Add("CanCopyFrom");
                                    }
                                }
                                else
                                {
                                    cats.Remove("CanCopyFrom");
                                }
                            }
                            else
                            {
                                nonEditableTargetRefs[row.Reference] = false;
                                cats.Remove("IsEditable");
                                cats.Remove("CanCopyFrom");
                            }
                            row.Category = string.Join(",", cats.ToArray());
                        }
                    }
                }
            }
            else
            {
                // Question branch: every row whose indicator's question appears in the result is
                // highlighted and flagged, with no source link or category changes.
                AlfaRefArray refArray = queryQuestions.GetRowsReferences();

                for (int j = 0; j < dsTmp.Count; j++)
                {
                    if (!AlfaReference.IsNullOrEmpty(dsTmp[j].Reference))
                    {
                        AlfaReference qRef =
                            Cntx.GetRefValue(dsTmp[j].Reference, "Question");

                        if (refArray.Contains(qRef))
                        {
                            dsTmp[j].RowInfo = new AlfaDataSetRowInfo(ColorTranslator.FromHtml("#000000"),
                                ColorTranslator.FromHtml("#eee8aa"));
                            if (dsTmp.Columns.Contains("IsTargetQuestion"))
                                dsTmp.SetValue(j, "IsTargetQuestion", true);
                        }
                    }
                }
            }

            // Runs after the flags are set, because the refresh looks only at rows flagged
            // IsTargetQuestion.
            this.RefreshTargetQuestionIndicatorCells(dsTmp);
        }

        /// <summary>
        /// Adds one display row for result row i, at the top level when aParentRow is null or as
        /// its sub-row, and fills every display column. Columns are handled by kind: comment,
        /// answer attributes, the answer choice, editable custom properties, and read-only
        /// attributes reached through related instances. A final pass copies query values and cell
        /// settings into replaced or added columns that are not editable. Returns the new row.
        /// </summary>
        private AlfaDataSetRow PutValuesToRow(AlfaDataSetRow aParentRow,
            AlfaDataSet ds,  int i, AlfaDataSet dsToShow)
        {

            AlfaDataSetRow rowDataToShow = null;
            if (aParentRow == null)
            {
                rowDataToShow = dsToShow.AddEmptyRow();
            }
            else
            {
                rowDataToShow = aParentRow.CreateSubRow();
            }

            // Counted against the row limit checked in OnGetData.
            iCreatedRows++;

            rowDataToShow.Reference = ds[i].Reference;
            AlfaInstance InstanceSourceData = this.Cntx.GetInstance(rowDataToShow.Reference);
            bool bIsCompleted = this.Cntx.GetBoolValue(InstanceSourceData, "IsCompleted");
            AlfaReference refQuestion =
                Cntx.GetRefValue(InstanceSourceData, "Question");
            AlfaReference refQuestionary =
                Cntx.GetRefValue(rowDataToShow.Reference, "Questionary");
            AlfaReference refObject =
                Cntx.GetRefValue(rowDataToShow.Reference, "Object");
            // The evaluation reference is looked up once per row, on the first
            // QuestionnaireEvaluation column.
            AlfaReference refQuestionnaireEvaluation = null;
            bool bEnablesMultiSelectAnswers =
                Cntx.GetBoolValue(refQuestion, "EnablesMultiSelectAnswers");
            bool bEnablesFreeFormTextAnswers =
                Cntx.GetBoolValue(refQuestion, "EnablesFreeFormTextAnswers");


            List<string> customPropsList = new List<string>();
            List<string> editableProps = new List<string>();

            // Columns that may get editable cells; left empty when the view is read-only. A choice
            // question edits Answer.Name, a free-text question edits AnswerText, and the
            // question's editable custom properties follow.
            if (!this.reportDef.ReadOnly && !bRenderReadOnly)
            {
                customPropsList.Add("QuestionaryIndicator.Comment");
                if (!bEnablesFreeFormTextAnswers)
                {
                    customPropsList.Add("Answer.Name");
                }
                else
                {
                    customPropsList.Add("QuestionaryIndicator.AnswerText");
                }
                if (!AlfaReference.IsNullOrEmpty(refQuestion))
                {
                    editableProps = GetEditableQuestionProps(refQuestion);
                    for (int j = 0; j < editableProps.Count; j++)
                    {
                        customPropsList.Add("QuestionaryIndicator." + editableProps[j]);
                    }
                }
            }

            // Outside a wizard, completed rows get CanCopyFrom and all rows get IsEditable;
            // SetDSColor later removes them from target rows whose source is not completed.
            rowDataToShow.Category = ds[i].Category;
            if (!bWizard)
            {
                if (bIsCompleted)
                {
                    rowDataToShow.AddCategory("CanCopyFrom");
                }

                rowDataToShow.AddCategory("IsEditable");
            }

            for (int j = 0; j < dsToShow.Columns.Count; j++)
            {
                string colName = dsToShow.Columns[j];

                //It is not in the configuration and it was not added previously
                if (!(
                    (!customPropsList.Contains(colName))
                    && (addedColumns.Contains(colName) || replacedColumns.Contains(colName))))
                {
                    // The comment is shown from storage. In a translation culture it is replaced
                    // by its data-culture translation, or by empty text when none exists. Save
                    // checks the cell's Tag Comment before writing, and the cell is set to trigger
                    // value-changed handling.
                    if (colName == "QuestionaryIndicator.Comment")
                    {
                        AlfaValue val = Cntx.GetValue(InstanceSourceData, "Comment");
                        rowDataToShow.Values[j].Set(val);

                        if (!reportDef.ReadOnly && !bRenderReadOnly)
                        {
                            if (bIsTranslationCulture && this.bCommentTranslatable)
                            {
                                AlfaTrValue trV = val.GetTranslation(Cntx.ModelSource.DataCulture);
                                string trS = "";
                                if (trV != null && trV.Defined())
                                {
                                    trS = trV.Datum;
                                }
                                rowDataToShow.Values[j].Set(trS);
                            }

                            AlfaDataSetCellInfo cellInfo = rowDataToShow.GetCellInfo(j);
                            if (cellInfo == null)
                            {
                                cellInfo = rowDataToShow.CreateCellInfo(j, false);
                            }
                            cellInfo.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.TriggerValueChanged;
                            cellInfo.Tag = "Comment";
                            iCreatedInputCells++;
                          }
                        else
                        {
                            rowDataToShow.CreateCellInfo(j, true).Tag = "Comment";
                        }
                    }
                    else if (bEnablesMultiSelectAnswers && 
                        colName.StartsWith("Answer.") && colName != "Answer.Name")
                    { //Attributes of instance for MultiSelectAnswer = yes
                        // Collects the property from every selected answer and joins the values
                        // with CR LF. References show their image text, and undefined values are
                        // skipped. Example: a property valued 2 on one answer and 5 on another
                        // gives the text 2, a line break, then 5.
                        AlfaRefArray answers =
                            Cntx.GetRefArrayValue(InstanceSourceData, "Answer");
                        string s = "";

                        string propName = colName.Split('.')[1];
                        for (int a = 0; a < answers.Count; a++)
                        {
                            AlfaInstance answer = Cntx.GetInstance(answers[a]);
                            if (answer != null)
                            {
                                AlfaValue val = answer.GetValue(propName);

                                if (val != null && val.Defined())
                                {
                                    if (val is AlfaRefValue)
                                    {
                                        string instanceName = 
                                            GetInstanceRefImage((AlfaReference)val.Datum);

                                        if (!string.IsNullOrEmpty(s))
                                        {
                                            s += "\r\n";
                                        }
                                        s += instanceName;
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(s))
                                        {
                                            s += "\r\n";
                                        }
                                        s += val.ToString();
                                    }
                                }
                            }
                        }
                        rowDataToShow.Values[j].Set(s);

                    }
                    else if (colName == "Answer.Name")
                    { //Attribute of instance is Answer
                        AlfaRefArray aAnswers =
                            Cntx.GetRefArrayValue(rowDataToShow.Reference, "Answer");

                        // Only choice questions fill this column; for free-text questions the cell
                        // stays empty.
                        if (!bEnablesFreeFormTextAnswers)
                        {
                            AlfaDataSet answerSetValues = null;

                            String strNoneText = "";
                            AlfaReference refset =
                                AlfaReference.Empty;

                            // The question's Range gives the answer set, and that set's answer
                            // rows become the choice list. A question without a range uses an
                            // empty reference in the filter.
                            AlfaSql sqlObject = new AlfaSql("Question", "Range");
                            sqlObject.Where = 
                                " RefStr = '" + SqlText(refQuestion.ToString()) + "'";
                            AlfaDataSet wkDsX = 
                                Cntx.ModelSource.GetDataSet(sqlObject);

                            if (wkDsX.Count > 0)
                            {
                                refset =
                                    wkDsX.GetReference(0, "Range");
                            }

                            sqlObject = 
                                new AlfaSql("Answer", "Name", "SortNumberNum");
                            sqlObject.Where =
                                " AnswerSet = '" + SqlText(refset.ToString()) + "'";

                            answerSetValues = 
                                this.Cntx.ModelSource.GetDataSet(sqlObject);

                            AlfaInstance InstanceQuestion =
                                this.Cntx.ModelSource.GetInstance(refQuestion);
                            bool bMultiselectAns =
                                Cntx.GetBoolValue(InstanceQuestion, "EnablesMultiSelectAnswers");
                            // For single choice the placeholder row is appended to the range, so
                            // choosing it means no answer. For multi-select it lives in a separate
                            // one-column dataset and is not part of the range.
                            AlfaDataSetRow emptyValueRow = null;
                            if (bMultiselectAns)
                            {
                                emptyValueRow = (new AlfaDataSet("Name")).AddEmptyRow();
                                emptyValueRow.Values[0].Set(NONE);
                            }
                            else
                            {
                                emptyValueRow = answerSetValues.AddEmptyRow();

                                emptyValueRow.Values[0].Set(NONE);
                            }

                            List<int> rowsToSelect = new List<int>();

                            // Stored answers are looked up by reference, their range rows are
                            // marked selected, and their names are joined with line breaks into
                            // the cell text. When nothing matched, the placeholder is selected if
                            // it was found in the range.
                            if (aAnswers != null && aAnswers.Count > 0)
                            {
                                // The values that are not marked as empty are the RowsToSelect
                                sqlObject = new AlfaSql("Answer", "Name", "SortNumberNum");
                                sqlObject.Where =
                                    " RefStr IN " + aAnswers.ToString_NativeSql() + " ";

                                AlfaDataSet ds2 = 
                                    this.Cntx.ModelSource.GetDataSet(sqlObject);


                                strNoneText = "";
                                int valueIndexEmpty = -1;
                                if (bMultiselectAns)
                                {
                                    for (int k = 0; k < answerSetValues.Count; k++)
                                    {
                                        if (
                                            (AlfaReference.IsNullOrEmpty(answerSetValues[k].Reference))
                                            &&
                                            answerSetValues.GetString(k, "Name") == NONE)
                                        {
                                            valueIndexEmpty = k;
                                            break;
                                        }
                                    }
                                }

                                for (int i2 = 0; i2 < ds2.Count; i2++)
                                {

                                    AlfaReference refAnswer =
                                        ds2[i2].Reference;

                                    for (int iAns = 0; iAns < answerSetValues.Count; iAns++)
                                    {
                                        if (answerSetValues[iAns].Reference.Equals(
                                            refAnswer))
                                        {
                                            rowsToSelect.Add(iAns);
                                            answerSetValues[iAns].IsSelected = true;
                                            break;
                                        }
                                    }
                                    if (i2 > 0)
                                    {
                                        strNoneText += "\r\n";
                                    }
                                    strNoneText += ds2.GetString(i2, "Name");
                                }
                                if (rowsToSelect.Count == 0 && valueIndexEmpty > -1)
                                {
                                    rowsToSelect.Add(valueIndexEmpty);
                                    answerSetValues[valueIndexEmpty].IsSelected = true;
                                }
                            }

                            // With no stored answer, an editable cell shows the placeholder row
                            // and a read-only cell stays empty; otherwise the joined names are
                            // shown.
                            if (String.IsNullOrEmpty(strNoneText))
                            {
                                if (!reportDef.ReadOnly && !bRenderReadOnly)
                                {
                                    rowDataToShow.Values[j].Set(emptyValueRow);
                                }
                            }
                            else
                            {
                                rowDataToShow.Values[j].Set(strNoneText);
                            }

                            // The editable cell carries the choice list as its range. The inline
                            // edit helper service writes the display text from the selected range
                            // rows. Multi-select uses a multi-select list with multiple selection
                            // mode; single choice uses a fixed list.
                            if (!reportDef.ReadOnly && !bRenderReadOnly)
                            {
                                AlfaDataSetCellInfo ci1 = null;
                                if (answerSetValues != null)
                                {
                                    ci1 = rowDataToShow.CreateCellInfo(j, answerSetValues);
                                }
                                else
                                {
                                    ci1 = rowDataToShow.CreateCellInfo(j, false);
                                }

                                if (ci1 != null)
                                {
                                    GenericInlineEditHelper editHelper =
                                        Cntx.ModelSource.ServiceProvider.GetService(typeof(GenericInlineEditHelper)) as GenericInlineEditHelper;

                                    ci1.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.TriggerValueChanged;

                                    if (bMultiselectAns)
                                    {
                                        ci1.ChoicePresentationStyle = InplaceEditChoicePresentationStyle.MultiselectFixedList;
                                        answerSetValues.SelectionMode = DataSetSelMode.Multiple;
                                        AlfaValue visualValue = AlfaValue.MakeValue(AlfaValueType.Text);
                                        editHelper.SetValueFromRange(visualValue, answerSetValues,
                                            answerSetValues.SelectedIndexes,
                                            ci1.ChoicePresentationStyle == InplaceEditChoicePresentationStyle.MultiselectFixedList);

                                        rowDataToShow.Values[j].Set(visualValue);
                                    }
                                    else
                                    {
                                        ci1.ChoicePresentationStyle = InplaceEditChoicePresentationStyle.FixedList;
                                        AlfaValue v = AlfaValue.MakeValue(AlfaValueType.Text);
                                        editHelper.SetValueFromRange(v, answerSetValues,
                                            answerSetValues.SelectedIndexes, false);
                                        rowDataToShow.Values[j].Set(v);
                                    }
                                }
                            }
                            else
                            {
                                rowDataToShow.CreateCellInfo(j, true);
                            }
                            // Counted for both editable and read-only answer cells.
                            iCreatedInputCells++;
                        }
 
                    }
                    else if (colName.StartsWith("QuestionaryIndicator.") &&
                            editableProps.Contains(colName.Split('.')[1]))
                    {
                        // QuestionnaireEvaluation-2
                        // 1. QuestionaryIndicator attributes that employ inline editing
                        if (!reportDef.ReadOnly && !bRenderReadOnly)
                        {
                            // String, string array and text values are read as text. For
                            // translatable properties in a translation culture they are replaced
                            // by the data-culture translation, or empty text. URL values show
                            // their link, references their image as AlfaRefImageValue so the
                            // selector cell can hold them, and other defined values are shown as
                            // they are.
                            string propName = colName.Split('.')[1];
                            AlfaProperty p = QI_Class.GetProperty(propName);
                            if (p != null)
                            {

                                AlfaValue val = null;

                                if (p.Type == AlfaValueType.String
                                    || p.Type == AlfaValueType.StringArray
                                    || p.Type == AlfaValueType.Text)
                                {
                                    string v = Cntx.GetStrValue(InstanceSourceData, propName);
                                    rowDataToShow.Values[j].Set(v);

                                    if (bIsTranslationCulture && p.IsTranslatable && QI_Class.EnableInstanceTranslation)
                                    {
                                        AlfaTrValue trV = 
                                            Cntx.GetValue(InstanceSourceData, propName).GetTranslation(Cntx.ModelSource.DataCulture);
                                        string trS = "";
                                        if (trV != null && trV.Defined())
                                        {
                                            trS = trV.Datum;
                                        }
                                        rowDataToShow.Values[j].Set(trS);
                                    }
                                }
                                else
                                {
                                    val = Cntx.GetValue(InstanceSourceData, propName);
                                    if (val != null && val.Defined())
                                    {
                                        if (val is AlfaUrlValue)
                                        {
                                            rowDataToShow.Values[j].Set(((AlfaUrlValue)val).Datum.Link);
                                        }
                                        else if (val is AlfaRefValue)
                                        {
                                            if (val != null)
                                            {
                                                AlfaRefImageValue v = new AlfaRefImageValue(Cntx.ModelSource.GetRefImage((AlfaReference)val.Datum));
                                                rowDataToShow.Values[j].Set(v);
                                            }
                                        }
                                        else
                                        {
                                            rowDataToShow.Values[j].Set(val);
                                        }
                                    }
                                }

                                // The Tag holds the property name. Reference cells stay read-only
                                // unless the target class has a selector, which makes them
                                // type-ahead cells. Enum strings get the enum as a fixed list, and
                                // string arrays get a multi-select list.
                                AlfaDataSetCellInfo cell = rowDataToShow.GetCellInfo(j);
                                if (cell == null)
                                {
                                    cell = rowDataToShow.CreateCellInfo(j, false);
                                }
                                cell.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.TriggerValueChanged;
                                cell.Tag = propName;
                                cell.ReadOnly = false;

                                if (p.Type == AlfaValueType.Reference)
                                {
                                    cell.ReadOnly = true;
                                    string strSel = "";
                                    if (!string.IsNullOrEmpty(p.TypeInfoAsString))
                                    {  //The type  for selection menu
                                        strSel = Cntx.ModelSource.Solution.GetClassSelector(p.TypeInfo[0]);
                                        if (!string.IsNullOrEmpty(strSel))
                                        {
                                            cell.ChoicePresentationStyle = InplaceEditChoicePresentationStyle.TypeAheadWithSelector;
                                            cell.ObjectSelector = strSel;
                                            cell.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.TriggerValueChanged;
                                            cell.ReadOnly = false;
                                        }
                                    }
                                }
                                else if (!string.IsNullOrEmpty(p.EnumInfo)
                                    && (p.Type == AlfaValueType.StringArray
                                        || p.Type == AlfaValueType.String))
                                {
                                    AlfaDataSet enumDS = Cntx.CreateEnumDataSet(p.EnumInfo, true, false);
                                    cell.Range = enumDS;
                                    //CP-2334
                                    if (p.Type == AlfaValueType.StringArray)
                                    {
                                        cell.ChoicePresentationStyle = InplaceEditChoicePresentationStyle.MultiselectFixedList;
                                        enumDS.SelectionMode = DataSetSelMode.Multiple;
                                    }
                                    else
                                    {
                                        cell.ChoicePresentationStyle = InplaceEditChoicePresentationStyle.FixedList;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Read-only attribute columns: the class part of the column name picks the
                        // instance the value is read from, and the property part names the value.
                        AlfaValue aValue = null;
                        string[] parts = colName.Split('.');
                        if (parts[0]=="QuestionnaireEvaluation")
                        {
                            // Looks up the evaluation matching the row's object and questionnaire
                            // and uses the first match. Name and ID columns also get a link cell
                            // to that evaluation.
                            if (AlfaReference.IsNullOrEmpty(refQuestionnaireEvaluation) &&
                                !AlfaReference.IsNullOrEmpty(refObject) &&
                                !AlfaReference.IsNullOrEmpty(refQuestionary))
                            {
                                string sql = "SELECT REFSTR FROM QUESTIONNAIREEVALUATION WHERE " +
                                     "A_OBJECT = '" + SqlText(refObject.ToString()) + "' AND " +
                                    "QUESTIONNAIRE = '" + SqlText(refQuestionary.ToString()) + "'";

                                AlfaDataSet dsTmp = this.Cntx.ModelSource.GetDataSetSql(sql);
                                if (dsTmp.Count > 0)
                                {
                                    refQuestionnaireEvaluation = dsTmp.GetReference(0, "REFSTR");
                                }
                            }

                           
                            if (!AlfaReference.IsNullOrEmpty(refQuestionnaireEvaluation))
                            {
                                if (parts[1] == "Name" || parts[1] == "ID") {
                                    //Create DataSetCellInfo for a (reference) cell
                                    AlfaDsFilter filter_for_ds = GetLinkAssignmentFilter(refQuestionnaireEvaluation, colName);
                                    AlfaDataSetCellInfo cell = rowDataToShow.CreateCellInfo(dsToShow.GetColIndex(colName));
                                    cell.LinkFilter = filter_for_ds;
                                    cell.Reference = refQuestionnaireEvaluation;
                                }
                                aValue = Cntx.GetValue(refQuestionnaireEvaluation, parts[1]);
                                
                            }
                        }
                        // Indicator columns read the value directly. When editable, AnswerText
                        // becomes an input cell for free-text questions. The Question, Object and
                        // Questionary references get link cells built from the referenced
                        // instance.
                        if (parts[0] == "QuestionaryIndicator")
                        {
                            aValue = Cntx.GetValue(rowDataToShow.Reference, parts[1]);
                            if (parts[1] == "AnswerText")
                            {   // Text answers
                                if (bEnablesFreeFormTextAnswers)
                                {
                                    if (!reportDef.ReadOnly && !bRenderReadOnly)
                                    {
                                        rowDataToShow.Values[j].Set(aValue);
                                        if (bIsTranslationCulture && this.bFreeAnswerTranslatable)
                                        {
                                            AlfaTrValue trV = aValue.GetTranslation(Cntx.ModelSource.DataCulture);
                                            string trS = "";
                                            if (trV != null && trV.Defined())
                                            {
                                                trS = trV.Datum;
                                            }
                                            rowDataToShow.Values[j].Set(trS);
                                        }

                                        AlfaDataSetCellInfo cellInfo = rowDataToShow.GetCellInfo(j);
                                        if (cellInfo == null)
                                        {
                                            cellInfo = rowDataToShow.CreateCellInfo(j, false);
                                        }
                                        cellInfo.ValueChangeBehaviour = DsInfoBase.ValueChangeAction.TriggerValueChanged;
                                        cellInfo.Tag = "AnswerText";
                                        iCreatedInputCells++;
                                    }
                                    else
                                    {
                                        rowDataToShow.CreateCellInfo(j, true).Tag = "AnswerText";
                                    }
                                }
                            }
                            if (parts[1] == "Question")
                            {
                                AlfaDsFilter filter_for_ds = GetLinkAssignmentFilter((AlfaReference)aValue.Datum, colName);
                                AlfaDataSetCellInfo cell = rowDataToShow.CreateCellInfo(dsToShow.GetColIndex(colName));
                                cell.LinkFilter = filter_for_ds;
                                cell.Reference = (AlfaReference)aValue.Datum;
                            }
                            if (parts[1] == "Object")
                            {
                                AlfaDsFilter filter_for_ds = GetLinkAssignmentFilter((AlfaReference)aValue.Datum, colName);
                                AlfaDataSetCellInfo cell = rowDataToShow.CreateCellInfo(dsToShow.GetColIndex(colName));
                                cell.LinkFilter = filter_for_ds;
                                cell.Reference = (AlfaReference)aValue.Datum;
                            }
                            if (parts[1] == "Questionary")
                            {
                                AlfaDsFilter filter_for_ds = GetLinkAssignmentFilter((AlfaReference)aValue.Datum, colName);
                                AlfaDataSetCellInfo cell = rowDataToShow.CreateCellInfo(dsToShow.GetColIndex(colName));
                                cell.LinkFilter = filter_for_ds;
                                cell.Reference = (AlfaReference)aValue.Datum;
                            }
                        }
                        else if (parts[0] == "Question")
                        {
                            aValue = Cntx.GetValue(refQuestion, parts[1]);
                        }
                        else if (parts[0] == "Answer")
                        {
                            // Answer columns take the value from the first stored answer only;
                            // with no answer the cell stays empty.
                            AlfaRefArray answerRefs =
                                Cntx.GetRefArrayValue(InstanceSourceData, "Answer");

                            aValue = null;
                            if (answerRefs != null && answerRefs.Count>0)
                            { 
                                aValue = Cntx.GetValue(answerRefs[0], parts[1]);
                            }
                        }
                        else if (parts[0] == "Questionary")
                        {
                            // Questionary columns read from the indicator's questionnaire; Name
                            // also gets a link cell.
                            AlfaReference aQuestionary =
                                this.Cntx.GetRefValue(InstanceSourceData, "Questionary");
                            aValue =
                                this.Cntx.GetValue(aQuestionary, parts[1]);

                            if (parts[1] == "Name") {
                                //Create DataSetCellInfo for a (reference) cell
                                AlfaDsFilter filter_for_ds = GetLinkAssignmentFilter(aQuestionary, colName);
                                AlfaDataSetCellInfo cell = rowDataToShow.CreateCellInfo(dsToShow.GetColIndex(colName));
                                cell.LinkFilter = filter_for_ds;
                                cell.Reference = aQuestionary;
                            }
                        }
                        else if (parts[0] == "Person")
                        {
                            // Person columns read from the instance referenced by the indicator's
                            // User property.
                            AlfaReference aPerson =
                                this.Cntx.GetRefValue(InstanceSourceData, "User");
                            aValue =
                                this.Cntx.GetValue(aPerson, parts[1]);
                        }
                        else if (parts[0] == "AnswerSet")
                        {
                            // AnswerSet and AnswerSetCategory columns follow the indicator's
                            // Answer reference to its answer set, and for the category one step
                            // further.
                            AlfaReference anAnswer =
                                this.Cntx.GetRefValue(InstanceSourceData, "Answer");
                            AlfaReference anAnswerSet =
                                this.Cntx.GetRefValue(anAnswer, "AnswerSet");
                            aValue =
                                this.Cntx.GetValue(anAnswerSet, parts[1]);
                        }
                        else if (parts[0] == "AnswerSetCategory")
                        {
                            AlfaReference anAnswer =
                                this.Cntx.GetRefValue(InstanceSourceData, "Answer");
                            AlfaReference anAnswerSet =
                                this.Cntx.GetRefValue(anAnswer, "AnswerSet");
                            AlfaReference anAnswerSetCategory =
                                this.Cntx.GetRefValue(anAnswerSet, "AnswerSetCategory");
                            aValue =
                                this.Cntx.GetValue(anAnswerSetCategory, parts[1]);
                        }
                        else if (parts[0] == "QuestionSet")
                        {
                            // Question set columns follow the question's QuestionSet reference,
                            // and category columns one step further.
                            AlfaReference aQuestionSet =
                                this.Cntx.GetRefValue(refQuestion, "QuestionSet");
                            aValue =
                                this.Cntx.GetValue(aQuestionSet, parts[1]);
                        }
                        else if (parts[0] == "QuestionSetCategory")
                        {
                            AlfaReference aQuestionSet =
                                this.Cntx.GetRefValue(refQuestion, "QuestionSet");
                            AlfaReference aQuestionSetCategory =
                                this.Cntx.GetRefValue(aQuestionSet, "QuestionSetCategory");
                            aValue =
                                this.Cntx.GetValue(aQuestionSetCategory, parts[1]);
                        }

                        // Reals are rounded to two decimals away from zero and skipped when equal
                        // to double.MinValue; for example, 1.125 becomes 1.13. References show
                        // their image text, URLs their link, and anything else is set as is.
                        if (aValue != null && aValue.Defined())
                        {
                            if (aValue is AlfaRealValue)
                            {
                                AlfaRealValue rvalue = (AlfaRealValue)aValue;
                                if (rvalue != null && rvalue.Defined() &&
                                    rvalue.Datum != double.MinValue)
                                {
                                    double roundedDouble = Math.Round(rvalue.Datum, 2, MidpointRounding.AwayFromZero);
                                    rowDataToShow[j].Set(roundedDouble);
                                }
                            }
                            else if (aValue is AlfaRefValue)
                            {
                                rowDataToShow[j].Set(GetInstanceRefImage((AlfaReference)aValue.Datum));
                            }
                            else if (aValue is AlfaUrlValue)
                            {
                                string url0 = ((AlfaUrlValue)aValue).Datum.Link;
                                rowDataToShow[j].Set(url0);
                            }
                            else
                            {
                                rowDataToShow[j].Set(aValue);
                            }
                        }
                    }
                }
            }

            
            // Final pass over the query result's columns. For replaced or added columns whose
            // display cell is missing or read-only, the value is taken from the query row with the
            // same reference. That query row's cell settings are cloned into the display row at
            // the same column.
            for (int col = 0; col < ds.Columns.Count; col++)
            {
                string colName = ds.Columns[col];
                if (replacedColumns.Contains(colName) || addedColumns.Contains(colName))
                {
                    int colIndex = dsToShow.GetColIndex(colName);
                    if (colIndex >= 0)
                    {
                        AlfaDataSetCellInfo cellInfo = 
                            rowDataToShow.GetCellInfo(colIndex);

                        if (cellInfo == null || cellInfo.ReadOnly)
                        {
                            rowDataToShow.Values[colIndex].Set(
                                ds.GetValueByRowRef(rowDataToShow.Reference, 
                                    ds.Columns[col]));

                            AlfaDataSetRow sourceRow = 
                                ds.Rows.FindRowByReference(
                                    rowDataToShow.Reference);
                            if (sourceRow != null)
                            {
                                AlfaDataSetCellInfo sourceCellInfo =
                                    sourceRow.GetCellInfo(col);

                                if (sourceCellInfo != null)
                                {
                                    if (cellInfo == null)
                                    {
                                        cellInfo = 
                                            rowDataToShow.CreateCellInfo(colIndex);
                                    }
                                    AlfaDataSetCellInfo newCellInfo =
                                        new AlfaDataSetCellInfo(sourceCellInfo);
                                    newCellInfo.Col = cellInfo.Col;

                                    // The clone replaces the existing cell whose Col matches,
                                    // leaving the other cells in place.
                                    for (int j = 0; j < rowDataToShow.Values.Count; j++)
                                    {
                                        if (rowDataToShow.Cells[j] != null
                                            && rowDataToShow.Cells[j].Col == cellInfo.Col)
                                        {
                                            rowDataToShow.Cells[j] = newCellInfo;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return rowDataToShow;
        }
        /// <summary>
        /// Returns display text for a reference. It is empty for a null or empty reference or an
        /// unknown instance, and the platform's ref image when that has text. Otherwise it joins
        /// the values of the class's ImageProperties with a spaced dash. Example: ImageProperties
        /// ID,Name gives the ID value, a dash, then the Name value.
        /// </summary>
        private string GetInstanceRefImage(AlfaReference aRef)
        {
            if (AlfaReference.IsNullOrEmpty(aRef)) { return ""; }

            AlfaRefImage img = this.Cntx.ModelSource.GetRefImage(aRef);
            if (img != null && !string.IsNullOrEmpty(img.Image))
            {
                return img.Image;
            }

            AlfaInstance instRel =
                this.Cntx.GetInstance(aRef);
            if (instRel == null) { return ""; }

            string result = "";

            AlfaClass aClass = instRel.Class;
            // Empty entries are dropped, so a class without image properties uses the Name fallback.
            string[] catNameProps = this.Cntx.ModelSource.Solution.GetClassSettings(aClass.Name, false).ImageProperties.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (catNameProps == null || catNameProps.Length == 0)
            {
                result = this.Cntx.GetStrValue(instRel, "Name");
                if (string.IsNullOrEmpty(result))
                {
                    result = this.Cntx.GetStrValue(instRel, "NAME");
                }
            }
            else
            {
                for (int i = 0; i < catNameProps.Length; i++)
                {
                    string partialName = this.Cntx.GetStrValue(instRel, catNameProps[i].Trim());
                    if (!string.IsNullOrEmpty(result))
                    {
                        result += " - ";
                    }
                    result += partialName;
                }
            }

            return result;
        }
        /// <summary>
        /// Handles submitted cell edits. After a failed exit save it only resets the flag and
        /// requests a rescan. Otherwise a Submit action hands the edits to HandleFieldEdit, and
        /// other action names are ignored.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnMasterPropertyValueChanged")]
        public void OnMasterPropertyValueChanged(
            AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            if (this.bOnExitFailed)
            {
                bOnExitFailed = false;
                anInfo.RescanAfterExecution = true;
                return;
            }
            if (anInfo.Name == "Submit")
            {
                this.HandleFieldEdit(anObject, anInfo);
            }
        }

        /// <summary>
        /// Saves each latest cell update. For a cell with a choice range, the selection is rebuilt
        /// from the new text: it is split at CR LF and each line is selected. Example: text A, line
        /// break, B selects both A and B. An empty or undefined value selects by an empty string.
        /// </summary>
        private void HandleFieldEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            ICollection<CellUpdateInfo> latestUpdateInfo = anObject.LatestUpdateInfo;
            if (latestUpdateInfo == null || !latestUpdateInfo.Any())
                return;
            for (int i = 0; i < latestUpdateInfo.Count; i++)
            {
                var p = latestUpdateInfo.ElementAt(i);
                if (p.CellInfo.Range != null)
                {

                    p.CellInfo.Range.SelectAll(false);

                    List<string> slctd = new List<string>();
                    AlfaValue newValue = p.NewValue;
                    if (newValue != null && newValue.Defined())
                    {
                        string[] strArray = { "\r\n" };
                        string str = "";
                        if (newValue != null && newValue.Defined())
                        {
                            str = (string)newValue.Datum;
                        }
                        string[] split = str.Split(strArray, StringSplitOptions.None);
                        slctd.AddRange(split);
                    }
                    for (int ii = 0; ii < slctd.Count; ii++)
                    {
                        p.CellInfo.Range.Select(slctd[ii], true);
                    }

                    if (slctd.Count == 0)
                    {
                        p.CellInfo.Range.Select("", true);
                    }
                }
                // SaveCell runs for every update, whether or not the cell has a range.
                this.SaveCell(anObject.DataSet, p);
            }
        }
        /// <summary>
        /// Builds a LINKASSIGNMENT filter that opens the navigation view of the referenced
        /// instance's class and stereotype for the given column. Returns null when the reference is
        /// empty, in a wizard, when the instance is missing or when the class has no navigation
        /// view; callers then set a null link filter.
        /// </summary>
        private AlfaDsFilter GetLinkAssignmentFilter(AlfaReference aRef, string columnName)
        {
            AlfaDsFilter filter = null;

            if (AlfaReference.IsNullOrEmpty(aRef))
                return filter;

            if (this.bWizard)
                return filter;
            AlfaInstance anInstance = this.Cntx.GetInstance(aRef);
            if (anInstance == null)
                return filter;

            string natView = this.Cntx.ModelSource.Solution.GetClassNavigationViewLink(anInstance.ClassAndStereotypeName);
            if (string.IsNullOrEmpty(natView))
                return filter;
            filter = new AlfaDsFilter("LINKASSIGNMENT");
            filter.Arg = natView;
            filter.LinkType = AlfaViewType.HierarchyView;
            filter.ColumnName = columnName;
            filter.ColumnName2 = "";
            return filter;
        }
        /// <summary>
        /// Writes every editable Comment, AnswerText and answer-selection cell of the dataset to
        /// storage. Each indicator and field gets its own transaction; a failure is logged, its
        /// transaction rolled back and the error rethrown. Returns false only when read-only or
        /// when there is no dataset.
        /// </summary>
        private bool Save(AlfaDataSet ds)
        {
            // A null argument falls back to the stored dataset.
            if (ds == null)
            {
                ds = this.dataSet;
            }
            if (bReadOnly || ds == null)
            {
                return false;
            }

            int iClaId = this.Cntx.GetClassId("QuestionaryIndicator");

            for (int i = 0; i < ds.Count; i++)
            {
                // Only indicator rows are written; tree header and question set rows are skipped.
                if (ds[i].Reference.ClassId == iClaId)
                {
                    AlfaReference questionnaireIndicator = ds[i].Reference;
                    if (ds.Columns.Contains("QuestionaryIndicator.Comment"))
                    {
                        string comment = ds.GetString(i, "QuestionaryIndicator.Comment");
                        
                        AlfaDataSetCellInfo cellInfo = ds.GetCellInfo(i, ds.GetColIndex("QuestionaryIndicator.Comment"));
                        // Only editable cells that PutValuesToRow tagged Comment are saved.
                        if (cellInfo != null && !cellInfo.ReadOnly && (string)cellInfo.Tag == "Comment")
                        {
                            bool bOperationIsSuccessful = false;
                            this.Cntx.StartTransaction();
                            try
                            {
                                AlfaInstance inst =
                                    this.Cntx.GetInstanceForUpdate(questionnaireIndicator);

                                // A trimmed non-empty comment is written. In a translation culture
                                // it is written as a translation, and the base value is set too
                                // when still undefined. An empty comment clears only the
                                // translation in a translation culture, and the value otherwise.
                                if (!string.IsNullOrEmpty(comment.Trim()))
                                {
                                    if (this.bCommentTranslatable 
                                        && this.bIsTranslationCulture)
                                    {
                                        AlfaValue val =
                                            inst.GetValue("Comment");
                                        if (val == null || !val.Defined())
                                        {
                                            inst.PutValue("Comment", comment.Trim());
                                        }
                                      
                                        inst.PutValueTranslation("Comment", comment.Trim(),
                                            Cntx.ModelSource.DataCulture);
                                    }
                                    else
                                    {
                                        inst.PutValue("Comment", comment.Trim());
                                    }
                                }
                                else if (bCommentTranslatable
                                    && bIsTranslationCulture) {
                                    inst.ClearValueTranslation(
                                        "Comment",
                                        Cntx.ModelSource.DataCulture);
                                }
                                else
                                {
                                    inst.ClearValue("Comment", false);
                                }

                                bOperationIsSuccessful = true;
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.Server, ex.Message);
                                throw;
                            }
                            finally
                            {
                                this.Cntx.EndTransaction(bOperationIsSuccessful);
                            }
                        }
                    }

                    AlfaReference question = this.Cntx.GetRefValue(questionnaireIndicator, "Question");
                    bool bEnablesFreeFormTextAnswers =
                        Cntx.GetBoolValue(question, "EnablesFreeFormTextAnswers");
                    // Free-text answers follow the same rules as comments; afterwards IsCompleted
                    // is true exactly when AnswerText has a value or a translation.
                    if (bEnablesFreeFormTextAnswers 
                        && ds.Columns.Contains("QuestionaryIndicator.AnswerText"))
                    {
                        AlfaDataSetCellInfo cellInfo =
                            ds.GetCellInfo(i, ds.
                                GetColIndex("QuestionaryIndicator.AnswerText"));
                        if (cellInfo != null && !cellInfo.ReadOnly 
                            && (string)cellInfo.Tag == "AnswerText")
                        {
                            bool bOperationIsSuccessful = false;
                            this.Cntx.StartTransaction();
                            try
                            {
                                AlfaInstance inst =
                                    this.Cntx.GetInstanceForUpdate(questionnaireIndicator);

                                string ans = ds.GetString(i,
                                    "QuestionaryIndicator.AnswerText");
                                if (!string.IsNullOrEmpty(ans.Trim())) 
                                {
                                    if (this.bIsTranslationCulture 
                                        && this.bFreeAnswerTranslatable)
                                    {
                                        AlfaValue val =
                                            inst.GetValue("AnswerText");
                                        if (val == null || !val.Defined())
                                        {
                                            inst.PutValue("AnswerText", ans.Trim());
                                        }
                                        inst.PutValueTranslation("AnswerText", ans.Trim(),
                                            Cntx.ModelSource.DataCulture);
                                    }
                                    else
                                    {
                                        inst.PutValue("AnswerText", ans.Trim());
                                    }
                                }
                                else if (this.bIsTranslationCulture
                                    && this.bFreeAnswerTranslatable)
                                {
                                    inst.ClearValueTranslation("AnswerText",
                                        Cntx.ModelSource.DataCulture);
                                }
                                else
                                {
                                    inst.ClearValue("AnswerText", false);
                                }
                                AlfaValue infoValue = inst.GetValue("AnswerText");
                                if (infoValue != null
                                    && (infoValue.Defined() || infoValue.TranslationDefined()))
                                {
                                    inst.PutValue("IsCompleted", true);
                                }
                                else
                                {
                                    inst.PutValue("IsCompleted", false);
                                }
                                bOperationIsSuccessful = true;
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.Server, ex.Message);
                                throw;
                            }
                            finally
                            {
                                this.Cntx.EndTransaction(bOperationIsSuccessful);
                            }
                        }
                    }


                    // Choice answers: the range's selection, without the placeholder's empty
                    // reference, is compared with the stored answers after sorting both. Only a
                    // difference leads to a write, so stored B,A and selected A,B write nothing.
                    if (!bEnablesFreeFormTextAnswers
                        &&  ds.Columns.Contains("Answer.Name"))
                    {
                        AlfaRefArray values = new AlfaRefArray();
                        AlfaDataSetCellInfo cellInfo =
                            ds.GetCellInfo(i, ds.GetColIndex("Answer.Name"));
                        if (cellInfo != null && !cellInfo.ReadOnly)
                        {
                            if (cellInfo.Range != null)
                            {
                                values = cellInfo.Range.Selection;
                            }
                            values.Remove(AlfaReference.Empty);
                            AlfaRefArray alreadySaved =
                                Cntx.GetRefArrayValue(questionnaireIndicator, "Answer");
                            if (alreadySaved == null)
                            {
                                alreadySaved = new AlfaRefArray();
                            }
                            if (values == null)
                            {
                                values = new AlfaRefArray();
                            }
                            alreadySaved.Sort();
                            values.Sort();
                            if (values.ToString() != alreadySaved.ToString())
                            {
                                bool bOperationIsSuccessful = false;
                                this.Cntx.StartTransaction();
                                try
                                {
                                    AlfaInstance inst =
                                        this.Cntx.GetInstanceForUpdate(questionnaireIndicator);
                                    // A non-empty selection replaces all Answer relations and the
                                    // Answer value and marks the indicator completed. An empty one
                                    // removes the relations and value and marks it not completed.
                                    // A displayed IsCompleted column is updated to match.
                                    if (values != null && values.Count > 0)
                                    {
                                        AlfaRefArray toRemove = Cntx.GetRefArrayValue(questionnaireIndicator, "Answer");
                                        if (toRemove != null)
                                        {
                                            for (int j = 0; j < toRemove.Count; j++)
                                            {
                                                this.Cntx.ModelSource.RemoveRelation(questionnaireIndicator, "Answer", toRemove[j]);
                                            }
                                        }
                                        for (int j = 0; j < values.Count; j++)
                                        {
                                            if (!AlfaReference.IsNullOrEmpty(values[j]))
                                            {
                                                this.Cntx.ModelSource.AddRelation(questionnaireIndicator, "Answer", values[j]);
                                            }
                                        } 
                                        inst.PutValue("Answer", values);
                                        inst.PutValue("IsCompleted", true);

                                        if (ds.Columns.Contains("QuestionaryIndicator.IsCompleted"))
                                        {
                                            ds.PutValue(i, "QuestionaryIndicator.IsCompleted", true);
                                        }
                                    }
                                    else
                                    {
                                        AlfaRefArray toRemove =
                                            this.Cntx.GetRefArrayValue(questionnaireIndicator, "Answer");
                                        if (toRemove != null)
                                        {
                                            for (int j = 0; j < toRemove.Count; j++)
                                            {
                                                this.Cntx.ModelSource.RemoveRelation(questionnaireIndicator, "Answer", toRemove[j]);
                                            }
                                        }
                                        inst.ClearValue("Answer", false);
                                        inst.PutValue("IsCompleted", false);

                                        if (ds.Columns.Contains("QuestionaryIndicator.IsCompleted"))
                                        {
                                            ds.PutValue(i, "QuestionaryIndicator.IsCompleted", false);
                                        }
                                    }

                                    bOperationIsSuccessful = true;
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.WriteDebug(LogSubjects.Server, ex.Message);
                                    throw;
                                }
                                finally
                                {
                                    this.Cntx.EndTransaction(bOperationIsSuccessful);
                                }
                                // After a changed answer, this row's scores are recomputed when
                                // the definition asks for them.
                                if (this.reportDef.ComputeScores)
                                {
                                    ComputeIndicator(i, this.dataSet);
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Writes a single edited cell of a QuestionaryIndicator row, using the same value rules as
        /// Save. Unlike Save, failures are logged and rolled back but not rethrown. Returns false
        /// when read-only, without a dataset, for an unchanged cell or for a row that is not an
        /// indicator; otherwise it returns true, even when the write failed.
        /// </summary>
        private bool SaveCell(AlfaDataSet ds, 
            CellUpdateInfo cellUpdateInfo)
        {
            if (bReadOnly || ds == null)
            {
                return false;
            }
            int iClaId = this.Cntx.GetClassId("QuestionaryIndicator");

            if (!cellUpdateInfo.IsChanged)
            {
                return false;
            }
            AlfaReference questionnaireIndicator = cellUpdateInfo.Row.Reference;
            if (AlfaReference.IsNullOrEmpty(questionnaireIndicator) 
                || iClaId != questionnaireIndicator.ClassId)
            {
                return false;
            }

            // The column name comes from the cell's own column index.
            int iCol = cellUpdateInfo.CellInfo.Col;
            string colName = ds.Columns[iCol];
            AlfaDataSetCellInfo cellInfo = cellUpdateInfo.CellInfo;
            AlfaValue value = cellUpdateInfo.NewValue;

            if (colName == "QuestionaryIndicator.Comment")
            {
                string comment = "";
                if (value != null && value.Defined())
                {
                    comment = (string)value.Datum;
                }

                bool bOperationIsSuccessful = false;
                this.Cntx.StartTransaction();
                try
                {
                    AlfaInstance inst =
                        this.Cntx.GetInstanceForUpdate(questionnaireIndicator);

                    if (!string.IsNullOrEmpty(comment.Trim()))
                    {
                        if (this.bCommentTranslatable && 
                            this.bIsTranslationCulture)
                        {
                            AlfaValue val =
                                inst.GetValue("Comment");
                            if (val == null || !val.Defined())
                            {
                                inst.PutValue("Comment", comment.Trim());
                            }
                            
                            inst.PutValueTranslation("Comment", comment.Trim(),
                                Cntx.ModelSource.DataCulture);
                        }
                        else
                        {
                            inst.PutValue("Comment", comment.Trim());
                        }
                    }
                    else if (bCommentTranslatable
                        && bIsTranslationCulture)
                    {
                        inst.ClearValueTranslation(
                            "Comment",
                            Cntx.ModelSource.DataCulture);
                    }
                    else
                    {
                        inst.ClearValue("Comment", false);
                    }

                    bOperationIsSuccessful = true;
                }
                catch (Exception ex)
                {
                    LogHelper.WriteDebug(LogSubjects.Server, ex.Message);
                }
                finally
                {
                    this.Cntx.EndTransaction(bOperationIsSuccessful);
                }
            }
            else if (colName == "QuestionaryIndicator.AnswerText")
            {
                // AnswerText is written only when the question allows free-form text.
                AlfaReference question = this.Cntx.GetRefValue(questionnaireIndicator, "Question");
                bool bEditable =
                    Cntx.GetBoolValue(question, "EnablesFreeFormTextAnswers");

                if (bEditable)
                {
                    bool bOperationIsSuccessful = false;
                    this.Cntx.StartTransaction();
                    try
                    {
                        AlfaInstance inst =
                            this.Cntx.GetInstanceForUpdate(questionnaireIndicator);

                        string ans = "";
                        if (value != null && value.Defined())
                        {
                            ans = (string)value.Datum;
                        }
                        if (!string.IsNullOrEmpty(ans.Trim()))
                        {
                            if (this.bIsTranslationCulture 
                                && this.bFreeAnswerTranslatable)
                            {
                                AlfaValue val = 
                                    inst.GetValue("AnswerText");
                                if (val == null || !val.Defined())
                                {
                                    inst.PutValue("AnswerText", ans.Trim());
                                }
                                inst.PutValueTranslation("AnswerText", ans.Trim(),
                                    Cntx.ModelSource.DataCulture);
                            }
                            else
                            {
                                inst.PutValue("AnswerText", ans.Trim());
                            }
                        }
                        else if (this.bIsTranslationCulture
                            && this.bFreeAnswerTranslatable)
                        {
                            inst.ClearValueTranslation(
                                "AnswerText",
                                Cntx.ModelSource.DataCulture);
                        }
                        else
                        {
                            inst.ClearValue("AnswerText", false);
                        }
                        AlfaValue infoValue = inst.GetValue("AnswerText");
                        if (infoValue != null
                            && (infoValue.Defined() || infoValue.TranslationDefined()))
                        {
                            inst.PutValue("IsCompleted", true);
                        }
                        else
                        {
                            inst.PutValue("IsCompleted", false);
                        }
                        bOperationIsSuccessful = true;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.Server, ex.Message);
                    }
                    finally
                    {
                        this.Cntx.EndTransaction(bOperationIsSuccessful);
                    }
                }
            }
            else if (colName == "Answer.Name")
            {
                // bNotEmpty becomes true when the selection was emptied; target rows that depend
                // on this indicator then have their stored answers cleared too.
                bool bNotEmpty = false;
                AlfaReference question = this.Cntx.GetRefValue(questionnaireIndicator, "Question");
                bool bEnablesFreeFormTextAnswers =
                    Cntx.GetBoolValue(question, "EnablesFreeFormTextAnswers");
                if (!bEnablesFreeFormTextAnswers)
                {
                    AlfaRefArray values = new AlfaRefArray();
                    if (cellInfo != null && !cellInfo.ReadOnly)
                    {
                        values = cellInfo.Range.Selection;
                        values.Remove(AlfaReference.Empty);
                        AlfaRefArray alreadySaved =
                            Cntx.GetRefArrayValue(questionnaireIndicator, "Answer");
                        if (alreadySaved == null)
                        {
                            alreadySaved = new AlfaRefArray();
                        }
                        if (values == null)
                        {
                            values = new AlfaRefArray();
                        }
                        alreadySaved.Sort();
                        values.Sort();
                        if (values.ToString() != alreadySaved.ToString())
                        {
                            bool bOperationIsSuccessful = false;
                            this.Cntx.StartTransaction();
                            try
                            {
                                AlfaInstance inst =
                                    this.Cntx.GetInstanceForUpdate(questionnaireIndicator);

                                if (values != null && values.Count > 0)
                                {
                                    AlfaRefArray toRemove = Cntx.GetRefArrayValue(questionnaireIndicator, "Answer");
                                    if (toRemove != null)
                                    {
                                        for (int j = 0; j < toRemove.Count; j++)
                                        {
                                            this.Cntx.ModelSource.RemoveRelation(questionnaireIndicator, "Answer", toRemove[j]);
                                        }
                                    }
                                    for (int j = 0; j < values.Count; j++)
                                    {
                                        if (!AlfaReference.IsNullOrEmpty(values[j]))
                                        {
                                            this.Cntx.ModelSource.AddRelation(questionnaireIndicator, "Answer", values[j]);
                                        }
                                    }
                                    inst.PutValue("Answer", values);
                                    inst.PutValue("IsCompleted", true);
                                    bNotEmpty = false;
                                    if (ds.Columns.Contains("QuestionaryIndicator.IsCompleted"))
                                    {
                                        // The row's RowID is used as the row index for the
                                        // IsCompleted column and for the score computation.
                                        ds.PutValue(cellUpdateInfo.Row.RowID, "QuestionaryIndicator.IsCompleted", true);
                                    }
                                }
                                else
                                {
                                    AlfaRefArray toRemove =
                                        this.Cntx.GetRefArrayValue(questionnaireIndicator, "Answer");
                                    if (toRemove != null)
                                    {
                                        for (int j = 0; j < toRemove.Count; j++)
                                        {
                                            this.Cntx.ModelSource.RemoveRelation(questionnaireIndicator, "Answer", toRemove[j]);
                                        }
                                    }
                                    inst.ClearValue("Answer", false);
                                    inst.PutValue("IsCompleted", false);
                                    bNotEmpty = true;
                                    if (ds.Columns.Contains("QuestionaryIndicator.IsCompleted"))
                                    {
                                        ds.PutValue(cellUpdateInfo.Row.RowID, "QuestionaryIndicator.IsCompleted", false);
                                    }
                                }

                                bOperationIsSuccessful = true;
                            }
                            catch (Exception ex)
                            {
                                LogHelper.WriteDebug(LogSubjects.Server, ex.Message);
                            }
                            finally
                            {
                                this.Cntx.EndTransaction(bOperationIsSuccessful);
                            }
                            if (bNotEmpty)
                            {
                                this.ClearNonRelevantRowCellsForSource(ds, questionnaireIndicator);
                            }
                            if (this.reportDef.ComputeScores)
                            {
                                ComputeIndicator(cellUpdateInfo.Row.RowID, this.dataSet);
                            }
                        }
                    }
                }
            }
            else if (colName.StartsWith("QuestionaryIndicator."))
            {
                // Custom properties are written only when they are editable for the row's
                // question.
                AlfaReference question = this.Cntx.GetRefValue(questionnaireIndicator, "Question");
                List<string> editableProps = GetEditableQuestionProps(question);
                if (editableProps.Find(p => "QuestionaryIndicator." + p == colName)
                    != null)
                {
                    string propName = colName.Split('.')[1];
                    AlfaProperty p = QI_Class.GetProperty(propName);
                    if (p != null)
                    {
                        bool empty = true;
                        if (value != null && value.Defined())
                        {
                            empty = false;
                        }

                        bool bOperationIsSuccessful = false;
                        this.Cntx.StartTransaction();
                        try
                        {
                            AlfaInstance inst =
                                this.Cntx.GetInstanceForUpdate(questionnaireIndicator);
                            if (!empty)
                            {
                                // Text properties follow the comment rules. Whether a translation
                                // is written depends on the property, the culture and the class's
                                // instance translation setting.
                                if (p.Type == AlfaValueType.String || 
                                    p.Type == AlfaValueType.StringArray || 
                                    p.Type == AlfaValueType.Text)
                                {
                                    string s = (string)value.Datum;
                                    if (!string.IsNullOrEmpty(s.Trim()))
                                    {
                                        if (p.IsTranslatable &&
                                            this.bIsTranslationCulture
                                            && inst.Class.EnableInstanceTranslation)
                                        {
                                            AlfaValue val =
                                                inst.GetValue(propName);
                                            if (val == null || !val.Defined())
                                            {
                                                inst.PutValue(propName, s.Trim());
                                            }

                                            inst.PutValueTranslation(propName, s.Trim(),
                                                Cntx.ModelSource.DataCulture);
                                        }
                                        else
                                        {
                                            inst.PutValue(propName, s.Trim());
                                        }
                                    }
                                    else if (p.IsTranslatable &&
                                        this.bIsTranslationCulture
                                        && inst.Class.EnableInstanceTranslation)
                                    {
                                        inst.ClearValueTranslation(
                                            propName,
                                            Cntx.ModelSource.DataCulture);
                                    }
                                    else
                                    {
                                        inst.ClearValue(propName, false);
                                    }
                                }
                                else
                                {
                                    // map the AlfaRefImageValue to an AlfaRefValue
                                    if (p.Type == AlfaValueType.Reference)
                                    {
                                        if (value is AlfaRefImageValue)
                                        {
                                            if (value != null && value.Defined())
                                            {
                                                value = new AlfaRefValue((AlfaReference)((AlfaRefImageValue)value).Datum);
                                            }
                                            else
                                            {
                                                value = null;
                                            }
                                        }
                                    }
                                    // The displayed AlfaRefImageValue was turned into a reference
                                    // value above. Date and date-time values are written through
                                    // the instance and again through Cntx as their string form,
                                    // and clearing also happens on both paths.
                                    if (value != null && value.Defined())
                                    {
                                        inst.PutValue(propName, value);

                                        if (p.Type == AlfaValueType.DateTime
                                            || p.Type == AlfaValueType.Date)
                                        {
                                            Cntx.PutValue(inst.Reference, propName, value.Datum.ToString());
                                        }
                                    }
                                    else
                                    {
                                        inst.ClearValue(propName, false);

                                        if (p.Type == AlfaValueType.DateTime
                                            || p.Type == AlfaValueType.Date)
                                        {
                                            Cntx.ClearValue(inst.Reference, propName);
                                        }
                                    }
                                }
                            }
                            else
                            { // empty
                                inst.ClearValue(propName, false);
                            }
                            bOperationIsSuccessful = true;
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteDebug(LogSubjects.Server, ex.Message);
                        }
                        finally
                        {
                            this.Cntx.EndTransaction(bOperationIsSuccessful);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Recomputes the scores of one indicator row and shows the stored results. Uses the stored
        /// dataset when none is given, and does nothing when read-only, in a wizard, or for a row
        /// that is not an indicator. Scores are written back only for score columns present in the
        /// dataset.
        /// </summary>
        private void ComputeIndicator(int i, AlfaDataSet ds)
        {
            if (ds == null)
            {
                ds = this.dataSet;
            }
            if (ds == null)
            {
                return;
            }

            if (bReadOnly || bWizard)
            {
                return;
            }

            AlfaReference indicatorRef = ds[i].Reference;

            int iClaId = this.Cntx.GetClassId("QuestionaryIndicator");

            if (indicatorRef.ClassId != iClaId) 
            {
                return;
            }

            QuestionnaireIndicatorManager.ComputeQuestionIndicatorScores(
                Cntx, ds[i].Reference);

            double scoreResult = 0d;
            double categoryScore = 0d;
            AlfaDataSet queryRes = null;
            AlfaSql sqlObject = new AlfaSql("QuestionaryIndicator", "QuestionSetScore,QuestionSetCategoryScore");
            sqlObject.Where = " RefStr = '" + SqlText(indicatorRef.ToString()) + "'";
            AlfaInstance thisInstance = this.Cntx.GetInstance(indicatorRef);

            // Runs the score query at most once, even when both columns are present. Scores are
            // rounded to two decimals away from zero; for example, 3.14159 becomes 3.14. When the
            // question set score equals double.MinValue, the category score becomes 0 and the set
            // score stays unrounded.
            void ReadScores()
            {
                if (queryRes != null)
                {
                    return;
                }
                queryRes = this.Cntx.ModelSource.GetDataSet(sqlObject);
                if (queryRes.Count > 0)
                {
                    scoreResult = queryRes.GetReal(0, "QuestionSetScore");
                    categoryScore = queryRes.GetReal(0, "QuestionSetCategoryScore");
                    if (scoreResult == double.MinValue)
                    {
                        categoryScore = 0d;
                    }
                    else
                    {
                        scoreResult = Math.Round(scoreResult, 2, MidpointRounding.AwayFromZero);
                        categoryScore = Math.Round(categoryScore, 2, MidpointRounding.AwayFromZero);
                    }
                }
            }

            if (ds.Columns.Contains("QuestionaryIndicator.QuestionSetScore"))
            {
                ReadScores();
                ds.PutValue(i, "QuestionaryIndicator.QuestionSetScore", scoreResult);
                // The score is written both to the display row and to the instance.
                thisInstance.PutValue("QuestionSetScore", scoreResult);
            }

            if (ds.Columns.Contains("QuestionaryIndicator.QuestionSetCategoryScore"))
            {
                ReadScores();
                ds.PutValue(i, "QuestionaryIndicator.QuestionSetCategoryScore", categoryScore);
                thisInstance.PutValue("QuestionSetCategoryScore", categoryScore);
            }
        }

        /// <summary>
        /// Computes one row when an index is given, otherwise every row of the stored dataset.
        /// Skipped when read-only, in a wizard or without a dataset.
        /// </summary>
        private void ComputeIndicators(int index = -1)
        {
            if (bReadOnly || bWizard)
            {
                return;
            }
            if (this.dataSet == null)
            {
                return;
            }

            if (index > -1)
            {
                ComputeIndicator(index, this.dataSet);
                return;
            }
            for (int i = 0; i < this.dataSet.Count; i++)
            {
                ComputeIndicator(i, this.dataSet);
            }
        }

        /// <summary>
        /// After a rebuild, recomputes the scores of indicator rows whose Answer.Name text differs
        /// from the previous dataset's row with the same reference. Requires ComputeScores, a
        /// previous dataset, an editable view and no wizard. Example: previous text A and new text
        /// B recompute that row; rows missing from the previous build are skipped.
        /// </summary>
        protected void UpdateChangedRows(AlfaDataSet ds)
        {
            if (bReadOnly || bWizard)
            {
                return;
            }
            if (ds == null)
            {
                return;
            }
            if (this.dataSet == null)
            {
                return;
            }

            if (!this.reportDef.ComputeScores)
            {
                return;
            }

            int iClaId = this.Cntx.GetClassId("QuestionaryIndicator");

            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference oneInstanceValue = ds[i].Reference;

                if (oneInstanceValue.ClassId == iClaId)
                {
                    AlfaDataSetRow oldRow = this.dataSet.Rows.FindRowByReference(oneInstanceValue);
                    if (oldRow != null && ds.Columns.Contains("Answer.Name") 
                        && this.dataSet.Columns.Contains("Answer.Name"))
                    {
                        string newAnsw = ds.GetString(i, "Answer.Name");
                        string oldAnsw = oldRow.GetString(this.dataSet.
                            GetColIndex("Answer.Name"), true);

                        if (newAnsw != oldAnsw && this.reportDef.ComputeScores)
                        {
                            // The index refers to the new dataset, which is passed along with it.
                            ComputeIndicator(i, ds);
                        }
                    }
                }
            }
        }
    }
}

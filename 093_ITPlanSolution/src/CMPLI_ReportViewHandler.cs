/*
 * These view handlers serve compliance report views and a class navigator diagram, and the
 * framework finds them through the AlfaClass and AlfaMethod attributes. The QA report handler
 * loads the control set instance, evaluation manager and indicator type into fields when the view
 * is entered. Its control-data and presentation-data callbacks read those fields and return early
 * when no instance was read. The state report handler inherits that setup and draws a different
 * pie chart. The other handlers fill combo controls and preselect the values stored on the view's
 * context reference. The class navigator keeps the chosen class name in a field across its
 * callbacks and draws three columns of boxes, which it stacks downward and fits into the diagram.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Builds a pie chart of indicator values for the controls in view, and offers the policy
    /// classes that narrow it.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class CMPLI_QAReportViewHandler : AlfaExecutable
    {
        /// <summary>
        /// These fields are filled by OnEnterView and read by the later callbacks and by the
        /// subclass. If reading the instance throws, csInst stays null and the callbacks return
        /// early.
        /// </summary>
        protected ComplianceManager cmplMan;
        protected ComplianceCSInstance csInst;
        protected ComplianceEvaluationManager evalMan;
        /// <summary>
        /// Its Range gives the slice labels, and its Reference separates shared controls from the
        /// control set's own controls.
        /// </summary>
        protected IndicatorType indType;
        /// <summary>
        /// Rebuilt on every chart request, so it only holds the controls of the last chart drawn.
        /// </summary>
        protected ComplianceSearchFilter searchFilter;


        public CMPLI_QAReportViewHandler()
        {
        }

        /// <summary>
        /// The base reference is either a control set instance or an object whose "CSInstance"
        /// reference points to one. In both cases the instance is read through cmplMan. Errors go
        /// to the view's error state instead of being thrown, so any fields assigned before the
        /// failure keep their values.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public virtual void OnEnterView(IAlfaView aView)
        {
            try
            {
                this.cmplMan = SolutionFactory.CreateComplianceManager(this.Cntx);
                AlfaReference aRef;
                if (this.Cntx.IsA(aView.BaseReference, "ComplianceControlSetInstance"))
                    this.csInst = this.cmplMan.ReadCSInstance(aView.BaseReference);
                else
                {
                    aRef = this.Cntx.GetRefValue(aView.BaseReference, "CSInstance");
                    this.csInst = this.cmplMan.ReadCSInstance(aRef);
                }

                this.evalMan = new ComplianceEvaluationManager(this.Cntx);
                this.evalMan.ManagerCompliance = true;
                // The indicator type comes from the instance's control set, not from the instance
                // itself.
                aRef = this.Cntx.GetRefValue(this.csInst.ControlSet, "IndicatorType");
                this.indType = this.evalMan.GetIndicatorType(aRef);
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// For a whole control set instance view, this offers every policy class of the instance.
        /// For other views it finds the control instance for the base reference and offers only the
        /// classes of the base-use policies of its policy adjustment.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public virtual void GetClasses(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Without an instance the control is left with no data set.
                if (this.csInst == null)
                    return;
                AlfaStrArray values = new AlfaStrArray();
                if (this.Cntx.IsA(aView.BaseReference, "ComplianceControlSetInstance"))
                    values = this.csInst.Policies.Classes;
                else
                {
                    AlfaRefArray refs = this.csInst.ControlInstances.FindByReference(aView.BaseReference)
                        .PolicyAdjustment.GetBaseUsePolicyReferences();
                    values = this.csInst.Policies[refs].Classes;
                }

                aCtrl.DataSet = Cntx.CreateStringDataSet(values, true, false, false);
                AlfaStrArray selVals = Cntx.GetStrArrayValue(aView.ContextReference, "Classes");
                // Only offered values can become selected. For example, with values {A,B,C} and
                // stored {B,X}, only B is marked and X is ignored.
                for (int i = 0; i < values.Count; i++)
                    if (selVals.Contains(values[i]))
                        aCtrl.DataSet.Select(values[i], true);
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// Returns control references, not class names, and they are used as the chart's search
        /// filter. A control set instance view gives all leaf controls, and any other view gives
        /// the sub-controls of the control found for the base reference. The result is empty when
        /// no instance was read.
        /// </summary>
        protected virtual AlfaRefArray GetSelectedClasses(AlfaPresentationObject anObject)
        {
            if (this.csInst == null)
                return new AlfaRefArray();
            if (this.Cntx.IsA(anObject.BaseReference, "ComplianceControlSetInstance"))
                return this.csInst.ControlInstances.GetLeafControls();
            ComplianceCInstance ci = this.csInst.ControlInstances.FindByReference(anObject.BaseReference);
            return this.cmplMan.GetControlSubControls(ci.Control, true);
        }

        /// <summary>
        /// Counts dataset rows per indicator value for the selected classes and controls, and adds
        /// one slice for each value in the range, in range order.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public virtual void OnGetPiechart(AlfaPresentationObject anObject)
        {
            try
            {
                if (this.csInst == null)
                    return;
                AlfaPresentationBusinessGraphics apbg = (AlfaPresentationBusinessGraphics) anObject;
                AlfaStrArray classes = this.Cntx.GetStrArrayValue(anObject.ContextReference, "Classes");
                // With no classes stored in the context no chart is drawn, and apbg.GraphicObject
                // is left unset.
                if (classes.Count == 0)
                    return;
                this.searchFilter = new ComplianceSearchFilter();
                this.searchFilter.Controls = this.GetSelectedClasses(anObject);
                AlfaDataSet cmplDataSet = this.evalMan.CreateComplianceIndicatorDataSet(this.csInst, 
                    classes, this.searchFilter);
                AlfaPiechartGraphics piegr = new AlfaPiechartGraphics();
                piegr.ShowPersents = true;
                piegr.Units = "%";
                piegr.Header = SolTr.Translate("Quality Assessment");
                apbg.GraphicObject = piegr;
                AlfaStrArray values = new AlfaStrArray();
                // The range is copied and an empty string is appended, so rows with no semantic
                // value get their own slice. For example, a range {Good, Poor} gives three slices:
                // Good, Poor and Completion Pending.
                values.Set(this.indType.Range);
                values.Add("");
                for (int i = 0; i < values.Count; i++)
                {
                    AlfaDataSetRowArray rows = cmplDataSet.FindRowsByValue("SemanticValue", values[i]);
                    // The slice size is the number of rows whose SemanticValue equals the label
                    // value.
                    AlfaPiechartItem pieitem = new AlfaPiechartItem(rows.Count);
                    pieitem.Text = values[i];
                    if (pieitem.Text == "")
                        pieitem.Text = SolTr.Translate("Completion Pending");
                    piegr.PiechartData.Add(pieitem);
                }

                // Counts rows tagged with an IndicatorType other than this set's own. Rows with
                // any other tag are not counted. This count does not depend on the value slices
                // above, so one row can add to both.
                int notRelCount = 0;
                for (int i = 0; i < cmplDataSet.Count; i++)
                {
                    AlfaDataSetRow row = cmplDataSet[i];
                    if (row.Tag is IndicatorType)
                        if (!((IndicatorType) row.Tag).Reference.Equals(this.indType.Reference))
                            notRelCount++;
                }

                // The shared slice is added only when at least one such row exists.
                if (notRelCount > 0)
                {
                    AlfaPiechartItem pieitem = new AlfaPiechartItem(notRelCount);
                    pieitem.Text = SolTr.Translate("Shared Controls");
                    piegr.PiechartData.Add(pieitem);
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }
    }

    /// <summary>
    /// Reuses the base class's entry setup, class list and control filter, and replaces the chart
    /// with a two-slice completion chart.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class CMPLI_StateReportViewHandler : CMPLI_QAReportViewHandler
    {
        public CMPLI_StateReportViewHandler()
        {
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public override void OnGetPiechart(AlfaPresentationObject anObject)
        {
            try
            {
                if (this.csInst == null)
                    return;
                AlfaPresentationBusinessGraphics apbg = (AlfaPresentationBusinessGraphics) anObject;
                AlfaStrArray classes = this.Cntx.GetStrArrayValue(anObject.ContextReference, "Classes");
                if (classes.Count == 0)
                    return;
                this.searchFilter = new ComplianceSearchFilter();
                this.searchFilter.Controls = this.GetSelectedClasses(anObject);
                AlfaDataSet cmplDataSet = this.evalMan.CreateComplianceIndicatorDataSet(
                    this.csInst, classes, this.searchFilter);
                AlfaPiechartGraphics piegr = new AlfaPiechartGraphics();
                piegr.ShowPersents = true;
                piegr.Units = "%";
                piegr.Header = SolTr.Translate("Completion State");
                apbg.GraphicObject = piegr;
                // Pending rows are those with an empty SemanticValue, and complete is every other
                // row. For example, 10 rows with 4 empty give Pending 4 and Complete 6. Both
                // slices are added even when one of them is zero.
                AlfaDataSetRowArray rows = cmplDataSet.FindRowsByValue("SemanticValue", "");
                AlfaPiechartItem pieitem = new AlfaPiechartItem(rows.Count);
                pieitem.Text = SolTr.Translate("Completion Pending");
                piegr.PiechartData.Add(pieitem);

                pieitem = new AlfaPiechartItem(cmplDataSet.Count - rows.Count);
                pieitem.Text = SolTr.Translate("Complete");
                piegr.PiechartData.Add(pieitem);
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }
    }

    /// <summary>
    /// Fills combo controls for control set, domain and instance status, and preselects the value
    /// stored on the view's context reference.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class CMPL_InstancesViewHandler : AlfaExecutable
    {
        public CMPL_InstancesViewHandler()
        {
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetControlSets(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Only control sets whose Status equals the approved release status are listed,
                // and the query is also given the user's mandate mask.
                string where = "Status = '" + Cntx.ReleaseStatusManager.GetApprovedStatus("ComplianceControlSet") + "'";
                AlfaSql req = new AlfaSql("ComplianceControlSet", "Name", "Name");
                req.Where = where;
                req.Mandates = Cntx.UserMandateMask;
                AlfaDataSet ds = Cntx.GetDataSet(req);
                AlfaReference csRef = Cntx.GetRefValue(aView.ContextReference, "ControlSet");
                // An empty stored reference leaves no row selected.
                if (!csRef.IsEmpty)
                    ds.Select(csRef, true);
                aCtrl.DataSet = ds; 
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetDomains(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaSql req = new AlfaSql("ComplianceDomain", "Name", "Name");
                AlfaDataSet ds = Cntx.GetDataSet(req);
                // The extra row is added after the query rows, and its first value holds the
                // translated "Domain-Independent" text.
                AlfaDataSetRow row = ds.AddEmptyRow();
                row.Values[0].Set(SolTr.Translate("Domain-Independent"));
                ds.Select(Cntx.GetRefValue(aView.ContextReference, "Domain"), true);
                aCtrl.DataSet = ds;
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetCSInstanceStates(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Status choices come from the artifact manager for the control set instance
                // class, and the stored "Status" string is selected among them.
                aCtrl.DataSet = ArtifactManager.CreateStatusDataSet(Cntx, aView.BaseReference,
                    "ComplianceControlSetInstance", true, false);
                string val = Cntx.GetStrValue(aView.ContextReference, "Status", false);
                aCtrl.DataSet.Select(val, true);
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }
    }

    /// <summary>
    /// Offers the policy classes of the control set instance that is the view's base reference
    /// itself.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class CMPL_UserEvaluationsViewHandler : AlfaExecutable
    {
        public CMPL_UserEvaluationsViewHandler()
        {
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetClasses(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                ComplianceManager cmplMan = SolutionFactory.CreateComplianceManager(this.Cntx);
                ComplianceCSInstance csInst = cmplMan.ReadCSInstance(aView.BaseReference);
                AlfaStrArray values = csInst.Policies.Classes;
                aCtrl.DataSet = Cntx.CreateStringDataSet(values, true, false, false);
                string val = Cntx.GetStrValue(aView.ContextReference, "Class");
                // A stored class that is no longer offered is cleared from the context and an
                // empty value is selected. For example, with classes {A,B} and a stored C, the
                // context is cleared and "" is selected.
                if (!values.Contains(val))
                {
                    val = "";
		            Cntx.ClearValue(aView.ContextReference, "Class");
                }
                aCtrl.DataSet.Select(val, true);
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }
    }

    /// <summary>
    /// Offers the life-cycle status names of the class that the control's parameters name.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class COMCT_ViewHandler : AlfaExecutable
    {
        public COMCT_ViewHandler()
        {
        }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetStatuses(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                ObjectLifeCycle classOLC = ObjectLifeCycleManager.GetClassLifeCycle(this.Cntx, aCtrl.Parameters);
                // When no life cycle is found, the control gets no data set.
                if (classOLC == null)
                    return;
                AlfaStrArray lst = classOLC.GetStatusNames();
                string val = Cntx.GetStrValue(aView.ContextReference, "Status", false);
                aCtrl.DataSet = Cntx.CreateStringDataSet(lst, false, true, false);
                // The names are translated after the data set is built and before the stored
                // status is selected.
                CommonUtil.TranslateMMDataSet(aCtrl.DataSet);
                aCtrl.DataSet.Select(val, true);
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }
    }

    /// <summary>
    /// Lets the user pick a class and draws its related classes in three columns. Clicking an area
    /// re-centres the diagram on that area's class.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class ClassNavigatorView_ViewHandler : AlfaExecutable
    {
        /// <summary>
        /// Recreated in OnGetPresentationData before each drawing, because
        /// DrawLayerDiagramObjectsForClassNavigator creates nodes through it.
        /// </summary>
        private TreeMapReport.TreeMapReportRenderHelper helper;
        /// <summary>
        /// Supplies the margins, heights, widths and colours used by the whole layout.
        /// </summary>
        TreeMapReportDef reportDef = new TreeMapReportDef();
        /// <summary>
        /// Holds the current centre class across callbacks. It is set on entry, by the combo box
        /// selection and by navigation.
        /// </summary>
        private string className = "SEMANTICCLASS";

        public ClassNavigatorView_ViewHandler()
        {
        }

        #region handlers (GUI, datamodel, graphic view)

        /// <summary>
        /// A defined external value "ClassNameForClassNavigator" takes priority. If the key exists
        /// but its value is undefined, className keeps its current value. Otherwise the class of
        /// the base reference is used, and "SEMANTICCLASS" is the fallback when that is empty.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                AlfaHashTable ht = ((AlfaView) aView).ExternalValueHash;
                if (ht != null && ht.ContainsKey("ClassNameForClassNavigator"))
                {
                    AlfaValue val = (AlfaValue) ht["ClassNameForClassNavigator"];
                    if (val.Defined())
                        this.className = (string) val.Datum;
                }
                else
                {
                    className = this.Cntx.GetClassName(aView.BaseReference);
                    if (string.IsNullOrEmpty(className))
                        className = "SEMANTICCLASS";
                }
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// Lists only model classes that have a table, so non-table classes can never be chosen.
        /// The row whose name equals className exactly is marked selected.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetClasses(PrideRen.AlfaView aView, PrideRen.IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet ds = new AlfaDataSet("NAME");
                for (int i = 0; i < Cntx.ModelSource.Classes.Count; i++)
                {
                    if (Cntx.ModelSource.Classes[i].HasTable)
                    {
                        AlfaDataSetRow dataSetRow = ds.AddRow(Cntx.ModelSource.Classes[i].Name);
                        if (this.className == Cntx.ModelSource.Classes[i].Name)
                            dataSetRow.IsSelected = true;
                    }
                }

                aCtrl.DataSet = ds;
            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc, AppError.Error);
            }
        }


        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetPresentationData(AlfaPresentationDiagram anObject)
        {
            try
            {
                // The first selected row of "cmbClasses" overrides className. When nothing is
                // selected, the previous value is kept.
                AlfaControl ctrl = anObject.View.FindControlByName("cmbClasses");
                if (ctrl != null && ctrl.DataSet != null)
                {
                    AlfaIntArray indxes = ctrl.DataSet.SelectedIndexes;
                    if (indxes.Count > 0 && indxes[0] > -1)
                        this.className = ctrl.DataSet.GetString(indxes[0], "NAME");
                }

                helper = new TreeMapReport.TreeMapReportRenderHelper(Cntx, reportDef, null, new AlfaRefArray());
                anObject.Diagram = this.CreateDiagramForClassNavigator(anObject, anObject.BaseReference,
                    this.className);
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        /// <summary>
        /// Handles only the "Navigate" action. The class of the clicked area becomes the centre
        /// class, and the same view is reopened as a graphic view with an empty reference and
        /// rescanned.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "Navigate")
                {
                    if (anObject.SelectedArea == null)
                        return;
                    int classId = anObject.SelectedArea.Reference.ClassId;
                    AlfaClass aClass = this.Cntx.ModelSource.FindClassById(classId);

                    // Areas whose class is unknown or has no table are ignored, and no navigation
                    // is set up for them.
                    if (aClass == null || !aClass.HasTable)
                        return;

                    this.className = aClass.Name;
                    anObject.SelectedArea = null;
                    anObject.View.DeepRescan();
                    string vName = anObject.View.ViewDef.Name;
                    anInfo.View = "GraphicView:" + vName;
                    anInfo.RescanAfterExecution = true;
                    anInfo.RescanGUIAfterExecution = true;
                    anInfo.Reference = AlfaReference.Empty;
                    anInfo.NextOperation = ButtonOperation.OpenDiagram;
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }
        #endregion


        /// <summary>
        /// Creates a landscape diagram in the default format. The left, central and right lanes
        /// from AlfaClassNavigator are drawn as columns 0, 1 and 2. Each column stacks its boxes
        /// downward from the top margin, and the diagram height grows to the tallest column.
        /// </summary>
        public AlfaDiagram CreateDiagramForClassNavigator(AlfaPresentationDiagram anObject,
            AlfaReference aBaseRef, string className)
        {
            AlfaDiagram diagram = anObject.CreateDiagram();
            diagram.BaseReference = aBaseRef;
            diagram.Landscape = true;
            diagram.SetFormat(AlfaDiagramFormat.DefaultFormatName);
            // An empty name returns the formatted diagram with no content.
            if (string.IsNullOrEmpty(className))
                return diagram;
            // The width starts as the diagram's own width, so in practice only the height can grow
            // at the end.
            System.Drawing.Size size = new System.Drawing.Size(0, 0);
            size.Width = diagram.Width;
            AlfaDPoint startPoint = new AlfaDPoint(reportDef.Margin, reportDef.Margin);
            int totalHeight = reportDef.Margin;
            int maxHeight = reportDef.Margin;
            //draw rectangle with class items

            string nodeSource =
                SolutionOptionsManager.GetUserItemSource(this.Cntx, "ReportItems:ClassItem");

            if (!string.IsNullOrEmpty(className))
            {
                AlfaClass aClass = this.Cntx.ModelSource.FindClassByName(className);
                if (aClass != null)
                {
                    AlfaClassNavigator navigator = new AlfaClassNavigator(this.Cntx.ModelSource, false);
                    LaneInfo left = navigator.CreateLeftLane(aClass);
                    LaneInfo central = navigator.CreateCentralLane(aClass);
                    LaneInfo right = navigator.CreateRightLane(aClass);
                    TreeMapNodeArray nodes = new TreeMapNodeArray();
                    startPoint = new AlfaDPoint(reportDef.Margin, reportDef.Margin);
                    totalHeight = reportDef.Margin;

                    // Each central item continues totalHeight from the current startPoint.Y, so
                    // every item's height reaches maxHeight and the boxes are placed one under
                    // another through startPoint.Y.
                    if (central.Items != null)
                    {
                        // Central boxes are drawn with an empty node array, so each one shows only
                        // its class name as a caption.
                        for (int i = 0; i < central.Items.Count; i++)
                        {
                            ItemInfo ii = (ItemInfo) central.Items[i];
                            totalHeight = (int) startPoint.Y;
                            nodes = new TreeMapNodeArray();
                            totalHeight = totalHeight + DrawLayerDiagramObjectsForClassNavigator(diagram,
                                startPoint, nodes, nodeSource, 1, ii.ClassName);
                            totalHeight = totalHeight + reportDef.Margin;
                            startPoint.Y = totalHeight;
                        }

                        if (maxHeight < totalHeight)
                            maxHeight = totalHeight;
                    }

                    // Each column restarts at the top margin so all three columns start at the
                    // same height.
                    startPoint = new AlfaDPoint(reportDef.Margin, reportDef.Margin);
                    totalHeight = reportDef.Margin;
                    if (left.Items != null)
                    {
                        for (int j = 0; j < left.Items.Count; j++)
                        {
                            ItemInfo item = (ItemInfo) left.Items[j];
                            nodes = new TreeMapNodeArray();
                            if (item != null && item.Relations != null)
                            {
                                AlfaClass aProgenitors =
                                    this.Cntx.ModelSource.FindClassByName(item.ClassName);
                                for (int k = 0; k < item.Relations.Count; k++)
                                {
                                    // Adds one node per relation, built on a temporary instance of
                                    // the item's class and captioned with the relation's property
                                    // name.
                                    TreeMapNode currentNode =
                                        new TreeMapNode(this.Cntx.ModelSource.CreateTmpInstance(aProgenitors).Reference);
                                    currentNode.Caption = item.Relations[k].PropName;
                                    nodes.Add(currentNode);
                                }
                            }

                            totalHeight = totalHeight + DrawLayerDiagramObjectsForClassNavigator(diagram,
                                startPoint, nodes, nodeSource, 0, item.ClassName);
                            totalHeight = totalHeight + reportDef.Margin;
                            startPoint.Y = totalHeight;
                        }

                        if (maxHeight < totalHeight)
                            maxHeight = totalHeight;
                    }

                    startPoint = new AlfaDPoint(reportDef.Margin, reportDef.Margin);
                    totalHeight = reportDef.Margin;
                    if (right.Items != null)
                    {
                        startPoint = new AlfaDPoint(reportDef.Margin, reportDef.Margin);
                        for (int k = 0; k < right.Items.Count; k++)
                        {
                            // If one right-lane item fails, it is skipped without moving
                            // startPoint.Y, so the next item is drawn at the same height.
                            try
                            {
                                ItemInfo item = (ItemInfo) right.Items[k];
                                nodes = new TreeMapNodeArray();
                                if (item != null && item.Relations != null)
                                {
                                    AlfaClass aDependants = this.Cntx.ModelSource.FindClassByName(item.ClassName);
                                    for (int i = 0; i < item.Relations.Count; i++)
                                    {
                                        TreeMapNode currentNode =
                                            new TreeMapNode(this.Cntx.ModelSource.CreateTmpInstance(aDependants)
                                                .Reference);
                                        currentNode.Caption = item.Relations[i].PropName;
                                        nodes.Add(currentNode);
                                    }
                                }

                                totalHeight = totalHeight + DrawLayerDiagramObjectsForClassNavigator(diagram,
                                    startPoint, nodes, nodeSource, 2, item.ClassName);
                                totalHeight = totalHeight + reportDef.Margin;
                                startPoint.Y = totalHeight;
                            }
                            catch (Exception)
                            {
                            }
                        }

                        if (maxHeight < totalHeight)
                            maxHeight = totalHeight;
                    }

                    // The overall height is the bottom of the tallest column. For example, columns
                    // ending at 120, 200 and 90 give 200.
                    totalHeight = maxHeight;
                }
            }

            // When the class is not found, totalHeight is still just the margin.
            size.Height = totalHeight;
            diagram.PagePresenter = new DiagramPagePresenterLeafNode();

            // The diagram is only enlarged, never shrunk.
            if (diagram.Height < size.Height)
                diagram.Height = size.Height;
            if (diagram.Width < size.Width)
                diagram.Width = size.Width;
            return diagram;
        }


        /// <summary>
        /// Draws one captioned rectangle with the nodes stacked inside it and returns its height.
        /// The caller adds this height to move down its column.
        /// </summary>
        private int DrawLayerDiagramObjectsForClassNavigator(AlfaDiagram aDiagram, AlfaDPoint aStartPoint,
            TreeMapNodeArray nodes, string aNodeSource, int row = 1, string caption = "")
        {
            // Each column is a third of the diagram width less two margins. For example, width 900
            // and margin 10 give a cell width of 280, so rows 1 and 2 start at X 300 and 600. Row
            // 0 keeps the X of the start point it was given.
            int freeWidth = (aDiagram.Width / 3) - reportDef.Margin * 2;
            int cellWidth = (aDiagram.Width / 3) - reportDef.Margin * 2;

            if (row > 0)
                aStartPoint.X = row * (cellWidth + reportDef.Margin * 2);

            int rowCount = nodes.Count;
            // The height is two margins plus the item heights with a space between each pair. For
            // example, margin 10, height 20, space 5 and 3 nodes give 20 + 2*25 + 20 = 90. With 0
            // nodes the result is two margins minus one space.
            int rectHeight = reportDef.Margin + reportDef.Margin +
                             (rowCount - 1) * (reportDef.MediumHeight + reportDef.Space) + reportDef.MediumHeight;
            int rectWidth = freeWidth;
            AlfaDRect rect = new AlfaDRect(aStartPoint, new AlfaDSize(rectWidth, rectHeight));
            AlfaDiagramNode parent = (AlfaDiagramNode) aDiagram.CreateObject("Rectangle", rect);
            parent.Text = caption;
            parent.BackColor = reportDef.AreaBackColor;
            parent.TextAttr.Bold = true;
            parent.TextAttr.Name = "Arial";
            parent.TextAttr.Size = 8;
            parent.TextAttr.HorAlign = HorAlignment.Left;
            parent.TextAttr.Color = System.Drawing.Color.DarkGray;

            AlfaDPoint newStartPoint = aStartPoint;
            AlfaDSize newSize = new AlfaDSize(reportDef.ItemWidth, reportDef.MediumHeight);
            IEnumerator iterator = nodes.GetEnumerator();
            int i = 0;

            while (iterator.MoveNext())
            {
                TreeMapNode node = (TreeMapNode) iterator.Current;
                // The i-th node is placed i item steps below the top margin. Because j is always
                // 0, every node sits in one column just inside the rectangle's left margin.
                newStartPoint.Y = aStartPoint.Y + reportDef.Margin + i * (reportDef.MediumHeight + reportDef.Space);
                int j = 0;
                newStartPoint.X = aStartPoint.X + reportDef.Margin + j * (reportDef.ItemWidth + reportDef.Space);
                // The node is created from the user item source, its "Image" text is set to the
                // caption, and it is grouped under the rectangle.
                AlfaDiagramUserItem subChild = this.helper.CreateNode(aDiagram, node, newStartPoint, 
                    0.0, aNodeSource);
                subChild.SetText("Image", node.Caption);
                subChild.SetGroupOwner(parent);
                i++;
            }

            return rectHeight;
        }
    }
}

/*
 * Renders a tree map diagram for a presentation object. On each data request it restores any saved
 * selection and works out the base reference from the view context or the master reference. It
 * then builds a TreeMap from the report definition and passes it to a render helper, which
 * produces the diagram and, when configured, a legend. The selected object is state shared across
 * calls: the ShowConnectedItems action sets it, OnGetData uses it to choose the highlighted
 * references, and OnSaveRunTimeSettings and RestoreSettings persist it as a "SelectedObject:"
 * line. A class-navigation variant fills a class combo box and renders the class chosen there.
 */
using System;
using System.Threading;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class InternalTreeMapReport : AlfaExecutable
    {
        /// <summary>
        /// Rebuilt from scratch on every OnGetData, so it only reflects the latest request.
        /// </summary>
        private TreeMap tree;
        private TreeMapReportDef reportDef = new TreeMapReportDef();
        /// <summary>
        /// Empty means no connected-items selection. It is set by the ShowConnectedItems action or
        /// restored from run-time settings.
        /// </summary>
        private AlfaReference selectedObject = AlfaReference.Empty;
        /// <summary>
        /// Kept between calls and replaced only when selectedObject is non-empty, so otherwise the
        /// previous list (initially empty) is passed to the helper again.
        /// </summary>
        private AlfaRefArray selectedObjects = new AlfaRefArray();

        public InternalTreeMapReport()
        {
        }

        /// <summary>
        /// Reads the report definition from the control XML and hides the ShowConnectedItems button
        /// unless the layout is LayerDiagram.
        /// </summary>
        void Init(AlfaPresentationObject anObject, AlfaReference aBaseRef)
        {
            DiagramViewManager.CreateSaveSilverlightButton(anObject);
            reportDef.ReadXml(anObject.Control.XmlDef);
            AlfaButton connectedObjectsButton =
                anObject.FindButtonByName("ShowConnectedItems");
            if (connectedObjectsButton != null &&
                reportDef.Layout != TreeMapLayout.LayerDiagram)
            {
                connectedObjectsButton.Visible = false;
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDiagram anObject)
        {
            try
            {
                string config = "";
                // Runs before selectedObject is read further down, so a restored selection takes
                // effect in this same request.
                if (anObject.RestoreSettings)
                    RestoreSettings(anObject);

                AlfaReference baseRef = anObject.View.
                    GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
                baseRef = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
                AlfaReference masterRef = anObject.MasterReference;
                // A non-empty master reference overrides the context selector value as the base of
                // the tree.
                if (!masterRef.IsEmpty)
                    baseRef = masterRef;

                TreeMapReport.TreeMapReportRenderHelper helper;
                AlfaReport report = (AlfaReport)anObject.View.ViewDef.OwnerTag;

                bool classNavigatorView = false;
                // The class-navigation variant is recognised by having no owning report plus this
                // fixed presentation object name.
                if (report == null && anObject.Name == "TreeMapReport_ClassNavigation")
                {
                    classNavigatorView = true;

                    var cmbClasses = anObject.View.FindControl("cmbClasses");
                    if (cmbClasses != null)
                    {
                        try
                        {
                            // The preselected class name comes from the view's external values if
                            // that key is present, otherwise from the thread's named data slot.
                            // Any exception is swallowed and leaves config as "".
                            if (anObject.View.ExternalValueHash
                                .ContainsKey("ClassNameForClassNavigator"))
                            {
                                AlfaValue value =
                                    (AlfaValue)anObject.View.ExternalValueHash["ClassNameForClassNavigator"];
                                if (value.Defined())
                                    config = (string)value.Datum;
                            }
                            else
                                config = (string)Thread
                                    .GetData(Thread.GetNamedDataSlot("ClassNameForClassNavigator"));
                        }
                        catch (Exception) { }

                        // On the first request the combo is empty. It is filled with every model
                        // class that has a table, and the row whose name equals config is marked
                        // selected. The base reference is cleared so the diagram is drawn for the
                        // class, not an object.
                        if (cmbClasses.DataSet == null ||
                            cmbClasses.DataSet.Count == 0)
                        {
                            var rowSet = new AlfaDataSet("NAME");

                            for (int i = 0; i < Cntx.ModelSource.Classes.Count; i++)
                                if (Cntx.ModelSource.Classes[i].HasTable)
                                {
                                    var row = rowSet.AddRow(
                                        Cntx.ModelSource.Classes[i].Name);

                                    if (config == Cntx.ModelSource.Classes[i].Name)
                                    {
                                        row.IsSelected = true;
                                    }
                                }

                            cmbClasses.DataSet = rowSet;
                            baseRef = AlfaReference.Empty;
                        }
                        else
                        {
                            // On later requests the first selected row supplies the class name. If
                            // no row is selected, config keeps the value read above and baseRef is
                            // left unchanged.
                            for (int i = 0; i < cmbClasses.DataSet.Count; i++)
                                if (cmbClasses.DataSet[i].IsSelected)
                                {
                                    config = cmbClasses.DataSet.GetString(i, "NAME");
                                    baseRef = AlfaReference.Empty;
                                    break;
                                }
                        }
                    }
                    else
                    {
                        config = "";
                    }
                }

                // A report bound to a class renders nothing without a base object. The early
                // return leaves anObject.Diagram as it was.
                if (report != null && !string.IsNullOrEmpty(report.ApplyToClass) &&
                    baseRef.IsEmpty && !classNavigatorView)
                    return;

                // Init runs only while the definition reports it is not yet initialized.
                if (!reportDef.Initialized)
                    Init(anObject, baseRef);

                tree = new TreeMap(Cntx, reportDef);
                tree.CreateTree(anObject, baseRef, anObject.ContextReference);

                // With a stored selection, the tree resolves which references count as selected.
                // For example, a restored "SelectedObject:" entry yields the set passed to the
                // helper below.
                if (!selectedObject.IsEmpty)
                {
                    selectedObjects = tree.GetSelectedReferences(selectedObject);
                }

                helper = new TreeMapReport.TreeMapReportRenderHelper(
                    Cntx, reportDef, tree, selectedObjects);

                AlfaDiagram diagram = null;

                if (!classNavigatorView)
                {
                    diagram = helper.CreateDiagram(anObject, baseRef);
                }
                else
                {
                    diagram = helper.CreateDiagramForClassNavigator(
                        anObject, baseRef, config);
                }

                if (diagram != null)
                {
                    diagram.Dirty = true;
                    diagram.SuppressRescan = true;
                    diagram.Rescan();
                }

                // Assigned even when null, which replaces any earlier diagram on the presentation
                // object.
                anObject.Diagram = diagram;

                // The legend is built from the same reportDef rules that drove the rendering.
                if (reportDef.ShowLegend)
                    CreateLegend(anObject);
            }
            catch (Exception e)
            {
                // Failures are shown in the caption bar rather than propagated. The object keeps
                // whatever diagram it had before the failure.
                anObject.CaptionBarException = e;
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public virtual void OnExecuteAction(AlfaPresentationDiagram anObject,
            PrideRen.AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "ShowConnectedItems":
                        // Only the first selected item is used. An empty selection throws, which
                        // the catch records in ErrorState. The new value takes effect on the next
                        // OnGetData.
                        selectedObject = anObject.GetSelection()[0];
                        break;

                    case "GenerateSLXML":
                        DiagramViewManager.SaveSilverlightXML(anObject);
                        break;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public virtual void OnBeforeNavigate(AlfaPresentationDiagram anObject,
            PrideRen.AlfaActionInfo anInfo)
        {
            try
            {
                // Only a selected area with a non-empty NavigationUrl is redirected. The URL is
                // placed in anInfo.View; otherwise navigation proceeds unchanged.
                if (anObject.SelectedArea != null &&
                    !string.IsNullOrEmpty(anObject.SelectedArea.NavigationUrl))
                {
                    anInfo.SetOperation(ButtonOperation.NavigateToExternalUrl);
                    anInfo.View = anObject.SelectedArea.NavigationUrl;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnSaveRunTimeSettings")]
        public void OnSaveRunTimeSettings(AlfaPresentationObject anObject)
        {
            try
            {
                // Nothing is written when no object is selected, so existing solution settings are
                // left untouched.
                if (!selectedObject.IsEmpty)
                {
                    AlfaStrArray myValues = new AlfaStrArray();
                    myValues.Add("SelectedObject:" + selectedObject.ToString());
                    anObject.RunTimeSettings.SolutionSettings = myValues;
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Returns false only when there are no settings. It returns true even if parsing fails
        /// part way, since errors are swallowed.
        /// </summary>
        bool RestoreSettings(AlfaPresentationObject anObject)
        {
            if (anObject.RunTimeSettings == null ||
                anObject.RunTimeSettings.SolutionSettings == null)
                return false;

            try
            {
                var lines = (AlfaStrArray)anObject.RunTimeSettings.SolutionSettings;

                for (int i = 0; i < lines.Count; i++)
                {
                    // Each line is split on ':'. For example, "SelectedObject:X" gives words[0]
                    // "SelectedObject" and words[1] "X". Lines with other keys are ignored.
                    AlfaStrArray words = new AlfaStrArray(lines[i], ':');
                    switch (words[0])
                    {
                        case "SelectedObject":
                            selectedObject = new AlfaReference(words[1]);
                            break;
                    }
                }
            }
            catch { }
            return true;
        }

        protected void CreateLegend(AlfaPresentationObject anObject)
        {
            AlfaPOLegend legend = anObject.CreateLegend();

            // Each rule group is added to the legend only when it has at least one rule.
            if (reportDef.ColorRules.Count > 0)
                ReportColorRule.AddToLegend(legend, reportDef.ColorRules);

            if (reportDef.SizeRules.Count > 0)
                ReportSizeRule.AddToLegend(legend, reportDef.SizeRules);

            if (reportDef.IndicatorRules.Count > 0)
                ReportIndicatorRule.AddToLegend(legend, reportDef.IndicatorRules);

            // The size entry appears only for rectangular tree maps that have size legend text. It
            // is drawn as a transparent rectangle with a border.
            if (reportDef.IsRectangularTreeMap &&
                !QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(reportDef.SizeLegendText))
            {
                var group = legend.CreateGroup(
                    SolTr.Translate("Size"));

                var shape = group.CreateRectangle(
                    Tr.TranslateMM(reportDef.SizeLegendText), System.Drawing.Color.Transparent);
                shape.DrawBorder = true;
            }
        }
    }
}

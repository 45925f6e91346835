/*
 * Edits a report built from a widget's view. On entry it keeps the report's original view
 * definition and reads a WidgetReportDef from the root widget control, creating the view first if
 * that control is missing. The explorer tree shows the report as its root node, with child nodes
 * for picture queries and for field definitions. Selecting a node puts a matching descriptor in
 * the property grid. The descriptor's change events reach OnNodeChanged, which can reload the
 * report from its source widget and rebuild the tree. A confirmed exit serializes the report back
 * into the control; a cancelled one puts the original view definition back.
 */
using System;
using System.Xml;

using AlfaCore;
using AlfaCore.Widget;

using PrideRen;
using PrideRen.Expand;

using QuanoLix;
using QuanoLix.Utilities;
using QuanoLix.Widgets;

using ITPlanSolution;
using ZendeLin.Expand;

namespace FenmeTo
{
    [AlfaClass("EditorHandler")]
    public class WidgetReportDesignerWeb : WebReportDesignerBase
    {
        /// <summary>
        /// Replaced on entry and by a paste. Tree nodes hold it as their Tag, and OnExitView
        /// serializes whichever instance is current.
        /// </summary>
        WidgetReportDef report;
        /// <summary>
        /// Restored when the view is cancelled; captured when the view is entered.
        /// </summary>
        AlfaViewDef originalViewDef;

        public WidgetReportDesignerWeb(): base ()
        {
        }

        [AlfaMethodAttribute("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                InitBase(aView) ;

                // The reference is kept before any normalization so that a cancelled exit can
                // assign it back.
                originalViewDef = alfaReport.ViewDef;

                ms = Cntx.ModelSource;

                // First set default values on alfaReport.ViewDef
                WidgetReport.NormalizeViewDef(report, alfaReport.ViewDef);

                report = new WidgetReportDef();

                // If the view has no root widget control, the view is created and the lookup runs
                // again, so ReadXml below always gets a control definition.
                controlDef = AlfaWidgetManager.GetRootControlDef(alfaReport.ViewDef);

                if (controlDef == null)
                {
                    WidgetReport.CreateView(ms, alfaReport);
                    controlDef = AlfaWidgetManager.GetRootControlDef(alfaReport.ViewDef);
                }

                report.ReadXml(controlDef.XmlDef);
                // ReadXml must come first, because InitDesignTime works on the definition just
                // loaded.
                report.InitDesignTime(ms, alfaReport);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethodAttribute("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, System.Boolean bRes)
        {
            if (bRes == false)
            {
                // On cancel, the view definition captured on entry is restored and nothing is
                // serialized.
                alfaReport.ViewDef = originalViewDef;
                return;
            }

            try
            {
                if (this.report != null)
                {
                    // Design-time data is completed before normalization and serialization, so the
                    // XML written out reflects the finished state.
                    this.report.CompleteDesignTime(alfaReport);

                    // First set default values on alfaReport.ViewDef
                    WidgetReport.NormalizeViewDef(report, alfaReport.ViewDef);

                    controlDef.XmlDef = XmlSerializableUtils.WriteXml(this.report);
                    this.reportDesigner.SetChanges(this.alfaReport);
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethodAttribute("EditorHandler", "OnGetExplorerMenu")]
        public override void OnGetExplorerMenu(AlfaPresentationDesignTree anObject, AlfaExplNode aNode, WebDesignerMenu aMenu)
        {
            // Because RescanTree assigns reportRoot, the root node receives the base class's
            // "Rescan Tree" entry.
            base.OnGetExplorerMenu(anObject, aNode, aMenu);
        }

        [AlfaMethodAttribute("EditorHandler", "OnButtonClick")]
        public void OnRemoveFieldsStyles(IAlfaView aView, IAlfaControl aBtn)
        {
            // Needs a report with a source widget name. The widget is then looked up by that name,
            // and the method stops quietly if the widget or its view definition is missing.
            if (report == null || this.report.SourceWidgetName.IsEmptyOrNull())
            {
                return;
            }
            AlfaWidget widget = ms.ViewManager.GetWidgetDef(this.report.SourceWidgetName);
            if (widget == null || widget.ViewDef == null)
            {
                return;
            }
            report.ResetFieldStyles(widget.ViewDef);
            // Rebuilt with no object to select, so the reset field nodes appear but none is
            // selected.
            RescanTree(dTree, null);
        }

        protected override void RescanTree(AlfaPresentationDesignTree aTree, Object aSelObj)
        {
            try
            {
                dTree = aTree;
                errors.Clear();

                // The whole tree is cleared first, so each rescan rebuilds every node from the
                // current report.
                AlfaExplNode rootNode = (AlfaExplNode)dTree.Explorer.RootNode;
                rootNode.Clear();
                // Without a source widget the root reads "Select widget" and uses the report
                // picture; otherwise it shows the widget's name and the widget picture.
                string caption = report.SourceWidgetName.IsEmptyOrNull() ? SolTr.Translate("Select widget") : this.report.SourceWidgetName;
                this.reportRoot = (AlfaExplNode)rootNode.CreateNode(caption);
                this.reportRoot.Tag = this.report;
                this.reportRoot.ClearNodes();
                this.reportRoot.Picture = this.report.SourceWidgetName.IsEmptyOrNull() ? "RDReport" : "Widget.png";
                this.reportRoot.HasMenu = true; // This has context menu.

                // Picture query nodes are added before field nodes, and both keep the order of the
                // report's lists.
                foreach (ReportQueryDef reportQueryDef in report.PictureQueries)
                {
                    AlfaExplNode child;
                    child = (AlfaExplNode)this.reportRoot.CreateNode(reportQueryDef.Name);
                    child.Picture = "Query_Picture.png";
                    child.Tag = reportQueryDef;
                    child.Text = reportQueryDef.Name;
                    child.HasMenu = true; // This has a context menu

                    // Selection matches by reference, so only the exact object passed as aSelObj
                    // gets selected as its node is created.
                    if (aSelObj == reportQueryDef)
                    {
                        SelectNode(child);
                    }
                }

                foreach (WidgetReportDef.WidgetFieldDef fieldDef in this.report.FieldDefs)
                {
                    CreateFieldNode(this.reportRoot, fieldDef, aSelObj);
                }
                this.reportRoot.IsExpanded = true;

                if (aSelObj == report)
                    SelectNode(this.reportRoot);
            }
            catch (Exception e)
            {
                // A failure stops the rebuild partway and is only recorded in errors.
                errors.Add(e.Message);
            }

        }

        private static void SetNodeProperties(AlfaExplNode aNode, WidgetReportDef.WidgetFieldDef fld)
        {
            aNode.Tag = fld;
            aNode.Text = fld.FieldControlName;
            // Static-text fields get the text picture and every other content type gets the item
            // picture. Field nodes get no context menu.
            aNode.Picture = fld.ContentType == WidgetReportDef.WidgetFieldDef.WidgetFieldContentType.StaticText ? "Query_Text.png" : "RDItem";
            aNode.HasMenu = false;
        }

        private void CreateFieldNode(AlfaExplNode parentNode, WidgetReportDef.WidgetFieldDef fieldDef, Object selObj)
        {
            AlfaExplNode node = (AlfaExplNode)parentNode.CreateNode(fieldDef.FieldControlName);
            SetNodeProperties(node, fieldDef);
            if (selObj == fieldDef)
            {
                SelectNode(node);
            }
        }

        /// <summary>
        /// The report node gets a descriptor wired to both member and method change events. Field
        /// and picture-query nodes are wired to member changes only. Any other tag leaves the grid
        /// empty.
        /// </summary>
        protected override void SetPropertyGridObject(AlfaExplNode aNode)
        {
            if (dTree.Grid == null)
            {
                return;
            }

            if (aNode == null)
            {
                return;
            }
            
            AlfaPresentationPropertyGrid penGrid = dTree.Grid;
            dTree.Grid.SelectedObject = null;

            if (aNode.Tag is WidgetReportDef)
            {
                // The descriptor is built on the current report, not on the node's Tag, though
                // after a rescan the two are the same object.
                WidgetReportDescriptor descriptor = new WidgetReportDescriptor(penGrid, report);
                descriptor.OnMemberChangeEvent += new PrideRen.AlfaObjDescrEventHandler(OnNodeChanged);
                descriptor.OnMethodChangeEvent += new PrideRen.AlfaObjDescrEventHandler(OnNodeChanged);
                penGrid.SelectedObject = descriptor;
                return;
            }
            else if (aNode.Tag is WidgetReportDef.WidgetFieldDef)
            {
                WidgetReportDef.WidgetFieldDef fldDef = aNode.Tag as WidgetReportDef.WidgetFieldDef;
                WidgetFieldReportDescriptor descriptor = new WidgetFieldReportDescriptor(penGrid, fldDef);
                descriptor.OnMemberChangeEvent += new PrideRen.AlfaObjDescrEventHandler(OnNodeChanged);
                penGrid.SelectedObject = descriptor;
                return;
            }
            else if (aNode.Tag is ReportQueryDef)
            {
                ReportQueryDef pq = aNode.Tag as ReportQueryDef;
                PictureQueryDescriptor descriptor = new PictureQueryDescriptor(penGrid, pq);
                descriptor.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                penGrid.SelectedObject = descriptor;
            }
        }

        /// <summary>
        /// Acts on whichever node is currently selected. IIxviDexInfo tags only get their tech info
        /// refreshed and return before the report and field checks.
        /// </summary>
        public void OnNodeChanged(object sender, PrideRen.AlfaDEventArgs e)
        {
            AlfaExplNode node = this.SelectedNode;
            if (node == null)
            {
                return;
            }
            Object nodeTag = node.Tag;

            if (nodeTag is IIxviDexInfo)
            {
                ((IIxviDexInfo)nodeTag).TechInfo.ChangeTechInfo();
                return;
            }

            if (nodeTag is WidgetReportDef)
            {
                WidgetReportDef reportDef = (WidgetReportDef)nodeTag;

                // The report is rebuilt only when its source changed. The tree is then rescanned
                // with the report as the object to reselect.
                if (reportDef.IsSourceChanged == true)
                {
                    ReinitializeReportDef();
                    this.RescanTree(dTree, nodeTag);
                }
            }
            else if (nodeTag is WidgetReportDef.WidgetFieldDef)
            {
                WidgetReportDef.WidgetFieldDef fldDef = (WidgetReportDef.WidgetFieldDef)nodeTag;
                // A field edit only refreshes that node's text and picture; the tree is not
                // rebuilt.
                SetNodeProperties(node, fldDef);
            }
        }

        /// <summary>
        /// If the named widget still exists with a view definition, the report definition is
        /// replaced from it; otherwise the report's fields are cleared. IsSourceChanged is reset in
        /// every case, so the same change does not trigger another reload.
        /// </summary>
        private void ReinitializeReportDef()
        {
            if (!this.report.SourceWidgetName.IsEmptyOrNull())
            {
                AlfaWidget widget = ms.ViewManager.GetWidgetDef(this.report.SourceWidgetName);
                if (widget != null && widget.ViewDef != null)
                {
                    this.report.SourceWidgetName = widget.Name; // In case this is called because of a widget rename that name will have changed anyway.
                    this.report.ReplaceWidgetReportDefinition(widget.ViewDef, this.alfaReport.ViewDef);
                }
                else
                {
                    this.ClearReportFieldsDef();
                }
            }
            else
            {
                this.ClearReportFieldsDef();
            }
            this.report.IsSourceChanged = false;
        }

        /// <summary>
        /// Empties the source name, the fields and the picture queries, then passes null to
        /// ReplaceWidgetReportDefinition so the report's views are cleared as well.
        /// </summary>
        private void ClearReportFieldsDef()
        {
            this.report.SourceWidgetName = string.Empty;
            this.report.FieldDefs.Clear();
            this.report.PictureQueries.Clear();
            this.report.ReplaceWidgetReportDefinition(null, this.alfaReport.ViewDef); // Clear all the views on report
        }

        /// <summary>
        /// Only the report node accepts a paste; on any other node the clipboard is ignored.
        /// </summary>
        protected override void PasteReportObject(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
        {
            if (aNode.Tag is WidgetReportDef)
            {
                PasteInReport(reader, aNode);
            }
        }

        /// <summary>
        /// Reads forward to the first "WidgetReportDef" element, replaces the report with a
        /// definition read from that point, and rescans with no selection. If no such element
        /// exists, nothing changes.
        /// </summary>
        private void PasteInReport(XmlReader reader, AlfaExplNode aNode)
        {
            WidgetReportDef def = (WidgetReportDef)aNode.Tag;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "WidgetReportDef")
                {
                    report = new WidgetReportDef();
                    report.ReadXml(reader);
                    RescanTree(dTree, null);
                    return;
                }
            }
        }

    }
}

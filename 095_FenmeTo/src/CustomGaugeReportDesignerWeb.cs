/*
 * Lets a web designer edit a gauge report that is stored as XML inside a view's business-graphics
 * presentation control. OnEnterView finds that control, creating a custom view first if the report
 * has none, and reads its XML into the report field. RescanTree and the node helpers then show the
 * report and its primary and secondary queries as an explorer tree whose node Tags hold those
 * objects. Selecting a node puts a descriptor in the property grid, and name edits refresh the
 * node through OnNodeChanged. Pastes replace the report or one query in place, and OnExitView
 * writes the report back only when the user confirmed.
 */
using QuanoLix;
using PrideRen;
using PrideRen.Expand;
using System.Xml;
using System;
using System.Xml.Serialization;
using AlfaCore;
using System.Linq;
using ITPlanSolution;

namespace FenmeTo
{
    // Web designer for Gauge controls
    [AlfaClass("EditorHandler")]
    public class CustomGaugeReportDesignerWeb : WebReportDesignerBase
    {
        /// <summary>
        /// The gauge report being edited, shared by tree building, pasting and OnExitView; it is
        /// null until OnEnterView finds a matching control, and a paste of a whole report replaces
        /// it.
        /// </summary>
        GaugeReportDef report = null;

        public CustomGaugeReportDesignerWeb()
        {
        }

        /// <summary>
        /// Start editing a view.
        /// </summary>
        /// <param name="aView">The view</param>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // Base initialization is done before any of the inherited fields below are read.
                InitBase(aView);

                AlfaViewDef viewDef = alfaReport.ViewDef;
                if (viewDef == null)
                {
                    viewDef = alfaReport.CreateCustomReportView(ms);
                }

                AlfaControlDefArray controls = viewDef.GetAllControls();
                // The first control whose Type is Presentation and SubType is BusinessGraphics is
                // taken and the loop stops; if none matches, controlDef is not assigned here and
                // no report is read.
                for (int i = 0; i < controls.Count; i++)
                {
                    AlfaControlDef control = controls[i];
                    if (control.Type.Equals("Presentation") && control.SubType.Equals("BusinessGraphics"))
                    {
                        controlDef = control;
                        break;
                    }
                }

                // Recreate representation classes if needed
                if (controlDef != null)
                {
                    report = new GaugeReportDef();
                    report.ReadXml(controlDef.XmlDef);
                    // The report takes the name of the view's report definition, replacing
                    // whatever name its XML held.
                    report.Name = alfaReport.Name;
                }

            }
            catch (Exception ex)
            {
                // Failures are put on the view's error state instead of being thrown; report may
                // then stay null, and OnExitView writes nothing.
                aView.ErrorState.Set(ex, AppError.Error);
            }

        }

        /// <summary>
        /// Finish editing a view.
        /// </summary>
        /// <param name="bRes">true - user pressed OK; false - user clicked on Cancel or X button.</param>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // On Cancel the control's XML is left untouched, so any edits made to the report
            // object are dropped.
            if (!bRes) return;
            try
            {
                if ((controlDef != null) && (report != null))
                {
                    // The edited report is serialized back into the same control, and the designer
                    // is told the report has changed; both steps need a control and a report from
                    // OnEnterView.
                    controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
                    reportDesigner.SetChanges(alfaReport);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetExplorerMenu")]
        public override void OnGetExplorerMenu(AlfaPresentationDesignTree anObject, AlfaExplNode aNode, WebDesignerMenu aMenu)
        {
            base.OnGetExplorerMenu(anObject, aNode, aMenu);

            WebDesignerMenuItem item = null;

            // After the base items, this adds a Clipboard command, a separator, then copy and
            // paste items configured by CeCopy and CePaste.
            aMenu.AddItem(SolTr.Translate("Clipboard") + "...", "CmClipboard");
            aMenu.AddSeparator();

            item = aMenu.CreateCopyItem();
            this.CeCopy(item);

            item = aMenu.CreatePasteItem();
            this.CePaste(item);

        }

        /// <summary>
        /// Rebuild the explorer tree.
        /// </summary>
        protected override void RescanTree(AlfaPresentationDesignTree aTree, object aSelObj)
        {
            try
            {
                dTree = aTree;
                // Errors are cleared so only failures from this rebuild remain.
                errors.Clear();

                (dTree.Explorer.RootNode as AlfaExplNode).ClearNodes();
                // The root node gets empty text here; BuildReportNode sets its text to the report
                // name through SetNodeProperties.
                reportRoot = dTree.Explorer.RootNode.CreateNode("") as AlfaExplNode;
                reportRoot.Tag = report;

                BuildReportNode(reportRoot, report, aSelObj);

                reportRoot.IsExpanded = true;
                SelectNode(reportRoot);
            }
            catch (Exception ex)
            {
                // A failure is recorded as a message rather than thrown, so the tree may be left
                // partly built.
                errors.Add(ex.Message);
            }

        }

        /// <summary>
        /// Fills Tag, text, icon and menu flag for a report or a query; an object of any other type
        /// leaves the node unchanged.
        /// </summary>
        private void SetNodeProperties(AlfaExplNode aNode, object aSemObj)
        {
            if (aSemObj is GaugeReportDef)
            {
                GaugeReportDef obj = aSemObj as GaugeReportDef;
                aNode.Tag = obj;
                aNode.Text = obj.Name;
                aNode.Picture = "RDReport";
                aNode.HasMenu = true;
            }

            if (aSemObj is ReportQueryDef)
            {
                ReportQueryDef obj = aSemObj as ReportQueryDef;
                aNode.Tag = obj;
                aNode.Text = obj.Name;
                aNode.Picture = "Query.png";
                aNode.HasMenu = true;
            }
        }

        /// <summary>
        /// The report node is emptied and rebuilt with two children, the primary query first and
        /// the secondary query second.
        /// </summary>
        private void BuildReportNode(AlfaExplNode aNode, GaugeReportDef anObj, object aSelObj)
        {
            aNode.ClearNodes();
            SetNodeProperties(aNode, anObj);

            // PrimaryQuery
            CreateQueryNode(aNode, anObj.PrimaryQuery, aSelObj);

            // SecondaryQuery
            CreateQueryNode(aNode, anObj.SecondaryQuery, aSelObj);
        }

        // Query node with name
        private void CreateQueryNode(AlfaExplNode aParentNode, ReportQueryDef anObj, object aSelObj)
        {
            // The child is created with the query name; SetNodeProperties sets the same text
            // again, and the node is selected when the query is the object to reselect.
            AlfaExplNode node = aParentNode.CreateNode(anObj.Name) as AlfaExplNode;

            if (anObj == aSelObj)
                SelectNode(node);

            BuildQueryNode(node, anObj, aSelObj);
        }

        /// <summary>
        /// Queries get no child nodes, so rebuilding a query node only clears it and resets its
        /// properties.
        /// </summary>
        private void BuildQueryNode(AlfaExplNode aNode, AlfaSearchEntry anObj, object aSelObj)
        {
            aNode.ClearNodes();
            SetNodeProperties(aNode, anObj);
        }


        private GaugeReportDef GetCurrentReport(AlfaExplNode aNode)
        {
            // The Tag is cast with as, so a found node holding something other than a
            // GaugeReportDef also gives null.
            AlfaExplNode nd = GetCurrentTypeNode(aNode, typeof(GaugeReportDef));
            if (nd != null)
            {
                return nd.Tag as GaugeReportDef;
            }
            else
                return null;

        }

        /// <summary>
        /// Set description of properties to PropertyGrid
        /// </summary>
        protected override void SetPropertyGridObject(AlfaExplNode aNode)
        {
            if (dTree.Grid == null) return;
            if (aNode == null) return;

            // The grid is cleared first, so a node whose Tag is neither a report nor a query
            // leaves it empty.
            dTree.Grid.SelectedObject = null;

            AlfaObjDescriptor descr = null;

            if (aNode.Tag is GaugeReportDef)
            {
                GaugeReportDef obj = aNode.Tag as GaugeReportDef;

                descr = new GaugeReportDescriptor(dTree.Grid, obj);
                dTree.Grid.SelectedObject = (object)descr;

                // For the report both member and method changes are routed to OnNodeChanged; the
                // query branch below hooks member changes only.
                descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);

                return;
            }
            else if (aNode.Tag is ReportQueryDef)
            {
                ReportQueryDef obj = aNode.Tag as ReportQueryDef;

                descr = new ReportQueryBaseDescriptor(dTree.Grid, obj);
                (descr as ReportQueryBaseDescriptor).NameVisible = false;
                dTree.Grid.SelectedObject = (object)descr;

                descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                return;
            }
        }

        public void OnNodeChanged(object sender, AlfaDEventArgs e)
        {
            AlfaExplNode nd = SelectedNode;
            if (nd == null) return;

            object obj = nd.Tag;
            // Any change made through the grid calls ChangeTechInfo on a selected object that
            // implements IIxviDexInfo.
            if (obj is IIxviDexInfo)
                (obj as IIxviDexInfo).TechInfo.ChangeTechInfo();

            GaugeReportDef rep = GetCurrentReport(nd);

            // Set name and prepare tree update
            if ((e.Property.Name == "Name") ||
               (e.Property.Name == "ClassName"))
            {
                // Only edits to Name or ClassName refresh the node's text and queue a tree update.
                SetNodeProperties(nd, nd.Tag);
                PrepareTreeUpdate(nd, nd.Tag);
            }
        }

        /// <summary>
        /// Pastes an object read from the clipboard into the selected report or query node.
        /// </summary>
        protected override void PasteReportObject(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
        {
            // The target node's Tag decides whether a whole report or a single query is replaced;
            // other tags are ignored.
            if (aNode.Tag is GaugeReportDef)
            {
                PasteInReport(reader, aNode);
            }

            if (aNode.Tag is ReportQueryDef)
            {
                PasteInReportQuery(reader, aNode);
            }
        }

        private void PasteInReport(XmlReader reader, AlfaExplNode aNode)
        {
            GaugeReportDef parObj = (GaugeReportDef)aNode.Tag;

            // The reader moves forward to the first GaugeReportDef element; later elements are
            // ignored, and if none is found nothing changes.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "GaugeReportDef")
                {
                    GaugeReportDef obj = new GaugeReportDef();
                    obj.ReadXml(reader);
                    // The pasted report keeps the current name and becomes the report field, so
                    // OnExitView saves it, and its node subtree is rebuilt from it.
                    obj.Name = parObj.Name;
                    report = obj;
                    BuildReportNode(aNode, obj, obj);

                    PrepareTreeUpdate(aNode, obj);
                    break;
                }
            }
        }

        private void PasteInReportQuery(XmlReader reader, AlfaExplNode aNode)
        {
            GaugeReportDef rep = GetCurrentReport(aNode);
            ReportQueryDef parObj = (ReportQueryDef)aNode.Tag;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Query")
                {
                    ReportQueryDef obj = (ReportQueryDef)new ReportQueryDef();
                    obj.ReadXml(reader);
                    obj.Name = parObj.Name;

                    // Reference equality with the primary query picks the slot; any other query
                    // node is treated as the secondary query.
                    if (parObj == rep.PrimaryQuery)
                        rep.PrimaryQuery = (ReportQueryDef)obj;
                    else
                        rep.SecondaryQuery = (ReportQueryDef)obj;

                    // The node is rebuilt so its Tag holds the new query, which keeps the old
                    // query's name.
                    BuildQueryNode(aNode, obj, obj);
                    PrepareTreeUpdate(aNode, obj);
                    break;
                }
            }
        }
    }
}

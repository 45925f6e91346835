/*
 * Runs a browser-based curve editor for a phase diagram report and keeps its definition in sync
 * with the report's graphic control. OnEnterView reads a TechnologyAdoptionPhaseDiagramReportDef
 * from the control's XML into _reportDef, and OnExitView writes it back when the view closes with
 * a positive result. OnGetDesignerCode fills an embedded HTML template with JSON options built
 * from every curve's points. The client's JSON answer comes back through OnExecuteAction or
 * OnPutDesignResults, and SaveDesignResults copies it into CurveDefs and _activeCurveIndex. The
 * explorer tree, property grid and the add, paste and delete commands all edit the same
 * _reportDef, so OnEnterView has to have filled it before any of them run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ITPlanSolution;
using AlfaCore;
using PrideRen.Expand;
using QuanoLix;
using QuanoLix.Utilities;
using PrideRen;
using System.Xml;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Reflection;
using System.Text;

namespace FenmeTo
{
    #region Presentation Handler

    [AlfaClassAttribute("EditorHandler")]
    public class TechnologyAdoptionPhaseDiagramReportDesignerWeb : WebReportDesignerBase
    {
        #region Additional Data

        /// <summary>
        /// Working copy of the report definition that every handler below reads and edits; it stays
        /// null until OnEnterView finds a graphic control definition.
        /// </summary>
        private ITPlanSolution.TechnologyAdoptionPhaseDiagramReportDef _reportDef = null;

        /// <summary>
        /// Name of the toolbar button whose child items select a curve; SetupButtons rebuilds those
        /// items and OnExecuteAction toggles their check marks.
        /// </summary>
        private const string MenuSelectCurve = "menuSelectCurve";
        #endregion

        #region Event Handling for the Designer Object

        #region OnEnterView

        [AlfaMethodAttribute("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // Base initialisation comes first because the steps below read alfaReport, Cntx
                // and the base controlDef field.
                InitBase(aView);

                AlfaViewDef view = alfaReport.ViewDef;

                if (view == null)
                {
                    // With no view definition yet, a custom report view is created from the model
                    // source so the graphic control can still be looked up.
                    view = alfaReport.CreateCustomReportView(Cntx.ModelSource);
                }

                controlDef = TechnologyAdoptionPhaseDiagramReport_ViewHandler.GetGraphicControlDef(view);

                if (controlDef != null)
                {
                    _reportDef = new TechnologyAdoptionPhaseDiagramReportDef();

                    // An empty XmlDef leaves the freshly constructed definition with its default
                    // values.
                    if (controlDef.XmlDef.HasContent())
                    {
                        XmlSerializableUtils.ReadXml(_reportDef, "TechnologyAdoptionPhaseDiagramReportDef", controlDef.XmlDef);
                    }

                    // Editing starts on the last curve; a definition with no curves gives -1,
                    // meaning no active curve.
                    _activeCurveIndex = _reportDef.CurveDefs.Count() - 1;
                }
            }
            catch (Exception anException)
            {
                // Load failures are recorded as a warning on the view instead of being thrown.
                aView.ErrorState.Set(anException, AppError.Warning);
            }
        }

        #endregion

        #region OnExitView

        [AlfaMethodAttribute("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // A false bRes leaves the stored XML untouched, so the in-memory edits are dropped.
            if (!bRes)
            {
                return;
            }

            if (controlDef != null && _reportDef != null)
            {
                try
                {
                    // The whole definition is serialised back into the control, and the report is
                    // then flagged as changed to the designer.
                    controlDef.XmlDef = XmlSerializableUtils.WriteXml(_reportDef);
                    reportDesigner.SetChanges(alfaReport);
                }
                catch (Exception anException)
                {
                    aView.ErrorState.Set(anException, AppError.Warning);
                }
            }
        }

        #endregion

        #region OnGetPresentationData
        /// <summary>
        /// Position in CurveDefs of the curve being edited, or -1 for none; the client sets it
        /// through SaveDesignResults and SetupButtons pulls it back into range.
        /// </summary>
        private int _activeCurveIndex = -1;

        [AlfaMethodAttribute("EditorHandler", "OnGetPresentationData")]
        public void OnGetDesignerCode(AlfaPresentationHtml anObject)
        {
            try
            {
                var htmlTemplate = new StringBuilder(SolutionCommonUtil.ReadResourceAsString("FenmeTo.Resources.BSplineCurveDesignerHtmlTemplate.html", Assembly.GetExecutingAssembly()));
                // Both ids are prefixed with the presentation object's id, so an Id of "p1" gives
                // "p1_curveDesigner" and "p1_svg".
                var jsVarName = anObject.Id + "_curveDesigner";
                var svgId = anObject.Id + "_svg";

                htmlTemplate.Replace("_alfasubst_designerVar", jsVarName);
                htmlTemplate.Replace("_alfasubst_svgId", svgId);

                // Aspect ratio for the SVG: a Width of 800 and a Height of 400 give 2.0, and a
                // zero or negative dimension gives 0.
                double ratio = (_reportDef.Height > 0 && _reportDef.Width > 0) ? (double)_reportDef.Width / (double)_reportDef.Height : 0;

                JObject dOps = new JObject();
                // Each curve is sent as an object holding its control points and its two tangent
                // points, built by the list overload of JsToJObject.
                dOps.Add("curves", new JArray(_reportDef.CurveDefs.Select(cdf => JsToJObject(cdf.CurveDefinitionPoints))));
                dOps.Add("svgId", svgId);
                dOps.Add("ratio", ratio);
                dOps.Add("pointsRange", new JArray(AlfaBSplineManager.Range));
                dOps.Add("activeCurveIndex", _activeCurveIndex);

                // The serialised options replace a placeholder inside the template's script, so
                // the client receives them as a JSON literal.
                htmlTemplate.Replace("_alfasubst_designerOptions", dOps.ToString());

                anObject.HtmlText = htmlTemplate.ToString();

                // Evaluating getDesignResults() on the client produces the JSON that
                // SaveDesignResults later parses, with the keys activeCurveIndex and curves.
                anObject.OnGetValue = jsVarName + ".getDesignResults()";

                SetupButtons(anObject, jsVarName);
            }
            catch (Exception e)
            {
                // A failure is only logged, and HtmlText keeps whatever value it had before.
                LogHelper.WriteError(LogSubjects.Presentation, "error while getting the designer content", e);
            }
        }

        #endregion

        #region OnExecuteAction

        [AlfaMethodAttribute("EditorHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // Pending client edits are stored before the curve menu is handled, so curve points
            // changed on screen are kept when the user switches curves.
            SaveDesignResults(anInfo.JavaScriptResult);

            var menu = anObject.Buttons.FindByName(MenuSelectCurve);
            if (menu == null)
            {
                return;
            }

            var name = anInfo.Name;
            foreach (var btn in menu.MenuItems)
            {
                // Only the item whose name matches the action is checked; clicking
                // "btn_select_curve_1" checks that item and unchecks all the others.
                btn.Checked = btn.Name == name;
            }
        }

        #endregion

        #region OnPutControlData

        [AlfaMethodAttribute("EditorHandler", "OnPutControlData")]
        public void OnPutDesignResults(IAlfaView aView, IAlfaControl aCtrl)
        {
            // A control that is not an AlfaControl yields null, and SaveDesignResults ignores null
            // results.
            string result = (aCtrl as AlfaControl)?.JavaScriptResult;
            SaveDesignResults(result);
        }

        private void SaveDesignResults(string aResult)
        {
            // An empty or null result means the client sent nothing, so the stored curves and the
            // active index stay as they are.
            if (aResult.IsEmptyOrNull())
            {
                return;
            }

            var deser = JsonConvert.DeserializeObject<Dictionary<string, JToken>>(aResult);

            // The Dictionary indexer throws when a key is absent, so the JSON must contain both
            // activeCurveIndex and curves.
            _activeCurveIndex = (int)deser["activeCurveIndex"];

            JArray curves = (JArray)deser["curves"];

            var cDefs = _reportDef.CurveDefs;
            var defsCount = cDefs.Count();
            var curvesCount = curves.Count();

            // Curves are matched by position, up to the shorter of the two lists: with 3
            // definitions and 2 client curves, definitions 0 and 1 are replaced and definition 2
            // keeps its points.
            for (int i = 0, count = Math.Min(curvesCount, defsCount); i < count; i++)
            {
                cDefs[i].CurveDefinitionPoints = JsToCurveDef(curves[i]);
            }
        }

        /// <summary>
        /// Turns one point into an object with x and y members.
        /// </summary>
        private static JObject JsToJObject(AlfaDPoint aPoint) => new JObject { { "x", aPoint.X }, { "y", aPoint.Y } };

        /// <summary>
        /// Stored lists keep the control points first and end with the two tangent points. For 6
        /// points, indexes 0 to 3 become "points", index 4 becomes tangentPoint0 and index 5
        /// becomes tangentPointN. The list needs at least two entries.
        /// </summary>
        private static JObject JsToJObject(IList<AlfaDPoint> aPoints)
        {
            int count = aPoints.Count();
            return new JObject { { "points", new JArray(aPoints.Take(count - 2).Select(JsToJObject)) }, { "tangentPoint0", JsToJObject(aPoints[count - 2]) }, { "tangentPointN", JsToJObject(aPoints[count - 1]) } };
        }

        /// <summary>
        /// Reverses the list overload of JsToJObject by rebuilding the flat list in the same order:
        /// control points, then tangentPoint0, then tangentPointN. Every point object needs x and y
        /// values that convert to double.
        /// </summary>
        private IList<AlfaDPoint> JsToCurveDef(JToken aJToken)
        {
            Dictionary<string, JToken> deser = aJToken.ToObject<Dictionary<string, JToken>>();
            AlfaDPoint toAlfaDPoint(JToken j)
            {
                var pdict = j.ToObject<Dictionary<string, double>>();
                return new AlfaDPoint(pdict["x"], pdict["y"]);
            }

            return ((JArray)deser["points"]).Select(toAlfaDPoint).Concat(new AlfaDPoint[] { toAlfaDPoint(deser["tangentPoint0"]), toAlfaDPoint(deser["tangentPointN"]) }).ToList();
        }
        #endregion

        #region OnGetExplorerMenu

        [AlfaMethodAttribute("EditorHandler", "OnGetExplorerMenu")]
        public override void OnGetExplorerMenu(AlfaPresentationDesignTree anObject, AlfaExplNode aNode, WebDesignerMenu aMenu)
        {
            // The base entries are added first, and the report-specific items follow them.
            base.OnGetExplorerMenu(anObject, aNode, aMenu);

            WebDesignerMenuItem menu = null;

            // Adding a curve is offered only on the report root node, whose Tag SetNodeProperties
            // sets to the definition; the command name points to CmAddNewCurve.
            if (aNode.Tag is TechnologyAdoptionPhaseDiagramReportDef)
            {
                aMenu.AddItem(SolTr.Translate(SolTr.Translate("Add New Curve")), "CmAddNewCurve");
                aMenu.AddSeparator();
            }

            menu = aMenu.CreateCopyItem();
            CeCopy(menu);

            menu = aMenu.CreatePasteItem();
            CePaste(menu);

            // Delete is offered only on curve nodes, matching the type check in CmDelete.
            if (aNode.Tag is TechnologyAdoptionPhaseDiagramReportDef.CurveDef)
            {
                menu = aMenu.CreateDeleteItem();
                CeDelete(menu);
            }
        }

        #endregion
        #endregion

        #region Explorer

        #region RescanTree

        protected override void RescanTree(AlfaPresentationDesignTree aTree, Object aSelObj)
        {
            try
            {
                // The tree is rebuilt from scratch, and any earlier errors are cleared first.
                dTree = aTree;
                errors.Clear();
                (dTree.Explorer.RootNode as AlfaExplNode).ClearNodes();
                reportRoot = dTree.Explorer.RootNode.CreateNode("") as AlfaExplNode;

                // BuildReportNode replaces this Tag with _reportDef through SetNodeProperties, and
                // that is the type the menu and paste handlers test the root for.
                reportRoot.Tag = alfaReport;

                BuildReportNode(reportRoot, _reportDef, aSelObj);

                reportRoot.IsExpanded = true;

                SelectNode(reportRoot);
            }
            catch (Exception exe)
            {
                // Build failures are collected in errors instead of being thrown to the caller.
                errors.Add(exe.Message);
            }
        }
        #endregion

        #region Additional

        #region SetNodeProperties

        /// <summary>
        /// Sets the tag, label and icon of a node from its semantic object, using the first of four
        /// definition types that matches. An object of any other type leaves the node unchanged.
        /// </summary>
        private void SetNodeProperties(AlfaExplNode aNode, Object aSemObj)
        {
            var ReportDef = aSemObj as TechnologyAdoptionPhaseDiagramReportDef;
            var CurveDef = aSemObj as TechnologyAdoptionPhaseDiagramReportDef.CurveDef;
            var qr = aSemObj as TechnologyAdoptionPhaseDiagramReportDef.PointsQueryDef;
            var qslr = aSemObj as TechnologyAdoptionPhaseDiagramReportDef.ShellQueryDef;

            if (ReportDef != null)
            {
                aNode.Tag = ReportDef;
                aNode.Text = alfaReport.Name;
                aNode.Picture = "RDReport";
                aNode.HasMenu = true;
            }
            else if (CurveDef != null)
            {
                aNode.Tag = CurveDef;
                string suf = "Curve".Translate();
                // A CurveID of "A" gives the label "Curve: A", and an empty CurveID gives just the
                // translated "Curve".
                aNode.Text = CurveDef.CurveID.HasContent() ? suf + ": " + CurveDef.CurveID : suf;
                aNode.Picture = "RDColorRule";
            }
            else if (qr != null)
            {
                aNode.Tag = qr;
                aNode.Text = "Points Query".Translate();
                aNode.Picture = "Query_Picture.png";
            }
            else if (qslr != null)
            {
                aNode.Tag = qslr;
                // The two shell queries share one type, so reference identity with HShellQueryDef
                // decides the label.
                aNode.Text = ReferenceEquals(qslr, _reportDef.HShellQueryDef) ? "Horizontal Shells Query".Translate() : "Vertical Shells Query".Translate();
                aNode.Picture = "ConnectionQuery.png";
            }
        }

        #endregion

        #region BuildReportNode

        private void BuildReportNode(AlfaExplNode aNode, TechnologyAdoptionPhaseDiagramReportDef anObj, Object aSelObj)
        {
            // Old children are removed first so a rebuild does not duplicate nodes.
            aNode.ClearNodes();

            this.SetNodeProperties(aNode, anObj);

            // Child order is vertical shells, horizontal shells, the points query, and then one
            // node per curve in list order.
            CreateQueryNode(aNode, anObj.VShellQueryDef, aSelObj);
            CreateQueryNode(aNode, anObj.HShellQueryDef, aSelObj);
            CreateQueryNode(aNode, anObj.PointsQuery, aSelObj);

            foreach (var curveDef in anObj.CurveDefs)
            {
                CreateCurveNode(aNode, curveDef, aSelObj);
            }
        }
        #endregion

        #region CreateCurveNode

        private void CreateCurveNode(AlfaExplNode aParentNode, TechnologyAdoptionPhaseDiagramReportDef.CurveDef anObj, object aSelObj)
        {
            AlfaExplNode node = (AlfaExplNode)aParentNode.CreateNode(anObj.CurveID);
            // Selection is matched by reference, so passing the new curve itself as aSelObj
            // selects its new node.
            if (ReferenceEquals(anObj, aSelObj))
            {
                SelectedNode = node;
            }
            this.SetNodeProperties(node, anObj);
        }

        #endregion
        #region CreateQueryNode

        private void CreateQueryNode(AlfaExplNode aParentNode, IReportQuery anObj, Object aSelObj)
        {
            AlfaExplNode node = (AlfaExplNode)aParentNode.CreateNode(anObj.Name);
            if (ReferenceEquals(anObj, aSelObj))
            {
                SelectedNode = node;
            }
            this.SetNodeProperties(node, anObj);
        }

        #endregion

        #region AttachSelectedPropertyGrid

        /// <summary>
        /// Shows the selected node's definition in the property grid by wrapping it in a descriptor
        /// chosen by the tag's type; a missing grid or node leaves the grid untouched.
        /// </summary>
        protected override void SetPropertyGridObject(AlfaExplNode aNode)
        {
            AlfaPresentationPropertyGrid grid = dTree.Grid;

            if (grid == null)
            {
                return;
            }

            if (aNode == null)
            {
                return;
            }

            grid.SelectedObject = null;

            AlfaObjDescriptor objDescr = null;

            var report = aNode.Tag as TechnologyAdoptionPhaseDiagramReportDef;
            if (report != null)
            {
                objDescr = new TechnologyAdoptionPhaseDiagramReportDescriptor((IAlfaPropertyGrid)grid, report);
            }
            else if (aNode.Tag is TechnologyAdoptionPhaseDiagramReportDef.ShellQueryDef sqr)
            {
                objDescr = new TechnologyAdoptionPhaseDiagramReportShellQueryDescriptor((IAlfaPropertyGrid)grid, sqr)
                {
                    IDVisible = ReferenceEquals(sqr, _reportDef.VShellQueryDef)
                };
            }
            else if (aNode.Tag is TechnologyAdoptionPhaseDiagramReportDef.PointsQueryDef dqr)
            {
                objDescr = new TechnologyAdoptionPhaseDiagramReportPointsQueryDescriptor((IAlfaPropertyGrid)grid, dqr);
            }
            else if (aNode.Tag is TechnologyAdoptionPhaseDiagramReportDef.CurveDef cDef)
            {
                objDescr = new TechnologyAdoptionPhaseDiagramReportCurveDescriptor((IAlfaPropertyGrid)grid, cDef);
            }

            if (objDescr != null)
            {
                grid.SelectedObject = objDescr;
                // The subscription lets a renamed CurveID refresh the node label through
                // OnNodeChanged.
                objDescr.OnMemberChangeEvent += OnNodeChanged;
            }
        }

        #endregion
        #endregion

        #endregion

        #region OnNodeChanged

        public void OnNodeChanged(object sender, AlfaDEventArgs e)
        {
            AlfaExplNode selectedNode = this.SelectedNode;

            if (selectedNode == null)
            {
                return;
            }

            if (!(SelectedNode.Tag is TechnologyAdoptionPhaseDiagramReportDef.CurveDef aCurveDef))
            {
                return;
            }

            // Only a CurveID change alters what the tree displays, so other property edits do not
            // refresh the node.
            if (e.Property.Name == "CurveID")
            {
                SetNodeProperties(selectedNode, selectedNode.Tag);
                PrepareTreeUpdate(selectedNode, selectedNode.Tag);
            }
        }
        #endregion

        #region Commands

        #region CmAddNewCurve

        /// <summary>
        /// Adds a curve under the selected node, which the menu limits to the report root.
        /// AlfaBSplineManager builds the new curve's points from the points of the existing curves,
        /// and the definition supplies a unique ID.
        /// </summary>
        private void CmAddNewCurve(PresentationEvent ev)
        {
            var node = dTree.SelectedNode;
            if (node == null)
            {
                return;
            }

            TechnologyAdoptionPhaseDiagramReportDef.CurveDef newCurve = new TechnologyAdoptionPhaseDiagramReportDef.CurveDef();

            var puntiSenzaDuplicati = AlfaBSplineManager.BuildNewCurve(_reportDef.CurveDefs.Select(c => c.CurveDefinitionPoints));
            newCurve.CurveDefinitionPoints = puntiSenzaDuplicati;
            newCurve.CurveID = _reportDef.GetCurveUniqueID();

            _reportDef.CurveDefs.Add(newCurve);
            // Passing newCurve as the selection object makes CreateCurveNode select the new node.
            CreateCurveNode(node, newCurve, newCurve);

            PrepareTreeUpdate(node, newCurve);
        }

        #endregion

        #region CmPaste

        /// <summary>
        /// Picks the paste routine from the type of the target node's definition; targets of any
        /// other type ignore the paste.
        /// </summary>
        protected override void PasteReportObject(PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
        {
            Object aSemObj = aNode.Tag;

            if (aSemObj is TechnologyAdoptionPhaseDiagramReportDef)
            {
                this.PasteInReport(reader, aNode);
            }
            else if (aSemObj is TechnologyAdoptionPhaseDiagramReportDef.PointsQueryDef)
            {
                this.PasteInPointsQuery(reader, aNode);
            }
            else if (aSemObj is TechnologyAdoptionPhaseDiagramReportDef.ShellQueryDef)
            {
                this.PasteInShellsQuery(reader, aNode);
            }
            else if (aSemObj is TechnologyAdoptionPhaseDiagramReportDef.AxeDef)
            {
                this.PasteInAxeDef(reader, aNode);
            }
            else if (aSemObj is TechnologyAdoptionPhaseDiagramReportDef.CurveDef)
            {
                this.PasteInCurveDef(reader, aNode);
            }
        }

        /// <summary>
        /// Reads forward to the first matching element. A whole report replaces _reportDef and
        /// rebuilds this subtree, while a single CurveDef is appended as a new curve.
        /// </summary>
        private void PasteInReport(XmlReader reader, AlfaExplNode aNode)
        {
            object aRepObj = aNode.Tag;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "TechnologyAdoptionPhaseDiagramReportDef")
                    {
                        var newDef = new TechnologyAdoptionPhaseDiagramReportDef();
                        newDef.ReadXml(reader);
                        _reportDef = newDef;
                        BuildReportNode(aNode, newDef, newDef);
                        PrepareTreeUpdate(aNode, newDef);
                        break;
                    }
                    else if (reader.Name == "CurveDef")
                    {
                        var newCurveDef = new TechnologyAdoptionPhaseDiagramReportDef.CurveDef();
                        newCurveDef.ReadXml(reader);
                        _reportDef.CurveDefs.Add(newCurveDef);
                        CreateCurveNode(aNode, newCurveDef, newCurveDef);
                        // Refreshes the grid for the pasted curve, which CreateCurveNode has just
                        // selected.
                        SetPropertyGridObject(SelectedNode);
                        break;
                    }
                }
            }
        }

        private void PasteInPointsQuery(XmlReader reader, AlfaExplNode aNode)
        {
            ReportQueryDef aRepObj = (ReportQueryDef)aNode.Tag;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "PointsQueryDef")
                    {
                        // The query is overwritten in place, so the node's Tag still refers to the
                        // same object.
                        var queryDef = (TechnologyAdoptionPhaseDiagramReportDef.PointsQueryDef)aNode.Tag;
                        queryDef.ReadXml(reader);
                        SetNodeProperties(aNode, queryDef);
                        PrepareTreeUpdate(aNode, queryDef);
                        break;
                    }
                }
            }
        }

        private void PasteInShellsQuery(XmlReader reader, AlfaExplNode aNode)
        {
            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    if (reader.Name == "ShellQueryDef")
                    {
                        // A new query object replaces the old one in the report, and the target's
                        // Name is carried over so the slot keeps its name.
                        var newQueryDef = new TechnologyAdoptionPhaseDiagramReportDef.ShellQueryDef();
                        newQueryDef.ReadXml(reader);
                        var q = (TechnologyAdoptionPhaseDiagramReportDef.ShellQueryDef)aNode.Tag;
                        newQueryDef.Name = q.Name;
                        // The slot is chosen by reference identity: if the target is the vertical
                        // query it is replaced, otherwise the horizontal query is replaced.
                        if (ReferenceEquals(q, _reportDef.VShellQueryDef))
                        {
                            _reportDef.VShellQueryDef = newQueryDef;
                        }
                        else
                        {
                            _reportDef.HShellQueryDef = newQueryDef;
                        }
                        SetNodeProperties(aNode, newQueryDef);
                        PrepareTreeUpdate(aNode, newQueryDef);
                    }
                }
            }
        }

        private void PasteInAxeDef(XmlReader reader, AlfaExplNode aNode)
        {
            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    if (reader.Name == "AxeDef")
                    {
                        var newAxeDef = new TechnologyAdoptionPhaseDiagramReportDef.AxeDef();
                        newAxeDef.ReadXml(reader);
                        var q = (TechnologyAdoptionPhaseDiagramReportDef.AxeDef)aNode.Tag;
                        newAxeDef.Name = q.Name;
                        // Same slot rule as for shell queries: the horizontal axis is replaced
                        // when it is the target, otherwise the vertical axis.
                        if (ReferenceEquals(q, _reportDef.HAxeDef))
                        {
                            _reportDef.HAxeDef = newAxeDef;
                        }
                        else
                        {
                            _reportDef.VAxeDef = newAxeDef;
                        }
                        SetNodeProperties(aNode, newAxeDef);
                        PrepareTreeUpdate(aNode, newAxeDef);
                    }
                }
            }
        }

        private void PasteInCurveDef(XmlReader reader, AlfaExplNode aNode)
        {
            while (reader.Read())
            {
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    if (reader.Name == "CurveDef")
                    {
                        TechnologyAdoptionPhaseDiagramReportDef.CurveDef newCurveDef = new TechnologyAdoptionPhaseDiagramReportDef.CurveDef();
                        newCurveDef.ReadXml(reader);
                        var curveDef = (TechnologyAdoptionPhaseDiagramReportDef.CurveDef)aNode.Tag;
                        // The pasted curve takes the old curve's position in the list, so curve
                        // order and _activeCurveIndex still line up; the node's curve must be in
                        // CurveDefs for the index to be valid.
                        int index = _reportDef.CurveDefs.IndexOf(curveDef);
                        _reportDef.CurveDefs[index] = newCurveDef;
                        SetNodeProperties(aNode, newCurveDef);
                        PrepareTreeUpdate(aNode, newCurveDef);
                    }
                }
            }
        }
        #endregion

        #region CmDelete
        protected override void CmDelete(PresentationEvent ev)
        {
            AlfaExplNode node = dTree.SelectedNode;
            // Only curve nodes can be deleted; any other selection leaves the list and the tree
            // untouched.
            if(node?.Tag is not TechnologyAdoptionPhaseDiagramReportDef.CurveDef curveDef)
            {
                return;
            }

            int index = _reportDef.CurveDefs.IndexOf(curveDef);
            // The curve is removed from the definition first and then its node from the tree, so
            // the two stay in step.
            _reportDef.CurveDefs.RemoveAt(index);
            DeleteOneNode(node);
        }
        #endregion

        #region CeDelete

        protected override void CeDelete(WebDesignerMenuItem anItem)
        {
            // The delete item gets the same enabling that CeCopy applies to copy.
            CeCopy(anItem);
        }
        #endregion

        #endregion

        /// <summary>
        /// Brings _activeCurveIndex into range and sets up the point and curve-select buttons for
        /// it. With 3 curves an index of 5 becomes 2; with no curves it becomes -1 and no curve is
        /// selected.
        /// </summary>
        private void SetupButtons(AlfaPresentationHtml anObject, string aVarName)
        {
            bool curveTab = _reportDef.CurveDefs.Count() > 0;
            int lastIndex = _reportDef.CurveDefs.Count() - 1;

            if (_activeCurveIndex < 0 || _activeCurveIndex > lastIndex)
            {
                _activeCurveIndex = lastIndex;
            }

            TechnologyAdoptionPhaseDiagramReportDef.CurveDef selCurveDef = _activeCurveIndex >= 0 ? _reportDef.CurveDefs[_activeCurveIndex] : null;

            var btn = anObject.Buttons.FindByName("btnAddPoint");
            if (btn != null)
            {
                btn.IsClientAction = true;
                btn.JavaScript = aVarName + ".addPoint();";
                btn.Enabled = curveTab && selCurveDef != null;
            }

            btn = anObject.Buttons.FindByName("btnRemovePoint");
            if (btn != null)
            {
                btn.IsClientAction = true;
                btn.JavaScript = aVarName + ".removePoint();";
                // Removing a point needs more than four stored points, which with the two trailing
                // tangent points means at least three control points.
                btn.Enabled = curveTab && selCurveDef != null && selCurveDef.CurveDefinitionPoints.Count() > 4;
            }
            AlfaButton curveSelectMenu = anObject.Buttons.FindByName(MenuSelectCurve);
            if (curveSelectMenu != null)
            {
                // The select menu is rebuilt on every render, so its items always match the
                // current curve list.
                curveSelectMenu.MenuItems.Clear();
                curveSelectMenu.Enabled = curveTab;
                for (int i = 0; i <= lastIndex; i++)
                {
                    string cid = _reportDef.CurveDefs[i].CurveID;
                    AlfaButton childBtn = curveSelectMenu.CreateChildButton();
                    // The items are named "btn_select_curve_" plus their index, and
                    // OnExecuteAction compares these names to decide which item to check.
                    childBtn.Name = "btn_select_curve_" + i.ToString();
                    // An unnamed second curve is captioned "Curve 2" because the number shown
                    // starts at 1.
                    childBtn.Caption = cid.HasContent() ? cid : "Curve " + (i + 1).ToString();
                    // Clicking an item calls getDesignResults with the target curve's index, so
                    // the client's result carries the new active curve.
                    childBtn.JavaScript = $"{aVarName}.getDesignResults({i});";
                    childBtn.Transaction = false;
                    childBtn.Operation = ButtonOperation.None;
                    childBtn.ApplyTo = "System";
                    childBtn.Checked = i == _activeCurveIndex;
                }
            }
        }
    }

    #endregion
}

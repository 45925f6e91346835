/*
 * Edits a questionnaire evaluation report definition in a modal dialog, with a tree of report
 * items on the left and a property grid for the selected node on the right. Start opens the
 * dialog. OnLoad reads the report from the XML of the view's DataSet presentation control and
 * builds the tree, and OnClosing writes the report back when the dialog ends with OK. Each tree
 * node keeps its model object in Tag. Drag and drop, clipboard copy and paste, and delete change
 * the Items arrays and the tree nodes in step. The grid edits a descriptor around the selected
 * object, and OnNodeChanged keeps the node text in line with it.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using BellaTra;
using PrideRen;
using ITPlanSolution;



namespace ITPlanDesign {
    public class CustomQuestionnaireEvaluationReport_Designer : ReportDesignerBase {
        /// <summary>
        /// Definition being edited. It stays null until OnLoad finds a DataSet presentation
        /// control. Pasting a whole report replaces it, and OnClosing serializes whichever object
        /// it holds at that time.
        /// </summary>
        QuestionnaireEvaluationReportDef report;
        /// <summary>
        /// Entries of the form "Class.Property", built once by CreateShowPropertiesList and handed
        /// to every item descriptor created in SetPropertyGridObject.
        /// </summary>
        AlfaStrArray showPropsList = new AlfaStrArray();

        /// <summary>
        /// InitBase receives propGrid and captionLabel, so it has to run after InitializeComponent
        /// has created them.
        /// </summary>
        public CustomQuestionnaireEvaluationReport_Designer() {
            InitializeComponent();
            InitBase(propGrid, captionLabel);
        }
        /// <summary>
        /// Constructor used by Start; the model source and report are passed to the base class
        /// before the controls are built.
        /// </summary>
        public CustomQuestionnaireEvaluationReport_Designer(AlfaModelSource aMS, AlfaReport aReport) : base(aMS, aReport) {
            InitializeComponent();
            InitBase(propGrid, captionLabel);
        }
        /// <summary>
        /// Throws when the report's View is an empty string. Returns false only for Cancel; any
        /// other dialog result counts as accepted. The result is captured before Dispose, and
        /// saving already happened in OnClosing while the dialog closed.
        /// </summary>
        public static bool Start(Control aParent, AlfaModelSource ms, AlfaReport aReport) {
            if (aReport.View == "")
                throw new AlfaSolutionException(SolTr.Translate("You must first create a view for the report."));

            CustomQuestionnaireEvaluationReport_Designer designer = new CustomQuestionnaireEvaluationReport_Designer(ms, aReport);
            DialogResult dr = designer.ShowDialog(aParent);

            designer.Dispose();

            if (dr == DialogResult.Cancel)
                return false;

            return true;
        }
        /// <summary>
        /// The property list is built first because the item descriptors created later depend on
        /// it. Only the first control with Type "Presentation" and SubType "DataSet" is used. If no
        /// such control exists, report is not created and no tree is built here.
        /// </summary>
        private void OnLoad(object sender, EventArgs e) {
            this.CreateShowPropertiesList();

            AlfaViewDef view = this.alfaReport.ViewDef;
            if (view == null)
                view = this.alfaReport.CreateCustomReportView(this.ms);

            AlfaControlDefArray controls = view.GetAllControls();

            for (int i=0; i < controls.Count; i++) {
                AlfaControlDef control = controls[i];

                if (control.Type.Equals("Presentation") && control.SubType.Equals("DataSet")) {
                    controlDef = control;
                    break;
                }
            }

            if (controlDef != null) {
                report = new QuestionnaireEvaluationReportDef();
                report.ReadXml(controlDef.XmlDef);
                // The name comes from the report object, not from the stored XML, so the tree root
                // and the saved definition carry the report's own name.
                report.Name = alfaReport.Name;

                RescanTree(null);
            }

            // Runs even when no DataSet control was found; it selects the root and gives an empty
            // report its first item.
            InitializeTree();
        }
        /// <summary>
        /// Only OK stores the definition back into the control's XmlDef. On Cancel, every in-memory
        /// change to report is discarded.
        /// </summary>
        private void OnClosing(object sender, FormClosingEventArgs e) {
            if (base.DialogResult == DialogResult.OK && controlDef != null && report != null)
                controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
        }
        /// <summary>
        /// Thin wrappers over treeView, so the rest of the class talks to the tree through one set
        /// of members.
        /// </summary>
        public TreeNodeCollection Nodes {get {return (treeView.Nodes);}}
        protected TreeNode SelectedNode {
            get {return treeView.SelectedNode;}
            set {treeView.SelectedNode = value;}
        }
        protected void BeginUpdate() {treeView.BeginUpdate();}
        protected void EndUpdate() {treeView.EndUpdate();}
        protected TreeNode GetNodeAt(Point aPoint) {return (treeView.GetNodeAt(aPoint));}

        /// <summary>
        /// Every selection change rebuilds the grid descriptor and the caption for the newly
        /// selected node.
        /// </summary>
        private void OnAfterSelect(object sender, TreeViewEventArgs e) {
            SetPropertyGridObject(SelectedNode);
            SetGridCaption(SelectedNode);
        }
        /// <summary>
        /// The class names are sorted before they are scanned, so entries appear grouped by class
        /// in alphabetical order. A class the model source cannot find is skipped. For Person, the
        /// preview properties from the class settings replace PropertiesNames when settings exist.
        /// A property is added only when its name is in the comma-separated list and its value type
        /// is one of those tested below. For example, an allowed Real property Score on Answer
        /// becomes "Answer.Score".
        /// </summary>
        private void CreateShowPropertiesList() {
            showPropsList.Clear();

            AlfaStrArray sortList = new AlfaStrArray();

            sortList.Add("Person");
            sortList.Add("Question");
            sortList.Add("QuestionSet");
            sortList.Add("QuestionSetCategory");
            sortList.Add("Answer");
            sortList.Add("AnswerSet");
            sortList.Add("AnswerSetCategory");
            sortList.Add("Questionary");
            sortList.Add("QuestionaryIndicator");
            sortList.Add("QuestionnaireEvaluation");
            
            sortList.Sort();

            for (int i=0; i < sortList.Count; i++) {
                AlfaClass cl = ms.FindClassByName(sortList[i]);
                if (cl != null) {
                    AlfaPropertyArray props = cl.Properties;
                    string propsNames = cl.PropertiesNames;
                    if (cl.Name == "Person") {
                        AlfaClassSettings classSettings = ms.Solution.GetClassSettings(cl.Name, false);
                        if (classSettings != null)
                            propsNames = classSettings.PreviewProperties;
                    }

                    // The list is split once into whole names, so a name that is only part of a
                    // longer one does not match.
                    AlfaStrArray allowedProps = new AlfaStrArray(propsNames, ',');
                    allowedProps.Trim();
                    for (int j=0; j < props.Count; j++) {
                        AlfaProperty prop = props[j];
                        if (allowedProps.Contains(prop.Name)) {
                            // Value types not tested here, such as arrays other than IntegerArray,
                            // never reach the list.
                            if (prop.Type == AlfaValueType.Integer ||
                                prop.Type == AlfaValueType.Integer ||
                                prop.Type == AlfaValueType.Real ||
                                prop.Type == AlfaValueType.DateTime ||
                                prop.Type == AlfaValueType.String ||
                                prop.Type == AlfaValueType.String ||
                                prop.Type == AlfaValueType.String ||
                                prop.Type == AlfaValueType.Boolean ||
                                prop.Type == AlfaValueType.Text ||
                                prop.Type == AlfaValueType.Reference ||
                                prop.Type == AlfaValueType.IntegerArray)
                                showPropsList.Add(cl.Name + "." + prop.Name);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Rebuilds the whole tree from report. aSelObj is compared by reference with each item,
        /// and the matching node becomes selected. Exceptions are collected in errors rather than
        /// thrown, and the finally block always leaves the default cursor.
        /// </summary>
        public void RescanTree(object aSelObj) {
            try {
                errors.Clear();
            
                Cursor currentCursor = Cursor;
                Cursor = Cursors.WaitCursor;

                BeginUpdate();
                Nodes.Clear();

                // The text set here is only provisional: BuildReportNode calls SetNodeProperties,
                // which replaces it with the report's design string.
                reportRoot = Nodes.Add(alfaReport.Name);
                reportRoot.Tag = report;
                reportRoot.ImageKey          = "Report";
                reportRoot.SelectedImageKey  = "Report";
                BuildReportNode(reportRoot, report, aSelObj);

                EndUpdate();

                Cursor = currentCursor;

                reportRoot.Expand();

                // Falls back to the root when no item matched aSelObj, so that EnsureVisible below
                // always has a node.
                if (SelectedNode == null)
                    SelectedNode = reportRoot;

                SelectedNode.EnsureVisible();
            }
            catch (Exception e) {
                errors.Add(e.Message);
            }
            finally {
                Cursor = Cursors.Default;
            }
        }
        /// <summary>
        /// Fills Tag, text and icon from the model object. Objects of any other type leave the node
        /// unchanged. The keys "Report" and "Item" must match names set on imageList in
        /// InitializeComponent.
        /// </summary>
        private void SetNodeProperties(TreeNode aNode, object aSemObj) {
            if (aSemObj is QuestionnaireEvaluationReportDef) {
                QuestionnaireEvaluationReportDef report = (QuestionnaireEvaluationReportDef) aSemObj;
                aNode.Tag                      = report;
                aNode.Text                     = report.ToDesignString();
                aNode.ImageKey                 = "Report";
                aNode.SelectedImageKey         = "Report";
            }
            else if (aSemObj is QuestionnaireEvaluationReportItem) {
                QuestionnaireEvaluationReportItem item = (QuestionnaireEvaluationReportItem) aSemObj;
                aNode.Tag                      = item;
                aNode.Text                     = item.ToDesignString();
                aNode.ImageKey                 = "Item";
                aNode.SelectedImageKey         = "Item";
            }
        }
        /// <summary>
        /// Clears and recreates the children of aNode. Through CreateItemNode and BuildItemNode,
        /// the recursion reaches nested items at any depth. The cast assumes that Items holds only
        /// report items.
        /// </summary>
        private void BuildReportNode(TreeNode aNode, QuestionnaireEvaluationReportDef anObj, object aSelObj) {
            aNode.Nodes.Clear();

            SetNodeProperties(aNode, anObj);

            for (int i=0; i < anObj.Items.Count; i++) {
                QuestionnaireEvaluationReportItem item = (QuestionnaireEvaluationReportItem) (anObj.Items[i]);
                this.CreateItemNode(aNode, item, aSelObj);
            }
        }

        /// <summary>
        /// The placeholder text "Item" is overwritten by SetNodeProperties inside BuildItemNode.
        /// Selection happens before the subtree is built, so the new node is selected even while
        /// its children are still missing.
        /// </summary>
        private void CreateItemNode(TreeNode aParentNode, QuestionnaireEvaluationReportItem anObj, object aSelObj) {
            TreeNode node = aParentNode.Nodes.Add("Item");

            if (anObj == aSelObj) 
                SelectedNode = node;

            this.BuildItemNode(node, anObj, aSelObj);
        }
        /// <summary>
        /// Also called on an existing node after a paste replaces its item; the node object is kept
        /// and only its children and display are rebuilt.
        /// </summary>
        private void BuildItemNode(TreeNode aNode, QuestionnaireEvaluationReportItem anObj, object aSelObj) {
            aNode.Nodes.Clear();

            SetNodeProperties(aNode, anObj);

            for (int i=0; i < anObj.Items.Count; i++) {
                QuestionnaireEvaluationReportItem item = (QuestionnaireEvaluationReportItem) (anObj.Items[i]);
                this.CreateItemNode(aNode, item, aSelObj);
            }
        }
        /// <summary>
        /// Walks from aNode up to the root and returns the first node whose Tag is aType or derives
        /// from it, or null if there is none. For example, starting from an item two levels below
        /// the root returns the root when asked for the report type.
        /// </summary>
        private TreeNode GetCurrentTypeNode(TreeNode aNode, Type aType) {
            while (true) {
                if (aNode.Tag != null) {
                    Type nodeObjType = aNode.Tag.GetType();
                    if (nodeObjType.Equals(aType) || nodeObjType.IsSubclassOf(aType))
                        return aNode;
                }
                if (aNode.Parent == null)
                    return null;

                aNode = aNode.Parent;
            }
        }
        /// <summary>
        /// Returns the report that owns aNode, or null when no ancestor carries one.
        /// </summary>
        private QuestionnaireEvaluationReportDef GetCurrentReport(TreeNode aNode) {
            TreeNode repNode = GetCurrentTypeNode(aNode, typeof(QuestionnaireEvaluationReportDef));
            if (repNode != null)
                return (QuestionnaireEvaluationReportDef)repNode.Tag;
            return null;
        }
        /// <summary>
        /// True when aParentNode is a proper ancestor of aNode. With root &gt; A &gt; B,
        /// HasParent(B, root) checks B.Parent and then A.Parent, which is root, so it returns true.
        /// HasParent(A, B) reaches the top without a match and returns false.
        /// </summary>
        private bool HasParent(TreeNode aNode, TreeNode aParentNode) {
            bool    result = false;

            for (; aNode != null; aNode = aNode.Parent) {
                if (aNode.Parent == aParentNode) {
                    result = true;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the live Items array of a report or item, so adding to or removing from it
        /// changes the model. For any other tag it returns a new empty array, and changes made to
        /// that array go nowhere.
        /// </summary>
        private NameableObjectArray GetObjectItemsArray(TreeNode aNode) {
            if (aNode.Tag is QuestionnaireEvaluationReportDef)
                return (((QuestionnaireEvaluationReportDef)aNode.Tag).Items);

            if (aNode.Tag is QuestionnaireEvaluationReportItem)
                return (((QuestionnaireEvaluationReportItem)aNode.Tag).Items);

            return new NameableObjectArray();
        }
        /// <summary>
        /// The caption is cleared first, so it stays empty when the grid or node is missing. Each
        /// call wraps the tag in a new descriptor and subscribes OnNodeChanged to it. Only item
        /// descriptors receive showPropsList.
        /// </summary>
        private void SetPropertyGridObject(TreeNode aNode) {
            captionLabel.Text = "";

            if (propGrid == null)
                return;

            if (aNode == null)
                return;

            propGrid.SelectedObject = null;

            captionLabel.Text = aNode.Text;

            AlfaObjDescriptor descr = null;
            if (aNode.Tag is QuestionnaireEvaluationReportDef) {
                QuestionnaireEvaluationReportDef reportDef = (QuestionnaireEvaluationReportDef)aNode.Tag;
                descr = new QuestionnaireEvaluationReportDescriptor(propGrid, reportDef);
                propGrid.SelectedObject = descr;
                descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is QuestionnaireEvaluationReportItem) {
                QuestionnaireEvaluationReportItem reportItem = (QuestionnaireEvaluationReportItem)aNode.Tag;
                descr = new QuestionnaireEvaluationReportItemDescriptor(propGrid, reportItem, showPropsList);
                propGrid.SelectedObject = descr;
                descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
        }
        /// <summary>
        /// Acts on whatever node is selected, which is the node whose descriptor the grid shows.
        /// Objects implementing IIxviDexInfo have their tech info marked as changed on every edit.
        /// Only edits to properties named Name or ClassName redraw the node through
        /// SetNodeProperties. The grid is always refreshed so that it shows values derived from the
        /// edit.
        /// </summary>
        public void OnNodeChanged(object sender, AlfaDEventArgs e) {
            TreeNode node = SelectedNode;
            if (node == null)
                return;

            object nodeTag = SelectedNode.Tag;

            if (nodeTag is IIxviDexInfo)
                ((IIxviDexInfo)nodeTag).TechInfo.ChangeTechInfo();

            if (e.Property.Name == "Name" || e.Property.Name == "ClassName") {
                BeginUpdate();
                SetNodeProperties(SelectedNode, node.Tag);
                EndUpdate();
            }

            propGrid.Refresh();
        }
        /// <summary>
        /// Only the right button opens the menu. The node under the pointer is selected first, so
        /// Copy and Paste act on it and their enablers test it. A new menu holding Copy and Paste
        /// is built on each click.
        /// </summary>
        private void OnMouseDown(object sender, MouseEventArgs e) {
            if (e.Button != MouseButtons.Right)
                return;

            TreeNode node = GetNodeAt(new Point(e.X, e.Y));
            if (node == null)
                return;

            SelectedNode = node;

            currentContextMenu = new AlfaContextMenu();

            AlfaUniEntry entry;

            entry = AlfaMenuManager.CreateCopyEntry();
            entry.Handler += new ActionHandler(CmCopy);
            entry.Enabler += new ItemEnabler(CeCopy);
            currentContextMenu.AddEntry(entry);

            entry = AlfaMenuManager.CreatePasteEntry();
            entry.Handler += new ActionHandler(CmPaste);
            entry.Enabler += new ItemEnabler(CePaste);
            currentContextMenu.AddEntry(entry);

            currentContextMenu.Show(this, new Point(e.X, e.Y));
        }
        protected void OnDoubleClick(object sender, EventArgs e) {
            if (SelectedNode == null)
                return;

            object selObj = SelectedNode.Tag;
        }
        /// <summary>
        /// Only item nodes can be dragged, so the report root cannot be moved. The TreeNode itself
        /// is the drag data, which OnDragOver and OnDragDrop read back by its type name.
        /// </summary>
        private void OnItemDrag(object sender, ItemDragEventArgs e) {
            if (e.Button == MouseButtons.Right)
                return;

            TreeNode node = (TreeNode) e.Item;

            if (node.Tag == null || node.Tag is string)
                return;

            if (node.Tag is QuestionnaireEvaluationReportItem) {
                SelectedNode = node;
                DoDragDrop(e.Item, DragDropEffects.Copy | DragDropEffects.Move);
            }
        }
        /// <summary>
        /// Provisional effect; OnDragOver sets the real one as the pointer moves.
        /// </summary>
        protected void OnDragEnter(object sender, DragEventArgs e) {e.Effect = DragDropEffects.Move;}
        protected void OnDragLeave(object sender, EventArgs e) {}
        /// <summary>
        /// The effect starts as None, so a drop is refused unless the checks below allow it. p is
        /// in form client coordinates, which match the tree's because the tree sits at the form's
        /// top-left corner. y is the distance from the form's bottom edge. In the lower half the
        /// next visible node is revealed, and in the upper half the previous one, which scrolls the
        /// tree during a drag. For example, with Height 600 and p.Y 500, y is 100, so the next node
        /// is shown.
        /// </summary>
        private void OnDragOver(object sender, DragEventArgs e) {
            e.Effect = DragDropEffects.None;
            Point p = PointToClient(new Point(e.X, e.Y));
            TreeNode destNode = GetNodeAt(p);
            if (destNode == null)
                return;

            int y = this.Height - p.Y;

            if (y < this.Height/2 && y > 0) {
                if (GetNodeAt(p).NextVisibleNode != null)
                    GetNodeAt(p).NextVisibleNode.EnsureVisible();
            }
            if (y > this.Height/2 && y < this.Height){
                if (GetNodeAt(p).PrevVisibleNode != null)
                    GetNodeAt(p).PrevVisibleNode.EnsureVisible();
            }

            if (e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false)) {
                TreeNode srcNode = (TreeNode)e.Data.GetData("System.Windows.Forms.TreeNode");
                try {
                    if (srcNode.Tag == null || srcNode.Tag is string)
                        return;
                } catch (Exception ex) {
                    Console.WriteLine(ex.Message);
                    return;
                }

                if (srcNode.Tag is QuestionnaireEvaluationReportItem) {
                    if ((destNode.Tag is QuestionnaireEvaluationReportDef) || (destNode.Tag is QuestionnaireEvaluationReportItem))
                        e.Effect = ((e.KeyState & 8) > 0) ? DragDropEffects.Copy : DragDropEffects.Move;

                    return;
                }
            }
        }
        /// <summary>
        /// The target is looked up again at the drop point. Only item sources are handled, and the
        /// effect chosen in OnDragOver decides between copy and move.
        /// </summary>
        private void OnDragDrop(object sender, DragEventArgs e) {
            if (e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false)) {
                Point p = PointToClient(new Point(e.X, e.Y));
                TreeNode destNode = GetNodeAt(p);
                if (destNode == null)
                    return;

                TreeNode srcNode = (TreeNode)e.Data.GetData(typeof(TreeNode));
                if (srcNode == null)
                    return;

                if (destNode == null || destNode.Tag == null)
                    return;

                if (srcNode.Tag is QuestionnaireEvaluationReportItem)
                    DropItemNode(srcNode, destNode, e);
            }
        }
        /// <summary>
        /// Dropping on a sibling reorders: with [A,B,C], dropping C on A gives [C,A,B], and
        /// dropping A on C gives [B,C,A]. The tree index is read before Remove, so the node lands
        /// in the same slot as the array entry. A copy onto a sibling does nothing.
        /// </summary>
        private void DropItemNode(TreeNode aSrcNode, TreeNode aDestNode, DragEventArgs e) {
            if (aSrcNode == aDestNode)
                return;

            QuestionnaireEvaluationReportItem srcReportItem = (QuestionnaireEvaluationReportItem)aSrcNode.Tag;
            QuestionnaireEvaluationReportItem destReportItem = null;

            NameableObjectArray srcItemObjArray = this.GetObjectItemsArray(aSrcNode.Parent);
            NameableObjectArray destItemObjArray;

            if ((aSrcNode.Parent == aDestNode.Parent) && (aDestNode.Tag is QuestionnaireEvaluationReportItem)) {
                if (e.Effect == DragDropEffects.Move) {
                    destReportItem = (QuestionnaireEvaluationReportItem)aDestNode.Tag;
                    int srcIndex  = srcItemObjArray.IndexOfObject(srcReportItem);
                    int destIndex = srcItemObjArray.IndexOfObject(destReportItem);
                    if (srcIndex != -1 && destIndex != -1) {
                        srcItemObjArray.RemoveAt(srcIndex);
                        srcItemObjArray.Insert(destIndex, srcReportItem);

                        BeginUpdate();

                        int index = aDestNode.Index;
                        aSrcNode.Remove();
                        aDestNode.Parent.Nodes.Insert(index, aSrcNode);
                        SelectedNode = aSrcNode;

                        EndUpdate();

                        SetPropertyGridObject(SelectedNode);
                    }
                }
                return;
            }

            // In every other case the target node becomes the new parent, and its Items array
            // receives the item.
            destItemObjArray = this.GetObjectItemsArray(aDestNode);

            if (e.Effect == DragDropEffects.Move) {
                // A move into the current parent changes nothing. HasParent blocks a move into the
                // item's own subtree, which would detach that subtree from the tree. A move needs
                // confirmation and transfers the same object out of the old array.
                if (aSrcNode.Parent == aDestNode)
                    return;

                if (this.HasParent(aDestNode, aSrcNode)) {
                    AlfaGui.ShowError(SolTr.Translate("The action is invalid. The target node is a child of the selected node."));
                    return;
                }

                if (!AlfaGui.ShowInfoYesNo(String.Format("Are you sure to move Item '{0}' to '{1}'?", aSrcNode.Text, aDestNode.Text), "Designer"))
                    return;

                destReportItem = srcReportItem;
                srcItemObjArray.RemoveObject(srcReportItem);
            }
            else {
                // A copy is a deep copy made through an XML round trip under the element name
                // "Item". It is renamed to be unique in the target array.
                destReportItem = new QuestionnaireEvaluationReportItem();
                XmlSerializableUtils.Copy(srcReportItem, "Item", destReportItem);
                destReportItem.Name = destItemObjArray.GetUniqueName(destReportItem.Name);
            }

            // The item is appended at the end of the target, and the tree node below is likewise
            // appended as the last child.
            destItemObjArray.Add(destReportItem);

            BeginUpdate();

            // A move reuses the node together with its subtree. A copy builds new nodes and
            // selects the copy, because it is passed as the selection object.
            if (e.Effect == DragDropEffects.Move) {
                aSrcNode.Remove();
                aDestNode.Nodes.Add(aSrcNode);
            }
            else 
                CreateItemNode(aDestNode, destReportItem, destReportItem);

            aDestNode.Expand();
            EndUpdate();
            SetPropertyGridObject(SelectedNode);
        }
        /// <summary>
        /// Copies the selection to the clipboard and then deletes it. Its enabler is the delete
        /// enabler, which in turn is the copy enabler.
        /// </summary>
        private void CmCut(AlfaUniEntry anEntry) {
            this.CmCopy(anEntry);
            this.CmDelete(anEntry);
        }
        private void CeCut(AlfaUniEntry entry) {
            this.CeDelete(entry);
        }
        /// <summary>
        /// Writes the selected object's XML, wrapped in a DefFragment element, into a UTF-8 memory
        /// stream and reads it back as a string for the clipboard. In this method the local ms
        /// stream hides the model-source field. A missing selection returns before the clipboard is
        /// touched. If writing fails, a warning is shown and the empty string is still placed on
        /// the clipboard.
        /// </summary>
        private void CmCopy(AlfaUniEntry anEntry) {
            string                    fragmentStr = "";
            AlfaXmlWriter aWriter = null;
            StreamReader              reader = null;
            try {
                TreeNode node = SelectedNode;
                if (node == null)
                    return;

                MemoryStream ms = new MemoryStream();
                aWriter = new AlfaXmlWriter(ms, Encoding.UTF8);
                aWriter.WriteStartDocument();
                aWriter.WriteStartElement("DefFragment");

                if (node.Tag is IAlfaXmlSerializable)
                    ((IAlfaXmlSerializable)node.Tag).WriteXml(aWriter);

                aWriter.WriteEndElement();
                aWriter.WriteEndDocument();
                aWriter.Flush();

                // The stream has to be rewound after writing, otherwise ReadToEnd would start at
                // the end and return nothing.
                ms.Position = 0;
                reader = new StreamReader(ms, Encoding.UTF8);
                fragmentStr = reader.ReadToEnd();
            }
            catch (Exception e) {
                AlfaGui.ShowWarning(e.Message);
            }
            finally {
                if (aWriter != null)
                    aWriter.Close();
                if (reader != null)
                    reader.Close();
            }

            try {
                // Passing true keeps the text on the clipboard after the application exits.
                Clipboard.SetDataObject(fragmentStr, true);
            }
            catch (Exception e) {
                AlfaGui.ShowWarning(e.Message);
            }
        }
        /// <summary>
        /// Copy is offered only for objects that can write themselves as XML, which covers the
        /// report and its items.
        /// </summary>
        private void CeCopy(AlfaUniEntry entry) {
            bool enabled = false;

            TreeNode node = SelectedNode;
            if (node != null && node.Tag != null && node.Tag is IAlfaXmlSerializable)
                enabled = true;

            entry.Enabled = enabled;
        }
        /// <summary>
        /// Any text on the clipboard enables Paste. Whether it is a valid definition is checked
        /// only when pasting. A clipboard error leaves the entry disabled.
        /// </summary>
        private void CePaste(AlfaUniEntry entry) {
            bool enabled = false;

            if (SelectedNode != null) {
                try {
                    IDataObject data = Clipboard.GetDataObject();
                    if (data.GetDataPresent(DataFormats.Text))
                        enabled = true;
                } catch {}
            }
            entry.Enabled = enabled;
        }
        /// <summary>
        /// Unicode text is preferred over plain text. Setting XmlResolver to null stops the reader
        /// from loading external resources that the XML refers to. The tag type of the selected
        /// node decides whether the report or an item receives the paste.
        /// </summary>
        private void CmPaste(AlfaUniEntry anEntry) {
            XmlTextReader xReader = null;
            try {
                TreeNode node = SelectedNode;
                if (node == null)
                    return;

                IDataObject data = Clipboard.GetDataObject();

                if (data.GetDataPresent(DataFormats.UnicodeText))
                    xReader = new XmlTextReader(new StringReader((string)data.GetData(DataFormats.UnicodeText)));
                else if (data.GetDataPresent(DataFormats.Text))
                    xReader = new XmlTextReader(new StringReader((string)data.GetData(DataFormats.Text)));
                else
                    return;

                xReader.XmlResolver = null;

                if (node.Tag is QuestionnaireEvaluationReportDef)
                    PasteInReport(xReader, node);
                if (node.Tag is QuestionnaireEvaluationReportItem)
                    PasteInItem(xReader, node);
            }
            catch (Exception e) {
                AlfaGui.ShowWarning(e.Message);
            }
            finally {
                if (xReader != null)
                    xReader.Close();
            }
        }
        /// <summary>
        /// Reads elements in order. The DefFragment wrapper matches neither name and is passed
        /// over. A QuestionnaireEvaluationReport element replaces the whole report after
        /// confirmation: it keeps the current name, becomes the report field saved on OK, and the
        /// root's children are rebuilt. An Item element is appended under a unique name and
        /// selected. Declining the confirmation ends the paste silently. If no element matches, a
        /// warning is shown.
        /// </summary>
        private void PasteInReport(XmlReader reader, TreeNode aNode) {
            QuestionnaireEvaluationReportDef currentReport = (QuestionnaireEvaluationReportDef)aNode.Tag;
            while (reader.Read()) {
                if (reader.NodeType != XmlNodeType.Element)
                    continue;

                if (reader.Name == "QuestionnaireEvaluationReport") {
                    if (!AlfaGui.ShowWarningYesNo("Would you like to replace the content of the report?"))
                        return;

                    QuestionnaireEvaluationReportDef aReport = new QuestionnaireEvaluationReportDef();
                    aReport.ReadXml(reader);
                    aReport.Name = currentReport.Name;
                    report = aReport;

                    BeginUpdate();
                    BuildReportNode(aNode, aReport, aReport);
                    EndUpdate();

                    SetPropertyGridObject(SelectedNode);
                    return;
                }

                if (reader.Name == "Item") {
                    QuestionnaireEvaluationReportItem reportItem = new QuestionnaireEvaluationReportItem();
                    reportItem.ReadXml(reader);
                    reportItem.Name = currentReport.Items.GetUniqueName(reportItem.Name);
                    currentReport.Items.Add(reportItem);

                    BeginUpdate();
                    CreateItemNode(aNode, reportItem, reportItem);
                    EndUpdate();

                    SetPropertyGridObject(SelectedNode);
                    return;
                }
            }
            AlfaGui.ShowWarning(AlfaCore.Tr.Translate("Clipboard does not contain a valid definition."));
        }
        /// <summary>
        /// Replaces the selected item, after confirmation, with the pasted one at the same position
        /// in its parent's array, keeping the old name. The node is rebuilt in place for the new
        /// item. Only Item elements are accepted here.
        /// </summary>
        private void PasteInItem(XmlReader reader, TreeNode aNode) {
            QuestionnaireEvaluationReportDef currentReport       = GetCurrentReport(aNode);
            QuestionnaireEvaluationReportItem currentReportItem = (QuestionnaireEvaluationReportItem)aNode.Tag;
            while (reader.Read()) {
                if (reader.NodeType != XmlNodeType.Element)
                    continue;
                if (reader.Name == "Item") {
                    if (!AlfaGui.ShowWarningYesNo("Would you like to replace Item content?"))
                        return;

                    QuestionnaireEvaluationReportItem reportItem = new QuestionnaireEvaluationReportItem();
                    reportItem.ReadXml(reader);
                    reportItem.Name = currentReportItem.Name;

                    NameableObjectArray reportItemsArray = this.GetObjectItemsArray(aNode.Parent);
                    int index = reportItemsArray.IndexOfObject(currentReportItem);
                    reportItemsArray.RemoveAt(index);
                    reportItemsArray.Insert(index, reportItem);

                    BeginUpdate();
                    BuildItemNode(aNode, reportItem, reportItem);
                    EndUpdate();

                    SetPropertyGridObject(SelectedNode);
                    return;
                }
            }
            AlfaGui.ShowWarning(AlfaCore.Tr.Translate("Clipboard does not contain a valid definition."));
        }
        /// <summary>
        /// Works only below a report. Items need confirmation and are removed from their parent's
        /// Items array before their node is removed, so the model and the tree stay in step.
        /// </summary>
        private void CmDelete(AlfaUniEntry anEntry) {
            TreeNode node = SelectedNode;
            if (node == null)
                return;

            QuestionnaireEvaluationReportDef report = GetCurrentReport(node);
            if (report == null)
                return;

            if (node.Tag is QuestionnaireEvaluationReportItem) {
                if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the item?")))
                    return;

                QuestionnaireEvaluationReportItem reportItem = (QuestionnaireEvaluationReportItem) node.Tag;
                this.GetObjectItemsArray(node.Parent).RemoveObject(reportItem);
            }
            DeleteOneNode(node);
        }
        /// <summary>
        /// Delete is available exactly when Copy is.
        /// </summary>
        private void CeDelete(AlfaUniEntry entry) {
            CeCopy(entry);
        }

        /// <summary>
        /// The next sibling, or else the parent, is read before Remove, because a removed node no
        /// longer has them. Selection moves there so that something stays selected.
        /// </summary>
        private void DeleteOneNode(TreeNode aNode) {
            BeginUpdate();

            TreeNode nextNode = aNode.NextNode;
            if (nextNode == null)
                nextNode = aNode.Parent;

            aNode.Remove();

            if (nextNode != null) {
                SelectedNode = nextNode;
                SelectedNode.EnsureVisible();
            }
            EndUpdate();
        }

        /// <summary>
        /// Adds a new item under the selected node, with a name made unique in that array starting
        /// from "Item". The new node is selected because the item is passed as the selection
        /// object.
        /// </summary>
        protected void CmAddNewItem(AlfaUniEntry anEntry) {
            try {
                if (SelectedNode == null)
                    return;

                if (currentContextMenu.Entries.Count > 0)
                    return;

                NameableObjectArray  itemArray = this.GetObjectItemsArray(SelectedNode);

                QuestionnaireEvaluationReportItem reportItem = new QuestionnaireEvaluationReportItem();

                reportItem.Name = itemArray.GetUniqueName("Item");

                itemArray.Add(reportItem);

                BeginUpdate();
                CreateItemNode(SelectedNode, reportItem, reportItem);

                if (SelectedNode != null)
                    SelectedNode.EnsureVisible();

                EndUpdate();
                SetPropertyGridObject(SelectedNode);
            }
            catch (Exception e) {
                AlfaGui.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Selects the root. If the report has no items, it adds one named uniquely from "Item", so
        /// an empty report opens with one item ready to edit. Errors are shown to the user instead
        /// of being thrown.
        /// </summary>
        protected void InitializeTree() {
            try {
                TreeNode node = reportRoot;
                treeView.SelectedNode = node;
                if (SelectedNode == null)
                    return;

                NameableObjectArray itemArray = this.GetObjectItemsArray(SelectedNode);
                if ((itemArray).Count > 0)
                    return;

                QuestionnaireEvaluationReportItem reportItem = new QuestionnaireEvaluationReportItem();

                reportItem.Name = itemArray.GetUniqueName("Item");

                itemArray.Add(reportItem);

                BeginUpdate();
                CreateItemNode(SelectedNode, reportItem, reportItem);

                if (SelectedNode != null)
                    SelectedNode.EnsureVisible();

                EndUpdate();
                SetPropertyGridObject(SelectedNode);
            }
            catch (Exception e) {
                AlfaGui.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Controls built by InitializeComponent; components owns the image list and is disposed
        /// with the form.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private SplitContainer splitContainer1;
        private TreeView treeView;
        private ImageList imageList;
        private BellaTra.AlfaPropertyGrid propGrid;
        private Panel btnPanel;
        private BellaTra.AlfaButtonControl btnCancel;
        private BellaTra.AlfaButtonControl btnOk;
        private Panel rightPanel;
        private Panel objectCaptionPanel;
        private Label captionLabel;

        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// The tree fills the left pane and the caption and grid fill the right, with OK and Cancel
        /// along the bottom. The two buttons set the DialogResult that Start and OnClosing test.
        /// The image keys "Report" and "Item" are the ones SetNodeProperties uses. The tree events,
        /// Load and FormClosing are wired to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomQuestionnaireEvaluationReport_Designer));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.treeView = new System.Windows.Forms.TreeView();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.rightPanel = new System.Windows.Forms.Panel();
            this.propGrid = new BellaTra.AlfaPropertyGrid();
            this.objectCaptionPanel = new System.Windows.Forms.Panel();
            this.captionLabel = new System.Windows.Forms.Label();
            this.btnPanel = new System.Windows.Forms.Panel();
            this.btnCancel = new BellaTra.AlfaButtonControl();
            this.btnOk = new BellaTra.AlfaButtonControl();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.rightPanel.SuspendLayout();
            this.objectCaptionPanel.SuspendLayout();
            this.btnPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.treeView);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.rightPanel);
            this.splitContainer1.Size = new System.Drawing.Size(834, 482);
            this.splitContainer1.SplitterDistance = 312;
            this.splitContainer1.TabIndex = 0;
            // 
            // treeView
            // 
            this.treeView.AllowDrop = true;
            this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView.HideSelection = false;
            this.treeView.ImageIndex = 0;
            this.treeView.ImageList = this.imageList;
            this.treeView.Location = new System.Drawing.Point(0, 0);
            this.treeView.Name = "treeView";
            this.treeView.SelectedImageIndex = 0;
            this.treeView.Size = new System.Drawing.Size(312, 482);
            this.treeView.TabIndex = 0;
            this.treeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.OnItemDrag);
            this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterSelect);
            this.treeView.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDrop);
            this.treeView.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnDragEnter);
            this.treeView.DragOver += new System.Windows.Forms.DragEventHandler(this.OnDragOver);
            this.treeView.DragLeave += new System.EventHandler(this.OnDragLeave);
            this.treeView.DoubleClick += new System.EventHandler(this.OnDoubleClick);
            this.treeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "Report");
            this.imageList.Images.SetKeyName(1, "Cell");
            this.imageList.Images.SetKeyName(2, "ColorRule");
            this.imageList.Images.SetKeyName(3, "IndicatorRule");
            this.imageList.Images.SetKeyName(4, "Item");
            this.imageList.Images.SetKeyName(5, "Sql");
            // 
            // rightPanel
            // 
            this.rightPanel.Controls.Add(this.propGrid);
            this.rightPanel.Controls.Add(this.objectCaptionPanel);
            this.rightPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rightPanel.Location = new System.Drawing.Point(0, 0);
            this.rightPanel.Name = "rightPanel";
            this.rightPanel.Size = new System.Drawing.Size(518, 482);
            this.rightPanel.TabIndex = 1;
            // 
            // propGrid
            // 
            this.propGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propGrid.Location = new System.Drawing.Point(0, 29);
            this.propGrid.ModelSource = null;
            this.propGrid.Name = "propGrid";
            this.propGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this.propGrid.Size = new System.Drawing.Size(518, 453);
            this.propGrid.TabIndex = 0;
            this.propGrid.ToolbarVisible = false;
            // 
            // objectCaptionPanel
            // 
            this.objectCaptionPanel.Controls.Add(this.captionLabel);
            this.objectCaptionPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.objectCaptionPanel.Location = new System.Drawing.Point(0, 0);
            this.objectCaptionPanel.Name = "objectCaptionPanel";
            this.objectCaptionPanel.Size = new System.Drawing.Size(518, 29);
            this.objectCaptionPanel.TabIndex = 0;
            // 
            // captionLabel
            // 
            this.captionLabel.AutoSize = true;
            this.captionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.captionLabel.Location = new System.Drawing.Point(7, 6);
            this.captionLabel.Name = "captionLabel";
            this.captionLabel.Size = new System.Drawing.Size(0, 13);
            this.captionLabel.TabIndex = 0;
            // 
            // btnPanel
            // 
            this.btnPanel.Controls.Add(this.btnCancel);
            this.btnPanel.Controls.Add(this.btnOk);
            this.btnPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.btnPanel.Location = new System.Drawing.Point(0, 482);
            this.btnPanel.Name = "btnPanel";
            this.btnPanel.Size = new System.Drawing.Size(834, 57);
            this.btnPanel.TabIndex = 4;
            // 
            // btnCancel
            // 
            this.btnCancel.Active = false;
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(222)))), ((int)(((byte)(222)))));
            this.btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.DrawPictureFrame = true;
            this.btnCancel.DropDownList = null;
            this.btnCancel.FlatAppearance.BorderSize = 0;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.Font = new System.Drawing.Font("Arial", 8.25F);
            this.btnCancel.Location = new System.Drawing.Point(742, 20);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Picture = null;
            this.btnCancel.PopupAlignment = System.Windows.Forms.DockStyle.Right;
            this.btnCancel.PushButton = false;
            this.btnCancel.Size = new System.Drawing.Size(80, 25);
            this.btnCancel.StringAlignment = System.Drawing.StringAlignment.Center;
            this.btnCancel.TabIndex = 10;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Type = BellaTra.AlfaButtonControlType.Simple;
            this.btnCancel.UserData = null;
            this.btnCancel.UseVisualStyleBackColor = false;
            // 
            // btnOk
            // 
            this.btnOk.Active = false;
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(222)))), ((int)(((byte)(222)))));
            this.btnOk.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.DrawPictureFrame = true;
            this.btnOk.DropDownList = null;
            this.btnOk.FlatAppearance.BorderSize = 0;
            this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnOk.Font = new System.Drawing.Font("Arial", 8.25F);
            this.btnOk.Location = new System.Drawing.Point(657, 20);
            this.btnOk.Name = "btnOk";
            this.btnOk.Picture = null;
            this.btnOk.PopupAlignment = System.Windows.Forms.DockStyle.Right;
            this.btnOk.PushButton = false;
            this.btnOk.Size = new System.Drawing.Size(80, 25);
            this.btnOk.StringAlignment = System.Drawing.StringAlignment.Center;
            this.btnOk.TabIndex = 9;
            this.btnOk.Text = "OK";
            this.btnOk.Type = BellaTra.AlfaButtonControlType.Simple;
            this.btnOk.UserData = null;
            this.btnOk.UseVisualStyleBackColor = false;
            // 
            // CustomQuestionnaireEvaluationReport_Designer
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(834, 539);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.btnPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "CustomQuestionnaireEvaluationReport_Designer";
            this.Text = "Questionnaire Evaluation Report Assistant";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
            this.Load += new System.EventHandler(this.OnLoad);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.rightPanel.ResumeLayout(false);
            this.objectCaptionPanel.ResumeLayout(false);
            this.objectCaptionPanel.PerformLayout();
            this.btnPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}

/*
 * Edits the solution's diagram layout definitions in a dialog that works on a private copy. On
 * load, each solution definition is wrapped in an ObdaLixDescrDesign and added to a local
 * DiagramLayouterManager, and a two-level tree is built: one root node for the manager and one
 * child node per definition. Selecting a definition node shows a descriptor for it in the property
 * grid, and a Name change flows back to the node text through OnNodeChanged. A right-click menu
 * offers add, cut, copy, paste and delete, moving definitions through the clipboard as XML text.
 * Only a close with DialogResult.OK copies the working list back into the solution and marks the
 * model as changed; any other close skips that write-back.
 */
using System;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;

using PropGRIDDESCRUI = ZendeLin.PropGridDescriptors.UIThemes;

using QuanoLix;
using AlfaCore;
using ObdaLix;
using BellaTra; 
using PrideRen;

namespace AlfaDesign
{
    public class DiagramLayouterDefExplorer : Form
    {
        /// <summary>
        /// Collects the messages of exceptions caught in RescanTree; it is cleared at the start of
        /// every rescan and is not shown by this form.
        /// </summary>
        private AlfaStrArray errors = new AlfaStrArray();
        /// <summary>
        /// Model source whose solution is read in OnLoad and written in OnClosing, so the form has
        /// to be created with the constructor that takes it.
        /// </summary>
        private AlfaModelSource ms;
        private System.Windows.Forms.TreeNode root;
        /// <summary>
        /// Working set edited by the dialog; it holds the ObdaLixDescrDesign objects that the tree
        /// node Tags point to.
        /// </summary>
        private DiagramLayouterManager manager;
        /// <summary>
        /// Name of the definition to select after loading; the empty string means no preselection.
        /// </summary>
        string initialDef = "";
        /// <summary>
        /// A new menu is built on every right-click, so its entries always match the node that was
        /// clicked.
        /// </summary>
        AlfaContextMenu currentContextMenu;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TreeView treeView;
        private System.Windows.Forms.ImageList imageList;
        private AlfaPropertyGrid propGrid;
        private System.Windows.Forms.Panel btnPanel;
        private AlfaButtonControl btnCancel;
        private AlfaButtonControl btnOk;
        private System.Windows.Forms.Panel rightPanel;
        private System.Windows.Forms.Panel objectCaptionPanel;
        private System.Windows.Forms.Label captionLabel;

        /// <summary>
        /// Read only once, in OnLoad, so it has to be set before the form is shown to have any
        /// effect.
        /// </summary>
        public string InitialDef
        {
            get { return initialDef; }
            set { initialDef = value; }
        }

   	public DiagramLayouterDefExplorer ()
        {
	    InitializeComponent();

            // Runs after InitializeComponent because the controls it translates must already
            // exist.
            BellaTra.FormsTr.TranslateControl(this);
	}

        public DiagramLayouterDefExplorer (AlfaModelSource aMS): this()
        {
            this.ms = aMS;
            // The local manager starts empty and is filled in OnLoad.
            this.manager = new DiagramLayouterManager(ms);
        }

        private void OnLoad(object sender, EventArgs e)
        {
            ObdaLixDescrDesign selectedLaterDef = null;

            // The working list is rebuilt on every load. Each solution definition is wrapped in a
            // ObdaLixDescrDesign, which is the type the property grid and paste code look
            // for.
            manager.LayoutDefs.Clear();
            for (int i = 0; i < ms.Solution.DiagramLayouterManager.LayoutDefs.Count; i++)
            {
                ObdaLixDescrDesign layoutDescr = new ObdaLixDescrDesign((ObdaLixDescr)ms.Solution.DiagramLayouterManager.LayoutDefs[i]);
                // Plain string equality, so the match is case-sensitive; if several definitions
                // share the name, the last one in the list is selected.
                if (initialDef != "" && layoutDescr.Name == initialDef)
                    selectedLaterDef = layoutDescr;
                manager.LayoutDefs.Add(layoutDescr);
            }
            // The wrapper is passed so CreateLayoutDefNode can select its node by reference; with
            // null, RescanTree falls back to selecting the root.
            this.RescanTree(selectedLaterDef);
        }

        private void OnClosing(object sender, FormClosingEventArgs e)
        {
            if (this.DialogResult == DialogResult.OK)
            {
                // The solution list is cleared first so that afterwards it holds exactly the
                // working definitions, in the same order.
                ms.Solution.DiagramLayouterManager.LayoutDefs.Clear();
                for (int i = 0; i < manager.LayoutDefs.Count; i++)
                {
                    // A ObdaLixDescr is constructed from each design object, so the
                    // solution gets ObdaLixDescr instances rather than the dialog's design
                    // wrappers.
                    ObdaLixDescr aNewDef = new ObdaLixDescr((ObdaLixDescr)manager.LayoutDefs[i]);
                    ms.Solution.DiagramLayouterManager.LayoutDefs.Add(aNewDef);
                }
                // The XML object is refreshed only after the list has been rebuilt, and the
                // changed flag then marks the model for saving.
                ms.Solution.DiagramLayouterManager.UpdateXmlObject();
                ms.ExpandManager.Changed = true;
            }
        }

        #region Tree handling methods

        /*#********************************************************************+
        '* Purpose   : Tree View field properties
        '*#********************************************************************/

        #region Tree field properties

        // The Tree Nodes
        public TreeNodeCollection Nodes
        {
            get { return this.treeView.Nodes; }
        }

        // Selected node

        protected TreeNode SelectedNode
        {
            get { return this.treeView.SelectedNode; }
            set { this.treeView.SelectedNode = value; }
        }
        #endregion

        /*#********************************************************************+
        '* Purpose   : Tree View functions
        '*#********************************************************************/

        #region Tree methods

        protected void BeginUpdate()
        {
            treeView.BeginUpdate();
        }
        protected void EndUpdate()
        {
            treeView.EndUpdate();
        }
        protected TreeNode GetNodeAt(System.Drawing.Point aPoint)
        {
            return treeView.GetNodeAt(aPoint);
        }
        #endregion
        #endregion

        #region Tree events

        /*#********************************************************************+
        '* Purpose   : Tree View events
        '*#********************************************************************/

        private void OnAfterSelect(object sender, TreeViewEventArgs e)
        {
            // Fires for mouse, keyboard and programmatic selection, including the assignments in
            // RescanTree and DeleteOneNode, so the grid always follows the selection.
            this.SetPropertyGridObject(this.SelectedNode);
        }
        #endregion

        /******************************************************************
         * RecScan tree and all nodes
         * Purpose: Rebuild the tree when the system is changed
         *          This method should not be called too often because the method is
         *          not optimized concerning refreshing the tree
         * Parameter: aSelObj: the selected object
         * Return: None
         ******************************************************************/
        public void RescanTree(object aSelObj)
        {
            // Exceptions are caught and only added to errors. On success the saved cursor is
            // restored, but the finally block always ends by setting the default cursor.
            try
            {
                errors.Clear();
                Cursor tmp = Cursor;
                Cursor = Cursors.WaitCursor;
                this.BeginUpdate();
                this.Nodes.Clear();
                root = this.Nodes.Add(Tr.Translate("Diagram Layout Manager"));
                root.Tag = manager;
                root.ImageKey = "Report";
                root.SelectedImageKey = "Report";
                // The root is built between BeginUpdate and EndUpdate so the tree repaints once
                // instead of once per added node.
                this.BuildRootNode(root, manager, aSelObj);
                this.EndUpdate();
                Cursor = tmp;
                root.Expand();
                // Selecting the root when no node matched aSelObj raises AfterSelect, which
                // refreshes the caption and the grid.
                if (this.SelectedNode == null)
                {
                    this.SelectedNode = root;
                }
                this.SelectedNode.EnsureVisible();
            }
            catch (Exception exc)
            {
                errors.Add(exc.Message);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /******************************************************************
         * Set Node properties
         * Purpose: Sets the node text and image depending on the object type
         * Parameters:
         *  aNode: the node to update
         *  aSemObj: the object shown by the node
         * Return: None
         ******************************************************************/
        private void SetNodeProperties(TreeNode aNode, object aSemObj)
        {
            // Two independent checks: an object of neither type leaves the node unchanged. The
            // image keys are names set on imageList in InitializeComponent.
            if (aSemObj is DiagramLayouterManager)
            {
                DiagramLayouterManager objNode = (DiagramLayouterManager)aSemObj;
                aNode.Tag = objNode;
                aNode.Text = Tr.Translate("Diagram Layout Manager");
                aNode.ImageKey = "Report";
                aNode.SelectedImageKey = "Report";
            }
            if (aSemObj is ObdaLixDescr)
            {
                ObdaLixDescr objNode = (ObdaLixDescr)aSemObj;
                aNode.Tag = objNode;
                aNode.Text = objNode.Name;
                aNode.ImageKey = "Item";
                aNode.SelectedImageKey = "Item";
            }

        }

        /// <summary>
        /// Builds the tree for the all definitions 
        /// </summary>
        private void BuildRootNode(TreeNode aNode, DiagramLayouterManager anObj, object aSelObj)
        {			
            // The root's old children are removed and one child is added per definition, in list
            // order.
            aNode.Nodes.Clear();
            this.SetNodeProperties(aNode, anObj);
            for (int i=0 ; i < anObj.LayoutDefs.Count ; i++)
            {
                ObdaLixDescr aDef = anObj.LayoutDefs[i];
                CreateLayoutDefNode(aNode, aDef, aSelObj);
            }
        }

        private void CreateLayoutDefNode(TreeNode aParentNode, ObdaLixDescr anObj, object aSelObj)
        {
            // Selection uses reference equality, so only the exact object passed as aSelObj gets
            // selected; passing null selects nothing.
            TreeNode aNode = aParentNode.Nodes.Add(anObj.Name);
            this.BuildLayoutDefNode(aNode, anObj, aSelObj);
            if (anObj == aSelObj)
                SelectedNode = aNode;    	    
        }

        /*#********************************************************************+
        '* Purpose   : Builds the node in the tree view for a layout definition
        '* Handles   : None
        '* Calls     : SetNodeProperties
        '*#********************************************************************/
        private void BuildLayoutDefNode(TreeNode aNode, ObdaLixDescr anObj, object aSelObj)
        {
            // Definition nodes have no children; clearing them and resetting the text, image and
            // Tag is what refreshes a node after a paste replaces its object.
            aNode.Nodes.Clear();
            this.SetNodeProperties(aNode, anObj);
        }

        /// <summary>
        /// Assign the current object in the selected tree node to the property grid
        /// </summary>
        private void SetPropertyGridObject(TreeNode aNode)
        {
            // The caption is cleared first so that it stays empty when there is no node.
            this.captionLabel.Text = "";

            if (this.propGrid == null)
                return;
            if (aNode == null)
                return;
            // The grid is cleared for every node, so the root node shows its caption with an empty
            // grid.
            propGrid.SelectedObject = null;
            this.captionLabel.Text = aNode.Text;

            AlfaObjDescriptor aDesc = null;
            if (aNode.Tag is ObdaLixDescrDesign)
            {
                ObdaLixDescrDesign layoutDef = (ObdaLixDescrDesign)aNode.Tag;
                aDesc = new ObdaLixDescrDescriptor(this.propGrid, layoutDef);
                propGrid.SelectedObject = aDesc;
                propGrid.ExpandAllGridItems();
                // Each selection creates a new descriptor and subscribes OnNodeChanged to it, so
                // grid edits reach the tree.
                aDesc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeChanged);
            }
        }

        /// <summary>
        /// Properties have been changed, update the description
        /// </summary>
        public void OnNodeChanged(object sender, PrideRen.AlfaDEventArgs e)
        {
            // Find the updated item in the tree and update the name
            TreeNode aNode = this.SelectedNode;
            if (aNode == null)
                return;
            object anObj = aNode.Tag;
            // Tags that implement IIxviDexInfo get their technical information updated on every
            // property change.
            if (anObj is IIxviDexInfo)
                ((IIxviDexInfo)anObj).TechInfo.ChangeTechInfo();
            ObdaLixDescr layoutDescr = (ObdaLixDescr)anObj;
            // Only a Name change needs the node text updated; every other property change only
            // refreshes the grid.
            if (e.Property.Name == "Name")
            {
                this.BeginUpdate();
                SetNodeProperties(SelectedNode, aNode.Tag);
                this.EndUpdate();

            }
            propGrid.Refresh();
        }

        // Mouse handler
        private void OnMouseDown (object sender, MouseEventArgs e)
        {

            // The clicked node is selected before the menu is built, so every handler and enabler
            // below works on SelectedNode.
            if (e.Button != MouseButtons.Right)
                return;
            TreeNode tn = this.GetNodeAt(new Point(e.X,e.Y));
            if (tn == null)
                return;
            this.SelectedNode = tn;

            currentContextMenu = new AlfaContextMenu();
            AlfaUniEntry entry = null;
            // The root gets Add plus a separator and never gets Cut or Delete; Copy and Paste are
            // added for every node.
            if (tn.Tag is DiagramLayouterManager)
            {
                entry = new AlfaUniEntry("addNewLane", "Add New Layouter Definition", null, false);
                entry.Handler += CmAddNewLayoutDef;
                currentContextMenu.AddEntry(entry);
                currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
            }
            if (!(tn.Tag is DiagramLayouterManager))
            {
                entry = AlfaMenuManager.CreateCutEntry();
                entry.Handler += CmCut;
                entry.Enabler += CeCut;
                currentContextMenu.AddEntry(entry);
            }
            entry = AlfaMenuManager.CreateCopyEntry();
            entry.Handler += CmCopy;
            entry.Enabler += CeCopy;
            currentContextMenu.AddEntry(entry);
            entry = AlfaMenuManager.CreatePasteEntry();
            entry.Handler += CmPaste;
            entry.Enabler += CePaste;
            currentContextMenu.AddEntry(entry);
            if (!(tn.Tag is DiagramLayouterManager))
            {
                entry = AlfaMenuManager.CreateDeleteEntry();
                entry.Handler += CmDelete;
                entry.Enabler += CeDelete;
                currentContextMenu.AddEntry(entry);
            }
            currentContextMenu.Show(this, new Point(e.X, e.Y));
        }

        protected void OnDoubleClick(object sender, EventArgs e)
        {
            
        }

        #region Context menu items
        /// <summary>
        /// Copy runs before delete, so if the user declines the delete confirmation, the definition
        /// is still on the clipboard and its node stays in place.
        /// </summary>
        private void CmCut(AlfaUniEntry anEntry)
        {
            this.CmCopy(anEntry);
            this.CmDelete(anEntry);
        }
        private void CeCut(AlfaUniEntry entry)
        {
            // Cut, Delete and Copy share one rule: enabled when the Tag is
            // ITorlafenXmlSerializable.
            this.CeDelete(entry);
        }
        /// <summary>
        /// Writes the selected object inside a DefFragment root element and places the text on the
        /// clipboard. A Tag that is not ITorlafenXmlSerializable gives an empty DefFragment.
        /// </summary>
        private void CmCopy(AlfaUniEntry anEntry)
        {
            string output = "";
            AlfaXmlWriter writer = null;
            StreamReader reader = null;
            try
            {
                TreeNode selNode = this.SelectedNode;
                if (selNode == null)
                    return;
                // The XML is written to memory, then the stream is rewound and read back as a
                // UTF-8 string for the clipboard.
                MemoryStream aMemStream = new MemoryStream();
                writer = new AlfaXmlWriter(aMemStream, Encoding.UTF8);
                writer.WriteStartDocument();
                writer.WriteStartElement("DefFragment");
                if (selNode.Tag is IAlfaXmlSerializable)
                    ((IAlfaXmlSerializable)selNode.Tag).WriteXml(writer);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                aMemStream.Position = 0;
                reader = new StreamReader(aMemStream, Encoding.UTF8);
                output = reader.ReadToEnd();
            }
            catch (Exception exc)
            {
                AlfaGui.ShowWarning(exc.Message);
            }
            finally
            {
                if (writer != null)
                    writer.Close();
                if (reader != null)
                    reader.Close();
            }
            // The clipboard is set in a separate try block, so its errors are reported apart from
            // the XML writing errors.
            try
            {
                // The second argument keeps the text on the clipboard after the application exits.
                Clipboard.SetDataObject(output, true);
            }
            catch (Exception exc)
            {
                AlfaGui.ShowWarning(exc.Message);
            }
        }
        private void CeCopy(AlfaUniEntry entry)
        {
            // Enabled only when the selected node's Tag can write itself as XML; Cut and Delete
            // use the same rule.
            bool enabled = false;
            TreeNode selNode = this.SelectedNode;
            if (selNode != null && selNode.Tag != null
                && selNode.Tag is IAlfaXmlSerializable)
                enabled = true;

            entry.Enabled = enabled;
        }
        private void CePaste(AlfaUniEntry entry)
        {
            bool enabled = false;
            if (this.SelectedNode != null)
            {
                try
                {
                    // Only checks that text is present, not that it is a valid definition; invalid
                    // content is reported when Paste runs. Clipboard errors are logged and leave
                    // the entry disabled.
                    if (Clipboard.GetDataObject().GetDataPresent(DataFormats.Text))
                        enabled = true;
                }
                catch (Exception exc)
                {
                    LogHelper.WriteDebug(LogSubjects.Diagram, exc.Message, exc);
                }
            }
            entry.Enabled = enabled;
        }
        private void CmPaste(AlfaUniEntry anEntry)
        {
            XmlTextReader reader = null;
            try
            {
                TreeNode selNode = this.SelectedNode;
                if (selNode == null)
                    return;
                IDataObject dataObject = Clipboard.GetDataObject();
                // Unicode text is preferred and plain text is the fallback; with neither, the
                // paste does nothing.
                if (dataObject.GetDataPresent(DataFormats.UnicodeText))
                {
                    reader = new XmlTextReader(new StringReader(
                        (string)dataObject.GetData(DataFormats.UnicodeText)));
                }
                else if (dataObject.GetDataPresent(DataFormats.Text))
                {
                    reader = new XmlTextReader(new StringReader(
                        (string)dataObject.GetData(DataFormats.Text)));
                }
                else
                    return;
                // Clearing the resolver stops the reader from loading external DTDs or entities
                // referenced by the pasted text.
                reader.XmlResolver = null;
                // The target depends on the node: the root adds definitions, a definition node
                // replaces its own definition, and any other Tag does nothing.
                if (selNode.Tag is DiagramLayouterManager)
                    PasteInRoot(reader, selNode);
                else if (selNode.Tag is ObdaLixDescrDesign)
                    PasteInLayoutDef(reader, selNode);
            }
            catch (Exception exc)
            {
                AlfaGui.ShowWarning(exc.Message);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }
        private void PasteInRoot(XmlReader reader, TreeNode aNode)
        {
            // Reads elements in document order; the DefFragment wrapper matches neither name and
            // is skipped, and the first matching element decides the result.
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                    continue;
                if (reader.Name == "DiagramLayouterManager")
                {
                    DiagramLayouterManager newSet = new DiagramLayouterManager(ms);
                    newSet.ReadXml(reader);
                    this.BeginUpdate();
                    for (int i = 0; i < newSet.LayoutDefs.Count; i++)
                    {
                        ObdaLixDescrDesign newDef = new ObdaLixDescrDesign(newSet.LayoutDefs[i]);
                        // Each pasted definition gets a name that is unique in the working list,
                        // so pasting the same copy twice cannot create two definitions with the
                        // same name.
                        newDef.Name = manager.LayoutDefs.GetUniqueName(newDef.Name);
                        manager.LayoutDefs.Add(newDef);
                        // Nodes from a whole pasted manager are added without selecting any of
                        // them; the grid then shows whatever was already selected.
                        CreateLayoutDefNode(aNode, newDef, null);
                    }
                    EndUpdate();
                    this.SetPropertyGridObject(this.SelectedNode);
                    return;
                }
                if (reader.Name == "LayoutDescr")
                {
                    ObdaLixDescrDesign newDef = new ObdaLixDescrDesign();
                    newDef.ReadXml(reader);
                    newDef.Name = manager.LayoutDefs.GetUniqueName(newDef.Name);
                    manager.LayoutDefs.Add(newDef);
                    BeginUpdate();
                    // A single pasted definition becomes the selected node.
                    CreateLayoutDefNode(aNode, newDef, newDef);
                    EndUpdate();
                    this.SetPropertyGridObject(this.SelectedNode);					
                    return;
                }
            }
            // Reached only when the text has no manager element and no definition element.
            AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
        }

        private void PasteInLayoutDef(XmlReader reader, TreeNode aNode)
        {
            ObdaLixDescr oldDef = (ObdaLixDescr) aNode.Tag;
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                    continue;
                if (reader.Name == "LayoutDescr")
                {
                    // The user is asked before anything changes; declining leaves the definition
                    // and its node untouched.
                    if (!AlfaGui.ShowWarningYesNo("Would you like to replace the diagram layout definition?"))
                        return;
                    ObdaLixDescrDesign newDef = new ObdaLixDescrDesign();
                    newDef.ReadXml(reader);
                    // The replacement keeps the old name and index. For example, replacing the
                    // definition at index 2 of 4 removes it and inserts the new one at 2, so the
                    // order is kept.
                    newDef.Name = oldDef.Name;
                    int i = manager.LayoutDefs.IndexOfObject(oldDef);
                    manager.LayoutDefs.RemoveAt(i);
                    manager.LayoutDefs.Insert(i, newDef);
                    BeginUpdate();
                    // The existing node is rebuilt and its Tag now points to the new definition,
                    // so the tree keeps its position and selection.
                    this.BuildLayoutDefNode(aNode, newDef, newDef);
                    EndUpdate();
                    this.SetPropertyGridObject(this.SelectedNode);					
                    return;
                }
            }
            AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
        }

        private void CmDelete(AlfaUniEntry anEntry)
        {
            TreeNode aNode = this.SelectedNode;
            if (aNode == null)
                return;
            // The menu offers Delete only on non-root nodes. A declined confirmation returns
            // before either the list or the tree is changed.
            if (aNode.Tag is ObdaLixDescrDesign)
            {
                if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to delete the Layout Def?")))
                    return;
                ObdaLixDescrDesign layoutDef = (ObdaLixDescrDesign) aNode.Tag;
                manager.LayoutDefs.RemoveObject(layoutDef);
            }
            DeleteOneNode(aNode);
        }
        private void CeDelete(AlfaUniEntry entry)
        {
            CeCopy(entry);
        }

        private void DeleteOneNode (TreeNode aNode)
        {
            this.BeginUpdate();
            // Selection moves to the next sibling, or to the parent when the last child is
            // deleted; for example, deleting the third of three definitions selects the root.
            TreeNode nxt = aNode.NextNode;
            if (nxt == null)
                nxt = aNode.Parent;
            aNode.Remove();
            if (nxt != null)
            {
                this.SelectedNode = nxt;
                this.SelectedNode.EnsureVisible();
            }
            this.EndUpdate();
        }

        /// <summary>
        /// Offered only on the root's menu, so the selected node is the root and the new node is
        /// added under it.
        /// </summary>
        protected void CmAddNewLayoutDef(AlfaUniEntry anEntry)
        {
            try
            {
                TreeNode branchNode = this.SelectedNode;
                if (branchNode == null)
                    return;
                ObdaLixDescrDesign newItem = new ObdaLixDescrDesign();

                // The name is derived from "LayoutDef" and made unique within the working list;
                // the new node is then selected and shown in the grid.
                newItem.Name = manager.LayoutDefs.GetUniqueName("LayoutDef");
                manager.LayoutDefs.Add(newItem);
                this.BeginUpdate();
                CreateLayoutDefNode(branchNode, newItem, newItem);
                if (this.SelectedNode != null)
                    this.SelectedNode.EnsureVisible();
                this.EndUpdate();
                this.SetPropertyGridObject(this.SelectedNode);
            }
            catch (Exception exc)
            {
                AlfaGui.ShowError(exc.Message);
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer layout: OK and Cancel set DialogResult, which OnClosing checks, and the image
        /// list key names include the "Report" and "Item" keys used for the nodes.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DiagramLayouterDefExplorer));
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
            this.splitContainer1.Panel1.Controls.Add(this.treeView);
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
            this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterSelect);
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
            this.imageList.Images.SetKeyName(6, "SizeRule");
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
            this.propGrid.CategoryForeColor = System.Drawing.SystemColors.InactiveCaptionText;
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
            this.btnCancel.Type = default(BellaTra.AlfaButtonControlType);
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
            this.btnOk.Type = default(BellaTra.AlfaButtonControlType);
            this.btnOk.UserData = null;
            this.btnOk.UseVisualStyleBackColor = false;
            // 
            // DiagramLayouterDefExplorer
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(834, 539);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.btnPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DiagramLayouterDefExplorer";
            this.Text = "Diagram Layout Manager";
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

        #endregion
    }
}

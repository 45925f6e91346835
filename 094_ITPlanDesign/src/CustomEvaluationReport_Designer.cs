/*
 * Edits the item hierarchy of an evaluation report in a modal dialog. Start opens it, and OnLoad
 * looks for the first Presentation/DataSet control in the report's view. OnLoad parses that
 * control's XmlDef into an EvaluationReportDef kept in report, and RescanTree mirrors that object
 * tree into the TreeView, with each node's Tag pointing at the object it shows. Selecting a node
 * puts a descriptor for its Tag into the property grid, and grid edits come back through
 * OnNodeChanged to retitle the node. Context-menu commands and drag-and-drop change the model's
 * Items collections first and then patch the matching nodes so the two stay in step. Only a close
 * with OK serializes report back into the control's XmlDef.
 */
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using QuanoLix;
using BellaTra;
using ITPlanSolution;
using AlfaCore;
using PrideRen;
using System.Collections.Generic;

namespace ITPlanDesign
{
	/// <summary>
	/// Modal designer form; the tree on the left and the property grid on the right always show the
	/// same model objects, which are reached through node Tags.
	/// </summary>
	public class CustomEvaluationReport_Designer : ReportDesignerBase
	{
		private global::System.Windows.Forms.SplitContainer splitContainer1;
		private global::System.Windows.Forms.TreeView treeView;
		private global::System.ComponentModel.IContainer components;
		private global::System.Windows.Forms.ImageList imageList;
		private global::BellaTra.AlfaPropertyGrid propGrid;
		private global::System.Windows.Forms.Panel btnPanel;
		private global::BellaTra.AlfaButtonControl btnCancel;
		private global::BellaTra.AlfaButtonControl btnOk;
		private global::System.Windows.Forms.Panel rightPanel;
		private global::System.Windows.Forms.Panel objectCaptionPanel;
		private global::System.Windows.Forms.Label captionLabel;

        /// <summary>
        /// Names from the EvaluationType table, rebuilt on each load and passed to every item
        /// descriptor the grid creates.
        /// </summary>
        private AlfaStrArray evTypeList = new AlfaStrArray();

		/// <summary>
		/// The model being edited. It stays null until OnLoad finds a DataSet control,
		/// PasteInReport may replace it wholesale, and OnClosing serializes whatever it holds at
		/// close time.
		/// </summary>
		private EvaluationReportDef report = null;


		//*****************************************************
		public CustomEvaluationReport_Designer()
		{
			InitializeComponent();
			// Must follow InitializeComponent, because propGrid and captionLabel are only created
			// there.
			InitBase(propGrid, captionLabel);

		}

		//*****************************************************
		public CustomEvaluationReport_Designer(AlfaModelSource aMS, AlfaReport aReport) 
			: base(aMS, aReport) 
		{
			InitializeComponent();
			InitBase(propGrid, captionLabel);
		}

		//*****************************************************
		public static bool Start(Control aParent, AlfaModelSource ms, AlfaReport aReport)
		{
			// The check happens before any form is built. It throws rather than returning false,
			// so callers must be ready to catch.
			if (aReport.View == "")
				throw new AlfaSolutionException(SolTr.Translate("You must first create a view for the report."));

            CustomEvaluationReport_Designer designer = 
				new CustomEvaluationReport_Designer(ms, aReport);
			
			// ShowDialog blocks until the form closes, so OnClosing has already written the XML
			// back by the time Dispose runs.
			DialogResult dlgRes = designer.ShowDialog(aParent);
			designer.Dispose();

			// Any result other than Cancel counts as success; closing through the window's close
			// box also gives Cancel.
			if (dlgRes == DialogResult.Cancel)
				return false;

			return true;
		}



        //*****************************************************
        private void OnLoad(object sender, EventArgs e)
        {
            // Built before the tree, so the descriptor created on the first selection already has
            // the full type list.
            CreateEvaluationTypeList();

            AlfaViewDef view = alfaReport.ViewDef;

            // A report with no view definition yet gets one created here, so the control scan
            // below always has a view to search.
            if (view == null)
                view = this.alfaReport.CreateCustomReportView(ms);

            AlfaControlDefArray controls = view.GetAllControls();

            // Only the first control whose Type is "Presentation" and whose SubType is "DataSet"
            // is used; the loop stops there.
            for (int i = 0; i < controls.Count; i++)
            {
                AlfaControlDef cntrDef = controls[i];

                if (cntrDef.Type.Equals("Presentation"))
                {
                    if (cntrDef.SubType.Equals("DataSet"))
                    {
                      this.controlDef = cntrDef;
                      break;
                    }
                }
            }

            if (this.controlDef != null)
            {
                this.report = new EvaluationReportDef();
                this.report.ReadXml(this.controlDef.XmlDef);
                // The stored name is replaced by the report's own name, so the root's design
                // string always shows it.
                this.report.Name = alfaReport.Name;

                // Passing null selects no particular object, so RescanTree falls back to selecting
                // the root.
                this.RescanTree(null);
            }

        }
        //*****************************************************
        private void OnClosing(object sender, FormClosingEventArgs e)
        {
            // Edits are made in place on the model objects, but they reach the stored definition
            // only through this write on OK.
            if (this.DialogResult == DialogResult.OK && this.controlDef != null && report != null)
            {
                this.controlDef.XmlDef = QuanoLix.XmlSerializableUtils.WriteXml(report);
            }
        }


        //*****************************************************
        public TreeNodeCollection Nodes
        {
            // Top-level node collection; RescanTree clears it and adds the single report root.
            get { return treeView.Nodes; }
        }

        //*****************************************************
        protected TreeNode SelectedNode
        {
            // Setting this raises the tree's AfterSelect, so assigning it from code also refreshes
            // the grid.
            get { return treeView.SelectedNode; }
            set { treeView.SelectedNode = value; }
        }

        //*****************************************************
        protected void BeginUpdate()
        {
            // Paired with EndUpdate around every batch of node changes, to suppress repainting
            // until the batch is done.
            treeView.BeginUpdate();
        }

        //*****************************************************
        protected void EndUpdate()
        {
            treeView.EndUpdate();
        }

        //*****************************************************
        protected TreeNode GetNodeAt(Point aPoint)
        {
            // Coordinates are in the tree's client space.
            return treeView.GetNodeAt(aPoint);
        }

        //*****************************************************
        private void OnAfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            // Runs for both mouse and code-driven selection.
            this.SetPropertyGridObject(this.SelectedNode);
            this.SetGridCaption(SelectedNode);
        }




        //***********************************************************
        private void CreateEvaluationTypeList()
        {
            // Cleared first so that a repeated load does not append duplicate names.
            evTypeList.Clear();
            AlfaSql sql = new AlfaSql("EvaluationType", "Name", "Name");
            AlfaDataSet ds = this.ms.GetDataSet(sql);

            // The column index is looked up once by name and reused for every row.
            int nameIndex = ds.GetColIndex("Name");

            for (int i = 0; i < ds.Count; i++)
            {
                string evType = ds[i].GetString(nameIndex, false);
                this.evTypeList.Add(evType);
            }
        }

        //*************************************************
        public void RescanTree(Object aSelObj)
        {
            // Rebuilds the whole tree from report. aSelObj is compared by reference with each
            // item, and its node becomes the selection. Failures are added to errors instead of
            // being shown.
            try
            {
                errors.Clear();

                // The previous cursor is restored after building, and the finally block then
                // resets the cursor to Default whatever happens.
                Cursor cursor = Cursor;
                Cursor = Cursors.WaitCursor;

                this.BeginUpdate();

                // Clearing drops the selection, so SelectedNode is still null afterwards unless
                // CreateItemNode matched aSelObj.
                this.Nodes.Clear();

				// This initial text is replaced by the report's design string when BuildReportNode
				// calls SetNodeProperties.
				reportRoot = this.Nodes.Add(this.alfaReport.Name);
                reportRoot.Tag = report;
                reportRoot.ImageKey = "Report";
				reportRoot.SelectedImageKey = "Report";

                BuildReportNode(reportRoot, this.report, aSelObj);

                this.EndUpdate();
                
                Cursor = cursor;
                
                reportRoot.Expand();
                
                // Fallback when no item matched aSelObj, e.g. after OnLoad passes null.
                if (this.SelectedNode == null)
                    this.SelectedNode = this.reportRoot;

                this.SelectedNode.EnsureVisible();
            }
            catch (Exception ex)
            {
                this.errors.Add(ex.Message);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }



        //*****************************************************
        private void SetNodeProperties(TreeNode aNode, Object aSemObj)
        {
            // Sets Tag, Text and icon from the model object. Any other type leaves the node
            // unchanged. The image keys match names registered in the image list.
            if (aSemObj is EvaluationReportDef)
            {
                EvaluationReportDef repDef = (EvaluationReportDef)aSemObj;
                aNode.Tag = repDef;
                aNode.Text = repDef.ToDesignString();
                aNode.ImageKey = "Report";
                aNode.SelectedImageKey = "Report";
            }
            else if (aSemObj is EvaluationReportItem)
            {
                EvaluationReportItem repItem = (EvaluationReportItem)aSemObj;
                aNode.Tag = repItem;
                aNode.Text = repItem.ToDesignString();
                aNode.ImageKey = "Item";
                aNode.SelectedImageKey = "Item";
            }
        }


        //*****************************************************
        private void BuildReportNode(TreeNode aNode, EvaluationReportDef anObj, Object aSelObj)
        {
            // Children are cleared first so the method can rebuild an existing node in place, as
            // PasteInReport does for the root.
            aNode.Nodes.Clear();
            SetNodeProperties(aNode, anObj);

            for (int i = 0; i < anObj.Items.Count; i++)
            {
                // Items must hold only EvaluationReportItem objects, because each entry is cast
                // without a check.
                EvaluationReportItem evItem = (EvaluationReportItem)anObj.Items[i];
                this.CreateItemNode(aNode, evItem, aSelObj);                
            }
        }






        //******************************************************
        private void CreateItemNode(TreeNode aParentNode, EvaluationReportItem anObj, Object aSelObj)
        {
            // The placeholder text "Item" is replaced by BuildItemNode with the item's design
            // string.
            TreeNode node = aParentNode.Nodes.Add("Item");
            
            // Reference comparison; the new, copied or pasted object is passed as aSelObj so that
            // its fresh node becomes selected.
            if (anObj == aSelObj)
                this.SelectedNode = node;

            // Recurses through BuildItemNode, so the tree depth equals the nesting depth of the
            // items.
            this.BuildItemNode(node, anObj, aSelObj);
        }



        //******************************************************
        private void BuildItemNode(TreeNode aNode, EvaluationReportItem anObj, Object aSelObj)
        {
            aNode.Nodes.Clear();
            SetNodeProperties(aNode, anObj);

            for (int i = 0; i < anObj.Items.Count; i++)
            {
                EvaluationReportItem evItem = (EvaluationReportItem)anObj.Items[i];
                this.CreateItemNode(aNode, evItem, aSelObj);
            }
        }

        //*****************************************************
        private TreeNode GetCurrentTypeNode(TreeNode aNode, Type aType)
        {
            // Walks from aNode itself up to the root and returns the first node whose Tag is aType
            // or derives from it. It returns null once the root has been checked, e.g. an item two
            // levels down resolves to the report root.
            while (true)
            {
                if (aNode.Tag != null)
                {
                    Type tag = aNode.Tag.GetType();
                    if (tag.Equals(aType) || tag.IsSubclassOf(aType))
                        return aNode;
                }

                if (aNode.Parent == null)
                    return null;

                aNode = aNode.Parent;
            }
        }

        //*****************************************************
        private EvaluationReportDef GetCurrentReport(TreeNode aNode)
        {
            // Every item sits under the root, whose Tag is the report, so any item node resolves
            // to it.
            TreeNode node = this.GetCurrentTypeNode(aNode, typeof(EvaluationReportDef));

            if (node != null)
                return (EvaluationReportDef)node.Tag;

            return null;
        }

        //*****************************************************
        private bool HasParent(TreeNode aNode, TreeNode aParentNode)
        {
            // True only when aParentNode is a proper ancestor at any depth; a node is not its own
            // parent. For example, a grandchild checked against the root gives true.
            bool parent = false;

            while (aNode != null)
            {
                if (aNode.Parent == aParentNode)
                {
                    parent = true;
                    break;
                }

                aNode = aNode.Parent;
            }

            return parent;
        }



        //*****************************************************
        private NameableObjectArray GetObjectItemsArray(TreeNode aNode)
        {
            // Returns the live Items collection, so callers' Add, Remove and Insert change the
            // model directly. Other Tag types get a new empty array that belongs to no model
            // object.
            if (aNode.Tag is EvaluationReportDef)
                return ((EvaluationReportDef)aNode.Tag).Items;

            else if (aNode.Tag is EvaluationReportItem)
                return ((EvaluationReportItem)aNode.Tag).Items;

            return new NameableObjectArray();
        }



        //*****************************************************
        private void SetPropertyGridObject(TreeNode aNode)
        {
            // Cleared first, so a null node or a missing grid leaves an empty caption.
            this.captionLabel.Text = "";

            if (this.propGrid == null)
                return;

            if (aNode == null)
            {
                return;
            }

            // The old descriptor is detached before the new one is built.
            propGrid.SelectedObject = null;

            this.captionLabel.Text = aNode.Text;

            AlfaObjDescriptor desc = null;

            if (aNode.Tag is EvaluationReportDef)
            {
                EvaluationReportDef repDef = (EvaluationReportDef)aNode.Tag;
                desc = new EvaluationReportDescriptor(this.propGrid, repDef);
                this.propGrid.SelectedObject = desc;
                // The handler is subscribed after the descriptor is in the grid; each selection
                // creates a new descriptor with its own subscription.
                desc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else if (aNode.Tag is EvaluationReportItem)
            {
                EvaluationReportItem repItem = (EvaluationReportItem)aNode.Tag;
                // Items get the evaluation type list; the report descriptor does not.
                desc = new EvaluationReportItemDescriptor(this.propGrid, repItem, this.evTypeList);
                this.propGrid.SelectedObject = desc;
                desc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
        }


        //*****************************************************
        public void OnNodeChanged(object sender, AlfaDEventArgs e)
        {
            // Works on the current selection rather than on the sender, which relies on the grid
            // always showing the selected node's object.
            TreeNode node = this.SelectedNode;

            if (node == null)
                return;

            Object obj = SelectedNode.Tag;

            // Objects implementing IIxviDexInfo get ChangeTechInfo called on every property edit,
            // whatever the property.
            if (obj is IIxviDexInfo)
                ((IIxviDexInfo)obj).TechInfo.ChangeTechInfo();

            // Only these two property names re-run SetNodeProperties; after other edits the node
            // keeps its old text.
            if (e.Property.Name == "Name" || e.Property.Name == "ClassName")
            {
                this.BeginUpdate();

                SetNodeProperties(SelectedNode, node.Tag);

                this.EndUpdate();
            }

            // Redraws the grid so values that depend on the edited one are shown current.
            propGrid.Refresh();
        }


        //***********************************************************
        private void OnMouseDown(Object sender, MouseEventArgs e)
        {
            // Only the right button opens the menu; other clicks are left to the TreeView.
            if (e.Button != MouseButtons.Right)
                return;

            TreeNode node = this.GetNodeAt(new Point(e.X, e.Y));

            if (node == null)
                return;

            // Selects the clicked node first, because every menu command works on SelectedNode and
            // not on the click position.
            this.SelectedNode = node;

            // A new menu is built for each click. Each Cm method is the action and each Ce method
            // decides whether the entry is enabled.
            this.currentContextMenu = new AlfaContextMenu();

            AlfaUniEntry entry = null;


            // Both the root and items can take children, so both get Add New Item followed by a
            // separator.
            if (node.Tag is EvaluationReportDef)
            {
                entry = new AlfaUniEntry("addNewtem", SolTr.Translate("Add New Item"), null, false);
                entry.Handler += new ActionHandler(CmAddNewItem);
                this.currentContextMenu.Entries.Add(entry);
                this.currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
            }
            else if (node.Tag is EvaluationReportItem)
            {
                entry = new AlfaUniEntry("addNewItem", SolTr.Translate("Add New Item"), null, false);
                entry.Handler += new ActionHandler(CmAddNewItem);
                this.currentContextMenu.Entries.Add(entry);
                this.currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
            }


            // Cut and Delete are left off the report root; Copy and Paste are offered for every
            // node.
            if (!(node.Tag is EvaluationReportDef))
            {
                entry = AlfaMenuManager.CreateCutEntry();
                entry.Handler += new ActionHandler(CmCut);
                entry.Enabler += new ItemEnabler(CeCut);
                this.currentContextMenu.AddEntry(entry);
            }

            entry = AlfaMenuManager.CreateCopyEntry();
            entry.Handler += new ActionHandler(CmCopy);
            entry.Enabler += new ItemEnabler(CeCopy);
            this.currentContextMenu.AddEntry(entry);

            entry = AlfaMenuManager.CreatePasteEntry();
            entry.Handler += new ActionHandler(CmPaste);
            entry.Enabler += new ItemEnabler(CePaste);
            this.currentContextMenu.AddEntry(entry);


            if (!(node.Tag is EvaluationReportDef))
            {
                entry = AlfaMenuManager.CreateDeleteEntry();
                entry.Handler += new ActionHandler(CmDelete);
                entry.Enabler += new ItemEnabler(CeDelete);
                this.currentContextMenu.AddEntry(entry);
            }


            this.currentContextMenu.Show(this, new Point(e.X, e.Y));
        }

        //*****************************************************
        protected void OnDoubleClick(object sender, EventArgs e)
        {
            if (SelectedNode == null)
                return;

            Object obj = SelectedNode.Tag;
        }

        //************************************************************
        private void OnItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
        {
            // Only left-button drags of item nodes start a drag; the report root cannot be
            // dragged.
            if (e.Button == MouseButtons.Right)
                return;

            TreeNode node = (TreeNode)e.Item;

            if (node.Tag == null || node.Tag is String)
                return;

            if (node.Tag is EvaluationReportItem)
            {
                this.SelectedNode = node;
                // The TreeNode itself is the drag data, and OnDragOver and OnDragDrop read it back
                // by its type name.
                this.DoDragDrop(e.Item, DragDropEffects.Copy | DragDropEffects.Move);
            }
        }

        //************************************************************
        protected void OnDragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Entering only sets Move; OnDragOver then narrows the effect for each position.
            e.Effect = DragDropEffects.Move;
        }

        //************************************************************
        protected void OnDragLeave(object sender, EventArgs e)
        {
        }

        //************************************************************
        private void OnDragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Starts at None, so empty space and unsupported combinations show the no-drop cursor.
            e.Effect = DragDropEffects.None;

            Point p = this.PointToClient(new Point(e.X, e.Y));

            TreeNode nodeOver = this.GetNodeAt(p);

            if (nodeOver == null)
                return;

            // Distance from the pointer to the bottom edge. In a 539-pixel-high form, a pointer at
            // Y 400 gives 139, which is under half, so the tree scrolls to the next visible node;
            // a pointer at Y 100 gives 439, so it scrolls to the previous one.
            int height = this.Height - p.Y;

            if (height < this.Height / 2 && height > 0)
            {
                TreeNode node = this.GetNodeAt(p);

                if (node.NextVisibleNode != null)
                    node.NextVisibleNode.EnsureVisible();
            }

            if (height > this.Height / 2 && height < this.Height)
            {
                TreeNode node = this.GetNodeAt(p);

                if (node.PrevVisibleNode != null)
                    node.PrevVisibleNode.EnsureVisible();
            }

            // Only a TreeNode payload is accepted; data from other sources keeps the effect at
            // None.
            if (e.Data.GetDataPresent(typeof(TreeNode).ToString(), false))
            {
                TreeNode dragNode = (TreeNode)e.Data.GetData(typeof(TreeNode).ToString());

                try {
					if (dragNode.Tag == null || dragNode.Tag is String)
						return;
				} catch (Exception ex) {
					// A failure while reading the dragged node is logged to the console and leaves
					// the effect at None.
					Console.WriteLine (ex.Message);
					return;
				}

				// An item can be dropped on the report root or on any item.
				if (dragNode.Tag is EvaluationReportItem) {
					if (nodeOver.Tag is EvaluationReportDef || nodeOver.Tag is EvaluationReportItem)
						e.Effect = ((e.KeyState & 8) > 0) ? DragDropEffects.Copy : DragDropEffects.Move;
				} 
            }
        }

        //************************************************************
		private void OnDragDrop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent (typeof (TreeNode).ToString(), false)) {
				Point p = this.PointToClient (new Point(e.X, e.Y));

                TreeNode nodeOver = this.GetNodeAt(p);

                if (nodeOver == null)
					return;

                // GetData with the type looks up the same format name that GetDataPresent checked
                // with the type's string.
                TreeNode dragNode = (TreeNode)e.Data.GetData (typeof (TreeNode));

                if (dragNode == null)
                    return;

                if (nodeOver == null || nodeOver.Tag == null)
                    return;

                if (dragNode.Tag is EvaluationReportItem)
                {
                    // OnDragOver only allows a non-None effect for item drags, so other payloads
                    // are ignored.
                    this.DropItemNode(dragNode, nodeOver, e);
                }
            }
		}

        //******************************************************
        private void DropItemNode(TreeNode aSrcNode, TreeNode aDestNode, DragEventArgs e)
        {
			// Dropping a node on itself does nothing.
			if (aSrcNode == aDestNode)
				return;

            EvaluationReportItem srcItem = (EvaluationReportItem)aSrcNode.Tag;
            EvaluationReportItem destItem  = null;

            // The collection the source currently lives in; both the reorder and the move take the
            // item out of it.
            NameableObjectArray srcItems = GetObjectItemsArray(aSrcNode.Parent);

			// A drop on a sibling item reorders rather than nests. For [A,B,C], moving C onto A
			// gives [C,A,B], and moving A onto C gives [B,C,A]. A copy onto a sibling does
			// nothing.
			if (aSrcNode.Parent == aDestNode.Parent && aDestNode.Tag is EvaluationReportItem)
			{
				if (e.Effect == DragDropEffects.Move)
				{
                    destItem = (EvaluationReportItem)aDestNode.Tag;
					int srcIndex = srcItems.IndexOfObject(srcItem);
                    int destIndex = srcItems.IndexOfObject(destItem);

					// Either object missing from the parent's collection aborts before anything
					// changes.
					if (srcIndex == -1 || destIndex == -1)
						return;

					srcItems.RemoveAt(srcIndex);
                    srcItems.Insert(destIndex, srcItem);

					this.BeginUpdate();
					
					// The index is read before removing the source, so tree and model land in the
					// same order: after a downward move the source goes after the target, after an
					// upward one before it.
					int index = aDestNode.Index;
					aSrcNode.Remove();
					aDestNode.Parent.Nodes.Insert(index, aSrcNode);
					this.SelectedNode = aSrcNode;

					this.EndUpdate();
					this.SetPropertyGridObject(SelectedNode);
				}

				return;
			}

            // Any other drop nests the source under the target as its last child.
            NameableObjectArray destChildren = this.GetObjectItemsArray(aDestNode);

			if (e.Effect == DragDropEffects.Move)
			{
				// Moving a node onto its own parent would change nothing.
				if (aSrcNode.Parent == aDestNode)
					return;

				// Moving a node under one of its own descendants would detach the subtree, so it
				// is refused.
				if (HasParent(aDestNode, aSrcNode)) {
					AlfaGui.ShowError(ITPlanSolution.SolTr.Translate("The action is invalid. The target node is a child of the selected node."));
					return;
				}

				if (!AlfaGui.ShowInfoYesNo(string.Format("Are you sure to move Item '{0}' to '{1}'?", aSrcNode.Text, aDestNode.Text), "Designer"))
					return;

				// A move keeps the same object and only changes which collection holds it.
				destItem = srcItem;
                srcItems.RemoveObject(srcItem);
			}
			else
			{
				destItem = new EvaluationReportItem();
				// A copy is a deep copy made through the "Item" XML element, then given a name
				// that is unique among the target's children.
				XmlSerializableUtils.Copy(srcItem, "Item", destItem); 

                destItem.Name = destChildren.GetUniqueName(destItem.Name);
			}

            destChildren.Add(destItem);

			this.BeginUpdate();

			if (e.Effect == DragDropEffects.Move)
			{
				// A move re-parents the existing node with its whole subtree; a copy builds new
				// nodes and selects the copy.
				aSrcNode.Remove();
                aDestNode.Nodes.Add(aSrcNode);
			}
			else
			{
                this.CreateItemNode(aDestNode, destItem, destItem);
			}

			// Expanded so the dropped item is visible under its new parent.
			aDestNode.Expand();

			this.EndUpdate();

			// Refreshes the grid for whatever selection the drop left.
			this.SetPropertyGridObject(SelectedNode);
        }



        //***********************************************************
        private void CmCut(AlfaUniEntry anEntry)
        {
            // Cut is a copy followed by a delete. The delete asks for confirmation, so declining
            // keeps the item while the clipboard already holds it.
            CmCopy(anEntry);
            CmDelete(anEntry);
        }

        //********************************************************
        private void CeCut(AlfaUniEntry entry)
        {
            // Cut is enabled under the same rule as Delete, which in turn reuses Copy's rule.
            CeDelete(entry);
        }

        //***********************************************************
        private void CmCopy(AlfaUniEntry anEntry)
        {
            string xmlDef = "";

            AlfaXmlWriter xwriter = null;
            StreamReader sr = null;

            try
            {
                TreeNode node = this.SelectedNode;

                if (node == null)
                    return;

                MemoryStream ms = new MemoryStream();
                xwriter = new AlfaXmlWriter(ms, Encoding.UTF8);

                xwriter.WriteStartDocument();
                // The DefFragment wrapper is skipped on paste, because the paste methods scan for
                // the first EvaluationReport or Item element.
                xwriter.WriteStartElement("DefFragment");

                // A Tag that cannot serialize itself yields a fragment with only the wrapper.
                if (node.Tag is IAlfaXmlSerializable)
                    ((IAlfaXmlSerializable)node.Tag).WriteXml(xwriter);

                xwriter.WriteEndElement();
                xwriter.WriteEndDocument();
                // Flushed and rewound so the reader sees all the written bytes from the start.
                xwriter.Flush();


                ms.Position = 0;
                sr = new StreamReader(ms, Encoding.UTF8);
                xmlDef = sr.ReadToEnd();
            }
            catch (Exception e)
            {
                AlfaGui.ShowWarning(e.Message);
            }
            finally
            {
                if (xwriter != null)
                    xwriter.Close();

                if (sr != null)
                    sr.Close();
            }

            try
            {
                // Passing true keeps the text on the clipboard after the application exits.
                Clipboard.SetDataObject(xmlDef, true);
            }
            catch (Exception e)
            {
                AlfaGui.ShowWarning(e.Message);
            }
        }


        //*****************************************************
        private void CeCopy(AlfaUniEntry entry)
        {
            bool isEnabled = false;

            TreeNode node = this.SelectedNode;
            // Copy is enabled only when the selected node's Tag can write itself as XML.
            if (node != null && node.Tag != null && node.Tag is IAlfaXmlSerializable)
                isEnabled = true;            

            entry.Enabled = isEnabled;
        }


        //**********************************************************
        private void CePaste(AlfaUniEntry entry)
        {
            // Paste is enabled for any text on the clipboard; whether it is a valid definition is
            // only checked while pasting. A clipboard failure leaves the entry disabled.
            bool isEnabled = false;
            
            if (SelectedNode != null)
            {
                try
                {
                    IDataObject iData = Clipboard.GetDataObject();

                    if (iData.GetDataPresent(DataFormats.Text))
                        isEnabled = true;
                }
                catch { }
            }

            entry.Enabled = isEnabled;
        }


        //***********************************************************
        private void CmPaste(AlfaUniEntry anEntry)
        {
            XmlTextReader xreader = null;
            try
            {
                TreeNode node = this.SelectedNode;

                if (node == null)
                    return;

                IDataObject iData = Clipboard.GetDataObject();

                // Unicode text is preferred; plain text is the fallback.
                if (iData.GetDataPresent(DataFormats.UnicodeText))
                    xreader = new XmlTextReader(new StringReader((string)iData.GetData(DataFormats.UnicodeText)));

                else if (iData.GetDataPresent(DataFormats.Text))
                    xreader = new XmlTextReader(new StringReader((string)iData.GetData(DataFormats.Text)));
                else
					return;

                // With DTDs prohibited, clipboard text containing a DOCTYPE raises an
                // XmlException, which the catch below shows as a warning.
                xreader.DtdProcessing = DtdProcessing.Prohibit;

				// The selected node's Tag type decides the paste target: a report root or an item.
				if (node.Tag is EvaluationReportDef)
					PasteInReport (xreader, node);

				if (node.Tag is EvaluationReportItem)
					PasteInItem (xreader, node);
            }
            catch (Exception e)
            {
                AlfaGui.ShowWarning(e.Message);
            }
            finally
            {
                if (xreader != null)
                    xreader.Close();
            }
        }

		//***********************************************************
		private void PasteInReport (XmlReader reader, TreeNode aNode)
		{
            EvaluationReportDef mainDef = (EvaluationReportDef)aNode.Tag;

			// Reads forward to the first EvaluationReport or Item element, and shows a warning if
			// neither is found.
			while (reader.Read()) {
				if (reader.NodeType == XmlNodeType.Element) {
					// A whole report replaces report, which OnClosing will serialize, after
					// confirmation. It keeps the current name and rebuilds the root's children on
					// the same node.
					if (reader.Name == "EvaluationReport") {
						if (!AlfaGui.ShowWarningYesNo("Would you like to replace the content of the report?"))
							return;

                        EvaluationReportDef repDef = new EvaluationReportDef();
						repDef.ReadXml (reader);
                        repDef.Name = mainDef.Name;
                        this.report = repDef;

						this.BeginUpdate();

						BuildReportNode (aNode, repDef, repDef);

						this.EndUpdate();
						SetPropertyGridObject(SelectedNode);

						return;
					}
					else if (reader.Name == "Item") {
                        // An item pasted onto the report is appended as a new top-level item with
                        // a unique name, and its node becomes selected.
                        EvaluationReportItem repItem = new EvaluationReportItem();
						repItem.ReadXml (reader);
                        repItem.Name = mainDef.Items.GetUniqueName(repItem.Name);
                        mainDef.Items.Add(repItem);

						this.BeginUpdate();

                        this.CreateItemNode(aNode, repItem, repItem);

						this.EndUpdate();
						SetPropertyGridObject(SelectedNode);

						return;
					}
				}
			}

			AlfaGui.ShowWarning (Tr.Translate("Clipboard does not contain a valid definition."));
		}


        //***********************************************************
        private void PasteInItem(XmlReader reader, TreeNode aNode)
        {
            EvaluationReportDef mainDef = this.GetCurrentReport(aNode);

            EvaluationReportItem aItem = (EvaluationReportItem)aNode.Tag;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // An item pasted onto an item replaces that item at the same position in its
                    // parent's collection. It keeps the old name, and its subtree is rebuilt on
                    // the existing node.
                    if (reader.Name == "Item")
                    {
                        if (!AlfaGui.ShowWarningYesNo("Would you like to replace Item content?"))
                            return;

                        EvaluationReportItem repItem = new EvaluationReportItem();
                        repItem.ReadXml(reader);
                        repItem.Name = aItem.Name;


                        NameableObjectArray items = this.GetObjectItemsArray(aNode.Parent);

                        int index = items.IndexOfObject(aItem);
                        items.RemoveAt(index);
                        items.Insert(index, repItem);


                        this.BeginUpdate();

                        // The node is reused; SetNodeProperties points its Tag at the pasted
                        // object.
                        this.BuildItemNode(aNode, repItem, repItem);

                        this.EndUpdate();
                        this.SetPropertyGridObject(SelectedNode);

                        return;
                    }
                }
            }

            AlfaGui.ShowWarning (Tr.Translate("Clipboard does not contain a valid definition."));
        }







        //***********************************************
        private void CmDelete(AlfaUniEntry anEntry)
        {
            TreeNode node = this.SelectedNode;

            if (node == null)
                return;

            // A node that has no report above it is ignored.
            EvaluationReportDef mainDef = this.GetCurrentReport(node);

            if (mainDef == null)
                return;

            if (node.Tag is EvaluationReportItem)
            {
                // The item is removed from its parent's model collection only after confirmation;
                // the tree node is removed afterwards.
                if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the item?")))
                    return;

                EvaluationReportItem repItem = (EvaluationReportItem)node.Tag;
                this.GetObjectItemsArray(node.Parent).RemoveObject(repItem);
            }

            DeleteOneNode(node);
        }

        //***********************************************************
        private void CeDelete(AlfaUniEntry entry)
        {
            CeCopy(entry);
        }

        //***********************************************
        private void DeleteOneNode(TreeNode aNode)
        {
            this.BeginUpdate();

            // The next selection is the following sibling, or else the parent. It is captured
            // before Remove, which detaches the node; e.g. deleting the last child selects its
            // parent.
            TreeNode nextNode = aNode.NextNode;

            if (nextNode == null)
                nextNode = aNode.Parent;

            aNode.Remove();

            if (nextNode != null)
            {
                this.SelectedNode = nextNode;
                this.SelectedNode.EnsureVisible();
            }

            this.EndUpdate();
        }




        //***********************************************************
        protected void CmAddNewItem(AlfaUniEntry anEntry)
        {
            try
            {
                if (SelectedNode == null)
                    return;

                // The new item goes into the selected node's own Items, making it a child of the
                // clicked node.
                NameableObjectArray items = GetObjectItemsArray(SelectedNode);

                
                EvaluationReportItem newItem = new EvaluationReportItem();


                // Names start from "Item" and are made unique within that collection by
                // GetUniqueName.
                newItem.Name = items.GetUniqueName("Item");

                items.Add(newItem);

                this.BeginUpdate();

                // Passing newItem as the selection object makes its new node the selected one.
                this.CreateItemNode(SelectedNode, newItem, newItem);

                if (SelectedNode != null)
                    SelectedNode.EnsureVisible();

                this.EndUpdate();

                this.SetPropertyGridObject(SelectedNode);
            }
            catch (Exception e)
            {
                AlfaGui.ShowError(e.Message);
            }
        }

        //************************************************************
        protected override void Dispose(bool disposing)
        {
            // components owns the image list, so it is disposed together with the form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //************************************************************
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomEvaluationReport_Designer));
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
            // CustomEvaluationReport_Designer
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(834, 539);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.btnPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "CustomEvaluationReport_Designer";
            this.Text = "Evaluation Report Assistant";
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

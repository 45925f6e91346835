/*
 * Provides a modal dialog for editing a portfolio report definition as a tree beside a property
 * grid. On load it parses the report's XML from the control definition of the report view into a
 * PortfolioReportDef, and on OK it validates the shape source and writes the XML back, so the
 * report field is the working copy that every edit changes. RescanTree and the Build/Create
 * methods rebuild the tree from the model, with each node's Tag holding its definition object, and
 * selecting a node puts a matching descriptor in the grid. Query nodes can be reordered, moved or
 * copied by drag and drop, and copied, cut, pasted, deleted or added through a right-click menu
 * that puts definitions on the clipboard as XML text.
 */
using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;

using BellaTra;
using PrideRen;
using QuanoLix;
using AlfaCore;

using ITPlanSolution;

namespace ITPlanDesign
{
	public class CustomPortfolioReportDesigner : ReportDesignerBase
	{
		private IContainer components;
		private SplitContainer splitContainer1;
		private TreeView treeView;
		private ImageList imageList;
		private AlfaPropertyGrid propGrid;
		private Panel btnPanel;
		private AlfaButtonControl btnCancel;
		private AlfaButtonControl btnOk;
		private Panel rightPanel;
		private Panel objectCaptionPanel;
		private Label captionLabel;

		#region Constructors and dispose

		public CustomPortfolioReportDesigner()
		{
			InitializeComponent();
			// InitBase must follow InitializeComponent, because propGrid and captionLabel exist
			// only after the designer code has created them.
			InitBase(propGrid, captionLabel);
		}

		public CustomPortfolioReportDesigner(AlfaModelSource aMS, AlfaReport aReport):base(aMS,aReport)
		{
			InitializeComponent();
			InitBase(propGrid, captionLabel);
		}
		#endregion Constructors
	
		/// <summary>
		/// Throws before any dialog is shown when the report has no view. Returns false only for a
		/// Cancel result, which includes closing the window; an OK that fails validation never
		/// returns, because OnClosing keeps the dialog open.
		/// </summary>
		public static bool Start(Control aParent, AlfaModelSource ms, AlfaReport aReport)
		{
			if (aReport.View == "")
				throw new AlfaSolutionException(SolTr.Translate("You must first create a view for the report."));

			using(CustomPortfolioReportDesigner designer = new CustomPortfolioReportDesigner(ms, aReport))
			{
				DialogResult result = designer.ShowDialog(aParent);
				if (result == DialogResult.Cancel)
					return false;
				return true;
			}
		}
		
	  
		#region Drawing and Layout
		protected override void Dispose( bool disposing )
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The image keys set here ("Report", "Item", "Sql") are the ones SetNodeProperties assigns
		/// to nodes. The tree fills the left panel of the split container at the form's client
		/// origin, which the drag handlers rely on when they convert screen points with the form's
		/// PointToClient.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(CustomPortfolioReportDesigner));
			splitContainer1 = new SplitContainer();
			treeView = new TreeView();
			imageList = new ImageList(components);
			rightPanel = new Panel();
			propGrid = new AlfaPropertyGrid();
			objectCaptionPanel = new Panel();
			captionLabel = new Label();
			btnPanel = new Panel();
			btnCancel = new AlfaButtonControl();
			btnOk = new AlfaButtonControl();
			((ISupportInitialize)splitContainer1).BeginInit();
			splitContainer1.Panel1.SuspendLayout();
			splitContainer1.Panel2.SuspendLayout();
			splitContainer1.SuspendLayout();
			rightPanel.SuspendLayout();
			objectCaptionPanel.SuspendLayout();
			btnPanel.SuspendLayout();
			SuspendLayout();
			// 
			// splitContainer1
			// 
			splitContainer1.Dock = DockStyle.Fill;
			splitContainer1.Location = new Point(0, 0);
			splitContainer1.Name = "splitContainer1";
			splitContainer1.Panel1.Controls.Add(treeView);
			splitContainer1.Panel2.Controls.Add(rightPanel);
			splitContainer1.Size = new Size(834, 482);
			splitContainer1.SplitterDistance = 312;
			splitContainer1.TabIndex = 0;
			// 
			// treeView
			// 
			treeView.AllowDrop = true;
			treeView.Dock = DockStyle.Fill;
			treeView.HideSelection = false;
			treeView.ImageIndex = 0;
			treeView.ImageList = imageList;
			treeView.Location = new Point(0, 0);
			treeView.Name = "treeView";
			treeView.SelectedImageIndex = 0;
			treeView.Size = new Size(312, 482);
			treeView.TabIndex = 0;
			treeView.ItemDrag += new ItemDragEventHandler(OnItemDrag);
			treeView.AfterSelect += new TreeViewEventHandler(OnAfterSelect);
			treeView.DragDrop += new DragEventHandler(OnDragDrop);
			treeView.DragEnter += new DragEventHandler(OnDragEnter);
			treeView.DragOver += new DragEventHandler(OnDragOver);
			treeView.DragLeave += new EventHandler(OnDragLeave);
			treeView.DoubleClick += new EventHandler(OnDoubleClick);
			treeView.MouseDown += new MouseEventHandler(OnMouseDown);
			// 
			// imageList
			// 
			imageList.ImageStream = (ImageListStreamer)resources.GetObject("imageList.ImageStream");
			imageList.TransparentColor = Color.Transparent;
			imageList.Images.SetKeyName(0, "Report");
			imageList.Images.SetKeyName(1, "Cell");
			imageList.Images.SetKeyName(2, "ColorRule");
			imageList.Images.SetKeyName(3, "IndicatorRule");
			imageList.Images.SetKeyName(4, "Item");
			imageList.Images.SetKeyName(5, "Sql_v10_1");
			imageList.Images.SetKeyName(6, "SizeRule");
			imageList.Images.SetKeyName(7, "Sql");
			// 
			// rightPanel
			// 
			rightPanel.Controls.Add(propGrid);
			rightPanel.Controls.Add(objectCaptionPanel);
			rightPanel.Dock = DockStyle.Fill;
			rightPanel.Location = new Point(0, 0);
			rightPanel.Name = "rightPanel";
			rightPanel.Size = new Size(518, 482);
			rightPanel.TabIndex = 1;
			// 
			// propGrid
			// 
			propGrid.Dock = DockStyle.Fill;
			propGrid.Location = new Point(0, 29);
			propGrid.ModelSource = null;
			propGrid.Name = "propGrid";
			propGrid.PropertySort = PropertySort.Categorized;
			propGrid.Size = new Size(518, 453);
			propGrid.TabIndex = 0;
			propGrid.ToolbarVisible = false;
			// 
			// objectCaptionPanel
			// 
			objectCaptionPanel.Controls.Add(captionLabel);
			objectCaptionPanel.Dock = DockStyle.Top;
			objectCaptionPanel.Location = new Point(0, 0);
			objectCaptionPanel.Name = "objectCaptionPanel";
			objectCaptionPanel.Size = new Size(518, 29);
			objectCaptionPanel.TabIndex = 0;
			// 
			// captionLabel
			// 
			captionLabel.AutoSize = true;
			captionLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			captionLabel.Location = new Point(7, 6);
			captionLabel.Name = "captionLabel";
			captionLabel.Size = new Size(0, 13);
			captionLabel.TabIndex = 0;
			// 
			// btnPanel
			// 
			btnPanel.Controls.Add(btnCancel);
			btnPanel.Controls.Add(btnOk);
			btnPanel.Dock = DockStyle.Bottom;
			btnPanel.Location = new Point(0, 482);
			btnPanel.Name = "btnPanel";
			btnPanel.Size = new Size(834, 57);
			btnPanel.TabIndex = 4;
			// 
			// btnCancel
			// 
			btnCancel.Active = false;
			btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			btnCancel.BackColor = Color.FromArgb(222, 222, 222);
			btnCancel.Cursor = Cursors.Hand;
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.DrawPictureFrame = true;
			btnCancel.DropDownList = null;
			btnCancel.FlatAppearance.BorderSize = 0;
			btnCancel.FlatStyle = FlatStyle.Flat;
			btnCancel.Font = new Font("Arial", 8.25F);
			btnCancel.Location = new Point(742, 20);
			btnCancel.Name = "btnCancel";
			btnCancel.Picture = null;
			btnCancel.PopupAlignment = DockStyle.Right;
			btnCancel.PushButton = false;
			btnCancel.Size = new Size(80, 25);
			btnCancel.StringAlignment = StringAlignment.Center;
			btnCancel.TabIndex = 10;
			btnCancel.Text = "Cancel";
			btnCancel.Type = default(AlfaButtonControlType);
			btnCancel.UserData = null;
			btnCancel.UseVisualStyleBackColor = false;
			// 
			// btnOk
			// 
			btnOk.Active = false;
			btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			btnOk.BackColor = Color.FromArgb(222, 222, 222);
			btnOk.Cursor = Cursors.Hand;
			btnOk.DialogResult = DialogResult.OK;
			btnOk.DrawPictureFrame = true;
			btnOk.DropDownList = null;
			btnOk.FlatAppearance.BorderSize = 0;
			btnOk.FlatStyle = FlatStyle.Flat;
			btnOk.Font = new Font("Arial", 8.25F);
			btnOk.Location = new Point(657, 20);
			btnOk.Name = "btnOk";
			btnOk.Picture = null;
			btnOk.PopupAlignment = DockStyle.Right;
			btnOk.PushButton = false;
			btnOk.Size = new Size(80, 25);
			btnOk.StringAlignment = StringAlignment.Center;
			btnOk.TabIndex = 9;
			btnOk.Text = "OK";
			btnOk.Type = default(AlfaButtonControlType);
			btnOk.UserData = null;
			btnOk.UseVisualStyleBackColor = false;
			// 
			// CustomPortfolioReportDesigner
			// 
			AcceptButton = btnOk;
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = btnCancel;
			ClientSize = new Size(834, 539);
			Controls.Add(splitContainer1);
			Controls.Add(btnPanel);
			Icon = (Icon)resources.GetObject("$this.Icon");
			Name = "CustomPortfolioReportDesigner";
			Text = "Portfolio Report Assistant";
			FormClosing += new FormClosingEventHandler(OnClosing);
			Load += new EventHandler(OnLoad);
			splitContainer1.Panel1.ResumeLayout(false);
			splitContainer1.Panel2.ResumeLayout(false);
			((ISupportInitialize)splitContainer1).EndInit();
			splitContainer1.ResumeLayout(false);
			rightPanel.ResumeLayout(false);
			objectCaptionPanel.ResumeLayout(false);
			objectCaptionPanel.PerformLayout();
			btnPanel.ResumeLayout(false);
			ResumeLayout(false);
		}

		/// <summary>
		/// Working copy of the portfolio definition, parsed in OnLoad and serialized back to
		/// controlDef in OnClosing; PasteInReport may replace it with a new instance.
		/// </summary>
		PortfolioReportDef report;
		
		/// <summary>
		/// When the report has no view definition yet, a custom report view is created first. If no
		/// portfolio control definition is found, report stays null, no tree is built, and
		/// OnClosing saves nothing.
		/// </summary>
		private void OnLoad(object sender, EventArgs e)
		{
			AlfaViewDef alfaViewDef = alfaReport.ViewDef;
			if (alfaViewDef == null)
			{
				alfaViewDef = ((AlfaReport)alfaReport).CreateCustomReportView(ms);
			}
			controlDef = CustomPortfolioReport.GetPortfolioControlDef(alfaViewDef);
			if (controlDef != null)
			{
				report = new PortfolioReportDef();
				report.ReadXml(controlDef.XmlDef);
				report.Name = alfaReport.Name;
				RescanTree(null);
			}
		}

		/// <summary>
		/// Runs only for an OK result with a loaded definition. A validation error is shown and
		/// closing is cancelled, so the user can correct the shape source without losing edits.
		/// </summary>
		private void OnClosing(object sender, FormClosingEventArgs e)
		{
			if (DialogResult == DialogResult.OK && controlDef != null && report != null)
			{
				try
				{
					report.ShapeSourceDef.Validate();
				}
				catch (AlfaSolutionException re)
				{
					AlfaGui.ShowError(re.Message);
					e.Cancel = true;
					return;
				}

				controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
			}
		}

		public TreeNodeCollection Nodes
		{
			get{ return treeView.Nodes; }
		}

		protected TreeNode SelectedNode
		{
			get{ return treeView.SelectedNode; }
			set{ treeView.SelectedNode = value; }
		}

		/// <summary>
		/// BeginUpdate and EndUpdate must be paired, so that the tree repaints only once after a
		/// batch of node changes.
		/// </summary>
		protected void BeginUpdate()
		{
			treeView.BeginUpdate();
		}

		protected void EndUpdate()
		{
			treeView.EndUpdate();
		}

		protected TreeNode GetNodeAt(Point aPoint)
		{
			return treeView.GetNodeAt(aPoint);
		}


		private void OnAfterSelect(object sender, TreeViewEventArgs e)
		{
			SetPropertyGridObject(SelectedNode);
			SetGridCaption(SelectedNode);
		}
		#endregion //Drawing and Layout

		#region Designer
		/// <summary>
		/// aSelObj picks the node to select: each Create method compares its definition with it by
		/// reference. If none matches, the root is selected. Errors are collected into the errors
		/// list instead of being thrown, and the finally block always restores the default cursor.
		/// </summary>
		public void RescanTree(object aSelObj)
		{
			try
			{
				errors.Clear();
				Cursor myCursor = Cursor;
				Cursor = Cursors.WaitCursor;
				BeginUpdate();
				Nodes.Clear();

				reportRoot = Nodes.Add(alfaReport.Name);
				reportRoot.Tag = report;
				reportRoot.ImageKey = "Report";
				reportRoot.SelectedImageKey = "Report";

				BuildReportNode(reportRoot, report, aSelObj);

				EndUpdate();
				Cursor = myCursor;
				reportRoot.Expand();
				if (SelectedNode == null)
					SelectedNode = reportRoot;
				SelectedNode.EnsureVisible();
			}
			catch (Exception e)
			{
				EndUpdate();
				errors.Add(e.Message);
				return;
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Syncs a node's Tag, text and icon with its definition. Axis nodes show ToDesignString
		/// and query nodes show ToString, while the connections query node keeps the translated
		/// text it got at creation.
		/// </summary>
		private void SetNodeProperties(TreeNode aNode, object aSemObj)
		{
			if (aSemObj is PortfolioReportDef)
			{
				PortfolioReportDef rDef = (PortfolioReportDef)aSemObj;
				aNode.Tag = rDef;
				aNode.Text = rDef.Name;
				aNode.ImageKey = "Report";
				aNode.SelectedImageKey = "Report";
			}
			if (aSemObj is PortfolioAxisDef)
			{
				PortfolioAxisDef tDef = (PortfolioAxisDef)aSemObj;
				aNode.Tag = tDef;
				aNode.Text = tDef.ToDesignString();
				aNode.ImageKey = "Item";
				aNode.SelectedImageKey = "Item";
				return;
			}
			if (aSemObj is ReportQueryDef)
			{
				ReportQueryDef qDef = (ReportQueryDef)aSemObj;
				aNode.Tag = qDef;
				aNode.Text = qDef.ToString();
				aNode.ImageKey = "Sql";
				aNode.SelectedImageKey = "Sql";
				return;
			}
			if (aSemObj is PortfolioConnectionsQueryDef)
			{
				PortfolioConnectionsQueryDef qDef = (PortfolioConnectionsQueryDef)aSemObj;
				aNode.Tag = qDef;
				aNode.SelectedImageKey = aNode.ImageKey = "ConnectionQuery";
			}
		}

		/// <summary>
		/// Children are added in a fixed order: the connections query, the X, Y and P axes, then
		/// one node per query. Query nodes therefore always follow the four fixed nodes, and the
		/// reordering in DropQueryNode relies on that.
		/// </summary>
		private void BuildReportNode(TreeNode aNode, PortfolioReportDef anObj, object aSelObj)
		{
			aNode.Nodes.Clear();
			SetNodeProperties(aNode, anObj);

			CreateConnectionsQueryNode(aNode, anObj.ConnectionQuery, aSelObj);
			CreateAxisNode(aNode, anObj.XAxis, aSelObj);
			CreateAxisNode(aNode, anObj.YAxis, aSelObj);
			CreateAxisNode(aNode, anObj.PAxis, aSelObj);

			for (int i = 0; i < anObj.Queries.Count; i++)
			{
				ReportQueryDef child = (ReportQueryDef)anObj.Queries[i];
				CreateQueryNode(aNode, child, aSelObj);
			}
		}

		/// <summary>
		/// Returns the index just after the last child tagged with a query, or 0 when there is
		/// none. With children [Connections, X, Y, P, Q1, Q2] the loop stops at Q2 (index 5) and
		/// returns 6.
		/// </summary>
		private int GetInsertPosition(TreeNode aParentNode, ReportQueryDef anObj)
		{
			int pos = 0;
			for (int i = aParentNode.Nodes.Count-1; i >= 0 ; i--)
			{
				if (aParentNode.Nodes[i].Tag is ReportQueryDef)
				{
					pos = i+1;
					break;
				}
			}
			return pos;
		}
		private void CreateAxisNode(TreeNode aParentNode, PortfolioAxisDef anObj, object aSelObj)
		{
			// The node is first labelled with the axis Type; SetNodeProperties then replaces the
			// text with the design string.
			TreeNode node = aParentNode.Nodes.Add(anObj.Type);
			if (anObj == aSelObj)
				SelectedNode = node;
			BuildAxisNode(node, anObj, aSelObj);
		}

		private void BuildAxisNode(TreeNode aNode, PortfolioAxisDef anObj, object aSelObj)
		{
			SetNodeProperties(aNode, anObj);
		}

		private void CreateQueryNode(TreeNode aParentNode, ReportQueryDef anObj, object aSelObj)
		{
			TreeNode node = aParentNode.Nodes.Add(anObj.Name);
			if (anObj == aSelObj)
				SelectedNode = node;
			BuildQueryNode(node, anObj, aSelObj);
		}

		private void BuildQueryNode(TreeNode aNode, AlfaSearchEntry anObj, object aSelObj)
		{
			aNode.Nodes.Clear();
			SetNodeProperties(aNode, anObj);
		}

		private void CreateConnectionsQueryNode(TreeNode aParentNode, PortfolioConnectionsQueryDef aConnectionQuery, object aSelObj)
		{
			TreeNode node = aParentNode.Nodes.Add(SolTr.Translate("Connections Query"));
			if (aConnectionQuery == aSelObj)
				SelectedNode = node;
			SetNodeProperties(node, aConnectionQuery);
		}

		/// <summary>
		/// Walks from aNode up through its ancestors, including aNode itself, to the first node
		/// whose Tag is of aType or a subclass of it, and returns null if the root is passed
		/// without a match.
		/// </summary>
		private TreeNode GetCurrentTypeNode(TreeNode aNode, Type aType)
		{
			while (true)
			{
				if (aNode.Tag != null)
				{
					Type nodeType = aNode.Tag.GetType();
					if (nodeType.Equals(aType) || nodeType.IsSubclassOf(aType))
						break;
				}
				if (aNode.Parent == null)
					return null;
				aNode = aNode.Parent;
			}
			return aNode;
		}

		private PortfolioReportDef GetCurrentReport(TreeNode aNode)
		{
			TreeNode node = GetCurrentTypeNode(aNode, typeof(PortfolioReportDef));
			if (node != null)
				return (PortfolioReportDef)node.Tag;
			return null;
		}

		/// <summary>
		/// True when aParentNode is any ancestor of aNode. A null aParentNode yields true for any
		/// non-null node, since the walk reaches a root whose Parent is null.
		/// </summary>
		private bool HasParent(TreeNode aNode, TreeNode aParentNode)
		{
			bool hasOwner = false;
            while (aNode != null)
            {
                if (aNode.Parent == aParentNode)
                {
                    hasOwner = true;
                    break;
                }
                aNode = aNode.Parent;
            }
            return hasOwner;
		}
		#endregion

		#region Property Grids
		/// <summary>
		/// Builds a new descriptor for the node's definition on each selection and subscribes
		/// OnNodeChanged to it. The report descriptor also reports method changes, and the axis
		/// descriptor receives the owning report, looked up from the selected node.
		/// </summary>
		private void SetPropertyGridObject(TreeNode aNode)
		{
			captionLabel.Text = "";
			if (propGrid == null)
				return;
			if (aNode == null)
				return;
			propGrid.SelectedObject = null;
			captionLabel.Text = aNode.Text;
			AlfaObjDescriptor selObj = null;
			if (aNode.Tag is PortfolioReportDef)
			{
				PortfolioReportDef rDef = (PortfolioReportDef)aNode.Tag;
				selObj = new PortfolioReportDescriptor(propGrid, rDef);
				propGrid.SelectedObject = selObj;
				selObj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				selObj.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}
			if (aNode.Tag is PortfolioAxisDef)
			{
				PortfolioReportDef rDef = GetCurrentReport(SelectedNode);
				PortfolioAxisDef cDef = (PortfolioAxisDef)aNode.Tag;
				selObj = new PortfolioAxisDescriptor(propGrid, cDef, rDef);
				propGrid.SelectedObject = selObj;
				selObj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}
			if (aNode.Tag is ReportQueryDef)
			{
				ReportQueryDef qDef = (ReportQueryDef)aNode.Tag;
				selObj = new ReportQueryBaseDescriptor(propGrid, qDef);
				propGrid.SelectedObject = selObj;
				selObj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}
			if (aNode.Tag is PortfolioConnectionsQueryDef)
			{
				PortfolioConnectionsQueryDef qDef = (aNode.Tag as PortfolioConnectionsQueryDef);
				selObj = new PortfolioConnectionsQueryDescriptor(propGrid, qDef);
				propGrid.SelectedObject = selObj;
				selObj.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
		}

		/// <summary>
		/// The selected node's definition is marked as changed when it implements IIxviDexInfo.
		/// Node text is refreshed only for Name or ClassName edits, since those are the properties
		/// shown in the tree.
		/// </summary>
		public void OnNodeChanged(object sender, AlfaDEventArgs e)
		{
			TreeNode node = SelectedNode;
			if (node == null)
				return;

			object nodeTag = SelectedNode.Tag;
			if (nodeTag is IIxviDexInfo)
				((IIxviDexInfo)nodeTag).TechInfo.ChangeTechInfo();

			PortfolioReportDef reportDef = GetCurrentReport(node);

			if (e.Property.Name == "Name" || e.Property.Name == "ClassName")
			{
				BeginUpdate();
				SetNodeProperties(SelectedNode, node.Tag);
				EndUpdate();
							
			}
			propGrid.Refresh();
		}
		#endregion //Property Grids

        /******************* Drag&Drop *************************/
        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            // Right-click selects the node under the pointer and builds a new menu for it. The
            // report gets Add New Query, queries get Cut and Delete, and every node gets Copy and
            // Paste, with enablers deciding which entries are active.
            if (e.Button != MouseButtons.Right)
                return;
            TreeNode selNode = GetNodeAt(new Point(e.X, e.Y));
            if (selNode == null)
                return;
            SelectedNode = selNode;
			{
				currentContextMenu = new AlfaContextMenu();
				AlfaUniEntry entry = null;
				if (selNode.Tag is PortfolioReportDef)
				{ 
					entry = new AlfaUniEntry("addNewQuery", SolTr.Translate("Add New Query"), null, false);
					entry.Handler += new ActionHandler(CmAddNewQuery);
					currentContextMenu.Entries.Add(entry);
					currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
				}
				if (selNode.Tag is ReportQueryDef)
				{ 
					entry = AlfaMenuManager.CreateCutEntry();
					entry.Handler += new ActionHandler(CmCut);
					entry.Enabler += new ItemEnabler(CeCut);
					currentContextMenu.AddEntry(entry);
				}
				entry = AlfaMenuManager.CreateCopyEntry();
				entry.Handler += new ActionHandler(CmCopy);
				entry.Enabler += new ItemEnabler(CeCopy);
				currentContextMenu.AddEntry(entry);
				entry = AlfaMenuManager.CreatePasteEntry();
				entry.Handler += new ActionHandler(CmPaste);
				entry.Enabler += new ItemEnabler(CePaste);
				currentContextMenu.AddEntry(entry);
				if (selNode.Tag is ReportQueryDef)
				{ 
					entry = AlfaMenuManager.CreateDeleteEntry();
					entry.Handler += new ActionHandler(CmDelete);
					entry.Enabler += new ItemEnabler(CeDelete);
					currentContextMenu.AddEntry(entry);
				}
				((ToolStripDropDown)currentContextMenu).Show(this, new Point(e.X, e.Y));
			}
        }

		protected void OnDoubleClick(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Only query nodes can be dragged, and the TreeNode itself is the drag data. This is why
		/// the drop handlers test for the "System.Windows.Forms.TreeNode" format.
		/// </summary>
		private void OnItemDrag(object sender, ItemDragEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
				return;
			TreeNode node = (TreeNode)e.Item;
			if (node.Tag == null || node.Tag is string) 
				return;

			if ((node.Tag is ReportQueryDef))
			{ 
				SelectedNode = node;
				DoDragDrop(e.Item, DragDropEffects.Copy | DragDropEffects.Move);
			}
		}



		protected void OnDragEnter(object sender, DragEventArgs e)
		{
			e.Effect = DragDropEffects.Move;
		}

		protected void OnDragLeave(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// The effect starts as None, so a drop is refused unless a rule below allows it. offset_y
		/// is the distance from the form's bottom edge. For example, with a Height of 600 and pt.Y
		/// of 500, offset_y is 100, below half the height, so the next visible node is scrolled
		/// into view; a point in the upper half reveals the previous one.
		/// </summary>
		private void OnDragOver(object sender, DragEventArgs e)
		{
			e.Effect = DragDropEffects.None;
            Point pt = PointToClient(new Point(e.X, e.Y));
			TreeNode dstNode = GetNodeAt(pt);
			if (dstNode == null)
				return;

			int offset_y = Height - pt.Y;

			if ( offset_y < Height / 2  && offset_y > 0)
			{
				TreeNode node = GetNodeAt(pt);
				if (node.NextVisibleNode != null)
					node.NextVisibleNode.EnsureVisible();
			}
			if (offset_y > Height / 2   && offset_y < Height)
			{
				TreeNode node = GetNodeAt(pt);
				if (node.PrevVisibleNode != null)
					node.PrevVisibleNode.EnsureVisible();
			}
			
			if(e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false))
			{
				TreeNode srcNode = (TreeNode)e.Data.GetData("System.Windows.Forms.TreeNode");
	
				try
				{
					if (srcNode.Tag == null || srcNode.Tag is string)
						return;
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.Message);
					return;
				}
				
				if (srcNode.Tag is ReportQueryDef)
				{

					if (dstNode.Tag is PortfolioReportDef)
					{ 
						// KeyState bit 8 is the Ctrl key: holding Ctrl over the report node copies
						// the query, otherwise it is moved.
						e.Effect = (e.KeyState & 8) > 0 ? DragDropEffects.Copy : DragDropEffects.Move;
						return;
					}
					
					// Dropping onto a sibling query only reorders, so Copy is never offered there.
					if (dstNode.Tag is ReportQueryDef && srcNode.Parent == dstNode.Parent)
					{
						e.Effect = DragDropEffects.Move;
						return;
					}
				}
			}	
		}

		private void OnDragDrop(object sender, DragEventArgs e)
		{
			if(e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false))
			{
				Point pt = PointToClient(new Point(e.X, e.Y));
				TreeNode dstNode = GetNodeAt(pt);
				if (dstNode == null)
					return;
				TreeNode srcNode = (TreeNode)e.Data.GetData(typeof(TreeNode));
				if (srcNode == null)
					return;
				if (dstNode == null || dstNode.Tag == null) 
					return;
				
				if (srcNode.Tag is ReportQueryDef)
					DropQueryNode(srcNode, dstNode, e);
			}
		}

		/// <summary>
		/// A sibling drop with Move reorders both model and tree. With queries [A, B, C], dropping
		/// A on C removes index 0, giving [B, C], and inserts at 2, giving [B, C, A]; in the tree
		/// C's index is taken before A is removed, so A ends last there too. Dropping C on A gives
		/// [C, A, B].
		/// </summary>
		private void DropQueryNode(TreeNode aSrcNode, TreeNode aDestNode, DragEventArgs e)
		{
			if (aSrcNode == aDestNode)
				return;
			ReportQueryDef qDef = (ReportQueryDef)aSrcNode.Tag;

			ReportQueryDef qDefCopy = null;
            if (aSrcNode.Parent == aDestNode.Parent && aDestNode.Tag is ReportQueryDef
				&& aSrcNode.Parent.Tag is PortfolioReportDef)
			{
				if (e.Effect == DragDropEffects.Move)
				{			
					PortfolioReportDef repDef = (PortfolioReportDef)aSrcNode.Parent.Tag;
					qDefCopy = (ReportQueryDef)aDestNode.Tag;
					int srcIndex = repDef.Queries.IndexOfObject(qDef);
					int destIndex = repDef.Queries.IndexOfObject(qDefCopy);
					if (srcIndex != -1 && destIndex != -1)
					{
						repDef.Queries.RemoveAt(srcIndex);
						repDef.Queries.Insert(destIndex, qDef);

						BeginUpdate();
						int pos = aDestNode.Index;
						aSrcNode.Remove();
						aDestNode.Parent.Nodes.Insert(pos, aSrcNode);
						SelectedNode = aSrcNode;
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
					}
				}									
				return;
			}
			
			// Any other drop makes an independent copy by serializing the query through a "Query"
			// element. On the report node, the copy gets a name unique among its queries and is
			// added to them, while a Move relocates the original query there instead.
			qDefCopy = new ReportQueryDef();
			XmlSerializableUtils.Copy(qDef, "Query", qDefCopy);
			if (aDestNode.Tag is PortfolioReportDef)
				qDefCopy.Name = ((PortfolioReportDef)aDestNode.Tag).Queries.GetUniqueName(qDefCopy.Name);
			
			if (aDestNode.Tag is PortfolioReportDef)
			{
				if (e.Effect == DragDropEffects.Move && aSrcNode.Parent != null && aSrcNode.Parent.Tag is PortfolioReportDef)
				{
					((PortfolioReportDef)aSrcNode.Parent.Tag).Queries.RemoveObject(qDef);
					((PortfolioReportDef)aDestNode.Tag).Queries.Add(qDef);
				}
				else
					((PortfolioReportDef)aDestNode.Tag).Queries.Add(qDefCopy);
			}

			BeginUpdate();

			// On Move the existing node is reattached, so its Tag stays the original query that
			// was moved in the model. On Copy a new node is built for the copy and selected.
			if (e.Effect == DragDropEffects.Move)
			{
				aSrcNode.Remove();
				aDestNode.Nodes.Add(aSrcNode);
			}
			else
				CreateQueryNode(aDestNode, qDefCopy, qDefCopy);

			aDestNode.Expand();
			EndUpdate();

			SetPropertyGridObject(SelectedNode);

		}

        /************************ Context Menu ***************/
        private void CmCut(AlfaUniEntry anEntry)
        {
			// Cut copies before deleting; the delete step asks for confirmation, and declining
			// leaves the copied text on the clipboard.
			CmCopy(anEntry);
			CmDelete(anEntry);
        }
        private void CeCut(AlfaUniEntry entry)
        {
			CeDelete(entry);
        }

        private void CmCopy(AlfaUniEntry anEntry)
        {
            // The definition is wrapped in a DefFragment element; a node whose Tag is not
            // serializable produces an empty fragment. If writing throws, def keeps its empty
            // initial value, and that value is what goes to the clipboard. Passing true keeps the
            // data on the clipboard after the application exits.
            string def = "";
			AlfaXmlWriter writer = null;
            try
            {
                TreeNode currentNode = SelectedNode;
                if (currentNode == null)
					return;
				StringWriter stringWriter = new StringWriter();
                writer = new AlfaXmlWriter(stringWriter);
                writer.WriteStartDocument();
                writer.WriteStartElement("DefFragment");
                if (currentNode.Tag is IAlfaXmlSerializable)
                    ((IAlfaXmlSerializable)currentNode.Tag).WriteXml(writer);
                writer.WriteEndElement();
				writer.WriteEndDocument();
				writer.Flush();
				def = stringWriter.ToString();
            }
            catch(Exception e)
            {
                AlfaGui.ShowWarning(e.Message);
            }
			finally
			{
				if (writer != null)
					writer.Close();
			}
            try
            {
				Clipboard.SetDataObject(def, true);
            }
			catch(Exception e)
			{
				AlfaGui.ShowWarning(e.Message);
			}
        }
        private void CeCopy(AlfaUniEntry entry)
        {
			bool enabled = false;
            TreeNode currentNode = SelectedNode;    
            if (currentNode != null 
				&& currentNode.Tag != null && currentNode.Tag is IAlfaXmlSerializable)
				enabled = true;
			entry.Enabled = enabled;
        }
        /// <summary>
        /// Enabled for any selected node when the clipboard holds text; a clipboard access error
        /// leaves the entry disabled.
        /// </summary>
        private void CePaste(AlfaUniEntry entry)
        {
			bool enabled = false;
            if (SelectedNode != null)
			{
				try
				{
					if (Clipboard.GetDataObject().GetDataPresent(DataFormats.Text))
						enabled = true;
				}			
				catch{}
			}
			entry.Enabled = enabled;
        }
        /// <summary>
        /// Unicode text is preferred over plain text. The null XmlResolver makes the reader resolve
        /// no external resources. Pasting is dispatched on the selected node's type, and other node
        /// types, such as the connections query, ignore the paste.
        /// </summary>
        private void CmPaste(AlfaUniEntry anEntry)
        {
            XmlTextReader reader = null;
			try
			{
				TreeNode node = SelectedNode;
				if (node == null)
					return;

				IDataObject data = Clipboard.GetDataObject();
				if (data.GetDataPresent(DataFormats.UnicodeText))
				{
					reader = new XmlTextReader(new StringReader((string)data.GetData(DataFormats.UnicodeText)));
				}
				else
				{
					if (!data.GetDataPresent(DataFormats.Text))
						return;
					reader = new XmlTextReader(new StringReader((string)data.GetData(DataFormats.Text)));
				}
				reader.XmlResolver = null;

				if (node.Tag is PortfolioReportDef)
				{
					PasteInReport(reader, node);
				}

				if (node.Tag is ReportQueryDef)
				{
					PasteInReportQuery(reader, node);
				}
				if (node.Tag is PortfolioAxisDef)
				{
					PasteInAxis(reader, node);
				}
			}
            catch(Exception e)
            {
                AlfaGui.ShowWarning(e.Message);
            }
			finally
			{
				if (reader != null)
					reader.Close();
			}
		}

		/// <summary>
		/// Only the first PortfolioReportDef element is used, after confirmation. The pasted
		/// definition keeps the current report name, and it replaces the report field when it
		/// stands for the edited report, so OnClosing saves the pasted content.
		/// </summary>
		private void PasteInReport(XmlReader reader, TreeNode aNode)
		{
			PortfolioReportDef currentrep = (PortfolioReportDef)aNode.Tag;
			while(reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "PortfolioReportDef")
				{
					if (!AlfaGui.ShowWarningYesNo("Would you like to replace the content of the report?"))
						return;
					PortfolioReportDef repDef = new PortfolioReportDef();
					repDef.ReadXml(reader);
					repDef.Name = currentrep.Name;
					if (currentrep == report)
						report = repDef;
					BeginUpdate();
					BuildReportNode(aNode, repDef, repDef);
					EndUpdate();
					SetPropertyGridObject(SelectedNode);
					return;
				}
			}
			AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
		}

		/// <summary>
		/// Axes accept no pasted definition; the warning is always shown.
		/// </summary>
		private void PasteInAxis(XmlReader reader, TreeNode aNode)
		{
			AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
		}

		/// <summary>
		/// Looks for a "Query" element, the element name also used when queries are copied by
		/// dragging. The pasted query keeps the current name and takes the old query's index in the
		/// report's Queries, so its order is kept.
		/// </summary>
		private void PasteInReportQuery(XmlReader reader, TreeNode aNode)
		{
			PortfolioReportDef currentrep = GetCurrentReport(aNode);
			ReportQueryDef currentqry = (ReportQueryDef)aNode.Tag;
			while(reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "Query")
				{
					if (!AlfaGui.ShowWarningYesNo("Would you like to replace the content of the report query?"))
						return;
					ReportQueryDef queryDef = new ReportQueryDef();
					queryDef.ReadXml(reader);
					queryDef.Name = currentqry.Name;
					int index = currentrep.Queries.IndexOfObject(currentqry);
					currentrep.Queries.RemoveAt(index);
					currentrep.Queries.Insert(index, queryDef);
					BeginUpdate();
					BuildQueryNode(aNode, queryDef, queryDef);
					EndUpdate();
					SetPropertyGridObject(SelectedNode);
					return;
				}
			}
			AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
		}

		/// <summary>
		/// Confirmation is asked only for queries, and the query is removed from the report's list
		/// before its node is removed from the tree.
		/// </summary>
		private void CmDelete(AlfaUniEntry anEntry)
		{
			TreeNode currentNode = SelectedNode;
			if (currentNode == null)
				return;
			PortfolioReportDef reportDef = GetCurrentReport(currentNode);
			if (reportDef == null)
				return;
			if (currentNode.Tag is ReportQueryDef)
			{
				if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to delete the query?")))
					return;
				ReportQueryDef queryDef = (ReportQueryDef)currentNode.Tag;
				reportDef.Queries.RemoveObject(queryDef);
			}
			DeleteOneNode(currentNode);
		}

        /// <summary>
        /// Axis nodes can never be deleted; for other nodes the entry follows the copy rule,
        /// enabled when the Tag is serializable.
        /// </summary>
        private void CeDelete(AlfaUniEntry entry)
		{
			if (SelectedNode.Tag is PortfolioAxisDef)
			{
				entry.Enabled = false;
				return;
			}
			CeCopy(entry);
		}

		/// <summary>
		/// The next sibling is chosen as the new selection, or the parent when the node is the last
		/// child, before the node is removed.
		/// </summary>
		private void DeleteOneNode(TreeNode aNode)
		{
			BeginUpdate();
			TreeNode newSelected = aNode.NextNode;
			if (newSelected == null)
				newSelected = aNode.Parent;
			aNode.Remove();
			if (newSelected != null)
			{
				SelectedNode = newSelected;
				SelectedNode.EnsureVisible();
			}
			EndUpdate();
		}
		/// <summary>
		/// The menu entry exists only on the report node, so the new query node is added under it.
		/// The name comes from GetUniqueName with the base "Query", and passing the query as the
		/// selection object selects its new node.
		/// </summary>
		protected void CmAddNewQuery(AlfaUniEntry anEntry)
		{
			try
			{
				if (SelectedNode == null || SelectedNode.Tag == null)
					return;
				PortfolioReportDef reportDef = GetCurrentReport(SelectedNode);
				if (reportDef == null)
					return;

				ReportQueryDef queryDef = new ReportQueryDef();
				queryDef.Name = reportDef.Queries.GetUniqueName("Query");
				reportDef.Queries.Add(queryDef);
				BeginUpdate();
				CreateQueryNode(SelectedNode, queryDef, queryDef);

				if (SelectedNode != null)
					SelectedNode.EnsureVisible();
				EndUpdate();
				SetPropertyGridObject(SelectedNode);
			}
			catch (Exception e)
			{
				AlfaGui.ShowError(e.Message);
			}
		}
	}
}

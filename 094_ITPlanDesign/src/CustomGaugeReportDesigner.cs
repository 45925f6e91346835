/*
 * A modal dialog that edits a gauge report definition kept as XML inside one presentation control
 * of the report's view. On load it finds that control, reads a GaugeReportDef from its XmlDef and
 * builds a tree of the report node with its primary and secondary query nodes. Selecting a node
 * shows a descriptor for the node's tagged object in the property grid, and renames relabel the
 * node. A right-click menu copies a node's definition to the clipboard as XML and pastes XML back,
 * replacing the whole report or one query. The edited definition is written back to the control
 * only when the dialog closes with OK.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using ITPlanSolution;

using AlfaCore;
using QuanoLix;
using ZendeLin;
using PrideRen;
using BellaTra;

namespace ITPlanDesign {
	public class CustomGaugeReportDesigner : ReportDesignerBase {
		private SplitContainer splitContainer1;
		/// <summary>
		/// Working copy being edited. A report paste replaces it, and OnClosing serializes it back
		/// into the control's XmlDef.
		/// </summary>
		private GaugeReportDef  report;
		
		private System.ComponentModel.IContainer components;
		private TreeView treeView;
		private ImageList imageList;
		private AlfaPropertyGrid propGrid;
		private Panel btnPanel;
		private AlfaButtonControl btnCancel;
		private AlfaButtonControl btnOk;
		private Panel rightPanel;
		private Panel objectCaptionPanel;
		private Label captionLabel;
		
		public CustomGaugeReportDesigner() {
			// InitBase must run after InitializeComponent, because it receives the grid and
			// caption label that InitializeComponent creates.
			InitializeComponent();
			
			InitBase(propGrid, captionLabel);
		}

		public CustomGaugeReportDesigner(AlfaModelSource aMS, AlfaReport aReport):base(aMS, aReport) {
			InitializeComponent();
			
			InitBase(propGrid, captionLabel);
		}
		
		/// <summary>
		/// Shows the designer modally and disposes it. It returns false only for Cancel; every
		/// other dialog result counts as true. An empty view name throws before the form is built.
		/// </summary>
		public static bool Start(Control aParent, AlfaModelSource ms, AlfaReport aReport) {
			if (aReport.View == "")
				throw new AlfaSolutionException(SolTr.Translate("You must first create a view for the report."));

			CustomGaugeReportDesigner designerForm = new CustomGaugeReportDesigner(ms, aReport);
			DialogResult res = designerForm.ShowDialog(aParent);
			designerForm.Dispose();

			if (res == DialogResult.Cancel)
				return false;
				
			return true;
		}
		
		void OnLoad(object sender, EventArgs e) {
			// Without a view definition, a custom report view is created first, so the control
			// search below always has a view to scan.
			AlfaViewDef viewDef = alfaReport.ViewDef;
			if (viewDef == null)
				viewDef = alfaReport.CreateCustomReportView(ms);
			
			AlfaControlDefArray controls = viewDef.GetAllControls();
			for (int i = 0; i < controls.Count; i++) {
				AlfaControlDef cd = controls[i];
				
				// Only the first control with Type "Presentation" and SubType "BusinessGraphics"
				// is used. If there is none, report stays null, no tree is built and nothing is
				// saved on close.
				if (cd.Type.Equals("Presentation") && cd.SubType.Equals("BusinessGraphics")) {
					this.controlDef = cd;
					break;
				}
			}
			
			if (controlDef != null) {
				report = new GaugeReportDef();
				report.ReadXml(controlDef.XmlDef);
				// The loaded name is overwritten with the report's own name, so the root node text
				// and the definition agree.
				report.Name = alfaReport.Name;
				RescanTree(null);
			}
			
		}
		
		void OnClosing(object sender, FormClosingEventArgs e) {
			// Edits reach the control only on OK. Cancel discards the working copy.
			if (DialogResult == DialogResult.OK) {
				if (controlDef != null && report != null)
					controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
			}
		}
		
public TreeNodeCollection Nodes {
			get { return treeView.Nodes; }
		}

		protected TreeNode SelectedNode {
			get { return treeView.SelectedNode; }
			set { treeView.SelectedNode = value; }
		}

		protected void BeginUpdate() {
			treeView.BeginUpdate();
		}

		protected void EndUpdate() {
			treeView.EndUpdate();
		}

		protected TreeNode GetNodeAt(Point aPoint) {
			return treeView.GetNodeAt(aPoint);
		}

		void OnAfterSelect(object sender, TreeViewEventArgs e) {
			SetPropertyGridObject(SelectedNode);
			SetGridCaption(SelectedNode);
		}

		/// <summary>
		/// Rebuilds the whole tree from this.report. aSelObj picks which query node ends up
		/// selected, and the root is the fallback. Exceptions are not rethrown; their messages go
		/// into errors.
		/// </summary>
		public void RescanTree(object aSelObj) {
			try {
				errors.Clear();
				Cursor c = this.Cursor;
				this.Cursor = Cursors.WaitCursor;
				BeginUpdate();
				Nodes.Clear();
				
				reportRoot = Nodes.Add(alfaReport.Name);
				reportRoot.Tag = this.report;
				reportRoot.ImageKey = "Report";
				reportRoot.SelectedImageKey = "Report";
				BuildReportNode(reportRoot, this.report, aSelObj);

				EndUpdate();
				// The cursor saved above is restored here, but the finally block then always sets
				// the default cursor.
				this.Cursor = c;

				reportRoot.Expand();
				
				if (SelectedNode == null)
					SelectedNode = reportRoot;

				SelectedNode.EnsureVisible();
			} 
			catch (Exception ex) {
				EndUpdate();
				errors.Add(ex.Message);
			}
			finally {
			    this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Sets the tag, text and image key for the two definition types. Nodes for any other type
		/// are left unchanged. The keys match names registered on imageList in InitializeComponent.
		/// </summary>
		private void SetNodeProperties(TreeNode aNode, object aSemObj) {
			if (aSemObj is GaugeReportDef) {
				GaugeReportDef cmp = (GaugeReportDef)aSemObj;
				aNode.Tag = cmp;

				aNode.Text = cmp.Name;
				aNode.ImageKey = "Report";
				aNode.SelectedImageKey = "Report";
			}

			if (aSemObj is ReportQueryDef) {
				ReportQueryDef cmp = (ReportQueryDef)aSemObj;
				aNode.Tag = cmp;

				aNode.Text = cmp.Name;
				aNode.ImageKey = "Sql";
				aNode.SelectedImageKey = "Sql";
			}
		}

		/// <summary>
		/// The report node always gets exactly two children, primary query first, then secondary.
		/// </summary>
		private void BuildReportNode(TreeNode aNode, GaugeReportDef anObj, object aSelObj) {
			aNode.Nodes.Clear();
			SetNodeProperties(aNode, anObj);

			CreateQueryNode(aNode, anObj.PrimaryQuery, aSelObj);
			CreateQueryNode(aNode, anObj.SecondaryQuery, aSelObj);
		}

		private void CreateQueryNode(TreeNode aParentNode, ReportQueryDef anObj, object aSelObj) {
			TreeNode node =  aParentNode.Nodes.Add(anObj.Name);
			// Matching is by reference, so only the same query instance passed to RescanTree or a
			// paste is selected.
			if(anObj == aSelObj)
				SelectedNode = node;
			BuildQueryNode(node, anObj, aSelObj);
		}
		
		/// <summary>
		/// Query nodes have no children. aSelObj is not used here.
		/// </summary>
		private void BuildQueryNode(TreeNode aNode, AlfaSearchEntry anObj, object aSelObj) {
			aNode.Nodes.Clear();
			SetNodeProperties(aNode, anObj);
		}

		/// <summary>
		/// Walks from aNode up through its parents and returns the first node whose tag has aType
		/// or a subclass of it, or null at the root. For example, from a query node with
		/// typeof(GaugeReportDef) it returns the report node.
		/// </summary>
		private TreeNode GetCurrentTypeNode(TreeNode aNode, Type aType) {
			while (aNode != null) {
				if (aNode.Tag != null) {
					Type curType = aNode.Tag.GetType();
					if (curType.Equals(aType) || curType.IsSubclassOf(aType)) {
						return aNode;
					}
				}
				
				if (aNode.Parent != null)
					aNode = aNode.Parent;
				else
					break;
			}
			
			return null;
		}

		private GaugeReportDef GetCurrentReport(TreeNode aNode) {
			TreeNode node = GetCurrentTypeNode(aNode, typeof(GaugeReportDef));
			if (node != null)
				return (GaugeReportDef)node.Tag;

			return null;
		}

		private void SetPropertyGridObject(TreeNode aNode) {
			// The caption is cleared first, so it stays empty when there is no grid or no node.
			captionLabel.Text = "";
			
			if (propGrid == null) return;
			if (aNode == null) return;

			propGrid.SelectedObject = null;
			captionLabel.Text = aNode.Text;
			AlfaObjDescriptor objDescr = null;
			
			if (aNode.Tag is GaugeReportDef) {
				GaugeReportDef cmpDef = (GaugeReportDef)aNode.Tag;

				// Each selection builds a new descriptor. The report descriptor reports both
				// member and method changes, while the query descriptor below reports only member
				// changes.
				objDescr = new GaugeReportDescriptor(propGrid, cmpDef);
				propGrid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				objDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				
				return;
			}

			if (aNode.Tag is ReportQueryDef) {
				ReportQueryDef entDef = (ReportQueryDef) aNode.Tag;

				objDescr = new ReportQueryBaseDescriptor(propGrid, entDef);
				propGrid.SelectedObject = objDescr;
				objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				return;
			}

		}

		public void OnNodeChanged(object sender, AlfaDEventArgs e) {
			TreeNode node = SelectedNode;
			if (node == null)
				return;

			object obj = SelectedNode.Tag;
			// Any change to an object that carries tech info marks that info as changed before the
			// node is relabelled.
			if (obj is IIxviDexInfo)
				((IIxviDexInfo)obj).TechInfo.ChangeTechInfo();

			GaugeReportDef cmpDef = this.GetCurrentReport(node);
			// Only Name or ClassName changes alter the tree label. Other properties just refresh
			// the grid.
			if (e.Property.Name == "Name" || e.Property.Name == "ClassName") {
				BeginUpdate();
				SetNodeProperties(SelectedNode, node.Tag);
				EndUpdate();
			}
			
			propGrid.Refresh();
		}

		private void OnMouseDown(object sender, MouseEventArgs e) {
			if (e.Button != MouseButtons.Right)
				return;
				
			TreeNode node = GetNodeAt(new Point(e.X, e.Y));
			if (node == null)
				return;

			// The node under the cursor is selected first, so the copy and paste handlers and
			// their enablers act on it.
			SelectedNode = node;		

			// The menu is rebuilt on every right-click.
			currentContextMenu = new AlfaContextMenu(); 
			AlfaUniEntry me = null;

			me = AlfaMenuManager.CreateCopyEntry();
			me.Handler += new ActionHandler(CmCopy);
			me.Enabler += new ItemEnabler(CeCopy);
			currentContextMenu.AddEntry(me);

			me = AlfaMenuManager.CreatePasteEntry();
			me.Handler += new ActionHandler(CmPaste);
			me.Enabler += new ItemEnabler(CePaste);
			currentContextMenu.AddEntry(me);

			currentContextMenu.Show(this, new Point(e.X, e.Y));
		}

		protected void OnDoubleClick(object sender, EventArgs e) {
		}

		void OnItemDrag(object sender, ItemDragEventArgs e) {
		}

		protected void OnDragEnter(object sender, DragEventArgs e) {
			e.Effect = DragDropEffects.Move;
		}

		protected void OnDragLeave(object sender, EventArgs e) {
		}

		void OnDragOver(object sender, DragEventArgs e) {
		}

		void OnDragDrop(object sender, DragEventArgs e) {
		}

		/// <summary>
		/// Copies the selected node's definition as XML wrapped in a DefFragment element. A tag
		/// that is not serializable yields an empty DefFragment. An error while writing leaves text
		/// empty, and that empty string still goes to the clipboard.
		/// </summary>
		private void CmCopy(AlfaUniEntry anEntry) {
			string text = "";
			AlfaXmlWriter writer = null;
			try {
				TreeNode node = this.SelectedNode;
				if (node == null)
					return;

				StringWriter sw = new StringWriter();
				writer = new AlfaXmlWriter(sw);

				writer.WriteStartDocument();
				writer.WriteStartElement("DefFragment");
				if (node.Tag is IAlfaXmlSerializable) {
					IAlfaXmlSerializable nDef = (IAlfaXmlSerializable)node.Tag;
					nDef.WriteXml(writer);
				}
				writer.WriteEndElement();
				writer.WriteEndDocument();
				writer.Flush();

				text = sw.ToString();
			}
			catch (Exception e) {
				AlfaGui.ShowWarning(e.Message);
			}
			finally {
				if (writer != null)
					writer.Close();
			}

			try {
				// Passing true keeps the data on the clipboard after the application exits.
				Clipboard.SetDataObject(text, true);
			}
			catch (Exception e) {
				AlfaGui.ShowWarning(e.Message);
			}
		}

		private void CeCopy(AlfaUniEntry entry) {
			bool isEnabled = false;
			TreeNode node = this.SelectedNode;

			if (node != null) {
				// Copy is enabled only when the tag can write itself as XML.
				if (node.Tag != null && node.Tag is IAlfaXmlSerializable)
					isEnabled = true;
			}
			entry.Enabled = isEnabled;
		}

		/// <summary>
		/// Enables paste whenever the clipboard holds text. The content is checked only in CmPaste,
		/// and clipboard errors leave the entry disabled.
		/// </summary>
		private void CePaste(AlfaUniEntry entry) {
			bool isEnabled = false;

			if (this.SelectedNode != null) {
				try {
					if (Clipboard.GetDataObject().GetDataPresent(DataFormats.Text))
						isEnabled = true;
				}
				catch {}
			}

			entry.Enabled = isEnabled;
		}

		private void CmPaste(AlfaUniEntry anEntry) {
			XmlTextReader reader = null;
			try {
				TreeNode node = this.SelectedNode;
				if (node == null)
					return;

				IDataObject dataObject = Clipboard.GetDataObject();
				// Unicode text is preferred over plain text.
				if (dataObject.GetDataPresent(DataFormats.UnicodeText)) {
					reader = new XmlTextReader(new StringReader((string)dataObject.GetData(DataFormats.UnicodeText)));
				}
				else if (dataObject.GetDataPresent(DataFormats.Text)) {
					reader = new XmlTextReader(new StringReader((string)dataObject.GetData(DataFormats.Text)));
				}
				else {
					return;
				}
				// DTDs are rejected before any element is read.
				reader.DtdProcessing = DtdProcessing.Prohibit;

				// The tag type picks the target: the whole report or one query. Other tags ignore
				// the paste.
				if (node.Tag is GaugeReportDef) {
					PasteInReport(reader, node);
				}
				if (node.Tag is ReportQueryDef) {
					PasteInReportQuery(reader, node);
				}

			}				
			catch (Exception e) {
				AlfaGui.ShowWarning(e.Message);
			}
			finally {
				if (reader != null)
					reader.Close();
			}
		}

		/// <summary>
		/// Reads forward to the first GaugeReportDef element at any depth, which skips the
		/// DefFragment wrapper. After the user confirms, it replaces the working report. The pasted
		/// report keeps the current name.
		/// </summary>
		private void PasteInReport(XmlReader reader, TreeNode aNode) {
			GaugeReportDef report = (GaugeReportDef)aNode.Tag;
			while (reader.Read()) {
				if (reader.NodeType == XmlNodeType.Element) {
					if (reader.Name == "GaugeReportDef") {
						if (!AlfaGui.ShowWarningYesNo("Would you like to replace the content of the report?"))
							return;

						GaugeReportDef report2 = new GaugeReportDef();
						report2.ReadXml(reader);
						report2.Name = report.Name;
						this.report = report2;
						
						BeginUpdate();
						// Passing report2 as the selection target matches no query node, so the
						// report node stays selected and the grid is rebuilt for it.
						BuildReportNode(aNode, report2, report2);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
					
						return;
					}
				}
			}

			// Reached when no GaugeReportDef element was found.
			AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
		}

		/// <summary>
		/// Finds the first Query element and, after the user confirms, replaces the selected query
		/// in the owning report, keeping the old name.
		/// </summary>
		private void PasteInReportQuery(XmlReader reader, TreeNode aNode) {
			GaugeReportDef rd = GetCurrentReport(aNode);

			ReportQueryDef oldQuery = (ReportQueryDef)aNode.Tag;
			while (reader.Read()) {
				if (reader.NodeType == XmlNodeType.Element) {
					if (reader.Name == "Query") {
						if (!AlfaGui.ShowWarningYesNo("Would you like to replace the content of the report query?"))
							return;

						ReportQueryDef query = new ReportQueryDef();
						query.ReadXml(reader);
						query.Name = oldQuery.Name;

						// Matching is by reference. A query that is not the primary one is always
						// stored as the secondary query.
						if (oldQuery == rd.PrimaryQuery)
							rd.PrimaryQuery = query;
						else
							rd.SecondaryQuery = query;
							
						BeginUpdate();
						// Retags the same node with the new query, so later selections and copies
						// use it.
						BuildQueryNode(aNode, query, query);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						
						return;
					}
				}
			}

			AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Disposes the designer-created components, such as the image list, only on an
			// explicit dispose.
			if(disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomGaugeReportDesigner));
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
			this.imageList.Images.SetKeyName(5, "Sql_v10_1");
			this.imageList.Images.SetKeyName(6, "SizeRule");
			this.imageList.Images.SetKeyName(7, "Sql");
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
			// CustomGaugeReportDesigner
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(834, 539);
			this.Controls.Add(this.splitContainer1);
			this.Controls.Add(this.btnPanel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "CustomGaugeReportDesigner";
			this.Text = "Gauge Report Assistant";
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

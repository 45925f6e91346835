/*
 * A modal WinForms dialog that edits a circular roadmap report definition held as XML in a control
 * of the report's view. On load it finds the first Presentation/BusinessGraphics control, reads
 * its XML into the report field and builds a tree with the report at the root and, under it, a
 * connections query node and three query nodes. Selecting a node wraps its tagged definition in a
 * descriptor for the property grid, and edits made there come back through OnNodeChanged. A
 * right-click menu copies the selected definition to the clipboard as XML and pastes XML back,
 * replacing the whole report or one query. Closing with OK validates the shape source and writes
 * the report back to the control's XmlDef.
 */
using System;
using System.Windows.Forms;
using AlfaCore;
using PrideRen;
using BellaTra;
using QuanoLix;
using System.Drawing;
using System.Xml;
using System.IO;
using System.ComponentModel;
using ITPlanSolution;
using System.Data;


namespace ITPlanDesign
{
	public class CircularRoadmapReportDesigner : ReportDesignerBase
	{
		/// <summary>
		/// The definition being edited. It stays null until OnLoad finds a matching control, is
		/// replaced by a report paste, and is serialized back only when the dialog closes with OK.
		/// </summary>
		private ITPlanSolution.CircularRoadmapReportDef report;	

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.TreeView treeView;
		private System.Windows.Forms.ImageList imageList;
		private BellaTra.AlfaPropertyGrid propGrid;
		private System.Windows.Forms.Panel btnPanel;
		private BellaTra.AlfaButtonControl btnCancel;
		private BellaTra.AlfaButtonControl btnOk;
		private System.Windows.Forms.Panel rightPanel;
		private System.Windows.Forms.Panel objectCaptionPanel;
		private System.Windows.Forms.Label captionLabel;


		public CircularRoadmapReportDesigner()
		{
			InitializeComponent();
			// The grid and caption label are passed to the base class, whose helpers
			// SetGridCaption and the error list are used later.
			InitBase(propGrid, captionLabel);
		}

		public CircularRoadmapReportDesigner(AlfaModelSource aMS, AlfaReport aReport) :
				base(aMS, aReport)
		{
			InitializeComponent();

			InitBase(propGrid, captionLabel);
		}

		/// <summary>
		/// Throws AlfaSolutionException when the report's View is empty. Otherwise shows the dialog
		/// modally and disposes it, returning false only for Cancel, so every other dialog result
		/// counts as accepted.
		/// </summary>
		public static bool Start(Control aParent, AlfaModelSource ms, AlfaReport aReport)
		{
			if (aReport.View == "")
			{
				throw new AlfaSolutionException(SolTr.Translate("You must first create a view for the report."));
			}
			
			CircularRoadmapReportDesigner dlg = new CircularRoadmapReportDesigner(ms, aReport);
			DialogResult dlgres = dlg.ShowDialog(aParent);
			dlg.Dispose();
			if(dlgres == DialogResult.Cancel)
				return false;
			return true;
		}

		/// <summary>
		/// If the report has no view yet, one is created first. Only the first control typed
		/// Presentation with subtype BusinessGraphics is used. If none exists, controlDef and
		/// report stay null, the tree stays empty and OnClosing skips saving.
		/// </summary>
		private void OnLoad(object sender,System.EventArgs e)
		{
			AlfaViewDef viewDef = alfaReport.ViewDef;
			if (viewDef == null)
				viewDef = alfaReport.CreateCustomReportView(ms);

			AlfaControlDefArray controls = viewDef.GetAllControls();
			for (int i = 0; i < controls.Count; i++)
			{
				AlfaControlDef ctrlDef = controls[i];
				if (ctrlDef.Type.Equals("Presentation") && ctrlDef.SubType.Equals("BusinessGraphics"))
				{
					controlDef = ctrlDef;
					break;
				}
			}

			if (controlDef != null)
			{
				report = new CircularRoadmapReportDef();
				report.ReadXml(controlDef.XmlDef);
				// The root label and the saved XML take the report's own name, not whatever name
				// the stored XML held.
				report.Name = alfaReport.Name;
				
				RescanTree(null);
			}
		}

		/// <summary>
		/// Edits are made on a deserialized copy, so any close other than OK leaves XmlDef
		/// untouched and the edits are dropped. A validation error keeps the dialog open by setting
		/// e.Cancel.
		/// </summary>
		private void OnClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			if (DialogResult != DialogResult.OK)
				return;

			if (controlDef == null || report == null)
				return;

			try
			{
				report.ShapeSourceDef.Validate();
			}
			catch(AlfaSolutionException ex)
			{
				AlfaGui.ShowError(ex.Message);
				e.Cancel = true;
				return;
			}

			controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
		}

		public TreeNodeCollection Nodes {get{return treeView.Nodes;}}
		protected TreeNode SelectedNode {get{return treeView.SelectedNode;} set{treeView.SelectedNode = value;}}
		protected void BeginUpdate() {treeView.BeginUpdate();}
		protected void EndUpdate() {treeView.EndUpdate();}
		protected TreeNode GetNodeAt(Point aPoint) {return treeView.GetNodeAt(aPoint);}

		private void OnAfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			SetPropertyGridObject(SelectedNode);
			SetGridCaption(SelectedNode);
		}

		/// <summary>
		/// Rebuilds the whole tree from the report field. aSelObj is the definition whose node
		/// should end up selected, matched by reference. Exceptions are added to errors instead of
		/// being shown, and the finally block sets the default cursor on both paths.
		/// </summary>
		public void RescanTree(object aSelObj)
		{
			try
			{
				errors.Clear();

				Cursor oldCursor = this.Cursor;
				this.Cursor = Cursors.WaitCursor;

				BeginUpdate();
				Nodes.Clear();

				reportRoot = Nodes.Add(alfaReport.Name);
				reportRoot.Tag = report;
				reportRoot.ImageKey = "Report";
				reportRoot.SelectedImageKey = "Report";

				BuildReportNode(reportRoot, report, aSelObj);
	
				EndUpdate();

				Cursor = oldCursor;

				reportRoot.Expand();

                // CreateQueryNode or CreateConnectionsQueryNode may already have selected the node
                // matching aSelObj; only when nothing matched does the root become selected.
                if(SelectedNode == null)
				    this.SelectedNode = reportRoot;

                SelectedNode.EnsureVisible();
			}
			catch (Exception ex)
			{
				errors.Add(ex.Message);
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}


		/// <summary>
		/// Fills a node's tag, text and image from the definition's runtime type. The report branch
		/// does not return, so the later type checks still run for it. The connections query node
		/// keeps the text it was given when created.
		/// </summary>
		private void SetNodeProperties(TreeNode aNode, object aSemObj)
		{
			// Report
			if(aSemObj is CircularRoadmapReportDef)
			{
				CircularRoadmapReportDef obj = (aSemObj as CircularRoadmapReportDef);
				aNode.Tag = obj;
				aNode.Text = obj.Name;
				aNode.ImageKey = "Report";
				aNode.SelectedImageKey = "Report";
			}

			// Report queries
			if(aSemObj is ReportQueryDef)
			{
				ReportQueryDef obj = (ReportQueryDef)aSemObj;
				aNode.Tag = obj;
				aNode.Text = GetQueryNodeText(obj);
				aNode.ImageKey = "Sql";
				aNode.SelectedImageKey = "Sql";
				return;
			}

			// Connections Query
			if(aSemObj is PortfolioConnectionsQueryDef)
			{
				PortfolioConnectionsQueryDef obj = aSemObj as PortfolioConnectionsQueryDef;
				aNode.Tag = obj;
				aNode.SelectedImageKey = aNode.ImageKey = "ConnectionQuery";
				return;
			}
		}

		/// <summary>
		/// Chooses the label from the query's Name: "SQ" gives Sector Query, "SHQ" gives Shell
		/// Query, and any other name falls back to Item Query.
		/// </summary>
		private string GetQueryNodeText(ReportQueryDef anObj)
		{
			string res = SolTr.Translate("Item Query");

			switch(anObj.Name)
			{
				case "SQ":
					res = SolTr.Translate("Sector Query");
					break;
				case "SHQ":
					res = SolTr.Translate("Shell Query");
					break;
			}

			return res;
		}

		/// <summary>
		/// Children are always added in this order: connections query, Query, SectorQuery,
		/// ShellQuery. PasteInReport also uses this method to rebuild an existing root in place.
		/// </summary>
		private void BuildReportNode(TreeNode aNode, CircularRoadmapReportDef anObj, object aSelObj)
		{
			aNode.Nodes.Clear();

			SetNodeProperties(aNode, anObj);

			CreateConnectionsQueryNode(aNode, anObj.ConnectionQuery, aSelObj);
			CreateQueryNode(aNode, anObj.Query, aSelObj);
			CreateQueryNode(aNode, anObj.SectorQuery, aSelObj);
			CreateQueryNode(aNode, anObj.ShellQuery, aSelObj);
		}

		private void CreateConnectionsQueryNode(TreeNode aParentNode, PortfolioConnectionsQueryDef aConnectionQuery, object aSelObj)
		{
			TreeNode node = aParentNode.Nodes.Add(SolTr.Translate("Connections Query"));
			if(aConnectionQuery == aSelObj)
				SelectedNode = node;
			SetNodeProperties(node, aConnectionQuery);
		}

		private void CreateQueryNode(TreeNode aParentNode, ReportQueryDef anObj, object aSelObj)
		{
			// The node starts out showing the raw Name. BuildQueryNode then replaces it with the
			// translated label, for example "SHQ" becomes Shell Query. A null query throws here,
			// and RescanTree catches it.
			TreeNode node = aParentNode.Nodes.Add(anObj.Name);
			if(anObj == aSelObj)
				SelectedNode = node;
			BuildQueryNode(node, anObj, aSelObj);
		}

		private void BuildQueryNode(TreeNode aNode, AlfaSearchEntry anObj, object aSelObj)
		{
			aNode.Nodes.Clear();
			SetNodeProperties(aNode, anObj);
		}

		/// <summary>
		/// Walks from aNode up through its ancestors and returns the first node whose Tag's type
		/// equals aType or derives from it, or null once the root is passed without a match. For
		/// example, starting at the Sector Query node with the report type, the node's own tag does
		/// not match, so the walk moves to the root, whose tag matches.
		/// </summary>
		private TreeNode GetCurrentTypeNode(TreeNode aNode, Type aType)
		{
			while(true)
			{
				if (aNode.Tag != null)
				{
					Type foundType = aNode.Tag.GetType();
					if(foundType.Equals(aType) || foundType.IsSubclassOf(aType))
					return aNode;
				}

				if (aNode.Parent == null)
					return null;

				aNode = aNode.Parent;
			}

		}

		private CircularRoadmapReportDef GetCurrentReport(TreeNode aNode)
		{
			TreeNode repNode = GetCurrentTypeNode(aNode, typeof(CircularRoadmapReportDef));
			if (repNode != null)
				return repNode.Tag as CircularRoadmapReportDef;
			return null;
		}

		private void SetPropertyGridObject(TreeNode aNode)
		{
			// The caption is cleared first, so a missing grid or a null node leaves it blank.
			captionLabel.Text = "";

			if (propGrid == null)
				return;

			if (aNode == null)
				return;

			propGrid.SelectedObject = null;

			captionLabel.Text = aNode.Text;

			AlfaObjDescriptor descr = null;
			// Заопльняем PropertyGrid
			if(aNode.Tag is CircularRoadmapReportDef)
			{
				CircularRoadmapReportDef rep = aNode.Tag as CircularRoadmapReportDef;
				// Only the report descriptor also listens for method changes; the query
				// descriptors listen for member changes only.
				descr = new CircularRoadmapReportDescriptor(propGrid, rep);
				propGrid.SelectedObject = descr;
				descr.OnMemberChangeEvent += OnNodeChanged;
				descr.OnMethodChangeEvent += OnNodeChanged;
				return;
			}

			if(aNode.Tag is ReportQueryDef)
			{
				ReportQueryDef qry = (ReportQueryDef)aNode.Tag;
				descr = new ReportQueryBaseDescriptor(propGrid, qry);
				((ReportQueryBaseDescriptor)descr).NameVisible = false;
				propGrid.SelectedObject = descr;
				descr.OnMemberChangeEvent += OnNodeChanged;
				return;
			}

			if(aNode.Tag is PortfolioConnectionsQueryDef)
			{
				PortfolioConnectionsQueryDef qry = aNode.Tag as PortfolioConnectionsQueryDef;
				descr = new PortfolioConnectionsQueryDescriptor(propGrid, qry);
				propGrid.SelectedObject = descr;
				descr.OnMemberChangeEvent += OnNodeChanged;
				return;
			}
		}

		/// <summary>
		/// Handles descriptor change events. A change to Name, ClassName or MapName re-applies
		/// SetNodeProperties so the node label follows the edit. The grid is refreshed after every
		/// change.
		/// </summary>
		public void OnNodeChanged(object sender,AlfaDEventArgs e)
		{
			TreeNode node = SelectedNode;
			if (node == null)
				return;

			// Уведомляем парсеры что был изменен источник
			object parser = SelectedNode.Tag;
			if(parser is IIxviDexInfo) 
				(parser as IIxviDexInfo).TechInfo.ChangeTechInfo();

			CircularRoadmapReportDef rep = GetCurrentReport(node);

			//Настройка атрибута Name, ClassName, MapName
			if(e.Property.Name == "Name" || e.Property.Name == "ClassName" || e.Property.Name == "MapName")
			{
				BeginUpdate();
				SetNodeProperties(SelectedNode, node.Tag);	
				EndUpdate();
			}
			
			propGrid.Refresh();
		}

		/***
		 * Сервисные методы для работы с буфером обмена
		 */
		private void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button != MouseButtons.Right)
				return;
			TreeNode node = GetNodeAt(new Point(e.X,e.Y));
			if(node == null)
				return;

			SelectedNode = node;
			//CreateContextMenu
			currentContextMenu = new AlfaContextMenu();
			AlfaUniEntry item = null;

			item = AlfaMenuManager.CreateCopyEntry();
			item.Handler += CmCopy;
			item.Enabler += CeCopy;
			currentContextMenu.AddEntry(item);

			item = AlfaMenuManager.CreatePasteEntry();
			item.Handler += CmPaste;
			item.Enabler += CePaste;
			currentContextMenu.AddEntry(item);

			currentContextMenu.Show(this, new Point(e.X, e.Y));
		}

		protected void OnDoubleClick(object sender, System.EventArgs e)
		{
		}

		private void OnItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
		}

		protected void OnDragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			e.Effect = DragDropEffects.Move;
		}

		protected void OnDragLeave(object sender, System.EventArgs e)
		{

		}

		private void OnDragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
		}

		private void OnDragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
		}


		/******** СЕРВИСНЫЕ ФУНКЦИИ РАБОТЫ С БУФЕРОМ ОБМЕНА ********/
		private void CmCopy(AlfaUniEntry anEntry)
		{
			string text = "";
			AlfaXmlWriter xmlFragWriter = null;
			try
			{
				TreeNode node = SelectedNode;
				if (node == null)
					return;

				StringWriter writer = new StringWriter();
				xmlFragWriter = new AlfaXmlWriter(writer);
				xmlFragWriter.WriteStartDocument();
				xmlFragWriter.WriteStartElement("DefFragment");
	
				if(node.Tag is IAlfaXmlSerializable)
					((IAlfaXmlSerializable)node.Tag).WriteXml(xmlFragWriter);

				xmlFragWriter.WriteEndElement();
				xmlFragWriter.WriteEndDocument();
				xmlFragWriter.Flush();
				text = writer.ToString();

			}
			catch(Exception ex)
			{
				AlfaGui.ShowWarning(ex.Message);
			}
			finally
            {
				if (xmlFragWriter != null)
					xmlFragWriter.Close();
			}

			try
            {
				Clipboard.SetDataObject(text,true);
			}
			catch(Exception ex)
            {
				AlfaGui.ShowWarning(ex.Message);
			}
		}

		/// <summary>
		/// Copy is enabled only when the selected node's tag can write itself as XML.
		/// </summary>
		private void CeCopy(AlfaUniEntry entry)
		{
			bool enabled = false;
			TreeNode node = SelectedNode;
			if(node != null && node.Tag != null && node.Tag is IAlfaXmlSerializable)
				enabled = true;
			entry.Enabled = enabled;
		}

		/// <summary>
		/// Enables paste whenever a node is selected and the clipboard holds text; the text is not
		/// checked for valid XML here. Clipboard exceptions are swallowed and leave the entry
		/// disabled.
		/// </summary>
		private void CePaste(AlfaUniEntry entry)
		{
			bool enabled = false;
			if(SelectedNode != null)
			{
				try
				{
					IDataObject iData = Clipboard.GetDataObject();
					if (iData.GetDataPresent(DataFormats.Text))
					{
						enabled = true;
					}
				}
				catch
				{
				}
			}
			entry.Enabled = enabled;
		}

		/// <summary>
		/// Reads UnicodeText first and falls back to Text. The tag's type decides the target, so
		/// pasting onto the connections query node does nothing. Parse errors reach the catch block
		/// and are shown as warnings.
		/// </summary>
		private void CmPaste(AlfaUniEntry anEntry)
		{
			XmlTextReader reader = null;
			try
			{
				TreeNode node = SelectedNode;
				if (node == null)
					return;

				IDataObject iData = Clipboard.GetDataObject();
				if(iData.GetDataPresent(DataFormats.UnicodeText))
				{
					reader = new XmlTextReader(new StringReader((String)iData.GetData(DataFormats.UnicodeText)));
				}
				else if (iData.GetDataPresent(DataFormats.Text))
				{
					reader = new XmlTextReader(new StringReader((String)iData.GetData(DataFormats.Text)));
				}
				else
					return;

				// With DTDs prohibited, clipboard text containing a DOCTYPE makes the reader throw
				// instead of processing it.
				reader.DtdProcessing = DtdProcessing.Prohibit;

				if(node.Tag is CircularRoadmapReportDef)
				{
					PasteInReport(reader, node);
				}

				if(node.Tag is ReportQueryDef)
				{
					PasteInReportQuery(reader, node);
				}
			}
			catch(Exception ex)
			{
				AlfaGui.ShowWarning(ex.Message);
			}
			finally
			{
				if(reader != null)
					reader.Close();        
			}
		}

		/// <summary>
		/// Scans forward for the first CircularRoadmapReportDef element at any depth. Declining the
		/// prompt returns without a warning, and reaching the end without that element shows one.
		/// The new report keeps the current name and replaces the report field, so a later OK saves
		/// it.
		/// </summary>
		private void PasteInReport(XmlReader reader, TreeNode aNode)
		{
			CircularRoadmapReportDef cachedRep = aNode.Tag as CircularRoadmapReportDef;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					string name = reader.Name;
					if (name == "CircularRoadmapReportDef")
					{
						if(!AlfaGui.ShowWarningYesNo("Would you like to replace the content of the report?"))
							return;

						CircularRoadmapReportDef newRep = new CircularRoadmapReportDef();
						newRep.ReadXml(reader);

						/* Так как атрибуты Name и ClassName нам не нужны */
						newRep.Name = cachedRep.Name;

						report = newRep;

						BeginUpdate();
						// No child matches newRep, so the current selection (this root) is kept,
						// and SetNodeProperties has already retagged it, letting the grid rebind
						// to the new report.
						BuildReportNode(aNode, newRep, newRep);
						EndUpdate();

						SetPropertyGridObject(SelectedNode);
						return;
					}
				}
			}

			AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
		}

		/// <summary>
		/// Looks for the first Query element. The slot to replace is found by comparing references
		/// with SectorQuery and ShellQuery; any other node replaces the main Query. For example, a
		/// paste onto the Shell Query node sets ShellQuery, and because the name is kept as "SHQ"
		/// the label stays Shell Query.
		/// </summary>
		private void PasteInReportQuery(XmlReader reader, TreeNode aNode)
		{
			CircularRoadmapReportDef cachedRep = GetCurrentReport(aNode);

			ReportQueryDef cachedPD = (ReportQueryDef)aNode.Tag;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					string name = reader.Name;
					if (name == "Query")
					{
						if(!AlfaGui.ShowWarningYesNo("Would you like to replace the content of the report query?"))
							return;

						ReportQueryDef newPD = new ReportQueryDef();
						newPD.ReadXml(reader);

						/* Так как атрибут Name нам не нужен */
						newPD.Name = cachedPD.Name;

						if (cachedRep.SectorQuery == cachedPD)
							cachedRep.SectorQuery = newPD;
						else if (cachedRep.ShellQuery == cachedPD)
							cachedRep.ShellQuery = newPD;
						else
							cachedRep.Query = newPD;

						BeginUpdate();
						BuildQueryNode(aNode, newPD, newPD);
						EndUpdate();

						SetPropertyGridObject(SelectedNode);
						return;
					}
				}
			}
			AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CircularRoadmapReportDesigner));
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
			this.imageList.Images.SetKeyName(5, "SizeRule");
			this.imageList.Images.SetKeyName(6, "Sql");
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
			// CircularRoadmapReportDesigner
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(834, 539);
			this.Controls.Add(this.splitContainer1);
			this.Controls.Add(this.btnPanel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "CircularRoadmapReportDesigner";
			this.Text = "Circular Roadmap Report Assistant";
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
		/// <summary>
		/// Disposes the designer's component container, which owns the image list, before the base
		/// class disposes the form.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
	}
}

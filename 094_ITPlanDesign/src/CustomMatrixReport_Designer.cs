/*
 * Runs a modal editor that holds the SQL commands of one affinity-matrix presentation control as a
 * tree. On load, the control's XML definition is read into a CustomMatrixReportDef. The tree then
 * shows the report root, four fixed SqlGroup nodes (rows, columns, cells and connections) and one
 * node per AlfaSqlStatement. Selecting a node puts a descriptor in the property grid. Drag and
 * drop, the context menu and the clipboard change the group lists and the tree together. When the
 * form closes with OK, the statements are gathered from the tree in display order and written back
 * into the control's XmlDef.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;
using BellaTra;
using PrideRen;
using ITPlanSolution;

namespace ITPlanDesign
{
	/// <summary>
	/// Dialog form built on ReportDesignerBase, which supplies the alfaReport, ms, controlDef,
	/// reportRoot, errors and currentContextMenu members used below.
	/// </summary>
	public class CustomMatrixReport_Designer : ReportDesignerBase
	{
		/// <summary>
		/// The definition being edited. It is replaced as a whole when a report definition is
		/// pasted onto the root node.
		/// </summary>
		private ITPlanSolution.CustomMatrixReportDef		report        = null;
		/// <summary>
		/// Tree-only wrapper that gathers the statements of one command type. Name is both the node
		/// text and the Type value given to statements added to the group.
		/// </summary>
		private class SqlGroup
		{
			public AlfaSqlStatementArray Queries = null;
			public string Name = "";
			public string Caption = "";

			public SqlGroup(string aName, string aCaption, AlfaSqlStatementArray aQueries)
			{
				Name    = aName;
				Caption = aCaption;
				Queries = aQueries;
			}
		}
		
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

		/// <summary>
		/// Maps each indicator type reference to "EvaluationName/IndicatorName", for example
		/// "Risk/Impact". It is filled by CreateIndicatorHash.
		/// </summary>
		private Hashtable  indTypeHash = new Hashtable();
		/// <summary>
		/// Maps each evaluation type name to an AlfaStrArray of its indicator type names.
		/// </summary>
		private Hashtable  evTypeHash  = new Hashtable();
		
		public CustomMatrixReport_Designer() : base()
		{
			InitializeComponent();
			// InitBase is called after InitializeComponent so that the grid and label it receives
			// already exist.
			base.InitBase(propGrid,captionLabel);
		}
		
		public CustomMatrixReport_Designer(AlfaModelSource aMS, AlfaReport aReport) : base(aMS, aReport)
		{
			InitializeComponent();
			base.InitBase(propGrid,captionLabel);
		}
		//-----------------------------------------------------------------------------
		public static bool Start(Control aParent, AlfaModelSource ms, AlfaReport aReport)
		{
			// A report without a view cannot host the matrix control, so the dialog refuses to
			// open.
			if (aReport.View == "")
			{
				throw new AlfaSolutionException(ITPlanSolution.SolTr.Translate("You must first create a view for the report."));
			}

			CustomMatrixReport_Designer anAssistant = new CustomMatrixReport_Designer(ms, aReport);

			DialogResult res = anAssistant.ShowDialog(aParent);
			// A form shown with ShowDialog is not disposed when it closes, so it is disposed here
			// after the result is read.
			anAssistant.Dispose();

			//	If we want to change something.
			if (res == DialogResult.Cancel)
				return false;
			else
				return true;
		}

		//---------------------------------------------------------------------------------------
		private void OnLoad(object sender, System.EventArgs e)
		{
			// The indicator tables are built before anything else on load, because they come from
			// a fresh data set query.
			CreateIndicatorHash();

			AlfaViewDef viewDef = alfaReport.ViewDef;
			// A report with no view definition gets a custom report view created on the spot.
			if (viewDef == null)
				viewDef = alfaReport.CreateCustomReportView(this.ms);

			//	Find the affinity matrix control.
			AlfaControlDefArray controls = viewDef.GetAllControls();
			// Only the first control whose Type is "Presentation" and SubType is "AffinityMatrix"
			// is used. If none matches, controlDef stays null, the tree stays empty and OnClosing
			// saves nothing.
			for (int j = 0; j < controls.Count; j++)
			{
				AlfaControlDef control = controls[j];
				if (control.Type.Equals("Presentation") && control.SubType.Equals("AffinityMatrix"))
				{
					controlDef = control;
					break;
				}
			}

			if (controlDef != null)
			{
				report = new ITPlanSolution.CustomMatrixReportDef();
				report.ReadXml(controlDef.XmlDef);
				RescanTree(null);
			}
		}
		//-----------------------------------------------------------------------------
		private void CreateIndicatorHash()
		{
			// Selects the evaluation and indicator type names, with an inner join from
			// IndicatorType to its EvaluationType through REFSTR. Each row's Reference is the
			// indicator type.
			AlfaSql sql = new AlfaSql("IndicatorType", "EvaluationType.Name,IndicatorType.Name");
			sql.Join = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
			AlfaDataSet ds = ms.GetDataSet(sql);

			int evTypeName  = ds.GetColIndex("EvaluationType.Name");
			int indTypeName = ds.GetColIndex("IndicatorType.Name");

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaReference indTypeRef = ds[i].Reference;
				string evTypeStr  = ds[i].GetString(evTypeName, false);
				string indTypeStr = ds[i].GetString(indTypeName, false);
				string key   = evTypeStr + "/" + indTypeStr;

				// A repeated reference overwrites its earlier key.
				indTypeHash[indTypeRef] = key;

				AlfaStrArray indList = (AlfaStrArray)evTypeHash[evTypeStr];
				// The list for an evaluation name is created the first time that name is seen.
				if (indList == null)
				{
					indList = new AlfaStrArray();
					evTypeHash[evTypeStr] = indList;
				}
				indList.Adjoin(indTypeStr);
			}
		}
		//-----------------------------------------------------------------------------
		private void OnClosing(object sender, FormClosingEventArgs e)
		{
			// Only an OK close with a loaded matrix control writes anything back. Cancel leaves
			// controlDef.XmlDef untouched.
			if ((DialogResult == DialogResult.OK) && (controlDef != null) && (report != null))
			{
				AlfaSqlStatementArray tmp = new AlfaSqlStatementArray();
				// The command list is rebuilt from the tree, not from report.Commands, so the node
				// order (rows, columns, cells, connections, then order within each group) becomes
				// the saved order.
				GetSqlCommands(reportRoot, tmp);
				report.Commands = tmp;

				controlDef.XmlDef = report.GetDefAsString();
			}
		}
		//-----------------------------------------------------------------------------
		private void GetSqlCommands(TreeNode aNode, AlfaSqlStatementArray tmp)
		{
			// Depth-first, pre-order walk that collects every node whose Tag is an
			// AlfaSqlStatement. Report and group nodes add nothing themselves.
			if (aNode.Tag is AlfaSqlStatement)
				tmp.Add((AlfaSqlStatement)aNode.Tag);

			for (int i = 0; i < aNode.Nodes.Count; i++)
				GetSqlCommands(aNode.Nodes[i], tmp);
		}
		//-----------------------------------------------------------------------------
		public TreeNodeCollection Nodes 
		{
			get { return treeView.Nodes; }
		}
		//-----------------------------------------------------------------------------
		protected TreeNode SelectedNode
		{
			get 
			{
				return treeView.SelectedNode;
			}

			set
			{
				treeView.SelectedNode = value;
			}
		}				
		//-----------------------------------------------------------------------------
		protected void BeginUpdate()
		{
			treeView.BeginUpdate();
		}
		//-----------------------------------------------------------------------------
		protected void EndUpdate()
		{
			treeView.EndUpdate();
		}
		//-----------------------------------------------------------------------------
		protected TreeNode GetNodeAt(System.Drawing.Point aPoint)
		{
			return treeView.GetNodeAt(aPoint);
		}
		
		//-----------------------------------------------------------------------------
		private void OnAfterSelect(object sender, TreeViewEventArgs e)
		{		
			// Fills the property grid and the caption for the newly selected node.
			SetPropertyGridObject(SelectedNode);
			SetGridCaption(SelectedNode);
		}

		//-----------------------------------------------------------------------------
		public void RescanTree(object aSelObj)
		{
			try
			{
				errors.Clear();

				//	Wait cursor.
				Cursor oldCursor = this.Cursor;
				this.Cursor = Cursors.WaitCursor;

				BeginUpdate();
		
				Nodes.Clear();

				// The root shows the AlfaReport name, not a name from the definition.
				reportRoot = Nodes.Add(alfaReport.Name);
				reportRoot.Tag  = report;
                reportRoot.ImageKey = "Report";
                reportRoot.SelectedImageKey = "Report";

				BuildReportNode(reportRoot, report, aSelObj);
				
				EndUpdate();

				this.Cursor = oldCursor;
		
				reportRoot.Expand();
				
				// With no match for aSelObj, the root becomes the selected node.
				if (SelectedNode == null)
					SelectedNode = reportRoot;

				SelectedNode.EnsureVisible();
			}
			catch (Exception ex)
			{			
				// Any failure during the rebuild is recorded in errors rather than shown. The
				// cursor is then reset to the default, not to the saved one.
				errors.Add(ex.Message);
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}
		
		//-----------------------------------------------------------------------------
		private void SetNodeProperties(TreeNode aNode, object aSemObj)
		{
			if (aSemObj is ITPlanSolution.CustomMatrixReportDef)
			{
				ITPlanSolution.CustomMatrixReportDef tmpReport = (ITPlanSolution.CustomMatrixReportDef)aSemObj;
				aNode.Tag   = tmpReport;
				aNode.ImageKey  = "Report";
				aNode.SelectedImageKey  = "Report";
			}

			if (aSemObj is CustomMatrixReport_Designer.SqlGroup)
			{
				CustomMatrixReport_Designer.SqlGroup tmpCmd = (CustomMatrixReport_Designer.SqlGroup)aSemObj;
				aNode.Tag   = tmpCmd;
				aNode.Text      = tmpCmd.Name;
				aNode.ImageKey = "Item";
				aNode.SelectedImageKey = "Item";
			}

			if (aSemObj is AlfaSqlStatement)
			{
				AlfaSqlStatement tmpRepQuery = (AlfaSqlStatement)aSemObj;
				aNode.Tag   = tmpRepQuery;
				// A statement node shows the statement's ToString, which replaces the Name used
				// when the node was inserted.
				aNode.Text      = tmpRepQuery.ToString();
				aNode.ImageKey  = "Sql";
				aNode.SelectedImageKey  = "Sql";
			}
		}

		//-----------------------------------------------------------------------------
		private void BuildReportNode(TreeNode aNode, ITPlanSolution.CustomMatrixReportDef anObj, object aSelObj)
		{
			aNode.Nodes.Clear();
			SetNodeProperties(aNode, anObj);

			
			SqlGroup group = null;

			//	--------------------------------------------
			//	Rows
			group = new SqlGroup("RowQuery", ITPlanSolution.SolTr.Translate("Rows"), anObj.Commands.GetByType("RowQuery"));
			CreateSqlGroupNode(aNode, group, aSelObj);

			//	--------------------------------------------
			//	Columns
			group = new SqlGroup("ColumnQuery", ITPlanSolution.SolTr.Translate("Columns"), anObj.Commands.GetByType("ColumnQuery"));
			CreateSqlGroupNode(aNode, group, aSelObj);

			//	--------------------------------------------
			//	Cells
			group = new SqlGroup("CellQuery", ITPlanSolution.SolTr.Translate("Cells"), anObj.Commands.GetByType("CellQuery"));
			CreateSqlGroupNode(aNode, group, aSelObj);

			//	--------------------------------------------
			//	Connections
			group = new SqlGroup("ConnectionQuery", ITPlanSolution.SolTr.Translate("Connections"), anObj.Commands.GetByType("ConnectionQuery"));
			CreateSqlGroupNode(aNode, group, aSelObj);
			

		}

		//-----------------------------------------------------------------------------
		private int GetInsertPosition(TreeNode aParentNode, AlfaSqlStatement anObj)
		{
			int pos = 0;
			for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
			{
				if (aParentNode.Nodes[i].Tag is AlfaSqlStatement)
				{
					pos = i + 1;
					break;
				}
			}

			return pos;
		}
		
		//-----------------------------------------------------------------------------
		private void CreateSqlGroupNode(TreeNode aParentNode, SqlGroup anObj, object aSelObj)
		{
			// A group never matches aSelObj in RescanTree, because its SqlGroup is created fresh
			// on each build.
			TreeNode node = aParentNode.Nodes.Add(anObj.Name);
			if (anObj == aSelObj)
				SelectedNode = node;

			BuildSqlGroupNode(node, anObj, aSelObj);
		}
		//-----------------------------------------------------------------------------
		private void BuildSqlGroupNode(TreeNode aNode, SqlGroup anObj, object aSelObj)
		{
			aNode.Nodes.Clear();
			SetNodeProperties(aNode, anObj);

			for (int i = 0; i < anObj.Queries.Count; i++)
			{
				AlfaSqlStatement tmpRepQuery = anObj.Queries[i];
				CreateQueryNode(aNode, tmpRepQuery, aSelObj);
			}
		}
		//-----------------------------------------------------------------------------
		private void CreateQueryNode(TreeNode aParentNode, AlfaSqlStatement anObj, object aSelObj)
		{
			// The node is inserted with the statement's Name. BuildQueryNode then replaces that
			// text through SetNodeProperties.
			int pos = GetInsertPosition(aParentNode, anObj);
			TreeNode node = aParentNode.Nodes.Insert(pos, anObj.Name);
			if (anObj == aSelObj)
				SelectedNode = node;

			BuildQueryNode(node, anObj, aSelObj);
		}
		//-----------------------------------------------------------------------------
		private void BuildQueryNode(TreeNode aNode, AlfaSqlStatement anObj, object aSelObj)
		{
			aNode.Nodes.Clear();
			SetNodeProperties(aNode, anObj);
		}

		//-----------------------------------------------------------------------------
		private TreeNode GetCurrentTypeNode(TreeNode aNode, Type aType)
		{
			while (aNode != null)
			{
				if (aNode.Tag != null)
				{
					Type type = aNode.Tag.GetType();
					if (type.Equals(aType) || type.IsSubclassOf(aType))
						return aNode;
				}
				
				if (aNode.Parent == null)
					return null;
				else
					aNode = aNode.Parent;
			}

			return null;
		}
		//-----------------------------------------------------------------------------
		private TreeNode GetCurrentReportNode(TreeNode aNode)
		{
			return GetCurrentTypeNode(aNode, typeof(CustomMatrixReportDef));
		}

		//-----------------------------------------------------------------------------
		private CustomMatrixReportDef GetCurrentReport(TreeNode aNode)
		{
			TreeNode tmp = GetCurrentTypeNode(aNode, typeof(CustomMatrixReportDef));
			if (tmp != null)
				return (CustomMatrixReportDef)tmp.Tag;
			else 
				return null;
		}

		

			
		//-----------------------------------------------------------------------------
		private bool HasParent(TreeNode aNode, TreeNode aParentNode)
		{
			bool result = false;
			while (aNode != null)
			{
				if (aNode.Parent == aParentNode)   
				{
					result = true;
					break;
				}
				
				aNode = aNode.Parent;
			}
			return result;

		}

		//-----------------------------------------------------------------------------
		private void SetPropertyGridObject(TreeNode aNode)
		{
			// The caption is cleared first, so a missing grid or node leaves it empty.
			captionLabel.Text = "";

			if (propGrid == null)
				return;

			if (aNode == null)
				return;

			propGrid.SelectedObject = null;
			captionLabel.Text = aNode.Text;

			AlfaObjDescriptor desc = null;

			if (aNode.Tag is ITPlanSolution.CustomMatrixReportDef)
			{
				ITPlanSolution.CustomMatrixReportDef cmReport =	(ITPlanSolution.CustomMatrixReportDef)aNode.Tag;
				desc = new CustomMatrixReportDescriptor(propGrid, cmReport);
				propGrid.SelectedObject = desc;

				desc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				// Report descriptors also report method changes, but statement descriptors report
				// only member changes.
				desc.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
			else
			{
				if (aNode.Tag is AlfaSqlStatement)
				{
					AlfaSqlStatement sqlCmd = (AlfaSqlStatement)aNode.Tag;
					desc = new AlfaSqlStatementDescriptor(propGrid, sqlCmd);
					propGrid.SelectedObject = desc;

					desc.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				}
			}
		}
		//-----------------------------------------------------------------------------
		public void OnNodeChanged(object sender, AlfaDEventArgs e)
		{
			TreeNode aNode = SelectedNode;
			if (aNode == null)
				return;

			object selObj = SelectedNode.Tag;
			
			if (selObj is IIxviDexInfo)
				((IIxviDexInfo)selObj).TechInfo.ChangeTechInfo();


			CustomMatrixReportDef tmpRep = GetCurrentReport(aNode);

			if ((e.Property.Name == "Name") || (e.Property.Name == "ClassName"))
			{
				BeginUpdate();
				// Text is reset through SetNodeProperties, which for a statement uses its
				// ToString.
				SetNodeProperties(SelectedNode, aNode.Tag);
				EndUpdate();
			}
			
			propGrid.Refresh();
		}

		//-----------------------------------------------------------------------------
		private void OnMouseDown(object sender, MouseEventArgs e)
		{
			// Only a right click builds a menu. The clicked node is selected first, so every
			// handler acts on SelectedNode.
			if (e.Button != MouseButtons.Right)
				return;

			TreeNode node = GetNodeAt(new System.Drawing.Point(e.X, e.Y));
			if (node == null)
				return;

			SelectedNode = node;
			currentContextMenu = new AlfaContextMenu();
			AlfaUniEntry entry = null;

			// Group nodes get "Add New Query". Statement nodes get Cut and Delete. Every node gets
			// Copy and Paste.
			if (!(node.Tag is CustomMatrixReportDef) && (node.Tag is SqlGroup))
			{
				//New query subemnu.
				entry = new AlfaUniEntry("addNewQuery", ITPlanSolution.SolTr.Translate("Add New Query"), null, false);
				entry.Handler += new ActionHandler(CmAddNewQuery);
				currentContextMenu.Entries.Add(entry);
				currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
			}

			if (!(node.Tag is CustomMatrixReportDef) && !(node.Tag is SqlGroup))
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

			if (!(node.Tag is CustomMatrixReportDef) && !(node.Tag is SqlGroup))
			{
				entry = AlfaMenuManager.CreateDeleteEntry();
				entry.Handler += new ActionHandler(CmDelete);
				entry.Enabler += new ItemEnabler(CeDelete);
				currentContextMenu.AddEntry(entry);
			}

			currentContextMenu.Show(this, new Point(e.X, e.Y));
		}

		//	-----------------------------------------------------------------------------
		protected void OnDoubleClick(object sender, System.EventArgs e)
		{
		}

		//-----------------------------------------------------------------------------
		private void OnItemDrag(object sender, ItemDragEventArgs e)
		{
			// Only statement nodes can be dragged. The TreeNode itself is the drag data, which is
			// why drop targets look for the "System.Windows.Forms.TreeNode" format.
			if (e.Button == MouseButtons.Right)
				return;

			TreeNode node = (TreeNode)e.Item;
			if (node.Tag == null || node.Tag is string)
				return;

			if (node.Tag is AlfaSqlStatement)
			{
                SelectedNode = node;
				DoDragDrop(e.Item, DragDropEffects.Copy | DragDropEffects.Move);
			}
		}
		
		//-----------------------------------------------------------------------------
		protected void OnDragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			e.Effect = DragDropEffects.Move;
		}

		//-----------------------------------------------------------------------------
		protected void OnDragLeave(object sender, System.EventArgs e)
		{
		}
		
		//-----------------------------------------------------------------------------
		private void OnDragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			e.Effect = DragDropEffects.None;
			
			Point pt = this.PointToClient(new Point(e.X, e.Y));
			TreeNode destNode = GetNodeAt(pt);
			if (destNode == null)
				return;
	
			//	Scroll the window when the node is dragged over.
			int scroll1 = Height - pt.Y;
			if (scroll1 < Height / 2 && scroll1 > 0)
			{
				TreeNode prevNode = GetNodeAt(pt);
				if (prevNode.NextVisibleNode != null)					
					prevNode.NextVisibleNode.EnsureVisible();
			}
			if (scroll1 > Height / 2 && scroll1 < Height)
			{
				TreeNode nextNode = GetNodeAt(pt);
				if (nextNode.PrevVisibleNode != null)
					nextNode.PrevVisibleNode.EnsureVisible();
			}

			if (e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false))
			{
				TreeNode srcNode = (TreeNode)e.Data.GetData("System.Windows.Forms.TreeNode");
				
				try
				{
					if (srcNode.Tag == null || srcNode.Tag is string)  //Check if data is valid
						return;
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.Message);
					return;
				}

				//	Sql Query move
				if (srcNode.Tag is AlfaSqlStatement)
				{
					if (destNode.Tag is CustomMatrixReport_Designer.SqlGroup)
						e.Effect = ((e.KeyState & 8) > 0) ? DragDropEffects.Copy : DragDropEffects.Move;

					if (destNode.Tag is AlfaSqlStatement && srcNode.Parent == destNode.Parent)
						e.Effect = DragDropEffects.Move;
				}
			}
		}
		
		//-----------------------------------------------------------------------------
		private void OnDragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false))
			{
				Point pt = this.PointToClient(new Point(e.X, e.Y));
				TreeNode destNode = GetNodeAt(pt);
				if (destNode == null)
					return;

				TreeNode srcNode = (TreeNode)e.Data.GetData(typeof(System.Windows.Forms.TreeNode));
				if (srcNode == null)
					return;
				
				// A target with no Tag is ignored.
				if (destNode == null || destNode.Tag == null)
					return;

				//-----------Drop Sql Queries
				if (srcNode.Tag is AlfaSqlStatement)
				{
					DropQueryNode(srcNode, destNode, e);
				}
			}
		}

		//-----------------------------------------------------------------------------
		private void DropQueryNode(TreeNode aSrcNode, TreeNode aDestNode, DragEventArgs e)
		{
			if (aSrcNode == aDestNode)
				return;
			
			AlfaSqlStatement srcObj = (AlfaSqlStatement)aSrcNode.Tag;
			AlfaSqlStatement dstObj = null;

			if (aSrcNode.Parent == aDestNode.Parent && aDestNode.Tag is AlfaSqlStatement && aSrcNode.Parent.Tag is SqlGroup)
			{
				//	Move
				if (e.Effect == DragDropEffects.Move) 
				{
					SqlGroup group = (SqlGroup)aSrcNode.Parent.Tag;
		
					dstObj = (AlfaSqlStatement)aDestNode.Tag;

					// Example: queries [A,B,C], A dropped on C: i1=0, i2=2. Removing gives [B,C],
					// and inserting at 2 gives [B,C,A]. The node moves the same way, because pos
					// is C's index taken before A is removed.
					int i1 = group.Queries.IndexOfObject(srcObj);
					int i2 = group.Queries.IndexOfObject(dstObj);					

					if (i1 != -1 && i2 != -1)
					{
						group.Queries.RemoveAt(i1);
						group.Queries.Insert(i2, srcObj);
						

						BeginUpdate();

						int pos = aDestNode.Index;
			
						aSrcNode.Remove();
						aDestNode.Parent.Nodes.Insert(pos,  aSrcNode);
						SelectedNode = aSrcNode;
				
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
					}
				}

				return;
			}


			//	Move
			if (e.Effect == DragDropEffects.Move) 
			{
				// Dropping a statement onto its own group changes nothing.
				if (aDestNode.Tag is SqlGroup && aDestNode == aSrcNode.Parent)
					return;

				//	Perform move.
				if (!AlfaGui.ShowInfoYesNo(string.Format(ITPlanSolution.SolTr.Translate("Are you sure that you want to move query '{0}' to '{1}'?"), aSrcNode.Text, aDestNode.Text), "Designer"))
					return;

				dstObj = srcObj;

				// A move keeps the same statement object and only changes which group list holds
				// it.
				if (aSrcNode.Parent.Tag is SqlGroup)
					((SqlGroup)aSrcNode.Parent.Tag).Queries.Remove(srcObj);
			}
			else
			{
				//	From copy.
				dstObj = new AlfaSqlStatement();
				// A copy is a fresh statement filled through an XML round trip. In a group it gets
				// a name unique within that group.
				XmlSerializableUtils.Copy(srcObj, "Query", dstObj);

				if (aDestNode.Tag is SqlGroup)
					dstObj.Name = ((SqlGroup)aDestNode.Tag).Queries.GetUniqueName(dstObj.Name);
			}

			if (aDestNode.Tag is SqlGroup)
			{
				// The statement's Type follows its new group, so it is saved under that command
				// type.
				dstObj.Type = ((SqlGroup)aDestNode.Tag).Name;
				((SqlGroup)aDestNode.Tag).Queries.Add(dstObj);
			}
			
			BeginUpdate();
			if (e.Effect == DragDropEffects.Move) 
			{
				// A moved node is appended at the end of the target. A copy goes in through
				// CreateQueryNode, which also selects it.
				aSrcNode.Remove();
				aDestNode.Nodes.Add(aSrcNode);
			}
			else
			{
				//	From copy.
				CreateQueryNode(aDestNode, dstObj, dstObj);
			}
			aDestNode.Expand();
			EndUpdate();
			SetPropertyGridObject(SelectedNode);
		}
		
		//-----------------------------------------------------------------------------
		private void CmCut(AlfaUniEntry anEntry)
		{
			// Copy runs before Delete, so if the delete confirmation is declined, the clipboard
			// still holds the copy.
			CmCopy(anEntry); 
			CmDelete(anEntry);
		}

		//-----------------------------------------------------------------------------
		private void CeCut(AlfaUniEntry entry)
		{
			// Cut is enabled under the same rule as Delete, which is the rule for Copy.
			CeDelete(entry);
		}

		//-----------------------------------------------------------------------------
		private void CmCopy(AlfaUniEntry anEntry)
		{
			// Serializes the selected node's object inside a "DefFragment" root element to a UTF-8
			// string and puts it on the clipboard as text. A node whose Tag is not
			// IAlfaXmlSerializable yields an empty fragment.
			string str = "";
			AlfaXmlWriter writer = null;
			StreamReader streamReader = null;
			try
			{
				TreeNode node = SelectedNode;
				if (node == null)
					return;

				MemoryStream stream = new MemoryStream();
				writer = new AlfaXmlWriter(stream, System.Text.Encoding.UTF8);
				writer.WriteStartDocument();
				writer.WriteStartElement("DefFragment");
			
				if (node.Tag is IAlfaXmlSerializable)
					((IAlfaXmlSerializable)node.Tag).WriteXml(writer);

				writer.WriteEndElement();
				writer.WriteEndDocument();
				writer.Flush();
	
				stream.Position = 0;
				streamReader = new StreamReader(stream, System.Text.Encoding.UTF8);
				str = streamReader.ReadToEnd();
			}
			catch (Exception ex)
			{
				AlfaGui.ShowWarning(ex.Message);
			}
			finally
			{
				if (writer != null)
					writer.Close();

				if (streamReader != null)
					streamReader.Close();
			}

			try	
			{
				// The second argument keeps the data on the clipboard after the application exits.
				Clipboard.SetDataObject(str, true);
			}
			catch (Exception ec)
			{
				AlfaGui.ShowWarning(ec.Message);
			}
		}

		//-----------------------------------------------------------------------------
		private void CeCopy(AlfaUniEntry entry)
		{
			// Copy is enabled only when the selected node's Tag can write itself as XML.
			bool val = false;

			TreeNode node = SelectedNode;
			if (node != null && node.Tag != null && node.Tag is IAlfaXmlSerializable)
				val = true;

			entry.Enabled = val;
		}	

		//-----------------------------------------------------------------------------
		private void CePaste(AlfaUniEntry entry)
		{
			bool val = false;

			if (SelectedNode != null)
			{
				try 
				{
					// Clipboard access can throw, and a failure simply leaves Paste disabled.
					bool dataPresent = Clipboard.GetDataObject().GetDataPresent(DataFormats.Text);
					if (dataPresent == true)
						val = true;
				}
				catch 
				{
				}
			}

			entry.Enabled = val;
		}		

		//-----------------------------------------------------------------------------
		private void CmPaste(AlfaUniEntry anEntry)
		{
			System.Xml.XmlTextReader reader = null;
			try
			{
				TreeNode node =  SelectedNode;   
				if (node == null)
					return;

				IDataObject dataObject = Clipboard.GetDataObject();						
				// Unicode text is preferred. Plain text is the fallback, and with neither format
				// present nothing happens.
				if (dataObject.GetDataPresent(DataFormats.UnicodeText))
				{
					String str = (String)dataObject.GetData(DataFormats.UnicodeText);
					reader = new System.Xml. XmlTextReader(new System.IO.StringReader(str));	
				}
				else
					if (dataObject.GetDataPresent(DataFormats.Text))
				{
					String str = (String)dataObject.GetData(DataFormats.Text);
					reader = new System.Xml. XmlTextReader(new System.IO.StringReader(str));
				}
				else
					return;

				// DTDs are refused before any pasted XML is read.
				reader.DtdProcessing = System.Xml.DtdProcessing.Prohibit;

				// The paste target depends on the selected node's Tag: the report root replaces
				// the whole definition, a statement is replaced in place, and a group receives a
				// new statement.
				if (node.Tag is CustomMatrixReportDef)
					PasteInReport(reader, node);

				if (node.Tag is AlfaSqlStatement)
					PasteInReportQuery(reader, node);

				if (node.Tag is SqlGroup)
					PasteInQueriesGroup(reader, node);

			}
			catch (Exception ex)
			{
				AlfaGui.ShowWarning(ex.Message);
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
		}
				
		//-----------------------------------------------------------------------------
		private void PasteInReport(System.Xml.XmlReader reader, TreeNode aNode)
		{
			// This local shadows the report field, which is why the replacement below is assigned
			// through this.report.
			CustomMatrixReportDef report = (CustomMatrixReportDef)aNode.Tag;

			while (reader.Read())
			{
				// The reader scans forward to the first CustomMatrixReportDef element. If there is
				// none, the warning below is shown.
				if ((reader.NodeType == System.Xml.XmlNodeType.Element) && (reader.Name == "CustomMatrixReportDef"))
				{
					if (!AlfaGui.ShowWarningYesNo(ITPlanSolution.SolTr.Translate("Would you like to replace the content of the report?")))
						return;

					ITPlanSolution.CustomMatrixReportDef orWiz = new ITPlanSolution.CustomMatrixReportDef();
					orWiz.ReadXml(reader);
					// The field must point at the pasted definition, so later rebuilds and
					// OnClosing use it.
					this.report = orWiz;

					BeginUpdate();
					BuildReportNode(aNode, orWiz, orWiz);
					EndUpdate();
					SetPropertyGridObject(SelectedNode);
					return;
				}
			}
			AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
		}

		//-----------------------------------------------------------------------------
		private void PasteInQueriesGroup(System.Xml.XmlReader reader, TreeNode aNode)
		{
			CustomMatrixReportDef report = GetCurrentReport(aNode);

			SqlGroup group = (SqlGroup)aNode.Tag;

			while (reader.Read())
			{
				if ((reader.NodeType == System.Xml.XmlNodeType.Element) && (reader.Name == "SqlCommand"))
				{
					AlfaSqlStatement repQuery = new AlfaSqlStatement();
					repQuery.ReadXml(reader);
					// The pasted statement gets a unique name within the group and takes the
					// group's type.
					repQuery.Name = group.Queries.GetUniqueName(repQuery.Name);
					repQuery.Type = group.Name;
					
					group.Queries.Add(repQuery);

					BeginUpdate();

					CreateQueryNode(aNode, repQuery, repQuery);

					EndUpdate();

					SetPropertyGridObject(SelectedNode);
					return;
				}
			}
			AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
		}

		//-----------------------------------------------------------------------------
		private void PasteInReportQuery(System.Xml.XmlReader reader, TreeNode aNode)
		{
			CustomMatrixReportDef report = GetCurrentReport(aNode);

			// A statement node's parent is always a group node, built by BuildSqlGroupNode or by a
			// drop into a group.
			SqlGroup group = (SqlGroup)aNode.Parent.Tag;
			AlfaSqlStatement oldRepQuery = (AlfaSqlStatement)aNode.Tag;

			while (reader.Read())
			{
				if ((reader.NodeType == System.Xml.XmlNodeType.Element) && (reader.Name == "SqlCommand"))
				{
					if (!AlfaGui.ShowWarningYesNo(ITPlanSolution.SolTr.Translate("Would you like to replace the content of the report query?")))
						return;

					AlfaSqlStatement repQuery = new AlfaSqlStatement();
					repQuery.ReadXml(reader);
					// The replacement keeps the old name and the same index in the group, so only
					// the content changes.
					repQuery.Name = oldRepQuery.Name;

					int pos = group.Queries.IndexOfObject(oldRepQuery);
					group.Queries.RemoveAt(pos);
					group.Queries.Insert(pos, repQuery);

					BeginUpdate();
					BuildQueryNode(aNode, repQuery, repQuery);
					EndUpdate();

					SetPropertyGridObject(SelectedNode);
					return;
				}
			}
			AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
		}

		//-----------------------------------------------------------------------------
		private void CmDelete(AlfaUniEntry anEntry)
		{

			TreeNode selNode = SelectedNode;
			if (selNode == null)
				return;

			// Deleting requires the node to lie under a report node.
			CustomMatrixReportDef tmpReport = GetCurrentReport(selNode);
			if (tmpReport == null)
				return;

			if (selNode.Tag is AlfaSqlStatement)
			{
				if (!AlfaGui.ShowWarningYesNo(ITPlanSolution.SolTr.Translate("Would you like to delete the query?")))
					return;

				AlfaSqlStatement repQuery = (AlfaSqlStatement)selNode.Tag;

				// The statement leaves its group list before its node is removed, so the tree and
				// the list stay in step.
				if (selNode.Parent.Tag is SqlGroup)
					((SqlGroup)selNode.Parent.Tag).Queries.RemoveObject(repQuery);
			}
			
			
			DeleteOneNode(selNode);
		}

		//-----------------------------------------------------------------------------
		private void CeDelete(AlfaUniEntry entry)
		{
			CeCopy(entry);
		}		

		//-----------------------------------------------------------------------------
		private void DeleteOneNode(TreeNode aNode)
		{
			BeginUpdate();
			// Selection moves to the next sibling or, for a last child, to the parent, so the tree
			// never loses its selection.
			TreeNode parentNode = aNode.NextNode;
			
			if (parentNode == null)
				parentNode = aNode.Parent ;

			aNode.Remove();

			if (parentNode != null)
			{
				SelectedNode = parentNode;
				SelectedNode.EnsureVisible();
			}
			EndUpdate();
		}

		//-----------------------------------------------------------------------------
		protected void CmAddNewQuery(AlfaUniEntry anEntry)
		{
			try
			{
				if (SelectedNode == null || SelectedNode.Tag == null)
					return;

				// Add New Query is offered only on group nodes, so the Tag here is a SqlGroup.
				SqlGroup group = (SqlGroup)SelectedNode.Tag;

				AlfaSqlStatement repQuery = new AlfaSqlStatement();
				// Names come from "Query" made unique within the group. Type is set to the group
				// name so the new statement saves under that command type.
				repQuery.Name = group.Queries.GetUniqueName("Query");
				repQuery.Type = group.Name;

				group.Queries.Add(repQuery);

				BeginUpdate();

				// Passing the statement as aSelObj selects the new node, so the grid then shows
				// it.
				CreateQueryNode(SelectedNode, repQuery, repQuery);

				if (SelectedNode != null)
					SelectedNode.EnsureVisible();

				EndUpdate();

				SetPropertyGridObject(SelectedNode);
			}
			catch (Exception ex)
			{
				AlfaGui.ShowError(ex.Message);
			}
		}
		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Disposes the designer container, which owns the image list, before the base form is
			// disposed.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomMatrixReport_Designer));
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
			this.imageList.Images.SetKeyName(5, "Sql_V10_1");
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
			this.btnCancel.PopupAlignment = System.Windows.Forms.DockStyle.Left;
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
			this.btnOk.PopupAlignment = System.Windows.Forms.DockStyle.Left;
			this.btnOk.PushButton = false;
			this.btnOk.Size = new System.Drawing.Size(80, 25);
			this.btnOk.StringAlignment = System.Drawing.StringAlignment.Center;
			this.btnOk.TabIndex = 9;
			this.btnOk.Text = "OK";
			this.btnOk.Type = BellaTra.AlfaButtonControlType.Simple;
			this.btnOk.UserData = null;
			this.btnOk.UseVisualStyleBackColor = false;
			// 
			// CustomMatrixReport_Designer
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(834, 539);
			this.Controls.Add(this.splitContainer1);
			this.Controls.Add(this.btnPanel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "CustomMatrixReport_Designer";
			this.Text = "Custom Matrix Report Assistant";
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

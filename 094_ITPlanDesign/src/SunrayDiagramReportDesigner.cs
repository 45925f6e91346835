/*
 * Edits a sunray diagram report in a modal dialog made of a tree of the report and its queries, a
 * property grid and OK/Cancel buttons. Start shows the dialog for a report that has a view. OnLoad
 * reads the report definition from the XML of a graphic control definition found in the report's
 * view, and RescanTree builds the tree from it. Selecting a node puts a descriptor for the node's
 * tag into the grid, and grid edits come back through OnNodeChanged. A right-click menu copies a
 * node's definition to the clipboard as XML or pastes XML over it. Closing with OK writes the
 * edited definition back into the control definition's XML.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using QuanoLix;
using AlfaCore;
using PrideRen;
using BellaTra;
using ITPlanSolution;
using Point = System.Drawing.Point;

namespace ITPlanDesign
{
    public partial class SunrayDiagramReportDesigner: ReportDesignerBase
    {       
		/// <summary>
		/// Both constructors must run InitializeComponent before InitBase, because propGrid and
		/// captionLabel are only created there and would otherwise be passed as null.
		/// </summary>
		public SunrayDiagramReportDesigner()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            InitBase(propGrid, captionLabel);
 		}

		public SunrayDiagramReportDesigner(AlfaModelSource aMS, AlfaReport aReport):base(aMS, aReport)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            InitBase(propGrid, captionLabel);
        }
        

        /// <summary>
        /// Returns false only when the dialog ends with Cancel, which includes closing the window;
        /// any other result counts as accepted. The form is disposed explicitly because a form
        /// shown with ShowDialog is not disposed when it closes.
        /// </summary>
        public static bool Start(Control aParent, AlfaModelSource ms, AlfaReport aReport)
        {
            if (aReport.View == "")
            {
                throw new AlfaSolutionException(SolTr.Translate("You must first create a view for the report."));
            }

            SunrayDiagramReportDesigner aDesigner = new SunrayDiagramReportDesigner(ms, aReport);
            DialogResult result = aDesigner.ShowDialog(aParent);

            aDesigner.Dispose();
            if (result == DialogResult.Cancel)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The definition being edited. It stays null if OnLoad finds no control definition, is
        /// replaced by a whole-report paste, and is serialized by OnClosing on OK.
        /// </summary>
        ITPlanSolution.SunrayDiagramReportDef report;

		/// <summary>
		/// If the report has no view definition, a custom one is created so a control definition
		/// can still be looked up. When none is found, the tree stays empty and report stays null,
		/// so OnClosing writes nothing back.
		/// </summary>
		private void OnLoad(object sender, EventArgs e)
		{
			AlfaViewDef viewDef = alfaReport.ViewDef;

			if (viewDef == null)
			{
				viewDef = alfaReport.CreateCustomReportView(ms);
			}

            controlDef = ITPlanSolution.SunrayDiagramReportHandler.GetGraphicControlDef(viewDef); 

			if (controlDef != null)
			{
                report = new ITPlanSolution.SunrayDiagramReportDef();
                report.ReadXml(controlDef.XmlDef);
                // The stored name is overwritten with the report's own name, so the root node's
                // text matches the report.
                report.Name = alfaReport.Name;

                RescanTree(null);
			}
		}

        /// <summary>
        /// Grid edits change the in-memory objects directly, but they only reach the control
        /// definition through this write, which happens only on OK.
        /// </summary>
        private void OnClosing(object sender, FormClosingEventArgs e)
        {
            if (this.DialogResult == DialogResult.OK && controlDef != null && report != null)
            {
                controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
            }
        }

        

        /// <summary>
        /// These members pass straight through to the tree view, so the rest of the class works on
        /// the tree through them.
        /// </summary>
        public TreeNodeCollection Nodes
        {
            get { return treeView.Nodes; }
        }

        protected TreeNode SelectedNode
        {
            get { return treeView.SelectedNode; }
            set { treeView.SelectedNode = value; }
        }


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
		

        /// <summary>
        /// Rebuilds the whole tree: the report at the root and one child per query. aSelObj picks
        /// the node to select, since CreateQueryNode selects the query node whose object is the
        /// same instance. An exception is added to errors instead of being shown, and the finally
        /// block always resets the cursor to Default, not to the saved one.
        /// </summary>
        public void RescanTree(Object aSelObj)
        {
            try
            {
                errors.Clear();
                Cursor oldCursor = this.Cursor;
                this.Cursor = Cursors.WaitCursor;
                this.BeginUpdate();
				this.Nodes.Clear();
                reportRoot = this.Nodes.Add(alfaReport.Name);
                reportRoot.Tag = report;
                reportRoot.ImageKey = "Report";
                reportRoot.SelectedImageKey = "Report";
                this.BuildReportNode(reportRoot, report, aSelObj); 
                this.EndUpdate();
                this.Cursor = oldCursor;
                reportRoot.Expand();
                // When no query matched aSelObj, the root becomes the selection, so the grid
                // always has something to show.
                if (this.SelectedNode == null)
                {
                    this.SelectedNode = this.reportRoot;
                }
                this.SelectedNode.EnsureVisible();
            }
            catch (Exception e)
            {
                this.EndUpdate();
                errors.Add(e.Message);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Sets the tag, text and icon of a node from its object. A report node gets the report's
        /// name, and a query node gets the text from GetQueryNodeText. Objects of any other type
        /// leave the node unchanged.
        /// </summary>
        private void SetNodeProperties(TreeNode aNode, object aSemObj)
        {
            ITPlanSolution.SunrayDiagramReportDef aDef = aSemObj as ITPlanSolution.SunrayDiagramReportDef;
            if (aDef != null)
            {
                aNode.Tag = aDef;
                aNode.Text = aDef.Name;
                aNode.ImageKey = "Report";
                aNode.SelectedImageKey = "Report";                
                return;
            }

            PrideRen.ReportQueryDef queryDef = aSemObj as PrideRen.ReportQueryDef;
            if (queryDef != null)
            {
                aNode.Tag = queryDef; 
                aNode.Text = SunrayDiagramReportDef.GetQueryNodeText(queryDef);
                if (queryDef.Name == "ConnectionsQuery")
                    aNode.ImageKey = aNode.SelectedImageKey = "ConnectionQuery";
                else
                    aNode.ImageKey = aNode.SelectedImageKey = "Sql";
            }
        }

        /// <summary>
        /// The children are cleared first so a paste can rebuild an existing node in place. The six
        /// calls fix the order of the query nodes under the report.
        /// </summary>
        private void BuildReportNode(TreeNode aNode, ITPlanSolution.SunrayDiagramReportDef anObj, Object aSelObj)
        {            
            aNode.Nodes.Clear();
            this.SetNodeProperties(aNode, anObj);                       
            CreateQueryNode(aNode, anObj.ItemsQuery, aSelObj);
            CreateQueryNode(aNode, anObj.SectorsQuery, aSelObj);
            CreateQueryNode(aNode, anObj.ShellsQuery, aSelObj);
            CreateQueryNode(aNode, anObj.EndPointQuery, aSelObj);
            CreateQueryNode(aNode, anObj.StartPointQuery, aSelObj);
            CreateQueryNode(aNode, anObj.ConnectionsQuery, aSelObj);
        }

        private void CreateQueryNode(TreeNode aParentNode, PrideRen.ReportQueryDef anObj, Object aSelObj)
        {
            // The query name is only the first text of the node; SetNodeProperties then replaces
            // it.
            TreeNode queryNode = aParentNode.Nodes.Add(anObj.Name);
            if (anObj == aSelObj)
            {
                this.SelectedNode = queryNode;
            }
            BuildQueryNode(queryNode, anObj, aSelObj);
        }

        /// <summary>
        /// Query nodes have no children; clearing and re-setting them refreshes their text and icon
        /// after a paste.
        /// </summary>
        private void BuildQueryNode(TreeNode aNode, AlfaSearchEntry anObj, Object aSelObj)
        {
            aNode.Nodes.Clear();
            this.SetNodeProperties(aNode, anObj);
        }
        
                         
        /// <summary>
        /// Walks from aNode up through its parents and returns the first node whose tag is of aType
        /// or a subclass of it, or null at the root. For example, from a query node it reaches the
        /// root, whose tag is the report definition.
        /// </summary>
        private TreeNode GetCurrentTypeNode(TreeNode aNode, Type aType)
        {
		    if (aNode.Tag != null)
		    {
			    Type objType = aNode.Tag.GetType();
			    if (objType.Equals(aType) || objType.IsSubclassOf(aType))
			    {
				    return aNode;
			    }
		    }
            if (aNode.Parent == null)
            {
                return null;
            }
            return GetCurrentTypeNode(aNode.Parent, aType);
        }

        private ITPlanSolution.SunrayDiagramReportDef GetCurrentReport(TreeNode aNode)
        {
            TreeNode cNode = this.GetCurrentTypeNode(aNode, typeof(ITPlanSolution.SunrayDiagramReportDef));
            if (cNode == null)
            {
                return null;
            }
            return cNode.Tag as ITPlanSolution.SunrayDiagramReportDef;
        }
		
        /// <summary>
        /// The caption is cleared first, so a null node leaves it empty. New event handlers are
        /// attached to each new descriptor, so edits always report back through OnNodeChanged.
        /// </summary>
        private void SetPropertyGridObject(TreeNode aNode)
        {

			this.captionLabel.Text = "";
            if (propGrid == null)
                return;

			if (aNode == null)
				return;

			propGrid.SelectedObject = null;

			this.captionLabel.Text = aNode.Text;

            AlfaObjDescriptor descr = null;

			if (aNode.Tag is ITPlanSolution.SunrayDiagramReportDef)
			{
				ITPlanSolution.SunrayDiagramReportDef def = aNode.Tag as ITPlanSolution.SunrayDiagramReportDef;
				descr = new ITPlanSolution.SunrayDiagramReportDescriptor(propGrid, def);
				propGrid.SelectedObject = descr;				
				descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeChanged);		
				descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeChanged);				
				return;
			}
			if (aNode.Tag is PrideRen.ReportQueryDef)
			{
                PrideRen.ReportQueryDef queryDef = (PrideRen.ReportQueryDef)aNode.Tag;
				descr = new ITPlanSolution.ReportQueryBaseDescriptor(propGrid, queryDef); ;
                // The name of a query is hidden in the grid; a pasted query also keeps the
                // existing name.
                descr.NameVisible = false;
                propGrid.SelectedObject = descr;
                descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeChanged);				
				return;
			}
		}

		/// <summary>
		/// Tags that implement IIxviDexInfo get ChangeTechInfo on every edit. Only a change to
		/// Name, ClassName or MapName re-runs SetNodeProperties, so other edits leave the node's
		/// text and icon as they were.
		/// </summary>
		public void OnNodeChanged(Object sender, AlfaDEventArgs e)
		{
			TreeNode node = this.SelectedNode;
			if (node == null)
				return;

			IIxviDexInfo techInfo = this.SelectedNode.Tag as IIxviDexInfo;
			if (techInfo != null)
			{
				techInfo.TechInfo.ChangeTechInfo();
			}

			if ((e.Property.Name == "Name") || (e.Property.Name == "ClassName") || (e.Property.Name == "MapName"))
			{
				this.BeginUpdate();
				this.SetNodeProperties(this.SelectedNode, node.Tag);
				this.EndUpdate();
			}		
			propGrid.Refresh();
		}
		
		/// <summary>
		/// A right-click first selects the node under the cursor, because the copy and paste
		/// handlers act on SelectedNode. A new menu is built for each click, and its enablers
		/// decide whether each entry is enabled.
		/// </summary>
		private void OnMouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != System.Windows.Forms.MouseButtons.Right)
				return;
			TreeNode selNode = this.GetNodeAt(new Point(e.X, e.Y));
			if (selNode == null)
				return;
			this.SelectedNode = selNode;
			currentContextMenu = new BellaTra.AlfaContextMenu();
			AlfaUniEntry entry = null;   

			entry = BellaTra.AlfaMenuManager.CreateCopyEntry(); 
			entry.Handler += new BellaTra.ActionHandler(this.CmCopy);
			entry.Enabler += new BellaTra.ItemEnabler(this.CeCopy); 
			currentContextMenu.AddEntry(entry);

			entry = BellaTra.AlfaMenuManager.CreatePasteEntry();
			entry.Handler += new BellaTra.ActionHandler(this.CmPaste);
			entry.Enabler += new BellaTra.ItemEnabler(this.CePaste);
			currentContextMenu.AddEntry(entry);
			
			currentContextMenu.Show(this, new Point(e.X, e.Y));
		}

		
		protected void OnDoubleClick(object sender, System.EventArgs e)
		{
		}

		private void OnItemDrag(object sender, ItemDragEventArgs e)
		{					
		}

		protected void OnDragEnter(object sender, DragEventArgs e)
		{
			e.Effect = DragDropEffects.Move;
		}

		protected void OnDragLeave(object sender, EventArgs e)
		{
		}

		private void OnDragOver(object sender, DragEventArgs e)
		{
			
		}

		private void OnDragDrop(object sender, DragEventArgs e)
		{
		
		}
		
		/// <summary>
		/// The tag's XML is wrapped in a DefFragment element. If writing fails, a warning is shown
		/// and the clipboard is left untouched. Passing true to SetDataObject keeps the text on the
		/// clipboard after the application exits.
		/// </summary>
		private void CmCopy(AlfaUniEntry anEntry)
		{
			string copyText = "";
			AlfaXmlWriter w = null;

			try
			{
				TreeNode node = this.SelectedNode;
				if (node == null)
					return;
			
				StringWriter s = new StringWriter();
				w = new AlfaXmlWriter(s);
				w.WriteStartDocument();	
				w.WriteStartElement("DefFragment");

				if (node.Tag is IAlfaXmlSerializable)
				{
					((IAlfaXmlSerializable)node.Tag).WriteXml(w);
				}
				
                w.WriteEndElement();
				w.WriteEndDocument();
				w.Flush();
				copyText = s.ToString();
			}
			catch (Exception e)
			{
				AlfaGui.ShowWarning(e.Message);
				return;
			}
			finally
			{ 
				if (w != null)
					w.Close();
			}
			try
			{
				Clipboard.SetDataObject (copyText, true);
			}
			catch (Exception e)
			{
				AlfaGui.ShowWarning(e.Message);
			}
		}

		/// <summary>
		/// Copy is enabled only for a node whose tag can write itself as XML.
		/// </summary>
		private void CeCopy(AlfaUniEntry entry)
		{
			bool enable = false;

			TreeNode selectedNode = this.SelectedNode;
			if ((selectedNode != null) && (selectedNode.Tag != null))
			{
				if (selectedNode.Tag is IAlfaXmlSerializable)
				{
					enable = true;
				}
			}
			entry.Enabled = enable;
		}

		/// <summary>
		/// Paste is enabled when a node is selected and the clipboard holds text. Any error while
		/// reading the clipboard leaves it disabled.
		/// </summary>
		private void CePaste(AlfaUniEntry entry)
		{
			bool enable = false;

			if (this.SelectedNode != null)
			{
				try
				{
					if (Clipboard.GetDataObject().GetDataPresent(DataFormats.Text))
					{
						enable = true;
					}
				}
				catch
				{
				}
			}
			entry.Enabled = enable;
		}

        /// <summary>
        /// Unicode text is preferred over plain text. The reader refuses DTDs and resolves no
        /// external resources. The tag type of the node decides whether the XML replaces the whole
        /// report or a single query, and any error is shown as a warning.
        /// </summary>
        private void CmPaste(AlfaUniEntry anEntry)
        {
            XmlTextReader reader = null;
            try
            {
                TreeNode node = this.SelectedNode;
                if (node == null)
                    return;

                IDataObject dataObj = Clipboard.GetDataObject();
                if (dataObj.GetDataPresent(DataFormats.UnicodeText))
                {
                    reader = new XmlTextReader(new StringReader((string)dataObj.GetData(DataFormats.UnicodeText)));
                }
                else if (dataObj.GetDataPresent(DataFormats.Text))
                {
                    reader = new XmlTextReader(new StringReader((string)dataObj.GetData(DataFormats.Text)));
                }
                else
                    return;

                reader.DtdProcessing = DtdProcessing.Prohibit;
                reader.XmlResolver = null;

                if (node.Tag as ITPlanSolution.SunrayDiagramReportDef != null)
                    PasteInReport(reader, node);


                if (node.Tag is ReportQueryDef)
                    PasteInReportQuery(reader, node);
            }
            catch
               (Exception e)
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
        /// Scans forward to the first SunrayDiagramReportDef element at any depth, such as inside a
        /// DefFragment. Declining the prompt returns without a warning, and finding no such element
        /// shows one. The pasted definition keeps the current name. It replaces the report field
        /// when this node holds it, so OnClosing saves the pasted version.
        /// </summary>
        private void PasteInReport(XmlReader reader, TreeNode aNode)
        {
            ITPlanSolution.SunrayDiagramReportDef reportDef = aNode.Tag as ITPlanSolution.SunrayDiagramReportDef;

            while (reader.Read())
            {
                if ((reader.NodeType == XmlNodeType.Element)
                    && (reader.Name == "SunrayDiagramReportDef"))
                {
                    if (!AlfaGui.ShowWarningYesNo(
                        "Would you like to replace the content of the report?"))
                        return;

                    ITPlanSolution.SunrayDiagramReportDef newReportDef =
                        new ITPlanSolution.SunrayDiagramReportDef();
                    newReportDef.ReadXml(reader);
                    newReportDef.Name = reportDef.Name;
                    if (reportDef == report)
                        report = newReportDef;

                    this.BeginUpdate();
                    // Passing the report itself as the selection object matches no query node, so
                    // the selection stays on this report node and the grid then shows the new
                    // definition.
                    BuildReportNode(aNode, newReportDef, newReportDef); 
                    this.EndUpdate();
                    SetPropertyGridObject(SelectedNode);
                    return;
                }
            }
            AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
        }

        /// <summary>
        /// Works like PasteInReport but looks for the first Query element. The pasted query takes
        /// the target's name, so a query copied from the ItemsQuery node and pasted on the
        /// SectorsQuery node is named SectorsQuery. It is handed to the report found above the node
        /// through SetQueryDef, and only this node is rebuilt.
        /// </summary>
        private void PasteInReportQuery(XmlReader reader, TreeNode aNode)
        {
            ITPlanSolution.SunrayDiagramReportDef reportDef = this.GetCurrentReport(aNode);
            ReportQueryDef queryDef = (ReportQueryDef)aNode.Tag;

            while (reader.Read())
            {
                if ((reader.NodeType == XmlNodeType.Element)
                    && (reader.Name == "Query"))
                {
                    if (!AlfaGui.ShowWarningYesNo(
                        "Would you like to replace the content of the report query?"))
                        return;

                    ReportQueryDef newQueryDef = new ReportQueryDef();
                    newQueryDef.ReadXml(reader);
                    newQueryDef.Name = queryDef.Name;
                    reportDef.SetQueryDef(newQueryDef);

                    this.BeginUpdate();
                    BuildQueryNode(aNode, newQueryDef, newQueryDef);
                    this.EndUpdate();
                    SetPropertyGridObject(SelectedNode);
                    return;
                }
            }
            AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
        }
	}
}

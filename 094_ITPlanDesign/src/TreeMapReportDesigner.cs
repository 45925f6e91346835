/*
 * Runs a modal dialog that edits the tree-map report definition stored as XML in the first
 * Presentation/Diagram control of a report's view. On load the XML becomes a TreeMapReportDef, and
 * the definition is mirrored into a TreeView: a Root Queries group, class entries with their
 * queries, then color, indicator and size rules. Selecting a node shows a descriptor for its
 * object in the property grid. The context menu, drag and drop and clipboard XML each change a
 * definition collection and the matching tree node together, so the two stay in step. When the
 * dialog closes with OK, the definition is serialized back into the control's XmlDef.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using BellaTra;
using ITPlanSolution;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace ITPlanDesign
{
	/// <summary>
	///  Report designer for TreeMapReports.
	/// </summary>
	public class TreeMapReportDesigner : ReportDesignerBase
	{
		/// <summary>
		/// The definition being edited. It stays null when OnLoad finds no diagram control.
		/// PasteInReport replaces it when a whole report is pasted, and OnClosing serializes
		/// whatever object it holds at that time.
		/// </summary>
		private TreeMapReportDef report = null;
		private IContainer  components;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.TreeView treeView;
		private System.Windows.Forms.ImageList imageList;
		private AlfaPropertyGrid propGrid;
		private System.Windows.Forms.Panel btnPanel;
		private AlfaButtonControl btnCancel;
		private AlfaButtonControl btnOk;
		private System.Windows.Forms.Panel rightPanel;
		private System.Windows.Forms.Panel objectCaptionPanel;
		private Label captionLabel;

	    /// <summary>
	    /// Maps each IndicatorType row reference to a string
	    /// "EvaluationTypeName/IndicatorTypeName". CreateIndicatorHash fills it before the tree is
	    /// built.
	    /// </summary>
	    Hashtable indTypeHash = new Hashtable();
	    /// <summary>
	    /// Maps an evaluation type name to an AlfaStrArray of indicator type names. It is handed to
	    /// ReportIndicatorRuleDescriptor so the grid can offer those names for indicator rules.
	    /// </summary>
	    Hashtable evTypeHash  = new Hashtable();

		/// <summary>
		/// Tag string of the Root Queries group node. The group is recognized by this tag rather
		/// than by its translated text. Because the tag is a string, drag, copy and the property
		/// grid all treat the group as having no object of its own.
		/// </summary>
		private string rootQueriesTag = "RootQueries";

		/// <summary>
		/// InitializeComponent must run before InitBase so that propGrid and captionLabel already
		/// exist when they are passed on.
		/// </summary>
		public TreeMapReportDesigner()
		{
			InitializeComponent();
			InitBase(propGrid, captionLabel);
		}

		/// <summary>
		/// Same two-step setup as the parameterless constructor, after the base receives the model
		/// source and the report.
		/// </summary>
		public TreeMapReportDesigner(AlfaModelSource aMS, AlfaReport aReport) : base(aMS, aReport)
		{
			InitializeComponent();
			InitBase(propGrid, captionLabel);
		}

		/// <summary>
		/// Throws if the report has no view, so the designer is never shown without a view to read
		/// from. Returns false only for a Cancel result. Any other dialog result counts as
		/// accepted, and by then OnClosing has already written the XML back.
		/// </summary>
		public static bool Start(Control aParent, AlfaModelSource ms, AlfaReport aReport)
		{
			if (aReport.View == "")
			{
				throw new AlfaSolutionException(ITPlanSolution.SolTr.Translate("You must first create a view for the report."));
			}

			TreeMapReportDesigner designer = new TreeMapReportDesigner(ms, aReport);
			// ShowDialog blocks until the form closes. FormClosing, and therefore the write-back
			// in OnClosing, happens before the Dispose call on the next line.
			DialogResult dr = designer.ShowDialog(aParent);
			designer.Dispose();

			if (dr == DialogResult.Cancel)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Builds the indicator lookup first, so that descriptors created later find evTypeHash
		/// filled. It then takes the report's view, or creates a custom report view when there is
		/// none, and picks the first control whose Type is Presentation and SubType is Diagram.
		/// </summary>
		private void OnLoad(object sender, System.EventArgs e)
		{
			CreateIndicatorHash();

			AlfaViewDef viewDef = alfaReport.ViewDef;
		    if (viewDef == null) { viewDef = alfaReport.CreateCustomReportView(ms); }

			AlfaControlDefArray adda = viewDef.GetAllControls();
			for (int i=0; i<adda.Count; i++)
			{
				AlfaControlDef adef = (AlfaControlDef) adda[i];
				if (adef.Type.Equals("Presentation") && adef.SubType.Equals("Diagram"))
				{
					this.controlDef = adef;
					break;
				}
			}

			// Without a diagram control, report stays null and the tree stays empty. OnClosing
			// then writes nothing.
			if (controlDef != null)
			{
				// Makes sure the first presentation object has an OnBeforeNavigate method.
				// FindByType prevents a second copy from being added when the designer is opened
				// again.
				if (viewDef.PresentationObjects.Count > 0)
				{
					AlfaPresentationDef presDef = (AlfaPresentationDef) viewDef.PresentationObjects[0];
					if (presDef.Methods.FindByType("OnBeforeNavigate") == null)
					{
						presDef.AddMethod(new AlfaMethod("OnBeforeNavigate", "OnBeforeNavigate"));
					}
				}

				report = new TreeMapReportDef();
				report.ReadXml(controlDef.XmlDef);
				report.Name = alfaReport.Name; // The name of def might be incorrect since it is saved under the name of the presentation.
				// Passing null means no object is preselected, so RescanTree falls back to
				// selecting the report root.
				this.RescanTree(null);
			}
		}

		/// <summary>
		/// Loads every IndicatorType joined to its EvaluationType, reading the two name columns.
		/// For a row with evaluation "Risk" and indicator "Cost", indTypeHash[rowRef] becomes
		/// "Risk/Cost" and "Cost" is passed to Adjoin on the list stored under evTypeHash["Risk"].
		/// </summary>
		private void CreateIndicatorHash()
		{
			AlfaSql sql  = new AlfaSql("IndicatorType", "EvaluationType.Name,IndicatorType.Name");
			sql.Join     = "INNERJOIN EvaluationType ON IndicatorType.EvaluationType = EvaluationType.REFSTR";
			AlfaDataSet ds = ms.GetDataSet(sql);

			// Columns are looked up by their qualified names, which must match the field list
			// given to AlfaSql above.
			int colIndEvType = ds.GetColIndex("EvaluationType.Name");
			int colIndInType = ds.GetColIndex("IndicatorType.Name");
			for (int i=0; i<ds.Count; i++)
			{
				AlfaReference indRef  = ds[i].Reference;
				string evType = ds[i].GetString(colIndEvType, false);
				string inType = ds[i].GetString(colIndInType, false);
				string indType  = evType + "/" + inType;
				indTypeHash[indRef] = indType;
                
				// The list for an evaluation type is created the first time that type appears and
				// reused for its later rows.
				AlfaStrArray inTypes = (AlfaStrArray) evTypeHash[evType];
				if (inTypes == null)
				{
					inTypes = new AlfaStrArray();
					evTypeHash[evType] = inTypes;
				}
				inTypes.Adjoin(inType);
			}
		}

		/// <summary>
		/// Writes back only when the dialog result is OK and both a control and a definition exist.
		/// On Cancel, XmlDef is left as it was and the edits held in report are dropped.
		/// </summary>
		private void OnClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			if    ((DialogResult == DialogResult.OK) && 
				(controlDef != null) &&
				(report != null))
			{
				controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
			}
		}

		///<summary>All TreeNodes of owned Tree</summary>
		public TreeNodeCollection Nodes 
		{
			get { return treeView.Nodes; }
		}
		///<summary>Reference to selected TreeNode of owned TreeView</summary>
		protected TreeNode SelectedNode
		{
			get { return treeView.SelectedNode;}
			// Setting the selection through this property raises the TreeView's AfterSelect, which
			// in turn refreshes the property grid through OnAfterSelect.
			set { treeView.SelectedNode = value;}
		}
		///<summary>Bloques painting of the owned TreeView</summary>
		protected void BeginUpdate()
		{
			treeView.BeginUpdate();
		}
		///<summary>Resumes painting of the owned TreeView</summary>
		protected void EndUpdate()
		{
			treeView.EndUpdate();
		}
		///<summary>Returns the TreeNode at the specified location.</summary>
		protected TreeNode GetNodeAt(System.Drawing.Point aPoint)
		{
			return treeView.GetNodeAt(aPoint);
		}
		/// <summary>Event handler for AfterSelect event</summary>
		private void OnAfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Each selection change replaces the grid's object with a new descriptor for the
			// selected node.
			SetPropertyGridObject(SelectedNode);
			SetGridCaption(SelectedNode);
		}
		/// <summary>Rebuilds the owned TreeView</summary>
		/// <param name="aSelObj">SDObject to be selected after rescaning</param>
		public void RescanTree(object aSelObj)
		{
			// Rebuilds the whole tree from report and selects the node whose object is the same
			// reference as aSelObj. If no node matches, the root is selected. Exceptions are not
			// rethrown; their messages are collected in errors. The finally block leaves the
			// cursor at Default whether the rebuild succeeds or fails.
			try
			{
				errors.Clear();
				System.Windows.Forms.Cursor cursor = this.Cursor;
				this.Cursor = System.Windows.Forms.Cursors.WaitCursor;

				this.BeginUpdate();
				this.Nodes.Clear();
				// The root node carries the definition itself as its tag. Every GetCurrentReport
				// lookup walks up to this node.
				reportRoot = this.Nodes.Add(alfaReport.Name);
				reportRoot.Tag = report;
				reportRoot.ImageKey = "Report";
				reportRoot.SelectedImageKey = "Report";
				// BuildReportNode runs SetNodeProperties on the root again, which replaces its
				// text with report.Name. OnLoad set that name to the report's own name.
				BuildReportNode(reportRoot, report, aSelObj);
				this.EndUpdate();

				this.Cursor = cursor;

				reportRoot.Expand();
				// Create*Node sets SelectedNode only when it meets aSelObj, so a null selection
				// here means no object matched.
				if (SelectedNode==null) 
					SelectedNode=reportRoot;
				SelectedNode.EnsureVisible();
			}
			catch(Exception e) 
			{ 
				errors.Add(e.Message);
			}
			finally
			{
				this.Cursor = System.Windows.Forms.Cursors.Default;
			}
		}

		/// <summary>
		/// Gives a node its tag, text and image key according to the object's type. Node text comes
		/// from ToString for everything except the report, which uses its Name. Image keys must
		/// match the names registered on imageList in InitializeComponent; class entries use
		/// "Item". An object of any other type leaves the node unchanged.
		/// </summary>
		private void SetNodeProperties(TreeNode aNode, object aSemObj)
		{
			if (aSemObj is TreeMapReportDef)
			{
				TreeMapReportDef obj = (TreeMapReportDef) aSemObj;
				aNode.Tag = obj;
				aNode.Text = obj.Name;
				aNode.ImageKey = "Report";
				aNode.SelectedImageKey = "Report";                
			}
			else if (aSemObj is ReportClassEntry)
			{
				ReportClassEntry obj = (ReportClassEntry) aSemObj;
				aNode.Tag = obj;
				aNode.Text = obj.ToString();
				aNode.ImageKey = "Item";
				aNode.SelectedImageKey = "Item";
			}
			else if (aSemObj is ReportColorRule)
			{
				ReportColorRule obj = (ReportColorRule) aSemObj;
				aNode.Tag = obj;
				aNode.Text = obj.ToString();
				aNode.ImageKey = "ColorRule";
				aNode.SelectedImageKey = "ColorRule";
			}
			else if (aSemObj is ReportIndicatorRule)
			{
				ReportIndicatorRule obj = (ReportIndicatorRule) aSemObj;
				aNode.Tag = obj;
				aNode.Text = obj.ToString();
				aNode.ImageKey = "IndicatorRule";
				aNode.SelectedImageKey = "IndicatorRule";
			}
            else if (aSemObj is ReportSizeRule)
            {
                ReportSizeRule obj = (ReportSizeRule)aSemObj;
                aNode.Tag = obj;
                aNode.Text = obj.ToString();
                aNode.ImageKey = "SizeRule";
                aNode.SelectedImageKey = "SizeRule";
            }
            else if (aSemObj is ReportQueryDef)
            {
                ReportQueryDef obj = (ReportQueryDef)aSemObj;
                aNode.Tag = obj;
                aNode.Text = obj.ToString();
                aNode.ImageKey = "Sql";
                aNode.SelectedImageKey = "Sql";
            }    
		}
		///<summary>Rebuilds a TreeView node</summary>
		///<param name="aNode">Node to be modified</param>
		///<param name="anObj">SDObject used to rescan the node</param>
		///<param name="aSelObj">SDObject to be selected after rescaning</param>
		private void BuildReportNode(TreeNode aNode, TreeMapReportDef anObj, object aSelObj)
		{
			aNode.Nodes.Clear();
			SetNodeProperties(aNode, anObj);

			// The group node is always created, even when there are no root queries, so that it
			// can receive new or dropped queries.
			TreeNode rqGroup = aNode.Nodes.Add(SolTr.Translate("Root Queries"));
            rqGroup.Tag = rootQueriesTag;
			for (int i=0; i<anObj.RootQueries.Count; i++)
			{
				ReportQueryDef obj = (ReportQueryDef) anObj.RootQueries[i];
				CreateQueryNode(rqGroup, obj, aSelObj);
			}
			for (int i=0; i<anObj.ClassEntries.Count; i++)
			{
				ReportClassEntry obj = (ReportClassEntry) anObj.ClassEntries[i];
				CreateClassEntryNode(aNode, obj, aSelObj);
			}
			for (int i=0; i<anObj.ColorRules.Count; i++)
			{
				ReportColorRule obj = (ReportColorRule) anObj.ColorRules[i];
				CreateColorRuleNode(aNode, obj, aSelObj);
			}
			for (int i=0; i<anObj.IndicatorRules.Count; i++)
			{
				ReportIndicatorRule obj = (ReportIndicatorRule) anObj.IndicatorRules[i];
				CreateIndicatorRuleNode(aNode, obj, aSelObj);
			}
            for (int i = 0; i < anObj.SizeRules.Count; i++)
            {
                ReportSizeRule obj = (ReportSizeRule)anObj.SizeRules[i];
                CreateSizeRuleNode(aNode, obj, aSelObj);
            }
		}
		/// <summary>
		/// Scans the children from the end and returns the slot just after the last class entry, or
		/// after the Root Queries group. Returns 0 if neither is present. For children
		/// [RootQueries, CE1, ColorA], the last match is at index 1, so the new entry goes to index
		/// 2, ahead of ColorA.
		/// </summary>
		private int GetInsertPosition(TreeNode aParentNode, ReportClassEntry anObj)
		{
			int result = 0;
			for (int i=aParentNode.Nodes.Count-1; i>=0; i--)
			{
				TreeNode node = aParentNode.Nodes[i];
				if (node.Tag is ReportClassEntry || IsRootQueriesNode(node))
				{
					result = i+1;
					break;
				}
			}
			return result;
		}
		/// <summary>
		/// Inserts after the last class entry, color rule or group node, which keeps color rules
		/// ahead of indicator and size rules. For [RootQueries, CE1, ColorA, IndB], the match is
		/// ColorA at index 2, so the result is 3.
		/// </summary>
		private int GetInsertPosition(TreeNode aParentNode, ReportColorRule anObj)
		{
			int result = 0;
			for (int i=aParentNode.Nodes.Count-1; i>=0; i--)
			{
				TreeNode node = aParentNode.Nodes[i];
                if (node.Tag is ReportClassEntry || node.Tag is ReportColorRule || IsRootQueriesNode(node))
				{
					result = i+1;
					break;
				}
			}
			return result;
		}
		/// <summary>
		/// Inserts after the last node of any earlier kind or another indicator rule. Size rules,
		/// which come later in the order, are not matched, so the new indicator rule lands ahead of
		/// them.
		/// </summary>
		private int GetInsertPosition(TreeNode aParentNode, ReportIndicatorRule anObj)
		{
			int result = 0;
			for (int i=aParentNode.Nodes.Count-1; i>=0; i--)
			{
				TreeNode node = aParentNode.Nodes[i];
                if (node.Tag is ReportClassEntry || node.Tag is ReportColorRule || node.Tag is ReportIndicatorRule || IsRootQueriesNode(node))
				{
					result = i+1;
					break;
				}
			}
			return result;
		}
        /// <summary>
        /// Matches every kind that precedes or equals size rules. In practice this is the slot
        /// after the last such child, usually the end of the list.
        /// </summary>
        private int GetInsertPosition(TreeNode aParentNode, ReportSizeRule anObj)
        {
            int result = 0;
            for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
            {
                TreeNode node = aParentNode.Nodes[i];
                if (node.Tag is ReportClassEntry || node.Tag is ReportColorRule || node.Tag is ReportIndicatorRule || node.Tag is ReportSizeRule || IsRootQueriesNode(node))
                {
                    result = i + 1;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Inserts after the last query among the children, or at 0 when there is none. Under a
        /// class entry or the Root Queries group, where queries are the only children, this
        /// appends.
        /// </summary>
        private int GetInsertPosition(TreeNode aParentNode, ReportQueryDef anObj)
        {
            int result = 0;
            for (int i = aParentNode.Nodes.Count - 1; i >= 0; i--)
            {
                TreeNode node = aParentNode.Nodes[i];
                if (node.Tag is ReportQueryDef)
                {
                    result = i + 1;
                    break;
                }
            }
            return result;
        }	
		///<summary>Rebuilds a TreeView node</summary>
		///<param name="aNode">Node to be modified</param>
		///<param name="anObj">SDObject used to rescan the node</param>
		///<param name="aSelObj">SDObject to be selected after rescaning</param>
		private void CreateClassEntryNode(TreeNode aParentNode, ReportClassEntry anObj, object aSelObj)
		{
			int pos = GetInsertPosition(aParentNode, anObj);
			TreeNode node = aParentNode.Nodes.Insert(pos, anObj.ClassName);
			
			if (anObj == aSelObj) 
				SelectedNode = node;
			BuildClassEntryNode(node, anObj, aSelObj);
		}
		/// <summary>
		/// Clears any old children first, which lets the same method both build a new node and
		/// refresh an existing one after a paste replaced the entry.
		/// </summary>
		private void BuildClassEntryNode(TreeNode aNode, ReportClassEntry anObj, object aSelObj)
		{
			aNode.Nodes.Clear();
			SetNodeProperties(aNode, anObj);
			for (int i=0; i<anObj.Queries.Count; i++)
			{
				ReportQueryDef obj = (ReportQueryDef) anObj.Queries[i];
				CreateQueryNode(aNode, obj, aSelObj);
			}
		}
        /// <summary>
        /// Same pattern as CreateClassEntryNode. The query is selected when it is the same instance
        /// as aSelObj.
        /// </summary>
        private void CreateQueryNode(TreeNode aParentNode, ReportQueryDef anObj, object aSelObj)
        {
            int pos = GetInsertPosition(aParentNode, anObj);
            TreeNode node = aParentNode.Nodes.Insert(pos, anObj.Name);

            if (anObj == aSelObj)
                SelectedNode = node;
            BuildQueryNode(node, anObj, aSelObj);
        }
        /// <summary>
        /// Query nodes have no children, so rebuilding only clears them and resets tag, text and
        /// image.
        /// </summary>
        private void BuildQueryNode(TreeNode aNode, AlfaSearchEntry anObj, object aSelObj)
        {
            aNode.Nodes.Clear();
            SetNodeProperties(aNode, anObj);
        }
		///<summary>Rebuilds a TreeView node</summary>
		///<param name="aNode">Node to be modified</param>
		///<param name="anObj">SDObject used to rescan the node</param>
		///<param name="aSelObj">SDObject to be selected after rescaning</param>
		private void CreateColorRuleNode(TreeNode aParentNode, ReportColorRule anObj, object aSelObj)
		{
			int pos = GetInsertPosition(aParentNode, anObj);
			TreeNode node = aParentNode.Nodes.Insert(pos, anObj.Name);
			
			if (anObj == aSelObj) 
				SelectedNode = node;
			BuildColorRuleNode(node, anObj, aSelObj);
		}
		/// <summary>
		/// Used both for new nodes and after a paste that replaced a rule, in which case the node's
		/// tag switches to the new rule object.
		/// </summary>
		private void BuildColorRuleNode(TreeNode aNode, ReportColorRule anObj, object aSelObj)
		{
			aNode.Nodes.Clear();
			SetNodeProperties(aNode, anObj);
		}
		///<summary>Rebuilds a TreeView node</summary>
		///<param name="aNode">Node to be modified</param>
		///<param name="anObj">SDObject used to rescan the node</param>
		///<param name="aSelObj">SDObject to be selected after rescaning</param>
		private void CreateIndicatorRuleNode(TreeNode aParentNode, ReportIndicatorRule anObj, object aSelObj)
		{
			int pos = GetInsertPosition(aParentNode, anObj);
			TreeNode node = aParentNode.Nodes.Insert(pos, anObj.Name);
			
			if (anObj == aSelObj) 
				SelectedNode = node;
			BuildIndicatorRuleNode(node, anObj, aSelObj);
		}
		/// <summary>
		/// Refreshes tag, text and icon of an indicator rule node. It is also used after a paste
		/// replaced the rule.
		/// </summary>
		private void BuildIndicatorRuleNode(TreeNode aNode, ReportIndicatorRule anObj, object aSelObj)
		{
			aNode.Nodes.Clear();
			SetNodeProperties(aNode, anObj);
		}
        ///<summary>Rebuilds a TreeView node</summary>
        ///<param name="aNode">Node to be modified</param>
        ///<param name="anObj">SDObject used to rescan the node</param>
        ///<param name="aSelObj">SDObject to be selected after rescaning</param>
        private void CreateSizeRuleNode(TreeNode aParentNode, ReportSizeRule anObj, object aSelObj)
        {
            int pos = GetInsertPosition(aParentNode, anObj);
            TreeNode node = aParentNode.Nodes.Insert(pos, anObj.Name);

            if (anObj == aSelObj)
                SelectedNode = node;
            BuildSizeRuleNode(node, anObj, aSelObj);
        }
        /// <summary>
        /// Refreshes tag, text and icon of a size rule node. It is also used after a paste replaced
        /// the rule.
        /// </summary>
        private void BuildSizeRuleNode(TreeNode aNode, ReportSizeRule anObj, object aSelObj)
        {
            aNode.Nodes.Clear();
            SetNodeProperties(aNode, anObj);
        }
		///<summary> Gets the type node for the specified type by using specified node as a starting point </summary>
		private TreeNode GetCurrentTypeNode(TreeNode aNode, Type aType)
		{
			while (true)
			{
				if (aNode.Tag != null) 
				{
					Type nodeType = aNode.Tag.GetType();
					if (nodeType.Equals(aType) | nodeType.IsSubclassOf(aType)) 
						return aNode;
				}

				if (aNode.Parent == null)
					return null;
				aNode = aNode.Parent;
			}
		}
		///<summary>Gets the node on top of the last selected TreeView node</summary>
        private TreeNode GetCurrentReportNode(TreeNode aNode)
		{
			// The root is the only node tagged with a TreeMapReportDef, so this always ends at the
			// root for any node in the tree.
			return GetCurrentTypeNode(aNode, typeof(TreeMapReportDef));
		}
        private TreeMapReportDef GetCurrentReport(TreeNode aNode)
		{
			// Gives the definition that owns aNode. CmDelete and the Paste and Drop routines use
			// it to reach the report's collections.
			TreeNode node    = GetCurrentTypeNode(aNode, typeof(TreeMapReportDef));
			if (node != null)
				return (TreeMapReportDef) node.Tag;

			return null;
		}
		///<summary>Gets the column node on top of the last selected TreeView node</summary>
		private ReportClassEntry GetCurrentClassEntry(TreeNode aNode)
		{
			// Returns null for nodes outside any class entry, such as the report root, the rules
			// or the root queries.
			TreeNode values  = GetCurrentTypeNode(aNode, typeof(ReportClassEntry));
			if (values != null)
				return (ReportClassEntry) values.Tag;

			return null;
		}
		private bool IsRootQueriesNode (TreeNode aNode)
		{
			// The type test comes first, so non-string tags, including null, simply give false.
			return (aNode.Tag is string) && ((string) aNode.Tag == rootQueriesTag);
		}
		/// <summary>Returns true if given node has a given node as parent</summary>
		private bool HasParent(TreeNode aNode, TreeNode aParentNode)
		{
			// Returns true when aParentNode is the direct parent of aNode or of any of its
			// ancestors. With A > B > C, HasParent(C, A) is true through B. When aParentNode is
			// null, any node gives true, because the root's Parent is null.
			bool foundWrongNode = false;
			for (; aNode != null; aNode = aNode.Parent)
			{
				if (aNode.Parent == aParentNode)
				{
					foundWrongNode = true;
					break;
				}
			}
			return foundWrongNode;
		}

			#region Treeview events
		/// <summary>Sets the SDObject of the owned PropertyGrid</summary>
		private void SetPropertyGridObject(TreeNode aNode)
		{
			// Clear currently selected object.
			captionLabel.Text = "";
			if (propGrid == null)
				return;

			if (aNode == null)  // Nothing is selected.
				return;
			
			// The grid is emptied first so that a node matching no branch below does not keep
			// showing the previous object.
			propGrid.SelectedObject = null;

			captionLabel.Text = aNode.Text;
			AlfaObjDescriptor descr = null;

			if (aNode.Tag is TreeMapReportDef)
			{
				TreeMapReportDef sdObject = (TreeMapReportDef) aNode.Tag;
				descr = new TreeMapReportDescriptor(propGrid, sdObject);
				propGrid.SelectedObject = descr;
				descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
			else if (aNode.Tag is ReportClassEntry)
			{
				ReportClassEntry sdObject = (ReportClassEntry) aNode.Tag;
				descr = new ReportClassEntryDescriptor(propGrid, sdObject);
				propGrid.SelectedObject = descr;
				descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
			else if (aNode.Tag is ReportColorRule)
			{
				ReportColorRule sdObject = (ReportColorRule) aNode.Tag;
				descr = new ReportColorRuleDescriptor(propGrid, sdObject);
				propGrid.SelectedObject = descr;
				descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
				descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
			}
			else if (aNode.Tag is ReportIndicatorRule)
			{
				ReportIndicatorRule sdObject = (ReportIndicatorRule) aNode.Tag;
				// The indicator descriptor also gets evTypeHash, the evaluation-to-indicator type
				// lookup built at load.
				descr = new ReportIndicatorRuleDescriptor(propGrid, sdObject, evTypeHash);
				propGrid.SelectedObject = descr;
				descr.OnMemberChangeEvent += OnNodeChanged;
			}
            else if (aNode.Tag is ReportSizeRule)
            {
                ReportSizeRule sdObject = (ReportSizeRule)aNode.Tag;
                descr = new ReportSizeRuleDescriptor(propGrid, sdObject);
                propGrid.SelectedObject = descr;
                descr.OnMemberChangeEvent += OnNodeChanged;
            }
            else if (aNode.Tag is ReportQueryDef)
            {
                ReportQueryDef sdObject = (ReportQueryDef)aNode.Tag;
                descr = new ReportQueryDescriptor(propGrid, sdObject);
                propGrid.SelectedObject = descr;
                descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }            
		}

		/// <summary>Event handler for OnChange events of objects shown in grid</summary>
		public void OnNodeChanged(object sender, AlfaDEventArgs e)
		{
			// Works on the currently selected node, which is the node whose descriptor the grid is
			// showing.
			TreeNode selectedNode = SelectedNode;
			if (selectedNode == null) return;
			object tagObject = SelectedNode.Tag;
			// Objects with tech info get ChangeTechInfo called on every edit made through the
			// grid.
			if (tagObject is IIxviDexInfo)
				((IIxviDexInfo) tagObject).TechInfo.ChangeTechInfo();

			// Only Name and ClassName feed node text, through Name or ToString, so only edits to
			// those properties re-label the node.
			if (e.Property.Name == "Name" || e.Property.Name == "ClassName")
			{
				BeginUpdate();
				SetNodeProperties(SelectedNode, selectedNode.Tag);
				EndUpdate();
			}

			propGrid.Refresh();
		}
			#endregion //Treeview events

			#region Treeview events
		/// <summary>Event handler for MouseDown event. Shows the context menu</summary>
		private void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Right)															return;
			TreeNode node = GetNodeAt(new System.Drawing.Point(e.X, e.Y));
			if (node == null)																			return;
			SelectedNode  = node;

			currentContextMenu = new AlfaContextMenu();

			AlfaUniEntry item;
			if (node.Tag is TreeMapReportDef)
			{
                // Network-layout reports are offered only indicator rules. Every other layout also
                // gets class entry, color rule and size rule entries.
                bool isNetworkReport = ((TreeMapReportDef)node.Tag).Layout == TreeMapLayout.Network;
                if (!isNetworkReport)
				{
					item = new AlfaUniEntry("addNewItem", SolTr.Translate("Add New Class Entry"), null, false);
					item.Handler += new ActionHandler(CmAddNewEntry);
					currentContextMenu.Entries.Add(item);

					item = new AlfaUniEntry("addNewColorRule", SolTr.Translate("Add New Color Rule"), null, false);
					item.Handler += new ActionHandler(CmAddNewColorRule);
					currentContextMenu.Entries.Add(item);

				}

				item = new AlfaUniEntry("addNewIndicatorRule", SolTr.Translate("Add New Indicator Rule"), null, false);
				item.Handler += new ActionHandler(CmAddNewIndicatorRule);
				currentContextMenu.Entries.Add(item);

				if (!isNetworkReport)
				{
					item = new AlfaUniEntry("addNewSizeRule", SolTr.Translate("Add New Size Rule"), null, false);
					item.Handler += new ActionHandler(CmAddNewSizeRule);
					currentContextMenu.Entries.Add(item);
				}

				currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
			}
			else if (node.Tag is ReportClassEntry)
			{
				// Class entries and the Root Queries group share CmAddNewQuery, which works out
				// the target list from the selected node.
				item = new AlfaUniEntry("addNewQuery", SolTr.Translate("Add New Query"), null, false);
				item.Handler += new ActionHandler(CmAddNewQuery);
				currentContextMenu.Entries.Add(item);
				currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
			}
            else if (IsRootQueriesNode(node))
            {
                item = new AlfaUniEntry("addNewRootQuery", SolTr.Translate("Add New Root Query"), null, false);
                item.Handler += new ActionHandler(CmAddNewQuery);
                currentContextMenu.Entries.Add(item);
                currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
            }

			if (!(node.Tag is TreeMapReportDef))
			{
				item = AlfaMenuManager.CreateCutEntry();
				item.Handler += new ActionHandler(CmCut);
				item.Enabler += new ItemEnabler(CeCut);
				currentContextMenu.AddEntry(item);
			}


			item = AlfaMenuManager.CreateCopyEntry();
			item.Handler += new ActionHandler(CmCopy);
			item.Enabler += new ItemEnabler(CeCopy);
			currentContextMenu.AddEntry(item);

			item = AlfaMenuManager.CreatePasteEntry();
			item.Handler += new ActionHandler(CmPaste);
			item.Enabler += new ItemEnabler(CePaste);
			currentContextMenu.AddEntry(item);

			if (!(node.Tag is TreeMapReportDef))
			{
				item = AlfaMenuManager.CreateDeleteEntry();
				item.Handler += new ActionHandler(CmDelete);
				item.Enabler += new ItemEnabler(CeDelete);
				currentContextMenu.AddEntry(item);
			}

			currentContextMenu.Show(this, new System.Drawing.Point(e.X, e.Y));
		}
		/// <summary>Event handler for DoubleClick event</summary>
		protected void OnDoubleClick(object sender, System.EventArgs e)
		{
		    if (SelectedNode != null)
		    {
		    }
		}
        
		/// <summary>Event handler for ItemDrag event. Initiates a drag event</summary>
		private void OnItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
				return;

			TreeNode node = (TreeNode) e.Item;

			if (node.Tag == null ||  node.Tag is string)
				return;

			if (node.Tag is ReportClassEntry || node.Tag is ReportSizeRule || node.Tag is ReportColorRule || node.Tag is ReportIndicatorRule || node.Tag is ReportQueryDef)
			{
				SelectedNode = node;
				DoDragDrop(e.Item , (System.Windows.Forms.DragDropEffects.Copy | System.Windows.Forms.DragDropEffects.Move));
			}
		}

		/// <summary>Event handler for DragEnter event. by setting the DragDropEffects property of the DragEventArgs parameter, this method indicates that the browser is a potential target of a drop operation.</summary>
		protected void OnDragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// This starting effect is replaced as soon as OnDragOver runs for the pointer
			// position.
			e.Effect = System.Windows.Forms.DragDropEffects.Move;
		}
		
		/// <summary>Event handler for DragLeave event</summary>
		protected void OnDragLeave(object sender, System.EventArgs e)
		{

		}

		/// <summary>Event handler for DragOver event. Determines the drop effect and eventually scrolls the TreeView</summary>
		private void OnDragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{			
			e.Effect = System.Windows.Forms.DragDropEffects.None;
			// GetNodeAt expects tree coordinates. The form's client point can be used because the
			// tree fills a split panel that starts at the form's client origin.
			Point aPoint = this.PointToClient(new Point(e.X, e.Y));
			
			// Find the node in which the dragged node will be moved or copied into
			TreeNode targetNode = GetNodeAt(aPoint);
			if (targetNode == null)
				return;

			// Scroll screen to next and previous node of target node
			int ydiff = this.Height - aPoint.Y;
			if( ydiff < this.Height/2 && ydiff>0 )
			{
				TreeNode dragOverNode = GetNodeAt(aPoint);
				if (dragOverNode.NextVisibleNode != null)
					dragOverNode.NextVisibleNode.EnsureVisible();
			}
			if( ydiff > this.Height/2 && ydiff<this.Height )
			{
				TreeNode dragOverNode = GetNodeAt(aPoint);
				if (dragOverNode.PrevVisibleNode != null)
					dragOverNode.PrevVisibleNode.EnsureVisible();
			}

			if (e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false))
			{
				TreeNode srcNode = (TreeNode)e.Data.GetData("System.Windows.Forms.TreeNode");

				try 
				{
					if (srcNode.Tag == null || srcNode.Tag is string)
						return;
				}
				catch (System.Exception ex) 
				{
					Console.WriteLine(ex.Message);
					return;
				}

				// Color, indicator and size rules may only be dropped onto a rule of the same
				// kind, which makes that drop a reorder.
				if (srcNode.Tag is ReportColorRule)
				{
					if (targetNode.Tag is ReportColorRule)
						e.Effect = System.Windows.Forms.DragDropEffects.Move;
				}
				else if (srcNode.Tag is ReportIndicatorRule)
				{
					if (targetNode.Tag is ReportIndicatorRule)
						e.Effect = System.Windows.Forms.DragDropEffects.Move;
				}
				else if (srcNode.Tag is ReportSizeRule)
				{
				    if (targetNode.Tag is ReportSizeRule)
						e.Effect = System.Windows.Forms.DragDropEffects.Move;
				}
				else if (srcNode.Tag is ReportQueryDef)
				{
                    // A query may go onto the Root Queries group, a class entry or another query.
                    // Bit 8 of KeyState is the Ctrl key, which turns the move into a copy.
                    if (IsRootQueriesNode(targetNode) || targetNode.Tag is ReportClassEntry||  targetNode.Tag is ReportQueryDef)
                    {
                        // The user can move this node onto another node (condition 
                        //   specified in OnDragOver) or copy onto another node by using the CTRL key.
                        e.Effect = ((e.KeyState & 8) > 0) ? System.Windows.Forms.DragDropEffects.Copy :  // pressed Ctrl
                                                            System.Windows.Forms.DragDropEffects.Move;
                    }
				}
			}
		}

		/// <summary>Event handler for DragDrop event. Makes actual move or copy</summary>
		private void OnDragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{			
			// Check if the Dragged Data is of Type TreeNode
			if (e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false))
			{
				// Get the Target node depending on the coordinates of the Drop event
				Point aPoint = this.PointToClient(new Point(e.X, e.Y));
				// The target is found again from the drop point, the same way OnDragOver found it.
				TreeNode targetNode = this.GetNodeAt(aPoint);
				if (targetNode == null)
					return;
                
				// Get the Draged node
				TreeNode srcNode = (TreeNode) e.Data.GetData(typeof(TreeNode));
				if (srcNode == null)
					return;

				if (targetNode == null || targetNode.Tag == null)
					return;

				// The handler is chosen by source type. Class entries have no handler here, so
				// dropping one makes no change.
				if (srcNode.Tag is ReportColorRule)
				{
					DropColorRuleNode(srcNode, targetNode, e);
					return;
				}
				if (srcNode.Tag is ReportIndicatorRule)
				{
					DropIndicatorRuleNode(srcNode, targetNode, e);
					return;
				}
				if (srcNode.Tag is ReportSizeRule)
				{
                    DropSizeRuleNode(srcNode, targetNode, e);
					return;
				}
                if (srcNode.Tag is ReportQueryDef)
                {
                    DropQueryNode(srcNode, targetNode, e);
                    return;
                }
			}
		}
		/// <summary>Moves color rule elements</summary>
		private void DropColorRuleNode(TreeNode aSrcNode, TreeNode aDestNode, System.Windows.Forms.DragEventArgs e)
		{
			// set the dragged node's position to position of the
			// drop node

			if (aSrcNode == aDestNode || aSrcNode.Parent != aDestNode.Parent)
				return;

			// Get object associated with source and target nodes
			ReportColorRule srcObj = (ReportColorRule) aSrcNode.Tag;
			// The cast relies on OnDragOver, which allows a color rule to be dropped only onto
			// another color rule.
			ReportColorRule dstObj = (ReportColorRule) aDestNode.Tag;

			// Retriev the report object.
            TreeMapReportDef rpt   = GetCurrentReport(aDestNode);

			// Handle move operations:
			if (e.Effect == System.Windows.Forms.DragDropEffects.Move)
			{
				// With rules [A,B,C] and A dropped on C, srcindex is 0 and dstindex is 2. Removing
				// A gives [B,C], and inserting at 2 gives [B,C,A].
				int srcindex = rpt.ColorRules.IndexOfObject(srcObj);
				int dstindex = rpt.ColorRules.IndexOfObject(dstObj);
				if (srcindex != -1 && dstindex != -1)
				{
					rpt.ColorRules.RemoveAt(srcindex);
					rpt.ColorRules.Insert(dstindex, srcObj);

					BeginUpdate();
					// Remove the drop node from its current location
					int index = aDestNode.Index;
					aSrcNode.Remove();
		
					// Insert the draged node at its new location
					aDestNode.Parent.Nodes.Insert(index, aSrcNode);
					
					SelectedNode = aSrcNode;
					EndUpdate();

					// The node object is reused, so the grid is refreshed for it in its new
					// position.
					SetPropertyGridObject(SelectedNode);
				}
			}
		}
		/// <summary>Moves indicator rule elements</summary>
		private void DropIndicatorRuleNode(TreeNode aSrcNode, TreeNode aDestNode, System.Windows.Forms.DragEventArgs e)
		{
			// set the dragged node's position to position of the
			// drop node

			if (aSrcNode == aDestNode || aSrcNode.Parent != aDestNode.Parent)
				return;

			// Get object associated with source and target nodes
			ReportIndicatorRule srcObj = (ReportIndicatorRule) aSrcNode.Tag;
			ReportIndicatorRule dstObj = (ReportIndicatorRule) aDestNode.Tag;

			// Retrieve the report object.
            TreeMapReportDef rpt = GetCurrentReport(aDestNode);

			// Handle move operations:
			if (e.Effect == System.Windows.Forms.DragDropEffects.Move)
			{
				// The same remove-then-insert on the model, so model and tree order stay matched.
				int srcindex = rpt.IndicatorRules.IndexOfObject(srcObj);
				int dstindex = rpt.IndicatorRules.IndexOfObject(dstObj);
				if (srcindex != -1 && dstindex != -1)
				{
					rpt.IndicatorRules.RemoveAt(srcindex);
					rpt.IndicatorRules.Insert(dstindex, srcObj);

					BeginUpdate();
					// Remove the drop node from its current location
					int index = aDestNode.Index;
					aSrcNode.Remove();
		
					// Insert the draged node at its new location
					aDestNode.Parent.Nodes.Insert(index, aSrcNode);
					
					SelectedNode = aSrcNode;
					EndUpdate();

					SetPropertyGridObject(SelectedNode);
				}
			}
		}
        /// <summary>Moves size rule elements</summary>
        private void DropSizeRuleNode(TreeNode aSrcNode, TreeNode aDestNode, System.Windows.Forms.DragEventArgs e)
        {
			// set the dragged node's position to position of the
			// drop node

			if (aSrcNode == aDestNode || aSrcNode.Parent != aDestNode.Parent)
				return;

			// Get object associated with source and target nodes
			ReportSizeRule srcObj = (ReportSizeRule) aSrcNode.Tag;
			ReportSizeRule dstObj = (ReportSizeRule) aDestNode.Tag;

			// Retrieve the report object.
            TreeMapReportDef rpt = GetCurrentReport(aDestNode);

			// Handle move operations:
			if (e.Effect == System.Windows.Forms.DragDropEffects.Move)
			{
				// The same remove-then-insert on the model, so model and tree order stay matched.
				int srcindex = rpt.SizeRules.IndexOfObject(srcObj);
				int dstindex = rpt.SizeRules.IndexOfObject(dstObj);
				if (srcindex != -1 && dstindex != -1)
				{
					rpt.SizeRules.RemoveAt(srcindex);
					rpt.SizeRules.Insert(dstindex, srcObj);

					BeginUpdate();
					// Remove the drop node from its current location
					int index = aDestNode.Index;
					aSrcNode.Remove();
		
					// Insert the draged node at its new location
					aDestNode.Parent.Nodes.Insert(index, aSrcNode);
					
					SelectedNode = aSrcNode;
					EndUpdate();

					SetPropertyGridObject(SelectedNode);
				}
			}
		}

        /// <summary>Moves or copies query elements</summary>
        private void DropQueryNode(TreeNode aSrcNode, TreeNode aDestNode, System.Windows.Forms.DragEventArgs e)
        {
			if (aSrcNode == aDestNode)
				return;

			// Get object associated with source and target nodes
            var srcObj  = (ReportQueryDef) aSrcNode.Tag;
            var dstObj  = (ReportQueryDef) null;

			// Retrieve the report object.
            var rpt     = GetCurrentReport(aDestNode);
            NameableObjectArray refObj = null;
            // The source query's parent decides which collection it is removed from or reordered
            // in.
            if (IsRootQueriesNode(aSrcNode.Parent))
            {
                refObj = rpt.RootQueries;
            }
            else if (aSrcNode.Parent.Tag is ReportClassEntry)
            {
                refObj = ((ReportClassEntry) aSrcNode.Parent.Tag).Queries;
            }
            // A source outside both kinds of list is left alone.
            if (refObj == null) { return; }

			// Handle move operations:
            if ((aSrcNode.Parent == aDestNode.Parent) && (aDestNode.Tag is ReportQueryDef))
			{
                if (e.Effect == System.Windows.Forms.DragDropEffects.Move)
                {
                    dstObj = (ReportQueryDef) aDestNode.Tag;
                    int srcindex = refObj.IndexOfObject(srcObj);
                    int dstindex = refObj.IndexOfObject(dstObj);
                    if (srcindex != -1 && dstindex != -1)
                    {
                        refObj.RemoveAt(srcindex);
                        refObj.Insert(dstindex, srcObj);

                        BeginUpdate();
                        int index = aDestNode.Index;
                        aSrcNode.Remove();

                        aDestNode.Parent.Nodes.Insert(index, aSrcNode);
                        
                        SelectedNode = aSrcNode;
                        EndUpdate();

                        SetPropertyGridObject(SelectedNode);
                    }
                }
			} else 
            {
                // Here the target has to be a list owner. A copy onto a sibling query, or any drop
                // onto a query under another parent, finds no list and returns without a change.
                NameableObjectArray dstArr = null;
                if (IsRootQueriesNode(aDestNode))
                {
                    dstArr = rpt.RootQueries;
                }
                else if (aDestNode.Tag is ReportClassEntry)
                {
                    dstArr = ((ReportClassEntry) aDestNode.Tag).Queries;
                }
                if (dstArr == null) { return; }
			    // Ask the used whether the user wants to copy/move the query.
                if (e.Effect == System.Windows.Forms.DragDropEffects.Move)
                {
                    if (!AlfaGui.ShowInfoYesNo (
                        String.Format(ITPlanSolution.SolTr.Translate("Are you sure that you want to move query '{0}' to '{1}'?"),
                        aSrcNode.Text, aDestNode.Text), "Designer"))
                    {
                         return;   
                    }
                    // A move keeps the same object and only changes which list holds it. Dropping
                    // on its own class entry therefore moves it to the end of that list.
                    dstObj = srcObj;
                    refObj.Remove(srcObj);
                } else
                {
                    // The copy is built through XML under the element name Query and gets a name
                    // not yet used in dstArr.
                    dstObj = new ReportQueryDef();
                    XmlSerializableUtils.Copy(srcObj, "Query", dstObj);
                    dstObj.Name = dstArr.GetUniqueName(dstObj.Name);
                }
                // Insert query at new location
                dstArr.Add(dstObj);
                BeginUpdate();

                // A moved node is re-parented with its selection kept and appended, matching the
                // Add at the end of the list. A copied query gets a new node, which becomes
                // selected.
                if (e.Effect == System.Windows.Forms.DragDropEffects.Move)
                {
                    aSrcNode.Remove();
                    aDestNode.Nodes.Add(aSrcNode);
                } else
                {
                    CreateQueryNode(aDestNode, dstObj, dstObj);
                }
                aDestNode.Expand();
                EndUpdate();

                SetPropertyGridObject(SelectedNode);
            }
		}

			#endregion //Treeview events
			#region Context menu entry events
		/// <summary>Event handler for Cut event</summary>
		private void CmCut(AlfaUniEntry anEntry)
		{
			// Copy runs first, so declining the delete prompt leaves the XML on the clipboard and
			// keeps the item.
			CmCopy(anEntry);
			CmDelete(anEntry);
		}
		/// <summary>Event handler for Cut event</summary>
		private void CeCut(AlfaUniEntry entry)
		{
			// Cut is enabled under the same condition as Delete, which in turn defers to Copy.
			CeDelete(entry);
		}
			
		/// <summary>Event handler for Copy event</summary>
		private void CmCopy(AlfaUniEntry anEntry)
		{
			string xml = "";
			AlfaXmlWriter writer = null;
			StreamReader sr = null;
			try
			{
				TreeNode node = SelectedNode;
				if (node == null) 
					return;

				 
				System.IO.MemoryStream ms = new System.IO.MemoryStream();
				writer = new AlfaXmlWriter(ms, Encoding.UTF8);
				writer.WriteStartDocument();
				writer.WriteStartElement("DefFragment");
				if (node.Tag is IAlfaXmlSerializable)
					((IAlfaXmlSerializable)node.Tag).WriteXml(writer);
				writer.WriteEndElement();
				writer.WriteEndDocument();
				writer.Flush();
				// The stream is rewound after Flush so that the reader starts at the beginning of
				// the written XML.
				ms.Position = 0;
				sr = new StreamReader(ms, Encoding.UTF8);
				xml = sr.ReadToEnd();
			}
			catch (System.Exception ex)
			{
				AlfaGui.ShowWarning(ex.Message);
			}
			finally
			{
				if (writer!=null)
					writer.Close();
				if (sr!=null)
					sr.Close();
			}
			try
			{
				Clipboard.SetDataObject(xml, true);
			}
			catch (System.Exception ex)
			{
				AlfaGui.ShowWarning(ex.Message);
			}
		}
		/// <summary>Event handler for Copy event</summary>
		private void CeCopy(AlfaUniEntry entry)
		{
			// Copy is enabled only for nodes whose tag can write itself as XML. That excludes the
			// group node and untagged nodes.
			bool enabled = false;
			TreeNode node = SelectedNode;
			if (node != null)
			{
				if (node.Tag != null)
				{
					if (node.Tag is IAlfaXmlSerializable)
						enabled = true;
				}
			}
			entry.Enabled = enabled;
		}

		/// <summary>Event handler for Paste event</summary>
		private void CePaste(AlfaUniEntry entry)
		{
			// Checks only that some text is on the clipboard, not whether it is a valid
			// definition. Each paste routine reports invalid content itself. A clipboard access
			// error leaves the entry disabled.
			bool enabled = false;
			if (SelectedNode != null)
			{
				try
				{
					if (Clipboard.GetDataObject().GetDataPresent(DataFormats.Text))
						enabled = true;
				}
				catch
				{
				}
			}
			entry.Enabled = enabled;
		}
		/// <summary>Event handler for Paste event</summary>
		private void CmPaste(AlfaUniEntry anEntry)
		{
			// Reads clipboard text, preferring Unicode over plain text, into an XML reader with
			// DTD processing prohibited. The reader is then handed to the paste routine for the
			// selected node's type. XML or other errors raised during a paste appear as one
			// warning, and the reader is closed in every case.
			XmlTextReader reader = null;
			try
			{
				TreeNode node = SelectedNode;
				if (node == null)
					return;

				IDataObject cbdata = Clipboard.GetDataObject();
				if (cbdata.GetDataPresent(DataFormats.UnicodeText))
					reader = new XmlTextReader(new StringReader((string)cbdata.GetData(DataFormats.UnicodeText)));
				else if (cbdata.GetDataPresent(DataFormats.Text))
					reader = new XmlTextReader(new StringReader((string)cbdata.GetData(DataFormats.Text)));
				else
					return;
				reader.DtdProcessing = DtdProcessing.Prohibit;

				if (node.Tag is TreeMapReportDef)
				{
					PasteInReport(reader, node);
				}
				if (node.Tag is ReportClassEntry)
				{
					PasteInClassEntry(reader, node);
				}
				if (node.Tag is ReportColorRule)
				{
					PasteInColorRule(reader, node);
				}
				if (node.Tag is ReportIndicatorRule)
				{
					PasteInIndicatorRule(reader, node);
				}
				if (node.Tag is ReportSizeRule)
				{
					PasteInSizeRule(reader, node);
				}
				if (node.Tag is ReportQueryDef)
				{
					PasteInReportQuery(reader, node);
				}
				if (IsRootQueriesNode(node))
				{
				    PasteInRootQueriesGroup(reader, node);
				}
			}
			catch (System.Exception ex)
			{
				AlfaGui.ShowWarning(ex.Message);
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
		}
		/// <summary>Event handler for Paste event</summary>
		private void PasteInReport(XmlReader reader, TreeNode aNode)
		{
			// Reads forward to the first element whose name it accepts; the DefFragment wrapper
			// itself is skipped. A whole TreeMapReportDef replaces the report, after confirmation,
			// and keeps the old name. A class entry is appended. Color, indicator and size rules
			// are appended with a name not used in their collection. Without an accepted element,
			// a warning is shown.
			TreeMapReportDef rep = (TreeMapReportDef)aNode.Tag;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "TreeMapReportDef")
					{
						if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace the content of the report?")))
							return;

						TreeMapReportDef newRep = new TreeMapReportDef();
						newRep.ReadXml(reader);
						newRep.Name = rep.Name;
						// The field is replaced so that OnClosing serializes the pasted
						// definition. BuildReportNode also retags the root node with newRep.
						report = newRep;
						BeginUpdate();
						BuildReportNode(aNode, newRep, newRep);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						return;
					}
					if (reader.Name == "ClassEntry")
					{
						ReportClassEntry classEntry = new ReportClassEntry();
						classEntry.ReadXml(reader);
						rep.ClassEntries.Add(classEntry);
						BeginUpdate();
						CreateClassEntryNode(aNode, classEntry, classEntry);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						return;
					}
					if (reader.Name == "ColorRule")
					{
						ReportColorRule rule = new ReportColorRule();
						rule.ReadXml(reader);
						rule.Name = rep.ColorRules.GetUniqueName(rule.Name);
						rep.ColorRules.Add(rule);
						BeginUpdate();
						CreateColorRuleNode(aNode, rule, rule);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						return;
					}
					if (reader.Name == "IndicatorRule")
					{
						ReportIndicatorRule rule = new ReportIndicatorRule();
						rule.ReadXml(reader);
						rule.Name = rep.IndicatorRules.GetUniqueName(rule.Name);
						rep.IndicatorRules.Add(rule);
						BeginUpdate();
						CreateIndicatorRuleNode(aNode, rule, rule);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						return;
					}
					if (reader.Name == "SizeRule")
					{
						ReportSizeRule rule = new ReportSizeRule();
						rule.ReadXml(reader);
						rule.Name = rep.SizeRules.GetUniqueName(rule.Name);
						rep.SizeRules.Add(rule);
						BeginUpdate();
						CreateSizeRuleNode(aNode, rule, rule);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						return;
					}
				}
			}

			AlfaGui.ShowWarning(AlfaCore.Tr.Translate("Clipboard does not contain a valid definition."));
		}
        /// <summary>Event handler for Paste event</summary>
        private void PasteInRootQueriesGroup(XmlReader reader, TreeNode aNode)
        {
            // Accepts only a Query element and appends it to RootQueries under a name not yet used
            // there.
            TreeMapReportDef rep = this.GetCurrentReport(aNode);

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Query")
                {
					ReportQueryDef query = new ReportQueryDef();
					query.ReadXml(reader);
					query.Name = rep.RootQueries.GetUniqueName(query.Name);
                    rep.RootQueries.Add(query);
					BeginUpdate();
					CreateQueryNode(aNode, query, query);
					EndUpdate();
					SetPropertyGridObject(SelectedNode);
                    return;
                }
            }

            AlfaGui.ShowWarning(AlfaCore.Tr.Translate("Clipboard does not contain a valid definition."));
        }
        private void PasteInClassEntry(XmlReader reader, TreeNode aNode)
		{
			// A pasted ClassEntry replaces the selected entry at the same index, after
			// confirmation, and keeps the pasted class name. A pasted Query is appended to the
			// entry's queries with a unique name.
			TreeMapReportDef            rep   = GetCurrentReport  (aNode);
			ReportClassEntry      classEntry = (ReportClassEntry) aNode.Tag;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "ClassEntry")
					{
						if (!AlfaGui.ShowWarningYesNo(ITPlanSolution.SolTr.Translate("Would you like to replace the content of the entry?")))
							return;

						ReportClassEntry newClassEntry = new ReportClassEntry();
						newClassEntry.ReadXml(reader);
						int index = rep.ClassEntries.IndexOfObject(classEntry);
						rep.ClassEntries.RemoveAt(index);
						rep.ClassEntries.Insert(index, newClassEntry);
						BeginUpdate();
						// The existing node is rebuilt in place, so its position stays and its
						// query children are recreated from the new entry.
						BuildClassEntryNode(aNode, newClassEntry, newClassEntry);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						return;
					}
					if (reader.Name == "Query")
					{
						ReportQueryDef query = new ReportQueryDef();
						query.ReadXml(reader);
						query.Name = classEntry.Queries.GetUniqueName(query.Name);
                        classEntry.Queries.Add(query);
						BeginUpdate();
						CreateQueryNode(aNode, query, query);
						EndUpdate();
						SetPropertyGridObject(SelectedNode);
						return;
					}
				}
			}

			AlfaGui.ShowWarning(AlfaCore.Tr.Translate("Clipboard does not contain a valid definition."));
		}
		/// <summary>Event handler for Paste event</summary>
		private void PasteInColorRule(XmlReader reader, TreeNode aNode)
		{
			// Replaces the selected color rule at its index with the pasted one, after
			// confirmation. The old rule's name is kept, so the node label and name uniqueness do
			// not change.
			TreeMapReportDef         rep  = (TreeMapReportDef)GetCurrentReport(aNode);
			ReportColorRule oldRule      = (ReportColorRule)aNode.Tag;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "ColorRule")
				{
					if (!AlfaGui.ShowWarningYesNo(ITPlanSolution.SolTr.Translate("Would you like to replace Color Rule content?")))
						return;

					ReportColorRule       rule = new ReportColorRule();
					rule.ReadXml(reader);
					rule.Name = oldRule.Name;
					int index = rep.ColorRules.IndexOfObject(oldRule);
					rep.ColorRules.RemoveAt(index);
					rep.ColorRules.Insert(index, rule);
					BeginUpdate();
					BuildColorRuleNode(aNode, rule, rule);
					EndUpdate();
					SetPropertyGridObject(SelectedNode);
					return;
				}
			}

			AlfaGui.ShowWarning(AlfaCore.Tr.Translate("Clipboard does not contain a valid definition."));
		}
		/// <summary>Event handler for Paste event</summary>
		private void PasteInIndicatorRule(XmlReader reader, TreeNode aNode)
		{
			// Replaces the selected indicator rule at the same index with the pasted one, after
			// confirmation, keeping the old rule's name.
			TreeMapReportDef                  rep  = (TreeMapReportDef)GetCurrentReport(aNode);
			ReportIndicatorRule               oldRule = (ReportIndicatorRule)aNode.Tag;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "IndicatorRule")
				{
					if (!AlfaGui.ShowWarningYesNo(ITPlanSolution.SolTr.Translate("Would you like to replace the content of the indicator rule?")))
						return;

					ReportIndicatorRule       rule = new ReportIndicatorRule();
					rule.ReadXml(reader);
					rule.Name = oldRule.Name;
					int index = rep.IndicatorRules.IndexOfObject(oldRule);
					rep.IndicatorRules.RemoveAt(index);
					rep.IndicatorRules.Insert(index, rule);
					BeginUpdate();
					BuildIndicatorRuleNode(aNode, rule, rule);
					EndUpdate();
					SetPropertyGridObject(SelectedNode);
					return;
				}
			}

			AlfaGui.ShowWarning(AlfaCore.Tr.Translate("Clipboard does not contain a valid definition."));
		}
		/// <summary>Event handler for Paste event</summary>
		private void PasteInSizeRule(XmlReader reader, TreeNode aNode)
		{
			// Replaces the selected size rule at the same index with the pasted one, after
			// confirmation, keeping the old rule's name.
			TreeMapReportDef             rep  = (TreeMapReportDef)GetCurrentReport(aNode);
			ReportSizeRule oldRule      = (ReportSizeRule)aNode.Tag;

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "SizeRule")
				{
					if (!AlfaGui.ShowWarningYesNo(ITPlanSolution.SolTr.Translate("Would you like to replace the content of the size rule?")))
						return;

					ReportSizeRule       rule = new ReportSizeRule();
					rule.ReadXml(reader);
					rule.Name = oldRule.Name;
					int index = rep.SizeRules.IndexOfObject(oldRule);
					rep.SizeRules.RemoveAt(index);
					rep.SizeRules.Insert(index, rule);
					BeginUpdate();
					BuildSizeRuleNode(aNode, rule, rule);
					EndUpdate();
					SetPropertyGridObject(SelectedNode);
					return;
				}
			}

			AlfaGui.ShowWarning(AlfaCore.Tr.Translate("Clipboard does not contain a valid definition."));
		}

        /// <summary>Event handler for Paste event</summary>
        private void PasteInReportQuery(XmlReader reader, TreeNode aNode)
        {
            // Replaces the selected query with the pasted one, after confirmation, keeping its
            // name. The owning list is chosen from the node's parent, the same way DropQueryNode
            // chooses it.
            TreeMapReportDef rep = GetCurrentReport(aNode);
            ReportQueryDef oldQry = (ReportQueryDef) aNode.Tag;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Query")
                {
                    if (!AlfaGui.ShowWarningYesNo(ITPlanSolution.SolTr.Translate("Would you like to replace the content of the report query?")))
                        return;

                    ReportQueryDef query = new ReportQueryDef();
                    query.ReadXml(reader);
                    query.Name = oldQry.Name;
                    NameableObjectArray refObj = null;
                    if (IsRootQueriesNode(aNode.Parent))
                    {
                        refObj = report.RootQueries;
                    }
                    else if (aNode.Parent.Tag is ReportClassEntry)
                    {
                        refObj = ((ReportClassEntry)aNode.Parent.Tag).Queries;
                    }
                    if (refObj == null) { return; }

                    // Removing and inserting at the same index keeps the query's order, so the
                    // existing node only needs rebuilding.
                    int index = refObj.IndexOfObject(oldQry);
                    refObj.RemoveAt(index);
                    refObj.Insert(index, query);
                    BeginUpdate();
                    this.BuildQueryNode(aNode, query, query);
                    EndUpdate();
                    SetPropertyGridObject(SelectedNode);
                    return;
                }
            }

            AlfaGui.ShowWarning(AlfaCore.Tr.Translate("Clipboard does not contain a valid definition."));
        }

		/// <summary>Event handler for Delete event</summary>
		private void CmDelete(AlfaUniEntry anEntry)
		{
			// Removes the selected object from its owning collection after a type-specific
			// confirmation and then removes its node. Declining any prompt returns before either
			// change. Queries are taken from their parent class entry when there is one, and
			// otherwise from RootQueries.
			TreeNode node = SelectedNode;
			if (node == null) 
				return;
			
			TreeMapReportDef rep = GetCurrentReport(node);
			if (rep == null) return;

			if (node.Tag is ReportClassEntry)
			{
				if (!AlfaGui.ShowWarningYesNo(ITPlanSolution.SolTr.Translate("Would you like to delete the cell?")))
					return;

				ReportClassEntry values = (ReportClassEntry) node.Tag;
                rep.ClassEntries.RemoveObject(values);
			}
		    if (node.Tag is ReportQueryDef)
			{
				if (!AlfaGui.ShowWarningYesNo (
                    ITPlanSolution.SolTr.Translate("Would you like to delete the query?")))
					return;

				ReportQueryDef values = (ReportQueryDef) node.Tag;
                if (node.Parent.Tag is ReportClassEntry)
                {
                    ((ReportClassEntry)    node.Parent.Tag).Queries.RemoveObject(values);
                } else
                {
                    rep.RootQueries.RemoveObject(values);
                }
			}
			if (node.Tag is ReportColorRule)
			{
				if (!AlfaGui.ShowWarningYesNo (
                    ITPlanSolution.SolTr.Translate("Would you like to delete the color rule?")))
					return;

				ReportColorRule color = (ReportColorRule) node.Tag;
				rep.ColorRules.RemoveObject(color);
			}
			if (node.Tag is ReportIndicatorRule)
			{
				if (!AlfaGui.ShowWarningYesNo (
                    ITPlanSolution.SolTr.Translate("Would you like to delete the indicator rule?")))
					return;

				ReportIndicatorRule ind = (ReportIndicatorRule) node.Tag;
				rep.IndicatorRules.RemoveObject(ind);
			}
			if (node.Tag is ReportSizeRule)
			{
				if (!AlfaGui.ShowWarningYesNo(AlfaCore.Tr.Translate("Would you like to delete the size rule?")))
					return;

				ReportSizeRule color = (ReportSizeRule) node.Tag;
				rep.SizeRules.RemoveObject(color);
			}
			DeleteOneNode(node);
		}
		/// <summary>Event handler for Delete event</summary>
		private void CeDelete(AlfaUniEntry entry)
		{
			// Delete is enabled under the same condition as Copy: the node must hold a
			// serializable object.
			CeCopy(entry);
		}
		// Delete a single node from the tree. Handles the TreeView selection
		private void DeleteOneNode(TreeNode aNode)
		{
			// Picks the next sibling, or the parent when the node is the last child, before
			// removing it, so that selection moves to a neighbour. For siblings [A,B,C], deleting
			// B selects C and deleting C selects the parent.
			BeginUpdate();
			TreeNode parentNode = aNode.NextNode;
			if (parentNode == null)
				parentNode = aNode.Parent;
			aNode.Remove();

			if (parentNode != null)
			{
				SelectedNode = parentNode;
				SelectedNode.EnsureVisible();
			}
			EndUpdate();
		}
			#endregion
			#region Context menu item events
		/// <summary>Event handler for AddNewItem event</summary>
		protected void CmAddNewEntry(AlfaUniEntry anEntry)
		{
			// Offered only on the report node, whose tag is cast to the definition. The user picks
			// a class from GridReport's descriptor class list; the first selection is used. A
			// class that already has an entry is rejected with an error. Otherwise a new entry is
			// added to the model and to the tree, and it becomes selected.
			try
			{
				if (SelectedNode == null)
					return;

				TreeMapReportDef sdObject = (TreeMapReportDef) SelectedNode.Tag;
				if (sdObject == null) 
					return;

				// Clear search string and show all items
				AlfaObjSelectComboDlg selDlg = new AlfaObjSelectComboDlg();
				selDlg.SearchString = "";
				selDlg.Text = AlfaCore.Tr.Translate("Select Object Class");

				AlfaStrArray list = GridReport.GetDescriptorClasses(ms);
				selDlg.Items = list;

				DialogResult dr = selDlg.ShowDialog();
				selDlg.Dispose();
				if (dr != DialogResult.OK || selDlg.SelectionCount == 0)
					return;

				string className = (string) selDlg.Selection[0];
				if (sdObject.GetClassEntry(className) != null)
				{
					AlfaGui.ShowError(String.Format(ITPlanSolution.SolTr.Translate("An entry for the object class {0} already exists."), className));
					return;
				}

				ReportClassEntry values = new ReportClassEntry();
				values.ClassName = className;
				sdObject.ClassEntries.Add(values);

				BeginUpdate();

				// Passing the new entry as the selection target makes its node the selected one,
				// so EnsureVisible scrolls to it.
				CreateClassEntryNode(SelectedNode, values, values);
				if (SelectedNode != null)
					SelectedNode.EnsureVisible();

				EndUpdate();
				SetPropertyGridObject(SelectedNode);
			}
			catch (System.Exception ex)
			{
				AlfaGui.ShowError(ex.Message);
			}
		}
		/// <summary>Event handler for AddNewColorRule event</summary>
		protected void CmAddNewColorRule(AlfaUniEntry anEntry)
		{
			// Adds a color rule named from "Color Rule" with a name not yet used among the color
			// rules. It is inserted after the existing color rules and selected.
			try
			{
				if (SelectedNode == null)
					return;
				TreeMapReportDef sdObject = (TreeMapReportDef) SelectedNode.Tag;
				if (sdObject == null) 
					return;

				ReportColorRule rule = new ReportColorRule();
                rule.Name = sdObject.ColorRules.GetUniqueName("Color Rule");
				sdObject.ColorRules.Add(rule);

				BeginUpdate();

				CreateColorRuleNode(SelectedNode, rule, rule);
				if (SelectedNode != null)
					SelectedNode.EnsureVisible();

				EndUpdate();
				SetPropertyGridObject(SelectedNode);
			}
			catch (System.Exception ex)
			{
				AlfaGui.ShowError(ex.Message);
			}
		}
		/// <summary>Event handler for AddNewIndicator event</summary>
		protected void CmAddNewIndicatorRule(AlfaUniEntry anEntry)
		{
			// Adds an indicator rule named from "Indicator Rule", unique within IndicatorRules,
			// and selects its node.
			try
			{
				if (SelectedNode == null)
					return;
                TreeMapReportDef sdObject = (TreeMapReportDef) SelectedNode.Tag;
				if (sdObject == null) 
					return;

                ReportIndicatorRule rule = new ReportIndicatorRule();
                rule.Name = sdObject.IndicatorRules.GetUniqueName("Indicator Rule");
				sdObject.IndicatorRules.Add(rule);

				BeginUpdate();

				CreateIndicatorRuleNode(SelectedNode, rule, rule);
				if (SelectedNode != null)
					SelectedNode.EnsureVisible();

				EndUpdate();
				SetPropertyGridObject(SelectedNode);
			}
			catch (System.Exception ex)
			{
				AlfaGui.ShowError(ex.Message);
			}
		}
		/// <summary>Event handler for AddNewSizeRule event</summary>
		protected void CmAddNewSizeRule(AlfaUniEntry anEntry)
		{
			// Adds a size rule named from "Size Rule", unique within SizeRules, and selects its
			// node.
			try
			{
				if (SelectedNode == null)
					return;
                TreeMapReportDef sdObject = (TreeMapReportDef) SelectedNode.Tag;
				if (sdObject == null) 
					return;

				ReportSizeRule rule = new ReportSizeRule();
                rule.Name = sdObject.SizeRules.GetUniqueName("Size Rule");
				sdObject.SizeRules.Add(rule);

				BeginUpdate();

				CreateSizeRuleNode(SelectedNode, rule, rule);
				if (SelectedNode != null)
					SelectedNode.EnsureVisible();

				EndUpdate();
				SetPropertyGridObject(SelectedNode);
			}
			catch (System.Exception ex)
			{
				AlfaGui.ShowError(ex.Message);
			}
		}
		/// <summary>Event handler for AddNewQuery event</summary>
		protected void CmAddNewQuery(AlfaUniEntry anEntry)
		{
			// The target list comes from the selected node: RootQueries for the group, or Queries
			// for a class entry. Any other node returns without change. The new query is named
			// from "Query", unique within that list, appended and selected.
			try
			{
				if (SelectedNode == null || SelectedNode.Tag == null)
					return;
				NameableObjectArray refObj = null;
				if (IsRootQueriesNode(SelectedNode)) 
                {
                    refObj = report.RootQueries;
                } else if (SelectedNode.Tag is ReportClassEntry) 
					refObj = ((ReportClassEntry)SelectedNode.Tag).Queries;
				if (refObj == null)
					return;

				ReportQueryDef query = new ReportQueryDef();
			    query.Name = refObj.GetUniqueName("Query");
				refObj.Add(query);

				BeginUpdate();

				CreateQueryNode(SelectedNode, query, query);
				if (SelectedNode != null)
					SelectedNode.EnsureVisible();

				EndUpdate();
				SetPropertyGridObject(SelectedNode);
			}
			catch (System.Exception ex)
			{
				AlfaGui.ShowError(ex.Message);
			}
		}
			#endregion
		/// <summary>Disposes the used resources</summary>
		protected override void Dispose( bool disposing )
		{
			// The components container owns imageList. It is released only on an explicit dispose,
			// before the base form cleans up.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
        #region Windows Form Designer generated code
		/// <summary>Required method for Designer support - do not modify the contents of this method with the code editor</summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TreeMapReportDesigner));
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
            // TreeMapReportDesigner
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(834, 539);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.btnPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "TreeMapReportDesigner";
            this.Text = "Tree Map Report Assistant";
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

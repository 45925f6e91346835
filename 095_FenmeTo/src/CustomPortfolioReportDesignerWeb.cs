/*
 * Edits a portfolio report definition through a web designer's explorer tree and property grid.
 * OnEnterView reads the report from the XML of the portfolio control definition, and OnExitView,
 * when the view is left with a positive result, validates it and writes the XML back. RescanTree
 * rebuilds the tree: a root node for the report holds a connections query node, three axis nodes
 * and one node per query. Selecting a node puts a matching descriptor in the grid, whose change
 * events reach OnNodeChanged. The menu commands add, paste and delete queries, changing the
 * report's query list and the tree together.
 */
using System;
using System.Collections;
using System.Xml;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Expand;
using ITPlanSolution;



namespace FenmeTo
{
	// **********************************************************************
	[AlfaClass ("EditorHandler")]
	public class CustomPortfolioReportDesignerWeb: WebReportDesignerBase
	{
		/// <summary>
		/// Working copy of the report being edited; it stays null when no portfolio control
		/// definition is found, and then OnExitView writes nothing back.
		/// </summary>
		protected PortfolioReportDef report;

		private Hashtable	indTypeHash = new Hashtable ();
		private Hashtable	evTypeHash = new Hashtable ();

		public CustomPortfolioReportDesignerWeb		()
		{
		}
		
		// **********************************************************************

		[AlfaMethod ("EditorHandler","OnEnterView")]
		public virtual void OnEnterView		(IAlfaView aView)
		{
			try
			{
				// Base setup comes first, since the lines below read fields declared in the base
				// class.
				InitBase	(aView);

				AlfaViewDef	viewDef		= alfaReport.ViewDef;
				if (viewDef == null)
				{
					// A report without a view definition gets a custom report view here, so a
					// control definition can still be looked up from it.
					viewDef = alfaReport.CreateCustomReportView (ms);
				}
				controlDef = CustomPortfolioReport.GetPortfolioControlDef (viewDef);

				if (controlDef != null)
				{
					report = new PortfolioReportDef();
					report.ReadXml (controlDef.XmlDef);
					// The name shown and saved comes from the surrounding report, not from the XML
					// just read.
					report.Name = alfaReport.Name;
				}
			}
			catch (Exception e)
			{
				// Failures are recorded on the view instead of being thrown to the caller.
				aView.ErrorState.Set (e, AppError.Error);
			}
		}

		// **********************************************************************
		[AlfaMethod ("EditorHandler","OnGetExplorerMenu")]
		public override void	OnGetExplorerMenu  (AlfaPresentationDesignTree anObject, AlfaExplNode aNode, WebDesignerMenu aMenu)
		{
			// Base menu items come first and the portfolio items are appended after them.
			base.OnGetExplorerMenu (anObject, aNode, aMenu);

			WebDesignerMenuItem		anItem		= null;
			// Adding a query is offered only on the report root node.
			if (aNode.Tag is PortfolioReportDef)
			{
				aMenu.AddItem (SolTr.Translate("Add New Query"), "CmAddNewQuery");
				aMenu.AddSeparator ();
			}

			aMenu.AddItem (SolTr.Translate("Clipboard") + "...", "CmClipboard");
			aMenu.AddSeparator ();

			// Cut and Delete are offered only for query nodes, while Copy and Paste are offered
			// for every node.
			if (aNode.Tag is ReportQueryDef)
			{
				anItem = aMenu.CreateCutItem ();
				CeCut (anItem);
			}
			anItem = aMenu.CreateCopyItem ();
			CeCopy (anItem);
			anItem = aMenu.CreatePasteItem ();			
			CePaste (anItem);

			if (aNode.Tag is ReportQueryDef)
			{
				anItem = aMenu.CreateDeleteItem ();
				CeDelete (anItem);
			}
		}

		// **********************************************************************
		[AlfaMethod ("EditorHandler","OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			// A false result means the view is left without saving changes.
			if (!bRes)
				return;

			try
			{
				// specify if controldef has chenged
				if (controlDef != null && report != null)
				{
					// If validation throws, the catch below records the error, and neither the XML
					// nor the change flag is written.
					report.ShapeSourceDef.Validate();
					controlDef.XmlDef = XmlSerializableUtils.WriteXml (report);
					reportDesigner.SetChanges(alfaReport);
				}
			}
			catch (Exception e)
			{
				aView.ErrorState.Set (e, AppError.Error);
			}
		}
		
		// **********************************************************************
		protected override void	RescanTree(AlfaPresentationDesignTree aTree, object aSelObj)
		{
			try
			{
				dTree = aTree;
				// Errors are cleared so each rescan reports only its own failures; an exception
				// stops the build and adds its message.
				errors.Clear();
				(dTree.Explorer.RootNode as AlfaExplNode).ClearNodes();
				// The root is created with empty text; SetNodeProperties then gives it the
				// report's name.
				reportRoot = dTree.Explorer.RootNode.CreateNode ("") as AlfaExplNode;
				reportRoot.Tag = report;
				BuildReportNode (reportRoot, report, aSelObj);
				reportRoot.IsExpanded = true;
				SelectNode (reportRoot);
			}
			catch (Exception e)
			{
				errors.Add (e.Message);
			}
		}

		/// <summary>
		/// Sets tag, text, picture and menu flag by the runtime type of the object. The connections
		/// query node keeps the translated text it was created with and gets no menu flag here.
		/// </summary>
		private void SetNodeProperties(AlfaExplNode aNode, object aSemObj)
		{
			if (aSemObj is PortfolioReportDef)
			{
				PortfolioReportDef	report = (PortfolioReportDef)aSemObj;
				aNode.Tag = report;
				aNode.Text = report.Name;
				aNode.Picture = "RDReport";
				aNode.HasMenu = true;
			}

			if (aSemObj is PortfolioAxisDef)
			{
				PortfolioAxisDef axisDef = (PortfolioAxisDef)aSemObj;
				aNode.Tag = axisDef;
				aNode.Text = axisDef.ToDesignString();
				aNode.Picture = "RDItem";
				aNode.HasMenu = true;
				return;
			}

			if (aSemObj is ReportQueryDef)
			{
				ReportQueryDef query = (ReportQueryDef)aSemObj;
				aNode.Tag = query;
				aNode.Text = query.ToString ();
				aNode.Picture = "Query.png";
				aNode.HasMenu = true;
				return;
			}

			if (aSemObj is PortfolioConnectionsQueryDef)
			{
				PortfolioConnectionsQueryDef connectionsQuery = (PortfolioConnectionsQueryDef)aSemObj;
				aNode.Tag = connectionsQuery;
				aNode.Picture = "ConnectionQuery.png";
				return;
			}
		}
		/// <summary>
		/// Children are built in a fixed order: connections query, then X, Y and P axes, then one
		/// node per query in list order.
		/// </summary>
		private void BuildReportNode(AlfaExplNode aNode, PortfolioReportDef anObj, object aSelObj)
		{
			aNode.ClearNodes();
			SetNodeProperties (aNode, anObj);
			CreateConnectionsQueryNode (aNode, anObj.ConnectionQuery, aSelObj);
			CreateAxisNode (aNode, anObj.XAxis, aSelObj);
			CreateAxisNode (aNode, anObj.YAxis, aSelObj);
			CreateAxisNode (aNode, anObj.PAxis, aSelObj);
			for (int i = 0; i < anObj.Queries.Count; i++)
			{
				ReportQueryDef query = (ReportQueryDef) anObj.Queries [i];
				CreateQueryNode (aNode, query, aSelObj);
			}
		}

		/// <summary>
		/// Returns the index just after the last child tagged with a query, scanning backwards. For
		/// children [connections, X, Y, P, Q1, Q2] the last query is at 5, so it returns 6; with no
		/// query children it returns 0.
		/// </summary>
		private int GetInsertPosition (AlfaExplNode aParentNode, ReportQueryDef anObj)
		{
			int positionToInsert = 0;
			if (aParentNode.HasSubNodes)
			{
				for (int i = aParentNode.Nodes.Count-1; i >= 0; i--)
				{
					if (aParentNode.Nodes [i].Tag is ReportQueryDef)
					{
						positionToInsert = i+1; 
						break;
					}
				}
			}
			return positionToInsert;
		}
				
		private void	CreateAxisNode(AlfaExplNode aParentNode, PortfolioAxisDef anObj, object aSelObj)
		{
			// The node starts with the axis Type as text, which SetNodeProperties replaces with
			// the axis design string.
			AlfaExplNode	axisNode	= aParentNode.CreateNode (anObj.Type) as AlfaExplNode;
			// Selection is by reference, so only the very object passed as aSelObj is selected.
			if (anObj == aSelObj)
				SelectNode (axisNode);
			BuildAxisNode(axisNode, anObj, aSelObj);
		}
		
		private void	BuildAxisNode(AlfaExplNode aNode, PortfolioAxisDef anObj, object aSelObj)
		{
			SetNodeProperties(aNode, anObj);
		}
		
		private AlfaExplNode	CreateQueryNode(AlfaExplNode aParentNode, ReportQueryDef anObj, object aSelObj)
		{
			AlfaExplNode	aNode	= aParentNode.CreateNode (anObj.Name) as AlfaExplNode;

			if (anObj == aSelObj)
				SelectNode (aNode);

			BuildQueryNode (aNode, anObj, aSelObj);
			return aNode;
		}
		
		private void		BuildQueryNode(AlfaExplNode aNode, AlfaSearchEntry anObj, object aSelObj)
		{
			aNode.ClearNodes();
			SetNodeProperties(aNode, anObj);
		}
		
		
		private void CreateConnectionsQueryNode(AlfaExplNode aParentNode, PortfolioConnectionsQueryDef aConnectionQuery, object aSelObj)
		{
			AlfaExplNode				connectionsQueryNode	= aParentNode.CreateNode (SolTr.Translate("Connections Query")) as AlfaExplNode;

			// This node is selected by assigning SelectedNode rather than through SelectNode.
			if (aConnectionQuery == aSelObj)
				SelectedNode = connectionsQueryNode;

			SetNodeProperties(connectionsQueryNode, aConnectionQuery);
		}

		/// <summary>
		/// Finds the nearest node tagged with a report starting from aNode, or returns null if
		/// there is none.
		/// </summary>
		private PortfolioReportDef GetCurrentReport (AlfaExplNode aNode)
		{
			AlfaExplNode aTypeNode = GetCurrentTypeNode (aNode, typeof (PortfolioReportDef));
			if (aTypeNode != null)
				return (PortfolioReportDef)aTypeNode.Tag;
			return null;
		}
		
		protected override void SetPropertyGridObject (AlfaExplNode aNode)
		{
			if (dTree.Grid == null)
				return;
			if (aNode == null)
				return;
			// The grid is cleared first, so a node whose tag matches none of the types below
			// leaves it empty.
			dTree.Grid.SelectedObject = null;
			AlfaObjDescriptor	descr	= null;
			

			if (aNode.Tag is PortfolioReportDef)
			{
				PortfolioReportDef	report	= (PortfolioReportDef)aNode.Tag;
				descr = new PortfolioReportDescriptor (dTree.Grid, report);
				dTree.Grid.SelectedObject = descr;
				descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler (OnNodeChanged);
				// Only the report descriptor also forwards method changes; the others forward
				// member changes alone.
				descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler (OnNodeChanged);
				return;
			}

			if (aNode.Tag is PortfolioAxisDef)
			{
				// The axis descriptor also needs the owning report, found from the currently
				// selected node.
				PortfolioReportDef	report	= GetCurrentReport (dTree.SelectedNode);
				PortfolioAxisDef	axis	= (PortfolioAxisDef)aNode.Tag;
				descr = new PortfolioAxisDescriptor (dTree.Grid, axis, report);
				dTree.Grid.SelectedObject = descr;
						descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler (OnNodeChanged);
				return;
			}

			if (aNode.Tag is ReportQueryDef)
			{
				ReportQueryDef	query	= (ReportQueryDef)aNode.Tag;
				descr = new ReportQueryBaseDescriptor (dTree.Grid, query);
				dTree.Grid.SelectedObject = descr;
						descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler (OnNodeChanged);
				return;
			}

			if (aNode.Tag is PortfolioConnectionsQueryDef)
			{
				PortfolioConnectionsQueryDef connectionsQuery = (PortfolioConnectionsQueryDef)aNode.Tag;
				descr = new PortfolioConnectionsQueryDescriptor (dTree.Grid, connectionsQuery);
				dTree.Grid.SelectedObject = descr;
						descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler (OnNodeChanged);
				return;
			}
		}
		
		public void OnNodeChanged		(object sender, AlfaDEventArgs e)
		{
			AlfaExplNode nd = dTree.SelectedNode;

			if (nd  == null)
				return;

			object eqlTag = nd.Tag;

			// Any tag implementing IIxviDexInfo has ChangeTechInfo called on its TechInfo for
			// every change.
			if (eqlTag is IIxviDexInfo)
			{
				((IIxviDexInfo) eqlTag).TechInfo.ChangeTechInfo ();
			}

			GetCurrentReport (nd);

			// Only Name or ClassName changes alter what the node shows, so only they refresh it.
			if (e.Property.Name == "Name" || e.Property.Name == "ClassName")
			{
				SetNodeProperties (nd, nd.Tag);
			}
		}
		
		protected override void CeDelete (WebDesignerMenuItem anItem)
		{
			// Axes are part of the report and cannot be deleted; for other nodes Delete is enabled
			// on the same terms as Copy.
			if (dTree.SelectedNode.Tag is PortfolioAxisDef)
			{
				anItem.Enabled = false;
				return;
			}
			CeCopy (anItem);
		}

		
		protected void CmAddNewQuery(PresentationEvent ev)
		{
			if (dTree.SelectedNode == null || dTree.SelectedNode.Tag == null)
				return;
			AlfaExplNode	parentNode	= dTree.SelectedNode;
			PortfolioReportDef	report	= GetCurrentReport (parentNode);
			if (report == null)
				return;
			ReportQueryDef 		newQuery = new ReportQueryDef();

			// The query is added to the report's list before its node is made, so the list and the
			// tree stay in step.
			newQuery.Name = report.Queries.GetUniqueName ("Query");
			report.Queries.Add (newQuery);

			// Passing the new query as the selection makes its new node the selected one.
			CreateQueryNode (parentNode, newQuery, newQuery);
			PrepareTreeUpdate (parentNode, newQuery);
		}

		protected override void PasteReportObject (PresentationEvent ev, XmlReader reader, AlfaExplNode aNode)
		{
			// The pasted XML is routed by the type of the target node's tag.
			if (aNode.Tag is PortfolioReportDef)
				PasteInReport (reader, aNode);
			if (aNode.Tag is ReportQueryDef)
				PasteInReportQuery (reader, aNode);
			if (aNode.Tag is PortfolioAxisDef)
				PasteInAxis (reader, aNode);

		}

		private void PasteInReport(XmlReader reader, AlfaExplNode aNode)
		{
			PortfolioReportDef	report	= (PortfolioReportDef) aNode.Tag;
			// The reader is scanned to the first PortfolioReportDef element; only that one is
			// used, and if none is found nothing changes.
			while (reader.Read ())
			{
				if (reader.NodeType != XmlNodeType.Element || reader.Name != "PortfolioReportDef")
					continue;
				PortfolioReportDef newReport = new PortfolioReportDef ();
				newReport.ReadXml (reader);
				newReport.Name = report.Name;
				// Replacing the field makes OnExitView save the pasted report instead of the old
				// one.
				this.report = newReport;
				BuildReportNode (aNode, newReport, newReport);
				PrepareTreeUpdate (aNode, newReport);
				break;
			}
		}

		private void		PasteInAxis(XmlReader reader, AlfaExplNode aNode)
		{
		}

		private void PasteInReportQuery(XmlReader reader, AlfaExplNode aNode)
		{
			PortfolioReportDef	currentReport		= GetCurrentReport (aNode);
			ReportQueryDef		origReportQuery	= (ReportQueryDef) aNode.Tag;
			while (reader.Read ())
			{
				// Only the first element named Query is read from the pasted XML.
				if (reader.NodeType != XmlNodeType.Element || reader.Name != "Query")
					continue;
				ReportQueryDef newReportQuery = new ReportQueryDef();
				newReportQuery.ReadXml (reader);
				// The pasted query keeps the replaced query's name and its index; for a query at
				// index 2, it is removed there and the new one is inserted at 2.
				newReportQuery.Name = origReportQuery.Name;

				int position = currentReport.Queries.IndexOfObject (origReportQuery);
				currentReport.Queries.RemoveAt (position);
				currentReport.Queries.Insert	(position, newReportQuery);
				// The same tree node is rebuilt and retagged with the new query instead of being
				// recreated.
				BuildQueryNode (aNode, newReportQuery, newReportQuery);				
				PrepareTreeUpdate (aNode, newReportQuery);
				break;
			}
		}
		
		protected override void CmDelete (PresentationEvent ev)
		{
			AlfaExplNode	node	= dTree.SelectedNode;
			if (node == null)
				return;
			PortfolioReportDef	report	= GetCurrentReport (node);
			if (report == null)
				return;

			// Only query tags are removed from the report's list; the tree node is removed in
			// every case that reaches this point.
			if (node.Tag is ReportQueryDef)
			{
				ReportQueryDef query = (ReportQueryDef)node.Tag;
				report.Queries.RemoveObject (query);
			}
			DeleteOneNode (node);
		}
	}
}

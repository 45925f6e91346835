/*
 * Builds and fills a tree-diagram report view. CreateView assembles a view definition with a
 * parameters panel, a submit button and a TreeDiagram presentation control bound to presentation
 * object PO1, then stores it on the report. On each data request, OnGetReportData reads the
 * diagram settings from the control's XML once, copies layout values to the presentation object,
 * runs each root query and turns the level-0 rows of each result into root nodes, which FillNode
 * fills recursively. FillNode records legend entries in the shared legendHash, which
 * OnGetReportData clears before the queries and CreateLegend reads after them.
 * GetTranslatableStrings and ScanForQueries parse the same control XML into a fresh definition so
 * the root queries can be scanned for translation and listed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AlfaCore;
using QuanoLix;
using PrideRen;
using QuanoLix.Utilities;
using System.Text;

namespace ITPlanSolution
{

	[AlfaClass("ViewHandler")]
	public class BranchingDiagramReport : CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner
	{
		/// <summary>
		/// Diagram settings parsed from the control XML; this instance persists between data
		/// requests and is only read again while Initialized is false, so later requests reuse the
		/// first parse.
		/// </summary>
		TreeDiagramReportDef reportDef = new TreeDiagramReportDef();
		/// <summary>
		/// Maps a legend caption to the last node that produced it; a later node with the same
		/// caption replaces the earlier one, so each caption yields a single legend entry.
		/// </summary>
		Hashtable legendHash = new Hashtable();

		public BranchingDiagramReport() { }

		/// <summary>
		/// Returns the first control, in TraverseControlDefs order, whose Type is Presentation and
		/// SubType is TreeDiagram; this matches the control CreateView adds. Returns null when the
		/// view or such a control is absent.
		/// </summary>
		static AlfaControlDef GetGraphicControlDef(AlfaViewDef aViewDef)
		{
			if (aViewDef == null)
				return null;

			return aViewDef.TraverseControlDefs().FirstOrDefault(c => c.Type == "Presentation" && c.SubType == "TreeDiagram");
		}

		/// <summary>
		/// Parses into a local definition rather than reportDef, so scanning leaves the rendering
		/// state untouched; returns an empty array when there is no view, no diagram control or no
		/// XML.
		/// </summary>
		public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
		{
			AlfaStrArray arr = new AlfaStrArray();

			if (aReport.ViewDef == null)
				return arr;

			AlfaControlDef graphControlDef = GetGraphicControlDef(aReport.ViewDef);

			if (graphControlDef == null || graphControlDef.XmlDef.IsEmptyOrNull())
				return arr;

			TreeDiagramReportDef defForScan = new TreeDiagramReportDef();
			defForScan.ReadXml(graphControlDef.XmlDef);

			// Scan Root Queries
			try
			{
				// The try surrounds the whole loop, so an exception from one query skips the
				// remaining queries while the strings already gathered stay in the array; the
				// exception is only logged.
				for (int i = 0; i < defForScan.RootQueries.Count; i++)
				{
					var rqd = defForScan.RootQueries[i] as ReportQueryDef;
					AlfaTranslationScanner.ScanReportQuery(rqd.Query.Trim(), arr, this.Cntx.ModelSource);
				}
			}
			catch (Exception ex)
			{
				QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Exception, ex.Message, ex);
			}

			return arr;
		}

		/// <summary>
		/// Acts only when the owner is an AlfaReport; each root query is registered under a
		/// translated caption built from the control definition's string form.
		/// </summary>
		public void ScanForQueries(QueryInfoObject aQueryInfoObj)
		{
			AlfaReport report = aQueryInfoObj.Owner as AlfaReport;
			if (report == null)
				return;

			AlfaControlDef graphControlDef = GetGraphicControlDef(report.ViewDef);
			if (graphControlDef == null || graphControlDef.XmlDef.IsEmptyOrNull())
				return;

			TreeDiagramReportDef defForScan = new TreeDiagramReportDef();
			defForScan.ReadXml(graphControlDef.XmlDef);

			// Scan Root Queries
			try
			{
				// OfType skips entries that do not implement IReportQuery instead of failing on
				// them.
				foreach (IReportQuery rqd in defForScan.RootQueries.OfType<IReportQuery>())
					aQueryInfoObj.AddQuery(rqd, string.Format(SolTr.Translate("'{0}' Root Query"), graphControlDef));
			}
			catch (Exception ex)
			{
				QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Exception, ex.Message, ex);
			}
		}

		/// <summary>
		/// The names set here must agree. The diagram control's Source "PO1" matches the
		/// presentation object's Name. AssemblyClass names this class as the handler. The method
		/// pairs route OnGetPresentationData, OnExecuteAction and OnSaveRunTimeSettings to the
		/// methods below, and Type/SubType make the control findable by GetGraphicControlDef.
		/// </summary>
		public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
		{
			AlfaViewDef viewDef = new AlfaViewDef();
			viewDef.CanCreateBookmark = true;
			viewDef.OwnerTag = aReport;
			viewDef.Name = "Report_View";
			viewDef.Caption = Tr.TranslateMM(aReport.Caption);
			viewDef.SaveContext = true;
			viewDef.Type = AlfaViewDef.Types.GraphicView;
			viewDef.DesignType = AlfaViewDef.DesignTypes.ReportView;
			viewDef.Accessibility = AlfaAccessibility.Public;
			viewDef.AssemblyName = "ITPlan";
			viewDef.AssemblyClass = "ITPlanSolution.BranchingDiagramReport";

			AlfaMethod enterViewMethodDef = new AlfaMethod("OnEnterView", "OnEnterView");
			viewDef.Methods.Add(enterViewMethodDef);

			AlfaControlDef panelControlDef = new AlfaControlDef();
			panelControlDef.Name = "ParametersPanel";
			panelControlDef.Collapsable = true;
			panelControlDef.Type = "Panel";
			panelControlDef.Dock = "Top"; // Not hidden
			panelControlDef.Height = 87;
			panelControlDef.TabIndex = 0;
			viewDef.Controls.Add(panelControlDef);

			AlfaControlDef btnControlDef = new AlfaControlDef();
			btnControlDef.Name = "SubmitButton";
			btnControlDef.Type = "Button";
			btnControlDef.DefaultButton = true;
			btnControlDef.Height = 20;
			btnControlDef.Width = 100;
			btnControlDef.Caption = "Update";
			btnControlDef.Submit = true;
			btnControlDef.Left = 300;
			btnControlDef.Top = 20;
			btnControlDef.TabIndex = 0;

			btnControlDef.Methods.Add(new AlfaMethod("OnClickSubmit", "OnButtonClick"));
			panelControlDef.Controls.Add(btnControlDef);

			// The variable is reused here for the diagram control, and the publication control
			// below is inserted relative to this control, not the button.
			btnControlDef = new AlfaControlDef();
			btnControlDef.Name = "TreeDiagram";
			btnControlDef.Type = "Presentation";
			btnControlDef.SubType = "TreeDiagram";
			btnControlDef.Dock = "Fill";
			btnControlDef.RefreshOnSubmit = true;
			btnControlDef.Source = "PO1";
			btnControlDef.TabIndex = 1;
			viewDef.Controls.Add(btnControlDef);

			btnControlDef.Methods.Add(new AlfaMethod("OnGetReportData", "OnGetPresentationData"));
			btnControlDef.Methods.Add(new AlfaMethod("OnExecuteAction", "OnExecuteAction"));
			btnControlDef.Methods.Add(new AlfaMethod("OnSaveRunTimeSettings", "OnSaveRunTimeSettings"));

			AlfaPresentationDef poDef = new AlfaPresentationDef();
			viewDef.PresentationObjects.Add(poDef);

			poDef.Name = "PO1";
			poDef.HasActionButton = false;
			poDef.HasDeleteButton = false;
			poDef.HasDetachButton = false;
			poDef.HasEditButton = false;
			poDef.HasShowButton = false;
			poDef.HasExportButton = true;
			poDef.HasNavigateButton = true;
			poDef.HasToolBar = true;
			poDef.HasCaptionBar = true;
			poDef.HasZoomButton = false;

			AlfaPresentationItemDef poItemDef = new AlfaPresentationItemDef("Artifact");
			poItemDef.CanDelete = false;
			poItemDef.CanDetach = false;
			poItemDef.CanEdit = false;
			poItemDef.CanShow = false;
			poItemDef.CanNavigate = true;
			poDef.Items.Add(poItemDef);

			// A publication control is added only when the report has publication definitions.
			if (aReport.PublicationDefs.Count > 0)
				aReport.InsertPublicationControl(viewDef, btnControlDef);

			// The parsed definition and its XML form are both stored so the report carries the
			// same layout in either form.
			aReport.ViewDef = viewDef;
			aReport.View = viewDef.WriteXml();
		}


		/// <summary>
		/// Initialize a rowdataset tree graph.
		/// </summary>
		/// <param name="anObject">The graphic object to update.</param>      
		private void Init(AlfaPresentationObject anObject, AlfaReference aBaseRef)
		{
			// Called by OnGetReportData only while reportDef is not yet initialized.
			reportDef.ReadXml(anObject.Control.XmlDef);
		}

		/// <summary>
		/// Update the rowdataset tree graph.
		/// </summary>
		/// <param name="anObject">The graphmodel.</param>
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetReportData(AlfaPresentationTreeDiagram anObject)
		{
			try
			{
				// Returns without touching the object while bExecute is false.
				if (!bExecute)
					return;

				if (anObject.RestoreSettings)
					RestoreSettings(anObject);

				// The base reference comes from the view context's base artifact selector; a
				// non-empty master reference takes priority over it.
				AlfaReference aRef = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
				aRef = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
				AlfaReference masterReference = anObject.MasterReference;

				// Check master if present
				if (!masterReference.IsEmpty)
					aRef = masterReference;

				// When the report is restricted to a class (ApplyToClass set) and no reference was
				// resolved, nothing is drawn.
				AlfaReport report = (AlfaReport)anObject.View.ViewDef.OwnerTag;

				// If class will not match 
				if (!string.IsNullOrEmpty(report.ApplyToClass) && aRef.IsEmpty)
					return;

				// Read the report settings
				if (!reportDef.Initialized)
					Init(anObject, aRef);

				// Transfer report params to the rows
				anObject.BackColor = reportDef.AreaBackColor;
				anObject.Margin = reportDef.Margin;
				anObject.NodeRadius = reportDef.NodeRadius;
				anObject.NodeSpaceHorz = reportDef.NodeSpaceHorz;
				anObject.NodeSpaceVert = reportDef.NodeSpaceVert;
				anObject.DrawVertical = reportDef.DrawVertical;
				anObject.CaptionsVertical = reportDef.CaptionsVertical;


				CustomReportExecutor reportExecutor =
					new CustomReportExecutor(Cntx.ModelSource, AlfaDbRestrictedUserType.Undefined, report);

				// Cleared before the queries so the legend reflects only nodes built in this
				// request; otherwise captions from earlier requests would remain.
				legendHash.Clear();

				// Compose filters and queries
				for (int i = 0; i < reportDef.RootQueries.Count; i++)
				{
					// Queries that are empty after trimming are skipped. Each non-empty result
					// adds its own root nodes, so for example two queries each returning two
					// level-0 rows give four side-by-side roots.
					ReportQueryDef rqd = reportDef.RootQueries[i] as ReportQueryDef;
					string resSQL = rqd.Query.Trim();

					if (!string.IsNullOrEmpty(resSQL))
					{
						AlfaDataSet ds = reportExecutor.ExecuteQuery(anObject, resSQL, "", aRef, AlfaReference.Empty);

						if (!AlfaDataSet.IsNullOrEmpty(ds))
							CreateTree(anObject, ds);
					}
				}

				// Do we add to legend also
				if (reportDef.ShowLegend)
					CreateLegend(anObject);
			}
			catch (Exception ex)
			{
				// Errors are shown in the caption bar instead of propagating; nodes already added
				// before the failure are not removed here.
				anObject.CaptionBarException = ex;
			}
		}

		/// <summary>
		/// The on execute action.
		/// </summary>
		/// <param name="anObject">
		/// The a object.
		/// </param>
		/// <param name="anInfo">
		/// The an info.
		/// </param>
		[AlfaMethod("ViewHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
		}

		/// <summary>
		/// The on save run time settings.
		/// </summary>
		/// <param name="anObject">
		/// The a object.
		/// </param>
		[AlfaMethod("ViewHandler", "OnSaveRunTimeSettings")]
		public void OnSaveRunTimeSettings(AlfaPresentationObject anObject)
		{
		}

		/// <summary>
		/// The restore settings.
		/// </summary>
		/// <param name="anObject">
		/// The a object.
		/// </param>
		/// <returns>
		/// The restore settings.
		/// </returns>
		private bool RestoreSettings(AlfaPresentationObject anObject)
		{
			return true;
		}

		/// <summary>
		/// Creates a legend for this graph.
		/// </summary>
		/// <param name="anObject">
		/// The a Graph Object.
		/// </param>
		protected void CreateLegend(AlfaPresentationObject anObject)
		{
			// No legend group is created when no node recorded a caption.
			if (legendHash.Count > 0)
			{
				AlfaPOLegendGroup group = anObject.CreateLegend().CreateGroup();

				IDictionaryEnumerator dis = legendHash.GetEnumerator();
				while (dis.MoveNext())
				{
					string caption = dis.Key as string;
					POTreeNode node = dis.Value as POTreeNode;

					// Nodes with a picture appear as predefined icons, others as rectangles. Node
					// colors all come from the same reportDef values, so rectangles differ only by
					// caption.
					if (!string.IsNullOrEmpty(node.Picture))
						group.CreateIcon(node.Picture, AlfaIconType.Predefined, caption);
					else
						group.CreateRectangle(caption, node.BackColor, node.BorderColor);
				}
			}
		}

		/// <summary>
		/// Creates a rowdataset tree for an alfagraphmodel.
		/// </summary>
		/// <param name="anObject">The graph model.</param>
		private void CreateTree(AlfaPresentationTreeDiagram anObject, AlfaDataSet ds)
		{
			ds.CollapseAllRows();

			// Only rows at Level 0 start a tree here; their descendants are reached through each
			// row's Rows collection in FillNode.
			for (int i = 0; i < ds.Count; i++)
			{
				// Root level
				if (ds[i].Level == 0)
				{
					// Create its node
					POTreeNode aNode = new POTreeNode();
					anObject.RootNodes.Add(aNode);
					Stack stack = new Stack();
					FillNode(aNode, ds, ds[i], stack);
				}
			}
		}

		/// <summary>
		/// Fills a node with information.
		/// </summary>
		private void FillNode(POTreeNode aNode, AlfaDataSet ds, AlfaDataSetRow aRow, Stack aStack)
		{
			// Fills one node from one row, then recurses into the row's child rows. A column
			// lookup returning -1 means the column is absent from the result, and the matching
			// property is left unset.
			aNode.Reference = aRow.Reference;

			string defImageColumn = reportDef.GetColumnName(TreeDiagramReportDef.DefImageColumn);
			int colIndexImageColumn = ds.GetColIndex(defImageColumn);

			// Text
			if (colIndexImageColumn != -1)
				aNode.Text = aRow.GetString(colIndexImageColumn, true);

			// BackColor
			aNode.BackColor = reportDef.NodeBackColor;
			// Colors are uniform across all nodes because they come from the report definition,
			// not from row columns.
			aNode.TextColor = reportDef.NodeTextColor;
			aNode.BorderColor = reportDef.NodeBorderColor;
			aNode.LinkColor = reportDef.LinkColor;
			aNode.LinkTextColor = reportDef.LinkTextColor;

			// Will be empty at root
			int linkcolIndex = ds.GetColIndex(reportDef.GetColumnName(TreeDiagramReportDef.DefLinkColumn));
			// Link text is translated through TranslateMM, while tooltips below are used as
			// stored.
			if (linkcolIndex != -1)
			{
				string StrLink = aRow.GetString(linkcolIndex, true);
				if (!string.IsNullOrEmpty(StrLink))
					aNode.LinkText = Tr.TranslateMM(StrLink);
			}

			int tooltipcolIndex = ds.GetColIndex(reportDef.GetColumnName(TreeDiagramReportDef.DefTooltipColumn));
			if (tooltipcolIndex != -1)
			{
				string strToolTip = aRow.GetString(tooltipcolIndex, true);
				if (!string.IsNullOrEmpty(strToolTip))
					aNode.Tooltip = strToolTip;
			}

			// Node View from column
			int viewcolIndex = ds.GetColIndex(reportDef.GetColumnName(TreeDiagramReportDef.DefViewColumn));
			if (viewcolIndex != -1)
			{
				string nodeView = aRow.GetString(viewcolIndex, true);
				if (!string.IsNullOrEmpty(nodeView))
					aNode.View = nodeView;
			}

			// Create Node hint from first column and row
			string className = this.Cntx.GetClassName(aNode.Reference);
			if (!string.IsNullOrEmpty(className))
			{
				// Check for optinal stereotype column
				int colIndex = ds.GetColIndex(reportDef.GetColumnName(TreeDiagramReportDef.DefStereotypeColumn));
				if (colIndex != -1)
				{
					string stereotype = aRow.GetString(colIndex, true);
					if (!string.IsNullOrEmpty(stereotype))
						className += ":" + stereotype;
				}
			}

			// Then try custom Icon from the artifact
			string strIcon = this.Cntx.GetStrValue(aRow.Reference, "Icon");
			// The artifact's own Icon value wins; the class icon is used only when ShowClassIcon
			// is set and a class name was found.
			if (!string.IsNullOrWhiteSpace(strIcon))
				aNode.Picture = strIcon;
			// Else class icon
			else if (reportDef.ShowClassIcon)
			{
				if (!string.IsNullOrEmpty(className))
					aNode.Picture = this.Cntx.GetClassIcon(className);
			}

			// Then overridden in report def by column configuration
			// and overridden in report def by column configuration
			int viewcolIndex1 = ds.GetColIndex(reportDef.GetColumnName(TreeDiagramReportDef.DefViewColumn));
			if (viewcolIndex1 != -1)
			{
				string nodeView = aRow.GetString(viewcolIndex, true);
				if (!string.IsNullOrEmpty(nodeView))
					aNode.View = nodeView;
			}

			// build the legend
			// try an explicit definition

			string strLegend = "";
			// An explicit legend column value wins. Otherwise the class caption is used, replaced
			// by the stereotype caption when that stereotype exists on the class. If neither
			// applies, the caption stays empty and is still recorded.
			int legendcolIndex = ds.GetColIndex(reportDef.GetColumnName(TreeDiagramReportDef.DefLegendColumn));
			if (legendcolIndex != -1)
			{
				string legend = aRow.GetString(legendcolIndex, true);
				if (!string.IsNullOrEmpty(legend))
					strLegend = legend;
			}

			// Or based on the class
			if (String.IsNullOrEmpty(strLegend))
			{
				if (!string.IsNullOrEmpty(className))
				{
					string stereotype = "";
					string sClassName = AlfaClass.ParseClassName(className, ref stereotype);

					AlfaClass aClass = this.Cntx.FindClassByName(sClassName);
					if (aClass != null)
					{
						strLegend = Tr.TranslateMM(aClass.Caption);
						if (!String.IsNullOrEmpty(stereotype))
						{
							AlfaStereotype aStereotype = aClass.Stereotypes.Find(stereotype);
							if (aStereotype != null)
								strLegend = Tr.TranslateMM(aStereotype.Caption);
						}
					}
				}
			}
			// Recorded before the ancestor check, so a node that repeats an ancestor's reference
			// still contributes to the legend.
			legendHash[strLegend] = aNode;


			// A node whose reference already appears among its ancestors keeps its text and colors
			// but gets no diagram settings and no subnodes. For example, data forming A→B→A shows
			// the second A as a leaf instead of recursing without end.
			if (IsReferenceInPath(aNode))
				return;

			// Only set the diagram properties if we are rendering a graph, not a Tree

			if (reportDef.renderType == AlfaGuiScheme.RenderType.AlfaDiagram)
			{
				// Border, size and link styling are copied only for diagram rendering; for other
				// render types the nodes keep their defaults.
				aNode.NodeBorderWeight = reportDef.NodeBorderWeight;
				aNode.NodeBorderLineStyle = reportDef.NodeBorderStyle;

				aNode.NodeMaxWidth = reportDef.NodeMaxWidth;
				aNode.NodeMaxHeight = reportDef.NodeMaxHeight;

				aNode.LinkWeight = reportDef.LinkWeight;
				aNode.LinkStyle = reportDef.LinkStyle;

				aNode.RenderType = AlfaGuiScheme.RenderType.AlfaDiagram;
			}

			// Subnodes
			if (aRow.Rows != null)
			{
				for (int j = 0; j < (aRow.Rows.Count); j++)
				{
					// Each child row becomes one subnode; the same stack is passed down unchanged.
					POTreeNode aSubNode = aNode.CreateSubNode();

					FillNode(aSubNode, ds, aRow.Rows[j], aStack);
				}
			}
		}

		/// <summary>
		/// Walks up the Parent chain starting at the node's parent and returns true as soon as an
		/// ancestor has an equal Reference; returns false when no ancestor matches.
		/// </summary>
		bool IsReferenceInPath(POTreeNode aNode)
		{
			bool bResult = false;

			POTreeNode runner = aNode.Parent;
			while (runner != null)
			{
				if (runner.Reference.Equals(aNode.Reference))
				{
					bResult = true;
					break;
				}
				runner = runner.Parent;
			}
			return bResult;
		}
	}
}

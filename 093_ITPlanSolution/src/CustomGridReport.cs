/*
 * Builds and runs a grid-style report view. The static builder writes a view definition into the
 * report: a parameters panel with an Update button, and a diagram presentation with
 * View/Definition Size and Connections buttons. At run time the handler reads the grid definition
 * from the diagram control's XML and builds settings on the first data request. It then lays out a
 * GridReport and renders it into a diagram. Translation scanning, query registration and
 * used-object enumeration each re-parse the definition from that same control XML. A design
 * template and descriptor expose the definition to a property grid, and the connection fields get
 * their own nested descriptor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using ObdaLix;
using PrideRen;
using MibeNor;
using ZendeLin;
using Newtonsoft.Json;
using Syncfusion.XlsIO;

namespace ITPlanSolution
{

	/// <summary>
	/// Handler state lives per instance: Init fills reportDef and reportSettings on the first data
	/// request, and later actions and bookmarks rely on them.
	/// </summary>
	[AlfaClass("ViewHandler")]
	public class CustomGridReport : CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner, IMetamodelObjectsConsumer
	{
		/// <summary>
		/// Parsed once from the diagram control's XML in Init; an empty definition is used when the
		/// presentation has no control.
		/// </summary>
		protected GridReportDef            reportDef;
		AlfaReference               selectedObject = AlfaReference.Empty;
		AlfaRefArray                selectedObjects = new AlfaRefArray();
		/// <summary>
		/// Set only by Init, so the definition and settings are read once and kept for the
		/// handler's lifetime.
		/// </summary>
		private bool                initialized;
		/// <summary>
		/// False by default, so the first render uses full-size layout; the DefinitionSize action
		/// flips it.
		/// </summary>
		private bool                bDefinitionSize;
		/// <summary>
		/// Holds the connections display mode; it is saved under the report definition's name and
		/// serialized into bookmarks.
		/// </summary>
		GridReport.GridReportSettings reportSettings;

		/// <summary>
		/// Rebuilds the whole view definition for a report and stores it on the report both as an
		/// object and as XML. Handlers are bound by name: the AlfaMethod tags added here
		/// (OnGetPresentationData, OnExecuteAction, OnCreateBookmark) must match the attributes on
		/// this class's methods.
		/// </summary>
		public static void CreateView (AlfaModelSource ms, AlfaReport aReport) {
			var view = new AlfaViewDef();
			view.CanCreateBookmark = true;
			view.OwnerTag = aReport;			
			view.Name = "Report_View";
			view.Caption = aReport.Caption.TranslateMM();
			view.SaveContext = true;
			view.Type = AlfaViewDef.Types.GraphicView;
			view.DesignType = AlfaViewDef.DesignTypes.Undefined;

			view.Accessibility = AlfaAccessibility.Public;
			view.AssemblyName = "ITPlan";
			// Must match this class's full name so the view runtime instantiates this handler.
			view.AssemblyClass = "ITPlanSolution.CustomGridReport";

			var method = new AlfaMethod("OnEnterView", "OnEnterView");
			view.Methods.Add(method);
			var methodCreateBookmark = new AlfaMethod("OnCreateBookmark", "OnCreateBookmark");
			view.Methods.Add(methodCreateBookmark);

			AlfaControlDef panelDef = new AlfaControlDef ();
			panelDef.Name = "ParametersPanel";
			panelDef.Collapsable = true;
			panelDef.Type = "Panel";
			panelDef.Dock = "Top";
			panelDef.Height = 87;
			panelDef.TabIndex = 0;
			view.Controls.Add (panelDef);

			AlfaControlDef btnDef = new AlfaControlDef ();
			btnDef.Name = "SubmitButton";
			btnDef.Type = "Button";
			btnDef.DefaultButton = true;
			btnDef.Height = 20;
			btnDef.Width = 100;
			btnDef.Caption = "Update";
			btnDef.Submit = true;
			btnDef.Left = 300;
			btnDef.Top = 20;
			btnDef.TabIndex = 0;
			method = new AlfaMethod ("OnClickSubmit", "OnButtonClick");
			btnDef.Methods.Add (method);
			panelDef.Controls.Add (btnDef);

			AlfaControlDef presDef = new AlfaControlDef ();
			presDef.Name = "GridReport";
			presDef.Type = "Presentation";
			// GetGraphicControlDef finds the definition XML by exactly this Type/SubType pair, so
			// changing either stops the definition from being read.
			presDef.SubType = "Diagram";
			presDef.Dock = "Fill";
			presDef.RefreshOnSubmit = true;
			// Links the control to the presentation definition named "PO" built below.
			presDef.Source = "PO";
			presDef.TabIndex = 1;
			method = new AlfaMethod ("OnGetReportData", "OnGetPresentationData");
			presDef.Methods.Add (method);
			method = new AlfaMethod ("OnExecuteAction", "OnExecuteAction");
			presDef.Methods.Add (method);
			view.Controls.Add(presDef);

			AlfaPresentationDef presentation = new AlfaPresentationDef() { Name = "PO", HasToolBar = true, HasEditButton = false, HasNavigateButton = true };
			AlfaPresentationItemDef pItem = new AlfaPresentationItemDef() { ClassName = "Artifact" };
			presentation.Items.Add(pItem);

			// Add view button
			AlfaButton btnView = new AlfaButton();
			btnView.Name = "View";
			btnView.Caption = "View";
			btnView.Operation = ButtonOperation.View;
			btnView.DisableInShowMode = false;
			presentation.Buttons.Add(btnView);

			//definition size
			AlfaButton btnDefinitionSize = btnView.CreateChildButton();
			btnDefinitionSize.Name = "DefinitionSize";
			btnDefinitionSize.Hint = "Definition Size";
			btnDefinitionSize.Caption = "Definition Size";
			btnDefinitionSize.Operation = ButtonOperation.None;
			btnDefinitionSize.ApplyTo = "System";
			btnDefinitionSize.DisableInShowMode = false;
			btnDefinitionSize.Transaction = false;

			// The child action names of this menu fall through to
			// GridReport.ExecuteConnectionActionIfAny in OnExecuteAction. EnableButtons shows the
			// menu only when some connections query has content.
			var btnConnections = new AlfaButton()
			{
				Name = "btnConnections",
				Hint = "Show/hide connections between objects.",
				Caption = "Connections",
				Operation = ButtonOperation.None,
				ApplyTo = "System",
				DisableInShowMode = false,
				Transaction = false,
				Type = AlfaButtonType.Action
			};
			presentation.Buttons.Add(btnConnections);
			//Add submenu for show./hide button
			btnConnections.CreateChildButton(new AlfaButton()
			{
				Name = "btnConnectionsShowAll",
				Hint = "Show all connections",
				Caption = "Show All Connections",
				Operation = ButtonOperation.None,
				ApplyTo = "System",
				DisableInShowMode = false,
				Transaction = false,
				Type = AlfaButtonType.Action,
				RescanAfterExecution = true
			});
			btnConnections.CreateChildButton(new AlfaButton()
			{
				Name = "btnConnectionsHideAll",
				Hint = "Hide all connections",
				Caption = "Hide All Connections",
				Operation = ButtonOperation.None,
				ApplyTo = "System",
				DisableInShowMode = false,
				Transaction = false,
				Type = AlfaButtonType.Action,
				RescanAfterExecution = true
			});
			btnConnections.CreateChildButton(new AlfaButton()
			{
				Name = "btnConnectionsShowAllOnSel",
				Hint = "Show all connections for selected object",
				Caption = "Show All Connections for Selected Object",
				Operation = ButtonOperation.None,
				ApplyTo = "System",
				DisableInShowMode = false,
				Transaction = false,
				Type = AlfaButtonType.Action,
				RescanAfterExecution = true
			});
			btnConnections.CreateChildButton(new AlfaButton()
			{
				Name = "btnConnectionsShowIncomingOnSel",
				Hint = "Show incoming connections for selected object",
				Caption = "Show Incoming Connections for Selected Object",
				Operation = ButtonOperation.None,
				ApplyTo = "System",
				DisableInShowMode = false,
				Transaction = false,
				Type = AlfaButtonType.Action,
				RescanAfterExecution = true
			});
			btnConnections.CreateChildButton(new AlfaButton()
			{
				Name = "btnConnectionsShowOutgoingOnSel",
				Hint = "Show outgoing connections for selected object",
				Caption = "Show Outgoing Connections for Selected Object",
				Operation = ButtonOperation.None,
				ApplyTo = "System",
				DisableInShowMode = false,
				Transaction = false,
				Type = AlfaButtonType.Action,
				RescanAfterExecution = true
			});

			view.PresentationObjects.Add(presentation);
			// A publication control is inserted only when the report defines publications.
			if (aReport.PublicationDefs.Count > 0) {
				aReport.InsertPublicationControl (view, presDef);
			}
			aReport.ViewDef = view;
			aReport.View = view.WriteXml ();
		}


		/// <summary>
		/// Walks the whole control tree and returns the first diagram presentation control, or null
		/// when the view is null or has none.
		/// </summary>
		static AlfaControlDef GetGraphicControlDef(AlfaViewDef aViewDef) {
			if (aViewDef == null) {
				return null;
			}
			return aViewDef.TraverseControlDefs().FirstOrDefault(c => c.Type == "Presentation" && c.SubType == "Diagram");
		}

		/// <summary>
		/// Collects non-empty color rule names first, then scans every query in the definition for
		/// translatable text. Item trees are walked with a growing worklist instead of recursion.
		/// The loop re-reads items.Count, so nested items appended during the walk are visited too.
		/// Example: cell item A with child B gives [A]; processing A appends B, and i=1 then
		/// processes B.
		/// </summary>
		public AlfaStrArray GetTranslatableStrings(AlfaReport aReport) {
			AlfaStrArray list = new AlfaStrArray();
			AlfaControlDef graphDef = GetGraphicControlDef(aReport.ViewDef);
			if (graphDef == null) {
				return list;
			}
			GridReportDef reportDef = new GridReportDef();
			reportDef.ReadXml(graphDef.XmlDef);
			var colorRulesNames = reportDef.GetColorRules().Cast<INameable>().Select(no => no.Name).Where(n => !n.IsEmptyOrNull());
			foreach (string elem in colorRulesNames) {
				list.Add(elem);
			}
			// Any failure here is logged at debug level, and the list is returned with whatever
			// was gathered before the failure.
			try {
				List<GridReportItemDef> items = new List<GridReportItemDef>();
				for (int i = 0; i < reportDef.Cells.Count; i++) {
					for (int j = 0; j < reportDef.Cells[i].Items.Count; j++) {
						items.Add(reportDef.Cells[i].Items[j]);
					}
				}
				for (int i = 0; i < reportDef.ItemInfos.Count; i++) {
					items.Add(reportDef.ItemInfos[i]);
				}
				for (int i = 0; i < items.Count; i++) {
					var item = items[i];
					for (int j = 0; j < item.Queries.Count; j++) {
						// Queries are trimmed before scanning; the cast assumes every entry in
						// Queries is a ReportQueryDef.
						AlfaTranslationScanner.ScanReportQuery(((ReportQueryDef)item.Queries[j]).Query.Trim(), list, this.Cntx.ModelSource);
					}
					for (int j = 0; j < item.Items.Count; j++) {
						items.Add(item.Items[j]);
					}
				}
				AlfaTranslationScanner.ScanReportQuery(reportDef.RootConnectionsQueryDef.Query.Trim(), list, this.Cntx.ModelSource);
				for (int i = 0; i < reportDef.Cells.Count; i++) {
					AlfaTranslationScanner.ScanReportQuery(reportDef.Cells[i].CellItemsConnectionsQueryDef.Query.Trim(), list, this.Cntx.ModelSource);
				}
				var colorRules = reportDef.GetColorRules();
				// Color and indicator rules have their own silent catches, so a failure in one
				// rule set does not stop the scan of the other.
				try {
					for (int i = 0; i < colorRules.Count; i++) {
						AlfaTranslationScanner.ScanReportQuery(((ReportColorRule)colorRules[i]).Query, list, this.Cntx.ModelSource);
					}
				} catch (Exception) {
				}
				try {
					var indicatorRules = reportDef.GetIndicatorRules();
					for (int i = 0; i < indicatorRules.Count; i++) {
						AlfaTranslationScanner.ScanReportQuery(((ReportIndicatorRule)indicatorRules[i]).Query, list, this.Cntx.ModelSource);
					}
				} catch (Exception) {
				}
			} catch (Exception ex) {
				LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
			}
			return list;
		}

		/// <summary>
		/// Returns null when the view is null, has no diagram control, or its XML is empty. Unlike
		/// the other readers, it uses the ReadXml overload that names the "GridReportDef" element.
		/// </summary>
		public static GridReportDef ReadReportDef(AlfaViewDef aViewDef) {
			if (aViewDef == null) {
				return null;
			}
			AlfaControlDef graphDef = GetGraphicControlDef(aViewDef);
			var gridDef = new GridReportDef();
			if (graphDef != null && graphDef.XmlDef.HasContent()) {
				gridDef.ReadXml("GridReportDef", graphDef.XmlDef);
				return gridDef;
			}
			return null;
		}

		/// <summary>
		/// A lazy iterator that yields a Diagram identifier for each item with a shape template,
		/// across every cell's full item tree gathered by GetAllItems. A null type or "Diagram"
		/// enables the scan; any other type yields nothing. Items sharing a template each yield
		/// their own identifier.
		/// </summary>
		public IEnumerable<MetamodelObjectIdentifier> EnumerateUsedObjects(object aConsumer, string anObjectsType = null) {
			if (aConsumer is AlfaReport report) {
				if (anObjectsType == null || anObjectsType == "Diagram") {
					GridReportDef reportDef = ReadReportDef(report.ViewDef);
					if (reportDef != null) {
						foreach (GridReportCellDef cell in reportDef.Cells) {
							GridReportItemDefArray array = new GridReportItemDefArray();
							cell.GetAllItems(array);
							foreach (GridReportItemBaseDef item in array) {
								if (item.ShapeTemplate.HasContent()) {
									yield return new MetamodelObjectIdentifier("Diagram", item.ShapeTemplate);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Reports that nothing was renamed, whatever identifier is passed.
		/// </summary>
		public bool RenameUsedObject(object aConsumer, MetamodelObjectIdentifier anId, string aNewName) {
			return false;
		}

		/// <summary>
		/// Registers every query of the definition with the caller, doing nothing unless the owner
		/// is a report with non-empty diagram XML. The root connections query is labelled with its
		/// own Name; the others get translated captions. An exception is logged and stops the
		/// registration of any remaining queries.
		/// </summary>
		public void ScanForQueries(QueryInfoObject aQueryInfoObj) {
			if (!(aQueryInfoObj.Owner is AlfaReport report)) {
				return;
			}
			AlfaControlDef graphDef = GetGraphicControlDef(report.ViewDef);
			if (graphDef == null || graphDef.XmlDef.IsEmptyOrNull()) {
				return;
			}
			GridReportDef reportDef = new GridReportDef();
			reportDef.ReadXml(graphDef.XmlDef);
			try {
				aQueryInfoObj.AddQuery(reportDef.RootConnectionsQueryDef.Query, reportDef.RootConnectionsQueryDef.Name);
				foreach (GridReportCellDef cell in reportDef.Cells.OfType<GridReportCellDef>()) {
					aQueryInfoObj.AddQuery(cell.CellItemsConnectionsQueryDef, SolTr.Translate("Cell Items Connections Query"));
					foreach (GridReportItemDef gridReportItem in cell.Items.OfType<GridReportItemDef>()) {
						ProcessItem(aQueryInfoObj, gridReportItem);		
					}
				}
				foreach (IReportQuery colorRule in reportDef.GetColorRules().OfType<IReportQuery>()) {
					aQueryInfoObj.AddQuery(colorRule, SolTr.Translate("Color Rule Query"));
				}
				foreach (IReportQuery indicatorRule in reportDef.GetIndicatorRules().OfType<IReportQuery>()) {
					aQueryInfoObj.AddQuery(indicatorRule, SolTr.Translate("Indicator Rule Query"));
				}
			} catch (Exception ex) {
				LogHelper.WriteDebug(LogSubjects.Presentation, ex.Message, ex);
			}

			// Depth-first: an item's own queries are added before those of its nested items.
			void ProcessItem(QueryInfoObject queryInfoObj, GridReportItemDef anItem)
			{
				foreach (IReportQuery itemQuery in anItem.Queries.OfType<IReportQuery>())
				{
					queryInfoObj.AddQuery(itemQuery, SolTr.Translate("Grid Report Item Query"));
				}

				foreach (GridReportItemDef itemInItem in anItem.Items.OfType<GridReportItemDef>())
					ProcessItem(queryInfoObj, itemInItem);
			}
		}

		/// <summary>
		/// Builds the definition from the control XML, or leaves it empty without a control. It
		/// derives the settings from the presentation, context and definition, then marks the
		/// handler initialized.
		/// </summary>
		void Init (AlfaPresentationObject anObject, AlfaReference aBaseRef) {
			reportDef = new GridReportDef ();
			if (anObject != null && anObject.Control != null) {
				reportDef.ReadXml (anObject.Control.XmlDef);
			}
			reportSettings = GridReport.GridReportSettings.InitializeReportSettings(anObject, this.Cntx, reportDef);
			this.initialized = true;
		}


		[AlfaMethod ("ViewHandler", "OnGetPresentationData")]
		public void OnGetReportData (AlfaPresentationDiagram anObject) {
			try {
				// With execution off, the method returns before any work and leaves the current
				// diagram as it is.
				if (!this.bExecute){
					return;
				}
				DiagramViewManager.CreateSaveSilverlightButton(anObject);
				AlfaReference aBaseRef = anObject.View.GetCntxRefValue (AlfaReport.BASEARTIFACTSELECTOR);
				AlfaReference selectionRef = anObject.MasterReference;
				if (!selectionRef.IsEmpty)
					aBaseRef = selectionRef;
	
				if (!initialized) {
					this.Init(anObject, aBaseRef);
				}

				AlfaReport report = (AlfaReport)((AlfaPresentationDef)anObject.View.ViewDef).OwnerTag;
				// A report with ApplyToClass needs a selected object; with none, the diagram is
				// cleared instead of rendering an unscoped report.
				if (report != null && !string.IsNullOrEmpty(report.ApplyToClass) && aBaseRef.IsEmpty)
				{
					anObject.Diagram = null;
					return;
				}
				EnableButtons(anObject);
				GridReport gridRep = new GridReport(this.Cntx, this.reportDef);
				gridRep.CreateReport(aBaseRef, anObject.ContextReference, anObject);
				// Definition-size layout is only reachable when EnableButtons shows the toggle,
				// which needs both ColumnWidth and RowHeight above zero.
				if (bDefinitionSize)
					gridRep.LayoutReport();
				else
					gridRep.LayoutFullSizeReport();
				var diagram = anObject.CreateDiagram();
				// The saved connections mode is applied to the presentation before rendering.
				GridReport.SetConnectionsDisplayMode(anObject, reportSettings.ConnectionsDisplayMode);
				diagram.State.DesignRenderType = AlfaDiagramDesignRenderType.Sl_100;
				diagram.State.SetInitialState();
				diagram.State.UsePenWidthForTexts = false;
				diagram.BaseReference = aBaseRef;
				gridRep.RenderToDiagram (diagram);
				if (diagram != null) {
					diagram.Dirty = true;
					diagram.SuppressRescan = true;
					diagram.Rescan();
				}
				anObject.Diagram = diagram;
				if (this.reportDef.ShowLegend) {
					gridRep.CreateLegend (anObject);
				}
			} catch (Exception ex) {
				anObject.ErrorState.Set (ex);
			}
		}

		/// <summary>
		/// Maps ShowAll to true; any other mode reads false, and setting it writes only ShowAll or
		/// HideAll.
		/// </summary>
		bool showConnections
		{
			get
			{
				return this.reportSettings.ConnectionsDisplayMode == AlfaPresentationDiagram.ConnectorsDisplayModeType.ShowAll;
			}
			set
			{
				reportSettings.ConnectionsDisplayMode = value ? AlfaPresentationDiagram.ConnectorsDisplayModeType.ShowAll : AlfaPresentationDiagram.ConnectorsDisplayModeType.HideAll;
			}
		}


		[AlfaMethod("ViewHandler", "OnExecuteAction")]
		public void OnExecuteAction (AlfaPresentationDiagram anObject, AlfaActionInfo anInfo) {
			try {
				if (anInfo.Name == "DefinitionSize") {
					bDefinitionSize = !bDefinitionSize;
				} else if (anInfo.Name == "GenerateSLXML") {
					DiagramViewManager.SaveSilverlightXML(anObject);
				}
				else if(anInfo.Name == "btnShowHideConnections")
				{
					reportSettings.ConnectionsDisplayMode = reportSettings.ConnectionsDisplayMode == AlfaPresentationDiagram.ConnectorsDisplayModeType.ShowAll ? AlfaPresentationDiagram.ConnectorsDisplayModeType.HideAll : AlfaPresentationDiagram.ConnectorsDisplayModeType.ShowAll;
					anObject.ConnectorsDisplayMode = reportSettings.ConnectionsDisplayMode;
					reportSettings.Save(this.Cntx, reportDef.Name);
				}
				else
				{
					reportSettings.ConnectionsDisplayMode = GridReport.ExecuteConnectionActionIfAny(anInfo.Name, anObject, reportSettings.ConnectionsDisplayMode);
					reportSettings.Save(this.Cntx, reportDef.Name);
				}
			} catch (Exception ex) {
				anObject.ErrorState.Set (ex);
			}
		}


		[AlfaMethod ("ViewHandler", "OnCreateBookmark")]
		public void OnCreateBookmark (AlfaView aView, AppBookMark bm) {
			if (reportSettings != null) {
				bm.ContextArgs = reportSettings.SerializeSetttings();
			}
		}

		/// <summary>
		/// Sets the visibility and checked state of the custom buttons after the base class.
		/// Example: ColumnWidth 120 with RowHeight 0 fails the size check and hides the parent View
		/// menu. The Connections menu is visible when the root query or any cell's connections
		/// query has content.
		/// </summary>
		protected override void EnableButtons (AlfaPresentationObject anObject) {
			base.EnableButtons (anObject);
			AlfaButton btnDefinitionSize = anObject.FindButtonByName ("DefinitionSize");
			if (btnDefinitionSize != null) {
				bool bSizeDef = this.reportDef.ColumnWidth > 0 && this.reportDef.RowHeight > 0;
				if (btnDefinitionSize.Parent != null && btnDefinitionSize.Parent.Name == "View") {
					btnDefinitionSize.Parent.Visible = bSizeDef;
				}
				if (bSizeDef) {
					btnDefinitionSize.Checked = this.bDefinitionSize;
				}
			}
			var btnConnections = anObject.FindButtonByName("btnConnections");
			if(btnConnections == null)
				return;
			btnConnections.Visible = this.reportDef.RootConnectionsQueryDef.Query.HasContent() || this.reportDef.Cells.Cast<GridReportCellDef>().Any(cd => cd.CellItemsConnectionsQueryDef.Query.HasContent());
		}
	}

    /// <summary>
    /// Lists the definition members shown in the property grid. Each attribute gives the caption,
    /// the GridReportDef member name and the group (Common, Cell Info or Data);
    /// GridReportDescriptor refers to this class by its full name.
    /// </summary>
    [AlfaClass("AlfaDesignTemplate")]
    public class GridReportTemplate
    {
        [AlfaDMember("Rows", "Rows", Group = "Common")]
        public int Rows;

        [AlfaDMember("Columns", "Columns", Group = "Common")]
        public int Columns;

        [AlfaDMember("Row Height", "RowHeight", Group = "Common")]
        public int RowHeight;

        [AlfaDMember("Column Width", "ColumnWidth", Group = "Common")]
        public int ColumnWidth;

        [AlfaDMember("Show Legend", "ShowLegend", Group = "Common")]
        public bool ShowLegend;

        [AlfaDMember("Item Border Width", "ItemBorderWidth", Group = "Common")]
        public int ItemBorderWidth;

        [AlfaDMember("Display Mode for Connections Between Items ", "InitialConnectorsDisplayMode", Group = "Common")]
        public int InitialConnectorsDisplayMode;

        [AlfaDMember("Cell Background Color", "CellBackColor", Group = "Cell Info")]
        public int CellBackColor;

        [AlfaDMember("Cell Border Color", "CellBorderColor", Group = "Cell Info")]
        public int CellBorderColor;

        [AlfaDMember("Cell Foreground Color", "CellForeColor", Group = "Cell Info")]
        public int CellForeColor;

        [AlfaDMember("Cell Caption Height", "CellCaptionHeight", Group = "Cell Info")]
        public int CellCaptionHeight;

        [AlfaDMember("Image Column", "ImageColumn", Group = "Data")]
        public int ImageColumn;

        [AlfaDMember("Tooltip Column", "TooltipColumn", Group = "Data")]
        public int TooltipColumn;

        [AlfaDMember("View Column", "ViewColumn", Group = "Data")]
        public int ViewColumn;

        [AlfaDMember("Color Column", "ColorColumn", Group = "Data")]
        public int ColorColumn;

        [AlfaDMember("Picture Column", "PictureColumn", Group = "Data")]
        public string PictureColumn;

        [AlfaDMember("Border Width Column", "BorderWidthColumn", Group = "Data")]
        public int BorderWidthColumn;

        [AlfaDMember("Border Color Column", "BorderColorColumn", Group = "Data")]
        public int BorderColorColumn;

        [AlfaDMember("Border Style Column", "BorderStyleColumn", Group = "Data")]
        public int BorderStyleColumn;

        [AlfaDMember("Border Round Column", "BorderRoundColumn", Group = "Data")]
        public int BorderRoundColumn;

        [AlfaDMember("Line Width Column", "LineWidthColumn", Group = "Data")]
        public int LineWidthColumn;

        [AlfaDMember("Line Color Column", "LineColorColumn", Group = "Data")]
        public int LineColorColumn;

        [AlfaDMember("Line Style Column", "LineStyleColumn", Group = "Data")]
        public int LineStyleColumn;

        [AlfaDMember("Line Start Cap Column", "LineStartCapColumn", Group = "Data")]
        public int LineStartCapColumn;

        [AlfaDMember("Line End Cap Column", "LineEndCapColumn", Group = "Data")]
        public int LineEndCapColumn;

        [AlfaDMember("Line Text Column", "LineTextColumn", Group = "Data")]
        public int LineTextColumn;

        [AlfaDMember("Legend Group Column", "LegendGroupColumn", Group = "Data")]
        public int LegendGroupColumn;

        [AlfaDMember("Legend Entry Column", "LegendEntryColumn", Group = "Data")]
        public int LegendEntryColumn;

        /// <summary>
        /// Opens its own template; GridReportDescriptor.GetNextDescriptor recognizes it by the
        /// getter name "ConnectorFieldsDefinition".
        /// </summary>
        [AlfaDMember("Connections Query Column", "ConnectorFieldsDefinition", DesignTemplate = "ITPlanSolution.GridReportConnectionsTemplate,ITPlan", Group = "Data")]
        public int ConnectorFieldsDefinition;
    }


    /// <summary>
    /// Binds a GridReportDef to the property grid using GridReportTemplate for its layout.
    /// </summary>
    public class GridReportDescriptor : AlfaObjDescriptor
    {
	    public GridReportDescriptor(IAlfaPropertyGrid aGrid, GridReportDef anObject)
		    : base(aGrid, anObject, "Report Description", "ITPlanSolution.GridReportTemplate,ITPlan")
	    {
	    }

	    /// <summary>
	    /// Passes every change straight to the base descriptor.
	    /// </summary>
	    public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
	    {
		    return base.ChangeMember(md, aVal);
	    }

	    /// <summary>
	    /// For the connections member, returns a nested descriptor over the definition's
	    /// ConnectorFieldsDefinition with this descriptor as parent; every other member uses the
	    /// base behaviour.
	    /// </summary>
	    public override AlfaObjDescriptor GetNextDescriptor(AlfaDMemberAttribute attr)
	    {
		    if (attr.Getter == "ConnectorFieldsDefinition") {
			    return new GridReportConnectionsDescriptor(Grid, ((GridReportDef)baseObject).ConnectorFieldsDefinition, this);
		    }
		    return base.GetNextDescriptor(attr);
	    }
    }
}

/*
 * Builds a circular roadmap business graphic (items placed by angular and axial values, with
 * sectors, shells and connection lines) from report queries stored as XML on the view's
 * BusinessGraphics control. CreateView assembles the view definition and binds the graphic control
 * to OnGetData. On each data request OnGetData reads the report definition once through Init,
 * resets the legend and its two lookup dictionaries, and CreateMapChart runs the item, sector,
 * shell and connection queries in that order. Items are collected by reference in itemsHash, which
 * is handed to the connections context, so items must be built before connections. The legend
 * dictionaries are shared by all four builders, so a given group and entry text produces one
 * legend entry per render. GetTranslatableStrings and ScanForQueries each parse the same control
 * XML into a fresh definition, independent of the instance state, to expose the four queries.
 */
using QuanoLix;
using AlfaCore;
using AlfaCoreClassesExtensions = AlfaCore.AlfaCoreClassesExtensions;
using PrideRen;
using MibeNor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Web;
using System.Xml.Serialization;
using static QuanoLix.Utilities.StringExtensions;
using static AlfaCore.Tr;

namespace ITPlanSolution
{
	/// <summary>
	/// View handler for the circular roadmap report; it also supplies translatable strings and
	/// query listings for the report's stored definition.
	/// </summary>
	[AlfaClass("ViewHandler")]
	public class CircularRoadmapReport : CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner
	{
        
        /// <summary>
        /// Once true, OnGetData skips Init, so the control's report definition XML is read only on
        /// the first data request handled by this instance.
        /// </summary>
        private bool initialized;
		/// <summary>
		/// Recreated by OnGetData on every data request; the item, sector, shell and connection
		/// builders all add their groups to it.
		/// </summary>
		private AlfaPOLegend legend;

		/// <summary>
		/// Legend groups by group text, so rows from different queries that name the same group
		/// share one group.
		/// </summary>
		private Dictionary<string, AlfaPOLegendGroup> legendGroups;
		/// <summary>
		/// Legend entries keyed by (group text, entry text); the first row to create a key decides
		/// its symbol, and later rows with the same key add nothing.
		/// </summary>
		private Dictionary<Tuple<string, string>, AlfaPOLegendItem> legendGroupEntries;
        
		/// <summary>
		/// Starts with a default definition so fields are non-null before Init replaces it with the
		/// parsed control XML.
		/// </summary>
		private CircularRoadmapReportDef reportDef = new CircularRoadmapReportDef();

		private Color pValueColor = Color.LightGray;
		private Color sValueColor = Color.LightGray;

		/// <summary>
		/// Returns the first control definition anywhere in the view tree with type Presentation
		/// and subtype BusinessGraphics, which is the shape of the control CreateView adds. Returns
		/// null for a null view definition or when no such control exists.
		/// </summary>
		private static AlfaControlDef GetGraphicControlDef(AlfaViewDef aViewDef)
		{
			if (aViewDef == null) return null;
			return aViewDef.TraverseControlDefs().FirstOrDefault(c => c.Type == "Presentation" && c.SubType == "BusinessGraphics");
		}

		/// <summary>
		/// Collects strings from the item, connection, sector and shell queries into one array. It
		/// parses the control XML into a new definition rather than using the instance's reportDef,
		/// so it works even if OnGetData never ran. A missing view, control or XML yields an empty
		/// array.
		/// </summary>
		public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
		{
			AlfaStrArray strs = new AlfaStrArray();

			if (aReport.ViewDef == null) return strs;
			AlfaControlDef cDef = GetGraphicControlDef(aReport.ViewDef);
			if (cDef == null || cDef.XmlDef.IsEmptyOrNull() == true) return strs;

			CircularRoadmapReportDef repDef = new CircularRoadmapReportDef();
			// ReadXml sits outside the try, so only the query scanning below is guarded.
			repDef.ReadXml(cDef.XmlDef);

			// If one scan throws, the exception is logged at debug level and any strings added by
			// earlier scans stay in the returned array.
			try
			{
				AlfaTranslationScanner.ScanReportQuery(repDef.Query.Query, strs, Cntx.ModelSource);
				AlfaTranslationScanner.ScanReportQuery(repDef.ConnectionQuery.Query, strs, Cntx.ModelSource);
				AlfaTranslationScanner.ScanReportQuery(repDef.SectorQuery.Query, strs, Cntx.ModelSource);
				AlfaTranslationScanner.ScanReportQuery(repDef.ShellQuery.Query, strs, Cntx.ModelSource);
			}
			catch (System.Exception e)
			{
				QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.General, e.Message, e);
			}

			return strs;
		}

		/// <summary>
		/// Registers the report's four queries with the query info object, each labelled with the
		/// definition name. For a definition named Apps the sector query is listed under the
		/// translated form of "'Apps' Sector Query". Owners that are not AlfaReport, and views
		/// without a graphic control or XML, add nothing.
		/// </summary>
		public void ScanForQueries(QueryInfoObject aQueryInfoObj)
		{
			AlfaReport aReport = aQueryInfoObj.Owner as AlfaReport;
			if (aReport == null) return;

			AlfaControlDef cDef = GetGraphicControlDef(aReport.ViewDef);
			if (cDef == null || cDef.XmlDef.IsEmptyOrNull() == true) return;

			CircularRoadmapReportDef repDef = new CircularRoadmapReportDef();
			repDef.ReadXml(cDef.XmlDef);

			// A failure while adding is logged at debug level; queries added before it remain
			// registered.
			try
			{
				aQueryInfoObj.AddQuery(repDef.Query, string.Format(SolTr.Translate("'{0}' Query"), repDef.Name));
				aQueryInfoObj.AddQuery(repDef.ConnectionQuery, string.Format(SolTr.Translate("'{0}' Connection Query"), repDef.Name));
				aQueryInfoObj.AddQuery(repDef.SectorQuery, string.Format(SolTr.Translate("'{0}' Sector Query"), repDef.Name));
				aQueryInfoObj.AddQuery(repDef.ShellQuery, string.Format(SolTr.Translate("'{0}' Shell Query"), repDef.Name));
			}
			catch (System.Exception e)
			{
				QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.General, e.Message, e);
			}
		}

		/// <summary>
		/// Builds the report's view definition in code and stores it on the report both as an
		/// object and as XML. The view gets a collapsible top parameters panel with a default
		/// Update button that submits, and a graphic control filling the rest. The view names this
		/// assembly and class, and the graphic control binds OnGetData and OnExecuteAction to their
		/// presentation events.
		/// </summary>
		public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
		{
			AlfaViewDef vDef;
			vDef = new AlfaViewDef();
			vDef.CanCreateBookmark = true;
			vDef.OwnerTag = aReport;
			vDef.Name = "Report_View";
			vDef.Caption = Tr.TranslateMM(aReport.Caption);
			vDef.SaveContext = true;
			vDef.Type = AlfaViewDef.Types.GraphicView;
			vDef.DesignType = AlfaViewDef.DesignTypes.Undefined;
			vDef.Accessibility = AlfaAccessibility.Public;
			vDef.ObjectViewMode = ObjectViewMode.ObjectView;
			vDef.AssemblyName = Assembly.GetExecutingAssembly().GetName().Name;
			vDef.AssemblyClass = typeof(CircularRoadmapReport).FullName;

			AlfaMethod meth = new AlfaMethod("OnEnterView", "OnEnterView");
			vDef.Methods.Add(meth);

			// =============== parameters panel ===============
			AlfaControlDef cDef;
			cDef = new AlfaControlDef();
			cDef.Name = "ParametersPanel";
			cDef.Collapsable = true;
			cDef.Type = "Panel";
			cDef.Dock = "Top";
			cDef.Height = 87;
			cDef.TabIndex = 0;
			vDef.Controls.Add(cDef);

			AlfaControlDef aSubmitButton;
			aSubmitButton = new AlfaControlDef();
			aSubmitButton.Name = "SubmitButton";
			aSubmitButton.Type = "Button";
			aSubmitButton.DefaultButton = true;

			aSubmitButton.Height = 20;
			aSubmitButton.Width = 100;
			aSubmitButton.Caption = "Update";
			aSubmitButton.Submit = true;
			aSubmitButton.Left = 300;
			aSubmitButton.Top = 20;
			aSubmitButton.TabIndex = 0;

			aSubmitButton.Methods.Add(new AlfaMethod("OnClickSubmit", "OnButtonClick"));
			cDef.Controls.Add(aSubmitButton);

			// =============== graph ===============
			cDef = new AlfaControlDef();
			// This control's type and subtype are what GetGraphicControlDef searches for, and its
			// XmlDef is where the report definition is later read from.
			cDef.Name = "CircularRoadmap";
			cDef.Type = "Presentation";
			cDef.SubType = "BusinessGraphics";
			cDef.Dock = "Fill";
			// With RefreshOnSubmit set, pressing the Update button re-requests the graphic's data.
			cDef.RefreshOnSubmit = true;
			// Must match the presentation object name PO1 defined below, which links the control
			// to its button and item settings.
			cDef.Source = "PO1";
			cDef.TabIndex = 1;
			cDef.Methods.Add(new AlfaMethod("OnGetData", "OnGetPresentationData"));
			cDef.Methods.Add(new AlfaMethod("OnExecuteAction", "OnExecuteAction"));
			vDef.Controls.Add(cDef);

			// =============== presentation objects ===============
			AlfaPresentationDef poDef;
			poDef = new AlfaPresentationDef();
			vDef.PresentationObjects.Add(poDef);
			poDef.Name = "PO1";
			poDef.AssemblyName = "";
			poDef.AssemblyClass = "";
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

			AlfaPresentationItemDef itemDef;
			// Items of kind Artifact can be navigated to, but the edit, show, delete and detach
			// actions are turned off.
			itemDef = new AlfaPresentationItemDef("Artifact");
			itemDef.CanDelete = false;
			itemDef.CanDetach = false;
			itemDef.CanEdit = false;
			itemDef.CanShow = false;
			itemDef.CanNavigate = true;
			poDef.Items.Add(itemDef);

			// At this point cDef is the graph control, so the publication control is inserted
			// relative to the graph. This happens only when the report has publication
			// definitions.
			if (aReport.PublicationDefs.Count > 0) aReport.InsertPublicationControl(vDef, cDef);

			// =============== view ===============
			aReport.ViewDef = vDef;
			// The XML copy is written after all controls and the optional publication control are
			// added, so it includes them.
			aReport.View = vDef.WriteXml();
		}

		/// <summary>
		/// Replaces reportDef with a fresh definition and fills it from the control's XML when a
		/// control is attached. With no control, the defaults stay in place, and initialized is
		/// still set so Init is not retried.
		/// </summary>
		private void Init(AlfaPresentationObject anObject, AlfaReference aBaseRef)
		{
			reportDef = new CircularRoadmapReportDef();
			if (anObject != null && anObject.Control != null)
			{
				reportDef.ReadXml(anObject.Control.XmlDef);
			}

			initialized = true;
		}

		/// <summary>
		/// Entry point for graphic data. It resolves the reference the queries run against, ensures
		/// the definition is loaded, rebuilds the legend state and lets CreateMapChart produce the
		/// graphic. Any exception is stored in the object's ErrorState rather than thrown.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetData(AlfaPresentationBusinessGraphics anObject)
		{
			try
			{
				// Returns before anything else, including clearing the graphic, when bExecute is
				// not set.
				if (!bExecute) return;

				// Cleared first so that an early return or an exception below leaves no graphic
				// from the previous request.
				anObject.GraphicObject = null;

				AlfaReference queryRef = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
				AlfaReference masterRef = anObject.MasterReference;
				// A non-empty master reference overrides the base-artifact selector value from the
				// view context.
				if (!masterRef.IsEmpty) queryRef = masterRef;

				if (!initialized) Init(anObject, queryRef);

				AlfaReport report = (AlfaReport)anObject.View.ViewDef.OwnerTag;
				// A report bound to a class (non-empty ApplyToClass) draws nothing until a
				// reference is available; reports with no class still run with an empty reference.
				if (report != null && !string.IsNullOrEmpty(report.ApplyToClass) && queryRef.IsEmpty) return;

				legend = anObject.CreateLegend();
				legendGroups = new Dictionary<string, AlfaPOLegendGroup>();
				legendGroupEntries = new Dictionary<Tuple<string, string>, AlfaPOLegendItem>();
				CreateMapChart(anObject, queryRef, anObject.ContextReference);
				// Drops the legend when none of the builders created a group, for example when no
				// query has a legend group column.
				if (anObject.Legend.Groups.Count == 0) anObject.Legend = null;
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <summary>
		/// Builds a new graphic, applies the layout settings, then runs each configured query and
		/// fills items, sectors, shells and connections in that order. The graphic is assigned only
		/// after all steps succeed; an exception leaves the object's graphic cleared. Queries that
		/// return null or empty datasets are skipped, and so is their part of the chart.
		/// </summary>
		private void CreateMapChart(AlfaPresentationBusinessGraphics anObject, AlfaReference anArtefactRef, AlfaReference aContextRef)
		{
			CircularPortfolioGraphics aGraphicObject = new CircularPortfolioGraphics();
			{
				SetAttributees(aGraphicObject);

				Dictionary<AlfaReference, AlfaPortfolioItem> itemsHash = new Dictionary<AlfaReference, AlfaPortfolioItem>();

				if (reportDef.Query != null)
				{
					AlfaDataSet ds = GetDataSet(anObject, reportDef.Query.Query, anArtefactRef, aContextRef);
					if (!AlfaDataSet.IsNullOrEmpty(ds))
					{
						// itemsHash is filled here and read by CreateConnections, so this block
						// must run before the connection block.
						CreateChartItems(aGraphicObject, ds, itemsHash);
					}
				}

				if (reportDef.SectorQuery != null)
				{
					AlfaDataSet ds = GetDataSet(anObject, reportDef.SectorQuery.Query, anArtefactRef, aContextRef);
					if (!AlfaDataSet.IsNullOrEmpty(ds)) CreateChartSectors(aGraphicObject, ds);
				}

				if (reportDef.ShellQuery != null)
				{
					AlfaDataSet ds = GetDataSet(anObject, reportDef.ShellQuery.Query, anArtefactRef, aContextRef);
					if (!AlfaDataSet.IsNullOrEmpty(ds)) CreateChartShells(aGraphicObject, ds);
				}

				// The connection query is checked by its text rather than for a null query object;
				// blank text skips connections.
				if (!reportDef.ConnectionQuery.Query.IsEmptyOrNull())
				{
					AlfaDataSet ds = GetDataSet(anObject, reportDef.ConnectionQuery.Query, anArtefactRef, aContextRef);
					if (!AlfaDataSet.IsNullOrEmpty(ds))
					{
						CreateConnections(aGraphicObject, ds, itemsHash);
					}
				}
			}

			anObject.GraphicObject = aGraphicObject;
		}

		/// <summary>
		/// Builds trend lines from the connection rows, using the connector settings and the items
		/// already plotted. A null context leaves TrendLines untouched, and rows that yield no
		/// trend line are dropped.
		/// </summary>
		private void CreateConnections(AlfaPortfolioGraphics aGraphicObject, AlfaDataSet ds, Dictionary<AlfaReference, AlfaPortfolioItem> itemsHash)
		{
			PortfolioReportConnectionsAddOn context = PortfolioReportConnectionsAddOn.CreateContext(ds, reportDef.ConnectorsDef, itemsHash);
			if (context == null) return;

			aGraphicObject.TrendLines = ds.Rows.Enumerate().Select(r => CreateTrendLineAndLegend(r, context))
				.Where(r => r != null).ToArray();
		}

		/// <summary>
		/// Creates one trend line and, when it has both a legend group and text, makes sure that
		/// group and an arc legend entry exist. Lines without group or text are still drawn but get
		/// no legend entry. The group may already exist from items, sectors or shells, because all
		/// builders share the legendGroups dictionary.
		/// </summary>
		private AlfaPortfolioTrendLine CreateTrendLineAndLegend(AlfaDataSetRow aRow, PortfolioReportConnectionsAddOn aContext)
		{
			AlfaPortfolioTrendLine connection = aContext.CreateTrendLine(aRow);
			if (connection == null) return null;
			if (connection.LegendGroup.IsEmptyOrNull() || connection.LegendText.IsEmptyOrNull()) return connection;
			string grpKey = connection.LegendGroup;
			AlfaPOLegendGroup legendGrp;
			if (!legendGroups.TryGetValue(grpKey, out legendGrp))
			{
				legendGrp = legend.CreateGroup(grpKey);
				legendGroups.Add(grpKey, legendGrp);
			}

			Tuple<string, string> grpItemKey = new Tuple<string, string>(grpKey, connection.LegendText);
			// A duplicate (group, text) pair is still drawn, but the legend keeps the arc image of
			// the first connection with that pair.
			if (legendGroupEntries.ContainsKey(grpItemKey)) return connection;
			AlfaPOLegendItem legendItem = legendGrp.CreateArcImage(connection, connection.LegendText, Color.Empty,
				legendGrp.BackgroundColor, Color.Empty);
			legendGroupEntries.Add(grpItemKey, legendItem);
			return connection;
		}

		/// <summary>
		/// Copies layout and color settings from the report definition onto the graphic. A width or
		/// height of 0 in the definition leaves the graphic's own value in place; the remaining
		/// settings are always copied.
		/// </summary>
		private void SetAttributees(CircularPortfolioGraphics aGraphicObject)
		{
			if (reportDef.Width != 0) aGraphicObject.Width = reportDef.Width;
			if (reportDef.Height != 0) aGraphicObject.Height = reportDef.Height;
			aGraphicObject.LeftItemLeftLabel = reportDef.LeftItemLeftLabel;
			aGraphicObject.DrawShellGrid = reportDef.DrawShellGrid;
			aGraphicObject.DrawSectorGrid = reportDef.DrawSectorGrid;
			aGraphicObject.ShowItemLabel = reportDef.ShowItemLabel;
			aGraphicObject.PlotAreaBackColor = reportDef.PlotAreaBackColor;
			aGraphicObject.PlotAreaBorderColor = reportDef.PlotAreaBorderColor;
			aGraphicObject.DefaultShellColor = reportDef.DefaultShellColor;
			aGraphicObject.PlotSectorLineExtension = (double)reportDef.PlotSectorLineExtension;
			aGraphicObject.MinItemSize = (double)reportDef.MinItemSize;
			aGraphicObject.MaxItemSize = (double)reportDef.MaxItemSize;
			aGraphicObject.GridColor = reportDef.GridColor;
			aGraphicObject.CaptionAttr.Color = reportDef.SectorLabelColor;
			aGraphicObject.AxisAttr.Color = reportDef.ShellLabelColor;
			aGraphicObject.ItemAttr.Color = reportDef.ItemLabelColor;
			aGraphicObject.SelectionOutlineColor = reportDef.SelectionOutlineColor;
			aGraphicObject.SelectionOutlineWidth = reportDef.SelectionOutlineWidth;
		}

		/// <summary>
		/// Maps a logical column from the definition to its configured name and returns it only if
		/// the dataset has that column. Otherwise it returns an empty string, which every caller
		/// treats as the column being absent.
		/// </summary>
		private string CheckReportColumn(AlfaDataSet ds, string aDefColumnName)
		{
			var colName = reportDef.GetColumnName(aDefColumnName);
			if (!ds.Columns.Contains(colName)) return "";
			return colName;
		}

		/// <summary>
		/// Turns each item row into an AlfaPortfolioItem with position, label, tooltip, colors,
		/// view, shape, optional power and icon. It adds legend entries, and records the first item
		/// per reference in itemsHash for the connections. Icons sourced from the objects
		/// themselves are fetched in one batch after the loop, and their captions are patched into
		/// the pending legend entries.
		/// </summary>
		private void CreateChartItems(CircularPortfolioGraphics aGraphicObject, AlfaDataSet ds, Dictionary<AlfaReference, AlfaPortfolioItem> itemsHash)
		{
			PortfolioShapeSourceDef shapeSourceDef = reportDef.ShapeSourceDef;

			string sectorRefColumn = CheckReportColumn(ds, CircularRoadmapReportDef.DefSectorRefColumn);
			string angularValueColumn = CheckReportColumn(ds, CircularRoadmapReportDef.DefAngularValueColumn);
			string axialValueColumn = CheckReportColumn(ds, CircularRoadmapReportDef.DefAxialValueColumn);
			string labelColumn = CheckReportColumn(ds, CircularRoadmapReportDef.DefLabelColumn);
			string tooltipColumn = CheckReportColumn(ds, CircularRoadmapReportDef.DefTooltipColumn);
			string colorColumn = CheckReportColumn(ds, CircularRoadmapReportDef.DefColorColumn);
			string borderColorColumn = CheckReportColumn(ds, CircularRoadmapReportDef.DefBorderColorColumn);
			string viewColumn = CheckReportColumn(ds, CircularRoadmapReportDef.DefViewColumn);
			string legendGroupColumn = CheckReportColumn(ds, CircularRoadmapReportDef.DefLegendGroupColumn);
			string legendEntryColumn = CheckReportColumn(ds, CircularRoadmapReportDef.DefLegendEntryColumn);
			string powerValueColumn = CheckReportColumn(ds, CircularRoadmapReportDef.DefPowerValueColumn);
			string powerSemValueColumn = CheckReportColumn(ds, CircularRoadmapReportDef.DefPowerSemValueColumn);

			// A shape name column is used only for geometric shapes taken from the query, and only
			// when the configured column exists in the dataset; otherwise it is empty and every
			// item gets the fixed or default shape.
			string shapeNameCol = shapeSourceDef.ItemShapeType == PortfolioItemShapeType.GeometricShape &&
			                      shapeSourceDef.ItemShapeSource == PortfolioItemShapeSource.Query &&
			                      !shapeSourceDef.ItemShapeNameColumn.IsEmptyOrNull() &&
			                      ds.Columns.Contains(shapeSourceDef.ItemShapeNameColumn)
				? shapeSourceDef.ItemShapeNameColumn
				: string.Empty;
			// Likewise, an icon name column applies only to icons taken from the query and only
			// when the dataset contains it.
			string iconNameCol = shapeSourceDef.ItemShapeType == PortfolioItemShapeType.Icon &&
			                     shapeSourceDef.ItemIconSource == PortfolioItemIconSource.Query &&
			                     !shapeSourceDef.ItemIconNameColumn.IsEmptyOrNull() &&
			                     ds.Columns.Contains(shapeSourceDef.ItemIconNameColumn)
				? shapeSourceDef.ItemIconNameColumn
				: string.Empty;

			// Items whose icons come from their object, grouped by reference so one batch lookup
			// can set the icon of every item sharing that reference.
			Dictionary<AlfaReference, List<AlfaPortfolioItem>> iconizedItemsRefMap =
				new Dictionary<AlfaReference, List<AlfaPortfolioItem>>();
			// Icon legend entries still waiting for a caption, keyed by the reference of the first
			// item that created them.
			Dictionary<AlfaReference, AlfaPOLegendItem> legendRefMap =
				new Dictionary<AlfaReference, AlfaPOLegendItem>();
			// Icon lookups by name are cached for this call, so repeated icon names in the rows
			// are looked up only once.
			Dictionary<string, DSIconInfo> iconInfoCache = new Dictionary<string, DSIconInfo>();

			for (int i = 0; i < ds.Count; i++)
			{
				double angularValue = GetValueAsDouble(ds, i, angularValueColumn);
				// Rows without a usable angular or axial value cannot be placed and are skipped
				// entirely, including legend and itemsHash.
				if (angularValue == double.MinValue) continue;

				double axialValue = GetValueAsDouble(ds, i, axialValueColumn);
				if (axialValue == double.MinValue) continue;

				double powerValue = double.MinValue;
				if (powerValueColumn != "")
				{
					powerValue = GetValueAsDouble(ds, i, powerValueColumn);
				}

				string sectorRef = "";
				if (sectorRefColumn != "")
				{
					sectorRef = ds.GetString(i, sectorRefColumn);
				}

				string label = "";
				string tooltip = "";
				Color bColor = Color.Empty;
				Color bBorderColor = Color.Empty;
				string bType = "";
				AlfaMilestoneShape bShape = AlfaMilestoneShape.Rectangle;
				string iconName = null;

				if (labelColumn != "")
				{
					label = ds.GetString(i, labelColumn);
				}

				if (tooltipColumn != "")
				{
					tooltip = ds.GetString(i, tooltipColumn);
				}

				if (colorColumn != "")
				{
					string bColorStr = ds.GetString(i, colorColumn);
					try
					{
						// A color string that fails to parse is swallowed and leaves Color.Empty;
						// the border color below is handled the same way.
						bColor = AlfaColorTranslator.FromHtml(bColorStr);
					}
					catch
					{
					}
				}

				if (borderColorColumn != "")
				{
					string bBorderColorStr = ds.GetString(i, borderColorColumn);
					try
					{
						bBorderColor = AlfaColorTranslator.FromHtml(bBorderColorStr);
					}
					catch
					{
					}
				}

				if (viewColumn != "")
				{
					bType = ds.GetString(i, viewColumn);
				}

				// A fixed shape from the report definition takes precedence. Otherwise a query
				// value is used only if it names an AlfaMilestoneShape member, and anything else
				// keeps Rectangle.
				if (shapeSourceDef.ItemShapeType == PortfolioItemShapeType.GeometricShape &&
				    shapeSourceDef.ItemShapeSource == PortfolioItemShapeSource.ReportDefinition)
				{
					bShape = shapeSourceDef.FixedItemShape;
				}
				else if (shapeNameCol != "" && Enum.TryParse(ds.GetString(i, shapeNameCol), out AlfaMilestoneShape shape))
				{
					bShape = shape;
				}

				if (shapeSourceDef.ItemShapeType == PortfolioItemShapeType.Icon &&
				    !iconNameCol.IsEmptyOrNull())
				{
					iconName = ds.GetString(i, iconNameCol);
				}

				// Tooltip falls back to the label. With AddPowerToTooltip set and a power value
				// present, label CRM and power 3.456 give "CRM (3.46)". If a power semantic column
				// exists, its text replaces the number, giving for example "CRM (High)".
				if (tooltip == "")
				{
					tooltip = label;
				}

				if (reportDef.AddPowerToTooltip && powerValue != double.MinValue)
				{
					// F2 formats with the current culture, so the decimal separator follows the
					// running culture.
					string powerStr = powerValue.ToString("F2");
					if (powerSemValueColumn != "")
					{
						powerStr = ds.GetString(i, powerSemValueColumn);
					}

					tooltip += " (" + powerStr + ")";
				}

				AlfaPortfolioItem item = new AlfaPortfolioItem
				{
					XValue = axialValue,
					YValue = angularValue,
					Category = sectorRef,
					Text = label,
					ToolTip = tooltip,
					Color = bColor,
					BorderColor = bBorderColor,
					View = bType,
					Shape = bShape,
				};

				// Power is set only when a value was read, so items without a power column keep
				// the item's default.
				if (powerValue != double.MinValue) item.Power = powerValue;

				AlfaReference itemRef = ds[i].Reference;
				item.Reference = itemRef;
				if (shapeSourceDef.ItemShapeType == PortfolioItemShapeType.Icon)
				{
					item.ShapeSource = AlfaPortfolioItem.ItemShapeSource.Icon;
					if (shapeSourceDef.ItemIconSource == PortfolioItemIconSource.Object)
					{
						if (!iconizedItemsRefMap.ContainsKey(itemRef))
							iconizedItemsRefMap[itemRef] = new List<AlfaPortfolioItem>();
						// The same reference may appear on several rows; every such item is listed
						// so each receives the icon later.
						iconizedItemsRefMap[itemRef].Add(item);
					}
					else if (iconName != null)
					{
						DSIconInfo iconInfo;
						if (!iconInfoCache.ContainsKey(iconName))
							iconInfo = iconInfoCache[iconName] = Cntx.ModelSource.GetIconInfoByIconName(iconName, AlfaIconType.Unknown);
						else iconInfo = iconInfoCache[iconName];
						item.ItemIcon = iconInfo;
					}
				}

				if (legendGroupColumn != "")
				{
					string legendGroupStr = ds.GetString(i, legendGroupColumn);
					// The legend entry text defaults to the item label unless a legend entry
					// column is present. Rows with an empty group or entry text add no legend
					// entry.
					string legendEntryStr = label;
					if (legendEntryColumn != "")
					{
						legendEntryStr = ds.GetString(i, legendEntryColumn);
					}

					if (!string.IsNullOrEmpty(legendGroupStr) && !string.IsNullOrEmpty(legendEntryStr))
					{
						AlfaPOLegendGroup legendGroup;
						if (!legendGroups.TryGetValue(legendGroupStr, out legendGroup))
						{
							legendGroup = legend.CreateGroup(legendGroupStr);
							legendGroups[legendGroupStr] = legendGroup;
						}

						Tuple<string, string> entryKey = new Tuple<string, string>(legendGroupStr, legendEntryStr);
						if (!legendGroupEntries.ContainsKey(entryKey))
						{
							if (item.ShapeSource != AlfaPortfolioItem.ItemShapeSource.Icon)
							{
								// If the item has a defined shape, add a legend entry for it.
								AlfaPOLegendItem legendEntry = legendGroup.CreateRectangle(legendEntryStr, bColor);
								legendEntry.Type = AlfaPOLegendItemType.Shape;
								// Shape entries show the item's color, border color and shape in a
								// 16 by 16 symbol.
								legendEntry.RectangleSize = new Size(16, 16);
								legendEntry.Shape = item.Shape;
								legendEntry.BorderColor = bBorderColor;
								legendGroupEntries[entryKey] = legendEntry;
							}
							else
							{
								// If the item has a defined icon, add a legend entry for it.
								AlfaPOLegendItem legendEntry = legendGroup.CreateIcon(string.Empty, AlfaIconType.Unknown, legendEntryStr);
								legendEntry.BorderColor = bBorderColor;
								legendGroupEntries[entryKey] = legendEntry;
								// When the icon is already known (query icon source), its name
								// becomes the caption now; otherwise the entry waits in
								// legendRefMap for the batch lookup below.
								if (item.ItemIcon != null)
								{
									legendEntry.Caption = item.ItemIcon.picName;
								}
								else if (!legendRefMap.ContainsKey(itemRef))
								{
									legendRefMap.Add(itemRef, legendEntry);
								}
							}
						}
					}
				}

				aGraphicObject.PortfolioData.Add(item);
				// Duplicate references are all plotted, but only the first item per reference is
				// offered to the connections.
				if (!itemsHash.ContainsKey(itemRef))
				{
					itemsHash.Add(itemRef, item);
				}
			}

			if (iconizedItemsRefMap.Any())
			{
				// Retrieve icon infos for items with defined icons. 
				foreach (var pair in Cntx.ModelSource.GetInstanceIconsInfo(iconizedItemsRefMap.Keys, AlfaIconType.Unknown))
				{
					// Indexes the map with the returned keys, so every key the icon lookup returns
					// must be one of the references passed to it.
					foreach (AlfaPortfolioItem item in iconizedItemsRefMap[pair.Key])
					{
						item.ItemIcon = pair.Value;
					}

					// Load caption in legend entry.
					if (legendRefMap.TryGetValue(pair.Key, out AlfaPOLegendItem entry))
					{
						entry.Caption = pair.Value.picName;
					}
				}
			}
		}
		
		/// <summary>
		/// Builds one sector per row with value, id, caption, tooltip, view and row reference. It
		/// also adds white rectangle legend entries for rows that carry a legend group. Unlike
		/// items and shells, rows without a numeric value are not skipped; their value becomes -1.
		/// </summary>
		private void CreateChartSectors(CircularPortfolioGraphics aGraphicObject, AlfaDataSet ds)
		{
            string valueColumn = CheckReportColumn(ds, CircularRoadmapReportDef.DefValueColumn);
            string sectorIdColumn = CheckReportColumn(ds, CircularRoadmapReportDef.DefSectorIdColumn);
            string labelColumn = CheckReportColumn(ds, CircularRoadmapReportDef.DefLabelColumn);
            string tooltipColumn = CheckReportColumn(ds, CircularRoadmapReportDef.DefTooltipColumn);
            string viewColumn = CheckReportColumn(ds, CircularRoadmapReportDef.DefViewColumn);
            string legendGroupColumn = CheckReportColumn(ds, CircularRoadmapReportDef.DefLegendGroupColumn);
            string legendEntryColumn = CheckReportColumn(ds, CircularRoadmapReportDef.DefLegendEntryColumn);

            // Check for legacy use of definitions (prior v6.0)
            if (sectorIdColumn == "")
            {
	            // When the dataset has no mapped sector id column, an empty or REFSTR
	            // SectorIdColumn setting makes ids come from the row reference. Any other setting
	            // leaves every sector id empty.
	            if (string.IsNullOrEmpty(reportDef.SectorIdColumn) ||
	                reportDef.SectorIdColumn.ToUpperInvariant() == "REFSTR")
	            {
		            sectorIdColumn = "REFSTR";
	            }
            }
            
    
            // Sector legend symbols are always white, since sector rows carry no color column
            // here.
            Color symbolColor = Color.White;

            for(int i = 0; i < ds.Count; i++)
            {
                double value = GetValueAsDouble(ds, i, valueColumn);
                if (value == double.MinValue) value = -1;

                string id = "";
                string caption = "";
                string tooltip = "";
                string view = "";

                if (sectorIdColumn != "") 
                {
	                // REFSTR is matched case-insensitively and takes the id from the row's
	                // reference string instead of a column value.
	                if (sectorIdColumn.ToUpperInvariant() == "REFSTR")
	                {
		                id = ds[i].Reference.ToRefString();
	                }
	                else
	                {
		                id = ds.GetString(i, sectorIdColumn);
	                }
                }
                
                if (labelColumn != "") 
                {
                    caption = ds.GetString(i, labelColumn);
                }

                if (tooltipColumn != "") 
                {
                    tooltip = ds.GetString(i, tooltipColumn);
                }

                if (viewColumn != "") 
                {
                    view = ds.GetString(i, viewColumn);
                }

                CircularPortfolioGraphics.Sector sector = new CircularPortfolioGraphics.Sector();
                sector.Value = value;
                sector.Id = id;
                sector.Caption = caption;
                sector.Tooltip = tooltip;
                sector.View = view;
                sector.Reference = ds[i].Reference;
        
                if (legendGroupColumn != "")
                {
                    string legendGroupStr = ds.GetString(i, legendGroupColumn);
                    string legendEntryStr = caption;
                    if (legendEntryColumn != "")
                    {
                        legendEntryStr = ds.GetString(i, legendEntryColumn);
                    }

                    if (!string.IsNullOrEmpty(legendGroupStr) && !string.IsNullOrEmpty(legendEntryStr))
                    {
                        AlfaPOLegendGroup legendGroup;
                        if (!legendGroups.TryGetValue(legendGroupStr, out legendGroup))
                        {
                            legendGroup = legend.CreateGroup(legendGroupStr);
                            legendGroups[legendGroupStr] = legendGroup;
                        }

                        Tuple<string, string> entryKey = new Tuple<string, string>(legendGroupStr, legendEntryStr);
                        // An entry created earlier by items or shells with the same group and text
                        // is reused, so its color, not white, is what the legend shows.
                        if (!legendGroupEntries.TryGetValue(entryKey, out AlfaPOLegendItem legendEntry))
                        {
                            legendEntry = legendGroup.CreateRectangle(legendEntryStr, symbolColor);
                            legendGroupEntries[entryKey] = legendEntry;
                        }
                    }
                }
        
                aGraphicObject.Sectors.Add(sector);
            }
		}

		/// <summary>
		/// Builds one shell per row with value, color, caption, tooltip, view and row reference,
		/// adding a legend rectangle in the shell's color for rows with a legend group. Rows
		/// without a numeric value are skipped.
		/// </summary>
		private void CreateChartShells(CircularPortfolioGraphics aGraphicObject, AlfaDataSet ds)
		{
            string valueColumn = CheckReportColumn(ds, CircularRoadmapReportDef.DefValueColumn);
            string labelColumn = CheckReportColumn(ds, CircularRoadmapReportDef.DefLabelColumn);
            string tooltipColumn = CheckReportColumn(ds, CircularRoadmapReportDef.DefTooltipColumn);
            string viewColumn = CheckReportColumn(ds, CircularRoadmapReportDef.DefViewColumn);
            string colorColumn = CheckReportColumn(ds, CircularRoadmapReportDef.DefColorColumn);
            string legendGroupColumn = CheckReportColumn(ds, CircularRoadmapReportDef.DefLegendGroupColumn);
            string legendEntryColumn = CheckReportColumn(ds, CircularRoadmapReportDef.DefLegendEntryColumn);

            for (int i = 0; i < ds.Count; i++)
            {
                double value = GetValueAsDouble(ds, i, valueColumn);
                if (value == double.MinValue) continue;

                string caption = "";
                string tooltip = "";
                string view = "";
                Color bColor = Color.Empty;

                if (labelColumn != "")
                {
                    caption = ds.GetString(i, labelColumn);
                }

                if (tooltipColumn != "")
                {
                    tooltip = ds.GetString(i, tooltipColumn);
                }

                if (viewColumn != "")
                {
                    view = ds.GetString(i, viewColumn);
                }

                if (colorColumn != "")
                {
                    string bColorStr = ds.GetString(i, colorColumn);
                    try
                    {
                        // An unparsable color leaves Color.Empty, which is then used both for the
                        // shell and for a new legend rectangle.
                        bColor = AlfaColorTranslator.FromHtml(bColorStr);
                    }
                    catch
                    {
                    }
                }

                if (legendGroupColumn != "")
                {
                    string legendGroupStr = ds.GetString(i, legendGroupColumn);
                    string legendEntryStr = caption;
                    if (legendEntryColumn != "")
                    {
                        legendEntryStr = ds.GetString(i, legendEntryColumn);
                    }

                    if (!string.IsNullOrEmpty(legendGroupStr) && !string.IsNullOrEmpty(legendEntryStr))
                    {
                        AlfaPOLegendGroup legendGroup;
                        if (!legendGroups.TryGetValue(legendGroupStr, out legendGroup))
                        {
                            legendGroup = legend.CreateGroup(legendGroupStr);
                            legendGroups[legendGroupStr] = legendGroup;
                        }

                        Tuple<string, string> entryKey = new Tuple<string, string>(legendGroupStr, legendEntryStr);
                        if (!legendGroupEntries.TryGetValue(entryKey, out AlfaPOLegendItem legendEntry))
                        {
                            legendEntry = legendGroup.CreateRectangle(legendEntryStr, bColor);
                            legendGroupEntries[entryKey] = legendEntry;
                        }
                    }
                }
        
                CircularPortfolioGraphics.Shell shell = new CircularPortfolioGraphics.Shell();
                shell.Value = value;
                shell.Color = bColor;
                shell.Caption = caption;
                shell.Tooltip = tooltip;
                shell.View = view;
                shell.Reference = ds[i].Reference;
                aGraphicObject.Shells.Add(shell);
            }
		}

		/// <summary>
		/// Runs one report query and returns its dataset, or null when the query is blank after
		/// trimming leading whitespace. With a presentation object, the query is executed against
		/// the artifact and context references, and row stereotypes are added when the query needs
		/// them. Without one, the references are substituted into the SQL before execution. Either
		/// way, the LevelIDNum columns are removed before returning.
		/// </summary>
		private AlfaDataSet GetDataSet(AlfaPresentationObject anObject, string q, AlfaReference anArtefactRef, AlfaReference aContextRef)
		{
			string query = q.TrimStart('\r', '\n', '\t', ' ');
			if (query == "") return null;

			CustomReportExecutor exec = new CustomReportExecutor(Cntx.ModelSource, AlfaDbRestrictedUserType.Report, GetReport(anObject));
			exec.AutoWildCard = Cntx.ModelSource.SearchManager.AutoWildCard;
			AlfaDataSet ds = null;
			if (anObject != null)
			{
				ds = exec.ExecuteQuery(anObject, query, "", anArtefactRef, aContextRef);
				if (CommonUtil.RequireRowStereotypes(query))
				{
					CommonUtil.SetRowStereotypes(Cntx.ModelSource, ds);
				}
			}
			else
			{
				query = AlfaSql.GetParametrizedSql(Cntx.ModelSource, query, anArtefactRef, aContextRef);
                ds = exec.GetDataSetByBriritorQuery(query);
			}

			NormalizeDataSet(ds);

			return ds;
		}

		/// <summary>
		/// Removes every column whose name contains LevelIDNum, using a case-sensitive match. It
		/// walks backwards so removals do not shift columns not yet visited. For columns A,
		/// LevelIDNum1, B: index 2 is kept, index 1 is removed, and index 0 is kept.
		/// </summary>
		private void NormalizeDataSet(AlfaDataSet ds)
		{
			for (int i = ds.Columns.Count - 1; i >= 0; i--)
			{
				if (ds.Columns[i].IndexOf("LevelIDNum") != -1)
				{
					ds.RemoveColumn(ds.Columns[i]);
				}
			}
		}

		/// <summary>
		/// Returns double.MinValue for an absent column (empty name); otherwise it reads the row
		/// value through GetValueAsDoubleSafe. Callers treat double.MinValue as having no value.
		/// </summary>
		private static double GetValueAsDouble(AlfaDataSet ds, int iRow, string aValueColumn)
		{
			if (aValueColumn == "") return double.MinValue;
			return ds[iRow].GetValueAsDoubleSafe(ds.GetColIndex(aValueColumn));
		}
	}
}

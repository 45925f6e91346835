/*
 * Shows one stored presentation object as a DevExpress pivot grid with a linked chart, and handles
 * export, visibility toggles and drill-down for it. Page_Load builds the control tree in code and
 * reads the presentation object's layout dictionary through the content provider. It then picks
 * OLAP or raw-data mode, and on the first request it binds the data source and restores the saved
 * grid and chart layout. On later postbacks and callbacks the raw data is rebound from session
 * state. The client and server talk through the StateKeeper hidden field and a hidden button: the
 * client writes a command and its data, clicks the button, and reads results such as drill-down
 * data back from the field. Row indices of empty field values are collected in session while the
 * grid renders, so drill-down clicks can be mapped back to grid rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DevExpress.Utils;
using DevExpress.Web;
using DevExpress.Web.ASPxPivotGrid;
using DevExpress.XtraCharts;
using DevExpress.XtraCharts.Web;
using DevExpress.XtraPivotGrid;
using DevExpress.XtraPivotGrid.Customization;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrintingLinks;
using QuanoLix;
using QuanoLix.Utilities;
using SolnoLor.DevExpressPivotGrid;
using AlfaCore;
using Newtonsoft.Json;

namespace SolnoLor {
	/// <summary>
	/// Web page for working with DevExpress Pivot Grid presentation objects.
	/// </summary>
	public class DevExp : System.Web.UI.Page {
		#region Constants & Statics
		/// <summary>
		/// Session key for the bound raw data. The key is a constant, so every request of this page
		/// in the same session reads and overwrites the same entry.
		/// </summary>
		private const string DataSourceStorageName = "DevExpressPivotGridDataSource";
		/// <summary>
		/// Set on each load from the translated title and used when the layout dictionary holds no
		/// caption.
		/// </summary>
		private string DefaultPageTitle;

		/// <summary>
		/// Export formats for which the chart is added to the exported document; CSV and HTML
		/// exports carry the grid only.
		/// </summary>
		private static readonly string[] AbleToExportChartTo = {
			ExportMenuItemNames.ExportToPDFMenuItem, ExportMenuItemNames.ExportToXlsMenuItem, ExportMenuItemNames.ExportToXlsxMenuItem
		};

        #endregion
        #region Controls

		protected ASPxGlobalEvents AspxGlobalEvents1;
		protected HtmlForm form1;
		/// <summary>
		/// Hidden field that carries commands, the chart width, drill-down results and the
		/// initialization script between client and server; its client instance name is StateData.
		/// </summary>
		protected ASPxHiddenField StateKeeper;
		/// <summary>
		/// Hidden postback button: the client fills the command entries of StateKeeper and clicks
		/// it, which runs ParentWindowControlButton_OnClick.
		/// </summary>
		protected Button ParentWindowControlButton;
		protected HtmlGenericControl ShowDataInTable_container;
		protected ASPxPivotGrid ASPxPivotGrid1;
		protected HtmlGenericControl ShowChart_container;
		protected WebChartControl WebChartControl1;
		protected ASPxPopupControl FieldsDesignerPopup;
		protected ASPxPivotCustomizationControl ASPxPivotCustomizationControl1;
		protected ASPxPivotGridExporter PivotGridExporter;

        #endregion
        #region Nested

        // Indices of the pivot grid rows whose field values are empty, kept per session.
        private class PivotGridEmpties {
			/// <summary>
			/// Filled while row field values are rendered and read by HandleDrillDown; it starts as
			/// an empty list, so a fresh instance never holds null.
			/// </summary>
			internal IList<int> EmptyRows { get; set; } = new List<int>();
        }

		/// <summary>
		/// Chosen in Page_Load from the stored DataSourceType entry.
		/// </summary>
		private enum DataMode {
			OLAP,
			RawData
		}

		/// <summary>
		/// Command data values the client sends with an "Export" command; HandleExportRequest
		/// switches on them.
		/// </summary>
		internal static class ExportMenuItemNames {
			internal const string ExportToPDFMenuItem = "ExportToPDF";
			internal const string ExportToXlsxMenuItem = "ExportToXlsx";
			internal const string ExportToXlsMenuItem = "ExportToXls";
			internal const string ExportToCSVMenuItem = "ExportToCSV";
			internal const string ExportToHTMLMenuItem = "ExportToHTML";
		}

		/// <summary>
		/// Keys of the presentation object's layout dictionary that this page reads and writes.
		/// </summary>
		internal static class GlobalLayoutKeyNames {
			internal const string SerializedLayout = "SerializedLayout";
			internal const string VisibleItems = "VisibleItems";
			internal const string ChartHeight = "ChartHeight";
			internal const string ChartTypeIndex = "ChartTypeIndex";
			internal const string ShowChartDataLabels = "ShowChartDataLabels";
			internal const string ShowChartToolTips = "ShowChartToolTips";
			internal const string ShowChartCrossHair = "ShowChartCrossHair";
			internal const string CustomisedSeries = "CustomisedSeries";
			internal const string DrillDownRefs = "DrillDownRefs";
			internal const string SuggestedReportCaption = "SuggestedReportCaption";
			internal const string DataSourceType = "DataSourceType";
			internal const string ConnectionString = "ConnectionString";
			internal const string QueryString = "QueryString";
		}

		/// <summary>
		/// Keys used in the StateKeeper hidden field shared with client script.
		/// </summary>
		internal static class StateDataNames {
			internal const string ChartWidth = "ChartWidth";
			internal const string Command = "Command";
			internal const string CommandData = "CommandData";
			internal const string PresentationObjectId = "PresentationObjectId";
			internal const string DrillDownHandlerData = "DrillDownHandlerData";
			internal const string InitializationScript = "InitializationScript";
		}
        
        #endregion

        /// <summary>
        /// Cached per page instance, so the Globals lookup and cast run once per request.
        /// </summary>
        private IDictionary<string, object> _presentationObjectDataCollection;
        private DataMode _dataMode;

        /// <summary>
        /// Kept in session because in raw mode the grid needs its data source again on every
        /// postback and callback, while the source is only built on the first request.
        /// </summary>
        private object DataSource {
			get => Session[DataSourceStorageName];
            set => Session[DataSourceStorageName] = value;
        }

        /// <summary>
        /// Wraps the current HTTP context and session in the request and session abstractions the
        /// content provider takes.
        /// </summary>
        private PivotGridContentProvider InitContentProvider() {
			IAlfaRequestContext lRequestContext = new AlfaWebRequestContext(Context);
            IAlfaSessionState lSessionState = new AlfaWebSessionState(Session);

			var lProvider = new PivotGridContentProvider(lRequestContext, lSessionState);
            return lProvider;
        }
        
		#region Page handling (events, data, layout)

		private PivotGridContentProvider _contentProvider = null;

        /// <summary>
        /// Created lazily on first use, which happens in InitializeCulture before Page_Load, so one
        /// provider serves the whole request.
        /// </summary>
        private PivotGridContentProvider pivotGridContentProvider => _contentProvider ?? (_contentProvider = InitContentProvider());
        
        // Convenient property so we don't have to navigate the dictionary at every turn and don't have to cast every time we want to obtain some data from there.
        private IDictionary<String, object> PresentationObjectDataCollection 
			=> _presentationObjectDataCollection ?? (_presentationObjectDataCollection = pivotGridContentProvider.PresentationObject?.Globals["DevExpressPivotLayout"] as IDictionary<string, object>);

        /// <summary>
        /// Session-backed, so empty rows recorded while one response renders are still known when a
        /// later drill-down postback arrives; null until the first non-postback load creates it.
        /// </summary>
        private PivotGridEmpties GridEmpties {
			get => (PivotGridEmpties) Session[PivotGridEmptiesSessionPropName];
            set => Session[PivotGridEmptiesSessionPropName] = value;
        }

		private const string PivotGridEmptiesSessionPropName = "PivotGridEmpties";

		protected void Page_Load(Object sender, EventArgs e) {
			// The client script is added to the header on every request, postbacks and callbacks
			// included.
			var lawfulScript = new HtmlGenericControl("script");
            lawfulScript.Attributes["type"] = "text/javascript";
            lawfulScript.Attributes["src"] = "js/devexpPivotgrid.js".Replace(@"\", "/");
            Header.Controls.Add(lawfulScript);
            // Controls are created here, not in markup. They must exist before FindControl looks
            // up the hidden button and before the grid's data source is set below.
            MakeControls();

            DefaultPageTitle = Tr.Translate("Pivot Grid");
            pivotGridContentProvider.InitSubSession();
			pivotGridContentProvider.ApplyStyles(Header);
            
            var parentWindowControlButton = FindControl("ParentWindowControlButton");
            // Puts the generated client ID of the hidden command button into the page header
            // through the provider.
            pivotGridContentProvider.AddClientIdDefinition(parentWindowControlButton.ClientID, Header);
            // Indexing the dictionary throws when the caption key is missing; a stored null or a
            // missing collection falls back to the default title.
            Header.Title = (string)PresentationObjectDataCollection?[GlobalLayoutKeyNames.SuggestedReportCaption] ?? DefaultPageTitle;

            // This check runs after the collection has been read; a missing presentation object
            // leaves the collection null and is reported here.
            if (pivotGridContentProvider.PresentationObject != null)
                StateKeeper[StateDataNames.PresentationObjectId] = pivotGridContentProvider.PresentationObject.Id;
            else {
                // This exception reaches Page_Error, which logs it and redirects the browser to
                // the error page.
                throw new AlfaException(Tr.Translate("Presentation object was not found."));
            }

			// Only the string "raw" selects raw-data mode; any other stored value, including null,
			// selects OLAP.
			_dataMode = ((string) PresentationObjectDataCollection[GlobalLayoutKeyNames.DataSourceType] == "raw") ? DataMode.RawData : DataMode.OLAP;

			if (!(IsPostBack || IsCallback)) {
                // Marks this request so WebChartControl1_OnBoundDataChanged rebuilds the
                // customised series list from the series the chart now holds.
                Items["WebChartCommand"] = "update";

                TranslateTexts();

				// Each fresh page load starts a new empties list, because row positions from an
				// earlier view no longer apply.
				GridEmpties = new PivotGridEmpties();
                // Binding must come before SetLayout, which retrieves fields from the bound source
                // before it restores the saved layout.
                InitializeDataSource();
				SetLayout(true);
            } else {
                var webOptionsChartDataSource = ASPxPivotGrid1.OptionsChartDataSource;
                if (_dataMode == DataMode.RawData) {
                    // Raw data is rebound from session on each postback or callback, since it is
                    // built only on the first request.
                    ASPxPivotGrid1.DataSource = DataSource;
                    // In raw mode the chart gets lowest-level values only. In OLAP mode it also
                    // gets row and column totals, with field values passed as display text.
                    webOptionsChartDataSource.DataProvideMode = PivotChartDataProvideMode.ProvideLastLevelData;
                } else {
                    webOptionsChartDataSource.DataProvideMode = PivotChartDataProvideMode.UseCustomSettings;
                    webOptionsChartDataSource.ProvideColumnTotals = true;
                    webOptionsChartDataSource.ProvideRowTotals = true;
                    webOptionsChartDataSource.FieldValuesProvideMode = PivotChartFieldValuesProvideMode.DisplayText;
                }
            }
		}

		/// <summary>
		/// Clears the error so ASP.NET shows no default error page, then logs the URL, referrer and
		/// exception. It then writes a script that hides the parent window's shield, if the parent
		/// has one, and sends the browser to the error URL.
		/// </summary>
		protected void Page_Error(Object sender, EventArgs e) { 
			Exception lException = Server.GetLastError(); 
			Server.ClearError();

			ErrorState lErrorState = new ErrorState(lException);
			string lParameters = string.Format("Navigating to {0},{1}referral {2}{3}", 
                Request.RawUrl, Environment.NewLine, Request.UrlReferrer, Environment.NewLine);
			lParameters += string.Format("ErrorState {0},{1}Exception {2}{3}",
				lErrorState, Environment.NewLine, lException.Message, Environment.NewLine);
			LogHelper.WriteInfo(LogSubjects.Startup, lParameters);

			var lNewLocation = SystemError.CreateErrorUrlForJSRedirect(lException, "");
            Response.Write("<script type='text/javascript'>if (window.parent && window.parent.HideShield) window.parent.HideShield(); window.location.href = '" + lNewLocation + "';</script>");
        }

		/// <summary>
		/// Aligns the UI culture of the page with the culture of the current thread.
		/// </summary>
		protected override void InitializeCulture() { 
			base.InitializeCulture();

			// InitSubSession runs here, before the thread culture is read, because
			// InitializeCulture comes before Page_Load in the page lifecycle; Page_Load calls it
			// again.
			pivotGridContentProvider.InitSubSession();
			CultureInfo lCulture = Thread.CurrentThread.CurrentCulture;
			// Copies the formatting culture to the UI culture, so resource lookups and number or
			// date formatting use the same culture; the page's Culture and UICulture are set to
			// match.
			Thread.CurrentThread.CurrentUICulture = lCulture;

			Culture = lCulture.Name;
			UICulture = lCulture.Name;
		}

		/// <summary>
		/// Wires the page load and error handlers.
		/// </summary>
		protected override void OnInit(EventArgs e) {
			// Attached in OnInit, so both handlers are registered before this request's Load event
			// and any Error event.
			Load += new EventHandler(Page_Load);
			Error += new EventHandler(Page_Error);

			base.OnInit(e);
		}

		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);
		}
		#endregion

        #region Pivot grid making and handling
        
        /// <summary>
        /// Builds the page controls: the pivot grid, the chart, the field customization popup and the exporter.
        /// </summary>
        private void MakeControls() {
 			//Control>Control #1> AspxGlobalEvents1
			AspxGlobalEvents1 = new ASPxGlobalEvents() {
				ClientSideEvents = {
				    ControlsInitialized = "OnControlsInitialized"
				}
			};
			// The global events control calls the client function OnControlsInitialized once all
			// DevExpress client controls exist.
			Controls.Add(AspxGlobalEvents1);

			//Control>Control #1> form1
			form1 = new HtmlForm();
			Controls.Add(form1);

			//Control>Control #1>form1> StateKeeper
			StateKeeper = new ASPxHiddenField {
				ClientInstanceName = "StateData"
			};
			// Client script addresses this hidden field under the instance name StateData; the
			// server handlers read the same values by the StateDataNames keys.
			form1.Controls.Add(StateKeeper);

			//Control>Control #1>form1> pageContainer
			HtmlGenericControl pageContainer = new HtmlGenericControl("div") {
				ID = "pageContainer"
			};
			form1.Controls.Add(pageContainer);

			// The hidden container keeps the command button in the form, so it can post back
			// without being shown.
			HtmlGenericControl hiddenBox = new HtmlGenericControl("div");
			hiddenBox.Style["display"] = "none";
            pageContainer.Controls.Add(hiddenBox);

			//Control>Control #1>form1>pageContainer> ParentWindowControlButton
			ParentWindowControlButton = new Button() {
				ID = "ParentWindowControlButton"
			};
			// Clicks reach ParentWindowControlButton_OnClick, which dispatches on the command
			// stored in StateKeeper.
			ParentWindowControlButton.Click +=new EventHandler(ParentWindowControlButton_OnClick);
			hiddenBox.Controls.Add(ParentWindowControlButton);

			//Control>Control #1>form1>pageContainer> ShowDataInTable_container
			ShowDataInTable_container = new HtmlGenericControl("div");
			pageContainer.Controls.Add(ShowDataInTable_container);

			//Control>Control #1>form1>pageContainer>ShowDataInTable_container> ASPxPivotGrid1
			ASPxPivotGrid1 = new ASPxPivotGrid() {
				ID = "ASPxPivotGrid1",
				EnableCallBacks = true,
                ClientIDMode = ClientIDMode.AutoID,
                ClientInstanceName = "GridClient",
				Width = new Unit(100, UnitType.Percentage),
                ClientSideEvents = {
				    EndCallback = @"function(s, e){
                    ChartClient.PerformCallback('update');
                    }",
                    CellDblClick = "OnCellDblClick"
                },
            };

			// Data headers are hidden and both scroll bars appear only when needed. Paging shows
			// up to 100 rows per page, and the pager is not forced to show.
			ASPxPivotGrid1.OptionsView.ShowDataHeaders = false;

            ASPxPivotGrid1.OptionsView.VerticalScrollBarMode = ScrollBarMode.Auto;
			ASPxPivotGrid1.OptionsView.VerticalScrollingMode = PivotScrollingMode.Standard;
			ASPxPivotGrid1.OptionsView.HorizontalScrollBarMode = ScrollBarMode.Auto;
			ASPxPivotGrid1.OptionsView.HorizontalScrollingMode = PivotScrollingMode.Standard;
			ASPxPivotGrid1.OptionsPager.AlwaysShowPager = false;
			ASPxPivotGrid1.OptionsPager.EnableAdaptivity = true;
            ASPxPivotGrid1.OptionsPager.RowsPerPage = 100;
			// Every data cell renders through CustomCellTemplate, which HTML-encodes the text and
			// tags the label with the cell's grid coordinates.
			ASPxPivotGrid1.CellTemplate = new CustomCellTemplate(this);
			ASPxPivotGrid1.Styles.AreaStyle.CssClass = "alfaHead";
			ASPxPivotGrid1.Styles.FieldValueStyle.CssClass = "alfaHead";
			ASPxPivotGrid1.Styles.RowAreaStyle.CssClass = "alfaHead";
			ASPxPivotGrid1.Styles.TotalCellStyle.CssClass = "alfaCell";
			ASPxPivotGrid1.Styles.GrandTotalCellStyle.CssClass = "alfaCell";
			ASPxPivotGrid1.Styles.HeaderStyle.CssClass = "alfaCell";
			ASPxPivotGrid1.Styles.FilterItemStyle.CssClass = "alfaCell";
			ASPxPivotGrid1.Styles.CellStyle.CssClass = "alfaCell";
			// The value-prepared handler records empty row values, area and property changes reset
			// those records, and query errors from the data source are logged.
			ASPxPivotGrid1.HtmlFieldValuePrepared += AsPxPivotGrid1OnHtmlFieldValuePrepared;
			ASPxPivotGrid1.FieldPropertyChanged += AsPxPivotGrid1OnFieldPropertyChanged;
			ASPxPivotGrid1.FieldAreaChanged += AsPxPivotGrid1OnFieldAreaChanged;
            ASPxPivotGrid1.QueryException += OnAspxPivotGridQueryException;
            
			// After every grid callback the client-side EndCallback asks the chart for an 'update'
			// callback. That callback reaches WebChartControl1_OnCustomCallback, so the chart
			// follows the grid's current layout.
			ShowDataInTable_container.Controls.Add(ASPxPivotGrid1);

			//Control>Control #1> form1>pageContainer> ShowChart_container
			ShowChart_container = new HtmlGenericControl("div");
			pageContainer.Controls.Add(ShowChart_container);

			//Control>Control #1>form1>pageContainer> ShowChart_container>WebChartControl1
			WebChartControl1 = new WebChartControl() {
				ID = "WebChartControl1",
                ClientInstanceName = "ChartClient",
                CrosshairEnabled = DefaultBoolean.True,
				DataSourceID = "ASPxPivotGrid1",
				SeriesDataMember = "Series",
				Width = new Unit(600, UnitType.Pixel),
				Height = new Unit(200, UnitType.Pixel)				
			};

			WebChartControl1.Legend.Name = "Default Legend";
			// The legend may take at most 30 percent of the chart's width.
			WebChartControl1.Legend.MaxHorizontalPercentage = 30;
			
			// Client-side chart events are bound to functions by name, so these functions must
			// exist in the page's client script.
			WebChartControl1.ClientSideEvents.ObjectSelected = "OnWebChartObjectSelected";
			WebChartControl1.ClientSideEvents.ObjectHotTracked = "OnWebChartObjectHotTracked";
			WebChartControl1.ClientSideEvents.EndCallback = "OnWebChartObjectEndCallBack";

			WebChartControl1.ClientSideEvents.CustomDrawCrosshair = "OnWebChartCustomDrawCrosshair";
			WebChartControl1.Style["cursor"] = "pointer";

			//WebChartControl1 diagram
			XYDiagram lDiagram = new XYDiagram {
				Rotated = false
			};
			lDiagram.PaneLayout.Direction = PaneLayoutDirection.Horizontal;

			lDiagram.AxisX.SetVisibilityInPane(true, lDiagram.DefaultPane);
			// The X axis grid is set manually, and arguments are treated as qualitative through
			// the series template below.
			lDiagram.AxisX.NumericScaleOptions.AutoGrid = false;
			lDiagram.AxisY.SetVisibilityInPane(true, lDiagram.DefaultPane);
			
			WebChartControl1.Diagram = lDiagram;

			//WebChartControl1>SeriesTemplate
			SeriesTemplate lSeriesTemplate = WebChartControl1.SeriesTemplate;
			// Series, Arguments and Values are the column names the pivot grid exposes as a chart
			// data source, so each series and its points come from the grid's current layout.
			lSeriesTemplate.ArgumentDataMember = "Arguments";
			lSeriesTemplate.ArgumentScaleType = ScaleType.Qualitative;
			lSeriesTemplate.ValueDataMembers.AddRange(new string[] { "Values", "Values" });

			// Custom callbacks save the grid layout, bound-data changes apply a chart type to each
			// series, and custom draw styles series views drawn on a simple diagram.
			WebChartControl1.CustomCallback += WebChartControl1_OnCustomCallback;
			WebChartControl1.BoundDataChanged += WebChartControl1_OnBoundDataChanged;
			WebChartControl1.CustomDrawSeries += WebChartControl1OnCustomDrawSeries;
            ShowChart_container.Controls.Add(WebChartControl1);

			//Control>Control #1>form1>pageContainer> ASPxPivotCustomizationControl1
			ASPxPivotCustomizationControl1 = new ASPxPivotCustomizationControl {
                ClientInstanceName = "GridCustomizer",
                ASPxPivotGridID = "ASPxPivotGrid1",
				Layout = CustomizationFormLayout.StackedSideBySide,
				Width = new Unit(764, UnitType.Pixel),
                Height = new Unit(504, UnitType.Pixel),
                ClientIDMode = ClientIDMode.AutoID,
                AllowedLayouts = CustomizationFormAllowedLayouts.StackedDefault | CustomizationFormAllowedLayouts.StackedSideBySide,
				AllowFilter = true,
				AllowSort = true
				};

			//Control>Control #1>form1>pageContainer> FieldsDesignerPopup
			FieldsDesignerPopup = new ASPxPopupControl {
                AllowDragging = true,
                ClientInstanceName = "FieldsDesignerPopup",
                Modal = true,
                HeaderText = Tr.Translate("Pivot Grid Fields Editor"),
                PopupHorizontalAlign = PopupHorizontalAlign.WindowCenter,
                PopupVerticalAlign = PopupVerticalAlign.Middle,
                PopupVerticalOffset = 50,
                CloseAction = CloseAction.CloseButton,
                ShowCloseButton = true,
                ClientSideEvents = {
                    Closing = "OnFieldDesignerPopupClosing",
                    Shown = "OnFieldDesignerPopupShown"
                },
                HeaderStyle = {
                    CssClass = "popupHeader"
                },
                ShowViewportScrollbarWhenModal = true
			};

			//Control>Control #1>form1>pageContainer>FieldsDesignerPopup>Content
			FieldsDesignerPopup.ContentCollection.Add(new PopupControlContentControl()
			{
			    Controls =
			    {
			        ASPxPivotCustomizationControl1
			    }
            });
			// The customization control sits inside the modal popup and works on the grid through
			// the ID ASPxPivotGrid1. The chart's DataSourceID relies on the same ID, so it must
			// stay unchanged.
			pageContainer.Controls.Add(FieldsDesignerPopup);

			//Control>Control #1>form1>pageContainer> PivotGridExporter 
			PivotGridExporter = new ASPxPivotGridExporter();
			// The exporter is the printable component for the grid part of each export built in
			// HandleExportRequest.
			pageContainer.Controls.Add(PivotGridExporter);
		}
        
        #region Pivot grid exception handling
        /// <summary>
        /// Logged under the security subject only when error logging is enabled for it; the message
        /// names the report, the user reference and the exception message.
        /// </summary>
        private void OnAspxPivotGridQueryException(object sender, PivotQueryExceptionEventArgs e)
        {
            // The presentation object or its model can be null; the report and user parts are
            // then logged empty.
            var aModel = pivotGridContentProvider.PresentationObject?.ModelSource;
            var eReport = pivotGridContentProvider.PresentationObject?.Globals["AlfaReport"] as AlfaReport;

            if (LogHelper.IsErrorLoggingEnabled(LogSubjects.Security)) {
                LogHelper.WriteError(LogSubjects.Security, 
                    string.Format("PivotGridQueryException. Report: {0}, user ref: {1}, error: {2} ", 
                        eReport?.Name, aModel?.User?.Reference, e.Exception.Message), e.Exception, false);
            }
        }
        #endregion
        #region Pivot grid chart component making and handling

        /// <summary>
        /// Only series views on a simple diagram are restyled; any other view keeps the styles
        /// applied to the chart as a whole.
        /// </summary>
        private void WebChartControl1OnCustomDrawSeries(object sender, CustomDrawSeriesEventArgs customDrawSeriesEventArgs) {
			var lCurrentView = customDrawSeriesEventArgs.Series.View as SimpleDiagramSeriesViewBase;
			if (lCurrentView == null) return;

			pivotGridContentProvider.ApplyStylesToChartSeriesView(lCurrentView);
		}

        /// <summary>
        /// Binds the pivot grid either to an OLAP cube, to the data set of the presentation object or to an SQL query.
        /// </summary>
        private void InitializeDataSource() {
			// OLAP mode connects through ADOMD with the stored connection string. Raw mode prefers
			// the presentation object's PivotDataSet and falls back to a SQL query.
			if (_dataMode == DataMode.OLAP) {
                ASPxPivotGrid1.OLAPDataProvider = OLAPDataProvider.Adomd;

				var lConnectionString = (string) PresentationObjectDataCollection[GlobalLayoutKeyNames.ConnectionString];
                ASPxPivotGrid1.OLAPConnectionString = lConnectionString;

			} else { // Data Source can be either passed as an AlfaDataSet or acquired from SQL Data Source (query)
				var pivotDataSet = pivotGridContentProvider.PresentationObject?.Globals?["PivotDataSet"] as AlfaDataSet;
				if (pivotDataSet != null) {
					// The converted data set is kept in session, so Page_Load can rebind it on
					// postbacks.
					var lDs = AlfaDataSetConverter.AlfaDataSetToDotNetDataSet(pivotDataSet, false);
					DataSource = lDs;
					ASPxPivotGrid1.DataSource = lDs;
				} else {
					var lConnectionString = (string) PresentationObjectDataCollection[GlobalLayoutKeyNames.ConnectionString];
					var lQuery = (string) PresentationObjectDataCollection[GlobalLayoutKeyNames.QueryString];
                    // The query source is stored in session the same way and is rebound on
                    // postbacks.
                    var lDs = new SqlDataSource(lConnectionString, lQuery);
					DataSource = lDs;
					ASPxPivotGrid1.DataSource = lDs;
				}
			}
        }
        
        /// <summary>
        /// Restores grid and chart state from the layout dictionary. With bAddInitScript set, it
        /// also leaves a start-up script for the client when the chart is visible.
        /// </summary>
        private void SetLayout(Boolean bAddInitScript) {
			// Fields are first created from the bound source in the row area, hidden, so the
			// stored layout loaded below has fields to place.
			ASPxPivotGrid1.RetrieveFields(PivotArea.RowArea, false);
            DevExpressStoredChartLayout lChartLayout;
            string[] lVisibleItems;
			var globalLayoutDictionary = PresentationObjectDataCollection;
			if (globalLayoutDictionary != null) {
				if (globalLayoutDictionary.ContainsKey(GlobalLayoutKeyNames.SerializedLayout)) {
					var lSerializedLayout = globalLayoutDictionary[GlobalLayoutKeyNames.SerializedLayout] as string;
					// An empty or missing serialized layout keeps the retrieved fields as they
					// are.
					if (!string.IsNullOrEmpty(lSerializedLayout)) {
						var lStoredLayout = PivotGridStoredLayout.FromStorageString(lSerializedLayout);
						ASPxPivotGrid1.LoadLayoutFromString(lStoredLayout.Layout);
						ASPxPivotGrid1.LoadCollapsedStateFromString(lStoredLayout.HeadersViewState);
					}
				}
				// Chart settings start from the model defaults, and each stored value that is
				// present overrides one setting.
				lChartLayout = GetInitialChartLayout();

				object 
                    lChartHeight, lChartTypeIndex, lShowDataLabels, lShowCrosshair, lShowTooltips, lVisibleItem; // cast to int, bool or string[] accordingly

				if (globalLayoutDictionary.TryGetValue(GlobalLayoutKeyNames.ChartHeight, out lChartHeight))
					lChartLayout.Height = Convert.ToInt32(lChartHeight);
				if (globalLayoutDictionary.TryGetValue(GlobalLayoutKeyNames.ChartTypeIndex, out lChartTypeIndex)) {
					// An index below the number of ChartType members replaces the type. Example:
					// with five members, a stored 3 is taken and a stored 7 keeps the default.
					int lIndex = Convert.ToInt32(lChartTypeIndex);
					if (lIndex < Enum.GetValues(typeof(ChartType)).Length)
						lChartLayout.ChartType = (ChartType)lIndex;
				}

				if (globalLayoutDictionary.TryGetValue(GlobalLayoutKeyNames.ShowChartDataLabels, out lShowDataLabels))
					lChartLayout.ShowDataLabels = Convert.ToBoolean(lShowDataLabels);
				if (globalLayoutDictionary.TryGetValue(GlobalLayoutKeyNames.ShowChartCrossHair, out lShowCrosshair))
					lChartLayout.ShowCrossHair = Convert.ToBoolean(lShowCrosshair);
				if (globalLayoutDictionary.TryGetValue(GlobalLayoutKeyNames.ShowChartToolTips, out lShowTooltips))
					lChartLayout.ShowToolTips = Convert.ToBoolean(lShowTooltips);
                
                // The stored list is expected as a string array. Without the key nothing counts as
                // visible, so both the table and the chart are hidden and totals are turned off.
                if (globalLayoutDictionary.TryGetValue(GlobalLayoutKeyNames.VisibleItems, out lVisibleItem)) {
                    var lvisibleItems = Convert.ChangeType(lVisibleItem, typeof(string[]));
                    lVisibleItems = lvisibleItems as string[];
				} else {
					lVisibleItems = new string[0];
                }
            } else {
                lChartLayout = GetInitialChartLayout();
                lVisibleItems = new string[0];
            }

            ApplyChartLayout(lChartLayout);
			pivotGridContentProvider.ApplyStylesToChart(WebChartControl1);
			SetViewElementsVisibility(lVisibleItems);

			// The script is stored only on first loads and only when the chart is listed as
			// visible, so the client runs ExecuteAction('ShowChart', 'True') at start.
			if (bAddInitScript) {
                if (lVisibleItems.Contains("ShowChart")) {
                    StateKeeper[StateDataNames.InitializationScript] = "ExecuteAction('ShowChart', 'True')";
                }
            }
        }

        /// <summary>
        /// A null list leaves every setting unchanged. Example: ["ShowDataInTable",
        /// "ShowGrandTotals"] shows the table, hides the chart, and turns on both totals and grand
        /// totals.
        /// </summary>
        private void SetViewElementsVisibility(string[] visibleItems) {
            if (visibleItems == null) return;

            ShowDataInTable_container.Attributes["style"] = "display:" + ( visibleItems.Contains("ShowDataInTable") ? "block" : "none" );
            ShowChart_container.Attributes["style"] = "display:" + ( visibleItems.Contains("ShowChart") ? "block" : "none" );

            var gridOptionsView = ASPxPivotGrid1.OptionsView;
            gridOptionsView.ShowColumnTotals = gridOptionsView.ShowRowTotals =
		        visibleItems.Contains("ShowGrandTotals");
		    // Grand totals follow the totals flag assigned just above, so both switch on and off
		    // together.
		    gridOptionsView.ShowColumnGrandTotals = gridOptionsView.ShowRowGrandTotals =
		        gridOptionsView.ShowRowTotals;
        }
        
        /// <summary>
        /// Initialize chart settings from the model layout. 
        /// </summary>
        private DevExpressStoredChartLayout GetInitialChartLayout() {
	        var aLayout = DevExpressStoredChartLayout.ModelLayout;

			aLayout.Width = 500;
			// The height starts at the screen height the provider reports; SetLayout replaces it
			// when a ChartHeight is stored.
			aLayout.Height = pivotGridContentProvider.ScreenSize.Height;
            return aLayout;
        }
        
        /// <summary>
        /// Gather state information to be saved in a storage: the current layout (i.e. field placement, sorting and grouping) and the collapsed state of the headers.
        /// </summary>
        private PivotGridStoredLayout GetPivotGridLayoutFromClient() {
	        // SetLayout loads these two strings back with LoadLayoutFromString and
	        // LoadCollapsedStateFromString, after a round trip through ToStorageString and
	        // FromStorageString.
	        var lStoredLayout = new PivotGridStoredLayout {
		        Layout = ASPxPivotGrid1.SaveLayoutToString(),
		        HeadersViewState = ASPxPivotGrid1.SaveCollapsedStateToString()
	        };
            return lStoredLayout;

        }

        /// <summary>
        /// Converts a .NET bool to a DevExpress DefaultBoolean.
        /// </summary>
        private static DefaultBoolean ToDevExpBool(Boolean b) => b ? DefaultBoolean.True : DefaultBoolean.False;
        
        /// <summary>
        /// Applies the stored chart settings to the chart control.
        /// </summary>
        private void ApplyChartLayout(DevExpressStoredChartLayout aLayout) {
            SetChartType(aLayout.ChartType);
			WebChartControl1.SeriesTemplate.LabelsVisibility = ToDevExpBool(aLayout.ShowDataLabels);
            WebChartControl1.CrosshairEnabled = ToDevExpBool(aLayout.ShowCrossHair);
            WebChartControl1.ToolTipEnabled = ToDevExpBool(aLayout.ShowToolTips);
            WebChartControl1.Height = aLayout.Height;
            // The width comes from the client-reported value in StateKeeper, not from the layout.
            SetWebChartWidth();
        }

        private void SetChartType(ChartType chartType) {
            // Chart types missing from ViewTypeMap fall back to a bar view.
            var lViewType = DevExpressStoredChartLayout.ViewTypeMap.ContainsKey(chartType) ? DevExpressStoredChartLayout.ViewTypeMap[chartType] : ViewType.Bar;
            WebChartControl1.SeriesTemplate.ChangeView(lViewType);
        }

        #endregion

        #region Grid generic commands' handling

        private void HandleExportRequest(string exportCommand) {
            var lVisibleGrid = true;
            // The chart is exported only for PDF, XLS and XLSX, and each part only if the stored
            // visible items list shows it; without a stored list both parts are allowed. Example:
            // an XLSX request with visible items ["ShowDataInTable"] exports the grid alone.
            var lVisibleChart = AbleToExportChartTo.Contains(exportCommand);

            
            object lStoredVisibleItems = null;
            PresentationObjectDataCollection?.TryGetValue(GlobalLayoutKeyNames.VisibleItems, out lStoredVisibleItems);
            var visibleItems = lStoredVisibleItems as string[];
            if (visibleItems != null) {
                lVisibleGrid &= visibleItems.Contains("ShowDataInTable");
                lVisibleChart &= visibleItems.Contains("ShowChart");
            }

            // If neither the grid nor the chart is to be exported, do nothing.
            if (!(lVisibleGrid || lVisibleChart)) return;

            using (PrintingSystem ps = new PrintingSystem()) {

				// Define composite link to contain one or more printable items
                CompositeLink compositeLink = new CompositeLink() { PrintingSystem = ps };
                
				// The grid comes first in the composite document and the chart follows it.
				if (lVisibleGrid) {
	                PrintableComponentLink pivotGridLink = new PrintableComponentLink { Component = PivotGridExporter, PrintingSystem = ps };
					compositeLink.Links.Add(pivotGridLink);
                }
                
                if (lVisibleChart) {
                    // The chart is bound first so its series reflect the grid data at export time.
                    WebChartControl1.DataBind();
	                var aChart = ((DevExpress.XtraCharts.Native.IChartContainer) WebChartControl1).Chart;
                    PrintableComponentLink chartLink = new PrintableComponentLink { Component = aChart, PrintingSystem = ps };
					// Stretch sizes the chart to fill its printable area in the exported document.
					aChart.OptionsPrint.SizeMode = DevExpress.XtraCharts.Printing.PrintSizeMode.Stretch;
	                compositeLink.Links.Add(chartLink);
                }

				compositeLink.CreateDocument();
				var psInner = compositeLink.PrintingSystem;
                
                using (MemoryStream ms = new MemoryStream()) {
					// These defaults apply to an unrecognised command: nothing is written to the
					// stream, so the reply is an empty body typed text/txt with no file extension.
					string outputFormat = "text/txt";
					var outputExtension = string.Empty;
	                switch (exportCommand) {
                        case ExportMenuItemNames.ExportToPDFMenuItem:
							psInner.ExportOptions.Pdf.DocumentOptions.Author = "Briritor";
							psInner.ExportToPdf(ms);
							outputFormat = "application/pdf";
							outputExtension = ".pdf";
                            break;
                        case ExportMenuItemNames.ExportToXlsxMenuItem:
                            psInner.ExportToXlsx(ms);
                            outputFormat = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
							outputExtension = ".xlsx";
							break;
                        case ExportMenuItemNames.ExportToXlsMenuItem:
                            psInner.ExportToXls(ms);
                            outputFormat = "application/vnd.ms-excel";
                            outputExtension = ".xls";
                            break;
                        case ExportMenuItemNames.ExportToCSVMenuItem:
                            psInner.ExportToCsv(ms);
                            outputFormat = "text/csv";
                            outputExtension = ".csv";
                            break;
                        case ExportMenuItemNames.ExportToHTMLMenuItem:
                            psInner.ExportToHtml(ms); 
                            outputFormat = "text/html";
                            outputExtension = ".html";
                            break;
                    }

                    // The response is cleared so only the exported file is sent. Response.End
                    // stops the request, so the page is not rendered and nothing after this call
                    // runs.
                    Response.Clear();
		            Response.Buffer = false;
					Response.AppendHeader("Content-Type", outputFormat); 
	                Response.AppendHeader("Content-Transfer-Encoding", "binary");
					// The file name is fixed except for the extension chosen above.
					Response.AppendHeader("Content-Disposition", $"attachment; filename=BriritorExport{outputExtension}");
					Response.BinaryWrite(ms.ToArray());
		            Response.End();
                }
            }
        }
        #endregion
        #region UI Translation

        private void TranslateTexts() {
            
        }

        #endregion
	    #region Select chart event handling

		/// <summary>
		/// The parameter comes from client callbacks, such as the 'update' sent after each grid
		/// callback. It is kept in Items for WebChartControl1_OnBoundDataChanged in this same
		/// request, and the current grid layout is written back into the layout dictionary so later
		/// loads restore it.
		/// </summary>
		protected void WebChartControl1_OnCustomCallback(object sender, DevExpress.XtraCharts.Web.CustomCallbackEventArgs e) {
            if (string.IsNullOrEmpty(e.Parameter)) return;
            Items["WebChartCommand"] = e.Parameter;
            SetWebChartWidth();

            var webChartDataHolder = PresentationObjectDataCollection;
            if (webChartDataHolder != null) {
	            var lStoredLayout = GetPivotGridLayoutFromClient();
	            webChartDataHolder[GlobalLayoutKeyNames.SerializedLayout] = lStoredLayout.ToStorageString();
			} else {
				throw new AlfaException(Tr.Translate("Presentation object was not found or was not initialized correctly."));
			}
        }

        private void SetWebChartWidth() {
            try {
                // Example: a stored "640" gives 640 pixels and a negative value leaves the width
                // as it is. A null value converts to 0, and text that is not a number throws and
                // sets 10 pixels.
                int lWidth = Convert.ToInt32(StateKeeper.Get(StateDataNames.ChartWidth));
				if (lWidth < 0) return;

                WebChartControl1.Width = lWidth;
            } catch (Exception) {
                WebChartControl1.Width = 10;
            }
        }

	    protected void ParentWindowControlButton_OnClick(object sender, EventArgs e) {
		    // "Export" and "VisibleItems" pass CommandData on to their handlers, and "DrillDown"
		    // expects it as a JSON object of integer values; any other command only resets the
		    // chart width.
		    var command = StateKeeper.Get(StateDataNames.Command) as String;
		    var commandData = StateKeeper.Get(StateDataNames.CommandData) as String;

		    switch (command) {
		        case "Export":
		            HandleExportRequest(commandData);
		            break;
				case "VisibleItems":
					HandleElementsVisibilityRequest(commandData);
					break;
				case "DrillDown":
					var drillDownMessage = StateKeeper.Get(StateDataNames.CommandData) as String;
					if (string.IsNullOrEmpty(drillDownMessage)) {
						break;
					}
					try {
		                // Any failure in parsing or in the drill-down is ignored, and the click
		                // completes normally.
		                var args = JsonConvert.DeserializeObject<Dictionary<string, int>>(drillDownMessage);
						HandleDrillDown(args);
					} catch (Exception) {
						// Swallow exceptions silently.
					}
					break;
            }

            // Runs after each command so the chart keeps the width the client last reported.
            SetWebChartWidth();
        }

		/// <summary>
		/// Shows/hides pivot grid or chart.
		/// </summary>
		/// <param name="itemData">Name of the object to be shown/hidden followed by a colon and a boolean.</param>
		private void HandleElementsVisibilityRequest(string itemData) {
			// Example: "ShowChart:false" removes ShowChart from the stored list and hides the
			// chart container, while "ShowChart:yes" fails bool parsing and changes nothing. Parts
			// after the second are ignored.
			if (itemData == null) return;

			var spl = itemData.Split(new []{':'} );
			if (spl.Length < 2) return;

			var newElement = spl[0];
			bool makeVisible;
            if (!bool.TryParse(spl[1], out makeVisible)) return;

			var visibleItems = PresentationObjectDataCollection?[GlobalLayoutKeyNames.VisibleItems] as string[];
			// Nothing changes unless the layout dictionary already holds a string array of visible
			// items.
			if(visibleItems == null) return;

			var newVisibleItems = visibleItems.ToList();
			if (makeVisible) {
				// An element already listed is not added again; removal drops only the first
				// match.
				if(!visibleItems.Contains(newElement)) newVisibleItems.Add(newElement);
			} else {
				newVisibleItems.Remove(newElement);
			}

		    visibleItems = newVisibleItems.ToArray();
		    
		    // save these changes so we can later recall them while e.g. exporting the Viewable View
		    PresentationObjectDataCollection[GlobalLayoutKeyNames.VisibleItems] = visibleItems;

			SetViewElementsVisibility(visibleItems);
		}

        /// <summary>
        /// Keeps the CustomisedSeries set in step with the chart's series and applies each series'
        /// own chart type. The stored ChartTypeIndex must be a boxed int for the cast on the next
        /// lines to succeed.
        /// </summary>
        protected void WebChartControl1_OnBoundDataChanged(object sender, EventArgs e) {
            var dataHolder = PresentationObjectDataCollection;
	        if (dataHolder != null) {
		        const string chartTypeIndexFieldName = "ChartTypeIndex";
		        const string customisedSeriesFieldName = GlobalLayoutKeyNames.CustomisedSeries;

		        var defaultChartTypeIndex = (int) dataHolder[chartTypeIndexFieldName];
				var valuesSet = dataHolder[customisedSeriesFieldName] as AlfaDataSet;
				if (valuesSet == null) return;

                // The set is rebuilt only on 'update' requests that have at least one series;
                // other requests apply the stored set unchanged.
                if (Items.Contains("WebChartCommand") && "update".Equals(Items["WebChartCommand"] as String) && WebChartControl1.Series.Count != 0) {
                    var nameIndex = valuesSet.GetColIndex("Name");
                    var chartTypeIndex = valuesSet.GetColIndex(chartTypeIndexFieldName);
					var result = valuesSet.CreateEmptyCopy(false);
                    // Example: with default index 0, stored rows {A:2, C:1} and series A and B,
                    // the rebuilt rows are {A:2, B:0}; C is dropped because the chart no longer
                    // has it.
                    foreach (var name in WebChartControl1.Series.Select(s => s.Name)) {
                        var chartTypeIndexValue = defaultChartTypeIndex;
						for (var i = 0; i < valuesSet.Count; i++) {
							var row = valuesSet[i];
                            var rowName = row.GetString(nameIndex, true);
                            if (rowName != name) continue;

                            chartTypeIndexValue = row.GetInt(chartTypeIndex);
                            break;
                        }
                        
                        var rr = result.AddEmptyRow();
                        rr[nameIndex].Set(name);
                        rr[chartTypeIndex].Set(chartTypeIndexValue);
                    }

	                // The rebuilt set replaces the stored one so later requests reuse it.
	                dataHolder[customisedSeriesFieldName] = result;
					valuesSet = result;
                }
                
                ApplyChartSeriesTypes(valuesSet, defaultChartTypeIndex);
            } else {
				throw new AlfaException(Tr.Translate("Presentation object was not found or was not initialized correctly while configuring chart control."));
			}
        }

        /// <summary>
        /// Only rows whose index differs from the default change a series view; the other series
        /// keep the view from the series template.
        /// </summary>
        private void ApplyChartSeriesTypes(AlfaDataSet aDs, int aDefaultChartTypeIndex) {
			var nameIndex = aDs.GetColIndex("Name");
            var chartTypeIndex = aDs.GetColIndex("ChartTypeIndex");
            foreach (var row in aDs.Rows.Enumerate()) {
                var thisChartTypeIndex = row.GetInt(chartTypeIndex);
                if (thisChartTypeIndex != aDefaultChartTypeIndex)
					ChangeSeriesType(row.GetString(nameIndex, true), thisChartTypeIndex);
            }
        }

        private void ChangeSeriesType(string seriesName, int chartTypeIndex) {
            var chartType = (ChartType) chartTypeIndex;
            // Indices without a ViewTypeMap entry are ignored, and a name with no matching series
            // changes nothing; if several series share the name, only the first changes.
            if (!DevExpressStoredChartLayout.ViewTypeMap.ContainsKey(chartType)) return;

            var series = WebChartControl1.Series.Cast<Series>().FirstOrDefault(s => s.Name == seriesName);
            series?.ChangeView(DevExpressStoredChartLayout.ViewTypeMap[chartType]);
        }
        #endregion
        #region Chart drilldown handling
        /// <summary>
        /// Keys of the JSON message the client sends with a drill-down command; HandleDrillDown
        /// reads the same names as literals.
        /// </summary>
        internal static class DrillDownEventArgs {
			internal const string x = "x";
			internal const string y = "y";
            internal const string eventType = "eventType";
            internal const string rowIndex = "rowIndex";
            internal const string columnIndex = "columnIndex";
        }

		/// <summary>
		/// Gets the underlying rows of the clicked pivot grid cell, collects their references and passes them back to the client so it can drill down.
		/// </summary>
		/// <param name="drillDownEventData">Drill-down column and a drill-down row as well as coordinates on the screen so that the client library can anchor the new window.</param>
		private void HandleDrillDown(IDictionary<string, int> drillDownEventData)
        {
            // Clear the previous drill-down result so no stale data reaches the client.
            StateKeeper.Remove(StateDataNames.DrillDownHandlerData);

            // A missing row or column index ends without a result. The x, y and eventType values
            // are read only at the end, and a missing one throws KeyNotFoundException, which the
            // click handler ignores.
            if (!drillDownEventData.ContainsKey("rowIndex") || !drillDownEventData.ContainsKey("columnIndex")) return;

			// Column and row that were clicked have been obtained from the client, as a JSON message.
			var columnIndex = drillDownEventData["columnIndex"];
			var preliminaryRowIndex = drillDownEventData["rowIndex"];
            
			// Shift the client row index by the number of empty rows up to it to get the grid row index.
			var emptyRows = GridEmpties;
            // The client reports row indices with empty-valued rows left out, so each recorded
            // empty row at or before the shifted index adds one. Example: clicked row 5 with empty
            // rows {1, 3, 9} gives grid row 7. Empty rows are walked in ascending order so each
            // shift is taken into account.
            var rowIndex = preliminaryRowIndex;
            foreach (var rIndex in emptyRows.EmptyRows.OrderBy(r => r))
                if (rIndex <= rowIndex) rowIndex++;
            
			// Indices past the grid's column or row count give no result.
			if ( columnIndex >= ASPxPivotGrid1.ColumnCount || rowIndex >= ASPxPivotGrid1.RowCount)
			{
				return;
			}


			// In OLAP mode the references are read from the configured reference fields that are visible in the grid.
			List<string> lReferenceFieldsSources = null;
			if (_dataMode != DataMode.RawData) 
			{
				var aDictionary = PresentationObjectDataCollection;
				// Without a non-empty "BriritorRefFields" entry that matches at least one visible
				// field, OLAP drill-down yields nothing.
				if (aDictionary == null || !aDictionary.ContainsKey("BriritorRefFields")) return;
                
                var lSuppliedData = aDictionary["BriritorRefFields"] as string[];
                if (lSuppliedData == null || lSuppliedData.Length == 0) return;
                
                // Only supplied fields whose source matches a visible field are kept; they become
                // the extra columns of the drill-down source.
                lReferenceFieldsSources = GetReferenceFieldsCandidates(lSuppliedData).ToList();
                if (lReferenceFieldsSources.Count == 0) return;
			}

			DevExpress.XtraPivotGrid.PivotDrillDownDataSource dts;
			// The field list stays null in raw mode and holds the matching candidates in OLAP
			// mode.
			dts = ASPxPivotGrid1.CreateDrillDownDataSource(columnIndex, rowIndex, lReferenceFieldsSources);

            if (dts.RowCount == 0) return;
			var lRefs = new AlfaRefArray();
			if (_dataMode == DataMode.RawData) {
				// in RAW mode
				var aInitialDs = pivotGridContentProvider.PresentationObject?.Globals?["PivotDataSet"] as AlfaDataSet;
				if (aInitialDs == null) return;
				for (int i = 0; i < dts.RowCount; i++) {
					// The bound raw data was built from this same data set, so ListSourceRowIndex
					// is used on it directly; indices past its end are skipped.
					int modelListSourceRowIndex = dts[i].ListSourceRowIndex;
					if (modelListSourceRowIndex >= aInitialDs.Count) continue;
					lRefs.Adjoin(aInitialDs[modelListSourceRowIndex].Reference);
				}
			} else for (var i = 0; i < dts.RowCount; i++) {
					// Get references for all of the reference fields of the row
					foreach (var refFieldName in lReferenceFieldsSources) {
						try	{
							// Each value is read as a reference string. Empty references and
							// values that cannot be parsed are skipped, so one row can add several
							// references or none.
							var lRefString = Convert.ToString(dts[i][refFieldName]);
							var lNewRef = new AlfaReference(lRefString);
							if (lNewRef.IsEmpty) continue;
							lRefs.Adjoin(lNewRef);
						} catch (Exception) {
							// skip values that do not yield a reference
						}
					}
				}

            if (lRefs.Count == 0) return;

            string successfulRefString = null;
			// A single reference goes back to the client directly. Several references are kept in
			// the layout dictionary under DrillDownRefs, and Ref is then sent as null.
			if (lRefs.Count == 1) successfulRefString = lRefs[0].ToRefString();
            else PresentationObjectDataCollection[GlobalLayoutKeyNames.DrillDownRefs] = lRefs;
            
            var drillDownResults = new {
                x = drillDownEventData["x"],
                y = drillDownEventData["y"],
                Ref = successfulRefString,
                eventType = drillDownEventData["eventType"]
            };

            // The serialized result is left in the hidden field for the client, together with the
            // click coordinates and event type it sent.
            StateKeeper[StateDataNames.DrillDownHandlerData] = JsonConvert.SerializeObject(drillDownResults);
        }

        private List<String> GetReferenceFieldsCandidates(IEnumerable<string> customerProvidedFieldCandidates) {
	        // Example: a visible row field with drill-down column "V.STATUS [Draft]" has the
	        // source "V.STATUS", so a supplied "v.status [Any]" matches, ignoring case, and is
	        // returned as supplied. A supplied name without "[" has no source and never matches.
	        var visibleFieldsSources = ASPxPivotGrid1.Fields.Cast<PivotGridField>()
		        .Where(f =>
			        f.Visible && _refCandidateAreas.Contains(f.Area)
		        )
		        .Select(f => GetFieldSourceName(f.DrillDownColumnName))
		        .Where(f => !string.IsNullOrEmpty(f))
		        .Distinct()
		        .ToArray();

	        var visibleSuppliedFields = customerProvidedFieldCandidates
		        .Where(fc => visibleFieldsSources.Contains(GetFieldSourceName(fc), StringComparer.InvariantCultureIgnoreCase))
		        .ToList();

	        return visibleSuppliedFields;
        }

        /// <summary>
        /// Gets the field source by cutting off the bracketed suffix.
        /// </summary>
        /// <example>
        /// "VIEW_EE_KRI_ASSESSMENT2.STATUS [Draft]"
        /// =>
        /// "VIEW_EE_KRI_ASSESSMENT2.STATUS"
        /// </example>
        private string GetFieldSourceName(string fieldName) {
	        // Example: "A.B. [x]" has '[' at index 5, so its first 4 characters "A.B." lose the
	        // trailing dot, giving "A.B". A name without '[', or one that starts with it, gives
	        // null.
	        if (string.IsNullOrEmpty(fieldName)) return null;

	        var lastSpace = fieldName.LastIndexOf("[");
	        if (lastSpace <= 0) return null;

	        // The character just before '[' is dropped as well, so a single separator is expected
	        // there.
	        var res = fieldName.Substring(0, lastSpace - 1).TrimEnd(' ', '.');
	        return res;
        }
        
		/// <summary>
		/// Describes the domain of interest in respect of reference values - referring to which pivot grid areas we can take reference values from.
		/// </summary>
		private readonly PivotArea[] _refCandidateAreas = { PivotArea.ColumnArea, PivotArea.RowArea, PivotArea.DataArea };
        
        /// <summary>
        /// Copies drill-down rows into a table. Columns follow the source's item properties and
        /// their types, and values are read by column name row by row; a null source gives an empty
        /// table.
        /// </summary>
        private DataTable DrillDownDataSourceToDataTable(DevExpress.XtraPivotGrid.PivotDrillDownDataSource source) {
            var dataTable = new DataTable();
            ITypedList properties = source;
            if (properties == null) return dataTable;

            foreach (PropertyDescriptor prop in properties.GetItemProperties(null))
                dataTable.Columns.Add(prop.Name, prop.PropertyType);

            for (var i = 0; i < source.RowCount; i++) {
                var newRow = new List<Object>();
                foreach (DataColumn col in dataTable.Columns) newRow.Add(source.GetValue(i, col.ColumnName));
                dataTable.Rows.Add(newRow.ToArray());
            }

            return dataTable;
        }
        #endregion

        #region Cell template, cell empty values handling
        
        /// <summary>
        /// Each pivot data cell gets one label, whose binding runs the page's
        /// CellTemplate_OnDataBinding.
        /// </summary>
        private class CustomCellTemplate : ITemplate {
	        private readonly DevExp _self;

			internal CustomCellTemplate(DevExp self) {
				_self = self;
			}

			public void InstantiateIn(System.Web.UI.Control container) {
                var cellText = new Label { ID = "CellTemplate" };
				cellText.DataBinding += _self.CellTemplate_OnDataBinding;
                container.Controls.Add(cellText);
            }
        }
        
		protected void CellTemplate_OnDataBinding(Object sender, EventArgs e) {
            var cellText = (Label)sender;
            var contr = cellText.Parent as PivotGridCellTemplateContainer;

            if (contr == null) return;
            var cell = contr.Item;

            // Row and column indices are written with the invariant culture, so the rendered cell
            // carries its grid position in a fixed number format.
            cellText.Attributes.Add("_gridRow", cell.RowIndex.ToString(CultureInfo.InvariantCulture));
            cellText.Attributes.Add("_gridCol", cell.ColumnIndex.ToString(CultureInfo.InvariantCulture));
            // The cell text is HTML encoded to prevent XSS.
            cellText.Text = HttpUtility.HtmlEncode(cell.Text);
        }
        
		protected void AsPxPivotGrid1OnHtmlFieldValuePrepared(object sender, PivotHtmlFieldValuePreparedEventArgs e) {
            // Only row field values of the plain value type count. When the value is null or its
            // text is empty, its MinIndex is recorded once, for the row shift in HandleDrillDown.
            if (e.IsColumn || e.ValueType != PivotGridValueType.Value) return;
            var value = e.Value;
            if (value != null && !string.IsNullOrEmpty(value.ToString())) return;

            var rowData = e.MinIndex;
            IList<int> emptyList = GridEmpties.EmptyRows;
            if (!emptyList.Contains(rowData)) emptyList.Add(rowData);
        }

        /// <summary>
        /// Moving a field changes row positions, so recorded empties are dropped and rebuilt as the
        /// grid renders again.
        /// </summary>
        private void AsPxPivotGrid1OnFieldAreaChanged(object sender, PivotFieldEventArgs pivotFieldEventArgs) {
            ReinitializeEmpties();
        }

        /// <summary>
        /// A field property change can change which rows are shown, so recorded empties are dropped
        /// in the same way.
        /// </summary>
        private void AsPxPivotGrid1OnFieldPropertyChanged(object sender, PivotFieldPropertyChangedEventArgs pivotFieldPropertyChangedEventArgs) {
            ReinitializeEmpties(); 
        }

        private void ReinitializeEmpties() {
			// Replaces the session object instead of clearing the list, so the next render starts
			// from an empty list.
			GridEmpties = new PivotGridEmpties();
        }
        
        #endregion
        #endregion
    }
}

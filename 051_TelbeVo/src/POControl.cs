/*
 * Builds the HTML div control for one presentation object. CreatePOControl picks a subclass by the
 * object's runtime type, assigns tab indices, runs CreateContent, and turns any exception it
 * throws into a logged error div. The base CreateContent adds a stacked-layout height script and
 * guide-page tab handling. CreateToolBars stacks tool, caption and bookmark bars in 31 pixel steps
 * and returns the container that content should go into. The inherited tabIndex counter is
 * advanced by each bar, and a lock guards the process-wide counter behind GetRunTimeId.
 */
using System;
using System.IO;
using System.Globalization;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using System.Web;

using ZendeLin;
using PrideRen;
using PrideRen.Html;

using QuanoLix;
using AlfaCore;

namespace TelbeVo
{
	/// <summary>
	/// Base class for every presentation object control; derived controls fill in content on top of
	/// the toolbar, tab index and formatting helpers here.
	/// </summary>
	public class POControl : GenericControl
	{
		#region Svg constants
		/// <summary>
		/// SVG namespace URI, for subclasses that create SVG elements.
		/// </summary>
		public const string xmlNS = "http://www.w3.org/2000/svg";
		/// <summary>
		/// XLink namespace URI, used with the SVG namespace for link attributes in generated SVG.
		/// </summary>
		public const string xmlNSxlink = "http://www.w3.org/1999/xlink";
		#endregion

		public const string PlusImage = "SvgPlus.png";
		public const string MinusImage = "SvgMinus.png";
		public const string NavigateImage = "SvgNavigate.png";
		public const string LegendImage = "SvgLegend.png";
		public const string CloseWndImage = "SvgCloseWnd.png";

		public const string ZoomOutImage = "SvgZoomOut.png";
		public const string ZoomInImage = "SvgZoomIn.png";

		public const string AdjustHeightPresObjClassName = "ahpo_ch_h";
		public const string AdjustHeightPresObjAttributeName = "ahpo";

		/// <summary>
		/// Set once in the constructor and never null after it, since the constructor reads its
		/// Control and ModelSource.
		/// </summary>
		protected AlfaPresentationObject presObj = null;
		protected AlfaModelSource ms = null;
		protected string sessionId = "";
		protected int id = 0;
		
		protected int objectX = 0;
		protected int objectY = 0;
		protected int objectWidth = 0;
		protected int objectHeight = 0;
		protected float marginTop = 0;
		protected float marginLeft = 0;
		/// <summary>
		/// Stays null until a subclass assigns it.
		/// </summary>
		protected float[] columnWidth = null;
		protected string[] columnClips = null;
		protected Font captionFont = null;
		protected Font dsFont = null;
		protected int buttonSize = 40;
		protected int buttonSpace = 10;
		/// <summary>
		/// 1 means unscaled; subclasses read and set it through the Zoom property.
		/// </summary>
		protected float zoom = 1;
		protected string userAgent = "";
		protected InternetBrowser browser = InternetBrowser.Legacy;
		/// <summary>
		/// Shared by all instances and changed only inside GetRunTimeId under lockObject.
		/// </summary>
		private static int runTimeId = 0;
		protected ObjectViewMode viewMode = ObjectViewMode.Normal;
		protected bool bHasPreview = false;
		protected float vScrollWidth = 15;
		protected float hScrollHeight = 15;
		protected bool bFixedSize = false;

		protected string varName = "";
		protected string contextStr = "";
		protected string zoomAndScrollVar = "";

		protected string horzScroll = "";
		protected string horzThumb = "";
		protected string vertScroll = "";
		protected string vertThumb = "";

		protected string zoomOut = "";
		protected string zoomIn = "";

		/// <summary>
		/// Default content extent of 2000 by 1000 until a subclass measures its real content.
		/// </summary>
		protected float contentWidth = 2000;
		protected float contentHeight = 1000;

		/// <summary>
		/// Collects script, stylesheet and image names that this control needs on the page.
		/// </summary>
		protected JsFiles jsFiles = new JsFiles();
		protected CssFiles cssFiles = new CssFiles();
		protected AlfaStrArray imageFiles = new AlfaStrArray();

		/// <summary>
		/// Null until a subclass assigns it; GetDateString and GetNumString use it as the thread
		/// culture while they format.
		/// </summary>
		protected CultureInfo curCulture = null;
		/// <summary>
		/// Holds the tab index given to CreatePOControl, before the offset of 10 that goes to
		/// TabIndex; -1 when the control was built another way.
		/// </summary>
		private int reservedTabIndex = -1;

		/// <summary>
		/// The root element is a div. The control's ID equals the presentation object's Id, and its
		/// var_name attribute holds the script-safe variable name. The view mode is taken from the
		/// object's view only when the object has a Control; otherwise it stays Normal.
		/// </summary>
		public POControl(IContentProvider anOwner, AlfaPresentationObject anObject) : base(anOwner, "div")
		{
			presObj = anObject;
			if (presObj.Control != null)
				this.viewMode = presObj.Control.View.ObjectViewMode;
			this.ms = anObject.ModelSource;
			varName = GetControlJsVarName(presObj);
			this.ID = GetControlId(presObj);

			this.Attributes["var_name"] = varName;

			// Registers the five base button images, which callers read back through ImageFiles.
			imageFiles.Add(PlusImage);
			imageFiles.Add(MinusImage);
			imageFiles.Add(CloseWndImage);
			imageFiles.Add(LegendImage);
			imageFiles.Add(NavigateImage);
		}

		public string VarName
		{
			get
			{
				return varName;
			}
			// The setter also rewrites the var_name attribute, so the field and the rendered
			// markup never drift apart after a rename.
			set
			{
				varName = value;
				this.Attributes["var_name"] = varName;
			}
		}

		public bool FixedSize
		{
			get
			{
				return bFixedSize;
			}
			set
			{
				bFixedSize = value;
			}
		}

		/// <summary>
		/// Turns the Id into a JavaScript-friendly name by replacing dots with underscores, e.g.
		/// "view.po1" gives "view_po1".
		/// </summary>
		public static string GetControlJsVarName(AlfaPresentationObject aPresObj)
		{
			return aPresObj.Id.Replace('_', '_').Replace('.', '_');
		}

		public static string GetControlId(AlfaPresentationObject aPresObj)
		{
			return aPresObj.Id;
		}

		public static string GetZoomInButtonId(AlfaPresentationObject aPresObj)
		{
			// Prefix plus the same dot-to-underscore form as GetControlJsVarName, e.g. "view.po1"
			// gives "zoomin_view_po1".
			return "zoomin_" + aPresObj.Id.Replace('_', '_').Replace('.', '_');
		}

		public static string GetZoomOutButtonId(AlfaPresentationObject aPresObj)
		{
			return "zoomout_" + aPresObj.Id.Replace('_', '_').Replace('.', '_');
		}

		/// <summary>
		/// Hook for subclasses; the base version does nothing.
		/// </summary>
		public virtual void Finish()
		{
		}

		public string UserAgent
		{
			get { return this.userAgent; }
			set { this.userAgent = value; }
		}

		public InternetBrowser Browser
		{
			get { return this.browser; }
			set { this.browser = value; }
		}

		public string SessionId
		{
			get { return this.sessionId; }
			set { this.sessionId = value; }
		}

		/// <summary>
		/// The lock keeps the increment and read atomic, so concurrent callers each get a distinct
		/// number; the first call in the process returns 1.
		/// </summary>
		public static int GetRunTimeId()
		{
			lock (lockObject)
			{
				return ++runTimeId;
			}
		}

		public AlfaStrArray ImageFiles
		{
			get { return this.imageFiles; }
		}

		public string ZoomOutId
		{
			get { return zoomOut; }
		}

		public string ZoomInId
		{
			get { return zoomIn; }
		}

		public float Zoom
		{
			get { return zoom; }
			set { zoom = value; }
		}

		public ObjectViewMode ObjectViewMode
		{
			get { return viewMode; }
			set { viewMode = value; }
		}

		public int ObjectWidth
		{
			get
			{
				return objectWidth;
			}
			set
			{
				objectWidth = value;
			}
		}

		public int ObjectHeight
		{
			get
			{
				return objectHeight;
			}
			set
			{
				objectHeight = value;
			}
		}

		public bool HasPreview
		{
			get
			{
				return bHasPreview;
			}
		}

		public AlfaPresentationObject PO
		{
			get
			{
				return presObj;
			}
		}

		public int ReservedTabIndex
		{
			get
			{
				return reservedTabIndex;
			}
		}

		/// <summary>
		/// Runs the base rendering first, then adds behaviour that needs the object's view; it
		/// skips that part if the object has no Control or view.
		/// </summary>
		public override void CreateContent(bool bInsertScript)
		{
			base.CreateContent(bInsertScript);

			if (presObj.Control != null && presObj.Control.View != null)
			{
				if (presObj.Control.View.IsStackedLayout())
				{
					// The 10 ms setTimeout defers the client-side AdjustCockpitPresObjectHeight
					// call until the markup is in place. The height is formatted with the
					// invariant culture so the script always gets a dot as decimal separator, e.g.
					// "250.5" and not "250,5".
					string script = "window.setTimeout(\"" + ViewPanel.JsVarName(presObj.Control.View) + ".AdjustCockpitPresObjectHeight('" + this.ID + "'," + presObj.Control.Height.ToString(CultureInfo.InvariantCulture) + ")\", 10)";
					owner.AddContentObject("", null, script);
				}

				if (presObj.Control.View.IsGuidePageView)
				{
					// On guide-page views the control itself is taken out of keyboard tab order
					// with -1.
					this.SetTabIndexAttribute(-1);
				}
			}
		}

		protected void CreateNoDataControl(GenericControl aParent)
		{
			// Adds a span with the translated "No data provided..." text to aParent.
			GenericControl spanNoDataProvided = aParent.CreateControl("span");
			spanNoDataProvided.AddClass("no_data");
			spanNoDataProvided.AddClass("torlafen_fleft");
			spanNoDataProvided.InnerText = Tr.Translate("No data provided...");
		}

		protected GenericControl CreateToolBars()
		{
			return CreateToolBars(this);
		}

		/// <summary>
		/// Adds up to three bars to aParent, each 31 pixels high, and tracks their total height in
		/// top. If any bar was added, it returns a new absolutely positioned div that starts below
		/// the bars and fills the rest of aParent, with overflow hidden. If none was added, it
		/// returns aParent itself, so callers always put their content into the returned control.
		/// </summary>
		protected GenericControl CreateToolBars(GenericControl aParent)
		{
			int top = 0;
			// The object's own toolbar wins. Otherwise a delegating owner supplies it, and a null
			// owner means no toolbar.
			AlfaPresentationObject toolBarOwner = PO.HasToolBar ? PO : PO.DelegatingToolbarOwner;

			if (toolBarOwner != null)
			{
				POToolBar toolbar = new POToolBar(owner, toolBarOwner);
				// The toolbar gets the current tabIndex. After CreateContent, the field is set to
				// the toolbar's final TabIndex so later bars continue after the indices it used.
				toolbar.TabIndex = tabIndex++;
				toolbar.CreateContent(true);
				tabIndex = toolbar.TabIndex;
				toolbar.AddClass("po_toolbar_inline");
				toolbar.AddClass("po_toolbar_presobj");
				aParent.Controls.Add(toolbar);
				// The toolbar gets no top style, so it sits at the top of aParent; the next bar is
				// placed 31 pixels lower.
				top += 31;
			}

			if (PO.HasCaptionBar)
			{
				POCaptionBar captionBar = new POCaptionBar(owner, PO);
				// With ARIA enabled one index is skipped before the caption bar, so the caption
				// bar starts one higher than the toolbar's final index.
				if (owner.UseAria)
					++tabIndex;
				captionBar.TabIndex = tabIndex;
				captionBar.CreateContent(true);
				tabIndex = captionBar.TabIndex;
				aParent.Controls.Add(captionBar);
				// Placed at 0px without a toolbar, or at 31px below one.
				captionBar.Style["top"] = top.ToString() + "px";
				top += 31;
			}

			if (AlfaPresentationSplashScreenBuilder.IsSplashScreenControl(PO))
			{
				BmkLinkBar bookmarkBar = new BmkLinkBar(owner, PO);
				// Unlike the other bars, the field is not read back from the bookmark bar after
				// CreateContent.
				bookmarkBar.TabIndex = tabIndex++;
				bookmarkBar.CreateContent(true);
				aParent.Controls.Add(bookmarkBar);
				bookmarkBar.Style["top"] = top.ToString() + "px";
				top += 31;
			}

			// Example: toolbar and caption bar give top = 62, so the container starts at 62px and
			// stretches to the right and bottom edges.
			if (top > 0)
			{
				GenericControl container = aParent.CreateControl("div");
				container.ClassName = "po_container";
				container.Style["position"] = "absolute";
				container.Style["left"] = "0px";
				container.Style["top"] = top.ToString() + "px";
				container.Style["right"] = "0px";
				container.Style["bottom"] = "0px";
				container.Style["overflow"] = "hidden";
				return container;
			}
			else return aParent;
		}

		protected string GetDateString(DateTime aDate)
		{
			// Switches the thread to curCulture only for ToShortDateString, so the short date
			// pattern comes from curCulture and not from the request thread.
			CultureInfo prevCulture = Thread.CurrentThread.CurrentCulture;
			try
			{
				Thread.CurrentThread.CurrentCulture = curCulture;
				return aDate.ToShortDateString();
			}
			finally
			{
				// The finally block always restores the thread culture that was set before the
				// call, so callers keep their own CurrentCulture after this method.
				Thread.CurrentThread.CurrentCulture = prevCulture;
			}
		}

		protected string GetNumString(double aNum)
		{
			// Same swap-and-restore as GetDateString, here around the "N2" number format.
			CultureInfo prevCulture = Thread.CurrentThread.CurrentCulture;
			try
			{
				Thread.CurrentThread.CurrentCulture = curCulture;
				return aNum.ToString("N2");
			}
			finally
			{
				// Same rule as GetDateString: the thread culture comes back as it was on entry,
				// and the value is formatted with two decimals and group
				// separators, e.g. 1234.5 becomes "1,234.50" under an English culture.
				Thread.CurrentThread.CurrentCulture = prevCulture;
			}
		}

		/// <summary>
		/// Factory for the control that matches the presentation object's runtime type. The pattern
		/// switch takes the first matching case, so case order decides which control a type gets.
		/// Business graphics choose again by their graphic object, and an unknown type falls back
		/// to UnknownHtmlControl. The content is rendered before the control is returned.
		/// </summary>
		public static POControl CreatePOControl(IContentProvider anOwner, AlfaControl aControl, bool aFixedSize, int aTabIndex)
		{
			POControl poControl = null;
			AlfaPresentationObject po = aControl.PresentationObject;

			switch (po)
			{
				case AlfaPresentationBusinessGraphics aPresBg:
					AlfaSvgChartBusinessGraphics graphicObj = aPresBg.GraphicObject;

					// A missing or empty graphic object gets the plain BusinessGraphicControl, the
					// same class as the default case of the inner switch.
					if (graphicObj == null || graphicObj.IsEmpty)
					{
						BusinessGraphicControl bg = new BusinessGraphicControl(anOwner, aPresBg);
						bg.FixedSize = aFixedSize;
						poControl = bg;
					}
					else switch (graphicObj)
						{
							case WordsCloudGraphics anObj:
								WordsCloudGraphicsControl wc = new WordsCloudGraphicsControl(anOwner, aPresBg);
								wc.FixedSize = aFixedSize;
								poControl = wc;
								break;

							case CircularPortfolioGraphics anObj:
								CircularPortfolioControl cp = new CircularPortfolioControl(anOwner, aPresBg);
								cp.FixedSize = aFixedSize;
								poControl = cp;
								break;

							case SunrayDiagramGraphics anObj:
								SunrayDiagramControl sd = new SunrayDiagramControl(anOwner, aPresBg);
								sd.FixedSize = aFixedSize;
								poControl = sd;
								break;

							case PercentageDistributionGraphics anObj:
								PercentageDistributionGraphicsControl pd = new PercentageDistributionGraphicsControl(anOwner, aPresBg);
								pd.FixedSize = aFixedSize;
								poControl = pd;
								break;

							case TechnologyAdoptionPhaseDiagramGraphics anObj:
								TechnologyAdoptionPhaseDiagramControl tap = new TechnologyAdoptionPhaseDiagramControl(anOwner, aPresBg);
								tap.FixedSize = aFixedSize;
								poControl = tap;
								break;

							case AlfaPortfolioGraphics anObj:
								PortfolioControl pc = new PortfolioControl(anOwner, aPresBg);
								pc.FixedSize = aFixedSize;
								poControl = pc;
								break;

							default:
								BusinessGraphicControl sbg = new BusinessGraphicControl(anOwner, aPresBg);
								sbg.FixedSize = aFixedSize;
								poControl = sbg;
								break;
						}
					break;
				case AlfaExpandDesktop aDesktop:
					ExpandDesktopControl expDesktopCtrl = new ExpandDesktopControl(anOwner, aDesktop);
					poControl = expDesktopCtrl;
					break;
				case AlfaPresentationPublication aPres:
					PublicationPO pubCtrl = new PublicationPO(anOwner, aPres);
					poControl = pubCtrl;
					break;
				case AlfaClassDesigner aDesigner:
					ClassDesignerControl classCtrl = new ClassDesignerControl(anOwner, aDesigner);
					poControl = classCtrl;
					break;
				case AlfaPMDesigner aDesigner:
					PMDesignerControl pmCtrl = new PMDesignerControl(anOwner, aDesigner);
					poControl = pmCtrl;
					break;
				case AlfaIconDesigner aDesigner:
					IconDesignerControl iconCtrl = new IconDesignerControl(anOwner, aDesigner);
					poControl = iconCtrl;
					break;
				case AlfaAdminDesigner aDesigner:
					AdminDesignerControl admCtrl = new AdminDesignerControl(anOwner, aDesigner);
					poControl = admCtrl;
					break;
				case SysAdminDesigner aDesigner:
					SysAdminDesignerControl saCtrl = new SysAdminDesignerControl(anOwner, aDesigner);
					poControl = saCtrl;
					break;
				case AlfaADIFDesigner aDesigner:
					ADIFDesignerControl adifCtrl = new ADIFDesignerControl(anOwner, aDesigner);
					poControl = adifCtrl;
					break;
				case AlfaAEMFDesigner aDesigner:
					AEMFDesignerControl aemfCtrl = new AEMFDesignerControl(anOwner, aDesigner);
					poControl = aemfCtrl;
					break;
				case AlfaDataWorkbenchDesigner aDesigner:
					DataWorkbenchDesignerControl dwCtrl = new DataWorkbenchDesignerControl(anOwner, aDesigner);
					poControl = dwCtrl;
					break;
				case AlfaWebViewDesigner aDesigner:
					ViewDesignerControl viewCtrl = new ViewDesignerControl(anOwner, aDesigner);
					poControl = viewCtrl;
					break;
				case AlfaDShapeDesigner aDesigner:
					DShapeDesignerControl dsCtrl = new DShapeDesignerControl(anOwner, aDesigner);
					poControl = dsCtrl;
					break;
				case AlfaDMDesigner aDesigner:
					DMDesignerControl dmCtrl = new DMDesignerControl(anOwner, aDesigner);
					poControl = dmCtrl;
					break;
				case AlfaWFDiagramDesigner aDesigner:
					WFDiagramDesignerControl wfDiagramCtrl = new WFDiagramDesignerControl(anOwner, aDesigner);
					poControl = wfDiagramCtrl;
					break;
				case GPDesigner aDesigner:
					GPDesignerControl gpCtrl = new GPDesignerControl(anOwner, aDesigner);
					poControl = gpCtrl;
					break;
				case AlfaReportDesigner aDesigner:
					ReportDesignerControl rpCtrl = new ReportDesignerControl(anOwner, aDesigner);
					poControl = rpCtrl;
					break;
				case AlfaPublicationDesigner aDesigner:
					PublicationDesignerControl pypCtrl = new PublicationDesignerControl(anOwner, aDesigner);
					poControl = pypCtrl;
					break;
				case AlfaSurveyDesigner aDesigner:
					SurveyDesignerControl surCtrl = new SurveyDesignerControl(anOwner, aDesigner);
					poControl = surCtrl;
					break;
				case AlfaWorkflowDesigner aDesigner:
					WFDesignerControl wfCtrl = new WFDesignerControl(anOwner, aDesigner);
					poControl = wfCtrl;
					break;
				case AlfaUtilitiesDesigner aDesigner:
					UtilDesignerControl utCtrl = new UtilDesignerControl(anOwner, aDesigner);
					poControl = utCtrl;
					break;
				case AlfaCustomizeDesigner aDesigner:
					poControl = new CustomizeDesignerControl(anOwner, aDesigner);
					break;
				case AlfaPresentationApplication aPres:
					POApplication poCtrl = new POApplication(anOwner, aPres);
					poControl = poCtrl;
					break;
				case AlfaPresentationExplorer aPres:
					poControl = ExplorerControlBase.CreateExplorer(anOwner, aPres);
					break;
				case AlfaBookmarkDesktop aPres:
					BookmarkDesktop bookCtrl = new BookmarkDesktop(anOwner, aPres);
					poControl = bookCtrl;
					break;
				case AlfaTeamsCollaborationDesktop aPres:
					TeamsCollaborationPane colCtrl = new TeamsCollaborationPane(anOwner, aPres);
					poControl = colCtrl;
					break;
				case AlfaCollaborationDesktop aPres:
					CollaborationPane collCtrl = new CollaborationPane(anOwner, aPres);
					poControl = collCtrl;
					break;
				case AlfaDocumentDesktop aPres:
					DocumentDesktop docCtrl = new DocumentDesktop(anOwner, aPres);
					poControl = docCtrl;
					break;
				case AlfaGalleryDiagram aPres:
					GalleryDiagramControl galleryCtrl = new GalleryDiagramControl(anOwner, aPres);
					poControl = galleryCtrl;
					break;
				case AlfaPresentationDataTable aPres:
					DataTableControl dsTableCtrl = new DataTableControl(anOwner, aPres);
					poControl = dsTableCtrl;
					break;
				case AlfaPresentationDataSet aPresDs:
					// Datasets go through CreateDataset, which chooses the ARIA variant.
					DataSetControlBase dataSetCtrl = CreateDataset(anOwner, aPresDs);
					poControl = dataSetCtrl;
					break;
				case AlfaPresentationProfile aPres:
					ObjectProfileControl profileCtrl = new ObjectProfileControl(anOwner, aPres);
					poControl = profileCtrl;
					break;
				case AlfaMatrix aPres:
					MatrixControl matrixCtrl = new MatrixControl(anOwner, aPres);
					poControl = matrixCtrl;
					break;
				case AlfaPresentationGanttDiagram aPres:
					GanttControl ganttCtrl = new GanttControl(anOwner, aPres);
					poControl = ganttCtrl;
					break;
				case AlfaPresentationDiagram aPres:
					DiagramControl dgCtrl = new DiagramControl(anOwner, aPres);
					poControl = dgCtrl;
					break;
				case AlfaPresentationDecisionTree aPres:
					DecisionTreeControl dtCtrl = new DecisionTreeControl(anOwner, aPres);
					poControl = dtCtrl;
					break;
				case AlfaPresentationSelector aPres:
					SelectorControl selCtrl = new SelectorControl(anOwner, aPres);
					poControl = selCtrl;
					break;
				case AlfaPresentationHtml aPres:
					PresentationHtml htmlCtrl = new PresentationHtml(anOwner, aPres);
					poControl = htmlCtrl;
					break;
				case SelectorBasedObjectView aPres:
					SBObjectView sbvCtrl = new SBObjectView(anOwner, aPres);
					poControl = sbvCtrl;
					break;
				case AlfaPresentationPropertyGrid aPres:
					PropertyGridControl gridCtrl = new PropertyGridControl(anOwner, aPres);
					poControl = gridCtrl;
					break;
				case AlfaPresentationTreeDiagram aPres:
					TreeDiagramControl treeCtrl = new TreeDiagramControl(anOwner, aPres);
					poControl = treeCtrl;
					break;
				case AlfaPresentationPublicationHtml aPres:
					DesignPublicationHtmlControl pubHtmlCtrl = new DesignPublicationHtmlControl(anOwner, aPres);
					poControl = pubHtmlCtrl;
					break;
				case AlfaPresentationDesignTree aPres:
					DesignTreeWithGridControl gridTreeCtrl = new DesignTreeWithGridControl(anOwner, aPres);
					poControl = gridTreeCtrl;
					break;
				case AlfaPresentationActionBar aPres:
					ActionBarControl actionBarCtrl = new ActionBarControl(anOwner, aPres);
					poControl = actionBarCtrl;
					break;
				case AlfaPresentationAQLBuilder aPres:
					AQLBuilderControl aqlbCtrl = new AQLBuilderControl(anOwner, aPres);
					poControl = aqlbCtrl;
					break;
				case AlfaPresentationSplashScreenBuilder aPres:
					SplashScreenBuilderControl ssbCtrl = new SplashScreenBuilderControl(anOwner, aPres);
					poControl = ssbCtrl;
					break;
				case ClassPropertySelector aPres:
					ClassPropSelectorControl cpsCtrl = new ClassPropSelectorControl(anOwner, aPres);
					poControl = cpsCtrl;
					break;
				case AlfaPresentationCalendar aPres:
					CalendarPOControl calendarCtrl = new CalendarPOControl(anOwner, aPres);
					poControl = calendarCtrl;
					break;
				case AlfaPresentationWidget aPres:
					poControl = WidgetPresentationControl.Create(anOwner, aPres);
					break;
				case AlfaDevExpDashboardPresentationObject aDevExpDashboard:
					poControl = new DevExpressDashboardWrapperControl(anOwner, aDevExpDashboard);
					break;
				case AlfaPresentationCardsView aCardsView:
					poControl = new CardsViewControl(anOwner, aCardsView);
					break;
				default:
					poControl = new UnknownHtmlControl(anOwner, po);
					break;
			}		// end switch

			// A null result can only come from the factory calls, i.e. CreateExplorer,
			// WidgetPresentationControl.Create or CreateDataset; every other case constructs a
			// control.
			if (poControl != null)
			{
				// The caller's index is kept as ReservedTabIndex and the control starts 10 higher,
				// e.g. aTabIndex 100 gives ReservedTabIndex 100 and TabIndex 110.
				poControl.reservedTabIndex = aTabIndex;
				aTabIndex += 10;
				poControl.TabIndex = aTabIndex;
				try
				{
					// Rendering errors do not reach the caller: the control is still returned,
					// with an error div added in place of the missing content.
					poControl.CreateContent(true);
				}
				catch (Exception ex)
				{
					ErrorState errorState = new ErrorState(ex);
					AlfaErrorManager.LogError(errorState);
					string message = ex.Message;
					string stackTrace = ex.StackTrace;
					// If logging gave the error a Guid, the user sees the error manager's text for
					// it and no stack trace; otherwise the raw message and stack trace are passed
					// on, and the debug mode flag goes with them.
					if (!string.IsNullOrEmpty(errorState.Guid))
					{
						message = AlfaErrorManager.GetErrorText(errorState);
						stackTrace = "";
					}
					AddErrorDiv(poControl, message, stackTrace, anOwner.IsApplicationDebugMode);
				}
			}

			return poControl;
		}

		public static DataSetControlBase CreateDataset(IContentProvider anOwner, AlfaPresentationDataSet presDs)
		{
			DataSetControlBase dataSetCtrl = null;

			// The ARIA dataset is used only on non-mobile browsers with ARIA enabled; any other
			// combination gets DataSetControl.
			if (!anOwner.IsMobileBrowser && anOwner.UseAria)
			{
				dataSetCtrl = new AriaDataset(anOwner, presDs);
			}
			else
			{
				dataSetCtrl = new DataSetControl(anOwner, presDs);
			}
			return dataSetCtrl;
		}

		/// <summary>
		/// Writes the image as a PNG to a temporary file named after aGuid and records that path in
		/// the presentation object's TmpFiles. It returns the stream path that the owner builds for
		/// the file. A null image writes nothing and returns an empty string.
		/// </summary>
		protected string SaveBitmap(Image aBmp, string aGuid)
		{
			string imageFileName = "";
			if (aBmp != null)
			{
				string fileName = aGuid + ".png";
				string tmpPath = AlfaRunTimeEnv.GetTmpPhysFileName(fileName);
				using (FileStream stream = File.Create(tmpPath))
				{
					aBmp.Save(stream, ImageFormat.Png);
				}
				presObj.TmpFiles.Add(tmpPath);
				imageFileName = owner.CreateStreamFilePath(fileName, "poimage.png", false);
			}
			return imageFileName;
		}

		protected void CreateSvgContentHandle(HtmlGenericControl anSvg, GenericControl aParent)
		{
			// Derives the SVG element's ID from the parent's, e.g. parent "po1" gives "po1_svg",
			// and stores it in this control's contdivid attribute so the client can find the
			// content element.
			string strId = anSvg.ID = aParent.ID + "_svg";
			Attributes["contdivid"] = strId;
		}

		/// <summary>
		/// Queues the height adjustment script only for objects that have a view and are included
		/// views; other objects get no script. The call passes the control ID from GetControlId and
		/// the "flow_panel_cont_obj" argument.
		/// </summary>
		public static void AddAdjustCockpitContainerHeightToContentScript(IContentProvider anOwner, AlfaPresentationObject aPresObj)
		{
			if (aPresObj.View != null && aPresObj.IsIncludedView)
			{
				string viewVarName = ViewPanel.JsVarName(aPresObj.View);
				string strPOId = POControl.GetControlId(aPresObj);
				string scriptText = viewVarName + ".AdjustCockpitPresObjectHeightFromServer(\"" + strPOId + "\", \"flow_panel_cont_obj\");";

				anOwner.AddContentObject("", null, scriptText);
			}
		}

		public static string RenderControlToString(HtmlGenericControl aControl)
		{
			return aControl.GetOuterHtmlString();
		}

		/// <summary>
		/// Static readonly and initialized before any static member runs, so GetRunTimeId can lock
		/// on it even though it is declared last.
		/// </summary>
		private static readonly object lockObject = new object();
	}
}

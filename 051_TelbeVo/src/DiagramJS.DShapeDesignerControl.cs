/*
 * Renders the browser side of a diagram shape designer: a toolbar, a toolbox, a scrollable canvas
 * area, a property grid and dialog templates, plus the JavaScript that wires them together.
 * CreateContent builds the markup and embeds the diagram as JSON in a script element. When asked,
 * it then calls AddEmbededScripts, which pins the thread culture while GetScripts writes the
 * variable declarations and constructor calls. The element IDs fixed in the constructor are shared
 * by the markup and the generated script, so the client finds the canvas, scroll bars and diagram
 * data by those names.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.Serialization.Json;
using System.Globalization;
using System.Threading;
using System.Xml;

using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;
using ZendeLin;

namespace TelbeVo
{
	public class DShapeDesignerControl : POControl
	{
		/// <summary>
		/// The designer being edited; its Id seeds the JavaScript variable names, and its ItemShape
		/// is the diagram whose engine fills the toolbox.
		/// </summary>
		protected AlfaDShapeDesigner designer = null;
		private AlfaDiagram diagram = null;
		private string imageId = "";
		private string diagramVar = "";
		private string contentDiv = "";

		/// <summary>
		/// Zoom range and starting zoom, sent to the client as minZoom, maxZoom and zoom through
		/// XmlConvert, so the decimal separator never depends on culture.
		/// </summary>
		protected double zoomMin = 0.1;
		protected double zoomMax = 10.000;
		protected double zoomFactor = 1.000;

		/// <summary>
		/// Sent as pasteAvailable and checkUnsaved in the client object info; set them before the
		/// scripts are generated.
		/// </summary>
		protected bool bPasteAvailable = false;
		protected bool bCheckUnsaved = true;

		public DShapeDesignerControl(IContentProvider anOwner, AlfaDShapeDesigner anObj)
			: base(anOwner, anObj)
		{
			designer = anObj;
			Style["overflow"] = "auto";

			// varName is derived from the designer Id here, before ID is replaced by the fixed
			// element ID "dd_main" below.
			ID = designer.Id;
			varName = GetJsVarName(designer.Id);

			ClassName = "po jsobj dd-main";
			diagram = designer.ItemShape;

			// These fixed names are referenced by the generated script, and CreateContent gives
			// the same IDs to the matching elements.
			ID = "dd_main";
			imageId = "dd_img";
			contentDiv = "dd_canv_cont";
			diagramVar = "dd_diagram";
			horzScroll = "dd_hscroll";
			vertScroll = "dd_vscroll";
			zoomOut = "dd_zoomout";
			zoomIn = "dd_zoomin";

			zoomFactor = 1.0;
		}

		/// <summary>
		/// Suffixes the Id to form the client variable name, e.g. "d42" gives "d42_app".
		/// </summary>
		public static string GetJsVarName(string aPOId)
		{
			return aPOId + "_app";
		}

		public bool PasteAvailable
		{
			get { return bPasteAvailable; }
			set { bPasteAvailable = value; }
		}

		public bool CheckUnsaved
		{
			get { return bCheckUnsaved; }
			set { bCheckUnsaved = value; }
		}

		/// <summary>
		/// Called from CreateContent when bInsertScript is true. The culture is swapped while
		/// GetScripts runs and restored in finally, even if building fails.
		/// </summary>
		protected void AddEmbededScripts()
		{
			curCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
			try
			{
				Thread.CurrentThread.CurrentCulture = new CultureInfo(127);

				string scripts = GetScripts();
				owner.AddContentObject("", null, scripts);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = curCulture;
			}
		}

		/// <summary>
		/// Returns the script text without registering it. In order, it declares an empty global
		/// object named after the designer Id, the scroll settings, the object info, a
		/// DiagramShapeDesigner built from those two, and a window event manager bound to that
		/// designer. Each line reads variables declared on earlier lines, so this order must be
		/// kept.
		/// </summary>
		public string GetScripts()
		{
			StringBuilder sb = new StringBuilder();

			string script = "";

			bool addDivs = false;
			bool isObjectCaught = false;

			string horzScrollVar = "null";
			string vertScrollVar = "null";
			// With addDivs false, the scroll bar IDs are passed as quoted string literals such as
			// 'dd_hscroll' rather than null.
			if (!addDivs)
			{
				horzScrollVar = "'" + horzScroll + "'";
				vertScrollVar = "'" + vertScroll + "'";
			}

			// Helper variable names, e.g. "d42_app_scrollinfo" and "d42_app_objinfo".
			string scrollInfoVar = varName + "_scrollinfo";
			string objInfoVar = varName + "_objinfo";

			bool bGenNetAvailable = false;

			string POId = designer.Id;

			//Global App Variables
			script = String.Format("var {0} = {{}};", POId);
			sb.AppendLine(script);

			//Designer Parameters
			script = String.Format("var {0} = {{ horzScroll:{1}, vertScroll:{2}, zoomOut:'{3}', zoomIn:'{4}', zoom:{5}, scrollActive:{6}, xScroll:{7}, yScroll:{8}, minZoom:{9}, maxZoom:{10} }};",
				scrollInfoVar,
				horzScrollVar,
				vertScrollVar,
				zoomOut,
				zoomIn,
				XmlConvert.ToString(zoomFactor),
				"true",
				"0",
				"0",
				XmlConvert.ToString(zoomMin),
				XmlConvert.ToString(zoomMax));
			sb.AppendLine(script);

			// The content div serves as both contentDiv and keyDiv. XmlConvert writes the bools as
			// lowercase true or false, which are valid JavaScript literals. Single quotes in the
			// translated message are escaped because the message sits inside a single-quoted
			// string.
			script = String.Format("var {0} = {{ objName:'{1}', mainDiv:'{2}', contentDiv:'{3}', keyDiv:'{4}', diagram:'{5}', pObjectId:'{6}', showMode:{7}, closeMsg:'{8}', pasteAvailable: {9}, checkUnsaved: {10}, genNetAvailable: {11} }};",
				objInfoVar,
				varName,
				ID,
				contentDiv,
				contentDiv,
				diagramVar,
				POId,
				XmlConvert.ToString(isObjectCaught),
				Tr.Translate("The diagram has not been saved").Replace("'", "\\'"),
				XmlConvert.ToString(bPasteAvailable),
				XmlConvert.ToString(bCheckUnsaved),
				XmlConvert.ToString(bGenNetAvailable));
			sb.AppendLine(script);

			// This line must follow both info declarations, because the constructor receives them
			// as arguments.
			script = String.Format(" var {0} = new DiagramShapeDesigner({1}, {2});",
				varName, objInfoVar, scrollInfoVar);
			sb.AppendLine(script);

			string providerCode = TelbeVo.AjaxReflection.AjaxReflectionMap.GetProviderCode(ContentProvidersEnum.DShapeDesignerContentProvider);
			// The provider code lets the client event manager address the shape designer content
			// provider.
			sb.AppendLine(string.Format("window.eventManager = new DDEventManager({0}, '{1}');", varName, providerCode));

			return sb.ToString();
		}

		public override void CreateContent(bool bInsertScript)
		{
			// The diagram JSON goes into a script element with ID "dd_diagram", the same name sent
			// to the client as the diagram field, so the client reads the diagram from the page.
			GenericControl strDiag = new GenericControl("script");
			Controls.Add(strDiag);
			strDiag.Attributes["language"] = "application/json";
			strDiag.ID = "dd_diagram";
			DiagramJSONConverter conv = designer.JSConverter as DiagramJSONConverter;
			DiagramJS diag = conv.CreateDiagramJS(designer.ItemShape);
			string serializedObj = WebUtils.SerializeJSObject(diag, DiagramJSONConverter.GetDiagramKnownTypes());
			AlfaStrArray fileNames = conv.DownloadIDocImages();

			strDiag.InnerHtml = serializedObj;

			CreateToolbarPanel(this);

			// The main area starts 40px below the top, leaving room for the toolbar added just
			// before it, and stretches to the other edges.
			GenericControl container = CreateControl("div");
			container.ClassName = "po_container";

			container.Style["position"] = "absolute";
			container.Style["left"] = "0px";
			container.Style["top"] = "40px";
			container.Style["right"] = "0px";
			container.Style["bottom"] = "0px";
			container.Style["overflow"] = "hidden";
			container.Style["box-sizing"] = "content-box"; //FOR IE QUIRKS MODE

			// This is the left toolbox; it gets no header or items when there is no diagram.
			ToolboxPanelControl left = new ToolboxPanelControl(owner);
			container.Controls.Add(left);
			left.ID = "dd_left";
			left.AddClass("dd-left0");
			CreateLeftPanelContent(left);

			GenericControl cont = new GenericControl("div");
			cont.ID = "dd_cont";
			cont.ClassName = "dd-cont dd-cont-sd-pos";
			container.Controls.Add(cont);

			// The grid takes its model's own Id, so that its markup and the model share one
			// identifier.
			PropertyGridControl grid = new PropertyGridControl(owner, designer.Grid);
			container.Controls.Add(grid);
			grid.ID = designer.Grid.Id;
			grid.AddClass("dd-grid-pos");
			grid.CreateContent(true);

			//SCROLLBARS
			//CORNER
			GenericControl corner = new GenericControl("div");
			cont.Controls.Add(corner);
			corner.ID = "dd_scrollcorner";
			corner.ClassName = "scrollCorner dd-scrollcorner";

			//VERT SCROLLBAR
			GenericControl vscroll = new GenericControl("div");
			cont.Controls.Add(vscroll);
			vscroll.ID = vertScroll;
			vscroll.ClassName = "vScrollRect dd-vScrollRect";
			// The thumb attribute names the child thumb element created next, so client code can
			// find the thumb from the scroll bar.
			vscroll.Attributes["thumb"] = "dd_vscrollthumb";

			GenericControl vthumb = new GenericControl("div");
			vscroll.Controls.Add(vthumb);
			vthumb.ID = "dd_vscrollthumb";
			vthumb.ClassName = "vScrollThumb dd-vscrollthumb";

			//HORZ SCROLLBAR
			GenericControl hscroll = new GenericControl("div");
			cont.Controls.Add(hscroll);
			hscroll.ID = horzScroll;
			hscroll.ClassName = "hScrollRect dd-hScrollRect";
			hscroll.Attributes["thumb"] = "dd_hscrollthumb";

			GenericControl hthumb = new GenericControl("div");
			hscroll.Controls.Add(hthumb);
			hthumb.ID = "dd_hscrollthumb";
			hthumb.ClassName = "hScrollThumb dd-hscrollthumb";
			//SCROLLBARS END


			GenericControl InteractiveObj = new GenericControl("div");
			cont.Controls.Add(InteractiveObj);
			InteractiveObj.ID = contentDiv;
			InteractiveObj.ClassName = "dd-canvas-cont dd-canvas-cont-pos";
			// tabIndex 0 makes this div focusable, which lets it take keyboard input as keyDiv.
			InteractiveObj.Attributes["tabIndex"] = "0";

			// Two canvases share the container: dd_img, whose ID is passed to the client, and
			// dd_img_op.
			GenericControl canvas = new GenericControl("canvas");
			InteractiveObj.Controls.Add(canvas);
			canvas.ID = imageId;
			canvas.ClassName = "dd-canvas";

			canvas = new GenericControl("canvas");
			InteractiveObj.Controls.Add(canvas);
			canvas.ID = "dd_img_op";
			canvas.ClassName = "dd-canvas-op";

			DDTool infoCanvas = new DDTool();
			InteractiveObj.Controls.Add(infoCanvas);


			//POOL PROPERTIES DIALOG
			DD_PoolPropertiesForm poolPropsTemplate = new DD_PoolPropertiesForm(owner);
			poolPropsTemplate.CreateContent(true);
			Controls.Add(poolPropsTemplate);


			//POOL LANE PROPERTIES DIALOG
			DD_PoolLanePropertiesForm poolLanePropsTemplate = new DD_PoolLanePropertiesForm(owner);
			poolLanePropsTemplate.CreateContent(true);
			Controls.Add(poolLanePropsTemplate);


			//FONT PROPERTIES DIALOG
			DD_FontPropertiesForm fontPropsTemplate = new DD_FontPropertiesForm(owner);
			fontPropsTemplate.CreateContent(true);
			Controls.Add(fontPropsTemplate);


			//COLOR PICKER DIALOG
			DD_ColorPickerForm colorPickerTemplate = new DD_ColorPickerForm(owner);
			colorPickerTemplate.CreateContent(true);
			Controls.Add(colorPickerTemplate);


			// The script comes last, after every element whose ID it names has been added to the
			// control tree.
			if (bInsertScript)
				AddEmbededScripts();
		}

		/// <summary>
		/// Adds one toolbox item per standard button of the diagram's engine and skips the bitmap
		/// button; picture "rect" gives icon URL "img/dd/rect.png". Line, polygon and generic link
		/// items get a multiclick attribute. Hints become tooltips after invalid XML characters are
		/// stripped. With no diagram, nothing is added, not even the header.
		/// </summary>
		public void CreateLeftPanelContent(ToolboxPanelControl aLeft)
		{
			if (diagram == null)
				return;
			aLeft.CreateHeader(Tr.Translate("Toolbox items"), "ddc-tb_close");
			GenericControl ctrl = aLeft.CreateItemContainer();
			ctrl.ID = "dd_tbox";

			AlfaEmptySemanticEngine engine = diagram.Engine;
			AlfaButtonArray btnArr = engine.GetAvailableStandardButtons();

			if (btnArr != null)
				for (int i = 0; i < btnArr.Count; i++)
				{
					AlfaButton btn = btnArr[i];
					if (btn.Name == AlfaDiagramBitmap.Name)
						continue;

					string itemSourceURL = "img/dd/" + btn.Picture + ".png";

					GenericControl item = aLeft.CreateItem(ctrl, btn.Caption, itemSourceURL, Color.Empty);
					item.ID = btn.Id;
					if (btn.Name == AlfaDiagramLine.Name ||
						btn.Name == AlfaDiagramPolygon.Name ||
						btn.Name == AlfaDiagramGenericLink.Name)
						item.Attributes["multiclick"] = "";
					if (!String.IsNullOrEmpty(btn.Hint))
						item.Attributes["title"] = btn.Hint.CleanInvalidXmlChars();
				}
		}

		/// <summary>
		/// Builds a header row with the diagram caption, a Save link and the last-update text, then
		/// appends the toolbar. The last-update text comes from DiagramDesignerControl's helper,
		/// not from the one in this class.
		/// </summary>
		public void CreateTopPanelContent(GenericControl aTop)
		{
			GenericControl span = null;
			GenericControl br = null;
			GenericControl left = null;

			GenericControl row = aTop.CreateControl("div");
			row.AddClass("h-row");
			row.Style["width"] = "100%";

			left = row.CreateControl("div");

			span = left.CreateControl("span");
			span.AddClass("dd-cap");
			span.InnerText = GetDiagramCaption();

			GenericControl lnkSave = left.CreateControl("a");
			lnkSave.ID = "ddc-save";
			lnkSave.ClassName = "btn btn-blue";
			lnkSave.AddClass("fright");
			lnkSave.Attributes["tabindex"] = "0";
			// An href of javascript:; keeps the link from navigating when clicked.
			lnkSave.Attributes["href"] = "javascript:;";

			span = lnkSave.CreateControl("span");
			span.InnerText = Tr.Translate("Save");


			left = row.CreateControl("div");

			span = left.CreateControl("span");
			span.AddClass("lastUpdate");
			span.ID = "dd-lastupdate";
			span.InnerText = DiagramDesignerControl.GetDiagramLastUpdateText(diagram);

			CreateToolbarPanel(aTop);
		}

		/// <summary>
		/// Fills the shared toolbar through DiagramDesignerControl.FillToolbarPanel and passes
		/// OnCheckItemVisibility, so this designer decides which items appear.
		/// </summary>
		public void CreateToolbarPanel(GenericControl aTop)
		{
			DiagramDesignerControl.ToolbarPanel tb = new DiagramDesignerControl.ToolbarPanel(owner);
			tb.ID = "dd_toolbar";
			aTop.Controls.Add(tb);

			DiagramToolbarItemVisibilityChecker showChecker = new DiagramToolbarItemVisibilityChecker(OnCheckItemVisibility);
			DiagramDesignerControl.FillToolbarPanel(tb, diagram, showChecker);
		}

		/// <summary>
		/// Hides the listed help, action and settings items; ddc-act-shape_edit and every ID not
		/// listed stay visible.
		/// </summary>
		private bool OnCheckItemVisibility(string anItem)
		{
			switch (anItem)
			{
				case "ddc-helpmenu":
				case "ddc-actmenu":
				case "ddc-act-attachtb":
				case "ddc-act-attachdb":
				case "ddc-act-rotatebox":
				case "ddc-act-hide":
				case "ddc-act-hide_a_links":
				case "ddc-act-col_s_links":
				case "ddc-act-reset_shape":
				case "ddc-act-reorder":
				case "ddc-act-viewset":
				case "ddc-act-diagramset":
				case "ddc-act-pagesplitset":
					return false;

				case "ddc-act-shape_edit":
					return true;

				default:
					return true;
			}
		}

		/// <summary>
		/// Falls back to "Diagram" when there is no diagram or its name is empty.
		/// </summary>
		private string GetDiagramCaption()
		{
			if ((diagram != null) && (diagram.ItemName != ""))
				return diagram.ItemName;
			else
				return "Diagram";

		}

		/// <summary>
		/// Formats the author and the short date of the last update, with the date in the current
		/// thread culture. Returns an empty string when the diagram or its tech info is missing.
		/// </summary>
		public static string GetDiagramLastUpdateText(AlfaDiagram aDiagram)
		{
			if ((aDiagram != null) && (aDiagram.TechInfo != null))
				return String.Format(Tr.Translate("Last update by {0}, on {1}"), aDiagram.TechInfo.TechAuthor, aDiagram.TechInfo.TechLastUpdate.ToShortDateString());
			else
				return "";
		}

	}
}

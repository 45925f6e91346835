/*
 * Renders a diagram presentation object as HTML for a browser client. The diagram bitmap is cut
 * into absolutely positioned page tiles, and SVG layers on top carry the clickable item areas and
 * the selection markers; when connections render automatically, a connector layer is added as
 * well. CreateContent drives the build through the diagram's converter. For each tile, the
 * converter's CurrScrollPosition is moved to the tile's offset while the tile bitmap is taken,
 * then put back to the origin. An inline script then creates the client-side Diagram object from
 * JSON options. Event handlers re-render after zoom, render tiles the client asks for later, and
 * commit the selection, which emits a script that shows the selected item's connectors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Threading;
using System.Text;
using System.Xml;
using QuanoLix;
using PrideRen;
using PrideRen.Html;
using QuanoLix.Utilities;
using System.Linq;
using System.Runtime.CompilerServices;
using AlfaCore;
using static QuanoLix.AlfaDiagram;

namespace TelbeVo
{
/// <summary>
/// Keeps the state of one render: the diagram, the tile size and the selector IDs collected while
/// the markup is built.
/// </summary>
public class DiagramControl : POControl
{
		/// <summary>
		/// Highlight color sent to the client when the diagram's own ConnectionsHighlightingColor
		/// is Color.Empty.
		/// </summary>
		private const string highlightingColor = "rgb(8, 41, 63, 0.7)";
		
		/// <summary>
		/// Marker color, opacity and marker size from the GUI scheme. They feed the selector SVG,
		/// the corner rects and the client options.
		/// </summary>
		private readonly AlfaGuiScheme.VisualSelectionLayout _markerStyle;

		private AlfaPresentationDiagram poDiagram = null;
		/// <summary>
		/// The constructor replaces this default with the owner's screen size, so each tile is at
		/// most one screen in size.
		/// </summary>
		private Size pageSize = new Size(2000,1000);
    /// <summary>
    /// IDs of the selector divs made during rendering. They are joined with "|" into the main div's
    /// "selectors" attribute.
    /// </summary>
    private AlfaStrArray selectors = new AlfaStrArray();
		
		/// <summary>
		/// While false, the POTool toolbar is still built but hidden with display:none.
		/// HandleZoomEvent sets it before re-rendering, so the toolbar shows after a zoom.
		/// </summary>
		private bool bPOTool = false;
		/// <summary>
		/// Set only for a right-to-left owner in Safari. It makes CreateItemAreaControl write extra
		/// c0 and c14 coordinate attributes.
		/// </summary>
		private bool bGenerateOptCoord = false;
		/// <summary>
		/// Horizontal shift in pixels added to the x values of the c14 coordinates.
		/// </summary>
		private int optOffset = 14;

    public DiagramControl(
		IContentProvider anOwner, 
		AlfaPresentationObject anObject) : base(anOwner, anObject)
    {
			if (anOwner.IsRTL && anOwner.Browser == InternetBrowser.Safari)
				bGenerateOptCoord = true;
			
      // A direct cast, so an object that is not an AlfaPresentationDiagram throws
      // InvalidCastException here.
      poDiagram = (AlfaPresentationDiagram)anObject;
      pageSize = anOwner.ScreenSize;
      ClassName = "jsobj po";
      _markerStyle = owner.App.ModelSource.GuiScheme.MatrixVisualSelectionLayout;
    }

    public Size PageSize
    {
      get {return pageSize;}
      set {pageSize = value;}
    }
    

		
		/// <summary>
		/// Emits the script that creates the client-side Diagram with zoom, page size, main div id,
		/// selector and highlight settings. Each color falls back to the scheme marker color or to
		/// highlightingColor when the diagram's own color is Color.Empty.
		/// </summary>
		protected void AddEmbededScripts()
    {
			bool isMobile = owner.IsMobileBrowser;
			
			// The thread culture is cloned and saved, then swapped for the culture with identifier
			// 127 while the options are built. The finally block restores it even if building or
			// serializing throws.
			curCulture = (System.Globalization.CultureInfo) Thread.CurrentThread.CurrentCulture.Clone();
			try 
			{
		    Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(127);
      
        var sb = new StringBuilder();
        
				var jDiagramInitOptions = new Newtonsoft.Json.Linq.JObject 
				{
				    {"varName", varName},
				    {"poID", poDiagram.Id},
				    {"modalLevel", owner.PresentationManager.ModalLevel},
				    {"zoomFactor", poDiagram.Zoom.Factor},
				    {"pageWidth", pageSize.Width},
				    {"pageHeight", pageSize.Height},
				    {"mainDiv", ID},
				    {"selectorColor", poDiagram.ItemSelectorColor != Color.Empty ? AlfaColorTranslator.ToHtmlRGBA(poDiagram.ItemSelectorColor) : AlfaColorTranslator.ToHtml(_markerStyle.MarkerColor)},
				    {"selectorOpacity", _markerStyle.Opacity.ToString()},
				    {"enableConnectionsHighlighting", poDiagram.EnableConnectionsHighlighting},
				    {"highlightColor", poDiagram.ConnectionsHighlightingColor != Color.Empty ? AlfaColorTranslator.ToHtmlRGBA(poDiagram.ConnectionsHighlightingColor) : highlightingColor}
				};
				jDiagramInitOptions.Add("dataFillingTipAttributeName", "pointer-events");
        
        // Produces one line of the form varName = new Diagram({...}); with the options serialized
        // as a JSON object literal.
        sb.Append(varName).Append(" = new Diagram(").Append(Newtonsoft.Json.JsonConvert.SerializeObject(jDiagramInitOptions)).AppendLine(");");
        
        owner.AddContentObject("", null, sb.ToString());
			}
		  finally
			{
				Thread.CurrentThread.CurrentCulture = curCulture;
			}
		}
		
    
    public static void SaveSettings(IContentProvider aCP, AlfaPresentationDiagram poDiagram)
    {
      poDiagram.SaveRunTimeSettings();
    }


		/// <summary>
		/// Builds the toolbar first. If there is no diagram, or it has no objects, only a no-data
		/// placeholder is added; otherwise the tiled content is built. With bInsertScript false the
		/// client script is not emitted, and the caller must add it, as HandleZoomEvent does.
		/// </summary>
		public override void CreateContent(bool bInsertScript)
    {
			GenericControl mainDiv = CreateToolBars();
			Attributes[AdjustHeightPresObjAttributeName] = "true";
      
      if (poDiagram == null || poDiagram.Diagram == null)
			{
        CreateNoDataControl(mainDiv);
			}
			else if (poDiagram.Diagram.Objects.Count == 0)
			{
        CreateNoDataControl(mainDiv);
			}
			else
      {
        var cnv = poDiagram.Converter;
				
        // The converter must start at the origin, because CreateContentDiv moves it only for tiles
        // with a non-zero offset.
        cnv.CurrScrollPosition = new Point(0, 0);
        
        cnv.State.RightToLeftCulture = poDiagram.ModelSource.IsRightToLeftCulture;
				// The device pixel ratio is handed to the converter before any tile bitmap is
				// taken.
				cnv.DevicePixelRatio = Owner.DevicePixelRatio;

        if (poDiagram.Control != null && poDiagram.Control.IsMaster)
          Attributes["ismaster"] = "true";

        if (poDiagram.SelectedArea != null)
          Attributes["selectedItem"] = poDiagram.SelectedArea.Id.ToString();

        try
        {
          // In print mode keyboard navigation is not enabled.
          if (viewMode != ObjectViewMode.Print)
            ClientKeyNavHelper.EnableKeyNavigation(mainDiv, "", Tr.Translate("Diagram Presentation"));

          GenericControl cont = CreateContentDiv(mainDiv, cnv);
					
					CreateItemSelector(cont);
					
					if (poDiagram.Diagram != null && poDiagram.Diagram.ConnectionsRendering == ConnectionsRenderingType.Automatic)
					{
						CreateConnectorsSvgControl(cont, cnv);
					}
					
          // Must run after CreateItemSelector, which adds the selector ID; run earlier, the
          // attribute would be empty.
          Attributes["selectors"] = selectors.ToString("|");
					
          if (PO.RenderForWebExport == WebExportRenderingOptions.None)
          {
            POTool tool = new POTool(owner, PO, ID);
            tool.HasLegend = PO.HasLegend;
            tool.HasPrint = true;
            tool.HasZoom = true;
            tool.HasExport = poDiagram.IsDashboardView;
            
            tool.CreateContent(true);

            // The toolbar is built every time, but it shows only after a zoom has set bPOTool.
            if (!bPOTool)
              tool.Style["display"] = "none";

            mainDiv.Controls.Add(tool);
          }
        }
        finally
        {
        }

        if (bInsertScript)
          AddEmbededScripts();
      }
    }
		
		
		/// <summary>
		/// Builds the selection frame: a focusable 100x30 div with one corner div pinned to each of
		/// its four corners. It also adds a hidden zero-size SVG with id svg_selector, holding a
		/// path filled with the marker color and marker rect groups. The selector ID is stored on
		/// the parent and in selectors.
		/// </summary>
		private GenericControl CreateItemSelector(GenericControl aParentDiv)
		{
			GenericControl selector = aParentDiv.CreateControl("div");
			
			selector.ClassName = "matrix_selector";
			selector.ID = AlfaGuid.New();
			aParentDiv.Attributes["selector"] = selector.ID; // ID первого div
			
			selectors.Add(selector.ID);
			
			selector.Style["width"] = "100px";
			selector.Style["height"] = "30px";
			
			selector.Attributes["tabindex"] = "0";

			GenericControl corner = selector.CreateControl("div");
			corner.ClassName = "matrix_selector_corner";
			
			corner.Style["top"] = "0px";
			corner.Style["left"] = "0px";

			corner = selector.CreateControl("div");
			corner.ClassName = "matrix_selector_corner";
			
			corner.Style["top"] = "0px";
			corner.Style["right"] = "0px";

			corner = selector.CreateControl("div");
			corner.ClassName = "matrix_selector_corner";
			
			corner.Style["bottom"] = "0px";
			corner.Style["left"] = "0px";

			corner = selector.CreateControl("div");
			corner.ClassName = "matrix_selector_corner";
			
			corner.Style["bottom"] = "0px";
			corner.Style["right"] = "0px";
			
			//Create an SVG container
			var svgControl = aParentDiv.CreateAttributedSVGControl();
			AlfaHtmlAttributesCollection svgControlAttributes = svgControl.Attributes;
			
			svgControlAttributes["width"] = "0px";
			svgControlAttributes["height"] = "0px";
			svgControl.Style["display"] = "none";
			
			svgControl.ID = "svg_selector";
			
			AlfaHtmlAttributesCollection attributes = svgControl.CreateControl("path").Attributes;
			attributes["fill"] = AlfaColorTranslator.ToHtml(_markerStyle.MarkerColor);
			
			// Called twice, so svg_selector gets two groups of four marker rects each.
			add_svg_mark_boards(svgControl);
			add_svg_mark_boards(svgControl);
			
			return selector;
		}
	  
		
		/// <summary>
		/// Контрол для коннекторов
		/// </summary>	
		private void CreateConnectorsSvgControl(HtmlGenericControl aContentDiv, PresentationDiagramConverter cnv)
		{
			// Builds one SVG connector for each user link in the diagram, and decorates each one
			// in the callback with visibility and clickable hit areas.
			Size poDiagramSize = cnv.GetVirtualSize();

			// Interactive active areas are grouped by ObjectId, so a link's areas are found by its
			// UniqueId in one lookup. For example, areas with ObjectIds 7, 7 and 9 give {7: [a,
			// b], 9: [c]}. Non-interactive areas are left out here.
			IReadOnlyDictionary<int, AlfaItemActiveArea[]> arHash =
				cnv.Areas
				.Cast<AlfaItemActiveArea>()
				.Where(a => a.Interactive)
				.GroupBy(a => a.ObjectId)
				.ToDictionary(g => g.Key, g => g.ToArray());

			// The connectors helper is disposed once the layer and its attributes are built.
			using (var connectors = new AlfaWebDiagramConnectors(cnv.State, poDiagramSize))
			{
				HtmlGenericControl mainCntr =
					connectors.CreateSvgConnectorsLayer(
						poDiagram.Diagram.Objects.OfType<AlfaDiagramUserLink>(),
						aContentDiv,
						(aLink, aConnector) =>
						{
							AlfaNameValueCollection connectorAttrs = aConnector.Attributes;

							connectorAttrs["class"] = "dgconnector";

							// The initial visibility comes from the display mode and the current
							// selection; see IsConnectorVisible.
							bool isVisible = IsConnectorVisible(aLink);

							connectorAttrs["display"] = isVisible ? "inline" : "none";
							connectorAttrs["style"] = "pointer-events:auto";
							connectorAttrs["object_id"] = aLink.UniqueId.ToString(CultureInfo.InvariantCulture);

							if (arHash.TryGetValue(aLink.UniqueId, out AlfaItemActiveArea[] conAreas))
							{
								foreach (AlfaItemActiveArea conArea in conAreas)
								{
									AlfaSvgElement area = null;

									if (conArea.Shape == ItemAreaShape.Polygon)
									{
										area = aConnector.CreateChild("path");
										
										// The flat x,y list becomes a closed SVG path, read two
										// values at a time. For example, [0,0,10,0,10,5] gives "M
										// 0,0 L 10,0 L 10,5 Z". Invariant culture keeps the
										// numbers readable by the client in any locale.
										string d =
												"M " + string.Join(" L ",
													conArea
														.Coords
														.ChunksOf(2)
														.Select(
															e =>
																e.First().ToString(CultureInfo.InvariantCulture) + "," +
																e.Last().ToString(CultureInfo.InvariantCulture))) + " Z";
										area.AddAttribute("d", d);
									}
									else
									{
										area = aConnector.CreateChild("rect");
										Rectangle rectArea = conArea.Rect;

										AlfaNameValueCollection rectAttrs = area.Attributes;
										
										rectAttrs["x"] = rectArea.X.ToString(CultureInfo.InvariantCulture);
										rectAttrs["y"] = rectArea.Y.ToString(CultureInfo.InvariantCulture);
										rectAttrs["width"] = rectArea.Width.ToString(CultureInfo.InvariantCulture);
										rectAttrs["height"] = rectArea.Height.ToString(CultureInfo.InvariantCulture);
									}

									AlfaNameValueCollection attributes = area.Attributes;
									
									attributes["class"] = "link_interactive";
									// Hit areas have no fill and no stroke. With pointer-events
									// "visible" they still catch clicks while their connector is
									// shown, and with "none" they ignore clicks while it is
									// hidden.
									attributes["fill"] = attributes["stroke"] = "none";
									attributes["object_id"] = conArea.ObjectId.ToString(CultureInfo.InvariantCulture);
									
									string peStyle = "pointer-events:" + (isVisible ? "visible" : "none");
									
									attributes["style"] = "cursor:pointer;" + peStyle;
									attributes["itemid"] = conArea.Id.ToString(CultureInfo.InvariantCulture);
									attributes["alfaref"] = conArea.Reference.ToString();

									// Only the presence of navsimple carries the Submit flag; its
									// value is empty.
									if (conArea.Submit)
										attributes["navsimple"] = string.Empty;
								}
							}
						});
				
				var attrs = mainCntr.Attributes;
				// The whole layer starts hidden and passes pointer events through, so only child
				// hit areas that enable pointer events receive clicks.
				attrs["display"] = "none";
				attrs["class"] = "svg_connectors";

				var css = mainCntr.Style;
				css["position"] = "absolute";
				css["pointer-events"] = "none";
			}
		}

		/// <summary>
		/// HideAll gives false and ShowAll gives true; any other mode gives false when nothing is
		/// selected. In incoming mode with a To end, only the To end is compared; in outgoing mode
		/// with a From end, only the From end. Otherwise either end matching the selection counts.
		/// For example, with ShowIncomingForSelection and a link A→B, selecting B gives true and
		/// selecting A gives false.
		/// </summary>
		bool IsConnectorVisible(AlfaDiagramUserLink aLink)
		{
			AlfaPresentationDiagram.ConnectorsDisplayModeType aMode = poDiagram.ConnectorsDisplayMode;
			
			if (aMode == AlfaPresentationDiagram.ConnectorsDisplayModeType.HideAll)
				return false;
			
			else if (aMode == AlfaPresentationDiagram.ConnectorsDisplayModeType.ShowAll)
				return true;
		
			AlfaReference poRef = poDiagram.SelectedRef;

			if (AlfaReference.IsNullOrEmpty(poRef))
				return false;
		
			if (aMode == AlfaPresentationDiagram.ConnectorsDisplayModeType.ShowIncomingForSelection && aLink.To != null)
				return poRef.Equals(aLink.To.ObjRef);

			if (aMode == AlfaPresentationDiagram.ConnectorsDisplayModeType.ShowOutgoingForSelection && aLink.From != null)
				return poRef.Equals(aLink.From.ObjRef);

			if ((aLink.From != null) && (poRef.Equals(aLink.From.ObjRef)))
				return true;
		
			if ((aLink.To != null) && (poRef.Equals(aLink.To.ObjRef)))
				return true;

			return false;
		}
		
		#region Highlighting Layer
		
		/// <summary>
		/// Builds an absolute SVG the size of the diagram plus 1 px, holding a hidden group at
		/// opacity 0.5. The group contains one red path and two red endpoint rects numbered 1 and 2
		/// by data-endpointHighlighter.
		/// </summary>
		private void CreateHighlightLayer(GenericControl aContainer, Size aSize)
		{
			string fillcolor = AlfaColorTranslator.ToHtml(Color.Red);
			string opacity = "0.5";

			HtmlGenericControl svgControl = aContainer.CreateAttributedSVGControl();
			
			AlfaCssStylesCollection svgCss = svgControl.Style;

			svgCss["position"] = "absolute";
			
			svgCss["top"] = "0px";
			if (ms.IsRightToLeftCulture)
				svgCss["right"] = "0px";
			else
      	svgCss["left"] = "0px";
			
      svgCss["width"] = (aSize.Width+1).ToString() + "px";
      svgCss["height"] = (aSize.Height+1).ToString() + "px";
			
			svgCss["pointer-events"] = "none";

			HtmlGenericControl svgGroup = svgControl.CreateControl("g");
			svgGroup.Attributes["data-highlighter"] = "1";
			
			if (QuanoLix.Utilities.StringExtensions.HasContent(opacity))
			{
				svgGroup.Attributes["opacity"] = opacity;
			}
							
			svgGroup.Style["display"] = "none";

			HtmlGenericControl svgElement = svgGroup.CreateControl("path");
			
			svgElement.Attributes["data-connectionHighlighter"] = "1";
			svgElement.Attributes["fill"] = fillcolor;

			foreach (int ep in Enumerable.Range(1, 2))
			{
				//создание элементов подсветки (квадрат)
				HtmlGenericControl endPoint = svgGroup.CreateControl("rect");
				
				AlfaHtmlAttributesCollection attributes = endPoint.Attributes;
				
				attributes["fill"] = fillcolor;
				attributes["stroke"] = "none";
				attributes["data-endpointHighlighter"] = ep.ToString();
			}
		}
		#endregion
		
    #region Methods to create page contents

    /// <summary>
    /// Creates the scrolling content div and fills it with page tiles, a transparent image over the
    /// whole diagram, and the SVG interactive layer. Only tiles within the allowed page limit get a
    /// bitmap now.
    /// </summary>
    public GenericControl CreateContentDiv(GenericControl aContainer, PresentationDiagramConverter cnv)
    {
      string mapID = AlfaGuid.New();

			Size poDiagramSize = cnv.GetVirtualSize();
			
      GenericControl cont = aContainer.CreateControl("div");
			cont.ID = "cont_" + PO.Id;
      cont.ClassName = "matrix_content";
      cont.Style["position"] = "absolute";
      
      cont.Style["left"] = "0px";
      cont.Style["top"] = "0px";
      cont.Style["bottom"] = "0px";
      cont.Style["right"] = "0px";
      
      
      cont.Style["overflow"] = "auto";
      // Every tile image's usemap refers to this ID, and LoadPages reads the same map_guid back
      // from the client's page request.
      cont.Attributes["map_guid"] = mapID;
			
			if (owner.IsMobileBrowser)
			{
				cont.Style["-webkit-overflow-scrolling"] = "touch";
				cont.Style["overflow"] = "scroll";
			}

			// For example, a 4500x1800 diagram with 2000x1000 pages gives ceil(2.25) = 3 pages per
			// row and ceil(1.8) = 2 per column.
			int nPagesPerRow = (int)Math.Ceiling(poDiagramSize.Width * 1.0f / pageSize.Width * 1.0f),
		        nPagesPerColumn = (int)Math.Ceiling(poDiagramSize.Height * 1.0f / pageSize.Height * 1.0f);
			
			int nMaxPagesPerRow = 1; 
			int nMaxPagesPerColumn = 1;
			// Only under a FlowPanel parent does the limit grow to the control's own size; for
			// example, a 3000x1200 control gives 2x2. Otherwise only tile (0,0) gets a bitmap
			// here. The other tiles stay empty divs without page_loaded until LoadPages renders
			// them.
			if (poDiagram != null
				&& poDiagram.Control != null
				&& poDiagram.Control.Parent != null)
			{
				var parentCntr = poDiagram.Control.Parent as AlfaControl;
				if (parentCntr != null && parentCntr.Type == "FlowPanel")
				{
					nMaxPagesPerRow = (int)Math.Ceiling(poDiagram.Control.Width * 1.0f / pageSize.Width * 1.0f);
					nMaxPagesPerColumn = (int)Math.Ceiling(poDiagram.Control.Height * 1.0f / pageSize.Height * 1.0f);
				}
			}
			
      int y = 0;
			
		  for (int nPageRow = 0; nPageRow < nPagesPerColumn; nPageRow++)
      {
        int h = pageSize.Height;
        
        // The last row takes the remainder: with the example above, 1800 - 1*1000 = 800.
        if (nPageRow == nPagesPerColumn-1)
          h = poDiagramSize.Height - nPageRow*pageSize.Height;
					
				// In right-to-left layout, x is measured from the right edge, while the bitmap
				// offset is counted back from the diagram's full width.
				if (ms.IsRightToLeftCulture)
	      {
	        int x = 0;

	        for (int nPageCol = 0; nPageCol < nPagesPerRow; nPageCol++)
	        {
	          string guid = AlfaGuid.New();
	          int w = pageSize.Width;
	          
	          if (nPageCol == nPagesPerRow-1)
	            w = poDiagramSize.Width - (nPagesPerRow - 1) * pageSize.Width;

	          GenericControl page = CreatePage(guid, x, y, w, h);
	          cont.Controls.Add(page);

	          // With width 4500 the offsets per column are 2500, 500 and -1500, which is clamped
	          // to 0. So the rightmost tile shows the diagram's left part.
	          Point mapOffset = new Point(poDiagramSize.Width - (nPageCol + 1) * pageSize.Width, nPageRow * pageSize.Height);

	          if (mapOffset.X < 0)
	            mapOffset.X = 0;

	          SetScrollAttribute(page, mapOffset);

	          // The converter is moved only for a non-zero offset, and it is put back right after
	          // the bitmap. The next tile and later code then find it at the origin.
	          if (mapOffset.X != 0 || mapOffset.Y != 0)
	            cnv.CurrScrollPosition = mapOffset;

	          if (nPageRow < nMaxPagesPerColumn && nPageCol < nMaxPagesPerRow)
	          {
		          CreatePageImage(cnv, page, guid, w, h, mapID);
	          }

	          if (mapOffset.X != 0 || mapOffset.Y != 0)
	            cnv.CurrScrollPosition = new Point(0, 0);

	          x += w;
	        }
				}
				else
				{
	        int x = 0;

	        for (int nPageCol = 0; nPageCol < nPagesPerRow; nPageCol++)
	        {
	          string guid = AlfaGuid.New();
	          int w = pageSize.Width;
	          if (nPageCol == nPagesPerRow-1)
	            w = poDiagramSize.Width - nPageCol * pageSize.Width;

	          GenericControl page = CreatePage(guid, x, y, w, h);
	          cont.Controls.Add(page);

	          // In left-to-right layout the bitmap offset is simply column and row times the page
	          // size, such as (4000, 1000) for the last tile above.
	          Point mapOffset = new Point(nPageCol * pageSize.Width, nPageRow * pageSize.Height);
	          SetScrollAttribute(page, mapOffset);

	          if (mapOffset.X != 0 || mapOffset.Y != 0)
	            cnv.CurrScrollPosition = mapOffset;
						
						if (nPageRow < nMaxPagesPerColumn && nPageCol < nMaxPagesPerRow)
	          {
              CreatePageImage(cnv, page, guid, w, h, mapID);
	          }
						
	          if (mapOffset.X != 0 || mapOffset.Y != 0)
	            cnv.CurrScrollPosition = new Point(0, 0);

	          x += w;
	        }
				}
	      
	      y += h;
      }
      
      GenericControl pageMap = cont.CreateControl("img");
			pageMap.AddClass("diagram_bgimage");
      pageMap.Style["position"] = "absolute";
      pageMap.Style["top"] = "0px";
			
			if (ms.IsRightToLeftCulture)
				pageMap.Style["right"] = "0px";
			else
      	pageMap.Style["left"] = "0px";
			
      pageMap.Style["width"] = (poDiagramSize.Width + 1).ToString() + "px";
      pageMap.Style["height"] = (poDiagramSize.Height + 1).ToString() + "px";
     
			pageMap.Style["background-color"] = "transparent";
     
      // A fixed inline GIF, stretched to the diagram size plus 1 px, placed after the tiles.
      pageMap.Attributes["src"] = "data:image/gif;base64,R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7";
			
			// Added last, so the interactive SVG comes after the tiles and the image in document
			// order.
			CreaateSvgInteractiveLayer(cont, poDiagramSize);
        
      return cont;
    }


    /// <summary>
    /// Only the X part of the offset is written, in invariant culture, to dgrm_scx.
    /// </summary>
    void SetScrollAttribute(GenericControl aPage, Point aScrollPos)
    {
      aPage.Attributes["dgrm_scx"] = aScrollPos.X.ToString(CultureInfo.InvariantCulture);
    }


    /// <summary>
    /// Builds an HTML map named aGuid with an area element for every converter area, with no
    /// offset.
    /// </summary>
    void CreateContentMap(GenericControl aParent, string aGuid, int aWidth)
    {
      GenericControl map = aParent.CreateControl("map");
      map.Name = aGuid;

      AlfaItemActiveAreaArray areas = poDiagram.Converter.Areas;
      

      // Walks in reverse, so the last area in the converter's list comes first in the map. An
      // image map uses the first area that matches a click.
      for (int i = areas.Count-1; i >= 0; i--)
      {
        AlfaItemActiveArea itemArea = areas[i];
        CreateItemAreaControl(map, itemArea, new Point(0,0), aWidth);
      }
    }


		/// <summary>
    /// Создание SVG-слоя для постоянного отслеживания кликов по 
    /// area-элементам POMap
    /// </summary>
    /// <param name="aParent">SVG контейнер-родитель</param>
		void CreaateSvgInteractiveLayer(GenericControl aParent, Size aSize)
		{
      HtmlGenericControl svgControl = aParent.CreateAttributedSVGControl();
			svgControl.Attributes["data-interactivelayer"] = "1";//метка_//
		
      AlfaCssStylesCollection svgCss = svgControl.Style;
      svgCss["position"] = "absolute";
      svgCss["top"] = "0px";
		
      if (ms.IsRightToLeftCulture)
        svgCss["right"] = "0px";
      else
        svgCss["left"] = "0px";

      svgCss["width"] = (aSize.Width+1).ToString() + "px";
      svgCss["height"] = (aSize.Height+1).ToString() + "px";
			
			// Each converter area is offered; areas without a reference are skipped inside
			// CreateSvgInteractiveElement.
			foreach (AlfaItemActiveArea aA in poDiagram.Converter.Areas)
			{
				CreateSvgInteractiveElement(svgControl, aA);
			}
				
			//Создание элементов для круговых и прямоугольных селекторов_//
			CreateSvgCornerSelectorControls(svgControl);
		}
		
		/// <summary>
		/// Adds four invisible rects marked data-corner-selector-1 to -4, with a side of marker
		/// size times zoom; for example, 8 at zoom 1.5 gives 12. They have opacity 0 and ignore
		/// pointer events.
		/// </summary>
		void CreateSvgCornerSelectorControls(HtmlGenericControl aParent)
		{
			for (int i = 1; i <= 4; i++)
			{
				HtmlGenericControl rect = aParent.CreateControl("rect");
				AlfaHtmlAttributesCollection attributes = rect.Attributes;
				
        attributes["data-corner-selector-" + i.ToString()] = "1";
        
        attributes["x"] = attributes["y"] = attributes["stroke-width"] = "0";
        attributes["width"] = attributes["height"] = (_markerStyle.MarkerWidthAndHeight * PO.Zoom.Factor).ToString();
        attributes["fill"] = AlfaColorTranslator.ToHtml(_markerStyle.MarkerColor);
        attributes["stroke"] = "none";
				attributes["opacity"] = "0";
        attributes["pointer-events"] = "none";
			}
		}
		
    /// <summary>
    /// A rectangle area becomes a group with the rect inside, marked for a corners selector. An
    /// SVG-shape area is converted from its own element and marked for a color selector. Any other
    /// shape adds nothing. Both kinds then share the same id, reference and cursor attributes.
    /// </summary>
    void CreateSvgInteractiveElement(HtmlGenericControl aParent, AlfaItemActiveArea anArea)
		{
			//нет ссылки, не считаем активной областью_//
			if (AlfaReference.IsNullOrEmpty(anArea.Reference))
				return;
		
      HtmlGenericControl activeArea = null;

      switch (anArea.Shape)
      {
				case ItemAreaShape.Rectangle:
					
					activeArea = aParent.CreateControl("g");
					activeArea.Attributes["data-selector-type"] = "corners";
					
          HtmlGenericControl svgRect = activeArea.CreateControl("rect");

          AlfaHtmlAttributesCollection othts = svgRect.Attributes;

          Rectangle aRc = anArea.Rect;
          othts["x"] = aRc.X.ToString(CultureInfo.InvariantCulture);
          othts["y"] = aRc.Y.ToString(CultureInfo.InvariantCulture);
          othts["width"] = aRc.Width.ToString(CultureInfo.InvariantCulture);
          othts["height"] = aRc.Height.ToString(CultureInfo.InvariantCulture);
					// CSS-свойство [pointer-events="fill"] не включает границы элементов_//
					othts["stroke-width"] = "0";
					othts["pointer-events"] = "fill";
          break;

				case ItemAreaShape.SvgShape:
					activeArea = ControlRenderingHelper.FromAlfaSvgElement(aParent, anArea.SvgControl, true);
					activeArea.Attributes["data-selector-type"] = "color";
					activeArea.Attributes["data-hpath"] = "1";
					break;
				
				default:
					break;
      }

      if (activeArea == null)
				return;
			
			activeArea.Attributes["class"] = "item_area";

			AlfaHtmlAttributesCollection attributes = activeArea.Attributes;
			
      attributes["data-itemid"] = anArea.Id.ToString(CultureInfo.InvariantCulture);
			attributes["stroke"] = "none";
			attributes["fill"] = "none";
    
			activeArea.Style["cursor"] = "pointer";
			
			if (anArea.ObjectId != 0)
				attributes["object_id"] = anArea.ObjectId.ToString(CultureInfo.InvariantCulture);

      attributes["alfaref"] = anArea.Reference.ToString();
			
      var associatedAreas = anArea.AssociatedAreas;
			if (associatedAreas != null && associatedAreas.Count > 0)
			{
        // ObjectIds are deduplicated and zeros dropped: associated areas with ObjectIds 5, 0, 5, 7
        // give "5,7".
        attributes["data-associations"] = string.Join(",",
            associatedAreas.Select(ass => ass.ObjectId)
            .Distinct()
            .Where(oid => oid != 0)
            .Select(oid => oid.ToString(CultureInfo.InvariantCulture)));
			}
			
			if (anArea.Submit)
				attributes["navsimple"] = "";
	
      string title =  anArea.Image;

			// The area's Image text is used as the tooltip, through an SVG title child.
			if (title.HasContent()) // если есть всплывающая подсказка//
			{
			  HtmlGenericControl svgTitle = activeArea.CreateControl("title");
			  svgTitle.InnerText = title;
			}
		
		}		
  
		
    /// <summary>
    /// Returns a detached div positioned by left, or by right in right-to-left layout; the caller
    /// adds it to the tree. Its ID is built from the GUID, so LoadPages recreates the same ID for
    /// the same tile.
    /// </summary>
    public GenericControl CreatePage(string aGuid, int x, int y, int w, int h)
    {
      GenericControl page = new GenericControl(owner, "div");
      
      page.ID = "matrix_page_" + aGuid;
      page.ClassName = "matrix_page";
      page.Attributes["guid"] = aGuid;
      page.Style["position"] = "absolute";
			
			if (ms.IsRightToLeftCulture)
	      page.Style["right"] = x.ToString() + "px";
			else
      	page.Style["left"] = x.ToString() + "px";
			
      page.Style["top"] = y.ToString() + "px";
      page.Style["width"] = w.ToString() + "px";
      page.Style["height"] = h.ToString() + "px";
      page.AddClass(AdjustHeightPresObjClassName);

      return page;
    }



    /// <summary>
    /// Marks the page as loaded even when the converter returns no bitmap. Otherwise it takes a
    /// (w-1)x(h-1) bitmap at the converter's current scroll position and shows it stretched to w x
    /// h.
    /// </summary>
    public void CreatePageImage(
			PresentationDiagramConverter cnv,
			GenericControl aPage, 
			string aGuid, 
			int w, int h,
			string aMapGuid)
    {
      aPage.Attributes["page_loaded"] = "true";

      Size size = new Size(w-1,h-1);

      AlfaPOImage image = cnv.GetBitmapUsingScroll(size);

      if (image != null && image.Image != null)
      {
        GenericControl pageImage = aPage.CreateControl("img");
        pageImage.Style["position"] = "absolute";
				
				if (ms.IsRightToLeftCulture)
	        pageImage.Style["right"] = "0px";
				else
	        pageImage.Style["left"] = "0px";
				
        pageImage.Style["top"] = "0px";
        pageImage.Style["width"] = w.ToString() + "px";
        pageImage.Style["height"] = h.ToString() + "px";

				// The string SaveBitmap returns becomes the image source. usemap links the image
				// to the map named aMapGuid.
				pageImage.Attributes["src"] = SaveBitmap(image.Image, aGuid);
				pageImage.Attributes["usemap"] = "#" + aMapGuid;
				pageImage.Style["user-select"] = "none";
      }
    }


    /// <summary>
    /// Like CreateContentMap, but it keeps only areas whose Rect intersects the page and shifts
    /// them by (-x, -y), so coordinates are page-relative. For example, on a page at (2000,0) an
    /// area at x 2100 lands at 100. Polygon areas are tested by their Rect too.
    /// </summary>
    public void CreatePageMap(GenericControl aParent, string aGuid, int x, int y, int w, int h)
    {
      GenericControl map = aParent.CreateControl("map");
      map.Name = aGuid;

      Rectangle  rect = new Rectangle(x, y, w, h);

      AlfaItemActiveAreaArray areas = poDiagram.Converter.Areas;
      
      for (int i = areas.Count - 1; i >= 0; i--)
      {
        AlfaItemActiveArea itemArea = areas[i];
		
				if (!rect.IntersectsWith(itemArea.Rect))
					continue;
			
        CreateItemAreaControl(map, itemArea, new Point(-x, -y), w);
      }
    }

		/// <summary>
		/// Создание area-элементов
		/// </summary>
    void CreateItemAreaControl(GenericControl aMap,
                               AlfaItemActiveArea anItemArea, 
														   Point anOffset,
															 int aWidth)
		{
			// Interactive areas return at once; only non-interactive ones become HTML area
			// elements here.
			if (anItemArea.Interactive)
				return;
				
			GenericControl area = aMap.CreateControl("area");
    
			area.Attributes["class"] = "item_area";
      
			if (anItemArea.Shape != ItemAreaShape.Polygon)
			{
				Rectangle itemRect = anItemArea.Rect;
				
				Rectangle rc = new Rectangle(itemRect.X, itemRect.Y, itemRect.Width, itemRect.Height);
				rc.Offset(anOffset);
				
				area.Attributes["shape"] = "rect";
				// Written as left, top, right, bottom: a 100x50 rect at (10,20) gives
				// "10,20,110,70".
				area.Attributes["coords"] = String.Format("{0},{1},{2},{3}", rc.Left, rc.Top, rc.Right, rc.Bottom);

				if (bGenerateOptCoord)
				{
					area.Attributes["c0"] = area.Attributes["coords"];
					// c0 keeps the plain coordinates and c14 shifts only x by optOffset:
					// "10,20,110,70" becomes "24,20,124,70".
					area.Attributes["c14"] = String.Format("{0},{1},{2},{3}", rc.Left + optOffset, rc.Top, rc.Right + optOffset, rc.Bottom);
				}
			}
			else
			{
				area.Attributes["shape"] = "poly";
				int[] itemCoords = anItemArea.Coords;
				int[] coords = new int[itemCoords.Length];
				
				// Steps over the odd indexes, so each pass offsets one x,y pair.
				for (int i = 1; i < anItemArea.Coords.Length; i+=2)
				{
					coords[i-1] = itemCoords[i-1] + anOffset.X;
					coords[i] = itemCoords[i] + anOffset.Y;
				}
				
				area.Attributes["coords"] = string.Join(",", coords.Select(p => p.ToString(CultureInfo.InvariantCulture)));
				
				if (bGenerateOptCoord)
				{
					area.Attributes["c0"] = area.Attributes["coords"];
					
					// Reuses the coords array and shifts only the x values, leaving each y with
					// its page offset.
					for (int i = 1; i < anItemArea.Coords.Length; i+=2)
					{
						coords[i-1] = itemCoords[i-1] + anOffset.X + optOffset;
					}
					
					area.Attributes["c14"] = String.Join(",", coords.Select(p => p.ToString(CultureInfo.InvariantCulture)));
				}
				
				area.Attributes["data-hpath"] = "1";
			}
			
			if (anItemArea.ObjectId != 0)
				area.Attributes["object_id"] = anItemArea.ObjectId.ToString(CultureInfo.InvariantCulture);
			
			area.Style["cursor"] = "pointer";
			area.Attributes["itemid"] = anItemArea.Id.ToString();
      area.Attributes["alfaref"] = anItemArea.Reference.ToString();

      var associatedAreas = anItemArea.AssociatedAreas;
      if (associatedAreas != null && associatedAreas.Count > 0)
      {
        area.Attributes["data-associations"] = string.Join(",",
            associatedAreas.Select(ass => ass.ObjectId)
            .Distinct()
            .Where(oid => oid != 0)
            .Select(oid => oid.ToString(CultureInfo.InvariantCulture)));
      }

			if (anItemArea.Submit)
				area.Attributes["navsimple"] = "";

			string title = anItemArea.Image;

      // The title is written even when the Image text is empty.
      area.Attributes["title"] = title;
    }


		#endregion


		#region Event Handling

    /// <summary>
    /// Applies the requested zoom action. Fit2Window returns false without re-rendering when width
    /// or height is missing or not positive, and int.Parse throws on non-numeric text. Every other
    /// path saves the settings, re-renders and returns true.
    /// </summary>
    public bool HandleZoomEvent(PresentationEvent ev)
    {
      bool f = false;

      string selectedItemId = ev.XmlAttributes["selectedItem"];

      switch (ev.Type)
      {
        case PresentationEventType.SystemAction_ZoomIn:
          f = poDiagram.ZoomIn();
          break;

        case PresentationEventType.SystemAction_ZoomOut:
          f = poDiagram.ZoomOut();
          break;

        case PresentationEventType.SystemAction_OriginalSize:
          f = poDiagram.ResetZoom();
          break;

        case PresentationEventType.SystemAction_Fit2Window:
          string width = ev.XmlAttributes["width"];
          string height = ev.XmlAttributes["height"];

          if (string.IsNullOrEmpty(width) || string.IsNullOrEmpty(height))
            return false;

          int nWidth = int.Parse(width);
          int nHeight = int.Parse(height);

          if (nWidth <= 0 || nHeight <= 0)
            return false;

					// Zoom and scroll are reset, and the diagram is zoomed only when it is larger
					// than the window, never enlarged. For example, a 1600x900 diagram in an
					// 800x600 window gives ratios 0.5 and 0.667, so ZoomTo(0.5).
					f = true;
          poDiagram.ResetZoom();
          poDiagram.Converter.CurrScrollPosition = new Point(0, 0);

          Size size = poDiagram.Converter.GetVirtualSize();

          if (size.Width > nWidth || size.Height > nHeight)
          {
            float fRatioX = nWidth * 1.0f / size.Width * 1.0f;
            float fRatioY = nHeight * 1.0f / size.Height * 1.0f;

            if (fRatioX != 0 && fRatioY != 0)
              poDiagram.ZoomTo(Math.Min(fRatioX, fRatioY));
          }

					break;
      }

			poDiagram.SaveRunTimeSettings();

      // The toolbar is made visible, the content is rebuilt without its script, and the result
      // replaces the control element's inner HTML. The client script is then added separately.
      bPOTool = true;
      CreateContent(false);

      ContentObject contObj = Owner.AddContentObject(ID, this, "", HtmlInsertType.InnerHtml);
      contObj.HtmlSourceType = HtmlSourceType.InnerHtml;
			
			AddEmbededScripts();

      return true;
    }

    /// <summary>
    /// Renders tiles the client asks for. Each page element gives the GUID, x, y, w, h and
    /// map_guid. A page is skipped when its size is not positive or exceeds the diagram. A separate
    /// converter is used, so the diagram's own converter keeps its scroll position.
    /// </summary>
    public void LoadPages(PresentationEvent ev)
    {
      XmlNodeList pages = ev.XmlDocument.GetElementsByTagName("page");

      if (pages.Count == 0)
        return;

			var state = new PresentationDiagramConverter(poDiagram);
			state.DevicePixelRatio = Owner.DevicePixelRatio;
			
      Size poDiagramSize = state.GetVirtualSize();
			try
      {
        for (int p = 0; p < pages.Count; p++)
        {
          XmlElement page = (XmlElement)pages[p];
          string sGuid = page.GetAttribute("guid");
          int x = int.Parse(page.GetAttribute("x"));
          int y = int.Parse(page.GetAttribute("y"));
          int w = int.Parse(page.GetAttribute("w"));
          int h = int.Parse(page.GetAttribute("h"));
          string sMapGuid = page.GetAttribute("map_guid");

          if (w <= 0 || h <= 0 || w > poDiagramSize.Width || h > poDiagramSize.Height)
            continue;

          int nX = x;

					// Mirrors the placement: with width 4500, x=0 and w=2000 give nX = 2500.
					if (ms.IsRightToLeftCulture)
						nX = poDiagramSize.Width - (x + w);
					
          // The converter is scrolled to the requested x and y before the bitmap is taken; nX only
          // places the div.
          if (nX != 0 || y != 0)
            state.CurrScrollPosition = new Point(x, y);

          GenericControl pg = CreatePage(sGuid, nX, y, w, h);
          
          CreatePageImage(state, pg, sGuid, w, h, sMapGuid);
          
          // Records the X of the converter's current scroll position, whatever it was left at for
          // this page.
          SetScrollAttribute(pg, state.CurrScrollPosition);

          ContentObject pageObj = owner.AddContentObject(pg.ID, pg, "");
          // The new div has the same ID as the placeholder tile made with that GUID, so it is
          // inserted as outer HTML in place of that element.
          pageObj.HtmlInsertType = HtmlInsertType.OuterHtml;

          if (nX != 0 || y != 0)
            poDiagram.CurrScrollPosition = new Point(0, 0);
        }
      }
			finally
      {
      }
    }

    /// <summary>
    /// Acts only when the sender is an AlfaPresentationDiagram. A trimmed numeric result selects
    /// that item id; text that fails to parse is caught and leaves the selection unchanged; an
    /// empty or null result clears it with -1. The method then saves the settings, refreshes the
    /// toolbar and emits the connections script.
    /// </summary>
    public static void CommitSelection(IContentProvider cp, PresentationEvent ev)
    {
      AlfaPresentationDiagram d = ev.Sender as AlfaPresentationDiagram;
      if (d == null)
        return;

      int itemId = -1;
      if (!string.IsNullOrEmpty(ev.Result))
      {
        try
        {
          itemId = int.Parse(ev.Result.Trim());
          d.SetSelection(itemId);
        }
        catch
        {}
      }
      else
      {
        d.SetSelection(-1);
      }

      d.SaveRunTimeSettings();

      if (d.HasToolBar)
      {
        string sEnablerScript = POToolBar.GetEnablerScript(cp, d);
        cp.AddContentObject("", null, sEnablerScript);
      }
			
			ShowConnectionsOfSelectedItem(cp, d);
    }


		/// <summary>
		/// Показывает [connector-path] и области элементов, входящих и/или выходящих из
		/// объекта, выделенного в описании схемы
		/// </summary>
		public static void ShowConnectionsOfSelectedItem(IContentProvider cp, AlfaPresentationDiagram d)
    {
      // No script is emitted unless connections render automatically and the mode depends on the
      // selection.
      if (d.Diagram == null || d.Diagram.ConnectionsRendering != ConnectionsRenderingType.Automatic
        || d.ConnectorsDisplayMode == AlfaPresentationDiagram.ConnectorsDisplayModeType.ShowAll
        || d.ConnectorsDisplayMode == AlfaPresentationDiagram.ConnectorsDisplayModeType.HideAll)
        return;

      // A new control over the same diagram is used so its varName and Owner emit the script.
      DiagramControl dc = new DiagramControl(cp, d);
      dc.AddShowConnectionsScript();
    }
		
    void AddShowConnectionsScript()
    {
      // Builds calls such as ShowSomeSvgConnectors('12','15'); and with nothing to show, the call
      // has no arguments.
      string ids = string.Join(",",
        EnumerateDiagramConnections().Select(c => "'" + c.UniqueId.ToString(CultureInfo.InvariantCulture) + "'"));

      string script = varName + ".ShowSomeSvgConnectors(" + ids + ");";

      Owner.AddContentObject(string.Empty, null, script);
    }
		
		/// <summary>
		/// Список входящих/исходящих (в/из) выделенного объекта(по id)
		/// </summary>
		IEnumerable<AlfaDiagramObject> EnumerateDiagramConnections()
		{
			AlfaReference poRef = poDiagram.SelectedRef;

			if (AlfaReference.IsNullOrEmpty(poRef))
				yield break;
		
			AlfaDiagram pDiag = poDiagram.Diagram;
			if (pDiag == null)
				yield break;
			
			IAlfaDiagramObject o = pDiag.FindReferenceObject(poRef);
			if (o == null)
				yield break;

			if (o is AlfaDiagramUserLink)
			{
				yield return (AlfaDiagramUserLink)o;
				yield break;
			}

			var dgrmobj = o as AlfaDiagramNode;
			if (dgrmobj == null)
				yield break;
			
			AlfaPresentationDiagram.ConnectorsDisplayModeType mode = poDiagram.ConnectorsDisplayMode;

			if (mode == AlfaPresentationDiagram.ConnectorsDisplayModeType.ShowAllForSelection || mode == AlfaPresentationDiagram.ConnectorsDisplayModeType.ShowIncomingForSelection)
			{
				// Cast throws InvalidCastException when enumerated if an input is not an
				// AlfaDiagramLink.
				foreach (AlfaDiagramLink currLink in dgrmobj.Inputs.Cast<AlfaDiagramLink>())
				{
					yield return currLink;
				}
			}

			if (mode == AlfaPresentationDiagram.ConnectorsDisplayModeType.ShowAllForSelection || mode == AlfaPresentationDiagram.ConnectorsDisplayModeType.ShowOutgoingForSelection)
			{
				foreach (AlfaDiagramLink currLink in dgrmobj.Outputs.Cast<AlfaDiagramLink>())
				{
					yield return currLink;
				}
			}
		}
		#endregion

		/// <summary>
		/// Adds one SVG group holding four marker rects.
		/// </summary>
		void add_svg_mark_boards(PrideRen.Html.HtmlGenericControl anSvg)
		{
			HtmlGenericControl svgGroup = anSvg.CreateControl("g");
			
			add_svg_mark_boards_Rect(svgGroup);
			add_svg_mark_boards_Rect(svgGroup);
			add_svg_mark_boards_Rect(svgGroup);
			add_svg_mark_boards_Rect(svgGroup);
		}

		/// <summary>
		/// Создание SVG-примитивов[rectangle],
		/// используемых:[как элементы] как группы элементов для подсветки
		/// выделенного объекта
		/// </summary>
		/// <param name="aGroup">Svg-группа</param>
		void add_svg_mark_boards_Rect(HtmlGenericControl aGroup)
    {
			// Each rect sits at 0,0 with a side of marker size times zoom, filled with the marker
			// color at the scheme's opacity.
			AlfaHtmlAttributesCollection attributes = aGroup.CreateControl("rect").Attributes;
      string color = AlfaColorTranslator.ToHtml(_markerStyle.MarkerColor);
      attributes["fill"] = color;
      attributes["x"] = attributes["y"] = attributes["stroke-width"] = "0";
      attributes["width"] = attributes["height"] = (_markerStyle.MarkerWidthAndHeight * PO.Zoom.Factor).ToString();
      attributes["fill"] = color;
      attributes["opacity"] = _markerStyle.Opacity.ToString();
		}
	}
}

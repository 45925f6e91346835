/*
 * Renders a matrix presentation object as HTML made of four absolutely positioned panes: the
 * scrolling content, the fixed header rows, the fixed header columns and the fixed top-left
 * corner. Each pane is filled with bitmaps from a MatrixConverter and overlaid with an HTML image
 * map whose areas carry item IDs and references for the client script. Large panes are cut into
 * page-sized tiles. For each tile the matrix is scrolled by the tile's offset, the bitmap is
 * taken, and the matrix is scrolled back, so every render starts from a zero scroll set in
 * CreateContent. Content tiles outside the first block are left empty for LoadPages to fill on
 * request. Static handlers apply selection commits and turn drag moves into a paste action.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;
using System.Drawing;
using System.Drawing.Imaging;
using System.Web;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Resources;
using ObdaLix;
using ZendeLin;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TelbeVo
{
    public class MatrixControl : POControl
    {
        #region Fields

        /// <summary>
        /// Set from the presentation object in the constructor; every other member reads layout,
        /// cells and zoom from it.
        /// </summary>
        AlfaMatrix matrix = null;
        /// <summary>
        /// Extra pixels added to the spacer of each header strip, beyond the visible content size;
        /// raised to 30 in the constructor for one browser and layout direction.
        /// </summary>
        int scrollSize = 20;
        /// <summary>
        /// Tile size used to cut panes into pages; the constructor replaces this default with the
        /// owner's screen size.
        /// </summary>
        Size pageSize = new Size(2000, 1000);
        /// <summary>
        /// Collects the ID of every selector div made by CreateItemSelector; CreateContent writes
        /// them into the "selectors" attribute joined by "|".
        /// </summary>
        AlfaStrArray selectors = new AlfaStrArray();
        /// <summary>
        /// Decides whether the POTool is shown; CreateContent hides it while this is false, and
        /// HandleZoomEvent sets it to true before re-rendering.
        /// </summary>
        bool bPOTool = false;

        #endregion

        #region Constructor

        public MatrixControl(IContentProvider anOwner, AlfaPresentationObject anObject)
            : base(anOwner, anObject)
        {
            // Only right-to-left Chrome gets the wider 30-pixel allowance; every other case keeps
            // 20.
            if (anOwner.IsRTL && anOwner.Browser == QuanoLix.InternetBrowser.Chrome)
                scrollSize = 30;

            // Cast without a check, so a presentation object of another type throws here.
            matrix = ((AlfaMatrix)anObject);

            // Tiles are sized to the owner's screen, so a larger screen gives fewer and bigger
            // bitmaps per pane.
            pageSize = anOwner.ScreenSize;

            ClassName = "jsobj po";
        }

        #endregion

        #region Methods

        public System.Drawing.Size PageSize
        {
            get { return pageSize; }
            set { pageSize = value; }
        }

        /// <summary>
        /// Emits one client statement that assigns a new Matrix object, built from this JSON, to
        /// varName. It runs after the HTML exists, because mainDiv names this control's ID.
        /// </summary>
        protected void AddEmbededScripts()
        {
            // The JSON build and serialization run inside this TemporaryCultureSwitcher scope.
            using (new TemporaryCultureSwitcher(null))
            {
                JObject newObj = new JObject();
                newObj.Add("varName", varName);
                newObj.Add("poID", matrix.Id);
                newObj.Add("mainDiv", this.ID);
                newObj.Add("pageWidth", pageSize.Width);
                newObj.Add("pageHeight", pageSize.Height);
                newObj.Add("zoomFactor", matrix.Zoom.Factor);
                newObj.Add("modalLevel", owner.PresentationManager.ModalLevel);

                // Marker size scales with the zoom and is rounded to whole pixels; for example a
                // marker of 8 at zoom 1.5 gives 12.
                newObj.Add("selectorCornerMarkerSize", Math.Round((double)(owner.GuiScheme.MatrixVisualSelectionLayout.MarkerWidthAndHeight * matrix.Zoom.Factor)));

                string scriptStr = varName + " = new Matrix(" + JsonConvert.SerializeObject(newObj) + ");" + Environment.NewLine;

                owner.AddContentObject("", null, scriptStr);
            }
        }

        /// <summary>
        /// Only saves the matrix's run-time settings; the content provider argument is not read.
        /// </summary>
        public static void SaveSettings(IContentProvider aCP, AlfaMatrix aMatrix)
        {
            aMatrix.SaveRunTimeSettings();
        }

        /// <summary>
        /// Builds the whole control. An empty or missing matrix gets only toolbars and a no-data
        /// control. Otherwise the layout is rebuilt from a zero scroll, the four panes are created
        /// and docked, and the POTool is added when there are cells. The client script is added
        /// only when bInsertScript is true.
        /// </summary>
        public override void CreateContent(bool bInsertScript)
        {
            base.CreateContent(bInsertScript);
            // Added before the empty check, so both the no-data and the matrix output carry this
            // height-adjust attribute.
            Attributes[AdjustHeightPresObjAttributeName] = "true";
            if (matrix == null || matrix.IsEmpty()==true)
            {
                GenericControl toolbars = CreateToolBars();
                CreateNoDataControl(toolbars);
            }
            else
            {
                MatrixConverter cnv;
                // The client starts on one highlighted element, picked in this order: the selected
                // item, then the current cell, then the selected area. If none is set, no
                // attribute is written.
                if (matrix.SelectedItem != null)
                    Attributes["selectedItem"] = matrix.SelectedItem.ID.ToString();
                else if (matrix.CurrentCell != null)
                    Attributes["selectedItem"] = matrix.CurrentCell.ID.ToString();
                else if (matrix.SelectedArea != null)
                    Attributes["selectedItem"] = matrix.SelectedArea.Id.ToString();
                #region fixlayout
                // Scroll is reset before the layouts are built, because every tile offset below is
                // added to and then taken back from a zero origin.
                matrix.XScroll = 0;
                matrix.YScroll = 0;
                matrix.CreateLayout();
                matrix.CreateWebLayout();
                #endregion
                cnv = new MatrixConverter(matrix);
                // Bitmaps are drawn without selection; the selection is shown by the selector divs
                // on the client instead.
                cnv.DrawSelection = false;
                // The try/finally makes sure the converter is disposed even if building a pane
                // throws.
                try
                {
                    GenericControl mContainer = CreateToolBars();

                    // Keyboard navigation is left off in print view.
                    if (!(viewMode == ObjectViewMode.Print))
                        ClientKeyNavHelper.EnableKeyNavigation(mContainer, "", AlfaCore.Tr.Translate("Matrix Diagram Presentation"));

                    // Two docking sets. arry holds the content pane as fill with the fixed columns
                    // docked left. arr2 holds the fixed-rows strip as fill with the fixed corner
                    // docked left. Both left docks use FixedWidth + 1, so the two left columns
                    // line up.
                    DockedControlsArry arry = new DockedControlsArry(owner);
                    DockedControlsArry arr2 = new DockedControlsArry(owner);

                    // Each pane gets its own selector right after it is built, so the selectors
                    // attribute lists four IDs in this order: content, fixed rows, fixed columns,
                    // corner.
                    GenericControl contentDiv = CreateContentDiv(mContainer, cnv);
                    CreateItemSelector(contentDiv);
                    arry.AddFillControl(contentDiv, false, false);

                    contentDiv = CreateFixedRowsDiv(mContainer, cnv);
                    CreateItemSelector(contentDiv);
                    arr2.AddFillControl(contentDiv, false, false);

                    contentDiv = CreateFixedColsDiv(mContainer, cnv);
                    CreateItemSelector(contentDiv);
                    arry.AddDockedControl(contentDiv, VSPanelDocking.Left, matrix.FixedWidth+1, "");

                    contentDiv = CreateFixedCellsDiv(mContainer, cnv);
                    CreateItemSelector(contentDiv);
                    arr2.AddDockedControl(contentDiv, VSPanelDocking.Left, matrix.FixedWidth + 1, "");

                    DockingSupport.DockControls(mContainer, arry);
                    DockingSupport.DockControls(mContainer, arr2);

                    // The tool is added only for a matrix that has cells and is not rendered for
                    // web export.
                    if (matrix.Cells.Count > 0 && matrix.RenderForWebExport == WebExportRenderingOptions.None)
                    {
                        POTool tool = new POTool(owner, PO, this.ID);
                        tool.HasLegend = PO.HasLegend;
                        tool.HasPrint = true;
                        tool.HasZoom = true;
                        tool.CreateContent(true);
                        if (bPOTool == false)
                            tool.Style["display"] = "none";
                        mContainer.Controls.Add(tool);
                    }

                    // Written after all four panes exist, so every selector ID made during this
                    // call is included.
                    Attributes["selectors"] = selectors.ToString("|");
                }
                finally
                {
                    cnv.Dispose();
                }
                // The script comes after the converter is disposed and the HTML is complete;
                // HandleZoomEvent passes false here and adds the script itself after inserting the
                // content.
                if (bInsertScript == true)
                    AddEmbededScripts();
            }
        }

        /// <summary>
        /// Adds a focusable div that the client uses to outline the selection. It is linked both
        /// ways: the parent's "selector" attribute holds its fresh GUID ID, and the ID is recorded
        /// in selectors. The size is only a starting value, and four corner marker divs are pinned
        /// one to each corner.
        /// </summary>
        public GenericControl CreateItemSelector(GenericControl aParentDiv)
        {
            GenericControl selectorDiv = aParentDiv.CreateControl("div");
            selectorDiv.ClassName = "matrix_selector";
            selectorDiv.ID = AlfaGuid.New();
            aParentDiv.Attributes["selector"] = selectorDiv.ID;

            selectors.Add(selectorDiv.ID);

            selectorDiv.Style["width"] = "100px";
            selectorDiv.Style["height"] = "30px";
            selectorDiv.Attributes["tabindex"] = "0";

            GenericControl cornerDiv = selectorDiv.CreateControl("div");
            cornerDiv.ClassName = "matrix_selector_corner";
            cornerDiv.Style["top"] = "0px";
            cornerDiv.Style["left"] = "0px";

            cornerDiv = selectorDiv.CreateControl("div");
            cornerDiv.ClassName = "matrix_selector_corner";
            cornerDiv.Style["top"] = "0px";
            cornerDiv.Style["right"] = "0px";

            cornerDiv = selectorDiv.CreateControl("div");
            cornerDiv.ClassName = "matrix_selector_corner";
            cornerDiv.Style["bottom"] = "0px";
            cornerDiv.Style["left"] = "0px";

            cornerDiv = selectorDiv.CreateControl("div");
            cornerDiv.ClassName = "matrix_selector_corner";
            cornerDiv.Style["bottom"] = "0px";
            cornerDiv.Style["right"] = "0px";

            return selectorDiv;
        }

        /// <summary>
        /// Builds the top-left corner pane as one bitmap with no tiling, since it covers only the
        /// fixed rows and fixed columns. The image map uses FixedWidth as the mirroring width.
        /// </summary>
        public GenericControl CreateFixedCellsDiv(GenericControl aContainer, MatrixConverter cnv)
        {
            Size matrixSize = matrix.GetSize();

            int fixedWidth = matrix.FixedWidth;
            int fixedHeight = matrix.FixedHeight;
            int visibleWidth = matrixSize.Width - fixedWidth;
            int visibleHeight = matrixSize.Height - fixedHeight;

            GenericControl contentDiv = aContainer.CreateControl("div");
            contentDiv.ID = "lt_" + this.PO.Id;
            // Gets the height-adjust class; the other panes built here do not get it on their own
            // div.
            contentDiv.ClassName = "matrix_corner matrix_pane";

            contentDiv.Style["position"] = "absolute";
            contentDiv.Style["top"] = "0px";
            contentDiv.Style["height"] = fixedHeight.ToString() + "px";
            contentDiv.AddClass(POControl.AdjustHeightPresObjClassName);
            // A zero-sized matrix yields the positioned but empty div, with no image and no map.
            if (matrixSize == Size.Empty)
                return contentDiv;

            System.Drawing.Bitmap bmp = cnv.GetFixedCellsBitmap();
            if (bmp != null)
            {
                // Only built when the converter returns a bitmap; otherwise the pane stays empty
                // and has no map.
                GenericControl image = contentDiv.CreateControl("img");
                image.Style["position"] = "absolute";
                image.Style["left"] = "0px";
                image.Style["top"] = "0px";
                string guid = AlfaGuid.New();
                image.Attributes["src"] = SaveBitmap(bmp, guid);
                image.Attributes["usemap"] = "#" + guid;
                // The map is named with the same GUID as the image's file, so usemap "#guid" ties
                // the image to its areas.
                CreateFixedCellsMap(image, guid);
                image.Style["user-select"] = "none";
            }

            return contentDiv;

        }

        /// <summary>
        /// Builds the header strip over the scrolling columns. It is one fixedHeight + 1 pixel
        /// tall, overflow-hidden div holding a row of horizontal bitmap tiles, plus one image on
        /// top that spans the strip and carries the hit-test map.
        /// </summary>
        public GenericControl CreateFixedRowsDiv(GenericControl aContainer, MatrixConverter cnv)
        {
            Size matrixSize = matrix.GetSize();

            int fixedWidth = matrix.FixedWidth;
            int fixedHeight = matrix.FixedHeight;
            int visibleWidth = matrixSize.Width - fixedWidth;
            int visibleHeight = matrixSize.Height - fixedHeight;

            GenericControl contentDiv = aContainer.CreateControl("div");
            contentDiv.ID = "fxrows_" + this.PO.Id;
            contentDiv.ClassName = "matrix_fxrows matrix_pane";
            contentDiv.Style["position"] = "absolute";
            contentDiv.Style["top"] = "0px";
            contentDiv.Style["height"] = (fixedHeight + 1).ToString() + "px";
            contentDiv.Style["overflow"] = "hidden";

            if (matrixSize == Size.Empty)
                return contentDiv;

            // A one-pixel-high spacer that makes the strip's scrollable width equal to
            // visibleWidth plus scrollSize.
            GenericControl spacerDiv = contentDiv.CreateControl("div");
            spacerDiv.Style["height"] = "1px";
            spacerDiv.Style["width"] = (visibleWidth + scrollSize).ToString() + "px";
            spacerDiv.Style["background-color"] = "transparent";

            int pageCount;
            // Number of horizontal tiles, rounded up. For example, visibleWidth 4500 and page
            // width 2000 give ceil(2.25) = 3 tiles.
            pageCount = (int)Math.Ceiling((visibleWidth * 1.0f) / (this.pageSize.Width * 1.0f));

            int left;
            left = 0;

            GenericControl image = null;
            for (int i = 0; i < pageCount; i++)
            {
                int subSize;
                subSize = pageSize.Width;
                // The last tile takes only the remainder. With 4500 and 2000 the widths are 2000,
                // 2000 and 500, and they always add up to visibleWidth.
                if (i == pageCount - 1)
                    subSize = visibleWidth - i * pageSize.Width;

                int offset;
                offset = i * pageSize.Width;
                // The matrix is scrolled so the converter draws the part at this offset, then
                // scrolled back at once; the scrolls must stay paired or later tiles and maps are
                // shifted. The first tile needs no scroll.
                if (offset != 0)
                    matrix.UpdateMatrixByScroll(offset, 0);
                Bitmap bmp = cnv.GetFixedRowsBitmap(subSize);
                if (offset != 0)
                    matrix.UpdateMatrixByScroll(-offset, 0);

                if (bmp != null)
                {
                    image = contentDiv.CreateControl("img");
                    image.Style["position"] = "absolute";
                    // When ms.IsRightToLeftCulture is true, tiles are laid from the right edge, so
                    // tile 0 sits at the right.
                    if (ms.IsRightToLeftCulture)
                        image.Style["right"] = left.ToString() + "px";
                    else
                        image.Style["left"] = left.ToString() + "px";
                    image.Style["top"] = "0px";
                    image.Style["width"] = bmp.Width.ToString() + "px";
                    image.Style["height"] = bmp.Height.ToString() + "px";
                    string guid = AlfaGuid.New();
                    image.Attributes["src"] = SaveBitmap(bmp, guid);
                    image.Style["user-select"] = "none";
                }
                // left advances even when no bitmap came back, so the following tiles keep their
                // true positions.
                left += subSize;
            }

            // An image covering the whole strip, drawn from the fixed inline source with pointer
            // events on, sits above the tiles and carries the image map. Clicks therefore hit map
            // areas and not the tile bitmaps.
            image = contentDiv.CreateControl("img");
            image.Style["position"] = "absolute";
            image.Style["top"] = "0px";
            if (ms.IsRightToLeftCulture)
                image.Style["right"] = "0px";
            else
                image.Style["left"] = "0px";
            image.Style["width"] = (visibleWidth + 1).ToString() + "px";
            image.Style["height"] = (fixedHeight + 1).ToString() + "px";
            image.Style["background-color"] = "transparent";
            image.Attributes["src"] = "data:image/gif;base64,R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7";
            image.Style["pointer-events"] = "all";

            string map_guid = AlfaGuid.New();
            image.Attributes["usemap"] = "#" + map_guid;
            // Mirroring in this map uses RealSize.Width minus FixedWidth as the pane width.
            CreateFixedRowsMap(image, map_guid);
            return contentDiv;
        }

        /// <summary>
        /// Builds the header column strip to the left of the scrolling rows. It works like
        /// CreateFixedRowsDiv turned on its side: vertical tiles of pageSize.Height stacked
        /// downward from fixedHeight to the bottom, with one image on top that carries the map.
        /// </summary>
        public GenericControl CreateFixedColsDiv(GenericControl aContainer, MatrixConverter cnv)
        {
            Size matrixSize = matrix.GetSize();

            int fixedWidth = matrix.FixedWidth;
            int fixedHeight = matrix.FixedHeight;
            int visibleWidth = matrixSize.Width - fixedWidth;
            int visibleHeight = matrixSize.Height - fixedHeight;

            GenericControl contentDiv = aContainer.CreateControl("div");
            contentDiv.ID = "fxcols_" + this.PO.Id;
            contentDiv.ClassName = "matrix_fxcols matrix_pane";
            contentDiv.Style["position"] = "absolute";
            contentDiv.Style["top"] = fixedHeight.ToString() + "px";
            contentDiv.Style["bottom"] = "0px";
            contentDiv.Style["overflow"] = "hidden";
            if (matrixSize == Size.Empty)
                return contentDiv;

            GenericControl spacerDiv = contentDiv.CreateControl("div");
            // A one-pixel-wide spacer that makes the strip's scrollable height equal to
            // visibleHeight plus scrollSize.
            spacerDiv.Style["height"] = (visibleHeight + scrollSize).ToString() + "px";
            spacerDiv.Style["width"] = "1px";
            spacerDiv.Style["background-color"] = "transparent";

            int pageCount;
            pageCount = (int)Math.Ceiling((visibleHeight * 1.0f) / (this.pageSize.Height * 1.0f));

            GenericControl image = null;
            int top = 0;
            for (int i = 0; i < pageCount; i++)
            {
                int subSize;
                subSize = pageSize.Height;
                if (i == pageCount - 1)
                    subSize = visibleHeight - i * pageSize.Height;

                int offset;
                offset = i * pageSize.Height;
                // Scroll is paired the same way as in the fixed rows, but on the Y axis only.
                if (offset != 0)
                    matrix.UpdateMatrixByScroll(0, offset);
                Bitmap bmp = cnv.GetFixedColumnsBitmap(subSize);
                if (offset != 0)
                    matrix.UpdateMatrixByScroll(0, -offset);

                if (bmp != null)
                {
                    image = contentDiv.CreateControl("img");
                    image.Style["position"] = "absolute";
                    // Tiles stay on the left edge here in either layout direction; only their top
                    // changes.
                    image.Style["left"] = "0px";
                    image.Style["top"] = top.ToString() + "px";
                    image.Style["width"] = bmp.Width.ToString() + "px";
                    image.Style["height"] = bmp.Height.ToString() + "px";
                    string guid = AlfaGuid.New();
                    image.Attributes["src"] = SaveBitmap(bmp, guid);
                    image.Style["user-select"] = "none";
                    // Each tile image, unlike in the other panes, gets the height-adjust class.
                    image.AddClass(POControl.AdjustHeightPresObjClassName);
                }
                top += subSize;
            }

            image = contentDiv.CreateControl("img");
            image.Style["position"] = "absolute";
            image.Style["top"] = "0px";
            image.Style["left"] = "0px";
            image.Style["width"] = (fixedWidth + 1).ToString() + "px";
            image.Style["height"] = (visibleHeight + 1).ToString() + "px";
            image.Style["background-color"] = "transparent";
            image.Attributes["src"] = "data:image/gif;base64,R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7";
            image.Style["pointer-events"] = "all";

            string map_guid = AlfaGuid.New();
            image.Attributes["usemap"] = "#" + map_guid;
            // This map mirrors areas against FixedWidth, the width of the column strip.
            CreateFixedColumnsMap(image, map_guid);
            return contentDiv;
        }

        /// <summary>
        /// Builds the scrolling content pane as a grid of page divs. Every page gets a placeholder,
        /// but only the top-left autoHideHeight × autoHideWidth block gets a bitmap now. The rest
        /// keeps its guid so LoadPages can fill it later. One image covers the whole pane and takes
        /// clicks through the content map.
        /// </summary>
        public GenericControl CreateContentDiv(GenericControl aContainer, MatrixConverter cnv)
        {
            Size matrixSize = matrix.GetSize();
            int fixedWidth = matrix.FixedWidth;
            int fixedHeight = matrix.FixedHeight;
            int visibleWidth = matrixSize.Width - fixedWidth;
            int visibleHeight = matrixSize.Height - fixedHeight;

            GenericControl contentDiv = aContainer.CreateControl("div");
            contentDiv.ID = "cont_" + this.PO.Id;
            contentDiv.ClassName = "matrix_content matrix_pane";
            contentDiv.Style["position"] = "absolute";
            contentDiv.Style["top"] = fixedHeight.ToString() + "px";
            contentDiv.Style["bottom"] = "0px";
            contentDiv.Style["overflow"] = "auto";

            if (matrixSize == Size.Empty)
                return contentDiv;

            // Mobile browsers get forced scrollbars and touch scrolling in place of "auto".
            if (owner.IsMobileBrowser)
            {
                contentDiv.Style["-webkit-overflow-scrolling"] = "touch";
                contentDiv.Style["overflow"] = "scroll";
            }

            int mCol;
            int mRow;
            // Grid size in tiles, rounded up on each axis. For example, 4500 × 2500 visible with
            // 2000 × 1000 pages gives 3 columns and 3 rows.
            mCol = (int)Math.Ceiling((visibleWidth * 1.0f) / (pageSize.Width * 1.0f));
            mRow = (int)Math.Ceiling((visibleHeight * 1.0f) / (pageSize.Height * 1.0f));

            // By default only tile (0,0) is rendered up front.
            int autoHideWidth = 1;
            int autoHideHeight = 1;

            if ((matrix != null) && (matrix.Control != null) && (matrix.Control.Parent != null))
            {
                AlfaControl parentControl = matrix.Control.Parent as AlfaControl;
                // Inside a FlowPanel the eager block grows to cover the control's own size. For
                // example, a control 3000 wide with pages 2000 wide renders the first 2 columns of
                // tiles.
                if ((parentControl != null) && (parentControl.Type == "FlowPanel"))
                {
                    autoHideWidth = (int)Math.Ceiling((matrix.Control.Width * 1.0f) / (pageSize.Width * 1.0f));
                    autoHideHeight = (int)Math.Ceiling((matrix.Control.Height * 1.0f) / (pageSize.Height * 1.0f));
                }
            }

            int top;
            top = 0;
            for (int i = 0; i < mRow; i++)
            {
                int subHeight = pageSize.Height;
                if (i == mRow - 1)
                    subHeight = visibleHeight - i * pageSize.Height;

                int left;
                left = 0;
                for (int j = 0; j < mCol; j++)
                {
                    string guid = AlfaGuid.New();

                    int subWidth = pageSize.Width;
                    if (j == mCol - 1)
                        subWidth = visibleWidth - j * pageSize.Width;

                    //Create PageDiv;
                    GenericControl pageDiv = CreatePage(guid, left, top, subWidth, subHeight);
                    // Each page is added whether or not it gets an image. Its "matrix_page_" +
                    // guid ID is what LoadPages later replaces.
                    contentDiv.Controls.Add(pageDiv);

                    int offsetY;
                    offsetY = i * pageSize.Height;
                    int offsetX;
                    offsetX = j * pageSize.Width;
                    // Scroll is applied on both axes for this tile and undone right after; only
                    // tile (0,0) needs none.
                    if ((offsetX != 0) || (offsetY != 0))
                        matrix.UpdateMatrixByScroll(offsetX, offsetY);

                    if ((i < autoHideHeight) && (j < autoHideWidth))
                    {
                        CreatePageImage(cnv, pageDiv, guid, subWidth, subHeight);
                    }

                    if ((offsetX != 0) || (offsetY != 0))
                        matrix.UpdateMatrixByScroll(-offsetX, -offsetY);

                    left += subWidth;
                }
                top += subHeight;
            }

            // Full-size image, drawn from the fixed inline source with pointer events on, laid
            // over all tiles, so hits go to the map named by map_guid whether or not a tile has
            // loaded.
            GenericControl FullImage = contentDiv.CreateControl("img");
            FullImage.Style["position"] = "absolute";
            FullImage.Style["top"] = "0px";
            if (ms.IsRightToLeftCulture)
                FullImage.Style["right"] = "0px";
            else
                FullImage.Style["left"] = "0px";
            FullImage.Style["width"] = (visibleWidth + 1).ToString() + "px";
            FullImage.Style["height"] = (visibleHeight + 1).ToString() + "px";
            FullImage.Style["background-color"] = "transparent";
            FullImage.Attributes["src"] = "data:image/gif;base64,R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7";
            FullImage.Style["pointer-events"] = "all";

            string map_guid = AlfaGuid.New();
            FullImage.Attributes["usemap"] = "#" + map_guid;
            CreateContentMap(contentDiv, map_guid);
            return contentDiv;
        }

        /// <summary>
        /// Fills the map for the scrolling area. In HTML image maps the first area that contains
        /// the point wins, so the order here sets priority: links, then connection points, then
        /// each cell's items, then the cell itself. An item therefore takes the click over its
        /// cell.
        /// </summary>
        public void CreateContentMap(GenericControl aParent, string aGuid)
        {
            // With no non-fixed rows or no non-fixed columns, no map element is made at all.
            if ((matrix.RowCount <= matrix.FixedRowCount) || (matrix.ColCount <= matrix.FixedColCount))
                return;

            GenericControl map = aParent.CreateControl("map");
            map.Name = aGuid;

            int paneWidth;
            // Areas are mirrored against this pane width when ms.IsRightToLeftCulture is true.
            paneWidth = matrix.RealSize.Width - matrix.FixedWidth;


            for (int i = 0; i < matrix.Links.Count; i++)
            {
                AlfaMatrixLink item = matrix.Links[i];
                CreateLinkAreaControl(map, item, item.ItemRect, paneWidth);
            }

            AlfaRefArray thisSelection = PO.GetSelection();

            foreach (AlfaConnectionItem connectionItem in matrix.ConnectionItems)
            {
                // A connection item needs a non-blank reference and must pass
                // ShouldHandleConnectionItem for the current selection before it gets hotspots.
                if (!String.IsNullOrWhiteSpace(connectionItem.Reference))
                {
                    if (matrix.ShouldHandleConnectionItem(connectionItem, thisSelection))
                    {
                        // Two hotspots per connection, one at each end point, both computed at the
                        // current zoom factor.
                        CreateConnectionPointControl(map, connectionItem, connectionItem.CalcFromPoint(PO.Zoom.Factor), paneWidth);
                        CreateConnectionPointControl(map, connectionItem, connectionItem.CalcToPoint(PO.Zoom.Factor), paneWidth);
                    }
                }
            }

            // Only non-fixed rows and columns are walked, since the header panes have their own
            // maps.
            for (int row = matrix.FixedRowCount; row < matrix.RowCount; row++)
            {
                for (int col = matrix.FixedColCount; col < matrix.ColCount; col++)
                {
                    AlfaMatrixCell cell = matrix.GetCell(row, col);
                    for (int n = 0; n < cell.Items.Count; n++)
                    {
                        AlfaMatrixItem item = cell.Items[n];
                        Rectangle rect;
                        rect = new Rectangle(item.ItemRect.X, item.ItemRect.Y, item.ItemRect.Width, item.ItemRect.Height);
                        CreateItemAreaControl(map, item, rect, paneWidth);
                    }
                    Rectangle cellRect;
                    cellRect = new Rectangle(cell.CellRect.X, cell.CellRect.Y, cell.CellRect.Width, cell.CellRect.Height);
                    CreateCellAreaControl(map, cell, cellRect, paneWidth);
                }
            }
        }

        /// <summary>
        /// Builds a detached absolute div for one content tile; the caller adds it to its parent or
        /// emits it. CreateContentDiv and LoadPages both use it, so a tile they create for the same
        /// guid gets the same ID, and LoadPages uses that ID to replace the placeholder.
        /// </summary>
        public GenericControl CreatePage(string aGuid, int x, int y, int w, int h)
        {
            GenericControl pageDiv = new GenericControl(owner, "div");
            pageDiv.ID = "matrix_page_" + aGuid;
            pageDiv.ClassName = "matrix_page";
            pageDiv.Attributes["guid"] = aGuid;
            pageDiv.Style["position"] = "absolute";
            // When ms.IsRightToLeftCulture is true, x is measured from the right edge, matching
            // the tile images.
            if (ms.IsRightToLeftCulture)
                pageDiv.Style["right"] = x.ToString() + "px";
            else
                pageDiv.Style["left"] = x.ToString() + "px";
            pageDiv.Style["top"] = y.ToString() + "px";
            pageDiv.Style["width"] = w.ToString() + "px";
            pageDiv.Style["height"] = h.ToString() + "px";
            return pageDiv;
        }

        /// <summary>
        /// Renders one content tile at the matrix's current scroll, so the caller must have
        /// scrolled to the tile's offset first.
        /// </summary>
        public void CreatePageImage(MatrixConverter cnv, GenericControl aPage, string aGuid, int w, int h)
        {
            // The page is marked loaded before the bitmap is requested, so it carries the flag
            // even when no bitmap comes back.
            aPage.Attributes["page_loaded"] = "true";
            Size size;
            size = new Size(w, h);
            Bitmap bmp = cnv.GetContentBitmap(size);
            if (bmp != null)
            {
                GenericControl image;
                image = aPage.CreateControl("img");
                image.Style["position"] = "absolute";
                if (ms.IsRightToLeftCulture)
                    image.Style["right"] = "0px";
                else
                    image.Style["left"] = "0px";
                image.Style["top"] = "0px";
                image.Style["width"] = bmp.Width.ToString() + "px";
                image.Style["height"] = bmp.Height.ToString() + "px";
                // The tile's guid is also passed to SaveBitmap as the image's name.
                image.Attributes["src"] = SaveBitmap(bmp, aGuid);
                image.Style["user-select"] = "none";
            }
        }

        /// <summary>
        /// Builds the corner pane's map from items in fixed rows × fixed columns. Cells that come
        /// back null are skipped, and cells themselves get no area.
        /// </summary>
        void CreateFixedCellsMap(GenericControl aParent, string aGuid)
        {
            GenericControl map = aParent.CreateControl("map");
            map.Name = aGuid;
            for (int i = 0; i < matrix.FixedRowCount; i++)
            {
                for (int j = 0; j < matrix.FixedColCount; j++)
                {
                    AlfaMatrixCell cell = matrix.GetCell(i, j);
                    if (cell == null)
                        continue;
                    for (int n = 0; n < cell.Items.Count; n++)
                    {
                        AlfaMatrixItem item = cell.Items[n];
                        CreateItemAreaControl(map, item, item.ItemRect, matrix.FixedWidth);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the fixed-rows map from items in the fixed rows of every non-fixed column. There
        /// is no map when there are no scrolling columns or no rows.
        /// </summary>
        void CreateFixedRowsMap(GenericControl aParent, string aGuid)
        {
            if ((matrix.ColCount <= matrix.FixedColCount) || (matrix.RowCount <= 0))
                return;

            GenericControl map = aParent.CreateControl("map");
            map.Name = aGuid;
            for (int j = matrix.FixedColCount; j < matrix.ColCount; j++)
            {
                for (int i = 0; i < matrix.FixedRowCount; i++)
                {
                    AlfaMatrixCell cell = matrix.GetCell(i, j);
                    for (int n = 0; n < cell.Items.Count; n++)
                    {
                        CreateItemAreaControl(map, cell.Items[n], cell.Items[n].ItemRect, matrix.RealSize.Width - matrix.FixedWidth);
                    }
                }
            }

        }

        /// <summary>
        /// Builds the fixed-columns map from items in the fixed columns of every non-fixed row.
        /// There is no map when there are no scrolling rows or no columns.
        /// </summary>
        void CreateFixedColumnsMap(GenericControl aParent, string aGuid)
        {
            if ((matrix.RowCount <= matrix.FixedRowCount) || (matrix.ColCount <= 0))
                return;

            GenericControl map = aParent.CreateControl("map");
            map.Name = aGuid;
            for (int i = matrix.FixedRowCount; i < matrix.RowCount; i++)
            {
                for (int j = 0; j < matrix.FixedColCount; j++)
                {
                    AlfaMatrixCell cell = matrix.GetCell(i, j);
                    for (int n = 0; n < cell.Items.Count; n++)
                    {
                        CreateItemAreaControl(map, cell.Items[n], cell.Items[n].ItemRect, matrix.FixedWidth);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one area for each indicator that has an Area, then one area for the item itself.
        /// The indicator areas come first, so they win the click inside the item's rectangle.
        /// </summary>
        void CreateItemAreaControl(GenericControl aMap, AlfaMatrixItem anItem, Rectangle aRect, int paneWidth)
        {
            GenericControl item;
            string caption;
            foreach (IndicatorInfo ind in anItem.Indicators)
            {
                if (ind.Area != null)
                {
                    Rectangle rect;
                    rect = ind.Rectangle;
                    item = aMap.CreateControl("area");
                    item.Attributes["class"] = "item_area";
                    item.Attributes["shape"] = "rect";
                    // Mirroring flips the x range against paneWidth. For example, with paneWidth
                    // 1000 and a rect from 100 to 150, the coords become 850,top,900,bottom.
                    if (ms.IsRightToLeftCulture)
                        item.Attributes["coords"] = string.Format("{0},{1},{2},{3}", paneWidth - rect.Right, rect.Top, paneWidth - rect.Left, rect.Bottom);
                    else
                        item.Attributes["coords"] = string.Format("{0},{1},{2},{3}", rect.Left, rect.Top, rect.Right, rect.Bottom);
                    item.Style["cursor"] = "pointer";
                    // Indicator areas carry the area's ID, reference and image text, not the
                    // item's.
                    item.Attributes["itemid"] = ind.Area.Id.ToString();
                    item.Attributes["alfaref"] = ind.Area.Reference.ToString();

                    caption = ind.Area.Image;
                    item.Attributes["title"] = caption;
                }
            }
            item = aMap.CreateControl("area");
            item.Attributes["class"] = "item_area";
            item.Attributes["shape"] = "rect";
            if (ms.IsRightToLeftCulture)
                item.Attributes["coords"] = string.Format("{0},{1},{2},{3}", paneWidth - aRect.Right, aRect.Top, paneWidth - aRect.Left, aRect.Bottom);
            else
                item.Attributes["coords"] = string.Format("{0},{1},{2},{3}", aRect.Left, aRect.Top, aRect.Right, aRect.Bottom);
            item.Style["cursor"] = "pointer";
            item.Attributes["itemid"] = anItem.ID.ToString();
            item.Attributes["alfaref"] = anItem.Reference.ToString();
            // Only draggable items are flagged; the client's drag results come back through
            // HandleMoveEvent.
            if (anItem.CanDrag)
                item.Attributes["candrag"] = "true";

            caption = anItem.Image;
            // The tooltip starts as Image. A non-empty Hint replaces it, or is appended after a
            // space when ConcatenateHint is set. For example, "Task" with hint "late" gives "Task
            // late".
            if (string.IsNullOrEmpty(anItem.Hint) == false)
                caption = anItem.ConcatenateHint ? caption + " " + anItem.Hint : anItem.Hint;
            item.Attributes["title"] = caption;
        }

        void CreateConnectionPointControl(GenericControl aMap, AlfaConnectionItem connectionItem, Point p, int paneWidth)
        {
            // Each connection point gets a 16×16 hotspot centred on the point. For example,
            // (50,60) gives coords 42,52,58,68.
            Rectangle rect = new Rectangle(p.X - 8, p.Y - 8, 16, 16);

            GenericControl item = aMap.CreateControl("area");
            item.Attributes["class"] = "item_area";
            item.Attributes["shape"] = "rect";
            if (ms.IsRightToLeftCulture)
                item.Attributes["coords"] = string.Format("{0},{1},{2},{3}", paneWidth - rect.Right, rect.Top, paneWidth - rect.Left, rect.Bottom);
            else
                item.Attributes["coords"] = string.Format("{0},{1},{2},{3}", rect.Left, rect.Top, rect.Right, rect.Bottom);
            item.Style["cursor"] = "pointer";
            item.Attributes["itemid"] = connectionItem.ID.ToString();
            item.Attributes["alfaref"] = connectionItem.Reference.ToString();
            string caption = connectionItem.Caption;
            item.Attributes["title"] = caption;
        }

        /// <summary>
        /// Link areas carry only an ID and tooltip, with no alfaref.
        /// </summary>
        void CreateLinkAreaControl(GenericControl aMap, AlfaMatrixLink anItem, Rectangle aRect, int paneWidth)
        {
            GenericControl item;
            item = aMap.CreateControl("area");
            item.Attributes["class"] = "item_area";
            item.Attributes["shape"] = "rect";
            if (ms.IsRightToLeftCulture)
                item.Attributes["coords"] = string.Format("{0},{1},{2},{3}", paneWidth - aRect.Right, aRect.Top, paneWidth - aRect.Left, aRect.Bottom);
            else
                item.Attributes["coords"] = string.Format("{0},{1},{2},{3}", aRect.Left, aRect.Top, aRect.Right, aRect.Bottom);
            item.Style["cursor"] = "pointer";
            item.Attributes["itemid"] = anItem.ID.ToString();

            string caption = anItem.Text;
            item.Attributes["title"] = caption;
        }

        /// <summary>
        /// Cell areas use class cell_area, so the client can tell them from items.
        /// </summary>
        void CreateCellAreaControl(GenericControl aMap, AlfaMatrixCell anItem, Rectangle aRect, int paneWidth)
        {
            GenericControl item;
            item = aMap.CreateControl("area");
            item.Attributes["class"] = "cell_area";
            item.Attributes["shape"] = "rect";
            if (ms.IsRightToLeftCulture)
                item.Attributes["coords"] = string.Format("{0},{1},{2},{3}", paneWidth - aRect.Right, aRect.Top, paneWidth - aRect.Left, aRect.Bottom);
            else
                item.Attributes["coords"] = string.Format("{0},{1},{2},{3}", aRect.Left, aRect.Top, aRect.Right, aRect.Bottom);
            item.Style["cursor"] = "pointer";
            item.Attributes["title"] = anItem.Hint;
            item.Attributes["itemid"] = anItem.ID.ToString();
            // Cells have no reference of their own, so one is built as column-row-0. For example,
            // column 3, row 5 gives "3-5-0".
            item.Attributes["alfaref"] = anItem.Column.ToString() + "-" + anItem.Row.ToString() + "-" + "0";
        }

        /// <summary>
        /// Applies a zoom command, saves the settings and re-renders the whole control into its
        /// existing element with the POTool visible. It returns false only when Fit2Window lacks
        /// valid dimensions; every other path re-renders and returns true.
        /// </summary>
        public bool HandleZoomEvent(PresentationEvent ev)
        {
            bool result = false;
            string selectedItem = ev.XmlAttributes["selectedItem"];
            switch (ev.Type)
            {
                case PresentationEventType.SystemAction_ZoomIn:
                    result = matrix.Zoom.ZoomIn();
                    break;
                case PresentationEventType.SystemAction_ZoomOut:
                    result = matrix.Zoom.ZoomOut();
                    break;
                case PresentationEventType.SystemAction_OriginalSize:
                    result = matrix.Zoom.ResetZoom();
                    break;
                case PresentationEventType.SystemAction_Fit2Window:
                    {
                        // The client sends its available width and height. If either is missing or
                        // not positive, the method returns before anything is saved or
                        // re-rendered; a non-numeric value makes int.Parse throw.
                        string sWidth = ev.XmlAttributes["width"];
                        string sHeight = ev.XmlAttributes["height"];
                        if (String.IsNullOrEmpty(sWidth) || String.IsNullOrEmpty(sHeight))
                            return false;

                        int parentWidth = int.Parse(sWidth);
                        int parentHeight = int.Parse(sHeight);

                        if (parentWidth <= 0 || parentHeight <= 0)
                            return false;

                        result = true;
                        // Zoom is reset and the layout rebuilt first, so GetSize reports the
                        // unzoomed size that the fit factor is based on.
                        matrix.Zoom.ResetZoom();
                        matrix.XScroll = 0;
                        matrix.YScroll = 0;
                        matrix.CreateLayout();
                        Size realSize = matrix.GetSize();
                        // The zoom is only reduced to fit; a matrix that already fits stays at the
                        // original size.
                        if ((realSize.Width > parentWidth)||(realSize.Height>parentHeight))
                        {
                            // Both ratios are computed and the smaller is used. For example, 4000
                            // × 1000 in 1000 × 800 gives 0.25 and 0.8, so the factor is 0.25.
                            float factorWidth = parentWidth*1.0f / ((float)realSize.Width * 1.0f);
                            float factorHeight = parentHeight*1.0f / ((float)realSize.Height * 1.0f);
                            if ((factorWidth != 0) && (factorHeight != 0))
                            {
                                // Lower bound so that an item still spans at least about 1.1
                                // pixels. For example, ItemHeight 20 and ItemWidth 40 give
                                // max(0.055, 0.0275) = 0.055, which 0.25 exceeds.
                                float minItemSize = Math.Max((1.1f / matrix.ItemHeight), (1.1f / matrix.ItemWidth));
                                matrix.Zoom.Factor = Math.Max(minItemSize,Math.Min(factorWidth, factorHeight));
                            }
                        }
                    }
                    break;
            }
            matrix.SaveRunTimeSettings();
            // Set before CreateContent so the re-rendered POTool is not hidden.
            bPOTool = true;
            // The script is not inserted here; it is added below, after the HTML is queued as the
            // inner HTML of this control's ID.
            CreateContent(false);
            ContentObject objToInsert = owner.AddContentObject(this.ID, this, "", HtmlInsertType.InnerHtml);
            objToInsert.HtmlSourceType = HtmlSourceType.InnerHtml;
            AddEmbededScripts();
            return true;
        }

        /// <summary>
        /// Fills content tiles that CreateContentDiv left empty. Each "page" element gives a guid
        /// and x, y, w, h. The tile is rendered at that scroll offset and sent as outer HTML,
        /// replacing the placeholder div with the same ID. Attributes that are not numeric make
        /// int.Parse throw.
        /// </summary>
        public void LoadPages(PresentationEvent ev)
        {
            XmlNodeList pages;
            pages = ev.XmlDocument.GetElementsByTagName("page");
            if (pages.Count == 0)
                return;

            Size matrixSize = matrix.GetSize();
            // Each requested size is capped at the larger of one page and the whole visible area.
            // For example, a page of 2000 and a visible width of 4500 cap w at 4500.
            int maxPageWidth = Math.Max(pageSize.Width, matrixSize.Width - matrix.FixedWidth);
            int maxPageHeight = Math.Max(pageSize.Height, matrixSize.Height - matrix.FixedHeight);

            MatrixConverter cnv = new MatrixConverter(matrix);
            cnv.DrawSelection = false;
            try
            {
                for (int i = 0; i < pages.Count; i++)
                {
                    XmlElement element;
                    element = (XmlElement)pages[i];
                    string guid;
                    guid = element.GetAttribute("guid");
                    int x, y, w, h;
                    x = int.Parse(element.GetAttribute("x"));
                    y = int.Parse(element.GetAttribute("y"));
                    w = int.Parse(element.GetAttribute("w"));
                    h = int.Parse(element.GetAttribute("h"));
                    w = Math.Min(w, maxPageWidth);
                    h = Math.Min(h, maxPageHeight);

                    // The same paired scroll as in CreateContentDiv, with the page's own x and y
                    // as the offset.
                    if ((x != 0) || (y != 0))
                        matrix.UpdateMatrixByScroll(x, y);

                    GenericControl pageDiv;
                    pageDiv = CreatePage(guid, x, y, w, h);
                    this.CreatePageImage(cnv, pageDiv, guid, w, h);
                    ContentObject obj;
                    obj = owner.AddContentObject(pageDiv.ID, pageDiv, "");
                    obj.HtmlInsertType = HtmlInsertType.OuterHtml;

                    if ((x != 0) || (y != 0))
                        matrix.UpdateMatrixByScroll(-x, -y);
                }
            }
            finally
            {
                cnv.Dispose();
            }
        }

        /// <summary>
        /// Applies the selection the client reports in ev.Result. An empty result clears the
        /// selection with -1. A result that does not parse leaves the selection unchanged, because
        /// the exception is swallowed. Settings are saved either way, and the toolbar enabler
        /// script is sent when a toolbar exists.
        /// </summary>
        public static void CommitSelection(IContentProvider cp, PresentationEvent ev)
        {
            AlfaMatrix matrix;
            matrix = (AlfaMatrix)ev.Sender;
            if (matrix == null)
                return;

            int itemID = -1;
            if (String.IsNullOrEmpty(ev.Result) == false)
            {
                try
                {
                    itemID = int.Parse(ev.Result.Trim());
                    matrix.SetSelection(itemID);
                }
                catch
                {
                }
            }
            else
            {
                matrix.SetSelection(-1);
            }

            ((AlfaPresentationObject)matrix).SaveRunTimeSettings();

            if (matrix.HasToolBar)
            {
                string script;
                script = POToolBar.GetEnablerScript(cp, (AlfaPresentationObject)matrix);
                cp.AddContentObject("", null, script);
            }
        }

        /// <summary>
        /// Turns a client drag into a paste event. The "target" attribute names a source item or
        /// cell, which becomes the selection. ev.Result must name an item, whose reference and
        /// position go on a cleared clipboard. The event is then returned with a Paste action. Any
        /// missing or unresolved ID returns null.
        /// </summary>
        public static PresentationEvent HandleMoveEvent(IContentProvider cp, PresentationEvent ev)
        {
            AlfaMatrix matrix;
            matrix = (AlfaMatrix)ev.Sender;
            if (matrix == null)
                return null;

            string src;
            src = ev.XmlAttributes["target"];
            if (String.IsNullOrEmpty(src))
            {
                return null;
            }

            int srcID = -1;
            if (!int.TryParse(src, out srcID))
                return null;

            #region Fill Source info
            int cellColumn = -1;
            int cellRow = -1;
            AlfaMatrixItem srcItem;
            srcItem = matrix.FindItemByID(srcID);
            // When the ID is not an item it is tried as a cell, so a drop can target an empty
            // cell. If neither is found, the row and column stay -1 and the method returns null.
            if (srcItem == null)
            {
                AlfaMatrixCell srcCell;
                srcCell = matrix.FindCellByID(srcID);
                if (srcCell != null)
                {
                    cellColumn = srcCell.Column;
                    cellRow = srcCell.Row;
                }
            }
            else
            {
                cellColumn = srcItem.Column;
                cellRow = srcItem.Row;
            }
            if ((cellRow == -1) || (cellColumn == -1))
                return null;
            // The selection is set before the result ID is checked, so it stays changed even if
            // the method then returns null.
            matrix.SetSelection(srcID);
            #endregion

            string dst;
            dst = ev.Result;
            if (String.IsNullOrEmpty(dst))
            {
                return null;
            }

            int dstID = -1;
            if (!int.TryParse(dst, out dstID))
                return null;

            // The variable is reused: from here it holds the item named by ev.Result, and that
            // item, not the target, is placed on the clipboard.
            srcItem = matrix.FindItemByID(dstID);
            if (srcItem == null)
                return null;

            #region Store info in matrix clip board
            matrix.ClearClipboard();
            POSelection data;
            data = new POSelection(srcItem.Reference);
            data.Column = srcItem.Column;
            data.Row = srcItem.Row;
            // Any "ctrlkey" attribute, whatever its value, makes the operation a copy; without it
            // the operation is a move.
            if (ev.XmlAttributes["ctrlkey"] != null)
                data.Operation = QuanoLix.ButtonOperation.Copy;
            else
                data.Operation = QuanoLix.ButtonOperation.Move;
            matrix.Clipboard.Add(data);
            #endregion

            // A button is built in code to describe the paste: a transaction whose enable action
            // is taken from the clipboard item. It travels back to the caller in ev.ActionInfo.
            AlfaButton btn;
            btn = new AlfaButton();
            btn.Operation = QuanoLix.ButtonOperation.Paste;
            btn.Name = "Move";
            btn.Transaction = true;
            btn.EnableAction = srcItem.ExecuteEnableAction;
            ev.SubType = QuanoLix.ButtonOperation.Paste;
            ev.ActionInfo = new AlfaActionInfo(btn);
            return ev;
        }

        #endregion
    }
}

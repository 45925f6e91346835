/*
 * Renders a Gantt diagram presentation object as HTML with four regions and a client script. The
 * regions are a header table, a horizontal calendar strip, a tree and caption table of rows, and a
 * scrollable content area tiled into page-sized images with an image map of clickable items.
 * CreateContent lays out the diagram, builds the regions and docks them in two groups, each with a
 * left block and a filling block. Only the first page of each strip is rendered at once; LoadPages
 * later renders page rectangles that a request lists. Tree, zoom and selection events change the
 * diagram state, and the tree and zoom handlers rebuild the whole content and queue it to replace
 * the control's inner HTML. CreateContent fills ds and endColumns before the builders read them,
 * and CreateContentDiv sets totalPagesHeight before AddEmbededScripts sends it.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Threading.Tasks;
using System.Web;
using System.Xml;

namespace TelbeVo
{
	public class GanttControl : POControl
	{
		/// <summary>
		/// Attribute names written on every content page by CreateContentPage and read back from
		/// page requests in LoadPages; original-rect holds "x,y,w,h" and adjusted-y holds
		/// "top,height".
		/// </summary>
		private const string adjustedYAttributeName = "adjusted-y";
		private const string originalRectAttributeName = "original-rect";

		/// <summary>
		/// The start polygon has zero width and the end polygon covers the whole element. au
		/// applies the start value with the transition, and the end value is passed to the client
		/// as transitionClipPath. Switching to the end value under the one-second linear transition
		/// widens the visible area from the left edge to full width.
		/// </summary>
		private const string animationClipPathStart = "polygon(0% 0%, 0% 0%, 0% 100%, 0% 100%)";
		private const string animationClipPathEnd = "polygon(0% 0%, 100% 0%, 100% 100%, 0% 100%)";
		private const string animationTransition = "clip-path 1s linear";

		#region Fields

		/// <summary>
		/// True only for the Mozilla browser. CreateContentDiv then places the content area at the
		/// full header height instead of one pixel higher, and the flag is also sent to the client
		/// script.
		/// </summary>
		bool adjustHeightOfContent;
		private AlfaPresentationGanttDiagram poGantt = null;
		/// <summary>
		/// Extra pixels added to the calendar strip width in GetCalendarImagesContainerWidth.
		/// </summary>
		private int scrollSize = 15;

		/// <summary>
		/// Set in CreateContent only when the diagram has a dataset. The header, row table and cell
		/// builders check ds for null before using endColumns.
		/// </summary>
		private AlfaDataSet ds = null;
		/// <summary>
		/// After CreateContent this holds only the visible end columns; its count decides how many
		/// extra col and cell elements the header and row tables get, and both tables must agree.
		/// </summary>
		private AlfaDataSetColInfoArray endColumns = new AlfaDataSetColInfoArray();

		/// <summary>
		/// Computed in the constructor and cleared by HandleTreeEvent, so a rebuild after a tree
		/// event is not animated; au reads it.
		/// </summary>
		private bool bAnimate;
		/// <summary>
		/// Set to true here and in both event handlers; together with the absence of web export
		/// options it decides whether CreateContent adds a POTool.
		/// </summary>
		private bool bPOTool = true;

		/// <summary>
		/// Tile size for page images; the constructor replaces the default with the owner's screen
		/// size. For example, a content width of 4500 with a page width of 2000 gives three pages
		/// of 2000, 2000 and 500 pixels.
		/// </summary>
		private Size pageSize = new Size(2000, 2000);
		/// <summary>
		/// Sum of the heights of the first column of content pages, set in CreateContentDiv and
		/// sent to the client script.
		/// </summary>
		int totalPagesHeight = 0;

		#endregion

		#region Constructor

		/// <summary>
		/// In content-area view mode the control height is fixed to the presentation control
		/// height, and the page height shrinks to that height, so content pages are cut into
		/// horizontal bands of the visible height.
		/// </summary>
		public GanttControl(IContentProvider anOwner, AlfaPresentationObject anObject) : base(anOwner, anObject)
		{
			poGantt = (AlfaPresentationGanttDiagram)anObject;
			pageSize = anOwner.ScreenSize;
			ClassName = "jsobj po";
			if (viewMode == ObjectViewMode.ContentArea)
			{
				Style["height"] = presObj.Control.Height.ToString() + "px";
				pageSize = new Size(pageSize.Width, PO.Control.Height);
			}

			adjustHeightOfContent = anOwner.Browser == InternetBrowser.Mozilla;

			// Animation needs the object's animation switch and the DisableAnimation bit clear.
			// For example, export options holding only DisableAnimation make the masked value
			// non-zero, so bAnimate becomes false.
			bAnimate = PO.IsAnimationEnabled && (PO.RenderForWebExport & WebExportRenderingOptions.DisableAnimation) == 0;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Emits one script line that assigns a new client Gantt object, built from a JSON object
		/// of ids, page size, modal level, page height total, the Mozilla flag and the end clip
		/// path, to varName. totalPagesHeight comes from the last CreateContentDiv run, so this
		/// must run after CreateContent.
		/// </summary>
		protected void AddEmbededScripts()
		{
			using (new TemporaryCultureSwitcher(null))
			{
				var constructorData = new JObject
				{
					["varName"] = varName,
					["poID"] = poGantt.Id,
					["divID"] = ID,
					["pageSize"] = new JObject
					{
						["width"] = pageSize.Width,
						["height"] = pageSize.Height
					},
					["modalLevel"] = owner.PresentationManager.ModalLevel,
					["totalPagesHeight"] = this.totalPagesHeight,
					["adjustHeightOfContent"] = adjustHeightOfContent,
					["transitionClipPath"] = animationClipPathEnd
				};

				// Produces text of the form "<varName> = new Gantt({...});" followed by a newline;
				// the owner adds it as a content object with an empty id.
				string scr = string.Format("{0} = new Gantt({1});{2}", varName, JsonConvert.SerializeObject(constructorData), Environment.NewLine);

				owner.AddContentObject("", null, scr);
			}
		}

		#endregion

		#region Gantt Rendering
		/// <summary>
		/// Persists the diagram's runtime settings; CommitSelection calls it after changing the
		/// selection.
		/// </summary>
		public static void SaveSettings(IContentProvider aCP, AlfaPresentationGanttDiagram aGantt)
		{
			aGantt.SaveRunTimeSettings();
		}

		/// <summary>
		/// A caption column exists only when the diagram has a positive caption width; a null
		/// diagram gives false.
		/// </summary>
		private bool ShowCaption
		{
			get
			{
				return poGantt != null && poGantt.CaptionWidth > 0;
			}
		}

		/// <summary>
		/// Builds the whole control. An empty diagram gets toolbars and a no-data control only.
		/// Otherwise the diagram is laid out, the four regions are built and docked, and the tool,
		/// selection attributes and optional script are added in that order.
		/// </summary>
		public override void CreateContent(bool bInsertScript)
		{
			base.CreateContent(bInsertScript);

			GenericControl genCntr = null;

			Attributes[AdjustHeightPresObjAttributeName] = "true";

			// With no diagram, no Gantt data or zero rows, no script is emitted, even when
			// bInsertScript is true.
			if (poGantt == null || poGantt.GanttDiagram == null || poGantt.GanttDiagram.Rows.Count == 0)
			{
				genCntr = CreateToolBars();
				CreateNoDataControl(genCntr);
			}
			else
			{
				poGantt.EnumerateAllRows();
                if (poGantt.DataSet != null)
                {
                    ds = poGantt.DataSet;
                    endColumns = ds.Info.GetEndColumns();
                    // Walks backwards so RemoveAt does not shift unvisited entries. With [A
                    // visible, B hidden, C hidden], a forward loop would remove B, move C to index
                    // 1 and then step past it; the backward loop removes C and then B.
                    for (int i = endColumns.Count - 1; i >= 0; i--)
                        if (!endColumns[i].IsVisible)
                            endColumns.RemoveAt(i);
                }
                // Resets the zoom to 1 and raises any time unit finer than Day to Day before
                // CreateLayout, so the layout and every size read afterwards use these values.
                poGantt.SetZoomFactor(1f);
                if (poGantt.GanttDiagram.TimeUnit < AlfaGanttTimeUnit.Day)
                    poGantt.GanttDiagram.TimeUnit = AlfaGanttTimeUnit.Day;
                poGantt.CreateLayout();
				genCntr = CreateToolBars();

				// Key navigation is wired only outside content-area view mode.
				if (viewMode != ObjectViewMode.ContentArea)
					ClientKeyNavHelper.EnableKeyNavigation(genCntr, "", Tr.Translate("Gantt Diagram Presentation"));

				// Written with invariant formatting so the client can parse it regardless of
				// culture.
				Attributes["max_fx_width"] = poGantt.MaxFixedWidth.ToString(NumberFormatInfo.InvariantInfo);

				// Dockable holds the top band: header cells docked left at FixedWidth + 1 and the
				// calendar strip filling the rest. DockableC holds the body: the row table docked
				// left at FixedWidth plus the admin area width plus 1, and the content area
				// filling the rest.
				DockedControlsArry Dockable = new DockedControlsArry(owner);
				DockedControlsArry DockableC = new DockedControlsArry(owner);

				GenericControl dCntr;

				// Dock left dummy block splitter
				dCntr = CreateFixedCellsDiv(genCntr);
				Dockable.AddDockedControl(dCntr, VSPanelDocking.Left, poGantt.FixedWidth + 1, "");

				// Dock right block        
				dCntr = CreateFixedRowsDiv(genCntr);
				// The calendar strip and the content area get the reveal animation; the header and
				// row table do not.
				au(dCntr);
				Dockable.AddFillControl(dCntr, false, false);

				int cntrWidth = poGantt.FixedWidth + poGantt.GetRealAdminAreaWidth();

				// Dock left dummy block splitter
				dCntr = CreateFixedColsDiv(genCntr);
				DockableC.AddDockedControl(dCntr, VSPanelDocking.Left, poGantt.FixedWidth + poGantt.GetRealAdminAreaWidth() + 1, "");

				CreateRowSelector(dCntr);

				dCntr = CreateContentDiv(genCntr);
				au(dCntr);
				DockableC.AddFillControl(dCntr, false, false);

				DockingSupport.DockControls(genCntr, Dockable);
				DockingSupport.DockControls(genCntr, DockableC);

				CreateItemSelector(dCntr);

				// The tool is added only for normal rendering; any web export option suppresses
				// it.
				if (bPOTool && presObj.RenderForWebExport == WebExportRenderingOptions.None)
				{
					POTool pot = new POTool(owner, PO, ID);
					pot.HasLegend = poGantt.HasLegend;
					pot.HasPrint = true;
					pot.HasZoom = true;
					pot.CreateContent(true);
					genCntr.Controls.Add(pot);

				}

				// The client receives the selected item's id and reference as attributes on the
				// control.
				if (poGantt.SelectedItem != null)
				{
					Attributes["selectedId"] = poGantt.SelectedItem.ID.ToString();
					Attributes["selectedItem"] = poGantt.SelectedItem.RefImage.Reference.ToString();
				}

				// The event handlers pass false here and call AddEmbededScripts themselves after
				// queueing the rebuilt content.
				if (bInsertScript)
					AddEmbededScripts();
			}
		}

		//Fixed columns div consist of:
		//- tree cells
		//- captions
		public GenericControl CreateFixedCellsDiv(GenericControl aContainer)
		{
			int height = poGantt.FixedHeight;
			int contentHeight = poGantt.RealSize.Height - height;

			GenericControl cntr = aContainer.CreateControl("div");
			cntr.ID = "lt_" + PO.Id;
			cntr.ClassName = "gantt_fxcells";

			cntr.Style["position"] = "absolute";
			cntr.Style["top"] = "0px";
			// The div is one pixel shorter than the header table inside it.
			cntr.Style["height"] = (height - 1) + "px";

			GenericControl tbl = cntr.CreateControl("table");
			tbl.ClassName = "gantt_header";
			tbl.Style["height"] = height.ToString() + "px";
			tbl.AddClass(AdjustHeightPresObjClassName);

			if (poGantt.TreeLevel > 0 && GanttStyle != AlfaGanttStyle.StackedFlowGantt)
				for (int i = 0; i < poGantt.TreeLevel; i++)
					tbl.CreateControl("col");

			if (this.ShowCaption || GanttStyle == AlfaGanttStyle.StackedFlowGantt)
				tbl.CreateControl("col");

			if (ds != null && endColumns.Count > 0)
				for (int j = 0; j < endColumns.Count; j++)
					tbl.CreateControl("col");

			GenericControl tr = tbl.CreateControl("tr");
			GenericControl td = null;
			if (poGantt.TreeLevel > 0 && GanttStyle != AlfaGanttStyle.StackedFlowGantt)
			{
				for (int i = 0; i < poGantt.TreeLevel; i++)
				{
					td = tr.CreateControl("td");
					td.Style["vertical-align"] = "bottom";
					td.Style["padding-bottom"] = "4px";
					td.ClassName = "ds_tree_head_cell";
					// Every level cell except the last gets a right border, matching the tree
					// cells in CreateGanttRow.
					if (i < poGantt.TreeLevel - 1)
						td.Style["border-right"] = "1px solid transparent";
					var levelSpan = td.CreateControl("div");
					// The level attribute is zero-based while the visible label is one-based, so
					// level 0 shows "1".
					levelSpan.Attributes["level"] = i.ToString();
					levelSpan.ClassName = "ds_tree_level";
					levelSpan.InnerHtml = (i + 1).ToString();
				}
			}

			if (this.ShowCaption || GanttStyle == AlfaGanttStyle.StackedFlowGantt)
			{
				td = tr.CreateControl("td");
				td.ClassName = "ds_header_cell";
				td.Style["vertical-align"] = "bottom";
				td.InnerText = poGantt.GanttDiagram.Caption;
			}

			if (ds != null && endColumns.Count > 0)
			{
				for (int j = 0; j < endColumns.Count; j++)
				{
					td = tr.CreateControl("td");
					td.ClassName = "ds_header_cell";
					td.Style["vertical-align"] = "bottom";
					// Column names are stripped of characters invalid in XML before being set as
					// text.
					td.InnerText = endColumns[j].ShowName.CleanInvalidXmlChars();
				}
			}

			return cntr;
		}


		//Fixed rows div consist of:
		//- horizontal scrollable gantt content, every physical page is represented as an img with x and y overflow clipped, 
		//  overflow is moved by owner content div under JS control
		public GenericControl CreateFixedRowsDiv(GenericControl aContainer)
		{
			int width = poGantt.FixedWidth;
			int height = poGantt.FixedHeight;
			int contentWidth = poGantt.RealSize.Width - width;

			GenericControl cntr = aContainer.CreateControl("div");
			cntr.ID = "fxrows_" + PO.Id;
			cntr.ClassName = "gantt_fxrows";

			cntr.Style["position"] = "absolute";
			cntr.Style["top"] = "0px";
			cntr.Style["height"] = (height - 1) + "px";
			cntr.Style["overflow"] = "hidden";

			GenericControl tbl = cntr.CreateControl("div");
			tbl.Style["height"] = Convert.ToString(1) + "px";
			tbl.Style["width"] = GetCalendarImagesContainerWidth().ToString() + "px";
			tbl.Style["background-color"] = "transparent";
			tbl.Style["position"] = "absolute";
			// In the right-to-left case pages are anchored to the right edge, so x offsets count
			// from the right.
			if (ms.IsRightToLeftCulture)
				tbl.Style["right"] = "0px";
			else
				tbl.Style["left"] = "0px";

			float pgCount = contentWidth * 1f / pageSize.Width;
			bool bIsWholeWidth = pgCount - (int)pgCount == 0;
			// Ceiling of content width over page width. For example, contentWidth 4500 and page
			// width 2000 give 2.25, so three pages with widths 2000, 2000 and 500 from the
			// Math.Min below.
			int pagesW = (int)Math.Ceiling(contentWidth * 1f / pageSize.Width); ;
			for (int k = 0; k < pagesW; k++)
			{
				int pageX = k * pageSize.Width;
				int pageY = 0;

				int pageW = 0;
				int pageH = 0;


				pageW = Math.Min(contentWidth - pageX, pageSize.Width);
				pageH = height;

				string imgGuid = AlfaGuid.New();
				// Only the leftmost page is rendered now; the others get a placeholder source and
				// wait for LoadPages.
				bool bParam = k == 0;
				GenericControl img = CreateCalendarPage(imgGuid, pageX, pageY, pageW, pageH, bParam);

				tbl.Controls.Add(img);
			}
			return cntr;
		}

		private AlfaGanttStyle GanttStyle
		{
			get
			{
				return poGantt.GanttStyle;
			}
		}
		/// <summary>
		/// Positions an absolute img at x,y with size w,h and gives it an id of "gp" plus the guid,
		/// which LoadPages reuses to replace it.
		/// </summary>
		private GenericControl CreateCalendarPage(string aGuid, int x, int y, int w, int h, bool bCreateImage)
		{
			GenericControl img = new GenericControl(owner, "img");

			img.Style["position"] = "absolute";
			img.Style["top"] = Convert.ToString(y) + "px";

			if (ms.IsRightToLeftCulture)
				img.Style["right"] = x.ToString() + "px";
			else
				img.Style["left"] = x.ToString() + "px";

			img.Style["width"] = Convert.ToString(w) + "px";
			img.Style["height"] = Convert.ToString(h) + "px"; ;

			img.ID = "gp" + aGuid;
			img.Attributes["guid"] = aGuid;
			img.ClassName = "gantt_page_calendar";

			if (bCreateImage)
			{
				img.Attributes["page_loaded"] = "true";

				int th = poGantt.FixedWidth;
				// Page x counts from the end of the fixed area, so the diagram rectangle is
				// shifted right by FixedWidth. For example, x 2000 with FixedWidth 300 renders
				// from diagram x 2300; y stays at the page's own value, which is 0 for the
				// calendar band.
				Rectangle r = new Rectangle(x + th, y, w, h);
				string imgPath = GetGanttImage(aGuid, r);
				if (!String.IsNullOrEmpty(imgPath))
					img.Attributes["src"] = imgPath;
				img.Style["user-select"] = "none";
			}
			else
				img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("nil.gif");

			return img;
		}

		/// <summary>
		/// For example, RealSize.Width 5000 and FixedWidth 500 give 5000 - 500 + 1 + 15 = 4516
		/// pixels.
		/// </summary>
		private int GetCalendarImagesContainerWidth()
		{
			int width = poGantt.RealSize.Width - poGantt.FixedWidth + 1 + scrollSize;
			return width;
		}

		// Fixed columns div consist of:
		// - vertical scrollable gantt content, every physical page is represented as an img with x and y overflow clipped, 
		//   overflow is moved by owner div with fixed rows
		// - resizing fixed width block tool
		// - vertical line (timestamp) of current time
		public GenericControl CreateFixedColsDiv(GenericControl aContainer)
        {
            // Here the fixed width includes the admin area width, unlike the calendar and content
            // builders.
            int width = poGantt.FixedWidth + poGantt.GetRealAdminAreaWidth();
            int height = poGantt.FixedHeight;
            int contentWidth = poGantt.RealSize.Width - width;
            int contentHeight = poGantt.RealSize.Height - height;

            GenericControl cntr = aContainer.CreateControl("div");
            cntr.ID = "fxcols_" + PO.Id;
            cntr.ClassName = "gantt_fxcols";

            cntr.Style["position"] = "absolute";
            // The table area starts below the header band and stretches to the bottom; its hidden
            // overflow lets the content area's scrolling be mirrored by moving the table.
            cntr.Style["top"] = height.ToString() + "px";
            cntr.Style["bottom"] = "0px";
            cntr.Style["overflow"] = "hidden";

            GenericControl timeTool = cntr.CreateControl("div");
            timeTool.Style["width"] = "1px";
            timeTool.Style["background-color"] = "transparent";
            timeTool.Style["position"] = "absolute";
            timeTool.Style["left"] = "0px";
            timeTool.Style["top"] = "0px";

            GenericControl tbl = cntr.CreateControl("table");
            tbl.ClassName = "gantt_table";
            tbl.Style["position"] = "absolute";
            tbl.Style["left"] = "0px";
            tbl.Style["top"] = "0px";
            tbl.AddClass(AdjustHeightPresObjClassName);

			AlfaGanttDiagramRowArray rows = poGantt.GanttDiagram.Rows;
			// Non-stacked tables repeat the header column rules, except that the caption col
			// depends on ShowCaption alone.
			if (GanttStyle != AlfaGanttStyle.StackedFlowGantt)
			{
				if (poGantt.TreeLevel > 0)
					for (int i = 0; i < poGantt.TreeLevel; i++)
						tbl.CreateControl("col");

				if (this.ShowCaption)
					tbl.CreateControl("col");

				if (ds != null && endColumns.Count > 0)
					for (int j = 0; j < endColumns.Count; j++)
						tbl.CreateControl("col");

			}
			else
			{
				// Stacked tables use fixed layout with explicit column widths. A lone enterprise
				// milestone row gets one col at the caption width; otherwise each ColumnsWidth
				// entry gives a col, and the table width is their sum, for example 120 + 80 + 100
				// = 300 pixels.
				tbl.Attributes["flat_style"] = "true";
				tbl.Style["table-layout"] = "fixed";
				if (rows.Count > 0)
				{
					if (poGantt.IsEnterpriseMilestoneRow(rows[0]) && rows.Count == 1)
					{
						GenericControl col = tbl.CreateControl("col");
						col.Attributes["width"] = poGantt.CaptionWidth.ToString() + "px";
					}
					else
					{
						var columnsWidth = this.poGantt.ColumnsWidth;
						int controlWidth = 0;
						foreach (var column in columnsWidth)
						{
							GenericControl col = tbl.CreateControl("col");
							var width1 = column.Value;
							col.Attributes["width"] = width1.ToString() + "px";
							controlWidth += width1;
						}
						tbl.Style["width"] = controlWidth.ToString() + "px";
					}
				}
            }            
            // Shared by every row of this table, so in stacked style each ancestor cell is emitted
            // only once and covers later rows through rowspan.
            var handledRows = new HashSet<AlfaGanttDiagramRow>();
            for (int i = 0; i < rows.Count; i++)
            {
                AlfaGanttDiagramRow rr = rows[i];
                // && binds tighter than ||. Non-stacked style starts from level-0 rows and reaches
                // children through the recursion in CreateGanttRow. Stacked style starts from rows
                // whose level is the deepest tree level and from enterprise milestone rows.
                if (
                    rr.Level == 0 && GanttStyle != AlfaGanttStyle.StackedFlowGantt ||
                    GanttStyle == AlfaGanttStyle.StackedFlowGantt && rr.Level + 1 == poGantt.GanttDiagram.TreeLevel ||
                    GanttStyle == AlfaGanttStyle.StackedFlowGantt && poGantt.IsEnterpriseMilestoneRow(rr)
                )
                {
                    CreateGanttRow(tbl, rr, handledRows);
                }
            }
            return cntr;
        }

        /// <summary>
        /// Appends one tr for the row and then, when it is expanded, recurses into its children
        /// right after it. The table therefore lists rows depth-first in display order in both
        /// styles.
        /// </summary>
        void CreateGanttRow(GenericControl table, AlfaGanttDiagramRow aRow, HashSet<AlfaGanttDiagramRow> handledRows)
        {
            GenericControl tr = table.CreateControl("tr");

            tr.Attributes["irow"] = aRow.Index.ToString();
            tr.Attributes["level"] = aRow.Level.ToString();
			tr.Attributes["itemid"] = aRow.ID.ToString();
			// The row height comes from the layout rectangle, so table rows line up with the
			// content page images.
			tr.Style["height"] = aRow.Rectangle.Height.ToString() + "px";

            GenericControl td = null;

            if (GanttStyle == AlfaGanttStyle.StackedFlowGantt)
            {
                td = CreateStackedGanttRow(aRow, tr, table, handledRows);
            }
            else
            {
                if (!aRow.RefImage.Reference.IsEmpty)
                {
                    tr.Attributes["alfaref"] = aRow.RefImage.Reference.ToString();
                    tr.AddClass("ganttds_ref_item");
                }

                // Rows without children are marked "1", so only collapsible rows can ever be "0".
                tr.Attributes["expanded"] = (aRow.IsExpanded || aRow.Rows == null || aRow.Rows.Count == 0) ? "1" : "0";

                if (poGantt.TreeLevel > 0)
                {
                    for (int i = 0; i < poGantt.TreeLevel; i++)
                    {
                        td = tr.CreateControl("td");
                        td.ClassName = "ds_tree_cell";
                        if (i < poGantt.TreeLevel - 1)
                            td.Style["border-right"] = "1px solid transparent";
                        // The toggle icon sits only in the cell of the row's own level, and only
                        // when the row has children.
                        if (aRow.Level == i && aRow.HasChildren)
                        {
                            GenericControl img = td.CreateControl("img");
                            img.ClassName = "tree_sign";
                            img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath(aRow.IsExpanded ? "treeopen.gif" : "treeclosed.gif");
                        }
                    }
                }

                td = CreateDetailedGanttRow(aRow, tr);
            }
            if (aRow.Rows != null && aRow.Rows.Count > 0 && aRow.IsExpanded)
                for (int i = 0; i < aRow.Rows.Count; i++)
                    CreateGanttRow(table, aRow.Rows[i], handledRows);
        }

        /// <summary>
        /// Adds the caption cell and the end-column cells for one non-stacked row and returns the
        /// last cell assigned to td, which can be null when no cell was assigned.
        /// </summary>
        GenericControl CreateDetailedGanttRow(AlfaGanttDiagramRow aRow, GenericControl tr)
        {
            GenericControl td = null;

            // Indent grows by 12 pixels per level; level 2 gives 4 + 24 = 28 pixels.
            int pxPadding = 4 + aRow.Level * 12;

            if (ShowCaption)
            {
                if (!String.IsNullOrEmpty(aRow.Picture))
                {
                    AlfaDataSetCellInfo ci = new AlfaDataSetCellInfo();
                    // The icon height is kept 5 pixels below the row height so it fits inside the
                    // row.
                    ci.HeightRestriction = aRow.Rectangle.Height - 5;
                    ci.IconFilter = new AlfaDsFilter("headerIcon");
                    ci.SubType = AlfaDataSetColSubType.Icon;
                    ci.Data = aRow.Picture;

                    AlfaStrValue vl = new AlfaStrValue(aRow.RefImage.Image);
                    GenericControl cntr = DataSetControl.CreateValueCell(owner.App, tr, ci, vl, false, false);
                    cntr.Style["padding-left"] = pxPadding.ToString() + "px";

                }
                else
                {
                    td = tr.CreateControl("td");
                    td.Style["padding-left"] = pxPadding.ToString() + "px";
                    if (poGantt.IsEnterpriseMilestoneRow(aRow))
                    {
                        // This writes into the row's own data, so the label persists on the row
                        // object and SetupCaptionCell then shows it.
                        aRow.RefImage.Image = !string.IsNullOrEmpty(aRow.Caption) ? aRow.Caption : Tr.Translate("Enterprise Milestones");
                    }
                    SetupCaptionCell(aRow, td, td, false, false);
                } 
            }

            if (ds != null && endColumns.Count > 0)
            {
                // DSRowIndex -1 means the row has no dataset row. It still gets one blank cell per
                // end column in the row color, so the column count stays equal to the header.
                if (aRow.DSRowIndex != -1)
                {
                    AlfaDataSetRow ar = ds[aRow.DSRowIndex];
                    for (int j = 0; j < endColumns.Count; j++)
                    {
                        AlfaValue v = ar[endColumns[j].ColIndex];
                        AlfaDataSetCellInfo ci = AlfaPresentationDataSet.GetWebCellInfo(ds.Info, ar, endColumns[j]);

                        ci.HeightRestriction = aRow.Rectangle.Height - 5;
                        // Each cell is limited to its column's pixel width minus 5, and to the row
                        // height minus 5.
                        ci.WidthRestriction = poGantt.GetColumnPixelWidth(j) - 5;

                        // A cell without its own background takes the row color, while a set row
                        // text color always overrides the cell's text color.
                        if (ci.BgColor == Color.Empty || ci.BgColor == Color.Transparent)
                            ci.BgColor = aRow.Color;

                        if (aRow.TextColor != Color.Transparent && aRow.TextColor != Color.Empty)
                            ci.FgColor = aRow.TextColor;
                        td = DataSetControl.CreateValueCell(owner.App, tr, ci, v, false, true);

                        td.AddClass("gantt_td");
                        td.AddClass("ds_grid");
                    }
                }
                else
                {
                    AlfaDataSetCellInfo ci = new AlfaDataSetCellInfo();
                    ci.BgColor = aRow.Color;
                    AlfaStrValue vl = new AlfaStrValue();
                    for (int j = 0; j < endColumns.Count; j++)
                    {
                        td = DataSetControl.CreateValueCell(owner.App, tr, ci, vl, false, true);

                        td.AddClass("gantt_td");
                        td.AddClass("ds_grid");
                    }
                }
            }
            return td;
        }

        /// <summary>
        /// For a row with a parent, this lays out its whole ancestor chain root-first, emitting a
        /// cell only for ancestors not yet handled. An enterprise milestone row without a parent
        /// gets one centred cell; any other parentless row gets no cells.
        /// </summary>
        GenericControl CreateStackedGanttRow(AlfaGanttDiagramRow aRow, GenericControl tr, GenericControl table, HashSet<AlfaGanttDiagramRow> handledRows)
        {
            GenericControl td = null;

            if (aRow.Parent != null)
            {
                // Create stacked parent hierarchy
                var stack = new List<AlfaGanttDiagramRow>(poGantt.TreeLevel);
                for (var row = aRow;
                    row != null;
                    row = row.Parent)
                {
                    // Inserting at the front reverses the upward walk. For C under B under A, the
                    // list becomes [A, B, C].
                    stack.Insert(0, row);
                }

                for (int i = 0; i < stack.Count; i++)
                {
                    var item = stack[i];

                    // Add returns false for an ancestor already emitted by an earlier row, so only
                    // the first row of a group carries that ancestor's cell and its rowspan.
                    if (handledRows.Add(item))
                    {
                        // Rows with children span CalcRowSpan table rows; leaves span one.
                        var rowSpan = item.Rows.Count > 0 ? poGantt.CalcRowSpan(item) : 1;
                        td = tr.CreateControl("td");
                        var hostNode = td;
                        if (item.TextOrientation == QuanoLix.TextOrientation.TopToBottom || item.TextOrientation == QuanoLix.TextOrientation.LeftToRight)
                        {
                            if (rowSpan > 1)
                            {
                                // Multi-row cells with vertical text get a rotated span sized to
                                // the spanned height; the span, not td, receives the text.
                                hostNode = CreateSpannedCell(td, item, rowSpan, poGantt.ColumnsWidth[item.Level]);
                            }
                            if (item.TextOrientation == TextOrientation.TopToBottom)
                                td.Attributes["bottomtotop"] = "true";
                            else if (item.TextOrientation == TextOrientation.LeftToRight)
                                td.Attributes["toptobottom"] = "true";
                        }
                        else if (item.TextOrientation == TextOrientation.TopToBottom)
                            td.Attributes["alignright"] = "true";
                        else if (item.TextOrientation == TextOrientation.BottomToTop)
                            td.Attributes["alignleft"] = "true";

                        if (rowSpan > 1)
                        {
                            td.Attributes["rowspan"] = rowSpan.ToString();
                        }

                        if (!item.RefImage.Reference.IsEmpty)
                        {
                            td.Attributes["alfaref"] = item.RefImage.Reference.ToString();
                            td.AddClass("ganttds_ref_item");
                        }

                        // A cell whose item and every ancestor are the last child of their parent
                        // gets the bold bottom border, closing off the group.
                        var isLastCell = IsLastCell(item);
                        this.SetupCaptionCell(item, td, hostNode, item.Rows.Count == 0, isLastCell);
                    }
                }
            }
            // Create empty col and unite all items except first
            else if (poGantt.IsEnterpriseMilestoneRow(aRow))
            {
                if (poGantt.GanttDiagram.Rows.Count == 1)
                {
                    table.CreateControl("col");
                }
                var spanCount = Math.Max(1, poGantt.TreeLevel);
                td = tr.CreateControl("td");
                // The cell spans max(1, TreeLevel) columns, so with zero tree levels it still
                // spans one.
                td.InnerText = "Enterprise Milestones";
                td.Attributes["colspan"] = spanCount.ToString();
                td.Attributes["align"] = "center";
            }
            return td;
        }

        /// <summary>
        /// Creates a span whose width equals the spanned height and rotates it by ±90 degrees. For
        /// example, rowSpan 3 with RowHeight 30 gives a 70-pixel span.
        /// </summary>
        GenericControl CreateSpannedCell(GenericControl td, AlfaGanttDiagramRow rr, int rowSpan, int colWidth)
        {
            GenericControl cntr = td.CreateControl("span");
            int remRowHeight = rowSpan * poGantt.RowHeight - 20;
            cntr.Style["width"] = remRowHeight.ToString() + "px";
            string transform = "rotate(";

            if (rr.TextOrientation == TextOrientation.TopToBottom)
            {
                td.Attributes["bottomtotop"] = "true";
                transform += "-90deg)";
            }
            else if (rr.TextOrientation == TextOrientation.LeftToRight)
            {
                td.Attributes["toptobottom"] = "true";
                transform += "90deg)";
            }

            // Rotation turns about the span's centre, which sits at remRowHeight/2 from the left.
            // The shift moves that centre to the column's centre: with remRowHeight 70 and
            // colWidth 40, pixels = -35 + 20 = -15, giving "translateX(-15px) rotate(-90deg)".
            if (colWidth < remRowHeight)
            {
                int pixels = -remRowHeight / 2 + colWidth / 2;
                transform = "translateX(" + pixels + "px) " + transform;
            }

            cntr.Style["transform"] = transform;

            return cntr;
        }

        /// <summary>
        /// Walks up the parent chain and returns false at the first node that is not the last child
        /// of its parent. A root row returns true. For example, B as the last child of A, with A
        /// the last root child, returns true.
        /// </summary>
        private static bool IsLastCell(AlfaGanttDiagramRow rr)
        {
            for (var item = rr; item.Parent != null; item = item.Parent)
            {
                if (item.Parent.Rows[item.Parent.Rows.Count - 1] != item)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Styles td and puts the picture and text into txtSpan, which is either td itself or the
        /// rotated span inside it.
        /// </summary>
        void SetupCaptionCell(AlfaGanttDiagramRow aRow, GenericControl td, GenericControl txtSpan, bool isLastLevel, bool boldBorder)
        {
            td.AddClass("gantt_td");
            if (GanttStyle == AlfaGanttStyle.StackedFlowGantt && !String.IsNullOrEmpty(aRow.Picture))
            {
                var imgSpan = txtSpan.CreateControl("img");
                imgSpan.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath(aRow.Picture, AlfaIconType.Medium);
                imgSpan.Attributes["_himg"] = String.Empty;
            }

            if (!String.IsNullOrEmpty(aRow.RefImage.Image))
            {
                // The image text is HTML-encoded before insertion; an empty text gives a
                // non-breaking space so the cell has content.
                LiteralControl text = new LiteralControl(AlfaHtmlUtility.HtmlEncodeText(aRow.RefImage.Image));
                txtSpan.Controls.Add(text);
            }
            else txtSpan.InnerHtml = "&nbsp;";

            // Transparent or empty colors leave the CSS untouched, so stylesheet colors apply.
            if (aRow.Color != Color.Transparent && aRow.Color != Color.Empty)
                td.Style["background-color"] = ColorTranslator.ToHtml(aRow.Color);

            if (aRow.TextColor != Color.Transparent && aRow.TextColor != Color.Empty)
                td.Style["color"] = ColorTranslator.ToHtml(aRow.TextColor);

            // Leaf cells are vertically centred; group cells align to the top of their spanned
            // area.
            td.Style["vertical-align"] = isLastLevel ? "middle" : "top";
            if (this.GanttStyle == AlfaGanttStyle.StackedFlowGantt && boldBorder)
            {
                td.Style["border-bottom"] = "3px solid transparent";
            }
        }

        // Fixed div consist of:
        // - x and y scrollable gantt content, every physical page is represented as an img with x and y overflow clipped, 
        //   overflow is moved by owner div with fixed columns
        // - invisible image map which represent active area of x or y image(s)
        GenericControl CreateContentDiv(GenericControl aContainer)
        {
            int width = poGantt.FixedWidth;
            int height = poGantt.FixedHeight;
            int contentWidth = poGantt.RealSize.Width - width;
            int contentHeight = poGantt.RealSize.Height - height;

            GenericControl cntr = aContainer.CreateControl("div");
            cntr.ID = "cont_" + PO.Id;
            cntr.ClassName = "gantt_content";

            cntr.Style["position"] = "absolute";
            // Non-Mozilla browsers overlap the header by one pixel.
            int top = adjustHeightOfContent ? height : height - 1;
            cntr.Style["top"] = top.ToString() + "px";
            cntr.Style["bottom"] = "0px";
            cntr.Style["overflow"] = "auto";

            // The today offset is sent only when the layout yields a non-negative value, with
            // invariant formatting.
            if (poGantt.LayoutTodayOffset >= 0)
                cntr.Attributes["todayOffset"] = poGantt.LayoutTodayOffset.ToString(NumberFormatInfo.InvariantInfo);

            // Provide smooth scrolling on mobile devices
            if (owner.IsMobileBrowser)
            {
                cntr.Style["-webkit-overflow-scrolling"] = "touch";
                cntr.Style["overflow"] = "scroll";
            }

            GenericControl cont = cntr.CreateControl("div");

            cont.Style["position"] = "relative";
            // The inner div is one pixel larger than the content in each direction, the same size
            // as the overlay image below.
            cont.Style["width"] = (contentWidth + 1).ToString() + "px";
            cont.Style["height"] = (contentHeight + 1).ToString() + "px";

            // Pages form a grid. For example, content of 4500 by 2500 with 2000 by 2000 pages
            // gives 3 by 2 = 6 images, built column by column, and only page (0,0) is rendered
            // now.
            int pagesW = (int)Math.Ceiling(contentWidth * 1f / pageSize.Width);
            int pagesH = (int)Math.Ceiling(contentHeight * 1f / pageSize.Height);
            int tph = 0;

            for (int i = 0; i < pagesW; i++)
            {
                string rowNum = (i + 1).ToString(NumberFormatInfo.InvariantInfo);
                for (int j = 0; j < pagesH; j++)
                {
                    int pageX = i * pageSize.Width;
                    int pageY = j * pageSize.Height;

                    int pageW = Math.Min(contentWidth - pageX, pageSize.Width);
                    int pageH = Math.Min(contentHeight - pageY, pageSize.Height);

                    string imgGuid = AlfaGuid.New();

                    bool bParam = i == 0 && j == 0;
                    GenericControl img = CreateContentPage(imgGuid, pageX, pageY, pageW, pageH, bParam);
                    // data-img-row holds i + 1, the one-based horizontal page index, on every page
                    // of that page column.
                    img.Attributes["data-img-row"] = rowNum;

                    cont.Controls.Add(img);
                    // Only the first page column is summed. In the example this is 2000 + 500 =
                    // 2500, the full content height.
                    if (i == 0)
                        tph += pageH;
                }
            }
            this.totalPagesHeight = tph;

            // An overlay image covers the whole content area on top of the pages and routes clicks
            // and hovers through the image map named by areaMapGuid.
            GenericControl backImg = cont.CreateControl("img");
            backImg.Style["position"] = "absolute";
            backImg.Style["top"] = "0px";
            backImg.Style["left"] = "0px";

            backImg.Style["width"] = (contentWidth + 1).ToString() + "px";
            backImg.Style["height"] = (contentHeight + 1).ToString() + "px";
            backImg.Style["background-color"] = "transparent";

            backImg.Attributes["src"] = "data:image/gif;base64,R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7";

            string areaMapGuid = AlfaGuid.New();
            backImg.Attributes["usemap"] = "#" + areaMapGuid;
            // The map is created after the overlay image in the same parent.
            CreateContentMap(cont, areaMapGuid);

            return cntr;
        }

        /// <summary>
        /// Optional adjusted top and height from LoadPages replace y and h for positioning only;
        /// the rendered rectangle still uses the original values.
        /// </summary>
        GenericControl CreateContentPage(string aGuid, int x, int y, int w, int h, bool bCreateImage, double? anAdjustedY = null, double? anAdjustedHeight = null)
        {
            GenericControl img = new GenericControl(owner, "img");

            img.ClassName = "gantt_page_content";
            img.ID = "gp" + aGuid;
            img.Attributes["guid"] = aGuid;
            img.Style["position"] = "absolute";

            double top = anAdjustedY ?? y;
            // Doubles are formatted with the invariant culture so values such as 12.5 keep a dot
            // in CSS.
            img.Style["top"] = top.ToString(CultureInfo.InvariantCulture) + "px";
            if (ms.IsRightToLeftCulture)
                img.Style["right"] = x.ToString() + "px";
            else
                img.Style["left"] = x.ToString() + "px";
            img.Style["width"] = Convert.ToString(w) + "px";
            double height = anAdjustedHeight ?? h;
            img.Style["height"] = height.ToString(CultureInfo.InvariantCulture) + "px";

            if (bCreateImage)
            {
                int width = poGantt.FixedWidth;
                int hght = poGantt.FixedHeight;

                img.Attributes["page_loaded"] = "true";

                // Content coordinates are shifted by both fixed sizes into diagram coordinates,
                // and one extra pixel of height is rendered. For example, x 2000, y 0 and 2000 by
                // 2000 with a fixed area of 300 by 60 give the rectangle (2300, 60, 2000, 2001).
                Rectangle r = new Rectangle(x + width, y + hght, w, h + 1);
                string imgPath = GetGanttImage(aGuid, r);
                if (!String.IsNullOrEmpty(imgPath))
                {
                    img.Attributes["src"] = imgPath;
                }
                img.Style["user-select"] = "none";
            }

            // Both attributes are written whether or not the page is rendered; original-rect keeps
            // the unadjusted x, y, w and h.
            img.Attributes[originalRectAttributeName] = String.Join(",", new object[] { x, y, w, h });
            img.Attributes[adjustedYAttributeName] = String.Join(",", new object[] { top.ToString(CultureInfo.InvariantCulture), height.ToString(CultureInfo.InvariantCulture) });

            return img;
        }

        // Image map is represent physical gantt content as JS object  
        // Note: Since Chrome 47, img should be inserted before applying or changing image maps (i.e. do not use "innerHtml=..." because <img> and <map> are concatenated first)          
        public void CreateContentMap(GenericControl aParent, string aGuid)
        {
            GenericControl gm = aParent.CreateControl("map");

            gm.Name = aGuid;

            int x = poGantt.FixedWidth;
            int y = poGantt.FixedHeight;

            int contentWidth = poGantt.RealSize.Width - poGantt.FixedWidth;

            for (int i = 0; i < poGantt.GanttDiagram.Rows.Count; i++)
            {
                AlfaGanttDiagramRow rr = poGantt.GanttDiagram.Rows[i];

                // Items are added last to first. A browser uses the first area in document order
                // that contains the point, so a later item wins where items overlap.
                for (int j = rr.Items.Count - 1; j >= 0; j--)
                {
                    AlfaGanttItem item = rr.Items[j];
                    // Subtracting FixedWidth and FixedHeight turns diagram coordinates into
                    // content-area coordinates.
                    Rectangle r = new Rectangle(item.VisualRect.Left - x, item.VisualRect.Top - y, item.VisualRect.Width, item.VisualRect.Height);

                    if (item.ItemType == AlfaGanttItemType.Rectangle)
                        r.Height = 4;
                    else if (item.ItemType == AlfaGanttItemType.StartEndLine)
                    {
                        // Start-end lines are shifted left by half their width around their
                        // original x.
                        r.X = r.X - r.Width / 2;
                    }

                    GenericControl aa = gm.CreateControl("area");
                    aa.Attributes["class"] = "item_area";
                    aa.Attributes["shape"] = "rect";
                    // Milestone areas are moved down by half the labelling row increment.
                    int offset = poGantt.GanttLabellingObj.rowIncrement / 2;
                    if (ms.IsRightToLeftCulture)
                    {
                        // In the right-to-left case x is mirrored across the content width. For
                        // example, with contentWidth 4000, Left 100 and Right 250 become 3750 and
                        // 3900. Coords are written only for Rectangle and Milestone items.
                        if (item.ItemType == AlfaGanttItemType.Rectangle)
                        {
                            string coords = String.Format("{0},{1},{2},{3}", contentWidth - r.Right, r.Top, contentWidth - r.Left, r.Bottom);
                            aa.Attributes["coords"] = coords;
                        }
                        if (item.ItemType == AlfaGanttItemType.Milestone)
                        {
                            aa.Attributes["coords"] = String.Format("{0},{1},{2},{3}", contentWidth - r.Right, r.Top + offset, contentWidth - r.Left, r.Bottom + offset);

                        }
                    }
                    else
                    {
                        if (item.ItemType == AlfaGanttItemType.Rectangle)
                        {
                            string coords = String.Format("{0},{1},{2},{3}", r.Left, r.Top, r.Right, r.Bottom);
                            aa.Attributes["coords"] = coords;
                        }

                        if (item.ItemType == AlfaGanttItemType.Milestone)
                        {
                            aa.Attributes["coords"] = String.Format("{0},{1},{2},{3}", r.Left, r.Top + offset, r.Right, r.Bottom + offset);
                        }
                    }
                    aa.Style["cursor"] = "pointer";

                    aa.Attributes["itemid"] = item.ID.ToString();
                    aa.Attributes["alfaref"] = item.RefImage.Reference.ToString();
                    string s = item.RefImage.Image;
                    // A non-empty hint replaces the reference image text as the tooltip.
                    if (!String.IsNullOrEmpty(item.Hint))
                        s = item.Hint;
                    aa.Attributes["title"] = s;
                }
            }

            for (int i = 0; i < poGantt.GanttDiagram.Connections.Count; i++)
            {
                AlfaGanttConnection itemConn = poGantt.GanttDiagram.Connections[i];
                // Connections use the full visual rectangle, with no height or offset change.
                Rectangle r = new Rectangle(itemConn.VisualRect.Left - x, itemConn.VisualRect.Top - y, itemConn.VisualRect.Width, itemConn.VisualRect.Height);

                GenericControl aa = gm.CreateControl("area");
                aa.Attributes["class"] = "item_area";
                aa.Attributes["shape"] = "rect";
                if (ms.IsRightToLeftCulture)
                    aa.Attributes["coords"] = String.Format("{0},{1},{2},{3}", contentWidth - r.Right, r.Top, contentWidth - r.Left, r.Bottom);
                else
                    aa.Attributes["coords"] = String.Format("{0},{1},{2},{3}", r.Left, r.Top, r.Right, r.Bottom);
                aa.Style["cursor"] = "pointer";

                aa.Attributes["itemid"] = itemConn.ID.ToString();
                aa.Attributes["alfaref"] = itemConn.RefImage.Reference.ToString();
                string s = itemConn.RefImage.Image;
                if (!String.IsNullOrEmpty(itemConn.Hint))
                    s = itemConn.Hint;
                aa.Attributes["title"] = s;
            }
        }

        /// <summary>
        /// Renders only the Gantt drawing, without selection marks, for the given diagram rectangle
        /// and saves it under the guid. It returns the saved path, or null when no bitmap is
        /// produced. The converter and the bitmap are disposed by the using blocks.
        /// </summary>
        string GetGanttImage(string aGuid, Rectangle aRect)
        {
            using (GanttDiagramConverter gdc = new GanttDiagramConverter(poGantt))
            {
                gdc.DrawSelection = false;
                gdc.DrawGanttOnly = true;

                using (var bm = (Bitmap)gdc.GetBitmap(aRect))
                {
                    if (bm != null)
                        return SaveBitmap(bm, aGuid);
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// A focusable 100 by 30 div, reachable by tab through tabindex 0, created inside the
        /// content area.
        /// </summary>
        public GenericControl CreateItemSelector(GenericControl aParentDiv)
        {
            GenericControl cntr = aParentDiv.CreateControl("div");
            cntr.ClassName = "gantt_item_selector";
            cntr.Style["width"] = "100px";
            cntr.Style["height"] = "30px";
            cntr.Attributes["tabindex"] = "0";
            return cntr;
        }

        /// <summary>
        /// Same focusable 100 by 30 div, created inside the row table area.
        /// </summary>
        public GenericControl CreateRowSelector(GenericControl aParentDiv)
        {
            GenericControl cntr = aParentDiv.CreateControl("div");
            cntr.ClassName = "ds_content_selector";
            cntr.Style["width"] = "100px";
            cntr.Style["height"] = "30px";
            cntr.Attributes["tabindex"] = "0";
            return cntr;
        }

        /// <summary>
        /// Applies a node toggle or an expand level from the event argument, then rebuilds the
        /// whole control whatever the event type. A non-numeric argument or an out-of-range row
        /// index leaves the diagram unchanged.
        /// </summary>
        public bool HandleTreeEvent(PresentationEvent ev)
        {
            if (ev.Type == PresentationEventType.Gantt_ToggleNode)
            {
                try
                {
                    int row = int.Parse((string)ev.Arg);
                    if (row >= 0 && row < poGantt.GanttDiagram.Rows.Count)
                    {
                        poGantt.OnToggleGanttRow(row);
                    }
                }
                catch { }
            }
            if (ev.Type == PresentationEventType.Gantt_TreeLevel)
            {
                try
                {
                    int level = int.Parse((string)ev.Arg);
                    poGantt.SetExpandLevel(level);
                }
                catch { }
            }

            // Looks up the settings for this diagram, creating and storing them when missing, and
            // records the current time unit as the step.
            var key = GanttWebSettings.CreateHashKey(poGantt);
            GanttWebSettings ws = (GanttWebSettings)owner.App.SettingsHash[key];

            if (ws == null)
                ws = new GanttWebSettings();

            Owner.App.SettingsHash[key] = ws;

			ws.Step = (int)poGantt.TimeUnit;
            bPOTool = true;
            // Rebuilds without the reveal animation, queues the HTML as the control's inner HTML
            // and then adds the script, which reads the newly computed page height total.
            bAnimate = false;
            CreateContent(false);
            var pco = Owner.AddContentObject(ID, this, "", HtmlInsertType.InnerHtml);
            pco.HtmlSourceType = HtmlSourceType.InnerHtml;
            AddEmbededScripts();
            // Marks the event as handled.
            ev.Type = PresentationEventType.None;
            return true;
        }

        /// <summary>
        /// Changes the time unit by one step, or sets it to Month or Year, then saves and rebuilds.
        /// At a limit, or when already at Month for original size, it returns false without
        /// rebuilding. Other event types rebuild with the unit unchanged.
        /// </summary>
        public bool HandleZoomEvent(PresentationEvent ev)
        {
            var itemID = ev.XmlAttributes["selectedItem"];

            switch (ev.Type)
            {
                case PresentationEventType.SystemAction_ZoomOut:
                    if (poGantt.GanttDiagram.TimeUnit > AlfaGanttTimeUnit.Day)
                        poGantt.GanttDiagram.TimeUnit--;
                    else
                        return false;
                    break;

                case PresentationEventType.SystemAction_ZoomIn:
                    if (poGantt.GanttDiagram.TimeUnit < AlfaGanttTimeUnit.Year)
                        poGantt.GanttDiagram.TimeUnit++;
                    else
                        return false;
                    break;

                case PresentationEventType.SystemAction_OriginalSize:
                    if (poGantt.GanttDiagram.TimeUnit != AlfaGanttTimeUnit.Month)
                        poGantt.GanttDiagram.TimeUnit = AlfaGanttTimeUnit.Month;
                    else
                        return false;
                    break;

                case PresentationEventType.SystemAction_Fit2Window:
                    poGantt.GanttDiagram.TimeUnit = AlfaGanttTimeUnit.Year;
                    break;
            }

            poGantt.SaveRunTimeSettings();

            bPOTool = true;
            CreateContent(false);
            var pco = Owner.AddContentObject(ID, this, "", HtmlInsertType.InnerHtml);
            pco.HtmlSourceType = HtmlSourceType.InnerHtml;
            // The root control is marked for disposal, and the rebuild keeps the current animation
            // setting.
            pco.DisposeRoot = true;
            AddEmbededScripts();
            return true;
        }
        #endregion

        /// <summary>
        /// Renders the page rectangles listed as page elements in the event XML and queues each one
        /// to replace the placeholder img that has the same "gp" plus guid id. A missing or
        /// non-numeric x, y, w or h makes int.Parse throw, which stops processing of the remaining
        /// pages.
        /// </summary>
        public void LoadPages(PresentationEvent ev)
        {
            XmlNodeList nl = ev.XmlDocument.GetElementsByTagName("page");
            if (nl.Count == 0)
                return;

            int x = poGantt.FixedWidth;
            int y = poGantt.FixedHeight;

            int contentWidth = poGantt.RealSize.Width - x;
            int contentHeight = poGantt.RealSize.Height - y;

            for (int i = 0; i < nl.Count; i++)
            {
                XmlElement xe = (XmlElement)nl[i];

                string imgGuid = xe.GetAttribute("guid");

                string cl = xe.GetAttribute("class");
                int xx = int.Parse(xe.GetAttribute("x"));
                int yy = int.Parse(xe.GetAttribute("y"));
                int w = int.Parse(xe.GetAttribute("w"));
                int h = int.Parse(xe.GetAttribute("h"));

                if (xx < 0 || yy < 0)
                    continue;

                // Pages never exceed the page size nor the extent of the diagram
                w = Math.Min(w, Math.Min(pageSize.Width, contentWidth - xx));
                // Content pages are clamped by the page height and the remaining content height;
                // calendar pages are clamped by FixedHeight.
                if (cl.Equals("gantt_page_content"))
                    h = Math.Min(h, Math.Min(pageSize.Height, contentHeight - yy));
                else
                    h = Math.Min(h, y);

                // A page with no size left after clamping is skipped.
                if (w <= 0 || h <= 0)
                    continue;

                if (cl.Equals("gantt_page_content"))
                {
                    double? adjustedY = null;
                    double? adjustedHeight = null;
                    var adjustAttribute = xe.GetAttribute(adjustedYAttributeName);
                    if (!String.IsNullOrEmpty(adjustAttribute))
                    {
                        // The adjusted-y value is "top,height" in invariant format, as written by
                        // CreateContentPage.
                        var adjusted = adjustAttribute.Split(',');
                        adjustedY = double.Parse(adjusted[0], CultureInfo.InvariantCulture);
                        adjustedHeight = double.Parse(adjusted[1], CultureInfo.InvariantCulture);
                    }
                    GenericControl img = CreateContentPage(imgGuid, xx, yy, w, h, true, adjustedY, adjustedHeight);

                    ContentObject cntrObj = owner.AddContentObject(img.ID, img, "");
                    cntrObj.HtmlInsertType = HtmlInsertType.OuterHtml;
                }
                else
                {
                    GenericControl img = CreateCalendarPage(imgGuid, xx, yy, w, h, true);

                    ContentObject cntrObj = owner.AddContentObject(img.ID, img, "");
                    cntrObj.HtmlInsertType = HtmlInsertType.OuterHtml;
                }
            }
        }

        /// <summary>
        /// Applies a selection to the event's sender diagram: by item id when one is given,
        /// otherwise by the trimmed reference in the event result, otherwise by clearing it. It
        /// then saves the settings and, when there is a toolbar, queues its enabler script.
        /// </summary>
        public static void CommitSelection(IContentProvider cp, PresentationEvent ev)
        {
            AlfaPresentationGanttDiagram gantt = (AlfaPresentationGanttDiagram)ev.Sender;

            if (gantt == null)
                return;

            AlfaReference r = AlfaReference.Empty;
            string selItem = ev.XmlAttributes["itemid"];

            if (!String.IsNullOrEmpty(selItem))
                gantt.SetSelection(selItem);
            else
            {
                if (!String.IsNullOrEmpty(ev.Result))
                {
                    r = new AlfaReference(ev.Result.Trim());
                    gantt.SetSelection(new AlfaRefArray(r));
                }
                else
                {
                    gantt.SetSelection(new AlfaRefArray());
                }
            }

            SaveSettings(cp, gantt);

            if (gantt.HasToolBar)
            {
                string scr = POToolBar.GetEnablerScript(cp, gantt);
                cp.AddContentObject("", null, scr);
            }
        }
		#region Private Methods

		/// <summary>
		/// When animation is on, gives the control the zero-width clip and the one-second
		/// transition; otherwise it changes nothing.
		/// </summary>
		private void au(GenericControl aControl)
		{
			if (bAnimate)
			{
				aControl.Style["clip-path"] = animationClipPathStart;
				aControl.Style["transition"] = animationTransition;
			}
		}

		#endregion
	}
}

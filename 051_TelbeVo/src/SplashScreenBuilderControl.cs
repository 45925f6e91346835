/*
 * Builds the HTML and client script for a splash screen designer: a toolbar across the top, a
 * design pane on the left and a property grid docked on the right. CreateContent lays out the
 * panes and, when asked, queues a script that creates the client SplashScreenBuilder object under
 * a variable derived from the builder's Id. Every element id and every script call comes from that
 * same Id. Later partial updates from HandlePresentationResponse can therefore replace the design
 * pane, page div or property grid by id and call methods on the same client variable. The page is
 * drawn as a table whose cells carry position, span and resize attributes.
 */
using System;
using System.Globalization;
using System.Drawing;
using AlfaCore;
using QuanoLix;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
    /// <summary>
    /// Web control for one splash screen builder object. The constructor casts the wrapped
    /// presentation object to the builder type, so any other object type fails there.
    /// </summary>
    public class SplashScreenBuilderControl : POControl
    {
        /// <summary>
        /// Attribute the client reads to tell which kind of element it is on; its value is always
        /// the name of a SelectionType member (DesignPane, PagePane or ViewCtrl).
        /// </summary>
        private const string SelTypeClientAttibuteName = "seltype";
        /// <summary>
        /// Builder being edited, set once in the constructor and read by the layout and script
        /// methods.
        /// </summary>
        private PrideRen.AlfaPresentationSplashScreenBuilder poBuilder = null;

        private GenericControl toolbarPane = null;
        private GenericControl leftPane = null;
        private GenericControl rightPane = null;

        /// <summary>
        /// Toolbar height in pixels; the left and right panes use the same value as their top
        /// offset, so they start just below the toolbar.
        /// </summary>
        private int toolbarHeight = 31;

        #region Constructors

        public SplashScreenBuilderControl(IContentProvider anOwner, AlfaPresentationObject anObj)
            : base(anOwner, anObj)
        {
            AddClass("ss_builder_control");

            // A direct cast: a presentation object of any other type throws InvalidCastException
            // here.
            poBuilder = (PrideRen.AlfaPresentationSplashScreenBuilder)anObj;
            // The control id and the client variable both come from the builder Id. For example,
            // Id "b1" gives control id "b1" and variable "js_b1".
            this.ID = anObj.Id;
            this.varName = GetVarName(poBuilder);
        }

        #endregion // Constructors


        protected void AddEmbededScripts()
        {
            if (poBuilder != null)
            {
                // With Id "b1" this queues js_b1 = new SplashScreenBuilder("js_b1", "b1", "b1").
                // It must be queued before SelectDesignPane, whose script calls a method on that
                // variable.
                string strContent = string.Format("{0} = new SplashScreenBuilder(\"{0}\", \"{1}\", \"{2}\");", varName, poBuilder.Id, this.ID);
                owner.AddContentObject("",null,strContent);
                // Starts the client with the design pane selected.
                SelectDesignPane(owner,poBuilder);
            }
        }

        /// <summary>
        /// Queues two calls on the client object, one per line: one sets up mouse events and the
        /// other positions the control divs. HandlePresentationResponse calls this after it
        /// replaces the design pane or page div, so the newly inserted markup is set up again.
        /// </summary>
        private static void AddClientSetupMouseEventsScript(IContentProvider anOwner, PrideRen.AlfaPresentationSplashScreenBuilder aBuilder)
        {
            string scripts = GetVarName(aBuilder) + ".SetupMouseEvents()" + Environment.NewLine;
            scripts += GetVarName(aBuilder) + ".PositionCtrlDivs()";
            anOwner.AddContentObject("",null,scripts);
        }

        public override  void CreateContent(bool bInsertScript)
        {
            // The layout is always built; the constructor script and the initial selection are
            // queued only when bInsertScript is true.
            CreateLayout();
            if (bInsertScript)
            {
                AddEmbededScripts();
            }
        }

        /// <summary>
        /// Creates the toolbar, left and right panes as absolutely positioned divs and hands the
        /// left and right panes to the docking helper. It then fills the toolbar, design pane and
        /// property grid in that order.
        /// </summary>
        public void CreateLayout()
        {
            this.toolbarPane = this.CreateControl("div");
            this.toolbarPane.ID = GetMainToolbarPaneId(this.poBuilder);
            this.toolbarPane.Style["position"] = "absolute";
            this.toolbarPane.Style["left"] = "0px";
            this.toolbarPane.Style["top"] = "0px";
            this.toolbarPane.Style["right"] = "0px";
            this.toolbarPane.Style["height"] = this.toolbarHeight.ToString(CultureInfo.InvariantCulture) + "px";
            this.toolbarPane.AddClass("aql_tb_pane");

            // Fixed width in pixels given to the docking helper for the property grid pane.
            int rightPaneWidth = 380;
            this.leftPane = this.CreateControl("div");
            this.leftPane.ID = this.poBuilder.Id + "_leftPane";
            this.leftPane.Style["position"] = "absolute";
            this.leftPane.Style["top"] = this.toolbarHeight.ToString(CultureInfo.InvariantCulture) + "px";
            this.leftPane.Style["bottom"] = "0px";

            string rightPaneId = GetRightPaneId(this.poBuilder);
            this.rightPane = this.CreateControl("div");
            this.rightPane.ID = rightPaneId;
            this.rightPane.Style["position"] = "absolute";
            this.rightPane.Style["top"] = this.toolbarHeight.ToString(CultureInfo.InvariantCulture) + "px";
            this.rightPane.Style["bottom"] = "0px";

            // The left and right panes get only vertical offsets above; their horizontal placement
            // is left to this docking call, with the left pane as the fill control and the right
            // pane docked right at 380 pixels.
            DockedControlsArry dcs = new DockedControlsArry(this.owner);
            dcs.AddFillControl(this.leftPane, false, true);
            dcs.AddDockedControl(this.rightPane, VSPanelDocking.Right, rightPaneWidth);
            DockingSupport.DockControls(this, dcs);

            this.CreateMainToolbar();

            // Uses the same static method that HandlePresentationResponse calls to rebuild the
            // pane, so first render and later updates produce the same markup and id.
            GenericControl desPane = CreateDesignPane(owner, this.poBuilder);
             this.leftPane.Controls.Add(desPane);

            CreatePropGridPane(owner, this.poBuilder, this.rightPane);
        }

        /// <summary>
        /// Client variable name for the builder, for example "js_b1". Every script in this class
        /// calls into it, so it must match the variable assigned in AddEmbededScripts.
        /// </summary>
        private static string GetVarName(PrideRen.AlfaPresentationSplashScreenBuilder poBuilder)
        {
            return "js_" + poBuilder.Id;
        }
        /// <summary>
        /// Each element id is the builder Id plus a fixed suffix, so the ids differ between
        /// builders on one page and a partial update can address each element.
        /// </summary>
        private static string GetMainToolbarPaneId(PrideRen.AlfaPresentationSplashScreenBuilder poBuilder)
        {
            return poBuilder.Id + "_mainTollbarPanePane";
        }

        private static string GetDesignPaneId(PrideRen.AlfaPresentationSplashScreenBuilder poBuilder)
        {
            // This id is the target that HandlePresentationResponse replaces when it rebuilds the
            // whole design pane.
            return poBuilder.Id + "desPane";
        }

        private static string GetPageDivId(PrideRen.AlfaPresentationSplashScreenBuilder poBuilder)
        {
            // This id is the target replaced when only the page div is rebuilt.
            return poBuilder.Id + "pageDiv";
        }

        private static string GetLayoutGridId(PrideRen.AlfaPresentationSplashScreenBuilder poBuilder)
        {
            return poBuilder.Id + "layoutGrid";
        }
        private static string GetPagesComboId(PrideRen.AlfaPresentationSplashScreenBuilder poBuilder)
        {
            return poBuilder.Id + "pagescombo";
        }
        private static string GetPropertyGridId(PrideRen.AlfaPresentationSplashScreenBuilder poBuilder)
        {
            return poBuilder.Id + "propGrid";
        }

        private static string GetRightPaneId(PrideRen.AlfaPresentationSplashScreenBuilder poBuilder)
        {
            return poBuilder.Id + "_rightPane";
        }

        /// <summary>
        /// Builds the design pane: a "Pages:" row with a combobox of the builder's pages, followed
        /// by the current page div. It is static, so a response can rebuild it without a control
        /// instance. Both the mousedown handler and the combobox change handler call back into the
        /// client builder variable.
        /// </summary>
        public static GenericControl CreateDesignPane(IContentProvider anOwner, PrideRen.AlfaPresentationSplashScreenBuilder aBuilder)
        {
            GenericControl desPane = new GenericControl(anOwner, "div");
            desPane.AddClass("ssb_design_pane");
            desPane.AddClass("ssb_selectable");
            desPane.ID = GetDesignPaneId(aBuilder);
            // Marks the pane with the DesignPane selection type, which lets the client tell the
            // pane apart from page and control elements.
            desPane.Attributes[SelTypeClientAttibuteName] = PrideRen.AlfaPresentationSplashScreenBuilder.SelectionType.DesignPane.ToString();
            string varName = GetVarName(aBuilder);
            desPane.Attributes["onmousedown"] = varName + ".DesignDivMouseDown(event)";

            GenericControl tbl = desPane.CreateControl("table");
            tbl.AddClass("ssb_cmbtbl");
            GenericControl tr = tbl.CreateControl("tr");
            GenericControl td = tr.CreateControl("td");
            td.InnerText = Tr.Translate("Pages:");
            td = tr.CreateControl("td");
            Combobox cmb = new Combobox(anOwner);
            td.Controls.Add(cmb);
            cmb.ID = GetPagesComboId(aBuilder);
            // A single page with an empty caption leaves nothing to choose, so the combobox stays
            // empty and disabled. In every other case each page is listed.
            if (aBuilder.Pages.Count == 1 && aBuilder.CurrentPage.Caption == "")
                cmb.Disabled = true;
            else
            {
                for (int i = 0; i < aBuilder.Pages.Count; ++i)
                {
                    SplashScreenPage page = aBuilder.Pages[i];
                    // The item value is the page index as an invariant string, such as "0", "1" or
                    // "2". The item whose page is CurrentPage by reference is marked selected.
                    ValuePair pair = cmb.Items.AddItem(page.ShowString, i.ToString(CultureInfo.InvariantCulture));
                    if (object.ReferenceEquals(aBuilder.CurrentPage, page))
                        pair.Selected = true;
                }
            }

            // Set before CreateContent renders the combobox, so the rendered combobox carries the
            // handler name.
            cmb.ClientSelChangedFuncName = varName + ".ComboSelChanged";
            cmb.CreateContent(true);

            GenericControl pageDiv = CreatePageDiv(anOwner, aBuilder);
            desPane.Controls.Add(pageDiv);

            return desPane;
        }

        /// <summary>
        /// Renders the current page. It creates one div per view control showing its caption, a
        /// hidden resize div, and a grid table with one column per width unit and one row per
        /// height unit. Cells covered by another control's span are skipped, so colspan and rowspan
        /// place each control once.
        /// </summary>
        public static GenericControl CreatePageDiv(IContentProvider anOwner, PrideRen.AlfaPresentationSplashScreenBuilder aBuilder)
        {

            GenericControl rtrn = new GenericControl(anOwner, "div");
            rtrn.ID = GetPageDivId(aBuilder);
            rtrn.AddClass("ssb_page");
            rtrn.AddClass("ssb_selectable");
            rtrn.Attributes[SelTypeClientAttibuteName] = PrideRen.AlfaPresentationSplashScreenBuilder.SelectionType.PagePane.ToString();

            GenericControl ctrlsDiv = rtrn.CreateControl("div");

            for (int i = 0; i < aBuilder.CurrentPage.Controls.Count; ++i)
            {
                PrideRen.SplashScreenViewControl viewCtrl = aBuilder.CurrentPage.Controls[i];
                GenericControl ctrlDiv = ctrlsDiv.CreateControl("div");
                ctrlDiv.AddClass("ssb_ctrl_div");
                // The div id comes from the control's Left and Top. It matches the ctrl_div
                // attribute its table cell gets below, which links the cell to the div.
                ctrlDiv.ID = GetCtrlDivId(viewCtrl);
                ctrlDiv.Attributes["name"] = viewCtrl.Def.Name;
                // Characters that are invalid in XML are removed from the caption before it
                // becomes element text.
                ctrlDiv.InnerText = StringExtensions.CleanInvalidXmlChars(viewCtrl.Caption);
                ctrlDiv.Attributes[SelTypeClientAttibuteName] = PrideRen.AlfaPresentationSplashScreenBuilder.SelectionType.ViewCtrl.ToString();
            }
            GenericControl resizeDiv = ctrlsDiv.CreateControl("div");
            resizeDiv.AddClass("ssb_resize_div");
            // The resize div starts hidden.
            resizeDiv.Style["display"] = "none";


            GenericControl tbl = ctrlsDiv.CreateControl("table");
            ctrlsDiv.Controls.Add(tbl);
            tbl.AddClass("ssb_table");

            tbl.ID = aBuilder.Id + "_ssb_table";
            // These page-wide flags tell the client whether the page allows dragging or resizing
            // at all.
            if (aBuilder.CurrentPage.HasDragDropTargetCells())
                tbl.Attributes["sscandrag"] = "true";
            if (aBuilder.CurrentPage.HasResizableControls())
                tbl.Attributes["sscanresize"] = "true";
            // grid_size holds "width:height" of the page grid, for example "4:3".
            tbl.Attributes["grid_size"] = aBuilder.CurrentPage.Size.Width.ToString(CultureInfo.InstalledUICulture) + ":" + aBuilder.CurrentPage.Size.Height.ToString(CultureInfo.InstalledUICulture);

            // Integer division gives whole percents: a width of 3 gives "33", so each of the three
            // columns is 33%, and a width of 4 gives 25%.
            string sColWdt = (100 / aBuilder.CurrentPage.Size.Width).ToString(CultureInfo.InvariantCulture);
            for (int i = 0; i < aBuilder.CurrentPage.Size.Width; ++i)
            {
                GenericControl col = tbl.CreateControl("col");
                col.Style["width"] =  sColWdt + "%";
            }
            // A tr is created for every grid row before ShallCreateRow is checked, so the row
            // count always equals the page height. A skipped row stays empty.
            for (int iRow = 0; iRow < aBuilder.CurrentPage.Size.Height; ++iRow)
            {
                GenericControl tblRow = tbl.CreateControl("tr");
                if (!ShallCreateRow(aBuilder.CurrentPage, iRow))
                    continue;

                for (int iCol = 0; iCol < aBuilder.CurrentPage.Size.Width; ++iCol)
                {
                    // Returns the control covering this cell, or null for an empty cell.
                    PrideRen.SplashScreenViewControl ctrl = aBuilder.CurrentPage.GetControlByPos(iCol, iRow);
                    // A cell covered by a control is skipped unless it is that control's top-left
                    // cell; that cell takes the colspan and rowspan below.
                    if (!ShallCreateCell(ctrl, iCol, iRow))
                        continue;

                    GenericControl td = tblRow.CreateControl("td");
                    // pos holds "col:row", for example "2:1" for the third column of the second
                    // row.
                    td.Attributes["pos"] = iCol.ToString(CultureInfo.InvariantCulture) + ":" + iRow.ToString(CultureInfo.InvariantCulture);
                    td.InnerHtml = "&nbsp";

                    if (ctrl != null)
                    {
                        td.AddClass("ssb_selectable");
                        td.Tooltip = ctrl.Caption;
                        if (ctrl.ColSpan > 1)
                            td.Attributes["colspan"] = ctrl.ColSpan.ToString(CultureInfo.InvariantCulture);
                        if (ctrl.RowSpan > 1)
                            td.Attributes["rowspan"] = ctrl.RowSpan.ToString(CultureInfo.InvariantCulture);
                        td.Attributes["ctrl_div"] = GetCtrlDivId(ctrl);
                        // Every control cell is draggable when the page has any drag target cell.
                        // The crh and crv flags are set per control from the page's horizontal and
                        // vertical resize checks.
                        if (aBuilder.CurrentPage.HasDragDropTargetCells())
                        {
                            td.Attributes["draggable"] = "true";
                        }
                        if (aBuilder.CurrentPage.CanResizeHor(ctrl))
                        {
                            td.Attributes["crh"] = "true";
                        }
                        if (aBuilder.CurrentPage.CanResizeVert(ctrl))
                        {
                            td.Attributes["crv"] = "true";
                        }
                    }
                }
            }

            return rtrn;
        }

        private static string GetCtrlDivId(PrideRen.SplashScreenViewControl aCtrl)
        {
            // A control at Left 2 and Top 1 gets "spl_scr_c_d_2_1".
            return "spl_scr_c_d_" + aCtrl.Left.ToString(CultureInfo.InvariantCulture) + "_" + aCtrl.Top.ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// A row gets cells when at least one of its columns is empty or holds a control whose top
        /// edge lies on this row. For example, in a page two cells wide, where one control at Top 0
        /// spans both columns and two rows, row 1 returns false.
        /// </summary>
        private static bool ShallCreateRow(PrideRen.SplashScreenPage aPage, int iRow)
        {
            bool shallCreate = false;
            for (int i = 0; i < aPage.Size.Width; ++i)
            {
                PrideRen.SplashScreenViewControl ctrl = aPage.GetControlByPos(i, iRow);
                if ((ctrl == null) || (ctrl.Top == iRow))
                {
                    shallCreate = true;
                    break;
                }
            }
            return shallCreate;
        }
        private static bool ShallCreateCell(PrideRen.SplashScreenViewControl c, int iCol, int iRow)
        {
            // True for an empty cell and for a control's own top-left cell. For example, for a
            // control at Left 1 and Top 0 with ColSpan 2, cell (1,0) gives true and cell (2,0)
            // gives false.
            bool b = (c == null) || ((iCol == c.Left) && (iRow == c.Top));
            return b;
        }
        /// <summary>
        /// Adds the property grid to the given parent pane, here the right pane. Key presses inside
        /// the grid are handed to the client helper wu.evStopPropagation.
        /// </summary>
        private static void CreatePropGridPane(IContentProvider anOwner, PrideRen.AlfaPresentationSplashScreenBuilder aBuilder, GenericControl aParent)
        {
            PropertyGridControl propertyGrid = CreatePropGrid(anOwner, aBuilder);
            aParent.Controls.Add(propertyGrid);
            propertyGrid.Attributes["onkeydown"] = "wu.evStopPropagation(event)";
        }

        /// <summary>
        /// Builds and renders a property grid over the builder's Grid. The first layout and
        /// UpdatePropGrid both use it, so both produce the same grid id.
        /// </summary>
        private static PropertyGridControl CreatePropGrid(IContentProvider anOwner, PrideRen.AlfaPresentationSplashScreenBuilder aBuilder)
        {
            PropertyGridControl rtrn = new PropertyGridControl(anOwner, aBuilder.Grid);
            rtrn.AddClass("ssb_prop_grid");
            rtrn.CreateContent(true);
            return rtrn;
        }

        /// <summary>
        /// Rebuilds the property grid and queues it as a content object keyed by the grid id, with
        /// InnerHtml as both the insert and source type.
        /// </summary>
        private static void UpdatePropGrid(IContentProvider anOwner, PrideRen.AlfaPresentationSplashScreenBuilder aBuilder)
        {
            PropertyGridControl propertyGrid = CreatePropGrid(anOwner, aBuilder);
            ContentObject oc = anOwner.AddContentObject(propertyGrid.ID,propertyGrid, "");
            oc.HtmlInsertType = HtmlInsertType.InnerHtml;
            oc.HtmlSourceType = HtmlSourceType.InnerHtml;
        }
        /// <summary>
        /// Builds the builder's toolbar with small icons and no design info, and adds it to the
        /// toolbar pane before CreateContent renders it.
        /// </summary>
        private void CreateMainToolbar()
        {
            POToolBar tb = new POToolBar(this.Owner, poBuilder);
            this.toolbarPane.Controls.Add(tb);
            tb.ShowDesignInfo = false;
            tb.IconType = AlfaIconType.Small;
            tb.AddClass("po_toolbar_inline");
            tb.CreateContent(true);
        }

        /// <summary>
        /// Handles a server response for the builder. It rebuilds the design pane, or else only the
        /// page div, as the response flags ask, and sets up mouse events again after either
        /// rebuild. It then queues the selection script that matches resp.Selection, refreshes the
        /// property grid if asked, and appends the toolbar enabler script. A design pane rebuild
        /// already contains a new page div, so UpdatePagePane is not checked when UpdateDesignPane
        /// is set.
        /// </summary>
        public static void HandlePresentationResponse(IContentProvider anOwner, PresentationEvent ev)
        {
            // Direct cast: the event sender must be a splash screen builder.
            PrideRen.AlfaPresentationSplashScreenBuilder sender = (PrideRen.AlfaPresentationSplashScreenBuilder)ev.Sender;
            PrideRen.AlfaPresentationSplashScreenBuilder.Response resp = sender.Resp;
            if (resp.UpdateDesignPane)
            {
               GenericControl desPane = CreateDesignPane(anOwner, sender);
               ContentObject oc = anOwner.AddContentObject(desPane.ID, desPane,"");
                oc.HtmlInsertType = HtmlInsertType.InnerHtml;
                oc.HtmlSourceType = HtmlSourceType.InnerHtml;
                AddClientSetupMouseEventsScript(anOwner, sender);
            }
            else if (resp.UpdatePagePane)
            {
                GenericControl pageDiv = CreatePageDiv(anOwner, sender);
                ContentObject oc = anOwner.AddContentObject(pageDiv.ID, pageDiv,"");
                oc.HtmlInsertType = HtmlInsertType.InnerHtml;
                oc.HtmlSourceType = HtmlSourceType.InnerHtml;
                AddClientSetupMouseEventsScript(anOwner, sender);
            }
            // Unknown means no selection script is queued.
            if (resp.Selection != PrideRen.AlfaPresentationSplashScreenBuilder.SelectionType.Unknown)
            {
                switch (resp.Selection)
                {
                    case PrideRen.AlfaPresentationSplashScreenBuilder.SelectionType.DesignPane:
                        SelectDesignPane(anOwner, sender);
                        break;
                    case PrideRen.AlfaPresentationSplashScreenBuilder.SelectionType.PagePane:
                        SelectPagePane(anOwner, sender);
                        break;
                    case PrideRen.AlfaPresentationSplashScreenBuilder.SelectionType.ViewCtrl:
                        SelectViewControl(anOwner, sender);
                        break;
                }
            }
            if (resp.UpdateGrid)
                UpdatePropGrid(anOwner, sender);
            // Queued on every response, whatever the flags above say.
            string enblrScript = TelbeVo.POToolBar.GetEnablerScript(anOwner, sender);
            anOwner.AddContentObject("", null, enblrScript );
        }

        public static void SelectDesignPane(IContentProvider anOwner, PrideRen.AlfaPresentationSplashScreenBuilder aBuilder)
        {
            string scr = GetVarName(aBuilder) + ".SelectDesignPane()";
            anOwner.AddContentObject("",null,scr);

        }
        public static void SelectPagePane(IContentProvider anOwner, PrideRen.AlfaPresentationSplashScreenBuilder aBuilder)
        {
            string scr = GetVarName(aBuilder) + ".SelectPagePane()";
            anOwner.AddContentObject("",null,scr);
        }
        public static void SelectViewControl(IContentProvider anOwner, PrideRen.AlfaPresentationSplashScreenBuilder aBuilder)
        {
            // The selected object is cast with as to a view control, and its Name is passed in
            // quotes, for example js_b1.SelectViewCtrl('ctrl1').
            string scr = GetVarName(aBuilder) + ".SelectViewCtrl('" +
                            (aBuilder.SelectedObject as PrideRen.SplashScreenViewControl).Name + "')";
            anOwner.AddContentObject("",null,scr);
        }
    }
}

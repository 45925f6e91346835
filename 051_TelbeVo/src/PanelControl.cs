/*
 * Renders a panel as an HTML div and lays out its child controls in one of four ways: floating
 * flow, a stacked layout, absolute positions, or docking with optional splitters. CreateContent is
 * the entry point. It may add an export toolbar, then filters and orders the children and emits
 * hover CSS for linked children. After checking the docking layout, it adds an options dropdown or
 * an advanced details container before placing the children. A client-side script object named
 * from the control id is emitted when either of those extras exists, and the menu's onclick
 * handlers call methods on it. The advanced panel's collapsed state is stored per user in the
 * configuration database, and the running tabIndex counter is shared by every step that creates
 * focusable elements.
 */
using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen;
using PrideRen.Html;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;

namespace TelbeVo {
    public class PanelControl: GenericControl {
        /// <summary>
        /// Height in pixels of the advanced-panel toggle strip, and also the offset of the advanced
        /// container from the edge where that strip sits.
        /// </summary>
        public const int AdvancedDetailsPanelBtnMargin = 24;

        /// <summary>
        /// Setting type under which the advanced panel's collapsed flag is read and written in the
        /// configuration database.
        /// </summary>
        public const string AdvancedDetailsPanelDBSettingType = "_advanced_details_panel";

        /// <summary>
        /// Model control being rendered; all layout decisions read its ControlDef, children and
        /// docking data.
        /// </summary>
        AlfaControl control = null;
        /// <summary>
        /// Name of the client-side script variable; it must be set before CreateOptionsMenu runs,
        /// because the menu's onclick strings embed it.
        /// </summary>
        string jsVarName = "";
        /// <summary>
        /// Options dropdown button, or null when the panel has no menu; AddEmbededScripts uses it
        /// to decide whether to emit script and which id to pass.
        /// </summary>
        GenericControl optBtn = null;

        /// <summary>
        /// The collapse caption doubles as the menu's initial label, because the panel is rendered
        /// expanded and the script swaps between the two captions.
        /// </summary>
        string collapseCaption = "";
        string expandCaption = "";

        /// <summary>
        /// Captions are translated once here and stripped of characters invalid in XML, because
        /// they are written both into markup and into script strings.
        /// </summary>
        public PanelControl(IContentProvider anOwner, AlfaControl aControl) : base(anOwner, "div") {
            control = aControl;
            collapseCaption = QuanoLix.StringExtensions.CleanInvalidXmlChars(AlfaCore.Tr.Translate("Hide Filter Panel"));
            expandCaption = QuanoLix.StringExtensions.CleanInvalidXmlChars(AlfaCore.Tr.Translate("Show Filter Panel"));
        }

        /// <summary>
        /// CSS class added to every rendered child that carries a link; the hover rule built in
        /// CreateContent targets it.
        /// </summary>
        public static string LinkClassName { get { return "lnk"; } }

        /// <summary>
        /// Order matters: the toolbar, the hover CSS, the docking check and the menu or advanced
        /// container must all exist before children are placed, since each can replace mainControl,
        /// the div that receives them. Early returns (no children, no floatable children, invalid
        /// docking) also skip script insertion.
        /// </summary>
        public override void CreateContent(bool bInsertScript) {
            GenericControl mainControl = this;

            // With an export bar, the bar and the content are split into two absolutely positioned
            // layers, and the content div starts 31px from the top.
            if (AlfaPresentationExportBar.IsExportBarVisible(control)) {
                TelbeVo.POToolBar exBar = new TelbeVo.POToolBar(this.owner, control.ToolBarOwner);
                AlfaCssStylesCollection s = exBar.Style;
                s["position"] = "absolute";
                s["top"] = "0px";
                s["left"] = "0px";
                s["right"] = "0px";
                s["bottom"] = "31px";
                // The bar takes the next tab index and its final counter is copied back
                // afterwards, so later controls continue numbering after the toolbar's own
                // focusable items.
                exBar.TabIndex = this.tabIndex++;
                exBar.CreateContent(true);
                exBar.AddClass("po_toolbar_presobj");
                exBar.AddClass("panel_exportbar");
                this.tabIndex = exBar.TabIndex;

                Controls.Add(exBar);

                mainControl = CreateControl("div");

                AlfaCssStylesCollection ms = mainControl.Style;
                ms["position"] = "absolute";
                ms["top"] = "31px";
                ms["left"] = "0px";
                ms["right"] = "0px";
                ms["bottom"] = "0px";
            }

            mainControl.ClassName = "jsobj panel_control";
            // The outer content div carries the model control's id, so client code can locate the
            // panel by that id.
            mainControl.ID = control.Id;
            mainControl.SetStyleFromControl(control);

            // Set here so the onclick handlers built in CreateOptionsMenu refer to the same
            // variable that AddEmbededScripts declares.
            jsVarName = GetJsVarName(control);

            if (control.Controls.Count == 0) return;

            // Works on a copy so that filtering and reordering never change the model control's
            // own child list.
            AlfaControlArray controls = new AlfaControlArray(this.control.Controls.Count);
            controls.Set(this.control.Controls);

            // Floating layout supports only text, picture and nested panel children; any other
            // type is dropped, and the method ends if nothing is left.
            if (this.control.ControlDef.FloatingContent) {
                for (int i = controls.Count - 1; i >= 0; i--) {
                    AlfaControl c = controls[i];
                    if (c.Type != "GVText" && c.Type != "GVPicture" && c.Type != "Panel") {
                        controls.RemoveAt(i);
                    }
                }
                if (controls.Count == 0)
                    return;
            }

            bool containsLinks = false;

            // A hover rule is emitted only if at least one text, picture or panel child has a
            // non-empty link definition.
            if (this.control.ControlDef.LinksMouseHoverStyle != null) {
                for (int i = 0; i < controls.Count; ++i) {
                    AlfaControl child = controls[i];
                    if ((child.Type == "Panel" || child.Type == "GVPicture" || child.Type == "GVText") && child.ControlDef != null && !child.ControlDef.LinkDef.IsEmpty) {
                        containsLinks = true;
                        break;
                    }
                }
                if (containsLinks) {
                    string msg = "";
                    AlfaControlStyle style = this.control.ControlDef.LinksMouseHoverStyle;
                    // The rule targets direct children with the link class under this element's
                    // id; every side of border, padding and margin, plus the background, comes
                    // from the hover style, with numbers in invariant culture so decimals never
                    // use a comma.
                    msg = "#" + this.ID + " > ." + LinkClassName + ":hover {border-top:solid " + style.BorderTop.Border.ToString(CultureInfo.InvariantCulture) + "px " + ColorTranslator.ToHtml(style.BorderTop.Color) + " !important;" +
                                "border-left:solid " + style.BorderLeft.Border.ToString(CultureInfo.InvariantCulture) + "px " + ColorTranslator.ToHtml(style.BorderLeft.Color) + " !important;" +
                                "border-bottom:solid " + style.BorderBottom.Border.ToString(CultureInfo.InvariantCulture) + "px " + ColorTranslator.ToHtml(style.BorderBottom.Color) + " !important;" +
                                "border-right:solid " + style.BorderRight.Border.ToString(CultureInfo.InvariantCulture) + "px " + ColorTranslator.ToHtml(style.BorderRight.Color) + " !important;" +
                                "padding-left:" + style.Padding.Left.ToString(CultureInfo.InvariantCulture) + "px !important;" +
                                "padding-top:" + style.Padding.Top.ToString(CultureInfo.InvariantCulture) + "px !important;" +
                                "padding-right:" + style.Padding.Right.ToString(CultureInfo.InvariantCulture) + "px !important;" +
                                "padding-bottom:" + style.Padding.Bottom.ToString(CultureInfo.InvariantCulture) + "px !important;" +
                                "margin-left:" + style.Margin.Left.ToString(CultureInfo.InvariantCulture) + "px !important;" +
                                "margin-top:" + style.Margin.Top.ToString(CultureInfo.InvariantCulture) + "px !important;" +
                                "margin-right:" + style.Margin.Right.ToString(CultureInfo.InvariantCulture) + "px !important;" +
                                "margin-bottom:" + style.Margin.Bottom.ToString(CultureInfo.InvariantCulture) + "px !important;" +
                                "background-color:" + ColorTranslator.ToHtml(style.BgColor) + " !important;}";
                    ControlRenderingHelper.AddPageCSSRules(owner, msg);
                }
            }

            // Children are split into docked and non-docked sets; both sets get their masters
            // submitted to the view before the combined layout is validated.
            AlfaControlArray dockControls = ViewDockingManager.GetDockControls(controls);
            AlfaControlArray notDockingControls = ViewDockingManager.GetNoDockControls(controls);

            ViewPanel.SubmitMasters(control.View, dockControls);
            ViewPanel.SubmitMasters(control.View, notDockingControls);

            // A non-null result holds two conflicting sets, at index 0 and 1; a message built from
            // them is shown instead of the children.
            List<AlfaControlArray> overlapping = ViewPanel.CheckDockingLayout(dockControls, notDockingControls);

            if (overlapping != null) {
                ViewPanel.SetInvalidDockingMessage(this, control.View, overlapping[0], overlapping[1]);
                return;
            }

            // CreateOptionsMenu returns null whenever the advanced details panel is on, so at most
            // one of the two replacements of mainControl below takes effect.
            optBtn = CreateOptionsMenu();

            if (optBtn != null) {
                mainControl = CreatePanelContainerDiv();
                Controls.Add(optBtn);
            }

            if (control.ControlDef.AdvancedDetailsPanel) {
                mainControl = CreateAdvancedPanelContent();
            }

            // Stacked rendering applies only when layout options exist and request the Stack
            // style; floating content still takes precedence over it.
            bool bStackedLayout = control.LayoutOptions != null && control.LayoutOptions.RenderingStyle == QuanoLix.AlfaGuiScheme.EditorRenderingOptioins.Style.Stack;

            // Floating layout renders children in reading order from GetFlowOrder and relies on
            // CSS float and clear instead of absolute positions.
            if (this.control.ControlDef.FloatingContent) {
                controls = GetFlowOrder(controls);
                int lastTabIndex = 0;
                for (int j = 0; j < controls.Count; j++) {
                    AlfaControl c = controls[j];
                    // Tab offset from the children's own indices, as in AddUndockedControls: only
                    // the rise over the highest index seen so far is added, while a repeated or
                    // lower index is added whole.
                    int tabIndex = this.tabIndex;
                    if (c.HasTabIndex) {
                        if (c.ControlDef.TabIndex > lastTabIndex) {
                            int toAdd = c.ControlDef.TabIndex - lastTabIndex;
                            lastTabIndex = c.ControlDef.TabIndex;
                            tabIndex += toAdd;
                        } else tabIndex += c.ControlDef.TabIndex;
                    }
                    GenericControl gControl = ViewPanel.CreateControl(this.owner, c, false, ref tabIndex);
                    if (gControl != null) {
                        this.tabIndex = tabIndex;
                        mainControl.Controls.Add(gControl);
                        if (c.Type == "GVPicture" || c.Type == "Panel")
                            gControl.Style["float"] = c.ControlDef.FloatStyle.ToString().ToLowerInvariant();
                        // A text with a clear setting becomes a div carrying the CSS clear value,
                        // so that it starts below the floated elements before it.
                        if (c.Type == "GVText" && c.ControlDef.Clear != AlfaControlDef.FloatClear.None) {
                            gControl.Style["clear"] = c.ControlDef.Clear.ToString().ToLowerInvariant();
                            gControl.TagName = "div";
                        }
                        if (c.Type == "GVText")
                            gControl.Style.Remove("display");
                        gControl.SetStyleFromControl(c);
                        if (c.ControlDef != null && !c.ControlDef.LinkDef.IsEmpty)
                            gControl.AddClass(LinkClassName);
                    }
                }
            } else if (bStackedLayout) {
                mainControl.Style["overflow"] = "auto";
                // The stacked layout uses the docked children if there are any, otherwise the
                // non-docked ones, never both.
                ViewPanel.CreateStackedLayout(this, dockControls.Count > 0 ? dockControls : notDockingControls, control.LayoutOptions, ref tabIndex);
            } else if (dockControls.Count == 0) {
                // Keyboard navigation is registered only for the absolutely positioned layout.
                ClientKeyNavHelper.EnableKeyNavigation(mainControl, "ckn_filterpanel", AlfaCore.Tr.Translate("Control Panel"));
                AddUndockedControls(this, mainControl, notDockingControls);
            } else {
                AddDockedControls(this, control, mainControl, dockControls);
            }

            if (bInsertScript)
                AddEmbededScripts();
        }

        /// <summary>
        /// Sorts the children, then creates, captions, styles and absolutely positions each one
        /// inside aContainer, while mainControl's TabIndex carries the running counter. Example,
        /// starting at TabIndex 10 with child indices 3, 5, 2: the first gets 11+3=14 before
        /// creation. If the counter is then 14, the second gets 15+(5-3)=17. The third, whose 2 is
        /// not above 5, gets its counter plus 2.
        /// </summary>
        public static void AddUndockedControls(GenericControl mainControl, GenericControl aContainer, AlfaControlArray undockedControls) {
            undockedControls.Sort();
            int lastTabIndex = 0;
            for (int i = 0; i < undockedControls.Count; i++) {
                AlfaControl c = undockedControls[i];
                // The counter advances once for every child, even a child that yields no element.
                mainControl.TabIndex++;
                int tabIndex = mainControl.TabIndex;
                if (c.HasTabIndex) {
                    if (c.ControlDef.TabIndex > lastTabIndex) {
                        int toAdd = c.ControlDef.TabIndex - lastTabIndex;
                        lastTabIndex = c.ControlDef.TabIndex;
                        tabIndex += toAdd;
                    } else tabIndex += c.ControlDef.TabIndex;
                }
                GenericControl gControl = ViewPanel.CreateControl(mainControl.Owner, c, false, ref tabIndex);
                if (gControl != null) {
                    // The counter is written back only on success, taking whatever value
                    // CreateControl left in the by-reference index.
                    mainControl.TabIndex = tabIndex;
                    if (c.HasCaptionControl)
                        ViewPanel.CreateCaptionControl(aContainer, gControl, c);
                    aContainer.Controls.Add(gControl);
                    gControl.SetStyleFromControl(c);
                    if (c.ControlDef != null && !c.ControlDef.LinkDef.IsEmpty)
                        gControl.AddClass(LinkClassName);
                    
                    // Position is applied after the element is added and styled.
                    ViewPanel.SetControlAbsPosition(gControl, c);
                    ViewPanel.AddGlobeToControl(aContainer, c);
                }
            }
        }

        /// <summary>
        /// Computes dock rectangles for all docked children, wraps each rendered child with its
        /// rectangle, and, for split subtypes, inserts a draggable splitter between each pair of
        /// neighbouring panes.
        /// </summary>
        public static void AddDockedControls(GenericControl mainControl, AlfaControl control, GenericControl aContainer, AlfaControlArray dockedControls) {
            bool bHorSplit = control.SubType == "SplitHorisontally";
            bool bVertSplit = control.SubType == "SplitVertically";

            // Splitter width reserves space only on the split axis: it is passed as the horizontal
            // gap for SplitHorisontally and as the vertical gap for SplitVertically, and is zero
            // otherwise.
            int splitterWidth = (bHorSplit || bVertSplit) ? control.ControlDef.SplitterWidth : 0;
            DockRectArray rects = ViewDockingManager.CreateLayout(mainControl.Owner, dockedControls, bHorSplit ? splitterWidth : 0, bVertSplit ? splitterWidth : 0);

            // Maps model ids to the ids of the elements finally added, because DockControl may
            // return a different element; the splitters below reference panes by these ids.
            IDictionary<string, string> idMap = new Dictionary<string, string>();

            for (int i = 0; i < dockedControls.Count; i++) {
                AlfaControl c = dockedControls[i];
                DockRect r = rects[c.Id];
                mainControl.TabIndex++;
                int tabIndex = mainControl.TabIndex;
                GenericControl gControl = ViewPanel.CreateControl(mainControl.Owner, c, false, ref tabIndex);
                mainControl.TabIndex = tabIndex;

                if (gControl == null) continue;

                if (c.ControlDef != null && !c.ControlDef.LinkDef.IsEmpty)
                    gControl.AddClass(LinkClassName);

                gControl = ViewPanel.DockControl(gControl, c, r);

                aContainer.Controls.Add(gControl);
                idMap[c.Id] = gControl.ID;
            }

            if (bHorSplit || bVertSplit) {
                AlfaControl prevTopOrLeftControl = null;

                // Pane order for splitters: leading docks sorted by their top or left edge, then
                // at most one Fill child, then trailing docks sorted by their bottom or right
                // edge.
                IOrderedEnumerable<AlfaControl> topOrLeftControls = dockedControls.Where(c => c.Dock == ((bHorSplit) ? "Top" : "Left")).OrderBy(c => bHorSplit ? rects[c.Id].top : rects[c.Id].left);
                IEnumerable<AlfaControl> fillControl = dockedControls.Where(c => c.Dock == "Fill").Take(1);
                IOrderedEnumerable<AlfaControl> bottomOrRightControls = dockedControls.Where(c => c.Dock == ((bHorSplit) ? "Bottom" : "Right")).OrderBy(c => bHorSplit ? rects[c.Id].bottom : rects[c.Id].right);

                AlfaControlDef style = control.ControlDef;

                // Total widths of the Left-docked and Right-docked children, used as insets for
                // the splitters so that they do not cross side panes; zero when there are none.
                int size = dockedControls.Where(c => c.Dock == "Left").Select(c => rects[c.Id].width).DefaultIfEmpty(0).Sum();
                string left = ((size).ToString() + "px");
                size = dockedControls.Where(c => c.Dock == "Right").Select(c => rects[c.Id].width).DefaultIfEmpty(0).Sum();
                string right = ((size).ToString() + "px");

                // Each control after the first is paired with the one before it, so n panes
                // produce n-1 splitters. For example, Top A, Fill B and Bottom C give splitters
                // with ids "<A>_h_splitter" and "<B>_h_splitter".
                foreach (AlfaControl curControl in topOrLeftControls.Concat(fillControl).Concat(bottomOrRightControls)) {
                    if (prevTopOrLeftControl == null) {
                        prevTopOrLeftControl = curControl;
                        continue;
                    }

                    if (bHorSplit) {
                        // Min sizes for the panes above and below the splitter come from the
                        // preceding and succeeding item settings of the panel definition.
                        HorizontalSplitter c = new HorizontalSplitter(mainControl.Owner) {
                            ID = idMap[prevTopOrLeftControl.Id] + "_h_splitter", SplitterHeight = style.SplitterWidth, AboveMinHeight = style.PrecedingItemMinHeight, BelowMinHeight = style.SucceedingItemMinHeight,
                            AboveId = idMap[prevTopOrLeftControl.Id], BelowId = idMap[curControl.Id], AboveDock = ControlDockToHSDocking(prevTopOrLeftControl), BelowDock = ControlDockToHSDocking(curControl)
                        };

                        AlfaCssStylesCollection s = c.Style;
                        s["left"] = left;
                        s["right"] = right;

                        aContainer.Controls.Add(c);
                        c.CreateContent(true);
                    } else {
                        // The vertical splitter takes its minimum widths from the same preceding
                        // and succeeding settings that the horizontal case uses for heights.
                        VerticalSplitter c = new VerticalSplitter(mainControl.Owner) {
                            ID = idMap[prevTopOrLeftControl.Id] + "_v_splitter", SplitterWidth = style.SplitterWidth, LeftMinWidth = style.PrecedingItemMinHeight, RightMinWidth = style.SucceedingItemMinHeight,
                            LeftId = idMap[prevTopOrLeftControl.Id], RightId = idMap[curControl.Id], LeftDock = ControlDockToVSDocking(prevTopOrLeftControl), RightDock = ControlDockToVSDocking(curControl)
                        };

                        AlfaCssStylesCollection s = c.Style;
                        s["top"] = left;
                        s["bottom"] = right;

                        aContainer.Controls.Add(c);
                        c.CreateContent(true);
                    }
                    prevTopOrLeftControl = curControl;
                }
            }
        }

        /// <summary>
        /// One script variable per control id, shared by this panel's menu handlers and by child
        /// advanced panels that record it as parent_varname.
        /// </summary>
        protected static string GetJsVarName(AlfaControl aControl) {
            return ("_jspnl_" + aControl.Id);
        }

        /// <summary>
        /// Any dock other than Top or Bottom, including Left or Right, maps to Fill.
        /// </summary>
        static HSPanelDocking ControlDockToHSDocking(AlfaControl aControl) {
            return aControl.Dock == "Top" ? HSPanelDocking.Top : aControl.Dock == "Bottom" ? HSPanelDocking.Bottom : HSPanelDocking.Fill;
        }

        /// <summary>
        /// Any dock other than Left or Right maps to Fill.
        /// </summary>
        static VSPanelDocking ControlDockToVSDocking(AlfaControl aControl) {
            return aControl.Dock == "Left" ? VSPanelDocking.Left : aControl.Dock == "Right" ? VSPanelDocking.Right : VSPanelDocking.Fill;
        }

        #region Advanced Details Panel related methods
        /// <summary>
        /// Collapsed shows " &gt;&gt;" after the translated word and expanded shows " &lt;&lt;";
        /// both forms are sent to the script so that it can switch between them.
        /// </summary>
        private string GetAdvancedPanelCaption(bool bCollapsed) {
            return AlfaCore.Tr.Translate("Advanced") + (bCollapsed ? " >>" : " <<");
        }
        #endregion

        /// <summary>
        /// Emits script only when there is an options menu or an advanced panel. The script builds
        /// the client object under jsVarName from the panel id, the view id, the control id and the
        /// options button id, or an empty string when there is no button.
        /// </summary>
        protected void AddEmbededScripts() {
            if (optBtn == null && !control.ControlDef.AdvancedDetailsPanel)
                return;

            StringBuilder sb = new StringBuilder();
            string line = string.Format("{0} = new PanelControl(\"{0}\", \"{1}\", \"{2}\", \"{3}\", \"{4}\")",
                jsVarName, ID, ((AlfaPresentationObject)control.View).Id, control.Id, optBtn != null ? optBtn.ID : "");
            sb.AppendLine(line);

            // The menu captions and the id of the cell that shows them let the client relabel the
            // collapse item after toggling.
            if (optBtn != null) {
                sb.AppendLine(string.Format("{0}.collCapt = \"{1}\";", jsVarName, collapseCaption));
                sb.AppendLine(string.Format("{0}.expCapt = \"{1}\";", jsVarName, expandCaption));
                sb.AppendLine(string.Format("{0}.colExpCaptCellId = \"{1}\";", jsVarName, GetCollapseExpandCaptionCellId()));
            }

            if (control.ControlDef.AdvancedDetailsPanel) {
                sb.AppendLine(string.Format("{0}.advExpCapt = \"{1}\";", jsVarName, GetAdvancedPanelCaption(true)));
                sb.AppendLine(string.Format("{0}.advCollCapt = \"{1}\";", jsVarName, GetAdvancedPanelCaption(false)));
                // The definition height is passed on so that the client knows the panel's full
                // size.
                sb.AppendLine(string.Format("{0}.advOrigHeight = {1};", jsVarName, GetAdvancedOrigHeight().ToString(CultureInfo.InvariantCulture)));
                sb.AppendLine(string.Format("{0}.advPanelEventName = \"{1}\";", jsVarName, PresentationEventType.AdvancedFilterPanelStateToggle.ToString()));
            }

            // The script block is handed to the owner, which places it in the page output.
            owner.AddContentObject("", null, sb.ToString());
        }

        /// <summary>
        /// Orders controls by their Left coordinate only; GetFlowOrder uses it to sort each row
        /// from left to right.
        /// </summary>
        public class CtrlHorCoodrComparer: IComparer {
            public int Compare(object x, object y) {
                AlfaControl c1 = x as AlfaControl;
                AlfaControl c2 = y as AlfaControl;
                // Cast with "as": a non-TorlafenControl item becomes null and throws on access.
                return c1.Left.CompareTo(c2.Left);
            }
        }

        /// <summary>
        /// Builds the options dropdown: a button holding an icon and a hidden table of menu rows
        /// whose onclick handlers call the panel's script object. It returns null when there is no
        /// definition, when the advanced panel is on, or when none of collapse, clear or summary is
        /// enabled.
        /// </summary>
        private GenericControl CreateOptionsMenu() {
            AlfaControlDef style = control.ControlDef;

            if (style == null || style.AdvancedDetailsPanel)
                return null;

            // Collapse is offered only for collapsible definitions docked top, left or right.
            bool bHasCollapsable = !style.AdvancedDetailsPanel && style.Collapsable && IsCollapsebleDocking();

            if (!bHasCollapsable && !style.HasClearButton && !style.HasSummaryButton)
                return null;

            GenericControl optionsBtn = CreateControl("div");
            optionsBtn.ID = "opt_btn_" + ID;
            optionsBtn.AddClass("options_btn");

            // Right offset of 4px, which SetRightPos receives together with the page's
            // right-to-left flag.
            optionsBtn.SetRightPos("4px", owner.IsRTL);

            // The button takes the next tab index from the shared counter.
            tabIndex++;
            optionsBtn.SetTabIndexAttribute(tabIndex);
            optionsBtn.Attributes["title"] = AlfaCore.Tr.Translate("Open to clear or hide filters and access help for filters.");
            GenericControl img = optionsBtn.CreateControl("img");
            img.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath("FilterPanelInteraction", AlfaIconType.Small);

            GenericControl sp = optionsBtn.CreateControl("span");
            sp.ClassName = "po_toolbar_dd";
            sp.InnerText = "c";

            GenericControl ddContainer = optionsBtn.CreateControl("table");
            ddContainer.AddClass("ddmenu_table");
            ddContainer.ID = optionsBtn.ID + "_dd";

            // The dropdown table starts hidden; the ddid attribute links the button to it for the
            // client code that opens it.
            ddContainer.Style["display"] = "none";

            optionsBtn.Attributes["ddid"] = ddContainer.ID;

            // A separator row goes only between the collapse row and at least one further option.
            bool bSeaparatorNeeded = bHasCollapsable && (style.HasClearButton || style.HasSummaryButton);
            if (bHasCollapsable) {
                // The panel's dock side, in lower case, is written on this panel element whenever
                // collapse is offered.
                Attributes["dock"] = this.control.ControlDef.Dock.ToLowerInvariant();

                GenericControl item = ddContainer.CreateControl("tr");
                item.Attributes["btnid"] = "ExpandCollapse";
                item.Attributes["onclick"] = jsVarName + ".ExpandCollapse()";
                item.AddClass("_it");
                GenericControl label = item.CreateControl("td");
                label.AddClass("label");
                label.InnerText = collapseCaption;

                // The collapse label's id is the one passed to the script as colExpCaptCellId.
                label.ID = GetCollapseExpandCaptionCellId();
            }
            if (bSeaparatorNeeded) {
                GenericControl item = ddContainer.CreateControl("tr");
                item.AddClass("_sep");
                GenericControl cell = item.CreateControl("td");
                cell.CreateControl("div");
            }
            if (style.HasClearButton) {
                GenericControl item = ddContainer.CreateControl("tr");
                item.Attributes["onclick"] = jsVarName + ".ClearValues()";
                item.AddClass("_it");
                GenericControl label = item.CreateControl("td");
                label.AddClass("label");
                label.InnerText = QuanoLix.StringExtensions.CleanInvalidXmlChars(AlfaCore.Tr.Translate("Clear All Filter Fields"));
            }
            // The help row is added to every menu this method builds.
            bool bShowHelp = true;
            if (bShowHelp) {
                GenericControl item = ddContainer.CreateControl("tr");
                item.Attributes["onclick"] = jsVarName + ".ShowHelp()";
                item.AddClass("_it");
                GenericControl label = item.CreateControl("td");
                label.AddClass("label");
                label.InnerText = QuanoLix.StringExtensions.CleanInvalidXmlChars(AlfaCore.Tr.Translate("Help on Filter Fields"));
            }

            return optionsBtn;
        }

        /// <summary>
        /// Bottom and fill docking are not collapsible.
        /// </summary>
        private bool IsCollapsebleDocking() {
            string dock = control.ControlDef.Dock.ToLowerInvariant();
            return (dock == "top" || dock == "left" || dock == "right");
        }

        private string GetCollapseExpandCaptionCellId() {
            return control.Id + "_clpsexpc";
        }

        /// <summary>
        /// Orders controls in reading order by scanning downwards in 2px steps. Every control whose
        /// vertical span contains the scan line joins the current row. The row closes, sorted by
        /// Left, once a step adds nobody and the scan has passed the lowest bottom in the row, or
        /// once no controls remain.
        /// </summary>
        private AlfaControlArray GetFlowOrder(AlfaControlArray tmp) {
            AlfaControlArray result = new AlfaControlArray(tmp.Count);
            AlfaControlArray src = new AlfaControlArray(tmp.Count);
            // The source is reversed and then read from the end, so each scan step visits controls
            // in their original order.
            for (int i = tmp.Count - 1; i >= 0; i--)
                src.Add(tmp[i]);

            CtrlHorCoodrComparer comparer = new CtrlHorCoodrComparer();

            int currentY = 0;
            AlfaControlArray rowControls = new AlfaControlArray(tmp.Count);

            int minNextY = 0;

            while (src.Count > 0) {
                // Scanning stops past y=10000; controls not reached by then are not in the result.
                if (currentY > 10000) {
                    break;
                }

                int rowCount1 = rowControls.Count;
                for (int i = src.Count - 1; i >= 0; i--) {
                    AlfaControl c = src[i];
                    if (currentY >= c.Top && currentY <= c.Top + c.Height) {
                        src.RemoveAt(i);
                        rowControls.Add(c);
                        minNextY = Math.Max(minNextY, c.Top + c.Height);
                    }
                }
                currentY += 2;
                // Example: A at top 0, height 20, and B at top 6, height 10, join at y 0 and 6,
                // giving minNextY 20. The step at y 20 adds nobody and currentY becomes 22, so A
                // and B are emitted sorted by Left. A control at top 40 then forms the next row.
                if (rowControls.Count > 0 && rowControls.Count == rowCount1 && currentY >= minNextY || src.Count == 0) {
                    rowControls.Sort(comparer);
                    for (int i = 0; i < rowControls.Count; i++)
                        result.Add(rowControls[i]);
                    rowControls.Clear();
                    // The next row's bound starts at the current scan line.
                    minNextY = currentY;
                }
            }

            return result;
        }

        private int GetAdvancedOrigHeight() {
            return control.ControlDef.Height;
        }

        /// <summary>
        /// Builds the advanced details container and its toggle. When the parent is not docked top,
        /// the container starts 24px from the top and the toggle sits at the top; otherwise the
        /// container stops 24px from the bottom and the toggle sits at the bottom.
        /// </summary>
        private GenericControl CreateAdvancedPanelContent() {
            // Assumes the parent is a TorlafenControl; any other parent throws a
            // NullReferenceException on the next line.
            AlfaControl parent = control.Parent as AlfaControl;
            bool isTop = parent.Dock.ToLowerInvariant() != "top";
            bool isCollapsed = IsAdvancedDetailsCollapsed(control);

            GenericControl container = CreateControl("div");
            container.ClassName = "advanced_panel_container";

            container.Style["top"] = (isTop ? AdvancedDetailsPanelBtnMargin.ToString(CultureInfo.InvariantCulture) : "0") + "px";
            container.Style["bottom"] = (isTop ? "0" : AdvancedDetailsPanelBtnMargin.ToString(CultureInfo.InvariantCulture)) + "px";
            // A collapsed panel is rendered with its content hidden, and the toggle label shows
            // the collapsed caption.
            if (isCollapsed)
                container.Style["display"] = "none";


            // The parent's script variable is stored on this element, linking the advanced panel
            // to the parent panel's client object.
            base.Attributes["parent_varname"] = GetJsVarName(parent);

            GenericControl optbtn = CreateControl("div");

            optbtn.AddClass("adp_toggle");

            GenericControl label = optbtn.CreateControl("span");

            label.InnerText = GetAdvancedPanelCaption(isCollapsed);
            // Clicking the label calls ToggleAdvancedPanel on this control's own script object,
            // not on the parent's.
            label.Attributes["onclick"] = GetJsVarName(control) + ".ToggleAdvancedPanel()";

            if (isTop) optbtn.Style["top"] = "0px";
            else optbtn.Style["bottom"] = "0px";

            optbtn.Style["height"] = AdvancedDetailsPanelBtnMargin.ToString(CultureInfo.InvariantCulture) + "px";

            return container;
        }

        /// <summary>
        /// Collapsed only when the stored state says collapsed and no child holds a value, so a
        /// panel with entered filters always opens expanded.
        /// </summary>
        public static bool IsAdvancedDetailsCollapsed(AlfaControl aControl) {
            bool b = GetAdvancedDetailsStateFromDB(aControl);
            if (b) 
                b = !DoesAdvancedDetailsHaveValues(aControl);
            return b;
        }

        /// <summary>
        /// Stored per user under a name built from the control and view names, as lower-case "true"
        /// or "false".
        /// </summary>
        public static void SaveAdvancedDetailsStateToDB(AlfaControl aControl, bool bCollapsed) {
            AlfaCore.AlfaModelSource ms = ((AlfaPresentationObject)aControl.View).ModelSource;
            ms.POConfigurationManager.WriteToDB(ms.User.Name, GetAAdvancedDetailsSettingObjNAme(aControl), AdvancedDetailsPanelDBSettingType, bCollapsed.ToString(CultureInfo.InvariantCulture).ToLowerInvariant(), false);
        }

        /// <summary>
        /// Defaults to collapsed (true) when nothing is stored. A stored value that bool.TryParse
        /// rejects yields false, because TryParse sets its output to false on failure.
        /// </summary>
        public static bool GetAdvancedDetailsStateFromDB(AlfaControl aControl) {
            bool val = true;
            AlfaCore.AlfaModelSource ms = ((AlfaPresentationObject)aControl.View).ModelSource;
            String stateVal = ms.POConfigurationManager.ReadFromDB(ms.User.Name, GetAAdvancedDetailsSettingObjNAme(aControl), AdvancedDetailsPanelDBSettingType);
            if (!string.IsNullOrEmpty(stateVal))
                Boolean.TryParse(stateVal, out val);
            return val;
        }

        public static string GetAAdvancedDetailsSettingObjNAme(AlfaControl aControl) {
            return aControl.Name + "_" + ((AlfaPresentationObject)aControl.View).Name;
        }

        /// <summary>
        /// Walks every descendant and reports true on the first one with text data, a picture, a
        /// non-empty image reference, or a data set with at least one selected index.
        /// </summary>
        public static bool DoesAdvancedDetailsHaveValues(AlfaControl aControl) {
            bool res = false;
            AlfaControlArray array = new AlfaControlArray();
            aControl.GetAllChildControls(array);
            for (int i = 0; i < array.Count; i++) {
                AlfaControl c = array[i];
                if (!string.IsNullOrEmpty(c.Data) || !string.IsNullOrEmpty(c.Picture) || !c.RefImage.Reference.IsEmpty) {
                    res = true;
                    break;
                }
                if (!AlfaDataSet.IsNullOrEmpty(c.DataSet) && c.DataSet.SelectedIndexes.Count > 0) {
                    res = true;
                    break;
                }
            }
            return res;
        }
    }
}

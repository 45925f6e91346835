/*
 * Builds the application masthead: a fixed-height div holding a two-cell table, with logos in the
 * left cell. When buttons are requested and the app supplies a navigation toolbar, the right cell
 * gets an optional info row plus a toolbar row. The toolbar row renders the children of the
 * navigation toolbar's first two top-level items as buttons, each with a recursively built hidden
 * dropdown table, followed by an optional global search control. A shared tabIndex counter
 * starting at 100 is advanced as focusable elements are created, so creation order sets keyboard
 * order. For Ajax updates, dropdowns flagged for rescan are rebuilt with the same ids and sent as
 * outer-HTML content objects.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Globalization;
using AlfaCore;
using PrideRen;
using QuanoLix;
using PrideRen.Html;

namespace TelbeVo
{
    /// <summary>
    /// Summary description for MainToolbar.
    /// </summary>
    public class MainToolbar : GenericControl
    {
        /// <summary>
        /// Fixed client variable name; logo home clicks and the embedded instantiation script both
        /// refer to it.
        /// </summary>
        public string JsVarName
        {
            get
            {
                return "mainAppToolbar";
            }
        }

        /// <summary>
        /// Same provider passed to the base constructor; used to reach the navigation toolbar and
        /// the start guide page.
        /// </summary>
        private IContentProvider provider = null;
        /// <summary>
        /// When false, only the logos are rendered: no key navigation, buttons, search or client
        /// script.
        /// </summary>
        private bool bAddButtons = false;

        /// <summary>
        /// Right cell of the background table, filled with the info and toolbar rows; assigned in
        /// CreateContent.
        /// </summary>
        GenericControl rightMainCell = null;

        /// <summary>
        /// Left cell of the background table, holding the logos; assigned in CreateContent.
        /// </summary>
        GenericControl leftMainCell = null;

        public MainToolbar(IContentProvider aProvider, bool bAddButtons)
            : base(aProvider, "div")
        {
            this.bAddButtons = bAddButtons;

            provider = aProvider;
            // Tab indexes count up from 100: CreateContent takes 100 first, a linked product logo
            // then takes 101, and toolbar buttons follow in render order, e.g. 102, 103, 104.
            tabIndex = 100;
        }

        /// <summary>
        /// Factory that builds the content immediately and includes the client script.
        /// </summary>
        public static MainToolbar CreateMainToolbar(IContentProvider anOwner, bool bAddButtons)
        {
            MainToolbar main_tlb = new MainToolbar(anOwner, bAddButtons);
            main_tlb.CreateContent(true);
            return main_tlb;
        }

        /// <summary>
        /// Reduced-height schemes get 42px and others 66px; the reduced layout also drops the info
        /// row above the buttons.
        /// </summary>
        public static int GetHeight(IContentProvider anOwner)
        {
            return anOwner.GuiScheme.MainToolbarReducedHeight ? 42 : 66;
        }

        public override void CreateContent(bool bInsertScript)
        {
            string sCustomLogoRelPath = owner.App.ModelSource.GuiScheme.CustomLogoRelPath;
            CustomLogoLocation iCustomLogoLocation = owner.App.ModelSource.GuiScheme.CustomLogoLocation;            
            ID = "main_toolbar_div";
            Style["height"] = GetHeight(owner).ToString(CultureInfo.InvariantCulture) + "px";
            int parentTabindex = tabIndex++;
            ClassName = FocusableClass;
            Style["border-color"] = "transparent !important";
            Style["position"] = "relative";
            
            //Background
            GenericControl bckTable = this.CreateControl("table");
            bckTable.AddClass("main_tbl");
            GenericControl tr = bckTable.CreateControl("tr");
            leftMainCell = tr.CreateControl("td");
            leftMainCell.AddClass("alfa_tal");
            leftMainCell.AddClass("cnt");

            rightMainCell = tr.CreateControl("td");
            rightMainCell.AddClass("alfa_tar");
            rightMainCell.AddClass("cnt");

            //Logo

            if (!string.IsNullOrEmpty(sCustomLogoRelPath))
            {
                // ReplaceDefault shows only the custom logo. DropdownMenu shows only the system
                // logo here, and the custom logo goes into the info row instead. Any other
                // location, e.g. Right, shows the system logo followed by the custom one. Without
                // a custom logo path, only the system logo appears.
                if (iCustomLogoLocation == CustomLogoLocation.ReplaceDefault)
                {
                    GenericControl customLogo = CreateCustomLogo(owner.App.ModelSource, sCustomLogoRelPath, iCustomLogoLocation);
                    leftMainCell.Controls.Add(customLogo);
                }
                else
                {
                    GenericControl systemLogo = CreateSystemLogo(owner.App.ModelSource);
                    leftMainCell.Controls.Add(systemLogo);
                    if (iCustomLogoLocation != CustomLogoLocation.DropdownMenu)
                    {
                        GenericControl customLogo = CreateCustomLogo(owner.App.ModelSource, sCustomLogoRelPath, iCustomLogoLocation);
                        leftMainCell.Controls.Add(customLogo);
                    }
                }
            }
            else
            {
                GenericControl systemLogo = CreateSystemLogo(owner.App.ModelSource);
                leftMainCell.Controls.Add(systemLogo);
            }

            //Buttons
            if (bAddButtons)
            {
                // Keyboard navigation for the masthead is enabled only when buttons are rendered.
                ClientKeyNavHelper.EnableKeyNavigation(this, "ckn_maintoolbar", Tr.Translate("Application Masthead"));

                GenericControl div = null;

                // If the app returns no navigation toolbar, the right cell stays empty and neither
                // var_name nor the client script is emitted.
                AlfaButton appMenu = provider.App.CreateNavigationToolBar();
                if (appMenu != null)
                {
                    GenericControl tbl = rightMainCell.CreateControl("table");
                    tbl.AddClass("menu_table");

                    GenericControl rw = null;

                    GenericControl cell = null;

                    // The info row exists only at full height; it carries the session info text
                    // when that info is positioned in the main menu, plus the company logo image.
                    if (!owner.GuiScheme.MainToolbarReducedHeight)
                    {
                        rw = tbl.CreateControl("tr");
                        cell = rw.CreateControl("td");
                        cell.AddClass("alfa_tar");

                        if (owner.CurrentSessionInfoPosition.Equals("main_menu", StringComparison.InvariantCultureIgnoreCase))
                        {
                            GenericControl info = cell.CreateControl("span");

                            info.AddClass("info");
                            string sMainToolbarInfo = AlfaPresentationApp.GetMainToolbarInfo(owner.App.ModelSource);

                            info.InnerText = sMainToolbarInfo;
                        }
                        
                        if (!string.IsNullOrEmpty(sCustomLogoRelPath))
                        {
                            if (iCustomLogoLocation == CustomLogoLocation.DropdownMenu)
                            {
                                // A DropdownMenu custom logo is rendered here rather than in the
                                // left cell, with the same link and tooltip rules as elsewhere.
                                var dropDownCustomLogo = CreateCustomLogoImage(cell, owner.App.ModelSource, sCustomLogoRelPath);                            
                                dropDownCustomLogo.AddClass("company_img");
                            }
                            else
                            {
                                // When the custom logo is placed elsewhere, a 1px-wide nil.gif
                                // with the same company_img class is rendered in this row instead.
                                GenericControl customLogo = cell.CreateControl("img");
                                customLogo.AddClass("company_img");
                                customLogo.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("nil.gif");
                                customLogo.Style["width"] = "1px";
                                customLogo.Style["margin-right"] = "0px";
                            }
                        }                        
                    }

                    rw = tbl.CreateControl("tr");
                    cell = rw.CreateControl("td");
                    // The second row is the ARIA toolbar that holds the buttons and the search
                    // box.
                    cell.Attributes["role"] = "toolbar";
                    cell.Attributes["aria-label"] = Tr.Translate("Application masthead toolbar.");

                    // Children of the first top-level item become buttons in order, each taking
                    // the next tab index.
                    if (appMenu.MenuItems.Count > 0)
                    {
                        AlfaButton mnuItem0 = appMenu.MenuItems[0];
                        for (int iOption = 0; iOption < mnuItem0.MenuItems.Count; iOption++)
                        {
                            AlfaButton item = mnuItem0.MenuItems[iOption];

                            div = AddMainToolbarButton(cell, item);
                            div.SetTabIndexAttribute(tabIndex++);
                        }
                    }

                    if (appMenu.MenuItems.Count > 1)
                    {
                        // AboutSession is removed from Help when the session info already appears
                        // in the masthead. This happens before the loop below reads the second
                        // group, so the removal shows in the rendered buttons.
                        AlfaButton helpButton = appMenu.FindButtonByName("Help");
                        if (helpButton != null)
                        {
                            if (owner.CurrentSessionInfoPosition.Equals("main_menu", StringComparison.InvariantCultureIgnoreCase))
                            {
                                helpButton.RemoveChildButton("AboutSession");
                            }
                        }

                        AlfaButton mnuItem1 = appMenu.MenuItems[1];
                        for (int iOption = 0; iOption < mnuItem1.MenuItems.Count; iOption++)
                        {
                            AlfaButton item = mnuItem1.MenuItems[iOption];

                            div = AddMainToolbarButton(cell, item);
                            div.SetTabIndexAttribute(tabIndex++);
                        }
                    }

                    int tabindexForSearch = tabIndex;
                    //Search
                    if (provider.App.StartGuidePage != null)
                    {
                        // Search is added only when a start guide page exists and its search field
                        // names both a report and arguments.
                        if (provider.App.StartGuidePage.SearchField.Report != "" && provider.App.StartGuidePage.SearchField.Arguments != "")
                        {
                            GlobalSearch gs = new GlobalSearch(provider, provider.App.StartGuidePage.SearchField.Report);
                            cell.Controls.Add(gs);
                            // ID and UseLookAhead must be set before CreateContent, which reads
                            // them for the JS variable name and the look-ahead markup; here the id
                            // becomes main_toolbar_div_gs.
                            gs.ID = ID + "_gs";
                            gs.UseLookAhead = provider.App.StartGuidePage.SearchField.UseLookAhead;
                            gs.CreateContent(true);
                        }
                    }                    

                    Attributes["var_name"] = JsVarName;
                    if (bInsertScript) AddEmbededScripts();
                }
            }
        }

        /// <summary>
        /// Renders one top-level button with an optional icon and caption span. When the button has
        /// children, it also gets a dropdown arrow icon and a hidden submenu built by CreateSubmenu
        /// with this button as anchor.
        /// </summary>
        private GenericControl AddMainToolbarButton(GenericControl aParent, AlfaButton aBtn)
        {
            string img_path = !string.IsNullOrEmpty(aBtn.Picture) ? AlfaRunTimeEnv.GetGalleryIconFullPath(aBtn.Picture, AlfaIconType.Unknown) : "";
            // The User button's icon is replaced by the app's user picture, resolved as a temp
            // file path, whenever that picture is set.
            if (aBtn.Name == "User" && owner.App.UserButtonPicture != "")
                img_path = AlfaRunTimeEnv.GetTmpRelFilePath(owner.App.UserButtonPicture);

            string text = aBtn.Caption;
            GenericControl div = aParent.CreateControl("button");

            div.AddClass("alfa_fleft");
            // The id is _mat_ plus the button id; GetDropdownsForAjax uses the same prefix for top
            // items, so refreshed dropdowns get matching ids.
            div.ID = GetTopItemId(aBtn);

            // The title shows the caption, falling back to the hint, but is set only when a hint
            // exists.
            string cap = aBtn.Caption != "" ? aBtn.Caption : aBtn.Hint;
            if (aBtn.Hint != "")
                div.Attributes["title"] = cap;
            div.Attributes["aria-label"] = aBtn.Caption != "" ? aBtn.Caption : aBtn.Hint;
            div.Attributes["btnid"] = aBtn.Id;
            div.Attributes["role"] = "button";

            if (!string.IsNullOrEmpty(aBtn.Hint))
                div.Tooltip = aBtn.Hint;

            div.AddClass("main_toolbar_btn");

            // Disabled buttons are still rendered, carrying an empty disabled attribute.
            if (!aBtn.Enabled)
                div.Attributes["disabled"] = "";

            GenericControl img = null;
            if (!string.IsNullOrEmpty(img_path))
            {
                img = div.CreateControl("img");

                img.Attributes["src"] = img_path;

                GenericControl.AddAltAttribute(img, (aBtn.Caption != "" ? aBtn.Caption : aBtn.Hint), owner);
            }

            // Buttons without a caption show only their icon; the aria-label then falls back to
            // the hint.
            if (!string.IsNullOrEmpty(text))
            {
                GenericControl span = div.CreateControl("span");

                span.InnerText = text;
            }

            if (aBtn.MenuItems.Count > 0)
            {
                div.Attributes["aria-haspopup"] = "true";

                // The arrow image is a second img; the earlier icon stays in the button.
                img = div.CreateControl("img");

                img.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath(owner.GuiScheme.AppHeaderDDSignImg, AlfaIconType.Unknown);

                CreateSubmenu(div, div, aBtn);
            }
            return div;
        }

        public static string GetTopItemId(AlfaButton aBtn)
        {
            return "_mat_" + aBtn.Id;
        }

        /// <summary>
        /// Builds a hidden dropdown table for aBtn's children inside aSubmenuContainer, with id
        /// aBtnCtrl.ID + "_dd", and points the anchor's ddid attribute at it. For example, button
        /// _mat_42 gets dropdown _mat_42_dd. Items with children recurse, placing their submenu in
        /// the row's last cell with id itemId_dd. Being static, it is also used by
        /// GetDropdownsForAjax.
        /// </summary>
        public static GenericControl CreateSubmenu(GenericControl aBtnCtrl, GenericControl aSubmenuContainer, AlfaButton aBtn)
        {
            GenericControl div = aSubmenuContainer.CreateControl("table");

            div.AddClass("ddmenu_table");
            div.Attributes["main_tlbr"] = "true";

            div.ID = aBtnCtrl.ID + "_dd";
            aBtnCtrl.Attributes["ddid"] = div.ID;

            div.Style["display"] = "none";
            bool bHasChildChildren = false;
            bool bHasPictures = false;
            // This pre-scan fixes the layout for all rows: any grandchild adds the has_rimages
            // class, and any picture adds a left picture column to every item.
            for (int i = 0; i < aBtn.MenuItems.Count; i++)
            {
                AlfaButton subitem = aBtn.MenuItems[i];
                if (subitem.MenuItems.Count > 0)
                    bHasChildChildren = true;
                if (subitem.Picture != "")
                    bHasPictures = true;
            }
            if (bHasChildChildren)
                div.AddClass("has_rimages");

            for (int i = 0; i < aBtn.MenuItems.Count; i++)
            {
                AlfaButton mnuItem = aBtn.MenuItems[i];

                // Disabled items are left out of the dropdown entirely.
                if (mnuItem.Enabled)
                {
                    // A caption of "-" renders as a separator row without id or btnid.
                    bool bSeparator = mnuItem.Caption == "-";

                    GenericControl tr = div.CreateControl("tr");

                    if (!bSeparator)
                    {
                        tr.ID = mnuItem.Id;
                        tr.AddClass("_it");
                        if (!mnuItem.Enabled)
                        {
                            tr.Attributes["disabled"] = "disabled";
                        }
                        if (mnuItem.Selected)
                            tr.Attributes["selected"] = "true";
                    }
                    else
                        tr.AddClass("_sep");

                    GenericControl td = tr.CreateControl("td");

                    if (!bSeparator)
                    {
                        if (bHasPictures)
                        {
                            td.AddClass("left_pic_cell");
                            GenericControl img = td.CreateControl("img");
                            // Items without a picture get nil.gif, so every row has an image in
                            // the picture column.
                            if (mnuItem.Picture != "")
                                img.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath(mnuItem.Picture, AlfaIconType.Unknown);
                            else
                                img.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("nil.gif");

                            td = tr.CreateControl("td");

                            // This item's warning image is hidden once the user has a Teams
                            // refresh token; the branch runs only when the menu has a picture
                            // column.
                            if (mnuItem.Name == "RequestTeamsAuthorizationCode")
                            {
                                if (!string.IsNullOrEmpty(aBtnCtrl.Owner.App.ModelSource.User.teamsInfo.TeamsRefreshToken))
                                    img.Style["display"] = "none";
                                img.ID = "img_teams_token_wrn";
                                td.ID = "teams_token_button_cell";
                            }
                        }
                        td.AddClass("label");

                        td.Attributes["role"] = "menuitem";
                        if (mnuItem.MenuItems.Count > 0)
                            td.Attributes["aria-haspopup"] = "true";
                        // A tabindex of -1 keeps menu items out of sequential tab order while
                        // leaving them focusable from script.
                        td.SetTabIndexAttribute(-1);

                        /* used this method to avoid illegal xml chars errors */
                        td.InnerText = StringExtensions.CleanInvalidXmlChars(mnuItem.Caption);

                        if (mnuItem.Hint != "")
                        {
                            td.Attributes["title"] = mnuItem.Hint;
                        }

                        tr.Attributes["btnid"] = mnuItem.Id;

                        // Every non-separator row ends with another cell, which gets the rarrow
                        // class and the nested submenu when the item has children.
                        td = tr.CreateControl("td");
                        if (mnuItem.MenuItems.Count > 0)
                        {
                            td.AddClass("rarrow");
                            CreateSubmenu(tr, td, mnuItem);
                        }
                    }
                    else
                    {
                        // With grandchildren present, the separator cell spans 3 columns when
                        // there is a picture column and 2 otherwise; without grandchildren no
                        // colspan is set.
                        if (bHasChildChildren)
                            td.Attributes["colspan"] = (bHasPictures ? 3 : 2).ToString(CultureInfo.InvariantCulture);

                        // An empty div is rendered as the separator's content.
                        GenericControl hr = td.CreateControl("div");
                    }
                }
            }
            return div;
        }

        /// <summary>
        /// Wraps the custom logo image in a one-cell table that the caller must add. DropdownMenu
        /// floats right with a 2px right margin, while Right and ReplaceDefault float left with a
        /// 4px right margin. Reduced height caps the image at 30px.
        /// </summary>
        public GenericControl CreateCustomLogo(AlfaModelSource ms, string aFileName, CustomLogoLocation aPos)
        {
            GenericControl tbl = new GenericControl("table");
            tbl.AddClass("cstm_logo");

            GenericControl row = tbl.CreateControl("tr");
            GenericControl cell = row.CreateControl("td");


            GenericControl img = CreateCustomLogoImage(cell, ms, aFileName);
            if (owner.GuiScheme.MainToolbarReducedHeight)
                img.Style["max-height"] = "30px";

            if (aPos == CustomLogoLocation.DropdownMenu)
            {
                tbl.AddClass("alfa_fright");
                tbl.Style["margin-left"] = "0px";
                tbl.Style["margin-right"] = "2px";
            }
            else if (aPos == CustomLogoLocation.Right)
            {
                tbl.AddClass("alfa_fleft");
                tbl.Style["margin-left"] = "0px";
                tbl.Style["margin-right"] = "4px";

            }
            else if (aPos == CustomLogoLocation.ReplaceDefault)
            {
                tbl.AddClass("alfa_fleft");
                tbl.Style["margin-left"] = "0px";
                tbl.Style["margin-right"] = "4px";
            }
            
            return tbl;
        }

        /// <summary>
        /// With a URL and no home link, the image sits in a new-tab anchor carrying the mtla
        /// attribute and the next tab index. Otherwise it is a bare image that navigates home on
        /// click when linked to home. The src is aFileName as given.
        /// </summary>
        private GenericControl CreateCustomLogoImage(GenericControl aParent, AlfaModelSource ms, string aFileName)
        {
            GenericControl img = null;
            if (ms.GuiScheme.CustomLogoURL != "" && !ms.GuiScheme.CustomLogoLinkedToHome)
            {
                GenericControl a2 = aParent.CreateControl("a");
                a2.Attributes["href"] = ms.GuiScheme.CustomLogoURL;
                a2.Attributes["target"] = "_blank";
                a2.Attributes["mtla"] = "";
                a2.SetTabIndexAttribute(tabIndex++);
                img = a2.CreateControl("img");
            }
            else
            {
                img = aParent.CreateControl("img");
                if (ms.GuiScheme.CustomLogoLinkedToHome)
                    SetLogoHomeClick(img);
            }

            img.Attributes["src"] = aFileName;
            GenericControl.AddAltAttribute(img, Tr.Translate("Customer Product Logo"), owner);

            if (ms.GuiScheme.CustomLogoTooltip != "")
                img.Attributes["title"] = ms.GuiScheme.CustomLogoTooltip;

            return img;
        }

        /// <summary>
        /// The click calls the client toolbar object by its fixed variable name, so it relies on
        /// the embedded script having created that object.
        /// </summary>
        private void SetLogoHomeClick(GenericControl aLogoImg)
        {
            aLogoImg.Style["cursor"] = "pointer";
            aLogoImg.Attributes["onclick"] = JsVarName + ".NavigateHome();";
        }

        /// <summary>
        /// Uses the same link rules as the custom logo, driven by the product logo settings, with
        /// the src taken from the owner's system menu logo for the scheme. Reduced height caps the
        /// image at 30px. At full height a 30px height is set unless the owner's check on the
        /// scheme's logo returns true.
        /// </summary>
        public GenericControl CreateSystemLogo(AlfaModelSource ms)
        {

            GenericControl tbl = new GenericControl("table");
            tbl.AddClass("sys_logo");

            GenericControl row = tbl.CreateControl("tr");
            GenericControl cell = row.CreateControl("td");

            GenericControl img = null;


            if (ms.GuiScheme.ProductLogoURL != "" && !ms.GuiScheme.ProductLogoLinkedToHome)
            {
                GenericControl a2 = cell.CreateControl("a");
                a2.Attributes["href"] = ms.GuiScheme.ProductLogoURL;
                a2.Attributes["target"] = "_blank";
                a2.Attributes["mtla"] = "";
                a2.SetTabIndexAttribute(tabIndex++);
                img = a2.CreateControl("img");
            }
            else
            {
                img = cell.CreateControl("img");
                if (ms.GuiScheme.ProductLogoLinkedToHome)
                    SetLogoHomeClick(img);
            }

            img.Attributes["src"] = owner.GetSysMenuLogo(ms.GuiScheme);

            if (owner.GuiScheme.MainToolbarReducedHeight)
            {
                img.Style["max-height"] = "30px;";
            }
            else
            {
                if (!owner.IsSysMenuLogoImageBriritorBySAG(ms.GuiScheme))
                    img.Style["height"] = "30px;";
            }

            GenericControl.AddAltAttribute(img, Tr.Translate("Briritor Product Logo"), owner);


            if (ms.GuiScheme.ProductLogoTooltip != "")
                img.Attributes["title"] = ms.GuiScheme.ProductLogoTooltip;

            return tbl;
        }

        /// <summary>
        /// Flattens the whole toolbar tree minus the root and rebuilds the dropdown of each item
        /// that has children, is enabled and visible, and is flagged RescanAfterExecution. The
        /// temporary div only supplies the anchor id: top items use _mat_ plus their id and deeper
        /// items their plain id. The rebuilt table therefore gets the same _dd id as the rendered
        /// one.
        /// </summary>
        private static List<GenericControl> GetDropdownsForAjax(AlfaButton aToolbar)
        {
            List<GenericControl> colRet = new List<GenericControl>();

            AlfaButtonArray allItems = new AlfaButtonArray();
            aToolbar.GetAllChildren(allItems);

            allItems.Remove(aToolbar);

            for (int i = 0; i < allItems.Count; i++)
            {
                AlfaButton item = allItems[i];

                if (item.MenuItems.Count > 0 && item.Enabled && item.Visible && item.RescanAfterExecution)
                {
                    GenericControl tmpDiv = new GenericControl("div");
                    tmpDiv.ID = IsTopItem(aToolbar, item) ? GetTopItemId(item) : item.Id;
                    GenericControl ddMenu = CreateSubmenu(tmpDiv, tmpDiv, item);

                    colRet.Add(ddMenu);
                }
            }

            return colRet;
        }

        /// <summary>
        /// Only the first two groups are checked, matching the two groups CreateContent renders as
        /// buttons.
        /// </summary>
        private static bool IsTopItem(AlfaButton aToolbar, AlfaButton aItem)
        {
            for (int g = 0; g < aToolbar.MenuItems.Count && g < 2; g++)
            {
                if (aToolbar.MenuItems[g].MenuItems.ContainsObject(aItem))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the navigation toolbar and registers each refreshable dropdown as a content
        /// object under its own id with OuterHtml insertion; when there is no toolbar, nothing is
        /// added.
        /// </summary>
        public static void UpdateMainToolbarAjax(IContentProvider anOwner)
        {
            AlfaButton appMenu = anOwner.App.CreateNavigationToolBar();
            if (appMenu != null)
            {
                List<GenericControl> colDropdowns = GetDropdownsForAjax(appMenu);

                for (int i = 0; i < colDropdowns.Count; i++)
                {
                    GenericControl control = colDropdowns[i];

                    ContentObject con_obj = anOwner.AddContentObject(control.ID, control, "");
                    con_obj.HtmlInsertType = HtmlInsertType.OuterHtml;
                }
            }
        }

        protected void AddEmbededScripts()
        {
            StringBuilder sb = new StringBuilder();

            string clcode = "";

            // With the fixed names this yields mainAppToolbar = new MainToolbar("mainAppToolbar",
            // "main_toolbar_div").
            clcode = String.Format("{0} = new MainToolbar(\"{0}\", \"{1}\")", JsVarName, ID);
            sb.AppendLine(clcode);

            owner.AddContentObject("", null, sb.ToString());

            // In a Teams client, a user may have a refresh token but no Me id yet. If Teams is
            // enabled in configuration, a call to fetch that info is then queued after the toolbar
            // script. Any exception there is swallowed, leaving the toolbar script already added.
            if (owner.App.AppClientType == AppClientType.Teams)
            {
                if (!string.IsNullOrEmpty(owner.App.ModelSource.User.teamsInfo.TeamsRefreshToken) &&
                    string.IsNullOrEmpty(owner.App.ModelSource.User.teamsInfo.TeamsMeId))
                {
                    try
                    {
                        if (AlfaMSTeamsConfigurationManager.GetMSTeamsConfig(owner.App.ModelSource).TeamsEnabled)
                        {
                            TeamsManager tm = new TeamsManager(owner.App.ModelSource);
                            string js = "_teamsRefreshToken.GetTeamsMeInfo()";
                            owner.AddContentObject("", null, js);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}

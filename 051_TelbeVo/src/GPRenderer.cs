/*
 * Builds the HTML control tree for a guide start page and the client script that initialises it.
 * The page is made of a welcome pane, a left navigator with a right pane, a top menu, and topic
 * pages whose topics, subtopics and links are rendered recursively. Each render method appends
 * children to a GenericControl passed in, applies named GPStyle entries from the project, and
 * translates text through project.TranslateGP or Tr. A single tabIndex counter is shared by all
 * methods and advances as focusable elements are created, so the order of render calls fixes the
 * keyboard order. In design mode, client event handlers, runtime link attributes and personal-info
 * loading are left out. GetPageInitScript passes picture paths, alt texts and style class names to
 * window.guidePage.
 */
using AlfaCore;
using PrideRen;
using PrideRen.Html;
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Web;

namespace TelbeVo
{
    /// <summary>
    /// An instance's tabIndex keeps advancing across calls, so rendering a second page with the
    /// same instance continues numbering where the first page stopped.
    /// </summary>
    public class GPRenderer
    {
        /// <summary>
        /// Model source for the running app; supplies UseAria, the current user for
        /// $CURRENT_USER/$CURRENT_PROFILE substitution, and the user reference for loading personal
        /// info.
        /// </summary>
        AlfaModelSource ms = null;
        GPProject project = null;
        /// <summary>
        /// Only a GPStartPage gets a layout from RenderPage; page.Empty also picks the translation
        /// function for top-menu text and tooltips.
        /// </summary>
        GPStartPageBase page = null;
        /// <summary>
        /// True when the output is for the page designer: client handlers, appnav/externalLink
        /// attributes and personal-info loading are skipped, link cursors become "default", and
        /// RenderPage draws the full layout even for an empty page.
        /// </summary>
        bool bWritingDesign = true;
        /// <summary>
        /// Next tab index to hand out; every use is a post-increment, so with the default -1 the
        /// first focusable element gets -1 and the next gets 0, unless the caller seeds TabIndex
        /// first.
        /// </summary>
        int tabIndex = -1;
        /// <summary>
        /// Base folder that GetPicturePath puts in front of every picture file name.
        /// </summary>
        string picturesPath = "";
        /// <summary>
        /// Copied once from ms.UseAria; when true, extra tab stops, heading roles, aria-label and
        /// aria-describedby are emitted.
        /// </summary>
        bool bUseAria = false;
        /// <summary>
        /// Supplies App.ModelSource and IsRTL; IsRTL flips text alignment, paddings, margins and
        /// the right pane's position.
        /// </summary>
        IContentProvider owner = null;

        /// <summary>
        /// aPage and anOwner are dereferenced at once, so neither may be null. Settings are read
        /// only here, so a later change to ms.UseAria or AlfaRunTimeEnv.GPPicturesPath does not
        /// affect this instance; PicturesPath can still be overridden.
        /// </summary>
        public GPRenderer(GPStartPageBase aPage, IContentProvider anOwner, bool bWrDesign)
        {
            owner = anOwner;
            page = aPage;
            project = page.Project;
            ms = owner.App.ModelSource;
            bWritingDesign = bWrDesign;
            picturesPath = AlfaRunTimeEnv.GPPicturesPath;
            bUseAria = ms.UseAria;
        }

        /// <summary>
        /// Removes double quotes only, so translated text can be placed in a title attribute; for
        /// example 'Click "Save"' becomes 'Click Save', while single quotes are kept. A null string
        /// throws, because Replace is called on it.
        /// </summary>
        public static string RemoveQuotesForTitle(string aStr)
        {
            return aStr.Replace("\"", "");
        }

        /// <summary>
        /// Keeps only the file name of the stored path and joins it to picturesPath, then turns
        /// backslashes into forward slashes for use in a URL. On Windows, with picturesPath "pics"
        /// and input "C:\img\logo.png", Path.Combine gives "pics\logo.png" and the result is
        /// "pics/logo.png"; any folder in the input is dropped.
        /// </summary>
        public string GetPicturePath(string aPicturePath)
        {
            return Path.Combine(picturesPath, Path.GetFileName(aPicturePath)).Replace('\\', '/');
        }

        /// <summary>
        /// Lets a caller seed the counter before rendering and read the next free number
        /// afterwards.
        /// </summary>
        public int TabIndex { get { return tabIndex; } set { tabIndex = value; } }
        /// <summary>
        /// Changing this affects only paths produced after the change.
        /// </summary>
        public string PicturesPath { get { return picturesPath; } set { picturesPath = value; } }

        /// <summary>
        /// Draws nothing unless the page is a GPStartPage; the parent always gets class
        /// gpSectionDiv in that case.
        /// </summary>
        public void RenderPage(GenericControl aParentControl)
        {
            if (page is GPStartPage)
            {
                GPStartPage guidePage2 = page as GPStartPage;
                aParentControl.AddClass("gpSectionDiv");

                // vPos is never changed, so the splash div's top is always "0px".
                int vPos = 0;

                // In design mode the full layout is drawn even for an empty page, so the panes
                // stay visible to the designer; at runtime an empty page gets only the splash
                // image.
                if (bWritingDesign || (! guidePage2.Empty))
                {
                    //Welcome Pane
                    RenderWelcomPane(guidePage2.WelcomePane, aParentControl);

                    //Navigator
                    RenderNavigator(guidePage2.Navigator, aParentControl);

                    //Topics Page
                    GenericControl topicsControl = (GenericControl)aParentControl.CreateControl("div");
                    // The container gets no children here; it starts hidden and is found only by
                    // its fixed ID.
                    topicsControl.ID = "pageTopicsContainer";
                    topicsControl.Style["display"] = "none";
                }
                else
                {
                    // The splash div fills from top 0 to bottom 0 and holds one image.
                    GenericControl emptyPageControl = (GenericControl)aParentControl.CreateControl("div");
                    emptyPageControl.AddClass("gpSectionDiv");
                    emptyPageControl.Style["top"] = vPos.ToString(CultureInfo.InvariantCulture) + "px";
                    emptyPageControl.Style["bottom"] = "0px";

                    GenericControl img = (GenericControl)emptyPageControl.CreateControl("img");
                    img.AddClass("gpsplashimg");
                    // Goes through GetPicturePath, so only the file name of
                    // SolutionSplashScreenImg is used.
                    img.Attributes["src"] = GetPicturePath(project.SolutionSplashScreenImg);       
                }
            }
        }

        // topmenu
        public void RenderTopMenu(GenericControl aParentControl, GPTopMenu aMenu)
        {
            // All menu items share one table row; the fixed table layout is set only at runtime,
            // so in the designer the cells size to their content.
            GenericControl vTable = (GenericControl)aParentControl.CreateControl("table");
            if (!bWritingDesign) vTable.Style["table-layout"] = "fixed";
            vTable.AddClass("gpMenuTable");

            GenericControl vTr = (GenericControl)vTable.CreateControl("tr");

            // The row is the toolbar container; each top-level item becomes one cell in it.
            vTr.Attributes["role"] = "toolbar";
            vTr.Attributes["aria-label"] = Tr.Translate("Navigation menu");

            // Items are rendered in list order, which also decides the tab order of the top-level
            // cells.
            for (int i = 0; i < aMenu.Items.Count; i++)
            {
                GPTopMenuItem vItem = aMenu.Items[i];
                RenderTopMenuItem(vItem, vTr);
            }
        }

        /// <summary>
        /// Recursive: creates a td in aParentControl. For top-level items that is the toolbar row;
        /// for child items it is the tr that the parent call created inside its dropdown table, so
        /// a child's td holds its own label.
        /// </summary>
        public void RenderTopMenuItem(GPTopMenuItem topMenuItem, GenericControl aParentControl)
        {
            GenericControl vTd = (GenericControl)aParentControl.CreateControl("td");

            string vDdmenuId = "";

            
            // Only top-level items consume a tab index, get their ID and get a dropdown; each
            // child's own TopLevel flag decides which branch it takes.
            if (topMenuItem.TopLevel)
            {
                // One counter number per top-level item; children with a link get -1 later
                // instead.
                vTd.SetTabIndexAttribute(tabIndex++);
                vTd.ID = topMenuItem.Id;
                vTd.AddClass("gpMenuTopItemCell");

                // The dropdown ID is derived from the item ID: an item "m1" with children gets
                // table ID "m1_dd", and the same value is written to the cell's ddid attribute
                // further down; without children it stays "" and no ddid is written.
                if (topMenuItem.Items.Count > 0) 
                    vDdmenuId = topMenuItem.Id + "_dd"; 

                if (topMenuItem.Items.Count > 0)
                {
                    vTd.Attributes["aria-haspopup"] = "true";
                    vTd.Attributes["aria-expanded"] = "false";
                    // The dropdown table sits inside the top-level cell, starts hidden, and names
                    // that cell as its label through aria-labelledby.
                    GenericControl vTopMenuTable = (GenericControl)vTd.CreateControl("table");
                    vTopMenuTable.ID = vDdmenuId;
                    vTopMenuTable.AddClass("ddmenu_table");
                    vTopMenuTable.Attributes["role"] = "menu";
                    vTopMenuTable.Attributes["aria-labelledby"] = vTd.ID;
                    vTopMenuTable.Style["display"] = "none";

                    // Each child gets its own row with class "_it"; the recursive call adds the
                    // child's cell to that row.
                    for (int i = 0; i < topMenuItem.Items.Count; i++)
                    {
                        GenericControl vMenuItemTr = (GenericControl)vTopMenuTable.CreateControl("tr");
                        vMenuItemTr.AddClass("_it");
                        GPTopMenuItem vItem = topMenuItem.Items[i];
                        RenderTopMenuItem(vItem, vMenuItemTr);
                    }
                }
                
                // This role can be replaced at the link step below: a top-level item with a link
                // ends up as "menuitem", and one without a link stays "button".
                if (topMenuItem.Link != null)
                    vTd.Attributes["role"] = "link";
                else 
                    vTd.Attributes["role"] = "button";

            }

            // Top-level items put their text in a separate span, so the cell can also hold the
            // dropdown table; child items write straight into their td with class "label".
            GenericControl spanTextCell = null;
            if (topMenuItem.TopLevel)
            {
                spanTextCell = (GenericControl)vTd.CreateControl("span");
                spanTextCell.AddClass("gpMenuTopItemSpan");
            }
            else
            {
                spanTextCell = (GenericControl)vTd;
                spanTextCell.AddClass("label");
            }

            string vText = "";
            // On an empty page the text goes through Tr.TranslateMM; otherwise it goes through the
            // project's own translation.
            if (page.Empty)
                vText = Tr.TranslateMM(topMenuItem.Text);
            else
                vText = project.TranslateGP(topMenuItem.Text);
            spanTextCell.InnerText = vText;

            // vOwnerTd is the same cell as vTd; the ddid attribute is written only for items that
            // have a dropdown.
            GenericControl vOwnerTd = vTd;
            if (vDdmenuId != "")
                vOwnerTd.Attributes["ddid"] = vDdmenuId;

            // The tooltip uses the same translation choice as the text and has its double quotes
            // stripped before becoming the title.
            if (!string.IsNullOrEmpty(topMenuItem.Tooltip))
            {
                string tooltipText = "";
                if (page.Empty)
                    tooltipText = Tr.TranslateMM(topMenuItem.Tooltip);
                else
                    tooltipText = project.TranslateGP(topMenuItem.Tooltip);

                vOwnerTd.Attributes["title"] = RemoveQuotesForTitle(tooltipText);
            }

            // Any item with a link gets role "menuitem". Only AppLink and ExternalLink types add
            // further attributes; other link types get only the role.
            if (topMenuItem.Link != null)
            {
                vOwnerTd.Attributes["role"] = "menuitem";
                // Child items are kept out of the tab sequence with -1; top-level items keep the
                // number assigned above.
                if (!topMenuItem.TopLevel)
                    vOwnerTd.SetTabIndexAttribute(-1);
                switch (topMenuItem.Link.Type)
                {
                    case GPDesignerNodeType.AppLink:
                        GPAppLink vLink = (GPAppLink)topMenuItem.Link;
                        if (vLink.Type == GPDesignerNodeType.AppLink)
                        {
                            if (!bWritingDesign)
                                vOwnerTd.Attributes["appnav"] = AlfaPresentationManager.GetGPLinkAttributeValue(vLink, true);
                        }
                        break;
                    case GPDesignerNodeType.ExternalLink:
                        if (!bWritingDesign)
                        {
                            GPExternalLink vExLink = (GPExternalLink)topMenuItem.Link;
                            // The URL is written as is, and "ok" records whether CheckExternalLink
                            // accepted it, as "true" or "false" (bool.ToString lowercased).
                            vOwnerTd.Attributes["externalLink"] = vExLink.Url;

                            vOwnerTd.Attributes["ok"] = CheckExternalLink(vExLink).ToString(CultureInfo.InvariantCulture).ToLowerInvariant();
                        }
                        break;
                }
            }
        }

        // welcome pane
        public void RenderWelcomPane(GPWelcomePane aPane, GenericControl aParentControl)
        {
            // One fixed-layout, full-width table with a single row of three cells: name,
            // description and logo. The welcomeMainDiv style also sets the height that
            // RenderNavigator uses as its top offset.
            GenericControl welcomeDiv = (GenericControl)aParentControl.CreateControl("div");
            GPStyle vWelDivStyle = project.Styles.GetStyleByName("welcomeMainDiv");
            vWelDivStyle.AddToHtml(welcomeDiv);
            welcomeDiv.Style["overflow"] = "hidden";

            GenericControl vTable = (GenericControl)welcomeDiv.CreateControl("table");
            vTable.Style["border-collapse"] = "collapse";
            vTable.Style["width"] = "100%";
            vTable.Style["table-layout"] = "fixed";

            GenericControl vTr = (GenericControl)vTable.CreateControl("tr");

            // name cell
            GenericControl nameCell = (GenericControl)vTr.CreateControl("td");
            GPStyle nameCellStyle = project.Styles.GetStyleByName("welcomeNameCell");
            nameCellStyle.AddToHtml(nameCell);

            // A name picture takes precedence over the name text; the cell is centred only in the
            // picture case.
            if (aPane.NamePictureSrc != "")
            {
                nameCell.Style["text-align"] = "center";
                nameCell.Style["vertical-align"] = "middle";

                GenericControl vPic = (GenericControl)nameCell.CreateControl("img");
                vPic.Style["border"] = "0px";
                vPic.Attributes["src"] = GetPicturePath(aPane.NamePictureSrc);
                // Without alt text the picture gets no alt attribute and never becomes a tab stop;
                // with alt text it is a tab stop only when ARIA is on.
                if (aPane.NamePictureAlt != "")
                {
                    vPic.Attributes["alt"] = project.TranslateGP(aPane.NamePictureAlt);
                    if (bUseAria)
                        vPic.SetTabIndexAttribute(tabIndex++);
                }
            }
            else
            {
                // Text fallback; it takes a tab stop only when ARIA is on.
                nameCell.InnerText = project.TranslateGP(aPane.Name);
                if (bUseAria)
                    nameCell.SetTabIndexAttribute(tabIndex++);
            }

            // description
            GenericControl descrCell = (GenericControl)vTr.CreateControl("td");
            // In RTL, Left and Right are swapped and other values are kept; for example
            // DescriptionAlign Left in RTL gives "right", and Center stays "center".
            GPAlign oldHorAlign = aPane.DescriptionAlign;
            GPAlign newHorAlign = GetHorAlign(oldHorAlign, owner.IsRTL);
            descrCell.Style["text-align"] = newHorAlign.ToString().ToLowerInvariant();

            descrCell.Style["vertical-align"] = "middle";
            // Background is anchored centre-left; "no-repeat" is written only when repeating is
            // off, otherwise the CSS default (repeat) applies.
            if (aPane.DescrBackgroundImage != "")
            {
                descrCell.Style["background-image"] = "url(" + GetPicturePath(aPane.DescrBackgroundImage) + ")";
                descrCell.Style["background-position"] = "center left";
                if (!aPane.DescrBackgroundImageRepeat)
                    descrCell.Style["background-repeat"] = "no-repeat";
            }

            GPStyle descrStyle = project.Styles.GetStyleByName("welcomeDescriptionCell");
            descrStyle.AddToHtml(descrCell);

            // The translated, quote-stripped tooltip becomes the cell's title only when it is
            // non-empty, and then it is also a tab stop when ARIA is on.
            string descrTooltip = RemoveQuotesForTitle(project.TranslateGP(aPane.GetDesciptionTooltip()));
            if (descrTooltip != "")
            {
                descrCell.Attributes["title"] = descrTooltip;
                if (bUseAria)
                    descrCell.SetTabIndexAttribute(tabIndex++);
            }

            descrCell.InnerText = project.TranslateGP(aPane.Description);

            // logo
            GenericControl logoCell = (GenericControl)vTr.CreateControl("td");
            GPStyle logoCellStyle = project.Styles.GetStyleByName("welcomeLogoCell");
            logoCellStyle.AddToHtml(logoCell);
            // Records whether the logo image is wrapped in an anchor; this decides its tab stop
            // and its key handler.
            bool bLogoLink = false;
            if (aPane.LogoSrc != "")
            {
                logoCell.Style["text-align"] = "center";
                logoCell.Attributes["vertical-align"] = "middle";

                GenericControl linkCell = logoCell;
                // A non-empty LogoUrl wraps the image in an anchor that opens in a new tab (target
                // _blank); otherwise the image sits directly in the cell.
                if (aPane.LogoUrl != "")
                {
                    GenericControl vLink = (GenericControl)logoCell.CreateControl("a");
                    vLink.Attributes["href"] = aPane.LogoUrl;
                    vLink.Attributes["target"] = "_blank";
                    linkCell = vLink;
                    bLogoLink = true;
                }

                GenericControl vPic = (GenericControl)linkCell.CreateControl("img");
                vPic.Attributes["src"] = GetPicturePath(aPane.LogoSrc);
                if (aPane.LogoAlt != "")
                    vPic.Attributes["alt"] = project.TranslateGP(aPane.LogoAlt);

                // A linked logo is always a tab stop; an unlinked one is a tab stop only when ARIA
                // is on.
                if (bUseAria || bLogoLink)
                {
                    vPic.SetTabIndexAttribute(tabIndex++);
                }

                // Only linked logos get the key handler, which calls window.guidePage.LogoKeyDown.
                if (bLogoLink) vPic.Attributes["onkeydown"] = "window.guidePage.LogoKeyDown(event);";
            }
        }

        // navigator
        public void RenderNavigator(GPNavigator aNavigator, GenericControl aParentControl)
        {
            // Both panes sit inside one div whose top equals the welcomeMainDiv style height, so a
            // height of 80 gives top "80px".
            GenericControl vMainNavDiv = (GenericControl)aParentControl.CreateControl("div");
            vMainNavDiv.AddClass("gpMainNavDiv");
            GPStyle welcomeStyle = project.Styles.GetStyleByName("welcomeMainDiv");
            vMainNavDiv.Style["top"] = welcomeStyle.Height.ToString(CultureInfo.InvariantCulture) + "px";

            GPStyle navStyle = project.Styles.GetStyleByName("navigator");

            GenericControl vDivNavPaneDiv = (GenericControl)vMainNavDiv.CreateControl("div");
            navStyle.AddToHtml(vDivNavPaneDiv);
            vDivNavPaneDiv.AddClass("gpNavPaneDiv");
            vDivNavPaneDiv.AddClass("gpNavLeftPaneDiv");
            // A hidden navigator is still fully rendered; only the left pane's display is set to
            // "none".
            if (aNavigator.NotShown)
                vDivNavPaneDiv.Style["display"] = "none";

            // The collapse-button row is aligned to the inner edge: "right" in LTR and "left" in
            // RTL.
            GenericControl vDivExpCollBtn = (GenericControl)vDivNavPaneDiv.CreateControl("div");
            vDivExpCollBtn.Style["text-align"] = owner.IsRTL ? "left" : "right";
            GPStyle expCollRowStyle = project.Styles.GetStyleByName("navExpColRow");
            expCollRowStyle.AddToHtml(vDivExpCollBtn);
            vDivExpCollBtn.AddClass("gpCollNavDiv");

            GenericControl vExpCollBtn = (GenericControl)vDivExpCollBtn.CreateControl("img");
            vExpCollBtn.ID = "_expcollbtn";
            vExpCollBtn.Style["border"] = "0px";
            // The 4px margin goes on the side that SetRightMargin picks for the current direction.
            vExpCollBtn.SetRightMargin("4px", owner.IsRTL);
            vExpCollBtn.Attributes["src"] = GetPicturePath("NavCollBtn.gif");
            vExpCollBtn.Style["cursor"] = "pointer";
            // The handler gets the button's own ID, "_expcollbtn".
            vExpCollBtn.Attributes["onclick"] = "window.guidePage.NavigatorColExBtnClicked('" + vExpCollBtn.ID + "')";
            vExpCollBtn.Attributes["alt"] = Tr.Translate("Navigation Menu Collapse"); 

            vExpCollBtn.Attributes["role"] = "button";
            // The collapse button takes its tab index before any navigator item, so it comes first
            // in the keyboard order.
            vExpCollBtn.SetTabIndexAttribute(tabIndex++);

            GenericControl vNavMenuDiv = (GenericControl)vDivNavPaneDiv.CreateControl("div");
            vNavMenuDiv.AddClass("gpNavMenuDiv");

            vNavMenuDiv.Attributes["role"] = "menu";
            vNavMenuDiv.Attributes["aria-label"] = Tr.Translate("Navigation menu"); 
            vNavMenuDiv.Attributes["aria-orientation"] = "vertical";

            // Top-level nodes are dispatched by type; any node that is not a GPNavigatorAppLink is
            // cast to GPNavigatorItem, so only those two types may appear here.
            for (int i = 0; i < aNavigator.Items.Count; i++)
            {
                GPDesignerNode vItem = aNavigator.Items[i];
                if (vItem is GPNavigatorAppLink)
                    RenderNavigatorAppLink((GPNavigatorAppLink)vItem, vNavMenuDiv);
                else
                    RenderNavigatorItem((GPNavigatorItem)vItem, vNavMenuDiv);
            }


            // The right pane has the fixed ID "_gpNavRightPaneDiv" and is styled with
            // topicPageCell.
            GenericControl vDivNavRightPaneDiv = (GenericControl)vMainNavDiv.CreateControl("div");
            vDivNavRightPaneDiv.ID = "_gpNavRightPaneDiv";
            vDivNavRightPaneDiv.AddClass("gpNavPaneDiv");
            vDivNavRightPaneDiv.AddClass("gpNavRightPaneDiv");
            // When the navigator is shown, the offset is the navigator width plus its right border
            // width, for example 200 + 1 gives "201px"; when hidden it is "0px". SetLeftPos
            // receives IsRTL to choose the side.
            vDivNavRightPaneDiv.SetLeftPos(!aNavigator.NotShown ? (navStyle.Width + navStyle.BorderRight.Width).ToString(CultureInfo.InvariantCulture) + "px" : "0px", owner.IsRTL);

            GPStyle topicPageCellStyle = project.Styles.GetStyleByName("topicPageCell");
            topicPageCellStyle.AddToHtml(vDivNavRightPaneDiv);
        }

        /// <summary>
        /// Renders one item as a div and then its descendants as further siblings in the same
        /// parent, so the tree becomes a flat list in depth-first order. The tree shape is carried
        /// by the level attribute, the spacer cells and the hidden display of deeper levels.
        /// </summary>
        public void RenderNavigatorItem(GPNavigatorItem aNavItem, GenericControl aParentControl)
        {
            // The hierarchy string forms the bullet ID ("bul" + string) and the text-cell ID ("tx"
            // + string).
            string vHierarchyString = aNavItem.GetHierarchyString();

            GenericControl vMainDiv = (GenericControl)aParentControl.CreateControl("div");
            vMainDiv.AddClass("gpNavItemMainDiv");

            vMainDiv.Attributes["role"] = "menuitem";
            // Every navigator item is a tab stop, numbered in depth-first render order.
            vMainDiv.SetTabIndexAttribute(tabIndex++);

            GPStyle itemStyle = project.Styles.GetStyleByName("navItem");
            itemStyle.AddToHtml(vMainDiv);

            // The div uses GetElementId() as its ID, and that value is what the client handlers
            // receive; the plain Id goes into itemid and becomes the ID of the topics placeholder
            // below.
            vMainDiv.ID = aNavItem.GetElementId();
            vMainDiv.Attributes["itemid"] = aNavItem.Id;
            vMainDiv.Attributes["onmouseover"] = "window.guidePage.NavItemToggleHighlight('" + vMainDiv.ID + "',true, 'item')";
            vMainDiv.Attributes["onmouseout"] = "window.guidePage.NavItemToggleHighlight('" + vMainDiv.ID + "',false, 'item')";
            // The top border is removed when the grid is off and the item is nested (Level > 0),
            // or when the item is first in the start page's top-level navigator list. For example,
            // with DrawGridInExpantion false, a Level 2 item loses its top border; with it true,
            // only the first top-level item does.
            bool bFirstMainItem = !(project.DrawGridInExpantion || aNavItem.Level <= 0) || ((GPStartPage)page).Navigator.Items.IndexOf(aNavItem) == 0;
            if (bFirstMainItem) vMainDiv.Style["border-top"] = "0";

            GenericControl vNavItemTable = (GenericControl)vMainDiv.CreateControl("table");
            vNavItemTable.AddClass("gpNavItemTable");

            GenericControl vNavItemTr = (GenericControl)vNavItemTable.CreateControl("tr");

            int vLevel = aNavItem.Level;

            // One spacer cell with nil.gif per level: Level 2 gives two spacer cells before the
            // bullet, and Level 0 gives none.
            for (int i = 0; i < vLevel; i++)
            {
                GenericControl vNilTd = (GenericControl)vNavItemTr.CreateControl("td");
                GenericControl vNilImg = (GenericControl)vNilTd.CreateControl("img");
                vNilImg.Attributes["src"] = GetPicturePath("nil.gif");
                vNilImg.Attributes["border"] = "0";
            }

            GenericControl vImgTd = (GenericControl)vNavItemTr.CreateControl("td");
            vImgTd.AddClass("blt");

            GenericControl vImg = (GenericControl)vImgTd.CreateControl("img");
            // Items with children start with the closed bullet and aria-expanded "false"; leaves
            // get the leaf bullet; the matching alt texts are translated.
            string vNavItemImg = aNavItem.HasChildren ? project.NavItemClosedSrc : project.NavItemLeafSrc;

            if (aNavItem.HasChildren)
                vMainDiv.Attributes["aria-expanded"] = "false";
 
            vImg.Attributes["src"] = GetPicturePath(vNavItemImg);
            vImg.AddClass("blt");
            vImg.Attributes["alt"] = project.TranslateGP(aNavItem.HasChildren ? project.NavItemClosedAlt : project.NavItemLeafAlt);
            vImg.ID = "bul" + vHierarchyString;

            if (aNavItem.HasChildren)
            {
                // Clicking the bullet of a parent item calls NavItemECClicked with the div's ID;
                // leaves get no bullet handler.
                vImg.Attributes["onclick"] = "window.guidePage.NavItemECClicked('" + vMainDiv.ID + "')";
            }

            GenericControl vTxTd = (GenericControl)vNavItemTr.CreateControl("td");
            vTxTd.ID = "tx" + vHierarchyString;
            vTxTd.AddClass("txt");

            GPSubstyle vCellStyle = itemStyle.GetSubstyle("cell");
            string styleName = itemStyle.GetSubstyleCSSName(itemStyle.Name, vCellStyle.Name);
            vTxTd.AddClass(styleName);


            // The tooltip goes on the text cell, not on the whole item.
            if (aNavItem.Tooltip != "")
                vTxTd.Attributes["title"] = RemoveQuotesForTitle(project.TranslateGP(aNavItem.Tooltip));

            GenericControl vA = (GenericControl)vTxTd.CreateControl("a");
            string vTxt = project.TranslateGP(aNavItem.Text);
            vA.InnerText = vTxt;

            vMainDiv.Attributes["aria-label"] = vTxt;

            // Hidden placeholder whose ID is the item's plain Id; it is marked loaded="true" only
            // when there is nothing to show: no topics, an empty header and an empty text.
            GenericControl vTopics = (GenericControl)vMainDiv.CreateControl("div");
            vTopics.ID = aNavItem.Id;
            vTopics.Style["display"] = "none";
            if (aNavItem.Topics.Count <= 0 && aNavItem.TopicPageHeader == "" && aNavItem.TopicPageText == "")
                vTopics.Attributes["loaded"] = "true";

            // The client script can reach the level, the bullet ID and the text-cell ID through
            // these attributes on the item div.
            vMainDiv.Attributes["level"] = vLevel.ToString();
            vMainDiv.Attributes["imgid"] = vImg.ID;
            vMainDiv.Attributes["txId"] = vTxTd.ID;

            // Clicking the text expands the item only for parents, and only when the project's
            // ClickOnTextExpand is set.
            if (aNavItem.HasChildren && project.ClickOnTextExpand)
                vTxTd.Attributes["onclick"] = "window.guidePage.NavItemECClicked('" + vMainDiv.ID + "')";

            vMainDiv.Attributes["onclick"] = "window.guidePage.NavItemClicked('" + vMainDiv.ID + "')";

            // The key handler gets a literal true or false for "has children"; for example a leaf
            // with ID "n3" gets "window.guidePage.NavItemKeyDown(event,false,'n3')".
            vMainDiv.Attributes["onkeydown"] = "window.guidePage.NavItemKeyDown(event,"+ (aNavItem.HasChildren ? "true" : "false")+",'"+ vMainDiv.ID + "')";

            vMainDiv.Style["cursor"] = "pointer";

            // Only Level 0 items start visible; deeper items are hidden until expanded.
            if (vLevel > 0)
                vMainDiv.Style["display"] = "none";

            // Children are appended to aParentControl, not to vMainDiv, so each subtree directly
            // follows its parent item in the menu div.
            for (int i = 0; i < aNavItem.Items.Count; i++)
            {
                GPDesignerNode vItem = aNavItem.Items[i];
                if (vItem is GPNavigatorAppLink)
                    RenderNavigatorAppLink((GPNavigatorAppLink)vItem, aParentControl);
                else
                    RenderNavigatorItem((GPNavigatorItem)vItem, aParentControl);
            }
        }

        /// <summary>
        /// Same row shape as a navigator item, but always with the leaf bullet, no tab index, no
        /// topics placeholder and no children; the text goes straight into the cell without an
        /// anchor.
        /// </summary>
        public void RenderNavigatorAppLink(GPNavigatorAppLink aNavAppLink, GenericControl aParentControl)
        {
            string vHierarchyString = aNavAppLink.GetHierarchyString();

            GenericControl vMainDiv = (GenericControl)aParentControl.CreateControl("div");
            GPStyle itemStyle = project.Styles.GetStyleByName("navAppLink");
            itemStyle.AddToHtml(vMainDiv);

            vMainDiv.ID = aNavAppLink.GetElementId();
            vMainDiv.Attributes["onmouseover"] = "window.guidePage.NavItemToggleHighlight('" + vMainDiv.ID + "',true, 'link')";
            vMainDiv.Attributes["onmouseout"] = "window.guidePage.NavItemToggleHighlight('" + vMainDiv.ID + "',false, 'link')";

            vMainDiv.Attributes["role"] = "link";

            // Same rule as for navigator items: the top border is dropped for nested rows when the
            // grid is off, or for the first top-level node.
            bool bFirstMainItem = !(project.DrawGridInExpantion || aNavAppLink.Level <= 0) || ((GPStartPage)page).Navigator.Items.IndexOf(aNavAppLink) == 0;
            if (bFirstMainItem) vMainDiv.Style["border-top"] = "0";

            GenericControl vNavItemTable = (GenericControl)vMainDiv.CreateControl("table");
            vNavItemTable.AddClass("gpNavItemTable");

            GenericControl vNavItemTr = (GenericControl)vNavItemTable.CreateControl("tr");

            int vLevel = aNavAppLink.Level;

            for (int i = 0; i < vLevel; i++)
            {
                GenericControl vNilTd = (GenericControl)vNavItemTr.CreateControl("td");
                GenericControl vNilImg = (GenericControl)vNilTd.CreateControl("img");
                vNilImg.Attributes["src"] = GetPicturePath("nil.gif");
                vNilImg.Attributes["border"] = "0";
            }

            GenericControl vImgTd = (GenericControl)vNavItemTr.CreateControl("td");
            vImgTd.AddClass("blt");

            GenericControl vImg = (GenericControl)vImgTd.CreateControl("img");
            string vNavItemImg = project.NavItemLeafSrc;
 
            vImg.Attributes["src"] = GetPicturePath(vNavItemImg);
            vImg.Attributes["alt"] = project.TranslateGP(project.NavItemLeafAlt);
            vImg.AddClass("blt");
            vImg.ID = "bul" + vHierarchyString;

            GenericControl vTxTd = (GenericControl)vNavItemTr.CreateControl("td");
            vTxTd.ID = "tx" + vHierarchyString;
            vTxTd.AddClass("txt");

            GPSubstyle vCellStyle = itemStyle.GetSubstyle("cell");
            string styleName = itemStyle.GetSubstyleCSSName(itemStyle.Name, vCellStyle.Name);
            vTxTd.AddClass(styleName);


            if (aNavAppLink.Tooltip != "")
                vTxTd.Attributes["title"] = RemoveQuotesForTitle(project.TranslateGP(aNavAppLink.Tooltip));

            vTxTd.InnerText = project.TranslateGP(aNavAppLink.Text);

            vMainDiv.Attributes["level"] = vLevel.ToString();
            vMainDiv.Attributes["imgId"] = vImg.ID;
            vMainDiv.Attributes["txId"] = vTxTd.ID;

            // Only links with a BusinessFunction or a Report get click and key handlers, and only
            // at runtime; all other cases show the default cursor.
            if (aNavAppLink.BusinessFunction != "" || aNavAppLink.Report != "")
            {
                if (!bWritingDesign)
                {
                    // The last argument false keeps ", nt=true" out of the generated handler
                    // calls.
                    SetAppLinkClientEvents(vMainDiv, AlfaPresentationManager.GetGPLinkAttributeValue(aNavAppLink, true),false);
                    vMainDiv.Style["cursor"] = "pointer";
                }
                else
                    vMainDiv.Style["cursor"] = "default";
            }
            else
            {
                vMainDiv.Style["cursor"] = "default";
            }
            if (vLevel > 0)
                vMainDiv.Style["display"] = "none";
        }

        // topics page
        public void RenderTopicsPageContent(GPNavigatorItem anItem, GenericControl aParentControl)
        {
            // One table per topics page: an optional header row, an optional text row, then one
            // row per topic. Styles and translation come from anItem.Project, while
            // CenterTopicCellContent is read from this renderer's project.
            GenericControl vTable = (GenericControl)aParentControl.CreateControl("table");
            vTable.AddClass("gpTopicsPageTable");

            GPStyle vHeaderStyle = null;
            if (anItem.TopicPageHeader != "")
            {
                GenericControl vTr = (GenericControl)vTable.CreateControl("tr");
                GenericControl vTd = (GenericControl)vTr.CreateControl("td");

                vHeaderStyle = anItem.Project.Styles.GetStyleByName("topicPageHeader");
                vHeaderStyle.AddToHtml(vTd);

                // The header alignment is flipped for RTL by GetHorAlign.
                GPAlign oldHorAlign = anItem.Project.TopicPageHeaderAlign;
                GPAlign newHorAlign = GetHorAlign(oldHorAlign, owner.IsRTL);
                vTd.Style["text-align"] = newHorAlign.ToString().ToLowerInvariant();

                vTd.InnerText = anItem.Project.TranslateGP(anItem.TopicPageHeader);
            }

            // Fixed ID, so the text cell and the table's aria-describedby refer to the same
            // element; the ID is assigned only when ARIA is on and text exists.
            string topicDescrId = "topicpagedescr";

            if (anItem.TopicPageText != "")
            {
                GenericControl vTr = (GenericControl)vTable.CreateControl("tr");
                GenericControl vTd = (GenericControl)vTr.CreateControl("td");

                vHeaderStyle = anItem.Project.Styles.GetStyleByName("topicPageText");
                vHeaderStyle.AddToHtml(vTd);
                vTd.AddClass("gpTopicPageText");

                // The text row also takes its alignment from TopicPageHeaderAlign.
                GPAlign oldHorAlign = anItem.Project.TopicPageHeaderAlign;
                GPAlign newHorAlign = GetHorAlign(oldHorAlign, owner.IsRTL);
                vTd.Style["text-align"] = newHorAlign.ToString().ToLowerInvariant();

                vTd.InnerText = anItem.Project.TranslateGP(anItem.TopicPageText);

                if (bUseAria)
                    vTd.ID = topicDescrId;
            }

            // With ARIA on, the whole table becomes one tab stop with role "heading", labelled by
            // the raw header and described by the text cell when they exist.
            if (bUseAria)
            {
                vTable.SetTabIndexAttribute(tabIndex++);
                vTable.Attributes["role"] = "heading";
                if (!string.IsNullOrEmpty(anItem.TopicPageHeader))
                {
                    vTable.Attributes["aria-label"] = anItem.TopicPageHeader;
                }

                if (!string.IsNullOrEmpty(anItem.TopicPageText))
                {
                    vTable.Attributes["aria-describedby"] = topicDescrId;
                }
            }


            // Set when any GPTopic reports at least one topic with an included object; it ends up
            // as the has_views attribute on the table.
            bool vHasViews = false;
            if (anItem.Topics.Count > 0)
            {
                for (int i = 0; i < anItem.Topics.Count; i++)
                {
                    GPTopicBase vTopic = anItem.Topics[i];
                    GenericControl vTr = (GenericControl)vTable.CreateControl("tr");

                    GenericControl vTd = (GenericControl)vTr.CreateControl("td");
                    // Every topic cell gets topicPageCell; ordinary topics also get topicCell
                    // applied on top of it.
                    GPStyle topicCellStyle = anItem.Project.Styles.GetStyleByName("topicPageCell");
                    topicCellStyle.AddToHtml(vTd);

                    vTd.AddClass("gpTopicsCell");
                    if (project.CenterTopicCellContent)
                        vTd.Style["text-align"] = "center";

                    // Personal-info topic cells get the fixed ID "_PersanalInfoTopic".
                    if (vTopic is GPPersonalInfoTopic)
                        vTd.ID = "_PersanalInfoTopic";
                    else
                    {
                        // Every topic that is not personal info is used as a GPTopic, both for the
                        // views check and for rendering.
                        GPTopic topic = vTopic as GPTopic;
                        if (topic.GetAllTopicsWithIncludedObects().Count > 0)
                            vHasViews = true;

                        topicCellStyle = anItem.Project.Styles.GetStyleByName("topicCell");
                        topicCellStyle.AddToHtml(vTd);
                    }

                    if (vTopic is GPPersonalInfoTopic)
                    {
                        RenderPersInfo((GPPersonalInfoTopic)vTopic, vTd);
                    }
                    else
                    {
                        RenderTopic((GPTopic)vTopic, vTd);
                    }
                }
            }

            if (vHasViews)
                vTable.Attributes["has_views"] = "true";
        }

        // topic
        public Tuple<GenericControl, GenericControl> RenderTopicBase(GPTopicBase aTopicBase, GenericControl aParentControl)
        {
            // Shared layout for ordinary and personal-info topics: a div with a table holding an
            // optional picture column and a text column, where the text column has a nested table
            // for the header and text rows. It returns (outer table, text table); callers add link
            // rows to Item2 and included-object and subtopic rows to Item1.
            GPProject proj = aTopicBase.Project;

            GenericControl vTopicDiv = (GenericControl)aParentControl.CreateControl("div");
            vTopicDiv.ID = aTopicBase.Id;
            vTopicDiv.Style["overflow"] = "visible";

            // The topicBody style and then a frame style are both applied to the same div; a
            // FrameToUse of exactly "subTopicFrame" picks subTopicFrame, and any other value picks
            // topicFrame.
            GPStyle vTopicBodyStyle = proj.Styles.GetStyleByName("topicBody");
            vTopicBodyStyle.AddToHtml(vTopicDiv);

            if (aTopicBase.FrameToUse == "subTopicFrame")
                vTopicBodyStyle = proj.Styles.GetStyleByName("subTopicFrame");
            else
                vTopicBodyStyle = proj.Styles.GetStyleByName("topicFrame");
            vTopicBodyStyle.AddToHtml(vTopicDiv);

            vTopicDiv.AddClass("gpTopicBody");

            GenericControl vTbl = (GenericControl)vTopicDiv.CreateControl("table");
            // Every topic's table gets the same ID, "cont".
            vTbl.ID = "cont";
            vTbl.Attributes["cellspacing"] = "0px";
            vTbl.Attributes["border-collapse"] = "collapse";

            GPStyle vPicCellStyle = proj.Styles.GetStyleByName("topicPictureCell");

            GenericControl vCol = null;
            // The picture column width is the cell width plus both paddings: width 80 with padding
            // 5 and 5 gives "90px". Without a picture only the "*" column is created.
            if (aTopicBase.PictureSource != "")
            {
                vCol = (GenericControl)vTbl.CreateControl("col");
                vCol.Style["width"] = (vPicCellStyle.Width + vPicCellStyle.PaddingLeft + vPicCellStyle.PaddingRight).ToString(CultureInfo.InvariantCulture) + "px";
            }

            vCol = (GenericControl)vTbl.CreateControl("col");
            vCol.Style["width"] = "*";

            GenericControl vTr = (GenericControl)vTbl.CreateControl("tr");

            GenericControl vImgCont = null;

            if (aTopicBase.PictureSource != "")
            {
                GenericControl vPicCell = (GenericControl)vTr.CreateControl("td");
                vPicCellStyle.AddToHtml(vPicCell);
                // The picture's vertical alignment is the project's TopicPictureAlign, lowercased.
                vPicCell.Style["vertical-align"] = proj.TopicPictureAlign.ToString().ToLowerInvariant();
                vPicCell.Style["text-align"] = "center";

                vImgCont = (GenericControl)vPicCell.CreateControl("img");
                vImgCont.Style["border"] = "0px";
                vImgCont.Attributes["src"] = GetPicturePath(aTopicBase.PictureSource);
                // The alt text is translated with this renderer's project, while styles come from
                // the topic's project.
                vImgCont.Attributes["alt"] = project.TranslateGP(aTopicBase.PictureAlt);
            }

            GenericControl vTxtCell = (GenericControl)vTr.CreateControl("td");
            GPStyle vTxtCellStyle = proj.Styles.GetStyleByName("topicTextCell");
            vTxtCellStyle.AddToHtml(vTxtCell);
            vTxtCell.AddClass("gpTopicTextCell");

            GenericControl vTxtTbl = (GenericControl)vTxtCell.CreateControl("table");

            vTxtTbl.AddClass("gpTopicTextTable");

            string vHeader = "";
            string vTopicText = "";

            if (aTopicBase.Header != "")
            {
                GenericControl vHdrTr = (GenericControl)vTxtTbl.CreateControl("tr");
                GenericControl vHdrCell = (GenericControl)vHdrTr.CreateControl("td");

                vHdrCell.Style["vertical-align"] = "middle";
                GPAlign oldHorAlign = proj.TopicHeaderAlign;
                GPAlign newHorAlign = GetHorAlign(oldHorAlign, owner.IsRTL);
                vHdrCell.Style["text-align"] = newHorAlign.ToString().ToLowerInvariant();

                GPStyle vHeaderStyle = proj.Styles.GetStyleByName("topicHeader");
                vHeaderStyle.AddToHtml(vHdrCell);
                string vHdrText = project.TranslateGP(aTopicBase.Header);
                // For personal-info topics, $CURRENT_USER and $CURRENT_PROFILE are replaced after
                // translation.
                if (aTopicBase is GPPersonalInfoTopic)
                    vHdrText = SubstituteUserAndProfileVars(vHdrText);
                vHdrCell.InnerText = vHdrText;

                // The header is kept for aria-label only when ARIA is on.
                if (bUseAria)
                    vHeader = vHdrText;
            }

            string vLabelDescribedById = "";

            if (aTopicBase.TopicText != "")
            {
                GenericControl vTopicTr = (GenericControl)vTxtTbl.CreateControl("tr");
                GenericControl vTopicCell = (GenericControl)vTopicTr.CreateControl("td");

                vTopicCell.Style["vertical-align"] = "top";
               

                GPStyle vTopicTextStyle = proj.Styles.GetStyleByName("topicText");
                vTopicTextStyle.AddToHtml(vTopicCell);

                vTopicCell.AddClass("gpTopicsText");

                vTopicText = project.TranslateGP(aTopicBase.TopicText);
                if (aTopicBase is GPPersonalInfoTopic)
                    vTopicText = SubstituteUserAndProfileVars(vTopicText);
                vTopicCell.InnerText = vTopicText;

                // The describedby ID is the topic Id plus "_tptxt"; it is set only when ARIA is on
                // and the topic has text.
                if (bUseAria)
                    vLabelDescribedById = aTopicBase.Id + "_tptxt";
            }

            // The topic div becomes a heading tab stop only when it has a header or text to
            // announce.
            if (bUseAria)
            {
                if (!string.IsNullOrEmpty(vHeader) || !string.IsNullOrEmpty(vLabelDescribedById))
                {
                    vTopicDiv.SetTabIndexAttribute(tabIndex++);
                    vTopicDiv.Attributes["role"] = "heading";
                    if (!string.IsNullOrEmpty(vHeader))
                        vTopicDiv.Attributes["aria-label"] = vHeader;

                    if (!string.IsNullOrEmpty(vLabelDescribedById))
                    {
                        vTopicDiv.Attributes["aria-describedby"] = vLabelDescribedById;

                        //This is to mimic the Topic Text - this is what the screen reader will read.
                        GenericControl vDescribedBy = (GenericControl)aParentControl.CreateControl("div");
                        vDescribedBy.Style["width"] = "0px";
                        vDescribedBy.Style["height"] = "0px";
                        vDescribedBy.Style["overflow"] = "hidden";
                        vDescribedBy.Style["color"] = "transparent";
                        vDescribedBy.InnerText = vTopicText;
                        vDescribedBy.ID = vLabelDescribedById;
                    }
                }

                // The picture becomes a tab stop after the topic div, and only when it has alt
                // text and ARIA is on.
                if (vImgCont != null && !string.IsNullOrEmpty(aTopicBase.PictureAlt))
                    vImgCont.SetTabIndexAttribute(tabIndex++);
            }
            return new Tuple<GenericControl, GenericControl>(vTbl, vTxtTbl);
        }

        private string SubstituteUserAndProfileVars(string aStr)
        {
            // Plain text replacement of both tokens: "Hello $CURRENT_USER" becomes "Hello "
            // followed by the user's PersonFullName. The current user and its CurrentProfile must
            // exist, since both are dereferenced even when the tokens are absent.
            return aStr.Replace("$CURRENT_USER", ms.User.PersonFullName).Replace("$CURRENT_PROFILE", ms.User.CurrentProfile.Name);
        } 

        /// <summary>
        /// Renders the shared topic layout, then one links row filled from a temporary topic
        /// instead of from aPersTopic's own links.
        /// </summary>
        public void RenderPersInfo(GPPersonalInfoTopic aPersTopic, GenericControl aParentControl)
        {
            GPProject proj = aPersTopic.Project;

            Tuple<GenericControl, GenericControl> res = RenderTopicBase(aPersTopic, aParentControl);
            GenericControl vTxtTbl = res.Item2;

            // A throwaway project and topic receive the loaded links; only the four custom strings
            // are copied from the real topic, so the real topic is left as it was.
            GPProject tempProj = new GPProject();
            GPPersonalInfoTopic tempTopic = new GPPersonalInfoTopic(tempProj);
            tempTopic.CustomStringAssignments = aPersTopic.CustomStringAssignments;
            tempTopic.CustomStringMSTeamMeeting = aPersTopic.CustomStringMSTeamMeeting;
            tempTopic.CustomStringWorkflows = aPersTopic.CustomStringWorkflows;
            tempTopic.CustomStringCollaborations = aPersTopic.CustomStringCollaborations;


            // don't load persinfo if providing the design of the startpage
            if (!bWritingDesign)
            {
                // A new SolutionHandler is created on each call and fills tempTopic for the
                // current user's reference.
                SolutionHandler vSol = new SolutionHandler(ms);
                vSol.InitPersonalInfo(tempTopic, ms.User.Reference);
            }

            GenericControl vTopTr = (GenericControl)vTxtTbl.CreateControl("tr");
            GenericControl vTopicCell = (GenericControl)vTopTr.CreateControl("td");

            GPStyle vTopicTextStyle = proj.Styles.GetStyleByName("topicLinksCell");
            vTopicTextStyle.AddToHtml(vTopicCell);

            vTopicCell.AddClass("gpTopicLinksCell");

            // With no links, the cell shows the translated "You have no pending tasks." text in
            // the nopendingtasks style; this is the case in design mode whenever a fresh topic
            // holds no links.
            if (tempTopic.Links.Count > 0)
            {
                GenericControl vTable = (GenericControl)vTopicCell.CreateControl("table");

                // Each link adds its own tr to this table through RenderPersInfoLink.
                for (int i = 0; i < tempTopic.Links.Count; i++)
                {
                    GPPersonalInfoLink vLink = tempTopic.Links[i];
                    RenderPersInfoLink(vLink, vTable);
                }

            }
            else
            {
                GenericControl vNoTasksCell = (GenericControl)vTopicCell.CreateControl("span");

                vTopicTextStyle = proj.Styles.GetStyleByName("nopendingtasks");
                vTopicTextStyle.AddToHtml(vNoTasksCell);

                vNoTasksCell.InnerText = Tr.Translate("You have no pending tasks.");
            }
        }

        /// <summary>
        /// Recursive: builds the base layout, then adds rows for links, an included object and
        /// subtopics in that order, with each subtopic rendered by this same method in its own
        /// cell.
        /// </summary>
        public void RenderTopic(GPTopic aTopic, GenericControl aParentControl)
        {
            GPProject proj = aTopic.Project;

            Tuple<GenericControl, GenericControl> res = RenderTopicBase(aTopic, aParentControl);
            GenericControl vTbl = res.Item1;
            GenericControl vTxtTbl = res.Item2;

            // vTbl.Parent is the topic div that RenderTopicBase created, so borderoff is set on
            // the whole topic.
            if (aTopic.FrameBorderOff)
            {
                GenericControl vOwner = (GenericControl)vTbl.Parent;
                vOwner.Attributes["borderoff"] = "true";
            }

            if (aTopic.Links.Count > 0)
            {
                GenericControl vTopTr = (GenericControl)vTxtTbl.CreateControl("tr");
                GenericControl vTopicCell = (GenericControl)vTopTr.CreateControl("td");

                GPStyle vTopicTextStyle = proj.Styles.GetStyleByName("topicLinksCell");
                vTopicTextStyle.AddToHtml(vTopicCell);

                vTopicCell.AddClass("gpTopicLinksCell");

                for (int i = 0; i < aTopic.Links.Count; i++)
                {
                    GPLink vLink = aTopic.Links[i];
                    RenderTopicLink(vLink, vTopicCell);

                    // A separator follows every link, the last one included: "<br>" stacks the
                    // links, and a space keeps them on one line.
                    LiteralControl vBr = new LiteralControl(aTopic.StackLinksLayout ? "<br>" : " ");
                    vTopicCell.Controls.Add(vBr);

                }
            }

            if (aTopic.HasIncludedObject)
            {
                // The counter jumps by 101 and the topic records the new value; for example a
                // counter of 10 becomes 111, aTopic.TabIndex is 111, and the next element this
                // renderer numbers also gets 111.
                tabIndex += 101;
                aTopic.TabIndex = tabIndex;
                GenericControl vIncObjTr = (GenericControl)vTbl.CreateControl("tr");
                GenericControl vIncObjCell = (GenericControl)vIncObjTr.CreateControl("td");
                // With a picture the table has two columns, so this row spans both.
                if (aTopic.PictureSource != "")
                    vIncObjCell.Attributes["colspan"] = "2";
                GenericControl vViewCont = (GenericControl)vIncObjCell.CreateControl("div");
                // The container ID comes from GPTopic.GetViewContaitnerId; its height is
                // InclObjHeight in pixels with hidden overflow.
                vViewCont.ID = GPTopic.GetViewContaitnerId(aTopic);

                vViewCont.Style["overflow"] = "hidden";
                vViewCont.Style["width"] = "100%";
                vViewCont.Style["height"] = aTopic.InclObjHeight.ToString(CultureInfo.InvariantCulture) + "px";
                vViewCont.Style["margin-top"] = "10px";
                vViewCont.Style["position"] = "relative";
            }

            // subtopics
            if (aTopic.Topics.Count > 0)
            {
                // The subtopic row spans both columns when a picture column exists.
                GenericControl vSubTopTr = (GenericControl)vTbl.CreateControl("tr");
                GenericControl vSubTopicTd = (GenericControl)vSubTopTr.CreateControl("td");
                if (aTopic.PictureSource != "")
                    vSubTopicTd.Attributes["colspan"] = "2";

                GenericControl vSubTopicTbl = (GenericControl)vSubTopicTd.CreateControl("table");
                vSubTopicTbl.AddClass("gpSubtopicTable");

                // Widths are relative: each is raised to at least 5 and summed, so vCumWidth is at
                // least 5 per subtopic and never zero here.
                int vCumWidth = 0;   //cumulated width of columns
                int vMinColWidth = 5;  // minimum width of column
                for (int i = 0; i < aTopic.Topics.Count; i++)
                {
                    GPTopic vTopic = (GPTopic)aTopic.Topics[i];
                    vCumWidth += Math.Max(vMinColWidth, vTopic.ColumnWidth);
                }

                int vCumPercent = 0;
                for (int i = 0; i < aTopic.Topics.Count; i++)
                {
                    GPTopic vTopic = (GPTopic)aTopic.Topics[i];
                    int vColPercent = 0;
                    // All but the last column get the floor of their share; the last takes the
                    // rest, with a minimum of 1. Widths 10, 3 and 20 become 10, 5 and 20 (sum 35),
                    // so the columns get 28%, 14% and 100-42 = 58%.
                    if (i < aTopic.Topics.Count - 1)
                    {
                        vColPercent = (int)Math.Floor(Math.Max(vMinColWidth, vTopic.ColumnWidth) * 100.0 / vCumWidth);
                        vCumPercent += vColPercent;
                    }
                    else
                    {
                        vColPercent = Math.Max(1, 100 - vCumPercent);
                    }
                    GenericControl vCol = (GenericControl)vSubTopicTbl.CreateControl("col");
                    vCol.Style["width"] = vColPercent.ToString(CultureInfo.InvariantCulture) + "%";
                }

                // Despite its name, vTd is a tr: all subtopics share one row, one cell each.
                GenericControl vTd = (GenericControl)vSubTopicTbl.CreateControl("tr");
                for (int i = 0; i < aTopic.Topics.Count; i++)
                {
                    GPTopic vTopic = (GPTopic)aTopic.Topics[i];
                    GenericControl vViewCellCont = (GenericControl)vTd.CreateControl("td");
                    RenderTopic(vTopic, vViewCellCont);
                }
            }

        }

        /// <summary>
        /// The first three types are exclusive through else-if; the Internal, External and App
        /// checks are separate ifs, each tested on its own.
        /// </summary>
        public void RenderTopicLink(GPLink aLink, GenericControl aParentControl)
        {
            if (aLink is GPPersonalInfoLink)
            {
                RenderPersInfoLink((GPPersonalInfoLink)aLink, aParentControl);
            }
            else if (aLink is GPHelpLink)
            {
                RenderHelpLink((GPHelpLink)aLink, aParentControl);
            }
            else if (aLink is GPIDocLink)
            {
                RenderIDocLink((GPIDocLink)aLink, aParentControl);
            }

            if (aLink is GPInternalLink)
            {
                RenderInternalLink((GPInternalLink)aLink, aParentControl);
            }

            if (aLink is GPExternalLink)
            {
                RenderExternalLink((GPExternalLink)aLink, aParentControl);
            }

            if (aLink is GPAppLink)
            {
                RenderAppLink((GPAppLink)aLink, aParentControl);
            }
        }

        /// <summary>
        /// Adds a tr, so aParentControl must be a table; the name cell gets 6px padding on its
        /// inner side for the current direction.
        /// </summary>
        public void RenderPersInfoLink(GPPersonalInfoLink aLink, GenericControl aParentControl)
        {
            GPProject proj = aLink.Project;

            GenericControl vTr = (GenericControl)aParentControl.CreateControl("tr");
            GenericControl vTdName = (GenericControl)vTr.CreateControl("td");
            vTdName.SetRightPadding("6px", owner.IsRTL);

            GenericControl vAName = (GenericControl)vTdName.CreateControl("a");
            GPStyle vLinkStyle = proj.Styles.GetStyleByName("persInfoAppLink");
            vLinkStyle.AddToHtml(vAName);
            if (aLink.Tooltip != "")
                vAName.Attributes["title"] = RemoveQuotesForTitle(proj.TranslateGP(aLink.Tooltip));

            // is there a {count} placeholder in the link name?
            string vVisText = "";
            bool vIsCountLink = false;
            string resText = proj.TranslateGP(aLink.Text);
            // A "{count}" placeholder puts the value inline: "Open tasks ({count})" with Value "3"
            // becomes "Open tasks (3)", and no separate count cell is made. Without the
            // placeholder, the value goes into a second cell.
            if (resText.IndexOf("{count}") >= 0)
            {
                vIsCountLink = true;
                resText = resText.Replace("{count}", aLink.Value);
                vVisText = resText;
            }
            // Encoding runs before ReplaceBlanksWithHtmlNbsp, so whatever that helper adds is not
            // escaped afterwards.
            LiteralControl vLc1 = new LiteralControl(WebUtility.HtmlEncode(resText));
            vLc1.Text = QuanoLix.Utils.ReplaceBlanksWithHtmlNbsp(vLc1.Text);
            vAName.Controls.Add(vLc1);
            vAName.AddClass("gpprsrvbrks");
            vAName.SetTabIndexAttribute(tabIndex++);
            if (!bWritingDesign)
            {
                // Both handlers receive the same value from GetGPLinkAttributeValue, wrapped in
                // single quotes.
                vAName.Attributes["onclick"] = "window.guidePage.AppLinkClicked('" + AlfaPresentationManager.GetGPLinkAttributeValue(aLink, true) + "', event)";
                vAName.Attributes["onkeydown"] = "window.guidePage.AppLinkKeyDown(event, '" + AlfaPresentationManager.GetGPLinkAttributeValue(aLink, true) + "')";

                vAName.Style["cursor"] = "pointer";
            }
            else
                vAName.Style["cursor"] = "default";


            if (!vIsCountLink)
            {
                GenericControl vTdCount = (GenericControl)vTr.CreateControl("td");
                vTdCount.SetLeftPadding("6px", owner.IsRTL);
                vTdCount.SetRightPadding("6px", owner.IsRTL);
                // The count is aligned to the outer edge: "right" in LTR and "left" in RTL.
                vTdCount.Style["text-align"] = owner.IsRTL ? "left" : "right";

                // we'll put the number in a subelement to be able to set the style
                GenericControl vSpanCount = (GenericControl)vTdCount.CreateControl("span");
                vTdCount.Controls.Add(vSpanCount);
                vLinkStyle = proj.Styles.GetStyleByName("topicText");
                vLinkStyle.AddToHtml(vSpanCount);

                LiteralControl vLc2 = new LiteralControl(WebUtility.HtmlEncode(aLink.Value));
                vLc2.Text = QuanoLix.Utils.ReplaceBlanksWithHtmlNbsp(vLc2.Text);
                vSpanCount.Controls.Add(vLc2);
                vSpanCount.AddClass("gpprsrvbrks");
                // The aria label becomes "text value", for example "Approvals 3"; for a
                // placeholder link it is the text with the value already inserted.
                vVisText = resText + " " + aLink.Value;
            }      

            if (bUseAria)
                vAName.Attributes["aria-label"] = vVisText;
        }

        public void RenderHelpLink(GPHelpLink aLink, GenericControl aParentControl)
        {
            GPProject proj = aLink.Project;

            // Help links always take a tab stop; at runtime the file path is kept in an attribute,
            // and the handlers receive only the event.
            GenericControl vLink = (GenericControl)aParentControl.CreateControl("a");
            vLink.SetTabIndexAttribute(tabIndex++);
            GPStyle vLinkStyle = proj.Styles.GetStyleByName("helpLink");
            vLinkStyle.AddToHtml(vLink);
            if (aLink.Tooltip != "")
                vLink.Attributes["title"] = RemoveQuotesForTitle(proj.TranslateGP(aLink.Tooltip));

            LiteralControl vLc1 = new LiteralControl(WebUtility.HtmlEncode(proj.TranslateGP(aLink.Text)));
            vLc1.Text = QuanoLix.Utils.ReplaceBlanksWithHtmlNbsp(vLc1.Text);
            vLink.Controls.Add(vLc1);
            vLink.AddClass("gpprsrvbrks");

            if (!bWritingDesign)
            {
                vLink.Attributes["filepath"] = aLink.FilePath;
                vLink.Attributes["onclick"] = "window.guidePage.HelpLinkClicked(event)";
                vLink.Attributes["onkeydown"] = "window.guidePage.HelpLinkKeyDown(event)";
                vLink.Style["cursor"] = "pointer";
            }
            else
                vLink.Style["cursor"] = "default";
        }

        public void RenderIDocLink(GPIDocLink aLink, GenericControl aParentControl)
        {
            GPProject proj = aLink.Project;

            // At runtime both handlers get the link Id and a literal true.
            GenericControl vLink = (GenericControl)aParentControl.CreateControl("a");
            vLink.SetTabIndexAttribute(tabIndex++);
            GPStyle vLinkStyle = proj.Styles.GetStyleByName("idocLink");
            vLinkStyle.AddToHtml(vLink);
            if (aLink.Tooltip != "")
                vLink.Attributes["title"] = RemoveQuotesForTitle(proj.TranslateGP(aLink.Tooltip));

            LiteralControl vLc1 = new LiteralControl(WebUtility.HtmlEncode(proj.TranslateGP(aLink.Text)));
            vLc1.Text = QuanoLix.Utils.ReplaceBlanksWithHtmlNbsp(vLc1.Text);
            vLink.Controls.Add(vLc1);
            vLink.AddClass("gpprsrvbrks");

            if (!bWritingDesign)
            {
                vLink.Attributes["onclick"] = "window.guidePage.IDocLinkClicked('" + aLink.Id + "', true)";
                vLink.Attributes["onkeydown"] = "window.guidePage.IDocLinkKeyDown(event, '" + aLink.Id + "', true)";
                vLink.Style["cursor"] = "pointer";
            }
            else
                vLink.Style["cursor"] = "default";
        }

        public void RenderInternalLink(GPInternalLink aLink, GenericControl aParentControl)
        {
            GPProject proj = aLink.Project;

            // Handlers are attached even in design mode, but only when the link points at a
            // navigator item.
            GenericControl vLink = (GenericControl)aParentControl.CreateControl("a");
            vLink.SetTabIndexAttribute(tabIndex++);
            GPStyle vLinkStyle = proj.Styles.GetStyleByName("internalLink");
            vLinkStyle.AddToHtml(vLink);
            if (aLink.Tooltip != "")
                vLink.Attributes["title"] = RemoveQuotesForTitle(proj.TranslateGP(aLink.Tooltip));

            if (aLink.NavigatorItem != null)
            {
                // The handlers get the parent item's element ID, or "none" for a top-level item,
                // plus the target's own element ID.
                string vNavParent = aLink.NavigatorItem.Parent != null ? aLink.NavigatorItem.Parent.GetElementId() : "none";
                string vNavItem = aLink.NavigatorItem.GetElementId();
                vLink.Attributes["onclick"] = "window.guidePage.JumpToNavNode('" + vNavParent + "','" + vNavItem + "')";
                vLink.Attributes["onkeydown"] = "window.guidePage.InternalLinkKeyDown(event, '" + vNavParent + "','" + vNavItem + "')";
            }

            LiteralControl vLc1 = new LiteralControl(WebUtility.HtmlEncode(proj.TranslateGP(aLink.Text)));
            vLc1.Text = QuanoLix.Utils.ReplaceBlanksWithHtmlNbsp(vLc1.Text);
            vLink.Controls.Add(vLc1);
            vLink.AddClass("gpprsrvbrks");
        }

        public void RenderExternalLink(GPExternalLink aLink, GenericControl aParentControl)
        {
            GPProject proj = aLink.Project;

            GenericControl vLink = (GenericControl)aParentControl.CreateControl("a");
            vLink.SetTabIndexAttribute(tabIndex++);
            GPStyle vLinkStyle = proj.Styles.GetStyleByName("externalLink");
            vLinkStyle.AddToHtml(vLink);
            if (aLink.Tooltip != "")
                vLink.Attributes["title"] = RemoveQuotesForTitle(proj.TranslateGP(aLink.Tooltip));

            // Handlers are added only at runtime and only when the field that matters is filled:
            // Url for web links, Email for e-mail links.
            if ((!(aLink.EmailLink) && aLink.Url != "" || aLink.EmailLink && aLink.Email != "") && !bWritingDesign)
            {
                bool vCheckRes = CheckExternalLink(aLink);

                string vEmail = HttpUtility.UrlEncode(aLink.Email);
                string vUrl = vCheckRes ? (aLink.EmailLink ? vEmail : aLink.Url) : "";

                vLink.Attributes["onclick"] = "window.guidePage.ExternalLinkClicked(event, \"" + (aLink.EmailLink ? "mailto:" : "") + vUrl + "\"," + vCheckRes.ToString(CultureInfo.InvariantCulture).ToLowerInvariant() + ")";
            }

            LiteralControl vLc1 = new LiteralControl(WebUtility.HtmlEncode(proj.TranslateGP(aLink.Text)));
            vLc1.Text = QuanoLix.Utils.ReplaceBlanksWithHtmlNbsp(vLc1.Text);
            vLink.AddClass("gpprsrvbrks");
            vLink.Controls.Add(vLc1);
        }

        public void RenderAppLink(GPAppLink aLink, GenericControl aParentControl)
        {
            GPProject proj = aLink.Project;

            GenericControl vLink = (GenericControl)aParentControl.CreateControl("a");
            vLink.SetTabIndexAttribute(tabIndex++);
            GPStyle vLinkStyle = proj.Styles.GetStyleByName("appLink");
            vLinkStyle.AddToHtml(vLink);
            if (aLink.Tooltip != "")
                vLink.Attributes["title"] = RemoveQuotesForTitle(proj.TranslateGP(aLink.Tooltip));

            // Same encoding order as the other links: encode first, then
            // ReplaceBlanksWithHtmlNbsp.
            string resText = QuanoLix.Utils.ReplaceBlanksWithHtmlNbsp(WebUtility.HtmlEncode(proj.TranslateGP(aLink.Text)));
            LiteralControl vLc1 = new LiteralControl(resText);
            vLink.Controls.Add(vLc1);
            vLink.AddClass("gpprsrvbrks");

            // Click and key handlers are attached only when the node type is AppLink, and only at
            // runtime.
            if (aLink.Type == GPDesignerNodeType.AppLink)
            {
                if (!bWritingDesign)
                {
                    SetAppLinkClientEvents(vLink, AlfaPresentationManager.GetGPLinkAttributeValue(aLink, true));
                    vLink.Style["cursor"] = "pointer";
                }
                else
                    vLink.Style["cursor"] = "default";
            }
        }


        /// <summary>
        /// Builds both handler calls from the same parameter; with "abc" and bNewTab true, onclick
        /// becomes "window.guidePage.AppLinkClicked('abc', event, nt=true)".
        /// </summary>
        public static void SetAppLinkClientEvents(GenericControl aCtrl, string aFuncParam, bool bNewTab=false)
        {
            string param2 = "";
            if (bNewTab) param2 = ", nt=true";

            aCtrl.Attributes["onclick"] = "window.guidePage.AppLinkClicked('" + aFuncParam + "', event" + param2 +")";
            aCtrl.Attributes["onkeydown"] = "window.guidePage.AppLinkKeyDown(event, '" + aFuncParam + "'" + param2 +")";
        }
 
        public static bool CheckExternalLink(GPExternalLink aLink)
        {
            bool vRes = true;
            if (!aLink.EmailLink)
            {
                if (IsValidAbsoluteUrlWithProtocolPrefix(aLink.Url, false))
                {
                    vRes = !aLink.Relative;
                }
                else
                {
                    if (Uri.IsWellFormedUriString(aLink.Url, UriKind.Relative))
                        vRes = aLink.Relative;
                    else
                        vRes = false;
                }
            }
            else
            {
                vRes = IsValidAbsoluteUrlWithProtocolPrefix(aLink.Email, true);
            }
            return vRes;
        }

        public static bool IsValidAbsoluteUrlWithProtocolPrefix(string anUrl, bool bEmail)
        {
            bool vRes = false;
            // A missing "mailto:" prefix is added, in any letter case, before parsing; a null
            // address with bEmail true throws here, outside the try.
            if (bEmail && !anUrl.StartsWith("mailto:", StringComparison.InvariantCultureIgnoreCase))
            {
                anUrl = "mailto:" + anUrl;
            }

            try
            {
                // new Uri with a single string throws for relative or malformed input, and the
                // empty catch turns that, or any other exception, into false.
                Uri vUri = new Uri(anUrl);
                string vScheme = vUri.Scheme;

                // Only these ten schemes count; a string that parses with any other scheme still
                // returns false.
                if (vScheme == Uri.UriSchemeMailto ||
                    vScheme == Uri.UriSchemeFile ||
                    vScheme == Uri.UriSchemeFtp ||
                    vScheme == Uri.UriSchemeGopher ||
                    vScheme == Uri.UriSchemeHttp ||
                    vScheme == Uri.UriSchemeHttps ||
                    vScheme == Uri.UriSchemeNetPipe ||
                    vScheme == Uri.UriSchemeNetTcp ||
                    vScheme == Uri.UriSchemeNews ||
                    vScheme == Uri.UriSchemeNntp)
                    vRes = true;
            }
            catch
            {
            }

            return vRes;
        }

        // page initial script
        public string GetPageInitScript()
        {
            // Returns JavaScript lines, each ending with Environment.NewLine: a Create() call
            // first, then the start-page settings, then the runtimeHandler assignment, which is
            // always added.
            string vRes = Environment.NewLine + "GuidePage.prototype.Create()" + Environment.NewLine;

            if (page is GPStartPage)
            {
                // Picture paths and translated alt texts are placed inside double-quoted script
                // strings.
                vRes += "window.guidePage.navitemopened = \"" + GetPicturePath(project.NavItemOpenedSrc) + "\";" + Environment.NewLine;
                vRes += "window.guidePage.navitemopenedAlt = \"" + project.TranslateGP(project.NavItemOpenedAlt) + "\";" + Environment.NewLine;
                vRes += "window.guidePage.navitemclosed = \"" + GetPicturePath(project.NavItemClosedSrc) + "\";" + Environment.NewLine;
                vRes += "window.guidePage.navitemclosedAlt = \"" + project.TranslateGP(project.NavItemClosedAlt) + "\";" + Environment.NewLine;
                vRes += "window.guidePage.navitemleaf = \"" + GetPicturePath(project.NavItemLeafSrc) + "\";" + Environment.NewLine;
                vRes += "window.guidePage.navitemleafAlt = \"" + project.TranslateGP(project.NavItemLeafAlt) + "\";" + Environment.NewLine;

                // The boolean is lowercased so the script receives true or false.
                vRes += "window.guidePage.noNavigator = " + ((GPStartPage)page).Navigator.NotShown.ToString(CultureInfo.InvariantCulture).ToLowerInvariant() + ";" + Environment.NewLine;
                // nav item style

                GPStyle vNavItemStyle = project.Styles.GetStyleByName("navItem");
                GPSubstyle vCellStyle = vNavItemStyle.GetSubstyle("cell");
                string vNavCellStyleName = vNavItemStyle.GetSubstyleCSSName(vNavItemStyle.Name, vCellStyle.Name);

                vRes += "window.guidePage.navItemStyle = \"" + vNavItemStyle.Name + "\";" + Environment.NewLine;
                vRes += "window.guidePage.navItemCellStyle = \"" + vNavCellStyleName + "\";" + Environment.NewLine;

                // nav item hilite style
                vNavItemStyle = project.Styles.GetStyleByName("navItemHi");
                // The highlight cell name reuses the cell substyle name from navItem, combined
                // with navItemHi's own style name.
                vNavCellStyleName = vNavItemStyle.GetSubstyleCSSName(vNavItemStyle.Name, vCellStyle.Name);

                vRes += "window.guidePage.navItemStyleHi = \"" + vNavItemStyle.Name + "\";" + Environment.NewLine;
                vRes += "window.guidePage.navItemCellStyleHi = \"" + vNavCellStyleName + "\";" + Environment.NewLine;


                // nav item selected style
                vNavItemStyle = project.Styles.GetStyleByName("navItemSel");
                vCellStyle = vNavItemStyle.GetSubstyle("cell");
                vNavCellStyleName = vNavItemStyle.GetSubstyleCSSName(vNavItemStyle.Name, vCellStyle.Name);

                vRes += "window.guidePage.navItemStyleSel = \"" + vNavItemStyle.Name + "\";" + Environment.NewLine;
                vRes += "window.guidePage.navItemCellStyleSel = \"" + vNavCellStyleName + "\";" + Environment.NewLine;


                // nav item selected hilite style
                vNavItemStyle = project.Styles.GetStyleByName("navItemHiSel");
                vCellStyle = vNavItemStyle.GetSubstyle("cell");
                vNavCellStyleName = vNavItemStyle.GetSubstyleCSSName(vNavItemStyle.Name, vCellStyle.Name);

                vRes += "window.guidePage.navItemStyleSelHi = \"" + vNavItemStyle.Name + "\";" + Environment.NewLine;
                vRes += "window.guidePage.navItemCellStyleSelHi = \"" + vNavCellStyleName + "\";" + Environment.NewLine;

                // nav app link style
                vNavItemStyle = project.Styles.GetStyleByName("navAppLink");
                vCellStyle = vNavItemStyle.GetSubstyle("cell");
                vNavCellStyleName = vNavItemStyle.GetSubstyleCSSName(vNavItemStyle.Name, vCellStyle.Name);

                vRes += "window.guidePage.navAppLinkStyle = \"" + vNavItemStyle.Name + "\";" + Environment.NewLine;
                vRes += "window.guidePage.navAppLinkCellStyle = \"" + vNavCellStyleName + "\";" + Environment.NewLine;

                // nav app link hilite

                vNavItemStyle = project.Styles.GetStyleByName("navAppLinkHi");

                // As with navItemHi, the cell substyle name from the previous style (navAppLink)
                // is reused with navAppLinkHi's name.
                vNavCellStyleName = vNavItemStyle.GetSubstyleCSSName(vNavItemStyle.Name, vCellStyle.Name);

                vRes += "window.guidePage.navAppLinkStyleHi = \"" + vNavItemStyle.Name + "\";" + Environment.NewLine;
                vRes += "window.guidePage.navAppLinkCellStyleHi = \"" + vNavCellStyleName + "\";" + Environment.NewLine;

                vRes += "window.guidePage.navItemExpImage = \"" + GetPicturePath("NavExpBtn.gif") + "\";" + Environment.NewLine;
                vRes += "window.guidePage.navItemColImage = \"" + GetPicturePath("NavCollBtn.gif") + "\";" + Environment.NewLine;
            }

            // Emitted for every page type, even when the start-page block is skipped.
            vRes += "window.guidePage.runtimeHandler = \"window.guidePageHandler\";" + Environment.NewLine;

            return vRes;
        }

        /// <summary>
        /// Mirrors only Left and Right in RTL; every other value passes through unchanged, as does
        /// everything in LTR.
        /// </summary>
        private static GPAlign GetHorAlign(GPAlign align, bool bRtl)
        {
            GPAlign vAlign = align;
            if (bRtl)
            {
                if (align == GPAlign.Left)
                    vAlign = GPAlign.Right;
                else if (align == GPAlign.Right)
                    vAlign = GPAlign.Left;
            }
            return vAlign;
        }
    }

}

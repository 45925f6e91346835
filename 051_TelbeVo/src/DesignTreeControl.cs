/*
 * Renders an explorer tree as nested divs and builds node popup menus as hidden tables, producing
 * markup and script commands for a client-side tree object. CreateContent calls
 * RebuildRootContent, which passes each child of the root to CreateNode. CreateNode emits a row,
 * its image and caption strip, and, recursively, a container of sub-rows. Element ids are the PO
 * id followed by the explorer node id, so RebuildNode can re-send one subtree under the same id.
 * GetShowNodeMenuScript fills the menu-data div created at the end of RebuildRootContent, then
 * calls ShowNodeMenu on the client object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PrideRen;
using PrideRen.Html;
using PrideRen.Expand;
using WebDesignerMenu = PrideRen.Expand.WebDesignerMenu;
using System.Globalization;
using System.Runtime.Serialization.Json;
using QuanoLix;
using AlfaCore;

namespace TelbeVo
{
    public class DesignTreeControl : GenericControl
    {
        AlfaExplorer explorer = null;

        string poID = "";

        /// <summary>
        /// A value of -1 means no saved position; only values of 0 or more are written out as the
        /// restorescroll attribute.
        /// </summary>
        int iScroll = -1;

        public int Scroll { get => iScroll; set => iScroll = value; }

        /// <summary>
        /// Pixels of left padding per tree level: a node at Level 3 gets "36px".
        /// </summary>
        const int levelSpace = 12;

        public DesignTreeControl(IContentProvider anOwner, AlfaExplorer anExplorer, string aPOId) : base(anOwner, "div")
        {
            explorer = anExplorer;
            poID = aPOId;

            ClassName = "design_tree_panel focusable fcs jsobj";

            if (owner.IsMobileBrowser)
            {
                Style["-webkit-overflow-scrolling"] = "touch";
                Style["overflow"] = "scroll";
            }
        }

        public string JsVarName
        {
            get
            {
                return GetJsVarName(ID);
            }
        }

        public static string GetJsVarName(string anId)
        {
            return "dtjs_" + anId;
        }

        /// <summary>
        /// Id of the div that RebuildRootContent appends after the rows and that
        /// GetShowNodeMenuScript fills with menu markup.
        /// </summary>
        public static string GetMenuDataId(string aTreeId)
        {
            return "jsn_" + aTreeId;
        }

        public static void GetShowNodeMenuScript(IContentProvider contProvider, WebDesignerMenu aMenu, string aNodeId, string aTreeId, string aPoId)
        {
            // Turns the raw node id into the row element id, e.g. "n5" with PO "po1" gives
            // "po1n5", matching what CreateNode assigns.
            aNodeId = GetNodeId(aNodeId, aPoId);

            // Item ids must be assigned before building, because CreateSubmenu uses them as row
            // ids and as the base of the "_dd" submenu table ids.
            aMenu.AssignItemIds(aTreeId + "_mn_");

            GenericControl table = CreateSubmenuTable(aTreeId + "mn_data");
            CreateSubmenu(table, aMenu);

            string strMenuDataId = GetMenuDataId(aTreeId);

            // The menu table is placed inside the jsn_<treeId> element created by
            // RebuildRootContent, so that element must already exist on the client.
            ContentObject col = contProvider.AddContentObject(strMenuDataId, table, "");
            col.HtmlInsertType = HtmlInsertType.InnerHtml;
            col.HtmlSourceType = HtmlSourceType.OuterHtml;

            // The call is added after the data object and receives both the row id and the data
            // element id.
            string strcmd =
                GetJsVarName(aTreeId) + ".ShowNodeMenu('" + aNodeId + "', '" + strMenuDataId + "')";

            contProvider.AddContentObject("", null, strcmd);
        }

        public static GenericControl CreateSubmenuTable(string aTableId)
        {
            GenericControl ddTable = new GenericControl("table");
            ddTable.ID = aTableId;
            ddTable.AddClass("ddmenu_table");
            ddTable.Style["display"] = "none";

            return ddTable;
        }

        /// <summary>
        /// Works in two passes. The first scans all items to decide whether the table needs an
        /// arrow column (any item has children) and a picture column (any item has a picture or is
        /// checked), so every row shares one layout. The second emits the rows. Example: if just
        /// one item has a picture, every non-separator row still gets a picture cell, and items
        /// without a picture get nil.gif.
        /// </summary>
        public static GenericControl CreateSubmenu(GenericControl aTable, List<WebDesignerMenuItem> items)
        {
            aTable.Style["display"] = "none";

            bool bHasArrow = false, bHasImage = false;

            for (int i = 0; i < items.Count; i++)
            {
                WebDesignerMenuItem anItem = items[i];

                if (anItem.Items.Count > 0) bHasArrow = true;

                if (anItem.Picture != "" || anItem.Checked == true) bHasImage = true;
            }

            // Only the arrow column marks the table; the picture column adds no table class.
            if (bHasArrow) aTable.AddClass("has_rimages");

            for (int i = 0; i < items.Count; i++)
            {
                WebDesignerMenuItem anItem = items[i];

                bool bIsSeparator = anItem.Separator;

                GenericControl tr = aTable.CreateControl("tr");

                if (!bIsSeparator)
                {
                    tr.ID = anItem.Id;
                    tr.AddClass("_it");

                    if (anItem.Checked) tr.Attributes["checked"] = "true";
                    if (anItem.Selected) tr.Attributes["selected"] = "true";
                }
                else tr.AddClass("_sep");

                if (!anItem.Enabled) tr.Attributes["disabled"] = "disabled";

                GenericControl aCell = tr.CreateControl("td");

                if (!bIsSeparator)
                {
                    GenericControl aButton = null;

                    if (bHasImage)
                    {
                        aCell.AddClass("left_pic_cell");

                        aButton = aCell.CreateControl("button");

                        if (!anItem.Enabled) aButton.Attributes["disabled"] = "disabled";

                        GenericControl aImg = aButton.CreateControl("img");

                        if (anItem.Picture != "") aImg.Attributes["src"] = GetPicture(anItem.Picture, anItem.PictureType);
                        else aImg.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("nil.gif");

                        // After the picture cell, a new cell is started for the label.
                        aCell = tr.CreateControl("td");
                    }

                    aCell.AddClass("label");

                    aButton = aCell.CreateControl("button");

                    if (!anItem.Enabled) aButton.Attributes["disabled"] = "disabled";

                    aButton.InnerText = anItem.Caption.CleanInvalidXmlChars();

                    if (anItem.Hint != "")
                    {
                        aCell.Attributes["title"] = anItem.Hint;
                    }

                    // The client reads the command and user string from these row attributes; the
                    // usrstr name matches the argument passed in AddEmbededScripts.
                    tr.Attributes["cmd"] = anItem.Command;
                    tr.Attributes["usrstr"] = anItem.UserString;

                    // A third cell is always added to non-separator rows; it stays empty unless
                    // the item has an enabled submenu.
                    aCell = tr.CreateControl("td");

                    // Disabled items never get a submenu, even if they have children. The child
                    // table is nested in the arrow cell and linked through ddid, and the recursion
                    // repeats the column decisions for each level.
                    if (anItem.Enabled && anItem.Items.Count > 0)
                    {
                        aCell.AddClass("rarrow");

                        GenericControl ddTable = CreateSubmenuTable(anItem.Id + "_dd");

                        tr.Attributes["ddid"] = ddTable.ID;

                        aCell.Controls.Add(ddTable);

                        CreateSubmenu(ddTable, anItem.Items);
                    }
                }
                else // separator
                {

                    // The span is 1 plus one for each optional column: with both arrow and picture
                    // columns it is 3.
                    int iColumnSpan = 1;

                    if (bHasArrow) iColumnSpan++;
                    if (bHasImage) iColumnSpan++;

                    if (iColumnSpan > 1)
                        aCell.Attributes["colspan"] = iColumnSpan.ToString(CultureInfo.InvariantCulture);

                    var DIV = aCell.CreateControl("div");
                }
            }





            return aTable;
        }

        public override void CreateContent(bool bInsertScript)
        {
            if (explorer != null)
            {
                int iTabIndex = TabIndex + 1;

                // A negative value, including the default -1, writes no attribute.
                if (iScroll >= 0)
                {
                    Attributes["restorescroll"] = iScroll.ToString(CultureInfo.InvariantCulture);
                }

                // This control is the parent, and its ID becomes the base of the menu-data div id.
                RebuildRootContent(this, explorer, poID, ID);
            }

            // Set even when there is no explorer, so the element always names its client variable.
            Attributes["var_name"] = JsVarName;

            if (bInsertScript)
            {
                AddEmbededScripts();
            }
        }

        protected void AddEmbededScripts()
        {
            string aCommand =
                Environment.NewLine
                + JsVarName + " = new DesignTreeControl(\"" + JsVarName + "\", \"" + ID + "\", \"" + poID + "\", \"usrstr\");"
                + Environment.NewLine;

            owner.AddContentObject("", null, aCommand);
        }

        static public void RebuildRootContent(GenericControl aParent, AlfaExplorer anExplorer, string aPoId, string aTreeId)
        {
            AlfaExplNode aNode = anExplorer.RootNode as AlfaExplNode;

            // Assumes the explorer's RootNode is a TorlafenExplNode; any other type makes aNode
            // null and this line throws.
            if (aNode.Nodes != null)
            {
                // Only the root's children become rows; the root itself is not rendered.
                for (int i = 0; i < aNode.Nodes.Count; i++)
                {
                    AlfaExplNode aChildNode = aNode.Nodes[i];
                    CreateNode(aParent, anExplorer, aChildNode, aPoId);
                }
            }

            // Added after all rows, so the menu container is the last child of the tree element.
            GenericControl menuData = aParent.CreateControl("div");
            menuData.ID = GetMenuDataId(aTreeId);
            menuData.AddClass("dtc_menu_data");
        }

        static public GenericControl CreateNode(GenericControl aParent, AlfaExplorer explorer, AlfaExplNode aNode, string aPoId)
        {
            GenericControl aRow = aParent.CreateControl("div");

            aRow.ClassName = "tree_row_container";



            aRow.ID = GetNodeId(aNode, aPoId);

            // The client reads this flag; CreateSubNodes uses the same flag to show or hide the
            // children.
            if (aNode.IsExpanded) aRow.Attributes["isexpanded"] = "true";



            CreateNodeImageCaptionDiv(aRow, explorer, aNode, aPoId);

            // The sub-row container is created whenever the node can have children, even if it has
            // none yet. CreateSubNodes fills it only when HasSubNodes is true.
            if (aNode.CanHaveNodes)
            {
                CreateSubNodes(aRow, explorer, aNode, aPoId);
            }

            return aRow;
        }

        static public void RebuildNode(IContentProvider anOwner, AlfaExplorer explorer, AlfaExplNode anExplNode, string aPoId)
        {
            // The container is only a temporary parent. Just the row is sent, with OuterHtml
            // insertion targeted by the row's id, so it replaces the existing row and its subtree.
            GenericControl cont = new GenericControl(anOwner, "div");

            GenericControl aRow = CreateNode(cont, explorer, anExplNode, aPoId);

            ContentObject col = anOwner.AddContentObject(aRow.ID, aRow, "");
            col.HtmlInsertType = HtmlInsertType.OuterHtml;
            col.HtmlSourceType = HtmlSourceType.OuterHtml;
        }

        static public GenericControl CreateNodeImageCaptionDiv(GenericControl aContainer, AlfaExplorer explorer, AlfaExplNode aNode, string aPoId)
        {
            GenericControl divColumn = aContainer.CreateControl("div");
            divColumn.AddClass("tree_row");

            divColumn.ID = GetNodeImageCaptionDivId(aNode, aPoId);

            // Reports and report folders are made draggable here and again on the caption span
            // below.
            if (aNode.Tag is AlfaReport || aNode.Tag is AlfaReportFolder)
            {
                divColumn.Attributes["draggable"] = "true";
            }

            // Only the node equal to the explorer's SelectedNode gets the current-row class.
            if (explorer.SelectedNode == aNode)
            {
                divColumn.AddClass("tree_row_cur");
            }

            GenericControl divBody = divColumn.CreateControl("div");
            divBody.ClassName = "tree_row_body";

            // Padding grows with depth: Level 2 gives "24px". The owner's RTL flag is passed along
            // with the value.
            divBody.SetLeftPadding((levelSpace * aNode.Level).ToString() + "px", aContainer.Owner.IsRTL);

            GenericControl treeSign = divBody.CreateControl("div");
            treeSign.ClassName = "tree_sign";

            // The sign div is always emitted; it gets the open or closed class only when the node
            // has children.
            if (aNode.HasSubNodes)
            {
                if (aNode.IsExpanded) treeSign.AddClass("tree_sign_open"); else treeSign.AddClass("tree_sign_closed");
            }

            if (!string.IsNullOrEmpty(aNode.Picture))
            {
                // treeSign is reused here; the sign div stays in divBody and the image is added
                // after it.
                treeSign = divBody.CreateControl("img");
                treeSign.Attributes["src"] = GetPicture1(aNode);
                treeSign.ClassName = "tree_pic";

                // System icons are drawn at 16 px, all other icon types at 22 px.
                if (aNode.PictureType == AlfaIconType.System)
                {
                    treeSign.Style["width"] = "16px";
                    treeSign.Style["height"] = "16px";
                }
                else
                {
                    treeSign.Style["width"] = "22px";
                    treeSign.Style["height"] = "22px";
                }
            }

            GenericControl captionDiv = divBody.CreateControl("span");
            captionDiv.ClassName = "tree_node_name";

            captionDiv.InnerText = aNode.Text;

            if (aNode.Tag is AlfaReport || aNode.Tag is AlfaReportFolder)
            {
                captionDiv.Attributes["draggable"] = "true";
            }



            if (aNode.TextSpanStyle == AlfaExplNode.TextSpanStyles.MandatoryProperty)
                captionDiv.AddClass("tree_node_name_mandatory_prop");

            // The tooltip falls back to the node text when there is no comment.
            captionDiv.Attributes["title"] = !string.IsNullOrEmpty(aNode.Comment) ? aNode.Comment : aNode.Text;

            // The second picture comes after the caption and uses the same PictureType as the
            // first.
            if (!string.IsNullOrEmpty(aNode.Picture2))
            {
                treeSign = divBody.CreateControl("img");
                treeSign.Attributes["src"] = GetPicture2(aNode);
                treeSign.ClassName = "tree_pic";

                if (aNode.PictureType == AlfaIconType.System)
                {
                    treeSign.Style["width"] = "16px";
                    treeSign.Style["height"] = "16px";
                }
                else
                {
                    treeSign.Style["width"] = "22px";
                    treeSign.Style["height"] = "22px";
                }
            }

            GenericControl treeMenuSignDiv = divBody.CreateControl("div");
            treeMenuSignDiv.AddClass("tree_menu_sign");

            // The menu sign is always emitted and is hidden only when the node has no menu.
            if (!aNode.HasMenu)
                treeMenuSignDiv.Attributes["hidden"] = "true";

            return divColumn;
        }

        static public GenericControl CreateSubNodes(GenericControl aContainer, AlfaExplorer explorer, AlfaExplNode aNode, string aPoId)
        {
            GenericControl divSubnode = aContainer.CreateControl("div");
            divSubnode.ClassName = "tree_subrows";
            // Hidden by default; it is shown only when the node has children and is expanded.
            divSubnode.Style["display"] = "none";

            if (aNode.HasSubNodes)
            {
                for (int i = 0; i < aNode.Nodes.Count; i++)
                {
                    CreateNode(divSubnode, explorer, aNode.Nodes[i], aPoId);
                }

                if (aNode.IsExpanded) divSubnode.Style["display"] = "block";
            }

            return divSubnode;
        }

        static public string GetNodeId(AlfaExplNode aNode, string poId)
        {
            return GetNodeId(aNode.Id, poId);
        }

        static public string GetNodeId(string explNodeId, string poId)
        {
            // Plain concatenation with no separator, e.g. "po1" + "n5" gives "po1n5".
            return poId + explNodeId;
        }

        static public string GetNodeImageCaptionDivId(AlfaExplNode aNode, string poId)
        {
            // Adds "imgcp" to the row id, so the strip's id is different from the row that
            // contains it.
            return GetNodeId(aNode, poId) + "imgcp";
        }

        static private string GetPicture(string aPictName, AlfaIconType aType)
        {
            // A null, empty or whitespace name gives an empty src.
            if (string.IsNullOrWhiteSpace(aPictName)) return "";

            string st = "";

            if (aType == AlfaIconType.System)
            {
                // A system name that contains ".png" is used unchanged; any other gets ".gif"
                // appended, so "folder" becomes "folder.gif".
                if( aPictName.Contains(".png"))
                    st = AlfaRunTimeEnv.GetSystemIconFullPath(aPictName);
                else
                st = AlfaRunTimeEnv.GetSystemIconFullPath(aPictName + ".gif");
            }
            else
                st = AlfaRunTimeEnv.GetGalleryIconFullPath(aPictName, aType);

            return st;
        }

        static private string GetPicture1(AlfaExplNode aNode)
        {
            return GetPicture(aNode.Picture, aNode.PictureType);
        }

        static private string GetPicture2(AlfaExplNode aNode)
        {
            return GetPicture(aNode.Picture2, aNode.PictureType);
        }

    }
}

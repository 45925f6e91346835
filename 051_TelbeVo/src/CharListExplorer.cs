/*
 * Builds the HTML for an alphabetical list explorer and ties it to a client-side script object.
 * The page gets a search box, a bar of letter buttons and a table of entries, and the explorer is
 * docked beside a right-hand view when one exists. Nothing is built unless the explorer supplied
 * an alphabet data set. Rows with an empty reference act as headings: each appears in the list and
 * again as a button in the char bar, and its name is collected into charRanges. AddEmbededScripts
 * reads charRanges, so it must run after CreateCharListPanes. HandleTreeEvent answers client
 * requests to select a node or resize the left pane, and saves settings after each one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlfaCore;
using PrideRen;
using PrideRen.Html;
using QuanoLix;
using System.Globalization;

namespace TelbeVo
{
    public class CharListExplorer : ExplorerControlBase
    {
        private GenericControl charBar = null;
        private GenericControl listPane = null;
        private GenericControl searchPane = null;
        private GenericControl leftPane = null;
        private AlfaDataSet ds = null;
        /// <summary>
        /// Heading names in data set order, filled by CreateCharListPanes. Position k matches the
        /// k-th row of the char bar table.
        /// </summary>
        List<string> charRanges = new List<string>();

        public CharListExplorer(IContentProvider anOwner, AlfaPresentationExplorer anExplorer) : base(anOwner, anExplorer)
        {
            this.ID = anExplorer.Id;
            ds = poExpl.CreateAlphabetDataSet();
        }

        /// <summary>
        /// Global JS variable name, unique per explorer id. Inline onclick handlers, the docking
        /// callback and the emitted scripts all use this name, so they must agree.
        /// </summary>
        public string JsVarName
        {
            get { return "jsclp_" + poExpl.Id; }
        }

        public override void CreateContent(bool bInsertScript)
        {
            if (ds != null)
            {
                int nTreeId = owner.GenerateTreeId();

                Attributes["tree_id"] = nTreeId.ToString(CultureInfo.InvariantCulture);
                AddClass("charlistexplorer");
                leftPane = CreateControl("div");
                leftPane.AddClass("charListPane");
                leftPane.ID = poExpl.Id + "_leftpane";

                // With a right view, the left pane is docked at the explorer width and reports
                // resizes through LeftPaneWidthChanged. The right div fills the remaining space.
                if (poExpl.RightView != null)
                {
                    GenericControl rightDiv = CreateRightView();
                    Controls.Add(rightDiv);
                    DockedControlsArry dockArry = new DockedControlsArry(owner);
                    dockArry.AddDockedControl(leftPane, VSPanelDocking.Left, poExpl.ExplorerWidth, JsVarName + ".LeftPaneWidthChanged()");
                    dockArry.AddFillControl(rightDiv, true, false);
                    DockingSupport.DockControls(this, dockArry);
                }
                else
                {
                    // Without a right view, the left pane is stretched to the right edge.
                    leftPane.Style["right"] = "0px";
                }

                CreateCharListPanes();

                if (bInsertScript)
                    AddEmbededScripts();
            }
        }

        protected override void AddEmbededScripts()
        {
            // With two headings "A" and "B", the script sets charRanges to ['A','B'] and then
            // calls AdjustCharTable on the new object. Each name is escaped because it sits inside
            // single quotes.
            string script = string.Format("{0} = new CharListExplorer(\"{0}\", \"{1}\", \"{2}\");" + Environment.NewLine, JsVarName, this.ID, presObj.Id);
            string strArry = "[";
            for (int i = 0; i < charRanges.Count; i++)
            {
                if (i > 0)
                    strArry += ",";
                strArry += "'" + EncodeJsString(charRanges[i]) + "'";
            }
            strArry += "]";
            script += JsVarName + ".charRanges = " + strArry + ";" + Environment.NewLine;
            script += JsVarName + ".AdjustCharTable();" + Environment.NewLine;

            owner.AddContentObject("", null, script);
        }

        private static string EncodeJsString(string s)
        {
            if (s == null)
                return "";
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '\'': sb.Append("\\'"); break;
                    case '"': sb.Append("\\\""); break;
                    default:
                        if (c < 0x20 || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029')
                            sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        else
                            sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        private void CreateCharListPanes()
        {
            searchPane = leftPane.CreateControl("div");
            searchPane.AddClass("clpSearchPane");
            GenericControl searchbarRow = searchPane.CreateControl("span");
            GenericControl srchIcon = searchbarRow.CreateControl("span");
            srchIcon.ClassName = "ico20 ico20-srch-field";
            GenericControl srchHolderField = searchbarRow.CreateControl("div");
            GenericControl searchEdt = srchHolderField.CreateControl("input");
            searchEdt.Attributes["type"] = "text";
            searchEdt.SetPlaceholderAttribute(Tr.Translate("Search"));
            GenericControl clrFldIcon = searchbarRow.CreateControl("span");
            clrFldIcon.ClassName = "ico20 ico20-clear-field";

            charBar = leftPane.CreateControl("div");
            charBar.AddClass("clpCharBar");
            GenericControl charBarTble = charBar.CreateControl("table");
            charBarTble.Attributes["onclick"] = JsVarName + ".CharTableClicked(event)";

            listPane = leftPane.CreateControl("div");
            listPane.AddClass("clpListPane");
            GenericControl listPaneTble = listPane.CreateControl("table");
            listPaneTble.Attributes["onclick"] = JsVarName + ".ListTableClicked(event)";

            // A row with a reference is an entry: it gets a title, its NODEID as the nodeid
            // attribute, and sltd when selected. A row without a reference is a heading.
            for (int i = 0; i < ds.Count; i++)
            {
                string name = ds.GetString(i, "NAME", true);
                GenericControl tblRow = listPaneTble.CreateControl("tr");
                
                GenericControl tblCell = tblRow.CreateControl("td");
                tblCell.InnerText = name;
                
                if (!ds[i].Reference.IsEmpty)
                {
                    tblCell.Attributes["title"] = name;
                    string nodeId = ds.GetString(i, "NODEID");

                    tblCell.Attributes["nodeid"] = nodeId;
                    if (ds[i].IsSelected)
                        tblCell.AddClass("sltd");
                }
                else
                {
                    // The heading stays in the list table, marked with ch, and a btn cell is added
                    // to the char bar. Its name goes into charRanges in the same order.
                    tblCell.Attributes["ch"] = "ch";
                    tblRow = charBarTble.CreateControl("tr");
                    tblCell = tblRow.CreateControl("td");
                    tblCell.ClassName = "btn";
                    tblCell.InnerText = name;

                    charRanges.Add(name);
                }
            }
        }

        public override void HandleTreeEvent(PresentationEvent ev)
        {
            PresentationEventType evType = (PresentationEventType)ev.Type;

            switch (evType)
            {
                case PresentationEventType.Explorer_SelectNode:
                {
                    string nodeId = (string)ev.Arg;
                    // The node is selected and settings are saved before the right view is
                    // rebuilt, so the new view reflects the selection. The client is told to
                    // highlight the node last.
                    poExpl.SelectNode(nodeId);
                    poExpl.SaveSettings();

                    if (poExpl.RightView != null)
                    {
                        CreateRightViewForEvent();
                        MainToolbar.UpdateMainToolbarAjax(owner);
                    }

                    if (poExpl.HasToolBar)
                    {
                        string enablerScript = POToolBar.GetEnablerScript(owner, poExpl);
                        owner.AddContentObject("", null, enablerScript);
                    }

                    owner.AddContentObject("", null, JsVarName + ".SetSelection('" + EncodeJsString(nodeId) + "')");
                    break;
                }
                case PresentationEventType.Explorer_ChangeWidth:
                {
                    string arg = (string)ev.Arg;
                    // The argument is expected as "explorerWidth,savedWidth": "250,300" sets
                    // ExplorerWidth 250 and SavedWidth 300. Any other part count is ignored, and
                    // int.Parse throws on a non-numeric part.
                    AlfaStrArray wws = new AlfaStrArray(arg, ",");
                    if (wws.Count == 2)
                    {
                        poExpl.ExplorerWidth = int.Parse(wws[0]);
                        poExpl.SavedWidth = int.Parse(wws[1]);
                        poExpl.SaveSettings();
                    }
                    break;
                }
            }

        }
    }
}

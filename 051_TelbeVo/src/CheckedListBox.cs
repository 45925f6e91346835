/*
 * A multi-select list drawn as a table. Each row has a check image and the item text, inside a
 * scrollable div, with clear-all and select-all buttons when items exist. CreateContent builds the
 * rows from items and embeds items.GetJSON() in an inline script element for the client.
 * AddEmbededScripts creates the client CheckedListBox object. Render sizes the inner div 23px
 * shorter than the control, using a 200px default height when none is set.
 */
using System;
using PrideRen.Html;
using QuanoLix;
using System.Globalization;
using AlfaCore;
using PrideRen;

namespace TelbeVo
{
    public class CheckedListBox : ListBoxBase
    {
        GenericControl tableParent = null;

        public CheckedListBox(IContentProvider anOwner, AlfaControl aControl) : base(anOwner, aControl)
        {
            AddClass("web_chklbx");
        }

        public CheckedListBox(IContentProvider anOwner) : this(anOwner, null)
        {
        }

        public override void CreateContent(bool bInsertScript)
        {
            base.CreateContent(bInsertScript);

            Attributes["aria-multiselectable"] = "true";

            tableParent = CreateControl("div");
            tableParent.AddClass("dtlstcont");

            // On mobile browsers the list div scrolls with touch momentum.
            if (owner.IsMobileBrowser)
            {
                tableParent.Style["-webkit-overflow-scrolling"] = "touch";
                tableParent.Style["overflow"] = "scroll";
            }
            
            GenericControl tble = tableParent.CreateControl("table");
            tble.AddClass("itemstable");
            tble.ID = ID + "_tbl";
            
            Attributes["aria-controls"] = tble.ID;

            string optionId = this.ID + "_dscr";
            Attributes["aria-describedby"] = "ariachlbx";

            if (items.Count > 0)
            {
                // A 22px column holds the check image. The button panel is only added when there
                // is at least one item.
                GenericControl col = tble.CreateControl("col");
                col.Style["width"] = "22px";
                for (int i = 0; i < items.Count; i++)
                {
                    ValuePair vpair = items[i];

                    GenericControl tableRow = tble.CreateControl("tr");
                    // rn holds the row's position in items, linking the row to the matching entry
                    // in the JSON. Rows use role menuitemcheckbox and tabindex -1, so they leave
                    // the tab order. Selected rows get selected and aria-checked.
                    tableRow.Attributes["rn"] = i.ToString(CultureInfo.InvariantCulture);
                    tableRow.Attributes["role"] = "menuitemcheckbox";
                    tableRow.SetTabIndexAttribute(-1);
                    GenericControl cell = tableRow.CreateControl("td");
                    cell.Attributes["chk"] = "true";
                    GenericControl chSpan = cell.CreateControl("span");
                    chSpan.AddClass("itemCheckCell");
                    GenericControl wim = chSpan.CreateControl("img");
                    wim.Attributes["src"] = GenericControl.SysGalleryImagePaths.CheckSignGrey;
                    if (vpair.Selected)
                    {
                        tableRow.Attributes["selected"] = "selected";
                        tableRow.Attributes["aria-checked"] = "true";
                    }

                    cell = tableRow.CreateControl("td");
                    cell.AddClass("tx");
                    cell.InnerText = QuanoLix.StringExtensions.CleanInvalidXmlChars(vpair.Item);
                    if (bShowItemsTooltips)
                        cell.Tooltip = QuanoLix.StringExtensions.CleanInvalidXmlChars(vpair.Item);
                }

                GenericControl btmPanelDiv = CreateControl("div");
                btmPanelDiv.AddClass("btmpanel");
                GenericControl btnDiv = btmPanelDiv.CreateControl("div");
                btnDiv.AddClass("btn14");
                btnDiv.AddClass("btn-unselectall-14");
                btnDiv.Attributes["title"] = Tr.Translate("Clear All Selections");
                GenericControl btnDiv2 = btmPanelDiv.CreateControl("div");
                btnDiv2.AddClass("btn14");
                btnDiv2.AddClass("btn-selectall-14");
                btnDiv2.Attributes["title"] = Tr.Translate("Select All");
            }

            // The JSON goes inside a script element. The jsobj class and var_name let the client
            // find this control's object.
            GenericControl scriptControl = CreateControl("script");
            scriptControl.Controls.Add(new LiteralControl(items.GetJSON()));
            SetTabIndexAttribute(tabIndex++);
            AddClass("jsobj");
            Attributes["var_name"] = JsVarName;

            if (bInsertScript)
                AddEmbededScripts();
        }

        protected override void Render(System.IO.TextWriter writer)
        {
            
            // A custom height from the AlfaControl overrides any height already in the style.
            if (alfaControl != null && alfaControl.HasCustomHeight)
            {
                Style["height"] = alfaControl.Height + "px";
            }
            try
            {
                string sz = Style["height"];
                if (string.IsNullOrEmpty(sz))
                {
                    sz = "200px";
                    Style["height"] = sz;
                }
                // A height of "200px" gives 200, so the inner div becomes 177px. A value without
                // "px" or with a non-numeric part throws, the empty catch swallows it, and the
                // inner height is left unset.
                int sz1 = int.Parse(sz.Substring(0, sz.IndexOf("px")));
                tableParent.Style["height"] = (sz1 -23).ToString(CultureInfo.InvariantCulture) + "px";

            }
            catch
            {

            }
            base.Render(writer);
        }

        void AddEmbededScripts()
        {
           
            string script = Environment.NewLine + JsVarName + " = new CheckedListBox(\"" + JsVarName + "\", \"" + this.ID + "\");" + Environment.NewLine;
            
            owner.AddContentObject("", null, script);
        }
        
    }
}

/*
 * Renders a list of choices as an ARIA radiogroup table, one row per ValuePair, and queues the
 * client RadioButtonGroup object for it. Items are filled before CreateContent runs. Each row
 * keeps its index in Items as rn, the full item list is also emitted as JSON in a script element,
 * and at most one row gets a tab stop. AddEmbededScripts runs only when bInsertScript is true.
 */
using System;
using PrideRen.Html;
using PrideRen;
using QuanoLix;
using QuanoLix.Utilities;
using System.Globalization;
using AlfaCore;

namespace TelbeVo
{
    public class RadioButtonGroup : ViewControl
    {
        private string _jsVarName = "";
        private bool bHasBorder = true;
        private bool bScrollable = true;
        private ValuePairArray items = new ValuePairArray();

        public RadioButtonGroup(IContentProvider anOwner, AlfaControl aControl)
            : base(anOwner, aControl, "div")
        {
            this.AddClass("viewctrl");
            this.AddClass("_globalViewCtrl");
            this.AddClass("web_rdbtngrp");
            this.AddClass("dtlstcont");
            base.Attributes["role"] = "radiogroup";
        }

        public RadioButtonGroup(IContentProvider anOwner)
            : this(anOwner, null)
        {
        }
        public ValuePairArray Items
        {
            get { return this.items; }
        }
        public string JsVarName
        {
            get
            {
                // Defaults to "_cbx_" plus the control ID, e.g. "_cbx_rg1", when no name was set.
                return !string.IsNullOrEmpty(this._jsVarName) ? this._jsVarName : "_cbx_" + this.ID;
            }
            set { this._jsVarName = value; }
        }
        public bool HasBorder
        {
            get { return this.bHasBorder; }
            set
            {
                this.bHasBorder = value;
            }
        }
        public bool Scrollable
        {
            get { return this.bScrollable; }
            set
            {
                this.bScrollable = value;
            }
        }
        public string ClientOnValueChangedFuncName { get; set; }

        public override void CreateContent(bool bInsertScript)
        {
            base.CreateContent(bInsertScript);

            // Records the tab index counter before CreateContent uses it for the focus row below.
            base.Attributes["starttabindex"] = this.tabIndex.ToString(CultureInfo.InvariantCulture);

            if (!bHasBorder)
                this.AddClass("nobrdr");

            // A non-scrollable group gets the nscrll class. On mobile browsers a scrollable group
            // gets forced scrolling with touch scrolling enabled.
            if (!this.bScrollable)
                this.AddClass("nscrll");
            else if (owner.IsMobileBrowser) {
                this.Style["-webkit-overflow-scrolling"] = "touch";
                this.Style["overflow"] = "scroll";
            }

            if (items.Count > 0)
            {
                GenericControl tbl = this.CreateControl("table");
                tbl.AddClass("itemstable");
                GenericControl col = tbl.CreateControl("col");
                col.Style["width"] = "26px";

                GenericControl firstSelectedRow = null;

                for (int i = 0; i < Items.Count; i++)
                {
                    ValuePair vp = Items[i];
                    if (vp.Separator && i == 0)//smth is wrong. Spearator row should not be first
                        continue;

                    GenericControl row = tbl.CreateControl("tr");
                    // rn is the position in Items, not a row count, so skipping a leading
                    // separator makes the first row rn 1.
                    row.Attributes["rn"] = i.ToString(CultureInfo.InvariantCulture);
                    row.ClassName = "web_rdb_row";
                    row.Attributes["role"] = "radio";
                    // The first non-separator row is the default focus target. If no item is
                    // selected, it takes the tab stop.
                    if (firstSelectedRow == null && !vp.Separator)
                        firstSelectedRow = row;

                    GenericControl cell = row.CreateControl("td");

                    // A separator row has one cell spanning both columns and no aria-checked or
                    // text.
                    if (vp.Separator)
                    {
                        cell.Attributes["colspan"] = "2";
                        row.Attributes["sep"] = "true";
                    }
                    else
                    {
                        cell.Attributes["rb"] = "";
                        GenericControl span = cell.CreateControl("span");
                        if (vp.Selected)
                        {
                            row.Attributes["aria-checked"] = "true";

                            // A selected row replaces the default focus target, so with several
                            // selected items the last one wins. For example, A, B (selected), C
                            // (selected) gives C the tab stop.
                            firstSelectedRow = row;
                        }
                        else
                        {
                            row.Attributes["aria-checked"] = "false";
                        }
                        cell = row.CreateControl("td");
                        cell.AddClass("tx");
                        cell.AddClass("torlafen_tal");
                        cell.InnerText = vp.Item.CleanInvalidXmlChars();
                        cell.Attributes["aria-label"] = cell.InnerText;
                    }

                }

                // firstSelectedRow stays null only when every item is a separator. Otherwise
                // exactly one row gets the current tabIndex, the counter then moves on, and the
                // row gets FocusMarkerClass.
                if (firstSelectedRow != null)
                {
                    firstSelectedRow.SetTabIndexAttribute(tabIndex++);
                    firstSelectedRow.AddClass(FocusMarkerClass);
                }
            }


            // The JSON script is emitted even for an empty list.
            GenericControl l1 = this.CreateControl("script");
            l1.Controls.Add(new LiteralControl(this.items.GetJSON()));

            this.AddClass("jsobj");
            base.Attributes["var_name"] = this.JsVarName;

            if (bInsertScript) this.AddEmbededScripts();
        }

        private void AddEmbededScripts()
        {
            string script = Environment.NewLine + this.JsVarName + " = new RadioButtonGroup(\"" + this.JsVarName + "\", \"" + this.ID + "\");" + Environment.NewLine;

            // The handler is set, as a quoted function name, only when one was given.
            if (ClientOnValueChangedFuncName.HasContent())
            {
                script += this.JsVarName + ".OnValueChanged = \"" + this.ClientOnValueChangedFuncName + "\";" + Environment.NewLine;
            }

            owner.AddContentObject("", null, script);
        }
    }
}

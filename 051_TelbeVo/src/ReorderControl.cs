/*
 * Renders the items as a list with a two-row up/down table beside it, optional check marks with
 * Select All and Unselect All buttons, and a Sort checkbox, then queues the client ReorderControl
 * object. Two scripts carry the item data: the items in their given order, and a copy sorted by
 * text. AddEmbededScripts reads the checkbox created in CreateContent, so the Sort checkbox is
 * passed to the client only after CreateContent has run.
 */
using System;
using PrideRen;
using PrideRen.Html;
using System.Web.UI.WebControls;
using System.Globalization;
using QuanoLix;
using QuanoLix.Utilities;

namespace TelbeVo {
    public class ReorderControl : ListBoxBase {
        public ReorderControl(IContentProvider anOwner)
            : this(anOwner, null) {
            this.AddClass("web_reordctrl");
        }
        private bool bCheckable = false;
        private WebCheckBox cbx = null;
        public ReorderControl(IContentProvider anOwner, AlfaControl aControl)
            : base(anOwner, aControl) {
            this.AddClass("web_reordctrl");
        }
        public bool Checkable {
            get { return this.bCheckable; }
            set {
                this.bCheckable = value;
            }
        }
        public override void CreateContent(bool bInsertScript) {
            // Checkable adds this attribute, a 22px first column, a grey check image in every row,
            // a checked attribute on selected rows, and the two select buttons.
            if (this.bCheckable) base.Attributes["checkable"] = "true";

            GenericControl l0 = this.CreateControl("div");
            l0.AddClass("dtlstcont");
            if (owner.IsMobileBrowser) {
                l0.Style["-webkit-overflow-scrolling"] = "touch";
                l0.Style["overflow"] = "scroll";
            }

            GenericControl tbl = l0.CreateControl("table");
            tbl.AddClass("itemstable");

            GenericControl r = null;
            GenericControl td = null;

            if (items.Count > 0) {
                if (this.bCheckable) {
                    GenericControl col = tbl.CreateControl("col");
                    col.Style["width"] = "22px";
                }

                // rn keeps each row's position in items, which matches the order of the first JSON
                // script.
                for (int i = 0; i < items.Count; i++) {
                    ValuePair vp = items[i];
                    r = tbl.CreateControl("tr");
                    r.Attributes["rn"] = i.ToString(CultureInfo.InvariantCulture);
                    if (bCheckable) {
                        td = r.CreateControl("td");
                        td.Attributes["chk"] = "true";

                        GenericControl span = td.CreateControl("span");
                        span.AddClass("itemCheckCell");

                        GenericControl img = span.CreateControl("img");
                        img.Attributes["src"] = GenericControl.SysGalleryImagePaths.CheckSignGrey;
                        if (vp.Selected)
                            r.Attributes["checked"] = "checked";
                    }
                    td = r.CreateControl("td");
                    td.AddClass("tx");
                    td.InnerText = vp.Item.CleanInvalidXmlChars();
                }
            }


            GenericControl l1 = this.CreateControl("table");
            l1.AddClass("updown");

            //-up---------------------
            r = l1.CreateControl("tr");
            td = r.CreateControl("td");

            //---down------------------
            r = l1.CreateControl("tr");
            td = r.CreateControl("td");

            // With fewer than two items there is nothing to reorder, so the up/down table is
            // disabled.
            if (items.Count < 2) {
                l1.Disabled = true;
            }


            GenericControl l2 = this.CreateControl("div");
            l2.AddClass("btncnt");

            if (this.bCheckable) {
                WebButton wb = new WebButton(this.owner);
                l2.Controls.Add(wb);
                wb.AddClass("bso");
                wb.ID = this.ID + "_bso";
                wb.Caption = AlfaCore.Tr.Translate("Select All");
                // The onclick calls go through JsVarName, the same variable that AddEmbededScripts
                // assigns.
                wb.Attributes["onclick"] = this.JsVarName + ".SelectAll()";
                wb.CreateContent(false);

                wb = new WebButton(this.owner);
                l2.Controls.Add(wb);
                wb.AddClass("buso");
                wb.ID = this.ID + "_buso";
                wb.Caption = AlfaCore.Tr.Translate("Unselect All");
                wb.Attributes["onclick"] = this.JsVarName + ".UnselectAll()";
                wb.CreateContent(false);
            }

            // The Sort checkbox is always created, and its JsVarName becomes the optional third
            // constructor argument.
            cbx = new WebCheckBox(this.owner);
            l2.Controls.Add(cbx);
            cbx.ID = this.ID + "_chk";
            cbx.Caption = AlfaCore.Tr.Translate("Sort");
            cbx.CreateContent(true);



            //===to establish script which will store original items
            GenericControl l4 = this.CreateControl("script");
            l4.Controls.Add(new LiteralControl(this.items.GetJSON()));


            //===to establish sorted script which will help to sort order
            l4 = this.CreateControl("script");
            // Sorting a separate array leaves the order of items unchanged.
            ValuePairArray sortedItems = new ValuePairArray(items.Count);
            for (int i = 0; i < items.Count; i++)
                sortedItems.Add(items[i]);
            sortedItems.SortByItems();
            for (int i = 0; i < sortedItems.Count; i++)
                sortedItems[i].Item = "";//no need to transfer them since they will use original items as reference
            l4.Controls.Add(new LiteralControl(sortedItems.GetJSON()));


            // The list container takes the current tab index and the counter moves on by three,
            // e.g. from 5 to 8 for the next control.
            l0.SetTabIndexAttribute(this.tabIndex);
            this.tabIndex += 3;
            this.AddClass("jsobj");
            base.Attributes["var_name"] = this.JsVarName;

            if (bInsertScript)
                this.AddEmbededScripts();
        }

        protected void AddEmbededScripts() {
            string sortControlParam = "";
            if (cbx != null) sortControlParam = ", " + cbx.JsVarName;
            // With the checkbox present the call is new ReorderControl(name, id, checkboxVar).
            // Without it only two arguments are passed.
            string script = string.Format("{0} = new ReorderControl(\"{0}\", \"{1}\"" + sortControlParam + ");", this.JsVarName, this.ID) + Environment.NewLine;

            owner.AddContentObject("", null, script);
        }
    }
}

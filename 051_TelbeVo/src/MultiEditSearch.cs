/*
 * Renders a multi-select search box as HTML and handles its client commands. CreateContent builds
 * a one-row table: the first cell holds a removable chip for each selected item plus a text input,
 * and the second cell holds a drop-down caret image. The item list is embedded as JSON in a script
 * element, and a client object named by GetJsVarName is registered. On SelChanged,
 * HandleClientEvent re-selects the dataset rows sent by the client and rebuilds the chips with the
 * same static helper. It then replaces the inner HTML of the cell whose id GetSelPartId gives, and
 * queues a SetupControls(true) call on that client object.
 */
using System;
using System.Globalization;
using AlfaCore;
using QuanoLix;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
    public class MultiEditSearch : ListBoxBase
    {
        public enum ClientCommand
        {
            SelChanged,
            SelectAll,
            ShowDropDown,
        }

        /// <summary>
        /// The setter lets the base store the value, then copies the tabIndex field into the s_ti
        /// attribute with invariant culture so the digits are culture-independent.
        /// </summary>
        public override int TabIndex
        {
            get
            {
                return base.TabIndex;
            }

            set
            {
                base.TabIndex = value;
                Attributes["s_ti"] = tabIndex.ToString(CultureInfo.InvariantCulture);
            }
        }

        public MultiEditSearch(IContentProvider anOwner, AlfaControl aControl)
            : base(anOwner, aControl)
        {
            AddClass("web_mltedtsrch");
            JsVarName = GetJsVarName(aControl);
            // Leaves the tabIndex field one higher than the base constructor set it.
            tabIndex += 1;
        }

        /// <summary>
        /// For a control with Id "42" this gives "mes_42". CreateContent, AddEmbededScripts and
        /// HandleClientEvent all use it, so they address the same client object.
        /// </summary>
        public static string GetJsVarName(AlfaControl aControl)
        {
            return "mes_" + aControl.Id;
        }

        /// <summary>
        /// For Id "42" this gives "mes_sp_42". The selection cell is rendered with this id, and
        /// SelChanged replaces that cell's inner HTML by it.
        /// </summary>
        public static string GetSelPartId(AlfaControl aControl)
        {
            return "mes_sp_" + aControl.Id;
        }

        public override void CreateContent(bool bInsertScript)
        {
            base.CreateContent(bInsertScript);
            // After the base content is built, the height entry is dropped from the style, so no
            // fixed height is rendered from it.
            Style.Remove("height");

            GenericControl tbl = CreateControl("table");
            tbl.Attributes["_main"] = "";
            GenericControl col = tbl.CreateControl("col");
            // Two col elements are created and the variable is reused; only the second col gets
            // the _img marker.
            col = tbl.CreateControl("col");
            col.Attributes["_img"] = "";
            GenericControl tr = tbl.CreateControl("tr");

            GenericControl tdSel = tr.CreateControl("td");
            tdSel.Attributes["_sel"] = "";
            tdSel.AddClass("_selp");
            tdSel.ID = GetSelPartId(alfaControl);
            // The chips are built by the same static helper that HandleClientEvent uses, so a
            // partial refresh yields the same markup as the first render.
            CreateSelectionItemControls(tdSel, alfaControl, items);

            GenericControl tdImg = tr.CreateControl("td");
            tdImg.Attributes["_img"] = "";
            GenericControl img = tdImg.CreateControl("img");
            img.Attributes["src"] = GenericControl.SysGalleryImagePaths.CaretDownGrey;
            img.AddClass("_dd_img");

            GenericControl script = CreateControl("script");
            // The items are written as literal JSON text inside the script element.
            script.Controls.Add(new LiteralControl(items.GetJSON()));

            AddClass("jsobj");
            Attributes["var_name"] = JsVarName;

            // Embedded scripts are queued only when the caller asks for them.
            if (bInsertScript)
                AddEmbededScripts();
        }

        /// <summary>
        /// Max text width is the control width minus 50, so a 300 px control gives "250px"; widths
        /// under 50 give a negative value. Only items with Selected set become a span chip. Each
        /// chip carries the item value in rn, its text cell is capped at that width, and its second
        /// cell shows a close-cross image. One text input is always appended after the chips, even
        /// when no item is selected.
        /// </summary>
        public static void CreateSelectionItemControls(GenericControl aParent, AlfaControl aControl, ValuePairArray items)
        {
            string sMaxWidth = (aControl.Width - 50).ToString(CultureInfo.InvariantCulture) + "px";

            for (int i = 0; i < items.Count; i++)
            {
                ValuePair vp = items[i];
                if (vp.Selected)
                {
                    GenericControl si = aParent.CreateControl("span");
                    si.Attributes["rn"] = vp.Value;
                    si.AddClass("_si");
                    si.AddClass("torlafen_fleft");

                    GenericControl tbl = si.CreateControl("table");
                    GenericControl col = tbl.CreateControl("col");
                    col = tbl.CreateControl("col");
                    col.Attributes["_img"] = "";
                    GenericControl tr = tbl.CreateControl("tr");
                    GenericControl td = tr.CreateControl("td");
                    td.Attributes["_t"] = "";
                    td.Style["max-width"] = sMaxWidth;
                    td.InnerText = vp.Item;
                    td = tr.CreateControl("td");
                    GenericControl img = td.CreateControl("img");
                    td.Attributes["_img"] = "";
                    img.Attributes["src"] = GenericControl.SysGalleryImagePaths.CloseCross;
                }
            }

            GenericControl txt = aParent.CreateControl("input");
            txt.Attributes["type"] = "text";
            txt.AddClass("torlafen_fleft");
        }

        /// <summary>
        /// The command name comes from the cmd attribute and goes through Enum.Parse, so a name
        /// outside ClientCommand makes Enum.Parse throw.
        /// </summary>
        public static void HandleClientEvent(IContentProvider anOwner, PresentationEvent ev)
        {
            AlfaControl aControl = ev.Sender as AlfaControl;
            ClientCommand cmd = (ClientCommand)(Enum.Parse(typeof(ClientCommand), ev.XmlAttributes["cmd"]));
            switch (cmd)
            {
                case ClientCommand.SelChanged:
                    AlfaIntArray recNos = GetClientSelection(ev);
                    // The dataset selection is cleared first, so it ends up matching the client's
                    // list exactly and rows removed on the client do not stay selected.
                    aControl.DataSet.ClearSelect();
                    ValuePairArray vpa = new ValuePairArray((int)recNos.Count);
                    for (int i = 0; i < recNos.Count; i++)
                    {
                        int nRow = recNos[i];
                        aControl.DataSet.Select(nRow, true);
                        ValuePair vp = GetItemFromDataset(aControl.DataSet, nRow);
                        vpa.Add(vp);
                    }

                    // divSel is only a container; the inner HTML insert and source types below
                    // make just its children replace the selection cell's content.
                    GenericControl divSel = new GenericControl(anOwner, "div");
                    CreateSelectionItemControls(divSel, aControl, vpa);

                    ContentObject htmlContent = anOwner.AddContentObject(GetSelPartId(aControl), divSel, "");
                    htmlContent.HtmlInsertType = HtmlInsertType.InnerHtml;
                    htmlContent.HtmlSourceType = HtmlSourceType.InnerHtml;

                    string jsCmd = GetJsVarName(aControl) + ".SetupControls(true);";
                    // An empty id and a null control queue this content object as script text
                    // only, placed after the markup update.
                    anOwner.AddContentObject("", null, jsCmd);
                    break;

                case ClientCommand.SelectAll:
                    break;

                case ClientCommand.ShowDropDown:
                    break;
            }
        }

        /// <summary>
        /// Returns the row numbers selected on the client
        /// </summary>
        /// <param name="ev"></param>
        /// <returns></returns>
        private static AlfaIntArray GetClientSelection(PresentationEvent ev)
        {
            // The argument is expected to be a string holding the row numbers in a form
            // TorlafenIntArray can parse.
            string s = (string)ev.Arg;
            AlfaIntArray recNos = new AlfaIntArray(s);
            return recNos;
        }

        private void AddEmbededScripts()
        {
            // The script creates the client MultiEditSearch with its variable name and the element
            // ID. It then sets the select-all and clear image paths and the translated captions as
            // string properties.
            string emb = Environment.NewLine + JsVarName + " = new MultiEditSearch(\"" + JsVarName + "\", \"" + ID + "\");" + Environment.NewLine;
            emb += JsVarName + ".selAllImg = \"" + SysGalleryImagePaths.SelectAll + "\";" + Environment.NewLine;
            emb += JsVarName + ".unselAllImg = \"" + SysGalleryImagePaths.UnselectAll + "\";" + Environment.NewLine;
            emb += JsVarName + ".selAllTxt = \"" + Tr.Translate("Select All") + "\";" + Environment.NewLine;
            emb += JsVarName + ".unselAllTxt = \"" + Tr.Translate("Clear") + "\";" + Environment.NewLine;
            emb += JsVarName + ".checkBoxTxt = \"" + Tr.Translate("Starts with") + "\";" + Environment.NewLine;

            owner.AddContentObject("", null, emb);
        }
    }
}

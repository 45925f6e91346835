/*
 * Renders a dropdown as a div. A header table holds an optional picture cell, a text cell and a
 * caret cell, and a hidden div holds the item list. Items are serialized to JSON inside a script
 * element whose ID comes from GetScriptControlId, for the client-side Combobox object named by
 * JsVarName. SetFromAlfaControl fills Items and sets the picture, multi-select and submit options
 * from an AlfaControl's data set. CreateContent then builds the markup from the items' Selected
 * flags, so items must be set before it runs. AddUpdateScript and AddEnableScript later push new
 * item JSON or an enabled state to the client object that CreateContent's script created.
 */
using System;
using System.Globalization;
using System.Drawing;
using System.Linq;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;


namespace TelbeVo
{
    public class Combobox : ViewControl
    {
        private string _jsVarName = "";
        private ValuePairArray items = new ValuePairArray();
        private bool bMultiSelect = false;
        GenericControl txtCell = null;
        GenericControl edt = null;
        private string clientSelChangedFuncName = "";
        private string cancelButtonFuncName = "";
        bool bWithPictures = false;

        public Combobox(IContentProvider anOwner, AlfaControl aControl)
            : base(anOwner, aControl, "div")
        {
            this.AddClass("ctrl22");
            this.AddClass("viewctrl");
            this.AddClass("_globalViewCtrl");
            this.AddClass("web_cmbx");
            this.Attributes["role"] = "combobox";
            this.Attributes["aria-autocomplete"] = "none";
            this.Attributes["aria-readonly"] = "true";
        }

        public Combobox(IContentProvider anOwner) : this(anOwner, null)
        {
        }

        public string JsVarName
        {
            // An unset or empty name falls back to "_cbx_" plus the ID, e.g. ID "c1" gives
            // "_cbx_c1".
            get { return (!String.IsNullOrEmpty(this._jsVarName)) ? this._jsVarName : "_cbx_" + this.ID; }
            set { this._jsVarName = value; }
        }

        public bool MultiSelect
        {
            get
            {
                return this.bMultiSelect;
            }

            set
            {
                this.bMultiSelect = value;
            }
        }

        public bool IsSearchable
        {
            // Searchable only when the owner is not in ARIA mode and the list is single-select.
            // This decides whether the text cell holds a text input (edt) and whether the tab
            // index goes on edt or on the div.
            get { return !this.owner.UseAria && !bMultiSelect; }
        }

        public ValuePairArray Items
        {
            get
            {
                return this.items;
            }

            set
            {
                this.items = value;
            }
        }

        public bool WithPictures
        {
            get
            {
                return this.bWithPictures;
            }

            set
            {
                this.bWithPictures = value;
            }
        }

        public string ClientSelChangedFuncName
        {
            get { return this.clientSelChangedFuncName; }
            set
            {
                this.clientSelChangedFuncName = value;
            }
        }

        public string CancelButtonFuncName
        {
            get { return this.cancelButtonFuncName; }
            set
            {
                this.cancelButtonFuncName = value;
            }
        }

        public override void CreateContent(bool bInsertScript)
        {
            base.CreateContent(bInsertScript);
            this.SetPlaceholderAttribute(this.placeholder);
            // multiselect wins over wp: a multi-select list with pictures gets no wp attribute on
            // the div, though the picture cell below is still built.
            if(this.bMultiSelect)
                this.Attributes["multiselect"] = "true";
            else if (this.bWithPictures)
                this.Attributes["wp"] = "true";
            GenericControl tbl = this.CreateControl("table");
            // With pictures there are three columns (22px picture, text, 22px caret); without them
            // there are two (text, 22px caret).
            GenericControl col = tbl.CreateControl("col");
            if (this.bWithPictures)
            {
                col.Style["width"] = "22px";
                col = tbl.CreateControl("col");
            }
            col = tbl.CreateControl("col");
            col.Style["width"] = "22px";

            GenericControl tr = tbl.CreateControl("tr");
            var selItems = this.GetSelItems();
            if (bWithPictures)
            {
                GenericControl piCell = tr.CreateControl("td");
                piCell.AddClass("wpc");
                GenericControl pic = piCell.CreateControl("img");
                // The picture shows the first selected item's image. With nothing selected it
                // shows nil.gif and the cell is marked emptpic.
                if (selItems.Count > 0)
                    pic.Attributes["src"] = selItems[0].Picture;
                else
                {
                    pic.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("nil.gif");
                    piCell.Attributes["emptpic"] = "true";
                }
            }
            this.txtCell = tr.CreateControl("td");
            this.txtCell.AddClass("torlafen_tal");
            if (IsSearchable)
                this.txtCell.AddClass("cmbinpt");
            else
                this.txtCell.AddClass("txt");
            
            // For example, selecting "Red" (short caption "R") and "Blue" (no short caption) gives
            // "R,Blue".
            string labelText = this.GetLabelText(selItems).CleanInvalidXmlChars();

            if (IsSearchable)
            {
                this.edt = this.txtCell.CreateControl("input");
                this.edt.Attributes["type"] = "text";
                this.edt.Attributes["srch"] = "";
                this.edt.SetPlaceholderAttribute(this.placeholder);
                this.edt.Attributes["value"] = labelText;
            }
            else
            {
                // In plain-text mode the placeholder is shown as styled text when nothing is
                // selected. In searchable mode the input's placeholder attribute covers this.
                if (selItems.Count == 0)
                {
                    this.txtCell.InnerText = this.placeholder;
                    this.txtCell.AddClass("plchldr");
                }
                else
                    this.txtCell.InnerText = labelText;
            }

            // The item's text color is applied only for exactly one selection; several selections
            // keep the default color.
            if (selItems.Count == 1)
            {
                if (!String.IsNullOrEmpty(selItems[0].Color))
                    this.txtCell.Style.Add("color", selItems[0].Color);
            }

            GenericControl ddCell = tr.CreateControl("td");
            ddCell.AddClass("ddi");
            GenericControl dd = ddCell.CreateControl("img");
            dd.Attributes["src"] = GenericControl.SysGalleryImagePaths.CaretDownGrey;
            GenericControl itemsDiv = this.CreateControl("div");
            itemsDiv.AddClass("dtlstdd");
            itemsDiv.Style["display"] = "none";

            GenericControl itemsDivHolder = itemsDiv;
            // The holder is reassigned to an inner dtlstcont div, so the items table goes there,
            // while the multi-select button panel is added directly to itemsDiv after it.
            itemsDivHolder = itemsDiv.CreateControl("div");
            itemsDivHolder.AddClass("dtlstcont");
            if (owner.IsMobileBrowser)
            {
                itemsDivHolder.Style["-webkit-overflow-scrolling"] = "touch";
                itemsDivHolder.Style["overflow"] = "scroll";
            }
            if (this.items.Count > 0)    // empty lists don't need itemsTable and JSON
            {
                GenericControl itemsTable = itemsDivHolder.CreateControl("table");
                itemsTable.AddClass("itemstable");
                if (this.bWithPictures)
                    itemsTable.Attributes["wp"] = "true";
                // Only a 22px column is added here; no item rows are created on the server.
                col = itemsTable.CreateControl("col");
                col.Style["width"] = "22px";

                // Four buttons are added in this order: select all, clear all, cancel and OK, each
                // with a translated title. aria-multiselectable is set only when the list has
                // items.
                if (this.bMultiSelect)
                {
                    this.Attributes["aria-multiselectable"] = "true";
                    GenericControl btmPanel = itemsDiv.CreateControl("div");
                    btmPanel.AddClass("btmpanel");
                    GenericControl selAllDiv = btmPanel.CreateControl("div");
                    selAllDiv.AddClass("btn14");
                    selAllDiv.AddClass("btn-selectall-14");
                    selAllDiv.Attributes["title"] = Tr.Translate("Select All");
                    selAllDiv = btmPanel.CreateControl("div");
                    selAllDiv.AddClass("btn14");
                    selAllDiv.AddClass("btn-unselectall-14");
                    selAllDiv.Attributes["title"] = Tr.Translate("Clear All Selections");
                    selAllDiv = btmPanel.CreateControl("div");
                    selAllDiv.AddClass("btn14");
                    selAllDiv.AddClass("btn-cancel-14");
                    selAllDiv.Attributes["title"] = Tr.Translate("Close and Cancel Changes");
                    selAllDiv = btmPanel.CreateControl("div");
                    selAllDiv.AddClass("btn14");
                    selAllDiv.AddClass("btn-ok-14");
                    selAllDiv.Attributes["title"] = Tr.Translate("Close and Accept Changes");
                    this.Attributes["aria-describedby"] = "ariacbxmlt";
                }

                // The JSON sits in a script element inside this div, under the ID that
                // AddUpdateScript reuses for later updates.
                GenericControl jsonTxt = this.CreateControl("script");
                jsonTxt.ID = GetScriptControlId(this.ID);
                jsonTxt.Controls.Add(new LiteralControl(this.items.GetJSON()));
            }
            
            // edt is non-null here because it was created above under the same IsSearchable
            // condition.
            if (IsSearchable)
                this.edt.SetTabIndexAttribute(this.tabIndex);
            else
                this.SetTabIndexAttribute(this.tabIndex);

            // Multi-select advances the shared counter by 5, single-select by 1.
            if (this.bMultiSelect)
                this.tabIndex += 5;
            else
                this.tabIndex += 1;

            this.AddClass("jsobj");
            this.Attributes["var_name"] = this.JsVarName;
            if (bInsertScript)
                this.AddEmbededScripts();
        }

        private void AddEmbededScripts()
        {
            // Handler names are inserted as written between double quotes, so they are expected to
            // contain no double quote or backslash.
            string scr = Environment.NewLine + this.JsVarName + " = new Combobox(\"" + this.JsVarName + "\", \"" + this.ID + "\");" + Environment.NewLine;

            if (!String.IsNullOrEmpty(this.clientSelChangedFuncName))
                scr += Environment.NewLine + this.JsVarName + ".OnValueChanged = \"" + this.clientSelChangedFuncName + "\";" + Environment.NewLine;

            // The cancel hook is emitted only in multi-select mode, the only mode that renders a
            // cancel button.
            if (this.MultiSelect && !String.IsNullOrEmpty(this.cancelButtonFuncName))
                scr += Environment.NewLine + this.JsVarName + ".cancelButtonHook = \"" + this.cancelButtonFuncName + "\";" + Environment.NewLine;

            this.owner.AddContentObject("", null, scr);
        }

        /// <summary>
        /// Sends the current Items as JSON in a content object keyed by the same script ID that
        /// CreateContent used, then queues a call to the client object's UpdateContent. Items must
        /// already hold the new state.
        /// </summary>
        public void AddUpdateScript()
        {
            string metaId = GetScriptControlId(this.ID);
            var cObj = new ContentObject(metaId);
            cObj.Json = this.Items.GetJSON();
            this.owner.ContentObjects.Add(cObj);
            string scr = Environment.NewLine + this.JsVarName + ".UpdateContent();" + Environment.NewLine;
            this.owner.AddContentObject("", null, scr);
        }

        /// <summary>
        /// true produces Enable('True'), since bool.ToString gives "True", and false produces
        /// Enable('').
        /// </summary>
        public void AddEnableScript(bool bEnable)
        {
            string metaId = GetScriptControlId(this.ID);
            string scr = "";
            if (bEnable)
                scr = Environment.NewLine + this.JsVarName + ".Enable('" + bEnable.ToString() + "');" + Environment.NewLine;
            else
                scr = Environment.NewLine + this.JsVarName + ".Enable('');" + Environment.NewLine;
            this.owner.AddContentObject("", null, scr);
        }

        public override void SetName(string aStr)
        {
            // The name goes on the text cell, which exists only after CreateContent; earlier calls
            // are ignored.
            if (this.txtCell != null)
                this.txtCell.SetName(aStr);
        }

        /// <summary>
        /// Returns the selected items in their Items order; an empty list gives an empty result.
        /// </summary>
        private ValuePairArray GetSelItems()
        {
            var selItems = new ValuePairArray();
            for (var i = 0; i < this.Items.Count; i++)
            {
                var vp = this.Items[i];
                if (vp.Selected)
                {
                    selItems.Add(vp);
                }
            }

            return selItems;
        }

        private string GetLabelText(ValuePairArray selItems)
        {
            var labelText = "";
            for (var i = 0; i < selItems.Count; i++)
            {
                var vp = selItems[i];
                if (vp.Selected)
                {
                    if (labelText != "")
                        labelText += ",";
                    if (vp.ShortCaption != "")
                        labelText += vp.ShortCaption;
                    else
                        labelText += vp.Item;
                }
            }

            return labelText;
        }

        /// <summary>
        /// Sets the ID and appends items from the control's data set, without clearing Items first.
        /// Each item's value is its row index as a string, e.g. "0", "1". A null or empty data set
        /// adds no items, but the multi-select and submit settings below are still applied.
        /// </summary>
        public void SetFromAlfaControl(AlfaControl aControl)
        {
            this.ID = aControl.Id;
            if (!AlfaDataSet.IsNullOrEmpty(aControl.DataSet))
            {
                if (aControl.SubType == "Icon" || aControl.SubType == "IconLarge" || aControl.SubType == "IconFree")
                {
                    this.WithPictures = true;
                    AlfaIconType iconType = AlfaIconType.Small;
                    // The icon subtype picks the gallery icon size; "Icon" maps to Small, which is
                    // also the default.
                    switch (aControl.SubType)
                    {
                        case "Icon":
                            iconType = AlfaIconType.Small;
                            break;
                        case "IconLarge":
                            iconType = AlfaIconType.Large;
                            break;
                        case "IconFree":
                            iconType = AlfaIconType.Free;
                            break;
                    }
                    for (int i = 0; i < aControl.DataSet.Count; i++)
                    {
                        AlfaDataSetRow row = aControl.DataSet[i];
                        string iconId = row[0].ToString();
                        string name = iconId;
                        // The caption is the translated datum when present, otherwise the raw icon
                        // ID.
                        if (row[0].TranslatedDatum != null)
                        {
                            name = row[0].TranslatedDatum.ToString();
                        }
                        ValuePair vp = this.Items.AddItem(name, i.ToString(CultureInfo.InvariantCulture));
                        // A row with an empty icon ID gets the nil.gif placeholder and is flagged
                        // EmptyPicture.
                        if (iconId == "")
                        {
                            vp.Picture = AlfaRunTimeEnv.GetSystemIconFullPath("nil.gif");
                            vp.EmptyPicture = true;
                        }
                        else
                            vp.Picture = AlfaRunTimeEnv.GetGalleryIconFullPath(iconId, iconType);

                        if (row.IsSelected)
                        {
                            vp.Selected = true;
                        }
                    }
                }
                else
                {
                    // fill items from the dataset
                    for (int index = 0; index < aControl.DataSet.Count; index++)
                    {
                        // Non-icon rows take their caption from the data set's reference image of
                        // the row.
                        var refImg = aControl.DataSet.GetRefImage(index, " ", true, null);
                        var valPair = new ValuePair(refImg.Image, index.ToString());
                        this.Items.Add(valPair);
                        if (aControl.DataSet[index].IsSelected)
                            valPair.Selected = true;
                    }
		        }
	        }
	
	        // Only the "CheckedComboBox" control type becomes multi-select, which also turns off
	        // search.
	        this.MultiSelect = (aControl.Type.Equals("CheckedComboBox"));

            // The submit attribute is written only when the control definition asks for submit.
            if (aControl.ControlDef.Submit)
                this.Attributes["submit"] = "true";
        }
    }
}

/*
 * Builds the hidden 400×600 pool-properties dialog. It has title text, a title-position combo,
 * title color and height, grid pen width, lane title height, a lane-font field with a Change...
 * button, and a checked lane list with Add..., Remove and Edit... buttons. CreateViewControls lays
 * these out in two columns at left 10 and 160. The lane buttons sit in a third column at 270.
 * AddEmbededScripts ties the form to a DD_PoolForm client object through the shared variable name
 * and ID. Unlike DD_PoolLanePropertiesForm, the constructor sets no z-index.
 */
using AlfaCore;
using QuanoLix;
using PrideRen.Html;
using System.Drawing;

namespace TelbeVo
{
    public class DD_PoolPropertiesForm : DD_DialogForm
    {
        public DD_PoolPropertiesForm(IContentProvider anOwner) : base(anOwner)
        {
            caption = Tr.Translate("Pool Properties");

            this.ID = "dd_pp_form";
            varName = "_dd_pp_form";
            Style["display"] = "none";
        }

        protected override void SetFrameSize(GenericControl aFrame)
        {
            aFrame.Style["width"] = "400px";
            aFrame.Style["height"] = "600px";
        }

        protected override void CreateViewControls(GenericControl aParent)
        {
            int left = 0;
            int top = 0;


            left = 10;
            // Rows below the text box are spaced 40 pixels apart, at tops 145, 185, 225 and 265. A
            // control at left 160 shares its row with the one at left 10.
            top = 30;
            Edit edit = new Edit(owner);
            edit.ID = "dlg_pp_text";
            edit.JsVarName = "_dlg_pp_text";
            SetControlPosition(edit, left, top);
            edit.Attributes["tabindex"] = "0";
            edit.Style["display"] = "inline-block";
            edit.Style["width"] = "360px";
            edit.Style["height"] = "85px";
            edit.Text = "";
            edit.MultiLine = true;
            edit.CreateContent(true);
            aParent.Controls.Add(edit);
            CreateCaptionControl(aParent, left, top, Tr.Translate("Title Text"));

            left = 10;
            top = 145;
            // The order of the Add calls fixes the item positions: Top 0, Left 1, Right 2, Bottom
            // 3. The 0 passed to SetComboboxItems is Top's position in this list.
            Combobox combo = new Combobox(owner);
            AlfaStrArray items = new AlfaStrArray();
            items.Add(Tr.Translate("Top"));
            items.Add(Tr.Translate("Left"));
            items.Add(Tr.Translate("Right"));
            items.Add(Tr.Translate("Bottom"));
            // The items are assigned before the ID, JsVarName and position are set. That is
            // possible because all of them come before CreateContent(true).
            SetComboboxItems(combo, items, 0);
            combo.ID = "dlg_pp_position";
            combo.JsVarName = "_dlg_pp_position";
            SetControlPosition(combo, left, top);
            combo.Attributes["tabindex"] = "0";
            combo.Style["display"] = "inline-block";
            combo.Style["width"] = "250px";
            combo.CreateContent(true);
            aParent.Controls.Add(combo);
            CreateCaptionControl(aParent, left, top, Tr.Translate("Title Position"));

            left = 10;
            top = 185;
            ColorPicker colorpicker = new ColorPicker(owner);
            SetControlPosition(colorpicker, left, top);
            colorpicker.ID = "dlg_pp_tcolor";
            colorpicker.JsVarName = "_dlg_pp_tcolor";
            colorpicker.Attributes["tabindex"] = "0";
            colorpicker.Style["width"] = "140px";
            colorpicker.Style["display"] = "inline-block";
            // The title color starts white. The picker's width is set before display here, the
            // reverse of the lane dialog, and both are set before CreateContent.
            colorpicker.Color = Color.White;
            colorpicker.CreateContent(true);
            aParent.Controls.Add(colorpicker);
            CreateCaptionControl(aParent, left, top, Tr.Translate("Title Color"));

            left = 160;
            top = 185;
            edit = new Edit(owner);
            edit.ID = "dlg_pp_theight";
            edit.JsVarName = "_dlg_pp_theight";
            SetControlPosition(edit, left, top);
            edit.Attributes["tabindex"] = "0";
            edit.Style["display"] = "inline-block";
            edit.Style["width"] = "100px";
            // Title height, grid pen width and lane title height all start with empty text, unlike
            // the lane dialog's width, which defaults to "8".
            edit.Text = "";
            edit.CreateContent(true);
            aParent.Controls.Add(edit);
            CreateCaptionControl(aParent, left, top, Tr.Translate("Title Height"));


            left = 10;
            top = 225;
            edit = new Edit(owner);
            edit.ID = "dlg_pp_gpwidth";
            edit.JsVarName = "_dlg_pp_gpwidth";
            SetControlPosition(edit, left, top);
            edit.Attributes["tabindex"] = "0";
            edit.Style["display"] = "inline-block";
            edit.Style["width"] = "100px";
            edit.Text = "";
            edit.CreateContent(true);
            aParent.Controls.Add(edit);
            CreateCaptionControl(aParent, left, top, Tr.Translate("Grid Pen Width"));

            left = 160;
            top = 225;
            edit = new Edit(owner);
            edit.ID = "dlg_pp_lheight";
            edit.JsVarName = "_dlg_pp_lheight";
            SetControlPosition(edit, left, top);
            edit.Attributes["tabindex"] = "0";
            edit.Style["display"] = "inline-block";
            edit.Style["width"] = "100px";
            edit.Text = "";
            edit.CreateContent(true);
            aParent.Controls.Add(edit);
            CreateCaptionControl(aParent, left, top, Tr.Translate("Lane Title Height"));


            left = 10;
            top = 265;
            edit = new Edit(owner);
            edit.ID = "dlg_pp_ltattr";
            edit.JsVarName = "_dlg_pp_ltattr";
            SetControlPosition(edit, left, top);
            edit.Attributes["tabindex"] = "0";
            // The disabled attribute stops the user typing a font name directly. The Change...
            // button placed beside it is the visible control for this setting.
            edit.Attributes["disabled"] = "disabled";
            edit.Style["display"] = "inline-block";
            edit.Style["width"] = "140px";
            edit.Text = "";
            edit.CreateContent(true);
            aParent.Controls.Add(edit);
            CreateCaptionControl(aParent, left, top, Tr.Translate("Lane Font"));

            left = 155;
            // The button's top of 256 is 9 pixels above the font field's row at 265. The lane
            // buttons use the same 9-pixel offset from the list at 325.
            top = 256;
            // CreateButton receives aParent, so this code does not call Controls.Add for buttons.
            // The font button gets no JsVarName, while the add, rem and edit buttons each get one.
            WebButton button = CreateButton(aParent, "font", Tr.Translate("Change") + "...");
            SetControlPosition(button, left, top);
            button.Style["width"] = "100px";
            button.CreateContent(true);

            left = 10;
            top = 325;
            CheckedListBox chkLbox = new CheckedListBox(owner);
            chkLbox.ID = "dlg_pp_lane";
            chkLbox.JsVarName = "_dlg_pp_lane";
            SetControlPosition(chkLbox, left, top);
            chkLbox.Attributes["tabindex"] = "0";
            chkLbox.Style["display"] = "inline-block";
            chkLbox.Style["width"] = "250px";
            chkLbox.Style["height"] = "180px";
            // Before CreateContent, the lane list holds a single entry whose text and value are
            // both empty strings.
            ValuePair value = new ValuePair("", "");
            chkLbox.Items.Add(value);
            chkLbox.CreateContent(true);
            aParent.Controls.Add(chkLbox);
            CreateCaptionControl(aParent, left, top, Tr.Translate("Lanes"));

            left = 270;
            top = 316;
            // The Add..., Remove and Edit... buttons sit 30 pixels apart, at tops 316, 346 and
            // 376, all 90 pixels wide at left 270.
            button = CreateButton(aParent, "add", Tr.Translate("Add") + "...");
            SetControlPosition(button, left, top);
            button.JsVarName = "_dlg_pp_add_btn";
            button.Style["width"] = "90px";
            button.CreateContent(true);

            left = 270;
            top = 346;
            button = CreateButton(aParent, "rem", Tr.Translate("Remove"));
            SetControlPosition(button, left, top);
            button.JsVarName = "_dlg_pp_rem_btn";
            button.Style["width"] = "90px";
            button.CreateContent(true);

            left = 270;
            top = 376;
            button = CreateButton(aParent, "edit", Tr.Translate("Edit") + "...");
            SetControlPosition(button, left, top);
            button.JsVarName = "_dlg_pp_edit_btn";
            button.Style["width"] = "90px";
            button.CreateContent(true);
        }

        protected override void AddEmbededScripts()
        {
            // The client object is a DD_PoolForm. Its script line has the same shape as the lane
            // dialog's, differing only in the constructor name.
            string script = string.Format("{0} = new DD_PoolForm(\"{0}\", \"{1}\");", varName, ID) + System.Environment.NewLine;
            owner.AddContentObject("", null, script);
        }
    }
}

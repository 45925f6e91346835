/*
 * Builds the hidden pool-lane dialog with three inputs: a multiline text box, a width box that
 * starts at "8" and a color picker that starts white. The constructor sets the caption, the
 * element ID and the script variable name. SetFrameSize fixes the frame at 270×290 pixels, and
 * CreateViewControls places the three inputs with their translated captions. AddEmbededScripts
 * then emits one script line that creates a DD_PoolLaneForm client object, using the same variable
 * name and ID as the constructor.
 */
using AlfaCore;
using QuanoLix;
using PrideRen.Html;
using System.Drawing;

namespace TelbeVo
{
    public class DD_PoolLanePropertiesForm : DD_DialogForm
    {
        public DD_PoolLanePropertiesForm(IContentProvider anOwner) : base(anOwner)
        {
            caption = Tr.Translate("Pool Lane");

            this.ID = "dd_plp_form";
            varName = "_dd_plp_form";
            // The form starts hidden. Its z-index of 15000 stacks it above any element with a
            // lower z-index, and DD_PoolPropertiesForm sets none in its constructor.
            Style["display"] = "none";
            Style["z-index"] = "15000";
        }

        protected override void SetFrameSize(GenericControl aFrame)
        {
            aFrame.Style["width"] = "270px";
            aFrame.Style["height"] = "290px";
        }

        protected override void CreateViewControls(GenericControl aParent)
        {
            int left = 0;
            int top = 0;

            left = 10;
            top = 30;
            // Each control is fully configured, then CreateContent(true) is called, and only then
            // is the control added to aParent. Every control in these forms follows that order.
            Edit edit = new Edit(owner);
            edit.ID = "dlg_plp_text";
            edit.JsVarName = "_dlg_plp_text";
            SetControlPosition(edit, left, top);
            edit.Attributes["tabindex"] = "0";
            edit.Style["display"] = "inline-block";
            edit.Style["width"] = "220px";
            edit.Style["height"] = "75px";
            edit.Text = "";
            edit.MultiLine = true;
            edit.CreateContent(true);
            aParent.Controls.Add(edit);
            // The caption is given the same left/top as its control, so the two stay paired if the
            // control is moved.
            CreateCaptionControl(aParent, left, top, Tr.Translate("Text"));

            left = 10;
            top = 135;
            edit = new Edit(owner);
            edit.ID = "dlg_plp_width";
            edit.JsVarName = "_dlg_plp_width";
            SetControlPosition(edit, left, top);
            edit.Attributes["tabindex"] = "0";
            edit.Style["display"] = "inline-block";
            edit.Style["width"] = "100px";
            // The width is passed as the text "8", not as a number, and is the only prefilled
            // value in this dialog.
            edit.Text = "8";
            edit.CreateContent(true);
            aParent.Controls.Add(edit);
            CreateCaptionControl(aParent, left, top, Tr.Translate("Width"));

            left = 10;
            top = 175;
            ColorPicker colorpicker = new ColorPicker(owner);
            SetControlPosition(colorpicker, left, top);
            colorpicker.ID = "dlg_plp_color";
            colorpicker.JsVarName = "_dlg_plp_color";
            colorpicker.Attributes["tabindex"] = "0";
            colorpicker.Style["display"] = "inline-block";
            colorpicker.Style["width"] = "100px";
            colorpicker.Color = Color.White;
            colorpicker.CreateContent(true);
            aParent.Controls.Add(colorpicker);
            CreateCaptionControl(aParent, left, top, Tr.Translate("Color"));
        }

        protected override void AddEmbededScripts()
        {
            // Example: varName "_dd_plp_form" and ID "dd_plp_form" give _dd_plp_form = new
            // DD_PoolLaneForm("_dd_plp_form", "dd_plp_form"); followed by a newline.
            string script = string.Format("{0} = new DD_PoolLaneForm(\"{0}\", \"{1}\");", varName, ID) + System.Environment.NewLine;
            owner.AddContentObject("", null, script);
        }
    }
}

/*
 * Builds a hidden font properties dialog whose controls start from fixed values. These are the
 * application font name, size 8, bold and italic off, left and top alignment, left-to-right
 * orientation, word wrap on and black color. No value comes from a diagram or element, since the
 * constructor takes only the owner. Rendering follows the inherited CreateContent order of frame
 * size, body controls and buttons. When requested, it then adds a script line creating the client
 * object tied to this dialog.
 */
using System;
using System.Drawing;
using AlfaCore;
using QuanoLix;
using PrideRen.Html;

namespace TelbeVo
{
	/// <summary>
	/// Font properties dialog.
	/// </summary>
	public class DD_FontPropertiesForm : DD_DialogForm
    {
        /// <summary>
        /// Display none keeps the dialog hidden when rendered, and z-index 15000 stacks it above
        /// positioned content with lower values.
        /// </summary>
        public DD_FontPropertiesForm(IContentProvider anOwner) : base(anOwner)
		{
			caption = AlfaCore.Tr.Translate("Font Properties");
			ID = "dd_fp_form";
			varName="_dd_fp_form";
			Style["display"] = "none";
			Style["z-index"] = "15000";
		}
        #region HTML_Generic
		protected override void SetFrameSize(GenericControl aFrame)
		{
			aFrame.Style["width"] = "250px";
			aFrame.Style["height"] = "400px";
		}
		protected override void CreateViewControls(GenericControl aParent)
		{
			//definitions
			int ctrlLeft=0, ctrlTop=0;
			// The control variables are reused by every block of their kind; each block creates a
			// new instance before setting it up.
			Combobox ctrlCB=null;
			WebCheckBox ctrlChk=null;
			Edit tb=null;
			AlfaStrArray items=null;
			
			//TB: Name
			ctrlLeft = 10;
			// Top 25 leaves room for the Font label, which CreateCaptionControl places at top 7.
			ctrlTop = 25;
			tb = new Edit(owner);
			tb.ID = "dlg_fp_name";
			tb.JsVarName = "dlg_fp_name";
			SetControlPosition(tb, ctrlLeft, ctrlTop);
			tb.Style["display"] = "inline-block";
		    tb.Style["width"] = "200px";
			tb.Text = owner.GuiScheme.AppFont.Name;
			// The name box shows the application font but is disabled and read-only, and unlike
			// the other controls it has no tabindex.
			tb.Disabled=true;
			tb.ReadOnly=true;
			tb.CreateContent(true);
			aParent.Controls.Add(tb);
			// caption
			CreateCaptionControl(aParent, ctrlLeft, ctrlTop, AlfaCore.Tr.Translate("Font"));
			//TB: Size
			ctrlLeft = 10;
			ctrlTop = 70;
			tb = new Edit(owner);
			tb.ID = "dlg_fp_height";
			tb.JsVarName = "_dlg_fp_height";
			SetControlPosition(tb, ctrlLeft, ctrlTop);
			tb.Attributes["tabindex"]="0";
			tb.Style["display"] = "inline-block";
		    tb.Style["width"] = "50px";
		    // The size always starts as the text "8", not from any font value.
		    tb.Text = "8";
			tb.CreateContent(true);
			aParent.Controls.Add(tb);
			CreateCaptionControl(aParent, ctrlLeft, ctrlTop, AlfaCore.Tr.Translate("Size"));
			//CB: Bold
			ctrlLeft = 10;
			ctrlTop = 100;
			ctrlChk = new WebCheckBox(owner);
			ctrlChk.ID = "dlg_fp_bold";
			ctrlChk.JsVarName = "_dlg_fp_bold";
			SetControlPosition(ctrlChk, ctrlLeft, ctrlTop);
			ctrlChk.Caption = AlfaCore.Tr.Translate("Bold");
			ctrlChk.Attributes["tabindex"]="0";
			ctrlChk.Checked =  false;
			ctrlChk.Style["display"] = "inline-block";
		    ctrlChk.Style["width"] = "75px";
			ctrlChk.CreateContent(true);
			aParent.Controls.Add(ctrlChk);
			//CB: Italic
			ctrlLeft = 90;
			ctrlTop = 100;
			ctrlChk = new WebCheckBox(owner);
			ctrlChk.ID = "dlg_fp_italic";
			ctrlChk.JsVarName = "_dlg_fp_italic";
			SetControlPosition(ctrlChk, ctrlLeft, ctrlTop);
			ctrlChk.Caption = AlfaCore.Tr.Translate("Italic");
			ctrlChk.Attributes["tabindex"]="0";
			ctrlChk.Checked =  false;
			ctrlChk.Style["display"] = "inline-block";
		    ctrlChk.Style["width"] = "90px";
			ctrlChk.CreateContent(true);
			aParent.Controls.Add(ctrlChk);
			//CBO: Horizontal Alignment
			ctrlLeft = 10;
			ctrlTop = 140;
			ctrlCB = new Combobox(owner);
			ctrlCB.ID = "dlg_fp_horz";
			ctrlCB.JsVarName = "_dlg_fp_horz";
			// The items get values in order, Left 0, Center 1, Right 2, and index 0 is selected.
			items = new AlfaStrArray();
			items.Add(AlfaCore.Tr.Translate("Left"));
			items.Add(AlfaCore.Tr.Translate("Center"));
			items.Add(AlfaCore.Tr.Translate("Right"));
			SetComboboxItems(ctrlCB, items, 0);
			SetControlPosition(ctrlCB, ctrlLeft, ctrlTop);
			ctrlCB.Attributes["tabindex"]="0";
			ctrlCB.Style["display"] = "inline-block";
		    ctrlCB.Style["width"] = "200px";
			ctrlCB.CreateContent(true);
			aParent.Controls.Add(ctrlCB);
			//caption
			CreateCaptionControl(aParent, ctrlLeft, ctrlTop, AlfaCore.Tr.Translate("Horizontal Alignment"));
			//CBO: Vertical Alignment
			ctrlLeft = 10;
			ctrlTop = 185;
			ctrlCB = new Combobox(owner);
			ctrlCB.ID = "dlg_fp_vert";
			ctrlCB.JsVarName = "_dlg_fp_vert";
			// Top, Center and Bottom get values 0, 1 and 2.
			items = new AlfaStrArray();
			items.Add(AlfaCore.Tr.Translate("Top"));
			items.Add(AlfaCore.Tr.Translate("Center"));
			items.Add(AlfaCore.Tr.Translate("Bottom"));
			SetComboboxItems(ctrlCB, items, 0);
			SetControlPosition(ctrlCB, ctrlLeft, ctrlTop);
			ctrlCB.Attributes["tabindex"]="0";
			ctrlCB.Style["display"] = "inline-block";
		    ctrlCB.Style["width"] = "200px";
			ctrlCB.CreateContent(true);
			aParent.Controls.Add(ctrlCB);
			//caption
			CreateCaptionControl(aParent, ctrlLeft, ctrlTop, AlfaCore.Tr.Translate("Vertical Alignment"));
			//CBO: Text Orientation
			ctrlLeft = 10;
			ctrlTop = 230;
			ctrlCB = new Combobox(owner);
			ctrlCB.ID = "dlg_fp_orient";
			ctrlCB.JsVarName = "_dlg_fp_orient";
			// The four orientation items get values 0 to 3, with Left To Right selected.
			items = new AlfaStrArray();
			items.Add(AlfaCore.Tr.Translate("Left To Right"));
			items.Add(AlfaCore.Tr.Translate("Top To Bottom"));
			items.Add(AlfaCore.Tr.Translate("Right To Left"));
			items.Add(AlfaCore.Tr.Translate("Bottom To Top"));
			SetComboboxItems(ctrlCB, items, 0);
			SetControlPosition(ctrlCB, ctrlLeft, ctrlTop);
			ctrlCB.Attributes["tabindex"]="0";
			ctrlCB.Style["display"] = "inline-block";
		    ctrlCB.Style["width"] = "200px";
			ctrlCB.CreateContent(true);
			aParent.Controls.Add(ctrlCB);
			//caption
			CreateCaptionControl(aParent, ctrlLeft, ctrlTop, AlfaCore.Tr.Translate("Text Orientation"));
			//Word wrap
			ctrlLeft = 10;
			// Word wrap sits only 30 pixels below the orientation combobox because it has no
			// caption label above it.
			ctrlTop = 260;
			ctrlChk = new WebCheckBox(owner);
			ctrlChk.ID = "dlg_fp_wwrap";
			ctrlChk.JsVarName = "_dlg_fp_wwrap";
			SetControlPosition(ctrlChk, ctrlLeft, ctrlTop);
			ctrlChk.Caption = AlfaCore.Tr.Translate("Word Wrap");
			ctrlChk.Attributes["tabindex"]="0";
			ctrlChk.Checked =  true;
			ctrlChk.Style["display"] = "inline-block";
		    ctrlChk.Style["width"] = "150px";
			ctrlChk.CreateContent(true);
			aParent.Controls.Add(ctrlChk);
			//Color
			ctrlLeft = 10;
			// Top 297 puts the Color label at 279, below the word wrap row.
			ctrlTop = 297;
			ColorPicker colorEdit = new ColorPicker(owner);
			SetControlPosition(colorEdit, ctrlLeft, ctrlTop);
			colorEdit.ID = "dlg_fp_color";
			colorEdit.JsVarName = "_dlg_fp_color";
			colorEdit.Attributes["tabindex"]="0";
			colorEdit.Style["display"] = "inline-block";
		    colorEdit.Style["width"] = "200px";
			colorEdit.Color = Color.Black;
			colorEdit.CreateContent(true);
			aParent.Controls.Add(colorEdit);
			//caption
			CreateCaptionControl(aParent, ctrlLeft, ctrlTop, AlfaCore.Tr.Translate("Color"));
		}
	//methods
		protected override void AddEmbededScripts()
		{
			// Same pattern as the other forms, producing _dd_fp_form = new
			// DD_FontForm("_dd_fp_form", "dd_fp_form"); with this constructor's values.
			string scriptTag = "";
			scriptTag = string.Format("{0} = new DD_FontForm(\"{0}\", \"{1}\");",
				                          varName, ID) + Environment.NewLine;
			owner.AddContentObject("", null, scriptTag);
		}
        #endregion HTML_Generic
	}
}

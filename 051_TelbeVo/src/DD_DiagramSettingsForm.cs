/*
 * Builds the body of a diagram settings dialog. Each checkbox and numeric edit gets an absolute
 * position and starts from the current diagram's attributes. A page format section built by the
 * base format form follows them. The format options list is prepared first, so it is ready for
 * that page format section at the end of CreateViewControls. The inherited CreateContent calls
 * SetFrameSize, then CreateViewControls and, when asked, AddEmbededScripts, so the caption, ID and
 * varName set in the constructor must already be in place by then.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Web;
using AlfaCore;
using ZendeLin;
using QuanoLix;
using PrideRen.Html;

namespace TelbeVo
{
	/// <summary>
	/// Settings dialog of a diagram.
	/// </summary>
	public class DD_DiagramSettingsForm : DD_FormatSettingsForm
    {
		/// <summary>
		/// Caption, ID and varName are set here because the header and the script line are built
		/// from them during CreateContent, so they have to be assigned before that call.
		/// </summary>
		public DD_DiagramSettingsForm(IContentProvider anOwner, AlfaDiagram aDiagram) : base(anOwner, aDiagram)
		{
			caption = AlfaCore.Tr.Translate("Diagram Settings");
			ID = "dd_diagramsetform";
			varName="_dd_diagramsetform";
		}
        #region HTML_Generic
		/// <summary>
		/// Replaces the 400 by 300 base frame to fit the taller layout, whose last fixed row starts
		/// at top 275 before the page format section.
		/// </summary>
		protected override void SetFrameSize(GenericControl aFrame)
		{
			aFrame.Style["width"] = "350px";
			aFrame.Style["height"] = "510px";
		}
		protected override void CreateViewControls(GenericControl aParent)
		{
			//prepare format options array
			AlfaDiagramFormatArray formatOptions = CreateFormatListScript(aParent);
			// ctrlLeft and ctrlTop are reused by every block, and each block resets both. The
			// first rows use two columns at left 10 and 150 (tops 10 and 45); the rows below use a
			// single column.
			int ctrlLeft=0, ctrlTop=0;
			WebCheckBox ctrlCB=null;
			//Center
			ctrlLeft = 10;
			ctrlTop = 10;
			ctrlCB = new WebCheckBox(owner);
			ctrlCB.ID = "dlg_ds_center";
			ctrlCB.JsVarName = "_dlg_ds_center";
			SetControlPosition(ctrlCB, ctrlLeft, ctrlTop);
			ctrlCB.Caption = AlfaCore.Tr.Translate("Center Connection");
			ctrlCB.Attributes["tabindex"]="0";
			// Every checkbox here starts from the matching diagram attribute, so the dialog opens
			// showing the diagram's current settings.
			ctrlCB.Checked =  diagram.Attributes.CenterConnection;
			ctrlCB.Style["display"] = "inline-block";
		    ctrlCB.Style["width"] = "135px";
			ctrlCB.CreateContent(true);
			aParent.Controls.Add(ctrlCB);
			//CB: Straight
			ctrlLeft = 150;
			ctrlTop = 10;
			ctrlCB = new WebCheckBox(owner);
			ctrlCB.ID = "dlg_ds_strait";
			ctrlCB.JsVarName = "_dlg_ds_strait";
			SetControlPosition(ctrlCB, ctrlLeft, ctrlTop);
			ctrlCB.Caption = AlfaCore.Tr.Translate("Elbowed Connection");
			ctrlCB.Attributes["tabindex"]="0";
			ctrlCB.Checked =  diagram.Attributes.StraitConnection;
			ctrlCB.Style["display"] = "inline-block";
		    ctrlCB.Style["width"] = "170px";
			ctrlCB.CreateContent(true);
			aParent.Controls.Add(ctrlCB);
			//CB: Draw grid
			ctrlLeft = 10;
			ctrlTop = 45;
			ctrlCB = new WebCheckBox(owner);
			ctrlCB.ID = "dlg_ds_drawgrid";
			ctrlCB.JsVarName = "_dlg_ds_drawgrid";
			SetControlPosition(ctrlCB, ctrlLeft, ctrlTop);
			ctrlCB.Caption = AlfaCore.Tr.Translate("Draw Grid");
			ctrlCB.Attributes["tabindex"]="0";
			ctrlCB.Checked =  diagram.Attributes.DrawGrid;
			ctrlCB.Style["display"] = "inline-block";
		    ctrlCB.Style["width"] = "135px";
			ctrlCB.CreateContent(true);
			aParent.Controls.Add(ctrlCB);
			//CB: Grid mode
			ctrlLeft = 150;
			ctrlTop = 45;
			ctrlCB = new WebCheckBox(owner);
			ctrlCB.ID = "dlg_ds_gridmode";
			ctrlCB.JsVarName = "_dlg_ds_gridmode";
			SetControlPosition(ctrlCB, ctrlLeft, ctrlTop);
			ctrlCB.Caption = AlfaCore.Tr.Translate("Grid Mode");
			ctrlCB.Attributes["tabindex"]="0";
			ctrlCB.Checked =  diagram.Attributes.GridMode;
			ctrlCB.Style["display"] = "inline-block";
		    ctrlCB.Style["width"] = "150px";
			ctrlCB.CreateContent(true);
			aParent.Controls.Add(ctrlCB);
			//TB: Grid size
			ctrlLeft = 10;
			// Edits sit lower than the 35-pixel checkbox step would give, because
			// CreateCaptionControl puts their label 18 pixels above them, at top 72 for this one.
			ctrlTop = 90;
			Edit sizeEdit = new Edit(owner);
			sizeEdit.ID = "dlg_ds_horgrid";
			sizeEdit.JsVarName = "_dlg_ds_horgrid";
			SetControlPosition(sizeEdit, ctrlLeft, ctrlTop);
			sizeEdit.Attributes["tabindex"]="0";
			sizeEdit.Style["display"] = "inline-block";
		    sizeEdit.Style["width"] = "50px";
		    // XmlConvert.ToString formats the value without regard to the current culture, so the
		    // edit text has the same form, for example a dot as decimal separator, on every server
		    // locale.
		    sizeEdit.Text = XmlConvert.ToString(diagram.Attributes.GridX);
			sizeEdit.CreateContent(true);
			aParent.Controls.Add(sizeEdit);
			// The label uses the same left and top as the edit; CreateCaptionControl does the
			// 18-pixel upward shift.
			CreateCaptionControl(aParent, ctrlLeft, ctrlTop, AlfaCore.Tr.Translate("Grid Size"));
			//Warn about semantic layout change
			ctrlLeft = 10;
			ctrlTop = 125;
			ctrlCB = new WebCheckBox(owner);
			ctrlCB.ID = "dlg_ds_warnchange";
			ctrlCB.JsVarName = "_dlg_ds_warnchange";
			SetControlPosition(ctrlCB, ctrlLeft, ctrlTop);
			ctrlCB.Caption = AlfaCore.Tr.Translate("Warn for Semantic Layout Changes");
			ctrlCB.Attributes["tabindex"]="0";
			ctrlCB.Checked =  diagram.Attributes.WarnOnSemanticLayoutChanges;
			ctrlCB.Style["display"] = "inline-block";
		    ctrlCB.Style["width"] = "250px";
			ctrlCB.CreateContent(true);
			aParent.Controls.Add(ctrlCB);
			//Rescan on load
			ctrlLeft = 10;
			ctrlTop = 160;
			ctrlCB = new WebCheckBox(owner);
			ctrlCB.ID = "dlg_ds_rescan";
			ctrlCB.JsVarName = "_dlg_ds_rescan";
			SetControlPosition(ctrlCB, ctrlLeft, ctrlTop);
			ctrlCB.Caption = AlfaCore.Tr.Translate("Automatically Rescan on Load");
			ctrlCB.Attributes["tabindex"]="0";
			ctrlCB.Checked =  diagram.Attributes.RescanOnLoad;
			ctrlCB.Style["display"] = "inline-block";
		    ctrlCB.Style["width"] = "250px";
			ctrlCB.CreateContent(true);
			aParent.Controls.Add(ctrlCB);
			//Save work in progress
			ctrlLeft = 10;
			ctrlTop = 195;
			ctrlCB = new WebCheckBox(owner);
			ctrlCB.ID = "dlg_ds_save";
			ctrlCB.JsVarName = "_dlg_ds_save";
			SetControlPosition(ctrlCB, ctrlLeft, ctrlTop);
			ctrlCB.Caption = AlfaCore.Tr.Translate("Save Work in Progress");
			ctrlCB.Attributes["tabindex"]="0";
			ctrlCB.Checked =  diagram.Attributes.SaveWorkInProgress;
			ctrlCB.Style["display"] = "inline-block";
		    ctrlCB.Style["width"] = "250px";
			ctrlCB.CreateContent(true);
			aParent.Controls.Add(ctrlCB);
			//TB: Autosave period size
			ctrlLeft = 10;
			ctrlTop = 240;
			sizeEdit = new Edit(owner);
			sizeEdit.ID = "dlg_ds_autosave";
			sizeEdit.JsVarName = "_dlg_ds_autosave";
			SetControlPosition(sizeEdit, ctrlLeft, ctrlTop);
			sizeEdit.Attributes["tabindex"]="0";
			sizeEdit.Style["display"] = "inline-block";
		    sizeEdit.Style["width"] = "50px";
			// The autosave period is formatted the same invariant way as the grid size.
			sizeEdit.Text = XmlConvert.ToString(diagram.Attributes.AutoSavePeriod);
			sizeEdit.CreateContent(true);
			aParent.Controls.Add(sizeEdit);
			CreateCaptionControl(aParent, ctrlLeft, ctrlTop, AlfaCore.Tr.Translate("Automatic Save Every <X> Minutes"));
			//Page format options
			ctrlLeft = 10;
			ctrlTop = 275;
			// The diagram's page format values are gathered into a PageFormatInfo, which the
			// format section receives together with the options list.
			DD_FormatSettingsForm.PageFormatInfo aViewData = new  DD_FormatSettingsForm.PageFormatInfo();
			aViewData.Landscape = diagram.Landscape;
			aViewData.Format = diagram.Format;
			aViewData.Width = diagram.Width;
			aViewData.Height = diagram.Height;
			aViewData.SizeUnit = diagram.FormatSizeUnit;
			// Landscape is derived from the size and replaces the value read from
			// diagram.Landscape above. A width of 297 with a height of 210 gives true; equal or
			// taller sizes give false.
			aViewData.Landscape = (aViewData.Width>aViewData.Height)? true:false;
			// use default format options and diagram format
			CreateFormatSectionControls(aParent, ctrlLeft, ctrlTop, formatOptions, aViewData);
		}
	//methods
		protected override void AddEmbededScripts()
		{
			// Emits one script line that assigns a new client object to the global named by
			// varName, passing varName and ID. With this constructor's values it reads
			// _dd_diagramsetform = new DD_FormatSettingsForm("_dd_diagramsetform",
			// "dd_diagramsetform");. Both values go in unescaped, so neither may contain a double
			// quote.
			string scriptTag = "";
			scriptTag = string.Format("{0} = new DD_FormatSettingsForm(\"{0}\", \"{1}\");",
				                          varName, ID) + Environment.NewLine;
			// Reached only when CreateContent was called with bInsertScript set to true.
			owner.AddContentObject("", null, scriptTag);
		}
        #endregion HTML_Generic
	}
}

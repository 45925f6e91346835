/*
 * Builds the page split settings dialog for a diagram: a switch for viewing the page split, four
 * margin boxes and the inherited format section. CreateViewControls first emits the format list
 * script and keeps the returned array. It then places its own controls, fills a PageFormatInfo
 * from the diagram, and hands both to CreateFormatSectionControls at top 125. The frame size and
 * client script class match the base form's.
 */
using System;
using System.Xml;
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
  public class DD_PageSplitSettingsForm : DD_FormatSettingsForm
  {
		public DD_PageSplitSettingsForm(IContentProvider anOwner, AlfaDiagram aDiagram)
      : base(anOwner, aDiagram)
    {
      caption = Tr.Translate("Page Split Settings");
      this.ID = "dd_pagesplitsetform";
      varName = "_dd_pagesplitsetform";
    }

    protected override void SetFrameSize(GenericControl aFrame)
    {
      aFrame.Style["width"] = "350px";
      aFrame.Style["height"] = "380px";
    }

    protected override void CreateViewControls(GenericControl aParent)
    {
      // Called first so the same array is both serialized for the client and used to build the
      // format combobox.
      AlfaDiagramFormatArray formats = CreateFormatListScript(aParent);

      int left = 0;
      int top = 0;
      left = 10;
      top = 10;
      WebCheckBox chkbox = new WebCheckBox(owner);
      chkbox.ID = "dlg_ds_view_split";
      chkbox.JsVarName = "_dlg_ds_view_split";
      SetControlPosition(chkbox, left, top);
      chkbox.Caption = Tr.Translate("View Page Split");
      chkbox.Attributes["tabindex"] = "0";
      chkbox.Checked = diagram.Attributes.ViewPrintLayout;
      chkbox.Style["display"] = "inline-block";
      chkbox.Style["width"] = "135px";
      chkbox.CreateContent();
      aParent.Controls.Add(chkbox);

      left = 10;
      top = 55;
      Edit edt = new Edit(owner);
      edt.ID = "dlg_ds_mtop";
      edt.JsVarName = "_dlg_ds_mtop";
      SetControlPosition(edt, left, top);
      edt.Attributes["tabindex"] = "0";
      edt.Style["display"] = "inline-block";
      edt.Style["width"] = "50px";
      // Margins are written with XmlConvert so the decimal separator does not depend on the server
      // culture.
      edt.Text = XmlConvert.ToString(diagram.Attributes.TopMargin);
      edt.CreateContent();
      aParent.Controls.Add(edt);
      CreateCaptionControl(aParent, left, top, Tr.Translate("Top Margin"));

      left = 160;
      top = 55;
      edt = new Edit(owner);
      edt.ID = "dlg_ds_mleft";
      edt.JsVarName = "_dlg_ds_mleft";
      SetControlPosition(edt, left, top);
      edt.Attributes["tabindex"] = "0";
      edt.Style["display"] = "inline-block";
      edt.Style["width"] = "50px";
      edt.Text = XmlConvert.ToString(diagram.Attributes.LeftMargin);
      edt.CreateContent();
      aParent.Controls.Add(edt);
      CreateCaptionControl(aParent, left, top, Tr.Translate("Left Margin"));

      left = 10;
      top = 95;
      edt = new Edit(owner);
      edt.ID = "dlg_ds_mright";
      edt.JsVarName = "_dlg_ds_mright";
      SetControlPosition(edt, left, top);
      edt.Attributes["tabindex"] = "0";
      edt.Style["display"] = "inline-block";
      edt.Style["width"] = "50px";
      edt.Text = XmlConvert.ToString(diagram.Attributes.RightMargin);
      edt.CreateContent();
      aParent.Controls.Add(edt);
      CreateCaptionControl(aParent, left, top, Tr.Translate("Right Margin"));

      left = 160;
      top = 95;
      edt = new Edit(owner);
      edt.ID = "dlg_ds_mbottom";
      edt.JsVarName = "_dlg_ds_mbottom";
      SetControlPosition(edt, left, top);
      edt.Attributes["tabindex"] = "0";
      edt.Style["display"] = "inline-block";
      edt.Style["width"] = "50px";
      edt.Text = XmlConvert.ToString(diagram.Attributes.BottomMargin);
      edt.CreateContent();
      aParent.Controls.Add(edt);
      CreateCaptionControl(aParent, left, top, Tr.Translate("Bottom Margin"));

      left = 10;
      top = 125;
      // The format section starts at top 125, below the two margin rows at 55 and 95.
      PageFormatInfo info = new PageFormatInfo();
      info.Landscape = diagram.Attributes.Landscape;
      info.Width = diagram.Attributes.PageWidth;
      info.Height = diagram.Attributes.PageHeight;
      info.SizeUnit = diagram.Attributes.PageSizeUnit;
      info.Format = diagram.Attributes.Format;
      // When Attributes.Format is empty, format, width, height and unit are all taken from the
      // diagram itself instead, so the four values always come from one source.
      if (info.Format == "")
      {
        info.Format = diagram.Format;
        info.Width = diagram.Width;
        info.Height = diagram.Height;
        info.SizeUnit = diagram.FormatSizeUnit;
      }
      // Orientation is derived from the chosen size, replacing Attributes.Landscape: width 297 and
      // height 210 give true, while 210 by 297 or a square page give false.
      info.Landscape = info.Width > info.Height;
      CreateFormatSectionControls(aParent, left, top, formats, info);
    }
    protected override void AddEmbededScripts()
    {
      string S = string.Format("{0} = new DD_FormatSettingsForm(\"{0}\", \"{1}\");", varName, this.ID) + Environment.NewLine;
      owner.AddContentObject("", null, S);
    }
  }
}

/*
 * Builds the server-side markup for a page-format dialog section. It emits a script element
 * holding the diagram format list as a JavaScript object literal, plus controls for orientation,
 * named format, width, height and size unit. Callers run CreateFormatListScript first, then pass
 * the array it returns and a PageFormatInfo into CreateFormatSectionControls, so combobox values
 * are positions in the array the script holds. AddEmbededScripts registers a client statement
 * binding the form's variable name to its element ID.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using QuanoLix;
using AlfaCore;
using PrideRen.Html;

namespace TelbeVo
{
  public class DD_FormatSettingsForm: DD_DialogForm
  {
    /// <summary>
    /// Carries the current page settings into CreateFormatSectionControls; Format is matched by
    /// name against the format list, and Landscape is true unless the caller sets it.
    /// </summary>
    protected class PageFormatInfo
    {
      public AlfaDiagramFormatSizeUnit SizeUnit;
      public string Format = "";
      public double Width = 0.0;
      public double Height = 0.0;
      public bool Landscape = true;
    }
    protected AlfaDiagram diagram = null;
		public DD_FormatSettingsForm(IContentProvider anOwner, AlfaDiagram aDiagram)
      : base(anOwner)
    {
      diagram = aDiagram;
    }

    protected override void SetFrameSize(GenericControl aFrame)
    {
      aFrame.Style["width"] = "350px";
      aFrame.Style["height"] = "380px";
    }
    /// <summary>
    /// Serializes AlfaDiagram.Formats, with AlfaDiagramFormat given as the type to handle, into a
    /// script element with the fixed ID dlg_ds_formatlist, and returns that same array so callers
    /// can index into it.
    /// </summary>
    protected AlfaDiagramFormatArray CreateFormatListScript(GenericControl aParent)
    {
      AlfaDiagramFormatArray formats = AlfaDiagram.Formats;
      List<Type> types = new List<Type>();
      types.Add(typeof(AlfaDiagramFormat));

      string S = WebUtils.SerializeJSObject(formats, types);
      GenericControl ctrl = CreateControl("script");
      ctrl.ID = "dlg_ds_formatlist";
      aParent.Controls.Add(ctrl);
      ctrl.Controls.Add(new LiteralControl(S));
      return formats;
    }
    protected void CreateFormatSectionControls(GenericControl aParent, int aLeft, int aTop, AlfaDiagramFormatArray formats, PageFormatInfo anInfo)
    {
      // Controls are placed relative to aLeft/aTop: landscape box at the origin, format list 45 px
      // lower, width and height 85 px lower with height 150 px to the right, unit list 125 px
      // lower.
      int left = aLeft;
      int top = aTop;
      WebCheckBox chkbox = new WebCheckBox(owner);
      chkbox.ID = "dlg_ds_landscape";
      chkbox.JsVarName = "_dlg_ds_landscape";
      SetControlPosition(chkbox, left, top);
      chkbox.Caption = Tr.Translate("Landscape");
      chkbox.Attributes["tabindex"] = "0";
      chkbox.Checked = anInfo.Landscape;
      chkbox.Style["display"] = "inline-block";
      chkbox.Style["width"] = "150px";
      chkbox.CreateContent();
      aParent.Controls.Add(chkbox);

      left = aLeft;
      top = aTop + 45;
      Combobox cb = new Combobox(owner);
      cb.ID = "dlg_ds_format";
      cb.JsVarName = "_dlg_ds_format";
      SetControlPosition(cb, left, top);
      cb.Attributes["tabindex"] = "0";
      cb.Style["display"] = "inline-block";
      cb.Style["width"] = "200px";
      // A stored format name not found in the list falls back to the custom entry; if no entry
      // matches that name either, no item is marked selected.
      string diagramFormat = anInfo.Format;
      if(formats.FindByName(diagramFormat) == null)
        diagramFormat = AlfaDiagramFormat.CustomFormatName;
      for(int i=0; i<formats.Count;i++)
      {
        AlfaDiagramFormat format = formats[i];
        // The item value is the index i, not the name, so it points at the same position in the
        // serialized format array.
        ValuePair pair = new ValuePair(Tr.TranslateMM(format.Name), i.ToString());
        cb.Items.Add(pair);
        if(format.Name == diagramFormat)
          pair.Selected = true;
      }
      cb.CreateContent();
      aParent.Controls.Add(cb);
      CreateCaptionControl(aParent, left, top, Tr.Translate("Format"));

      left = aLeft;
      top = aTop + 85;
      Edit edt = new Edit(owner);
      edt.ID = "dlg_ds_width";
      edt.JsVarName = "_dlg_ds_width";
      SetControlPosition(edt, left, top);
      edt.Attributes["tabindex"] = "0";
      edt.Style["display"] = "inline-block";
      edt.Style["width"] = "50px";
      // XmlConvert writes the double in invariant form, e.g. 210.5 stays "210.5" whatever the
      // server culture.
      edt.Text = XmlConvert.ToString(anInfo.Width);
      edt.CreateContent();
      aParent.Controls.Add(edt);
      CreateCaptionControl(aParent, left, top, Tr.Translate("Width"));

      left = aLeft + 150;
      top = aTop + 85;
      edt = new Edit(owner);
      edt.ID = "dlg_ds_height";
      edt.JsVarName = "_dlg_ds_height";
      SetControlPosition(edt, left, top);
      edt.Attributes["tabindex"] = "0";
      edt.Style["display"] = "inline-block";
      edt.Style["width"] = "50px";
      edt.Text = XmlConvert.ToString(anInfo.Height);
      edt.CreateContent();
      aParent.Controls.Add(edt);
      CreateCaptionControl(aParent, left, top, Tr.Translate("Height"));

      left = aLeft;
      top = aTop + 125;
      cb = new Combobox(owner);
      AlfaStrArray a = new AlfaStrArray();
      a.Add(Tr.Translate("Millimeter"));
      a.Add(Tr.Translate("Pixel"));
      a.Add(Tr.Translate("Inch"));
      a.Add(Tr.Translate("Point"));
      // The unit is shifted down by one against the item order, so integer value 1 lines up with
      // Millimeter at position 0 and 4 with Point at position 3.
      SetComboboxItems(cb, a, (int)anInfo.SizeUnit - 1);
      cb.ID = "dlg_ds_unit";
      cb.JsVarName = "_dlg_ds_unit";
      SetControlPosition(cb, left, top);
      cb.Attributes["tabindex"] = "0";
      cb.Style["display"] = "inline-block";
      cb.Style["width"] = "200px";
      cb.CreateContent();
      aParent.Controls.Add(cb);
      CreateCaptionControl(aParent, left, top, Tr.Translate("Diagram Size Unit"));
	  }
    protected override void AddEmbededScripts()
    {
      string S = string.Format("{0} = new DD_FormatSettingsForm(\"{0}\", \"{1}\");", varName, this.ID) + Environment.NewLine;
      owner.AddContentObject("", null, S);
    }
  }
}

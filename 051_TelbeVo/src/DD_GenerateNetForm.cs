/*
 * Builds the dialog for generating a network of diagram objects from AlfaDiagramNetOptions:
 * spacing, orientation, maximum depth, a checked list of connection types and a backward-traversal
 * switch. The constructor fixes the caption, element ID and client variable name.
 * CreateViewControls lays the controls out top to bottom, pre-filling each from the options.
 * AddEmbededScripts binds the variable to a generic DD_DialogForm client object. The spacing and
 * orientation controls use the same element IDs as the default-objects dialog.
 */
using System;
using AlfaCore;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
  public class DD_GenerateNetForm : DD_DialogForm
  {
    DiagramBaseEngine engine = null;
    AlfaDiagramNetOptions options = null;
		public DD_GenerateNetForm(IContentProvider anOwner, AlfaDiagramNetOptions anOptions, DiagramBaseEngine anEngine)
      : base(anOwner)
    {
      engine = anEngine;
      options = anOptions;
      caption = Tr.Translate("Generate Network");
      this.ID = "dd_gnetform";
      varName = "_dd_gnetform";
    }

    protected override void SetFrameSize(GenericControl aFrame)
    {
      aFrame.Style["width"] = "450px";
      aFrame.Style["height"] = "550px";
    }

    protected override void CreateViewControls(GenericControl aParent)
    {
      int left = 0;
      int top = 0;

      left = 10;
      top = 25;
      Edit edt = new Edit(owner);
      edt.ID = "dlg_v_dist";
      SetControlPosition(edt, left, top);
      edt.Attributes["tabindex"] = "0";
      edt.Style["display"] = "inline-block";
      // Unlike the default-objects dialog, the distance is written even when it is zero, so the
      // box shows "0" rather than staying empty.
      edt.Text = options.VerDistance.ToString();
      edt.CreateContent();
      aParent.Controls.Add(edt);
      CreateCaptionControl(aParent, left, top, Tr.Translate("Objects' Vertical Distance"));

      left = 210;
      top = 25;
      edt = new Edit(owner);
      edt.ID = "dlg_h_dist";
      SetControlPosition(edt, left, top);
      edt.Attributes["tabindex"] = "0";
      edt.Style["display"] = "inline-block";
      edt.Text = options.HorDistance.ToString();
      edt.CreateContent();
      aParent.Controls.Add(edt);
      CreateCaptionControl(aParent, left, top, Tr.Translate("Objects' Horizontal Distance"));

      left = 10;
      top = 70;
      RadioButtonGroup rb = new RadioButtonGroup(owner);
      rb.ID = "dlg_orientation";
      SetControlPosition(rb, left, top);
      rb.Attributes["tabindex"] = "0";
      rb.Style["display"] = "inline-block";
      rb.Style["width"] = "400px";
      ValuePair vp = new ValuePair(Tr.Translate("Vertically"), "ver");
      rb.Items.Add(vp);
      // The two checks cover both values of Horizontal, so exactly one of Vertically or
      // Horizontally starts selected.
      if(options.Horizontal == false)
        vp.Selected = true;
      vp = new ValuePair(Tr.Translate("Horizontally"), "hor");
      rb.Items.Add(vp);
      if(options.Horizontal == true)
        vp.Selected = true;
      rb.CreateContent();
      aParent.Controls.Add(rb);
      CreateCaptionControl(aParent, left, top, Tr.Translate("Object Placement"));

      left = 10;
      top = 165;
      edt = new Edit(owner);
      edt.ID = "dlg_max_levels";
      SetControlPosition(edt, left, top);
      edt.Attributes["tabindex"] = "0";
      edt.Style["display"] = "inline-block";
      // Levels is shown as-is with ToString, so zero or a negative value appears in the box
      // unchanged.
      edt.Text = options.Levels.ToString();
      edt.CreateContent();
      aParent.Controls.Add(edt);
      CreateCaptionControl(aParent, left, top, Tr.Translate("Max. Network Depth"));

      left = 10;
      top = 210;
      CheckedListBox ch = new CheckedListBox(owner);
      ch.ID = "dlg_cons";
      SetControlPosition(ch, left, top);
      ch.Style["width"] = "380px";
      ch.Attributes["tabindex"] = "0";
      ch.Style["display"] = "inline-block";
      for(int i=0; i<options.AvailableConnections.Count; i++)
      {
        QuanoLix.AlfaConnectionDescription c = options.AvailableConnections[i];
        // The caption comes from the engine rather than from the description itself; the item
        // value is the index i into AvailableConnections, so checked items map back to entries by
        // position.
        string z = engine.GetDefCaption(c);
        vp = new ValuePair(z, i.ToString());
        ch.Items.Add(vp);
        // Every connection type starts checked, so all are used unless the user clears some.
        vp.Selected = true;
      }
      ch.CreateContent();
      aParent.Controls.Add(ch);
      CreateCaptionControl(aParent, left, top, Tr.Translate("Include Connection Types to Build Network"));

      left = 10;
      // Placed at 435 px so it sits below the connection list, which starts at 210 px.
      top = 435;
      WebCheckBox chkbox = new WebCheckBox(owner);
      chkbox.ID = "dlg_reverse";
      SetControlPosition(chkbox, left, top);
      chkbox.Caption = Tr.Translate("Build Network Traversing Backward");
      chkbox.Attributes["tabindex"] = "0";
      chkbox.Checked = options.Reverse;
      chkbox.Style["display"] = "inline-block";
      chkbox.Style["width"] = "350px";
      chkbox.CreateContent();
      aParent.Controls.Add(chkbox);
    }
    protected override void AddEmbededScripts()
    {
      string S = string.Format("{0} = new DD_DialogForm(\"{0}\", \"{1}\");", varName, this.ID) + Environment.NewLine;
      owner.AddContentObject("", null, S);
    }
  }
}

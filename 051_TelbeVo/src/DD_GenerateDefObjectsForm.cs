/*
 * Builds the dialog for generating default diagram objects: two spacing boxes, an orientation
 * choice and a checked list of query reports, each pre-filled from the
 * AlfaDiagramGenDefObjectsOptions passed in. The constructor fixes the caption, element ID and
 * client variable name, and AddEmbededScripts binds that variable to a generic DD_DialogForm
 * client object.
 */
using System;
using AlfaCore;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
  public class DD_GenerateDefObjectsForm : DD_DialogForm
  {
    DiagramBaseEngine engine = null;
    AlfaDiagramGenDefObjectsOptions options = null;
		public DD_GenerateDefObjectsForm(IContentProvider anOwner, AlfaDiagramGenDefObjectsOptions anOptions, DiagramBaseEngine anEngine)
      : base(anOwner)
    {
      engine = anEngine;
      options = anOptions;
      caption = Tr.Translate("Generate Default Objects");
      this.ID = "dd_gdefobjsform";
      varName = "_dd_gdefobjsform";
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
      // A distance of zero or below leaves the box empty instead of showing the number.
      if(options.VerDistance > 0)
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
      if(options.HorDistance > 0)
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
      // The two tests cover both values of Horizontal, so exactly one radio item starts selected.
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
      CheckedListBox ch = new CheckedListBox(owner);
      ch.ID = "dlg_qreports";
      SetControlPosition(ch, left, top);
      ch.Style["width"] = "400px";
      ch.Attributes["tabindex"] = "0";
      ch.Style["display"] = "inline-block";
      for(int i=0; i<options.AvailableQueryReports.Count; i++)
      {
        // Only Item2 is shown; the item value is the list index i, so a checked item identifies
        // its entry in AvailableQueryReports by position.
        Tuple<string, string> t = options.AvailableQueryReports[i];
        string z = t.Item2;
        //Returned descriptions are already translated
        vp = new ValuePair(z, i.ToString());
        ch.Items.Add(vp);
        // Every report starts unchecked, so none is included unless the user ticks it.
        vp.Selected = false;
      }
      ch.CreateContent();
      aParent.Controls.Add(ch);
      CreateCaptionControl(aParent, left, top, Tr.Translate("Include Queries to Add Default Objects"));
    }
    protected override void AddEmbededScripts()
    {
      // Uses the generic DD_DialogForm client class, with varName as both the assignment target
      // and the first argument.
      string S = string.Format("{0} = new DD_DialogForm(\"{0}\", \"{1}\");", varName, this.ID) + Environment.NewLine;
      owner.AddContentObject("", null, S);
    }
  }
}

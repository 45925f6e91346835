/*
 * Adjusts a value node's object view from its stereotype, looked up through a ValueManager created
 * by SolutionFactory. It removes the structure button when there are no next-level stereotypes. It
 * fills the sub-node caption from those stereotypes. It removes the business analysis and
 * objectives buttons according to the stereotype's mapping classes and objectives flag.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("ObjectViewHandler")]
  public class VMND_ObjectView : ArtifactObjectView
  {
    public VMND_ObjectView() : base()
    {
    }

    [AlfaMethod("ObjectViewHandler", "OnEnterObjectView")]
    public override void OnEnter(AlfaObjectView anObjView)
    {
      base.OnEnter(anObjView);

      ValueManager vMgr = SolutionFactory.CreateValueManager(Cntx);

      AlfaButton but = null;
      string stereotype = Cntx.GetStrValue(anObjView.BaseReference, "Stereotype");
      var stereo = vMgr.GetStereotype(stereotype);

      System.Collections.Generic.List<ValueStereotype> subnodes = new System.Collections.Generic.List<ValueStereotype>();
      if (stereo != null)
      {
        subnodes = stereo.GetNextLevelStereotypes(vMgr.StereotypeDefinitions);
        if (!(subnodes.Count > 0))
        {
          but = (AlfaButton)anObjView.ContentRoot.FindButtonByName("VMND_Structure");
          if (but != null)
            but.Parent.MenuItems.Remove(but);
        }
      }
      else
      {
        // An unknown stereotype stops here, so the code below always has a non-null stereotype.
        return;
      }

      but = (AlfaButton)anObjView.ContentRoot.FindButtonByName("VMND_SubNodes");
      if (but != null)
      {
        string subnodeTitle = "";
        // Each sub-node label falls back from plural caption to caption to name, is translated,
        // and is joined with " / ". For example: "Goals / Measures".
        for (int i = 0; i < subnodes.Count; i++)
        {
          var subnode = subnodes[i];
          string s = subnode.CaptionPlural;
          if (string.IsNullOrEmpty(s))
            s = subnode.Caption;
          if (string.IsNullOrEmpty(s))
            s = subnode.Name;
          s = Tr.TranslateMM(s);
          if (!string.IsNullOrEmpty(subnodeTitle))
            subnodeTitle += " / ";
          subnodeTitle += s;
        }
        // The built title is used only when the button's configured caption is blank.
        if (!string.IsNullOrEmpty(subnodeTitle) && string.IsNullOrWhiteSpace(but.Caption))
          but.Caption = subnodeTitle;
      }

      but = (AlfaButton)anObjView.ContentRoot.FindButtonByName("VMND_BusinessAnalysis");
      // Business analysis stays if the mapping classes include either "Domain" or
      // "BusinessFunction".
      if (but != null && !stereo.MappingClasses.Contains("Domain") && !stereo.MappingClasses.Contains("BusinessFunction"))
        but.Parent.MenuItems.Remove(but);

      but = (AlfaButton)anObjView.ContentRoot.FindButtonByName("VMND_Objectives");
      if (but != null && !stereo.HasObjectives)
        but.Parent.MenuItems.Remove(but);
    }
  }
}

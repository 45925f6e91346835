/*
 * Sets the header of a class-configuration view to the translated class caption, plus the
 * stereotype caption when one is set and found. It also clears FormatSql. Then it removes the
 * buttons for maintenance cost types, cost types and income types, except when the configured
 * class is Project with no stereotype.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
  [AlfaClass("ObjectViewHandler")]
  public class SET_ObjectView : ArtifactObjectView
  {
    public SET_ObjectView() : base()
    {
    }

    [AlfaMethod("ObjectViewHandler", "OnEnterObjectView")]
    public override void OnEnter(AlfaObjectView anObjView)
    {
      base.OnEnter(anObjView);

      string className = Cntx.GetStrValue(anObjView.BaseReference, "ClassName");
      // If the class is not in the model, the translated class name stands in for its caption.
      string editCap = Tr.TranslateMM(className);
      AlfaClass cl = Cntx.ModelSource.FindClassByName(className);
      if (cl != null)
        editCap = Tr.TranslateMM(cl.Caption);
      string stereo = Cntx.GetStrValue(anObjView.BaseReference, "Stereotype");

      // The {ShowName} placeholder receives the caption built here. A class "Project" with
      // stereotype "Program" gives "Class Configuration: Project : Program".
      string setFormat = Tr.TranslateMM("Class Configuration: {ShowName}");

      if (stereo != "" && cl != null)
      {
        AlfaStereotype alfaStereo = cl.Stereotypes.Find(stereo);
        if (alfaStereo != null)
          editCap += " : " + Tr.TranslateMM(alfaStereo.Caption);
      }
      setFormat = setFormat.Replace("{ShowName}", editCap);
      setFormat = "\r\n" + setFormat;

      anObjView.FormatString = setFormat;
      anObjView.FormatSql = "";

      // Only the plain Project configuration (empty stereotype) keeps the three cost and income
      // type buttons.
      bool isSetAllButtons = true;
      if (className == "Project" && stereo == "")
      {
        isSetAllButtons = false;
      }
      if (isSetAllButtons)
      {
        AlfaButtonArray buttArr = new AlfaButtonArray();
        // Buttons are collected from the whole tree and matched by the name of the view definition
        // in their Tag, not by button name.
        anObjView.ContentRoot.GetAllChildren(buttArr);

        for (int i = 0; i < buttArr.Count; i++)
        {
          if (buttArr[i].Tag is AlfaViewDef)
          {
            AlfaViewDef avd = (AlfaViewDef)buttArr[i].Tag;
            if (avd.Name == "SET_MaintenaceCostTypes" || avd.Name == "SET_CostTypes" || avd.Name == "SET_IncomeTypes")
            {
              anObjView.ContentRoot.RemoveChildButton(buttArr[i]);
            }
          }
        }
      }
    }
  }
}

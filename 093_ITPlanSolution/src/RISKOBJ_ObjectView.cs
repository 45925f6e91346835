/*
 * Sets the header of a risk object's view. The header names the object the risk refers to, using
 * the caption for its class and stereotype plus a name built from its Name, Version and LevelID
 * properties where the class has them.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;
using ObdaLix;

namespace ITPlanSolution
{
  [AlfaClass("ObjectViewHandler")]
  public class RISKOBJ_ObjectView : AlfaExecutable
  {
    public RISKOBJ_ObjectView()
    {
    }

    [AlfaMethod("ObjectViewHandler", "OnEnterObjectView")]
    public virtual void OnEnter(AlfaObjectView anObjView)
    {
      var riskManager = new RiskManager(Cntx);
      var sboRO = Cntx.ModelSource.GetActualInstance(anObjView.BaseReference);
      if (sboRO == null)
        return;

      // The risk object's "Object" reference is followed to the actual instance. If either
      // instance is missing, no header is set.
      AlfaReference sboRef = Cntx.GetRefValue(sboRO, "Object");
      AlfaInstance ins = Cntx.ModelSource.GetActualInstance(sboRef);

      if (ins == null)
        return;
      string s = ins.ClassAndStereotypeName;
      s = riskManager.GetClassCaption(s);
      string name = "";
      if (ins.Class.HasProperty("Name"))
        name = Cntx.GetStrValue(ins, "Name");

      // With Name "CRM", Version "2" and LevelID "1.3", the name becomes "1.3 CRM v.2". " v." is
      // appended even when the class has no Name.
      if (ins.Class.HasProperty("Version"))
        name += " v." + Cntx.GetStrValue(ins, "Version");
      if (ins.Class.HasProperty("LevelID"))
        name = Cntx.GetStrValue(ins, "LevelID") + " " + name;

      anObjView.FormatString = "\r\n" + SolTr.Translate("Risk Object") + " (" + s + "): " + name;
    }
  }
}

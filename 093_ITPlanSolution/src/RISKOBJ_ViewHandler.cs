/*
 * Sets the view caption to a label for the object that the view's base instance points to through
 * its Object property: the class caption, a colon, then the object's name parts. If either
 * instance cannot be resolved, the method returns and the caption stays unchanged.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class RISKOBJ_ViewHandler : AlfaExecutable
    {
        public RISKOBJ_ViewHandler() { }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                RiskManager riskMngr = new RiskManager(Cntx);
                
                AlfaInstance instance = Cntx.ModelSource.GetActualInstance(aView.BaseReference);
                if (instance == null)
                    return;
                AlfaReference objRef = Cntx.GetRefValue(instance, "Object");
                AlfaInstance objInst = Cntx.ModelSource.GetActualInstance(objRef);
                if (objInst == null)
                    return;

                //Create View Caption
                string className = objInst.ClassAndStereotypeName;
                className = riskMngr.GetClassCaption(className);
                // The caption uses whichever properties the class has: Name first, then " v." and
                // Version appended, then LevelID prepended. For example, LevelID 3, Name Core and
                // Version 2 give "3 Core v.2", and the view shows "caption: 3 Core v.2".
                string refCaption = "";
                if (objInst.Class.HasProperty("Name"))
                {
                    refCaption = Cntx.GetStrValue(objInst, "Name");
                }
                if (objInst.Class.HasProperty("Version"))
                {
                    refCaption = refCaption + " v." + Cntx.GetStrValue(objInst, "Version");
                }
                if (objInst.Class.HasProperty("LevelID"))
                {
                    refCaption = Cntx.GetStrValue(objInst, "LevelID") + " " + refCaption;
                }
                ((AlfaView)aView).Caption = className + ": " + refCaption;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}

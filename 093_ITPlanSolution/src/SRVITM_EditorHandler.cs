/*
 * Shows, in the service item editor, which object provides the service, as a caption line and a
 * name line in the txtName control. The control stays hidden unless both the edited instance and
 * its Object resolve. Exiting the view does nothing.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class SRVITM_EditorHandler : AlfaExecutable
    {
        public SRVITM_EditorHandler()
        {
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                IAlfaControl txtCtrl = null;
                txtCtrl = aView.FindControl("txtName");
                if (txtCtrl != null)
                {
                    // Hidden first, so that each early return below leaves it hidden.
                    txtCtrl.Visible = false;
                    AlfaInstance inst = Cntx.GetInstance(aView.BaseReference);
                    if (inst == null)
                    {
                        return;
                    }

                    AlfaReference objRef = Cntx.GetRefValue(inst, "Object");
                    if (objRef.IsEmpty)
                    {
                        return;
                    }
                    inst = Cntx.GetInstance(objRef);
                    if (inst == null)
                    {
                        return;
                    }

                    txtCtrl.Visible = true;

                    // The class caption names the object type, unless the object's stereotype has
                    // a caption, which then takes precedence.
                    string objType = Tr.TranslateMM(inst.Class.Caption);
                    string stereotype = Cntx.GetStrValue(inst, "Stereotype");
                    if (!String.IsNullOrEmpty(stereotype))
                    {
                        AlfaStereotype st = inst.Class.Stereotypes.Find(stereotype);
                        if (st != null && !String.IsNullOrEmpty(st.Caption))
                        {
                            objType = Tr.TranslateMM(st.Caption);
                        }
                    }

                    string title = String.Format(SolTr.Translate("Service Product Is Provided by {0}:"), objType);
                    string name = Cntx.GetStrValue(inst, "Name", true);
                    // The version is appended only when the class defines Version and it is
                    // non-empty.
                    if (inst.Class.HasProperty("Version"))
                    {
                        string v = Cntx.GetStrValue(inst, "Version");
                        if (!String.IsNullOrEmpty(v))
                        {
                            name += " " + v;
                        }
                    }

                    // For example, an Application named Portal with version 2 shows the caption
                    // line, then "Portal 2" on the next line.
                    txtCtrl.Data = title + "\r\n" + name;
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
        }
    }
}

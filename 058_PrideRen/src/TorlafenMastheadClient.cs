using QuanoLix;
using System;
using TorlafenCore;

namespace PrideRen
{
    public class TorlafenMastheadClient : TorlafenPresentationObject
    {
        public const string CtrlId = "_mast_head";

        public TorlafenMastheadClient(TorlafenView aView, TorlafenControl aControl) : base(aView, aControl)
        {
            Id = CtrlId;
        }

        /// <summary>
        /// Builds a runtime view holding only this control, so the masthead needs no view
        /// definition of its own. Control and presentation object reference each other, and both
        /// use CtrlId.
        /// </summary>
        public static TorlafenMastheadClient Create(TorlafenModelSource ms)
        {
            TorlafenViewDef vd = new TorlafenViewDef();
            vd.Name = "MastHeadClientRuntimeViewDef";
            TorlafenControlDef cd = new TorlafenControlDef();
            cd.Type = "Presentation";
            cd.SubType = "MastHead";
            vd.Controls.Add(cd);
            TorlafenView view = new TorlafenView(ms, vd, "mastHeadClientRuntimeView");
            TorlafenControl ctrl = new TorlafenControl(view, cd, CtrlId);
            view.Controls.Add(ctrl);
            TorlafenMastheadClient po = new TorlafenMastheadClient(view, ctrl);
            ctrl.PresentationObject = po;
            return po;
        }
    }
}

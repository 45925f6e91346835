/*
 * Builds a masthead presentation object outside any defined view. Create makes a one-control view
 * definition, a view and a control with the fixed id, then links the control and the presentation
 * object in both directions.
 */
using QuanoLix;
using System;
using AlfaCore;

namespace PrideRen
{
    public class AlfaMastheadClient : AlfaPresentationObject
    {
        public const string CtrlId = "_mast_head";

        public AlfaMastheadClient(AlfaView aView, AlfaControl aControl) : base(aView, aControl)
        {
            Id = CtrlId;
        }

        public static AlfaMastheadClient Create(AlfaModelSource ms)
        {
            AlfaViewDef vd = new AlfaViewDef();
            vd.Name = "MastHeadClientRuntimeViewDef";
            AlfaControlDef cd = new AlfaControlDef();
            cd.Type = "Presentation";
            cd.SubType = "MastHead";
            vd.Controls.Add(cd);
            AlfaView view = new AlfaView(ms, vd, "mastHeadClientRuntimeView");
            AlfaControl ctrl = new AlfaControl(view, cd, CtrlId);
            view.Controls.Add(ctrl);
            AlfaMastheadClient po = new AlfaMastheadClient(view, ctrl);
            // Set after construction because the presentation object needs the control first.
            ctrl.PresentationObject = po;
            return po;
        }
    }
}

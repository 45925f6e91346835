using System;

using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution {
    //////////////@Handler.Code$1.Begin(cs) - DO NOT EDIT THIS LINE!
    /// <summary>LMD Object Editor Handler</summary>
    //////////////@Handler.Code$1.End(cs) - DO NOT EDIT THIS LINE!
    [AlfaClass("EditorHandler")]
    public class ICTO_EditorHandler : ArtifactEditorHandler
    {
        private AlfaReference oldOwner=AlfaReference.Empty;
        
        public ICTO_EditorHandler()
        {
        }

        //////////////@Handler.Code$2.Begin(cs) - DO NOT EDIT THIS LINE!
        /// <summary>On enter view</summary>
        //////////////@Handler.Code$2.End(cs) - DO NOT EDIT THIS LINE!
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
                base.OnEnterView(aView);

                oldOwner = Cntx.GetRefValue(aView.BaseReference, "Owner");

                if (Cntx.IsInstanceNew(aView.BaseReference))
                {
                    if (!Cntx.GetRefValue(aView.BaseReference, "Category").IsEmpty)
                    {
                        IAlfaControl control = aView.FindControlByProperty("Category");
                        if (control != null)
                            control.Enabled = false;
                    }
                    if (!oldOwner.IsEmpty)
                    {
                        IAlfaControl control = aView.FindControlByProperty("Owner");
                        if (control != null)
                            control.Enabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Ok);
            }
        }

        //////////////@Handler.Code$6.Begin(cs) - DO NOT EDIT THIS LINE!
        /// <summary>On exit view</summary>
        //////////////@Handler.Code$6.End(cs) - DO NOT EDIT THIS LINE!
        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
                return;

            base.OnExitView(aView, bRes);

            if (aView.ErrorState.IsError)
                return;

            try
            {
                ValidateObjectDomain(aView);
                
                AlfaReference newOwner = Cntx.GetRefValue(aView.BaseReference, "Owner");
                if (!newOwner.Equals(oldOwner))
                {
                    ICTObjectManager.ChangeICTObjectOwner(Cntx, aView.BaseReference, newOwner);
                }

            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Ok);
            }
        }
    }
}

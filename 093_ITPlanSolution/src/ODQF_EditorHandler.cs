/*
 * When the view opens, shows the images of the record's Object and DataQualityRule references in
 * the "ImpactedObject" and "ViolatedRule" controls. Either control may be absent; a null from
 * FindControl just skips that image. Any exception is put into the view's error state instead of
 * propagating.
 */
using System;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using ObdaLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class ODQF_EditorHandler : AlfaExecutable
	{
        public ODQF_EditorHandler()
        { }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                AlfaReference objRef = Cntx.GetRefValue(aView.BaseReference, "Object");
                AlfaReference ruleRef = Cntx.GetRefValue(aView.BaseReference, "DataQualityRule");
                AlfaRefImage objImg = Cntx.ModelSource.GetRefImage(objRef);
                AlfaRefImage ruleImg = Cntx.ModelSource.GetRefImage(ruleRef);

                IAlfaControl uiObj = aView.FindControl("ImpactedObject");
                if (uiObj != null)
                {
                    uiObj.Data = objImg.Image;
                }
                uiObj = aView.FindControl("ViolatedRule");
                if (uiObj != null)
                {
                    uiObj.Data = ruleImg.Image;
                }

            }
            catch (Exception exc)
            {
                aView.ErrorState.Set(exc);
            }
        }
	}
}

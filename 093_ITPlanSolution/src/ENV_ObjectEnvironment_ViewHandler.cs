/*
 * Connects the platform's view events to the inherited environment handler. Entering the view,
 * loading the environment definition list and presentation data all pass straight to the base
 * class. The class adds two handlers of its own. One is a save button that calls the inherited
 * Save and reports a translated confirmation or the caught exception. The other is a before-edit
 * hook that copies the context's EnvironmentDef reference into the presentation's globals.
 */
#region Using directives

using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

#endregion

namespace ITPlanSolution
{
	[AlfaClass("ViewHandler")]
	public class ENV_ObjectEnvironment_ViewHandler : ENV_ObjectEnvironment_Handler
	{
        public ENV_ObjectEnvironment_ViewHandler()
        {
        }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public override void GetEnvironmentDefDataSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            base.GetEnvironmentDefDataSet(aView, aCtrl);
        }

        

        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public virtual void OnSave(IAlfaView aView, IAlfaControl aCtrl)
		{
            try
            {
                // The confirmation is set only if Save returns without throwing; otherwise the
                // exception goes to the error state instead.
                Save(aView);
                ((AlfaView)aView).ErrorState.SetInfo(SolTr.Translate("The content has been saved."));
            }
            catch (Exception anEx)
            {
                aView.ErrorState.Set(anEx, AppError.Error);
            }
		}

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public override void OnGetDataSet(AlfaPresentationDataSet anObject)
        {
            base.OnGetDataSet(anObject);
        }

        [AlfaMethod("ViewHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // If reading the reference fails, the globals stay unchanged and the error is
                // reported on the presentation object.
                AlfaReference thisEnvRef = Cntx.GetRefValue(anObject.ContextReference, "EnvironmentDef");
                anObject.Globals["EnvironmentDef"] = thisEnvRef;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}

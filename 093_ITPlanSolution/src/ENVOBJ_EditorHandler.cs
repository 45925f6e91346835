/*
 * Thin editor handler. Its enter, control-data and presentation-data methods only delegate to
 * ENV_ObjectEnvironment_Handler, and their attributes bind them to the editor events. On exit it
 * saves through the inherited Save, but only when bRes is true, and any exception becomes a view
 * error.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    ///<summary>
    ///EditorHandler for the EnvironmentObj class
    ///<summary>
    ///</summary>

    [AlfaClass("EditorHandler")]
    public class ENVOBJ_EditorHandler : ENV_ObjectEnvironment_Handler
    {
        //<summary>public ENVOBJ_EditorHandler constructor</summary>
        public ENVOBJ_EditorHandler()
            : base()
        {
        }

        [AlfaMethodAttribute("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
        }

        [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
        public override void GetEnvironmentDefDataSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            base.GetEnvironmentDefDataSet(aView, aCtrl);
        }
        
        [AlfaMethodAttribute("EditorHandler", "OnGetPresentationData")]
        public override void OnGetDataSet(AlfaPresentationDataSet anObject)
        {
            base.OnGetDataSet(anObject);
        }

        [AlfaMethodAttribute("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            // When bRes is false the method returns at once: Save never runs and no error is set.
            if (!bRes)
                return;
            
            try
            {
                Save(aView);
            }

            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
    }

}

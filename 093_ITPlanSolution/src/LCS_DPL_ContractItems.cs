/*
 * Serves as a presentation-object handler whose data callback does nothing and whose action
 * callback only matches "Add" and "Remove" without acting on them. Any exception raised while
 * handling an action is recorded on the presentation object's error state instead of propagating.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using System;


namespace ITPlanSolution
{
    [AlfaCore.AlfaClassAttribute("PresentationObjectHandler")]
    public class LCS_DPL_ContractItems : AlfaExecutable
    {
        protected LicenseServerManager _lcsManager;

        protected LCS_DPL_Creator_EditorHandler ViewHandler;

        public LicenseServerManager LCSManager
        {
            get
            {
                // The manager is created from the handler's context on first access and reused for
                // later reads of this property on the same handler instance.
                if (this._lcsManager == null)
                    this._lcsManager = new LicenseServerManager(base.Cntx);

                return this._lcsManager;
            }
        }

        [AlfaMethodAttribute("EditorHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
        }

        [AlfaMethodAttribute("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {

                // Action names other than "Add" and "Remove" fall through the switch with no
                // effect.
                string s = anInfo.Name;
                switch (s)
                {
                    case "Add":
                    case "Remove":
                        break;
                }
            }
            catch (System.Exception excp)
            {
                ((AlfaPresentationObject)anObject).ErrorState.Set((System.Exception)excp, (AppError)AppError.Error);
            }
        }
    }
    }

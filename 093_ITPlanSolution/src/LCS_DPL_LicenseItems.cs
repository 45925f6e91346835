using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Deployment Manager
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class LCS_DPL_LicenseItems : AlfaExecutable
    {
        protected LicenseServerManager _lcsManager;

        public LicenseServerManager LCSManager
        {
            get
            {
                // The manager is created on first use and reused afterwards.
                if (_lcsManager == null)
                    _lcsManager = new LicenseServerManager(Cntx);

                return _lcsManager;
            }
        }

        #region EditorHandler Methods

        /// <summary>
        /// OnGetData is called when a fetch for new data is taking place in the data set
        /// <param name="anObject"> Data set to fill</param>
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
        }

        #endregion EditorHandler Methods

        #region PresentationObjectHandler Methods

        /// <summary>
        /// OnExecuteAction method is called when the user executes an action from the action bar/context menu
        /// </summary>
        /// <param name="anObject">Parent Object</param>
        /// <param name="anInfo">Action details </param>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                String method = anInfo.Name;
                // Both actions are accepted without any change.
                switch (method)
                {
                    case "Add":
                        break;

                    case "Remove":
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
        #endregion PresentationObjectHandler Methods
    }
}

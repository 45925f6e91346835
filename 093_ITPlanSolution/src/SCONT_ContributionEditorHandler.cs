/*
 * Edits a service contract's contribution scheme. The control is filled with a contribution data
 * set created from the contract, and on a confirmed exit the edited data set from the "Scheme"
 * control is passed back to be saved.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class SCONT_ContributionEditorHandler : AlfaExecutable
    {

        #region Constructors ---------------------------------------------------

        public SCONT_ContributionEditorHandler() : base()
        {
        }

        #endregion

        #region Methods --------------------------------------------------------

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetScheme(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                ((AlfaControl)aCtrl).ClearData();

                AlfaReference contrRef = aView.BaseReference;
                AlfaDataSet ds = ServiceContractManager.CreateSCTContributionDataSet(Cntx, contrRef);
                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
                // On cancel nothing is written back.
                if (!bRes)
                    return;

                IAlfaControl ctrl = aView.FindControl("Scheme");

                // A missing control or a control without a data set means there is nothing to
                // save, so exit ends quietly.
                if (ctrl == null)
                    return;

                AlfaDataSet scheme = ctrl.DataSet;

                if (scheme == null)
                    return;

                ServiceContractManager.UpdateSCTContribution(Cntx, scheme);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion
    }
}

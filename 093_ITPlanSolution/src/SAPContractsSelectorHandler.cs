/*
 * Registers view handlers for a contracts selector. On view entry, the view's base reference is
 * stored as the organisation unit. The data handler only clears the list, so no rows are shown.
 * The exit handler does nothing. The text helper returns a control's context value trimmed, or ""
 * when it is null.
 */
using System;
using System.Data;
using AlfaCore;
using ObdaLix;

using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
	public class SAPContractsSelectorHandler : AlfaExecutable
	{
        private AlfaReference orgaUnit = AlfaReference.Empty;

        /// <summary>
		/// Initializes instance of class.
		/// </summary>
        public SAPContractsSelectorHandler()
			: base()
        {
		}

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // Organisationeinheit übernehmen
                orgaUnit = aView.BaseReference;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public virtual void OnGetObjects(AlfaPresentationDataSet aPO)
        {
            try
            {
                // The only step here, so the selector list always stays empty.
                aPO.DataSet = null;
            }
            catch (Exception ex)
            {
                aPO.CaptionBarException = ex;
            }
        }

        protected string GetControlValue(AlfaView aView, string aCtrlName)
        {
            string s = aView.GetCntxStrValue(aCtrlName);
            if (s == null)
            {
                return "";
            }
            return s.Trim();
        }

        [AlfaMethod("ViewHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
        }
    }
}

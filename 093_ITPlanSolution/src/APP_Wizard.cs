/*
 * Wizard event hooks that the framework finds through their attribute names. They receive the
 * wizard, and where relevant the step, action and operation, and do nothing with them.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{

    [AlfaClass("WizardHandler")]
    public class APP_Wizard : AlfaExecutable
    {

        [AlfaMethod("WizardHandler", "OnExitStep")]
        public EventMessage OnExitStep(AlfaWizard aWizard, AlfaWizardStep aStep, AlfaWizardOperation anOper)
        {
            try
            {
                // A normal step exit hands back no message. The catch below only turns an
                // exception's text into one.
                return null;

            }
            catch (Exception e)
            {
                // Any exception becomes a warning message with an OK button instead of propagating
                // to the wizard.
                return new EventMessage(e.Message, MessageType.Warning, MessageBoxButtons.OK, "");
            }
        }

        [AlfaMethod("WizardHandler", "OnExecuteAction")]
        public void OnEnterAction(AlfaWizard aWizard, AlfaWizardStep aStep, AlfaWizardAction anAction, AlfaWizardOperation anOper)
        {
            // In designer mode the hook returns at once. In any other mode nothing further runs
            // either.
            if (AlfaRunTimeEnv.AlfaMode == AlfaMode.Designer)
                return;
        }

        [AlfaMethod("WizardHandler", "OnExecuteAction")]
        public void OnExitAction(AlfaWizard aWizard, AlfaWizardStep aStep, AlfaWizardAction anAction, AlfaWizardOperation anOper)
        {
            if (AlfaRunTimeEnv.AlfaMode == AlfaMode.Designer)
                return;
        }

        /// <summary>
        /// Receives the wizard's result flag but takes no action on it.
        /// </summary>
        [AlfaMethod("WizardHandler", "OnExit")]
        public void OnExitWizard(AlfaWizard aWizard, bool bRes)
        { }
    }
}

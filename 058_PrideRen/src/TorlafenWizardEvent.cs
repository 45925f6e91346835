using AlfaCore;
using ObdaLix;

using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// Wizard event.
    /// </summary>
    public class AlfaWizardEvent
    {
        /// <summary>
        /// Both fields are mutable through their setters, so handlers that receive the event can
        /// change the operation or the step.
        /// </summary>
        private AlfaWizardOperation operation;
        private AlfaWizardStep step;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="anOper">Operation.</param>
        /// <param name="aStep">Step.</param>
        public AlfaWizardEvent(AlfaWizardOperation anOper, AlfaWizardStep aStep)
        {
            operation = anOper;
            step = aStep;
        }	// TorlafenWizardEvent

        /// <summary>
        /// Operation.
        /// </summary>
        public AlfaWizardOperation Operation
        {
            get { return operation; }
            set { operation = value; }
        }

        /// <summary>
        /// Currrent step.
        /// </summary>
        public AlfaWizardStep Step
        {
            get { return step; }
            set { step = value; }
        }
    }
}

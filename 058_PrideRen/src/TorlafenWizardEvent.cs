using TorlafenCore;
using ObdaLix;

using QuanoLix;

namespace PrideRen
{
    /// <summary>
    /// Wizard event.
    /// </summary>
    public class TorlafenWizardEvent
    {
        /// <summary>
        /// Both fields are mutable through their setters, so handlers that receive the event can
        /// change the operation or the step.
        /// </summary>
        private TorlafenWizardOperation operation;
        private TorlafenWizardStep step;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="anOper">Operation.</param>
        /// <param name="aStep">Step.</param>
        public TorlafenWizardEvent(TorlafenWizardOperation anOper, TorlafenWizardStep aStep)
        {
            operation = anOper;
            step = aStep;
        }	// TorlafenWizardEvent

        /// <summary>
        /// Operation.
        /// </summary>
        public TorlafenWizardOperation Operation
        {
            get { return operation; }
            set { operation = value; }
        }

        /// <summary>
        /// Currrent step.
        /// </summary>
        public TorlafenWizardStep Step
        {
            get { return step; }
            set { step = value; }
        }
    }
}

using System;
using System.Collections.Generic;

namespace QuanoLix
{
    /// <summary>
    /// Provides a typesafe array for the AlfaWizardAction elements of one event of a wizard step
    /// (entered, exited, canceled).
    /// </summary>
    public class AlfaWizardActionArray : List<AlfaWizardAction>
    {
        /// <summary>
        /// Constructor with the event at which the actions of this array are executed.
        /// </summary>
        public AlfaWizardActionArray(WizardActionEventType aEventType) : base(4)
        {
            EventType = aEventType;
        }

        /// <summary>
        /// Gets or sets the event at which the actions of this array are executed.
        /// </summary>
        public WizardActionEventType EventType { get; set; }
    }
}

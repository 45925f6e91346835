/*
 * Two wizard states; Normal comes first, so it is the default value zero.
 */
using System.Runtime;
using QuanoLix;

namespace PrideRen.PresentationEventHandlers
{
    public enum WizardState
    {
        Normal,
        Continue
    }

}

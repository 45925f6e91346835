/*
 * Button sets start at 1, so the zero default names no member.
 */
namespace QuanoLix
{
    #region WizardActionCancelStepMessageBoxButtons

    public enum WizardActionCancelStepMessageBoxButtons
    {
        OK = 1,
        YesNo = 2
    }

    #endregion
}

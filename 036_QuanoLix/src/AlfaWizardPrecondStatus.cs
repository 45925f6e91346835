/*
 * Wizard precondition states start at 1, so the default 0 is no named state.
 */
namespace QuanoLix
{
    public enum AlfaWizardPrecondStatus : int
    {
        Unknown = 1,
        CheckedPositive = 2,
        CheckedNegative = 3
    }
}

/*
 * Normal is explicitly zero and so the default value; Continue follows as one.
 */
namespace PrideRen
{
    public enum WizardState
    {
        Normal = 0,
        Continue
    }
}

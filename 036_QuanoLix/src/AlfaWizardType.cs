/*
 * Wizard layouts, Straight as 1 and Tree as 2; the default 0 matches neither.
 */
namespace QuanoLix
{
    public enum AlfaWizardType : int
    {
        Straight = 1,
        Tree = 2,
    }
}

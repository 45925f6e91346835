/*
 * Two int code sets for wizard checks; the _Design set repeats only the first two, 0 and 1.
 */
namespace QuanoLix
{
    public enum AlfaWizardCheckType : int
    {
        Always = 0,
        Desirable = 1,
        SystemError = 2,
        Info = 3,
        Allowed = 6,
    }

	
    public enum AlfaWizardCheckType_Design : int
    {
        Always = 0,
        Desirable = 1
    }
}

/*
 * Levels of enforcement; None is zero, so it is the default value.
 */
namespace AlfaCore.Licensing
{
    public enum EnforcementLevel
    {
        None,
        Strict,
        Warning
    }
}

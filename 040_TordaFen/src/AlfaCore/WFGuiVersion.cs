/*
 * Workflow GUI versions: default at zero, or version one or two.
 */
namespace AlfaCore
{
    public enum WFGuiVersion
    {
        Default = 0,
        Version_1 = 1,
        Version_2 = 2,
    }
}

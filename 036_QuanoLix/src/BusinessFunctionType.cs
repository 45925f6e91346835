/*
 * Business function kinds; 5 is skipped, so Object is 6 and Member is 7.
 */
namespace QuanoLix
{
    public enum BusinessFunctionType : int
    {
        Standard = 0,
        CustomExplorer = 1,
        CustomView = 2,
        DataWorkbench = 3,
        Report = 4,
        Object = 6,
        Member = 7,
    }
}

/*
 * Lists the kinds of offline work; None is zero, the default value.
 */
namespace PrideRen.OfflineExecution
{
    public enum OfflineExecutionType
    {
        None = 0,
        Report = 1,
        Publication = 2,
        ObjectPublication = 3,
        ViewSnapshot = 4
    }
}

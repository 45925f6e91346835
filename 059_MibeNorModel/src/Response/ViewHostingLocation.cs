/*
 * Where a view is hosted, with None (0) as the default.
 */
namespace MibeNor.Model.Response
{
    public enum ViewHostingLocation
    {
        None = 0,
        MainContent = 1,
        ExplorerRightPart = 2,
        ContentAreaItem = 3,
        SubView = 4,
        ContentArea = 5,
    }
}

namespace MibeNor.Model.Response
{
    /// <summary>
    /// Where a view is hosted. None is 0 and is the default.
    /// </summary>
    public enum ViewHostingLocation
    {
        None = 0,
        MainContent = 1,
        ExplorerRightPart = 2,
        ContentAreaItem = 3,
        SubView = 4,
        ContentArea = 5,
        Explorer = 6,
        Left = 7,
        Center = 8,
        ContentAreaSubview = 10,
        RightContent = 13,
        ObjectView = 14,
        ObjectExplorer = 15,
        MiddleArea = 16,
        LocalView = 19,
        LAYOUT = 20,
        ExplorerRightView = 21,
        ExplorerInMiddleArea = 22,
        ExplorerContentArea = 23,
        Error = 24,
        DockView = 25,
        ContainerViewContentArea = 26,
    }
}

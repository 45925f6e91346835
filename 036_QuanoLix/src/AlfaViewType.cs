namespace QuanoLix
{
    using System.ComponentModel;

    /// <summary>
    /// Values are explicit and not contiguous (2 is unused), so do not iterate by range. Only some
    /// members carry a Description for display.
    /// </summary>
    public enum AlfaViewType: int
    {
        None = 0,
        WorkSpace = 1,
        [Description("Graphic View")]
        GraphicView = 3,
        Editor = 4,
        Url = 5,
        Help = 6,
        IDocument = 7,
        SolutionDocument = 8,
        Bookmark = 9,
        Application = 10,
        Explorer = 11,
        ObjectView = 12,
        [Description("Business Function")]
        BusinessFunction = 13,
        Wizard = 14,
        GuidePage = 15,
        InplaceSelector = 16,
        SelectorView = 17,
        Report = 18,
        GuidePageView = 19,
        Widget = 20,
        OfflineResult = 21,
        [Description("Data Workbench")]
        DataWorkbench = 22,
        [Description("Content Area")]
        ContentArea = 23,
        [Description("Expand Designer")]
        ExpandDesigner = 24,
        FullyQualifiedAppLink = 25,
        GuidedDataView = 26,
        CategorizedVisualItem = 27
    }
}

// Stand-in for small DevExpress.Web enums (not served by NuGet): popup alignment, close action and
// scroll bar mode.
namespace DevExpress.Web
{
    public enum PopupHorizontalAlign
    {
        NotSet,
        LeftSides,
        Center,
        RightSides,
        WindowCenter
    }

    public enum PopupVerticalAlign
    {
        NotSet,
        TopSides,
        Middle,
        BottomSides,
        WindowCenter
    }

    public enum CloseAction
    {
        None,
        CloseButton,
        OuterMouseClick,
        MouseOut
    }

    public enum ScrollBarMode
    {
        Hidden,
        Visible,
        Auto
    }
}

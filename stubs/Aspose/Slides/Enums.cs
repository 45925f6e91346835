// Stand-in for the small enums of Aspose.Slides (paid licence, not to use): NullableBool, text, fill and view settings.
namespace Aspose.Slides
{
    public enum NullableBool
    {
        NotDefined = -1,
        False = 0,
        True = 1
    }

    public enum TextAlignment
    {
        NotDefined = -1,
        Left = 0,
        Center = 1,
        Right = 2,
        Justify = 3,
        JustifyLow = 4,
        Distributed = 5
    }

    public enum TextAnchorType
    {
        NotDefined = -1,
        Top = 0,
        Center = 1,
        Bottom = 2,
        Justified = 3,
        Distributed = 4
    }

    public enum TextVerticalType
    {
        NotDefined = -1,
        Horizontal = 0,
        Vertical = 1,
        Vertical270 = 2,
        WordArtVertical = 3,
        EastAsianVertical = 4,
        MongolianVertical = 5,
        WordArtVerticalRightToLeft = 6
    }

    public enum TextAutofitType
    {
        NotDefined = -1,
        None = 0,
        Normal = 1,
        Shape = 2
    }

    public enum FillType
    {
        NotDefined = -1,
        NoFill = 0,
        Solid = 1,
        Gradient = 2,
        Pattern = 3,
        Picture = 4,
        Group = 5
    }

    public enum PictureFillMode
    {
        Tile = 0,
        Stretch = 1
    }

    /// <summary>
    /// Only these few shape types exist in the stub; Aspose defines many more.
    /// </summary>
    public enum ShapeType
    {
        NotDefined = -1,
        Custom = 0,
        Line = 1,
        Rectangle = 5,
        RoundCornerRectangle = 6,
        Ellipse = 35
    }

    public enum PlaceholderType
    {
        Title = 0,
        Body = 1,
        CenteredTitle = 2,
        Subtitle = 3,
        DateAndTime = 4,
        SlideNumber = 5,
        Footer = 6,
        Header = 7,
        Object = 8,
        Chart = 9,
        Table = 10,
        ClipArt = 11,
        Diagram = 12,
        Media = 13,
        SlideImage = 14,
        Picture = 15
    }

    public enum ViewType
    {
        NotDefined = -1,
        SlideView = 0,
        SlideMasterView = 1,
        NotesMasterView = 2,
        HandoutView = 3,
        NotesView = 4,
        OutlineView = 5,
        SlideSorterView = 6
    }
}

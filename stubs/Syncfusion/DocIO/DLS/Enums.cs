// Stand-in for Syncfusion DocIO's enums of the Syncfusion.DocIO.DLS namespace (not served by NuGet):
// only the values this product uses.
namespace Syncfusion.DocIO.DLS
{
    public enum EntityType
    {
        WordDocument,
        Section,
        TextBody,
        HeaderFooter,
        Paragraph,
        Table,
        TableRow,
        TableCell,
        TextRange,
        Break,
        Picture,
        Field,
        TOC,
        BookmarkStart,
        BookmarkEnd,
        CheckBox,
        DropDownFormField,
        TextFormField
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
        Justify
    }

    public enum VerticalAlignment
    {
        Top,
        Middle,
        Bottom,
        Center = Middle
    }

    public enum BreakType
    {
        PageBreak,
        ColumnBreak,
        LineBreak
    }

    public enum PageOrientation
    {
        Portrait,
        Landscape
    }

    public enum UnderlineStyle
    {
        None,
        Single,
        Double,
        Dotted,
        Dash,
        Thick,
        Words,
        Wavy
    }

    public enum SubSuperScript
    {
        None,
        SuperScript,
        SubScript
    }

    public enum TextDirection
    {
        Horizontal,
        Vertical,
        VerticalBottomToTop,
        VerticalTopToBottom
    }

    public enum BorderStyle
    {
        None,
        Single,
        Thick,
        Double,
        Hairline,
        Dot,
        DashLargeGap,
        DotDash,
        DotDotDash,
        Triple,
        ThinThickSmallGap,
        ThinThinSmallGap,
        ThinThickThinSmallGap,
        ThinThickMediumGap,
        ThickThinMediumGap,
        ThickThickThinMediumGap,
        ThinThickLargeGap,
        ThickThinLargeGap,
        ThinThickThinLargeGap,
        Wave,
        DoubleWave,
        DashSmallGap,
        DashDotStroker,
        Emboss3D,
        Engrave3D,
        Outset,
        Inset,
        TwistedLines1,
        Cleared
    }

    public enum HyperlinkType
    {
        None,
        WebLink,
        EMailLink,
        FileLink,
        Bookmark
    }

    public enum CellMerge
    {
        None,
        Start,
        Continue
    }

    public enum SectionBreakCode
    {
        NoBreak,
        NewColumn,
        NewPage,
        EvenPage,
        Oddpage
    }

    public enum TableRowHeightType
    {
        AtLeast,
        Exactly
    }

    public enum ParagraphItemType
    {
        TextRange,
        Picture,
        Break
    }

    public enum XHTMLValidationType
    {
        None,
        Transitional,
        Strict
    }
}

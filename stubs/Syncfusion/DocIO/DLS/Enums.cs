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

    /// <summary>Word's built-in paragraph styles that the product applies.</summary>
    public enum BuiltinStyle
    {
        Normal,
        Heading1,
        Heading2,
        Heading3,
        Heading4
    }

    public enum PageOrientation
    {
        Portrait,
        Landscape
    }

    // The values are Syncfusion's own numbers, the ones AlfaCore.AlfaBinaryExport.UnderlineStyle
    // copies, so a cast between the two enums keeps the member's name.
    public enum UnderlineStyle
    {
        None = 0,
        Single = 1,
        Words = 2,
        Double = 3,
        Dotted = 4,
        DotDot = 5,
        Thick = 6,
        Dash = 7,
        DotDash = 9,
        DotDotDash = 10,
        Wavy = 11,
        DottedHeavy = 20,
        DashHeavy = 23,
        DotDashHeavy = 25,
        DotDotDashHeavy = 26,
        WavyHeavy = 27,
        DashLong = 39,
        WavyDouble = 43,
        DashLongHeavy = 55
    }

    // Same members in the same order as AlfaCore.AlfaBinaryExport.SubSuperScript.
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

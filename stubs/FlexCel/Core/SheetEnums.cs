// Stand-in for FlexCel's sheet, picture, link and file enumerations (not served by NuGet): only the values this product uses.
namespace FlexCel.Core
{
    public enum TXlsSheetVisible
    {
        Visible,
        Hidden,
        VeryHidden
    }

    public enum TFlxAnchorType
    {
        MoveAndResize,
        DontMoveAndDontResize
    }

    public enum TFlxInsertMode
    {
        /// <summary>Whole rows are inserted or deleted; the rows below move.</summary>
        ShiftRowDown
    }

    public enum THyperLinkType
    {
        URL
    }

    public enum TDocumentCustomPropertyType
    {
        Text
    }

    public enum TFileFormats
    {
        /// <summary>Delimited text (CSV, tab separated...).</summary>
        Text
    }

    public enum ColumnImportType
    {
        /// <summary>Numbers, dates and booleans are recognised; the rest stays text.</summary>
        General,
        /// <summary>The column is imported as text, unchanged.</summary>
        Text
    }
}

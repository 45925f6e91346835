using QuanoLix;
using System;
using System.Drawing;
using System.IO;

namespace AlfaCore.AlfaBinaryExport
{
    /// <summary>
    /// Center is the first member, so default(HorizontalAlignment) is Center, not Left.
    /// </summary>
    public enum HorizontalAlignment
    {
        Center,
        Left,
        Right,
        Justify
    }

    /// <summary>
    /// PageBreak is 0 and therefore the default break type.
    /// </summary>
    public enum BreakType
    {
        PageBreak,
        ColumnBreak,
        LineBreak,
    }
    /// <summary>
    /// Disposable, so an exporter should be disposed once Save or SaveDocAsPdf has run.
    /// </summary>
    public interface IBinaryExporter : IDisposable
    {
        void Save(string filePath);
        void AddParagraph();
        void AddPageNumbers();
        void AddFooter(FooterInfo footerInfo);
        void AppendTable(AlfaDataSet ds);
        void AppendTable(AlfaDataSet ds, bool bDiscardFormat, bool bIncludeHeader);
        void AppendTable(LayoutTableInfo aTableLayout);
        void AppendText(string text);
        void AppendText(string text, System.Drawing.Font font);
        void AppendText(string text, System.Drawing.Font font, bool bNewParagraph);
        void AppendPicture(PictureInfo aPictInfo);
        void AppendBreak(BreakType breakType);
        void SetCurrentPageOrientation(PageOrientation orientation);
        /// <summary>
        /// The orientation is read back as a string, while SetCurrentPageOrientation takes the
        /// PageOrientation enum.
        /// </summary>
        string CurrentPageOrientation { get; }
        void SaveDocAsPdf(string aTargetPdfFileName);
        string DefaultFileExtension { get; }
        /// <summary>
        /// ParagraphSpacing and DefaultFont are set-only, so their current values cannot be read
        /// back through this interface.
        /// </summary>
        float ParagraphSpacing { set; }
        PageMargins PageMargins { get; set; }
        Font DefaultFont { set; }
    }

    /// <summary>
    /// Values are explicit from 0 to 11; Doc is 0 and therefore the default, and Unknown is 11.
    /// </summary>
    public enum WordFormatType
    {
        // Summary:
        //     Format of Microsoft Office Word 97 to 2003. Filename extension .doc.
        Doc = 0,
        // Summary:
        //     Template format of Microsoft Office Word 97 to 2003. Filename extension .dot.
        Dot = 1,
        // Summary:
        //     Format of Microsoft Office Word 2007. Filename extension .docx.
        Docx = 2,
        // Summary:
        //     Format of Microsoft Office Word 2007.
        Word2007 = 3,
        // Summary:
        //     Format of Microsoft Office Word 2010.
        Word2010 = 4,
        // Summary:
        //     XML Open Office format.
        Xml = 5,
        // Summary:
        //     Unformatted text file.
        Txt = 6,
        // Summary:
        //     HTML file.
        Html = 7,
        // Summary:
        //     RTF file.
        Rtf = 8,
        // Summary:
        //     Automatic
        Automatic = 9,
        // Summary:
        //     Docx Template
        Dotx = 10,
        // Summary:
        //     Unknown Format
        Unknown = 11,
        /// <summary>New kind: a PowerPoint presentation (.pptx); the callers keep it apart from the Word formats.</summary>
        PresentationPpX = 13,
    }

    /// <summary>
    /// An interface to access the method of WordExporter
    /// </summary>
    public interface IWordExporter : IDisposable
    {
        void Save(string filePath);
        void OpenDocument(string fileName);
        string SaveFormattedHtml(string tempDirPath);
        /// <summary>
        /// The parameter is a ProtectionType, so any protection mode can be passed.
        /// </summary>
        void SetDocumentProtection(ProtectionType allowOnlyRevisions);
        void Save(string tmp, WordFormatType doc);
        void OpenDocument(Stream mStream, WordFormatType doc);
        void InsertTOC(WordExporter.WordTOCInfo aTocInfo);
        void AppendDocument(IWordExporter exporter, bool bSeparatePage, bool bIgnoreLastSectionFormatting);
        AlfaStrArray GetAllBooksmarks();
        /// <summary>
        /// Returns another IWordExporter, which is itself disposable.
        /// </summary>
        IWordExporter Clone();
        void OpenDocument(string aFilePath, WordFormatType aFileType);
        void InsertPicture(PictureInfo pInfo, string aBookmark);
        void InsertTable(AlfaDataSet aDs, string aBookmark);

        /// <summary>
        /// Insert a range of text at Bookmark
        /// </summary>
        /// <param name="txtRange"></param>
        /// <param name="aBookmark"></param>
        void InsertTextRangeToBookmark(TextRangeInfo txtRange, string aBookmark);
        void SetBookmarkTextValue(string aBookmark, string empty);
        string DefaultFileExtension { get; }
    }

    /// <summary>
    /// Portrait is 0, so an orientation that was never set is Portrait.
    /// </summary>
    public enum PageOrientation
    {
        Portrait, Landscape
    }
    /// <summary>
    /// None is 0, so by default text is neither raised nor lowered.
    /// </summary>
    public enum SubSuperScript
    {
        None,
        SuperScript,
        SubScript
    }
    /// <summary>
    /// Values are explicit and non-contiguous; 8 and 12 to 19 are among the unused numbers, so a
    /// value must never be computed from a member's position.
    /// </summary>
    public enum UnderlineStyle
    {
        // Summary:
        //     No continuous underline.
        None = 0,
        // Summary:
        //     Single line continuous underline.
        Single = 1,
        // Summary:
        //     Single underline on words only.
        Words = 2,
        // Summary:
        //     Double line continuous underline.
        Double = 3,
        // Summary:
        //     Dotted underline.
        Dotted = 4,
        DotDot = 5,
        // Summary:
        //     Thick single line continuous underline.
        Thick = 6,
        // Summary:
        //     Dash underline.
        Dash = 7,
        // Summary:
        //     Dot Dash underline.
        DotDash = 9,
        // Summary:
        //     Dot Dot Dash underline.
        DotDotDash = 10,
        // Summary:
        //     Wavy underline.
        Wavy = 11,
        // Summary:
        //     Heavy dotted single line continuous underline.
        DottedHeavy = 20,
        // Summary:
        //     Heavy dash underline.
        DashHeavy = 23,
        // Summary:
        //     Heavy Dot Dash underline.
        DotDashHeavy = 25,
        // Summary:
        //     Heavy Dot Dot Dash underline.
        DotDotDashHeavy = 26,
        // Summary:
        //     Heavy wavy underline.
        WavyHeavy = 27,
        // Summary:
        //     Long dash underline.
        DashLong = 39,
        // Summary:
        //     Double wavy underline.
        WavyDouble = 43,
        // Summary:
        //     Heavy long dash underline.
        DashLongHeavy = 55,
    }

    /// <summary>
    /// NoProtection is 3, not 0, so default(ProtectionType) is AllowOnlyComments.
    /// </summary>
    public enum ProtectionType
    {
        // Summary:
        //     Allow only comments.
        AllowOnlyComments = 0,
        // Summary:
        //     Allows only form fields i.e only those field where the fill-ins can be done.
        AllowOnlyFormFields = 1,
        // Summary:
        //     Allows only revisions.
        AllowOnlyRevisions = 2,
        // Summary:
        //     No protection.
        NoProtection = 3,
        /// <summary>New kind: the document is read-only (also "final"); no existing member means that.</summary>
        ReadOnly = 4
    }
    /// <summary>
    /// Byte-backed; DoNothing is 0 and therefore the default layout.
    /// </summary>
    public enum PictureLayoutMode : byte
    {
        /// <summary>
        /// Do nothing when there is an overflow, size is decided by AutoFit settings of the table  
        /// </summary>
        DoNothing = 0,
        /// <summary>
        /// Expand to page, sizes the picture to the fit the page both columnwise and rowwise   
        /// </summary>
        ExpandToPage = 1,
        /// <summary>
        /// Shrink on overflow, shrinks only the specified sides of the table cells in accordance with
        /// the aspect ratio of the picture
        /// </summary>
        ShrinkOnOverflow = 2
    }

    /// <summary>
    /// Form Field Types
    /// </summary>
    public enum TextFormFieldType
    {
        /// <summary>
        /// RegularText is 0, so a field type that was never set means regular text.
        /// </summary>
        RegularText,
        NumberText,
        DateText
    }

    /// <summary>
    /// All is 0b1111 = 15, the four option bits combined; the upper four bits of the byte are
    /// unused.
    /// </summary>
    [Flags]
    public enum TextStyleOptions : byte
    {
        None = 0b0000_0000,
        Font = 0b0000_0001,
        Style = 0b0000_0010,
        BackColor = 0b0000_0100,
        ForeColor = 0b0000_1000,
        All = 0b1111
    }
    /// <summary>
    /// Has no access modifier, so this enum is internal to its assembly; sides combine, e.g. Left |
    /// Top = 0b0101 = 5.
    /// </summary>
    [Flags]
    enum TableBorderSide
    {
        None = 0b0000,
        Left = 0b0001,
        Right = 0b0010,
        Top = 0b0100,
        Bottom = 0b1000,
    }
}

// Stand-in for Syncfusion PDF's text layout enums (not served by NuGet): only the values this product uses.
namespace Syncfusion.Pdf.Graphics
{
    public enum PdfWordWrapType
    {
        None,
        Word,
        WordOnly,
        Character
    }

    public enum PdfTextAlignment
    {
        Left,
        Center,
        Right,
        Justify
    }

    public enum PdfVerticalAlignment
    {
        Top,
        Middle,
        Bottom
    }
}

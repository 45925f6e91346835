// Stand-in for Aspose.Words.SaveFormat (paid licence, not to use): only the formats the stand-in writes.
namespace Aspose.Words
{
    public enum SaveFormat
    {
        Unknown = 0,
        Docx = 20,
        Text = 70,
        Html = 50
    }
}

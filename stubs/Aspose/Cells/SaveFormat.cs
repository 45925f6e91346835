// Stand-in for Aspose.Cells.SaveFormat (paid licence, not to use): only the formats the stand-in writes.
namespace Aspose.Cells
{
    public enum SaveFormat
    {
        Csv = 1,
        Xlsx = 6
    }
}

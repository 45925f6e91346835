// Stand-in for the syntax-editor framework's TextScanDirection: only the members the project calls.
namespace QuaneniaSoftware.Text
{
    public enum TextScanDirection
    {
        Forward,
        Backward,
    }
}

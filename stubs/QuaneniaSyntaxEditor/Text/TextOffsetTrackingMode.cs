// Stand-in for the syntax-editor framework's TextOffsetTrackingMode (not served by NuGet): only the members this product calls.
// How an offset follows an insertion at its position when it is moved to a newer snapshot.
namespace QuaneniaSoftware.Text
{
    public enum TextOffsetTrackingMode
    {
        Default = 0,
        Negative = 0,
        Positive = 1
    }
}

// Stand-in for yFiles' yWorks.Layout.Hierarchic.ILayerer (not served by NuGet).
namespace yWorks.Layout.Hierarchic
{
    public interface ILayerer
    {
    }
}

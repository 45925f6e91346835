// Stand-in for yFiles' yWorks.Layout.IEdgeLayout (not served by NuGet): bends plus source and target points relative to the node centers.
using yWorks.Algorithms.Geometry;

namespace yWorks.Layout
{
    public interface IEdgeLayout
    {
        int PointCount();

        YPoint GetPoint(int index);

        void AddPoint(double x, double y);

        void SetPoint(int index, double x, double y);

        void ClearPoints();

        YPoint SourcePoint { get; set; }

        YPoint TargetPoint { get; set; }
    }
}

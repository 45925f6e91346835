// Stand-in for the edge layout held by yFiles' DefaultLayoutGraph (not served by NuGet).
using System.Collections.Generic;
using yWorks.Algorithms.Geometry;

namespace yWorks.Layout
{
    internal sealed class EdgeLayout : IEdgeLayout
    {
        private readonly List<YPoint> points = new List<YPoint>();

        public int PointCount() => points.Count;

        public YPoint GetPoint(int index) => points[index];

        public void AddPoint(double x, double y) => points.Add(new YPoint(x, y));

        public void SetPoint(int index, double x, double y) => points[index] = new YPoint(x, y);

        public void ClearPoints() => points.Clear();

        public YPoint SourcePoint { get; set; }

        public YPoint TargetPoint { get; set; }
    }
}

// Stand-in for yFiles' yWorks.Algorithms.Geometry.YPointPath (not served by NuGet): an immutable sequence of points; only the members this product calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace yWorks.Algorithms.Geometry
{
    public sealed class YPointPath : IEnumerable<YPoint>
    {
        private readonly YPoint[] points;

        public YPointPath()
        {
            points = new YPoint[0];
        }

        public YPointPath(IEnumerable<YPoint> points)
        {
            this.points = new List<YPoint>(points ?? throw new ArgumentNullException(nameof(points))).ToArray();
        }

        /// <summary>The number of points.</summary>
        public int Length => points.Length;

        /// <summary>The number of segments between consecutive points: one less than the points, 0 for none.</summary>
        public int LineSegmentCount => points.Length > 1 ? points.Length - 1 : 0;

        /// <summary>The first point; throws for an empty path.</summary>
        public YPoint First => points.Length > 0 ? points[0] : throw new InvalidOperationException("The path is empty.");

        /// <summary>The last point; throws for an empty path.</summary>
        public YPoint Last => points.Length > 0 ? points[points.Length - 1] : throw new InvalidOperationException("The path is empty.");

        public IEnumerator<YPoint> GetEnumerator() => ((IEnumerable<YPoint>)points).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

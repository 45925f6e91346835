// Stand-in for yFiles' extension methods on graph items (not served by NuGet): only those this product calls.
using System.Collections.Generic;
using System.Linq;
using yWorks.Geometry;

namespace yWorks.Graph
{
    public static class GraphExtensions
    {
        public static INode GetSourceNode(this IEdge edge) => edge.SourcePort.Owner;

        public static INode GetTargetNode(this IEdge edge) => edge.TargetPort.Owner;

        /// <summary>Source port location, bends, target port location.</summary>
        public static IEnumerable<IPoint> GetPathPoints(this IEdge edge)
        {
            var result = new List<IPoint> { edge.SourcePort.GetLocation() };
            result.AddRange(edge.Bends.Select(b => b.Location));
            result.Add(edge.TargetPort.GetLocation());
            return result;
        }
    }
}

// Stand-in for yFiles' yWorks.Graph.IEdge (not served by NuGet).
using System.Collections.Generic;

namespace yWorks.Graph
{
    public interface IEdge
    {
        IPort SourcePort { get; }

        IPort TargetPort { get; }

        IReadOnlyList<IBend> Bends { get; }

        object Tag { get; set; }
    }
}

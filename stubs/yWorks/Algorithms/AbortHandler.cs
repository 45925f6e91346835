// Stand-in for yFiles' yWorks.Algorithms.AbortHandler (not served by NuGet): a cancel flag the layouts check between their steps.
using System.Runtime.CompilerServices;

namespace yWorks.Algorithms
{
    public class AbortHandler
    {
        private static readonly ConditionalWeakTable<Graph, AbortHandler> handlers = new ConditionalWeakTable<Graph, AbortHandler>();
        private volatile bool cancelled;

        public bool IsCancelled => cancelled;

        public static AbortHandler CreateForGraph(Graph graph) => handlers.GetValue(graph, g => new AbortHandler());

        internal static AbortHandler GetFor(Graph graph) => graph != null && handlers.TryGetValue(graph, out var h) ? h : null;

        /// <summary>A handler of a copy of the graph that a cancel here reaches too.</summary>
        internal AbortHandler Linked { get; set; }

        public void Cancel()
        {
            cancelled = true;
            Linked?.Cancel();
        }

        public void Reset() => cancelled = false;

        public void Check()
        {
            if (cancelled)
            {
                throw new AlgorithmAbortedException("The layout calculation was cancelled.");
            }
        }
    }
}

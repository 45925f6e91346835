// Stand-in for the sequence constraint factory of yFiles' HierarchicLayout (not served by NuGet): remembers the nodes to put first or last in their layer.
using System.Collections.Generic;
using yWorks.Algorithms;

namespace yWorks.Layout.Hierarchic
{
    internal sealed class SequenceConstraintFactory : ISequenceConstraintFactory
    {
        internal readonly List<Node> Heads = new List<Node>();
        internal readonly List<Node> Tails = new List<Node>();

        public void AddPlaceAtHeadConstraint(object node)
        {
            if (node is Node n)
            {
                Heads.Add(n);
            }
        }

        public void AddPlaceAtTailConstraint(object node)
        {
            if (node is Node n)
            {
                Tails.Add(n);
            }
        }
    }
}

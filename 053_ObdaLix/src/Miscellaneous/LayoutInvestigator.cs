/*
 * Finds node rectangles in a LayoutGraph that overlap each other and can report them as indented
 * JSON. FindIntersections compares each node with every other node, and GetSerializedIntersections
 * turns the resulting groups into serializable nodes.
 */
using System.Collections.Generic;
using System.Linq;
using ObdaLix.Serializer;
using Newtonsoft.Json;
using System.Drawing;
using yWorks.Layout;
using Formatting = Newtonsoft.Json.Formatting;

namespace ObdaLix.Miscellaneous
{
    class LayoutInvestigator
    {
        /// <summary>
        /// Each node that overlaps others yields a group holding those nodes followed by the node
        /// itself. When A and B overlap, both [B, A] and [A, B] appear. The cost grows with the
        /// square of the node count.
        /// </summary>
        internal static List<List<yWorks.Algorithms.Node>> FindIntersections(LayoutGraph g)
        {
            var result = new List<List<yWorks.Algorithms.Node>>();

            foreach (var gNode in g.Nodes)
            {
                var layout = g.GetLayout(gNode);
                RectangleF nr = new RectangleF((float)layout.X, (float)layout.Y, (float)layout.Width, (float)layout.Height);
                List<yWorks.Algorithms.Node> intersects = g.Nodes.Where(n => (n != gNode))
               .Where((n) => { return Intersects(nr, g.GetLayout(n)); })
               .ToList();
                if (intersects.Any())
                {
                    intersects.Add(gNode);
                    result.Add(intersects);
                }

            }
            return result;

        }




        /// <summary>
        /// RectangleF.IntersectsWith uses strict comparisons, so rectangles that only share an edge
        /// do not count as intersecting.
        /// </summary>
        private static bool Intersects(RectangleF root, INodeLayout nd)
        {
            return root.IntersectsWith(new RectangleF((float)nd.X, (float)nd.Y, (float)nd.Width, (float)nd.Height));
        }
        /// <summary>
        /// The output is a JSON array of arrays, one inner array per group, in the same order as
        /// FindIntersections.
        /// </summary>
        internal static string GetSerializedIntersections(LayoutGraph g)
        {
           
           return JsonConvert.SerializeObject(FindIntersections(g).Select((nl) =>
            {
               return nl.Select((n) =>
                {
                   return SerializableLayoutGraph.SerializableNode.Create(n, g);
               }).ToList();
           }).ToList(), Formatting.Indented);
        }
    }
}

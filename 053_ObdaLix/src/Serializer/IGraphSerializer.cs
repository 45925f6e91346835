/*
 * Turns an IGraph into indented JSON: a "nodes" array of layout rectangles with 1-based ids, and
 * an "edges" array that names its endpoints by those ids and lists path points as [x, y] pairs.
 * Nodes are written first so the node-to-id map is filled before any edge looks up its endpoints.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using yWorks.Geometry;
using yWorks.Graph;

namespace ObdaLix.Serializer;

public class IGraphSerializer
{
    public static string SerializeGraph(IGraph aGraph)
    {
        var map = new Dictionary<INode, int>();

        JArray toSerPoint(IPoint ch)
        {
            var writePt = new JArray();
            writePt.Add(ch.X);
            writePt.Add(ch.Y);
            return writePt;
        }


        var nl = new JArray();
        var ii = 0;
        foreach (var n in aGraph.Nodes)
        {
            var b = n.Layout;
            var nm = new JObject();
            nm.Add("rect", new JArray()
            {
                b.X, b.Y, b.Width, b.Height
            });
            nm.Add("id", ++ii);
            nl.Add(nm);
            // This records the same number written to "id" above, so the third node visited gets
            // 3.
            map.Add(n, ii);
        }

        var el = new JArray();
        foreach (var i in aGraph.Edges)
        {
            var o = new JObject();
            o.Add("source", map[i.GetSourceNode()]);
            o.Add("target", map[i.GetTargetNode()]);
            o.Add("path", new JArray(i.GetPathPoints().Select(toSerPoint)));

            el.Add(o);
        }

        var go = new JObject();

        go.Add("nodes", nl);
        go.Add("edges", el);

        return JsonConvert.SerializeObject(go, Formatting.Indented);
    }
}

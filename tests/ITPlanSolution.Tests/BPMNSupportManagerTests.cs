/*
 * Parses a BPMN diagram interchange snippet with one edge and one shape into diagrams and checks
 * the plane's elements.
 */
using System.Collections.Generic;
using ITPlanSolution.BPMN;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// Diagram interchange XML is read into a diagram whose plane holds the shapes and edges.
    /// </summary>
    public class BPMNSupportManagerTests
    {
        [Fact]
        public void AnExtensionInsideAnEdgeLosesNeitherItsWaypointsNorTheFollowingShape()
        {
            // The edge opens with an extension element holding nested content, followed by two
            // waypoints; a shape follows the edge.
            string xml = "<BPMNDiagram id=\"d\"><BPMNPlane id=\"p\">"
                + "<BPMNEdge id=\"e\"><extension><a>1</a></extension><waypoint x=\"1\" y=\"2\"/><waypoint x=\"3\" y=\"4\"/></BPMNEdge>"
                + "<BPMNShape id=\"s\"><Bounds x=\"0\" y=\"0\" width=\"10\" height=\"10\"/></BPMNShape>"
                + "</BPMNPlane></BPMNDiagram>";

            List<BPMN_Diagram> diagrams = new BPMNSupportManager().ReadDiagramXml(xml);

            // Exactly one diagram is expected, and its plane must hold both the edge and the
            // shape, in document order.
            List<BPMN_DiagramElement> elements = Assert.Single(diagrams).plane.elements;
            Assert.Equal(2, elements.Count);
            // Both waypoints must survive the extension that precedes them.
            Assert.Equal(2, Assert.IsType<BPMN_Edge>(elements[0]).points.Count);
            // Finding the shape by its id s shows that parsing continued correctly after the edge.
            Assert.Equal("s", Assert.IsType<BPMN_Shape>(elements[1]).id);
        }
    }
}

/*
 * Fills a shape's script object by passing both to the one render method that fits the pair,
 * chosen by testing the script object's type and the shape's type together. Only the first
 * matching branch runs, and a pair that fits none leaves the script object unchanged.
 */
using QuanoLix;

namespace TelbeVo
{
    public partial class DiagramJSONConverter
    {
        /// <summary>
        /// Sends a shape with the render method of its kind; the script object was chosen for the
        /// shape by CreateShapeObject or CreateContainerShapeObject. Nodes are sent with their own box.
        /// </summary>
        private void RenderShape(DiagramObjectJS jso, AlfaDiagramObjectShape aShape)
        {
            // Without a shape there is nothing to send, and the script object stays as it is.
            if (aShape == null) return;

            // The order of the tests matters because script types derive from each other. A
            // DiagramPoolJS is also an IDiagramNodeJS, a polygonal container node is also an
            // IDiagramNodeJS, and links and polygons are also IDiagramLineJS. Each of these more
            // specific pairs is tested before its general one, so it reaches its own render
            // method. A null jso fails every test.
            if (jso is DiagramContainerJS && aShape is AlfaDiagramContainerShape)
                RenderContainerShape((DiagramContainerJS)jso, (AlfaDiagramContainerShape)aShape);
            else if (jso is DiagramPoolJS && aShape is AlfaDiagramPoolShape)
                RenderPoolShape((DiagramPoolJS)jso, (AlfaDiagramPoolShape)aShape);
            else if (jso is IDiagramPolygonalJS && aShape is AlfaDiagramPolygonalShape)
                RenderPolygonalShape((IDiagramPolygonalJS)jso, (AlfaDiagramPolygonalShape)aShape, ((AlfaDiagramPolygonalShape)aShape).Box);
            else if (jso is IDiagramNodeJS && aShape is AlfaDiagramNodeShape)
                RenderNodeShape((IDiagramNodeJS)jso, (AlfaDiagramNodeShape)aShape, ((AlfaDiagramNodeShape)aShape).Box);
            else if (jso is DiagramLinkJS && aShape is AlfaDiagramUserLinkShape)
                RenderUserLinkShape((DiagramLinkJS)jso, (AlfaDiagramUserLinkShape)aShape);
            else if (jso is DiagramLinkJS && aShape is AlfaDiagramLinkShape)
                RenderLinkShape((DiagramLinkJS)jso, (AlfaDiagramLinkShape)aShape);
            else if (jso is IDiagramLineJS && aShape is AlfaDiagramPolygonShape)
                RenderPolygonShape((IDiagramLineJS)jso, (AlfaDiagramPolygonShape)aShape);
            else if (jso is IDiagramLineJS && aShape is AlfaDiagramLineShape)
                RenderLineShape((IDiagramLineJS)jso, (AlfaDiagramLineShape)aShape);
        }
    }
}

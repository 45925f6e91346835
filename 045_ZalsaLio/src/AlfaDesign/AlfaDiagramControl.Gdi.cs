using System.Collections.Generic;
using System.Drawing;
using QuanoLix;

namespace AlfaDesign;

/// <summary>
/// The control's reversible drawing and the hit test of the selection handles. Everything here
/// is drawn between StartGdiOperations and StopGdiOperations with an inverting raster operation,
/// so drawing the same figure twice erases it again.
/// </summary>
public partial class AlfaDiagramControl
{
    // Images of the diagram toolbar image list (see InitializeComponent).
    private const int zoomIn = 1;
    private const int zoomOut = 2;
    private const int fitToWindow = 3;

    /// <summary>Edge length of a selection handle in device pixels.</summary>
    private const int markerSize = 6;

    /// <summary>
    /// The selection handles of an object: those of a node (its corners, edges and shape points);
    /// an object that cannot be resized shows none.
    /// </summary>
    private static IEnumerable<AlfaDiagramObjectMarker> GetObjectMarkers(AlfaDiagramObject anObject)
    {
        AlfaDiagramNodeBase node = anObject as AlfaDiagramNodeBase;
        if (node == null || !node.CanResize)
            return new AlfaDiagramObjectMarker[0];
        node.CreateMarkers();
        return node.Markers();
    }

    /// <summary>The device rectangle of a handle at the logical point aPosition.</summary>
    private Rectangle GetMarkerRect(AlfaDPoint aPosition)
    {
        Point center = state.ToDevPoint(aPosition);
        return new Rectangle(center.X - markerSize / 2, center.Y - markerSize / 2, markerSize, markerSize);
    }

    /// <summary>
    /// The outline of the rectangle the object takes during the running action (moving,
    /// resizing, creating), drawn reversibly.
    /// </summary>
    protected void ObjectDrawGdiReversableShape(AlfaDiagramObject anObject)
    {
        if (anObject == null)
            return;
        dc.ReversibleDotRectangle(state.ToDevRect(anObject.CurrentActionRectangle()));
    }

    /// <summary>The selection handles of the object, drawn reversibly (inverted squares).</summary>
    protected void ObjectDrawMarkers(AlfaDiagramObject anObject)
    {
        if (anObject == null)
            return;
        dc.SetROP(AlfaWin.AlfaDC.R2_NOT);
        foreach (AlfaDiagramObjectMarker marker in GetObjectMarkers(anObject))
            dc.Rectangle(GetMarkerRect(marker.Position));
        dc.SetROP(AlfaWin.AlfaDC.R2_COPYPEN);
    }

    /// <summary>
    /// The action of the selection handle of the object under the logical point (resize by an
    /// edge or corner, move a shape point ...), or null when the point is on none.
    /// </summary>
    protected AlfaDiagramObjectAction ObjectGetEnabledAction(AlfaDiagramObject anObject, AlfaDPoint aPoint)
    {
        if (anObject == null)
            return null;
        Point devPoint = state.ToDevPoint(aPoint);
        foreach (AlfaDiagramObjectMarker marker in GetObjectMarkers(anObject))
        {
            Rectangle rc = GetMarkerRect(marker.Position);
            rc.Inflate(1, 1);
            if (rc.Contains(devPoint))
                return marker.Action;
        }
        return null;
    }
}

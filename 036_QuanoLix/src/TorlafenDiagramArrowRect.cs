/*
 * Defines a diagram node whose outline is a polygon with one arrow side, chosen by PolyShape.Edge,
 * and an arrow depth held in PolyShape.ArrowLength. While the object is being created,
 * ContinueCreateStep and EndCreateStep set the depth to a quarter of the width of opBox.
 * CreateMarkers asks the shape for its polygon points and puts one drag marker on each, tagged
 * with the resize action it starts. Resize later reads the current action tag and turns the
 * pointer position into new opBox edges, a new arrow depth or a new double border size. The shape,
 * opBox and the action tag are the state these methods share.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

using Newtonsoft.Json;

namespace QuanoLix
{
    public class AlfaDiagramArrowRect : AlfaDiagramPolygonalObject
    {
        /// <summary>
        /// Builds a new create action each time it is read, pairing the embedded bitmap and cursor
        /// resources with the display name from Name.
        /// </summary>
        public static AlfaDiagramObjectCreateAction CreateAction
        {
            get
            {
                return new AlfaDiagramObjectCreateAction (
                    "Resources.ArrowRectangle.bmp",
                    "Resources.ArrowRectangle.cur",
                    Name );
            }
        }
        public static string Name
        {
            get
            {
                return "Arrow Rectangle";
            }
        }
        public static string ShortName
        {
            get
            {
                return "AR";
            }
        }
        public AlfaDiagramArrowRect()
        {
        }
        public override string ObjectName
        {
            get
            {
                return Name;
            }
        }
        public override string ObjectNameShort
        {
            get
            {
                return ShortName;
            }
        }
        public override string GetDesignNamePrefix ()
        {
            return "ArrowRect";
        }
        protected override AlfaDiagramObjectShape CreateShape ()
        {
            return new AlfaDiagramArrowRectangleShape ();
        }
        public override void CreateMarkers ()
        {
            // Empties the first ten marker slots so markers from an earlier layout do not survive;
            // Array.Clear throws unless the markers array holds at least ten entries.
            Array.Clear(markers, 0, 10);

            int markerIndex = 0;

            // The points are rebuilt for the shape's current box; the switch below reads indexes 0
            // to 4, so the polygon must have at least five points.
            AlfaDPoint[] points = PolyShape.GetPolygonPoints(PolyShape.Box);

            // With no polygon points no marker is placed and markersNumber is reset to zero.
            if (points == null)
            {
                markersNumber = 0;
                return;
            }

            // When the double border is on, its marker takes slot 0 and the edge markers move up
            // by one, so an arrow with a double border ends with six markers.
            if (NodeShape.BoxDoubleBorder)
            {
                markers[markerIndex++] = new AlfaDiagramObjectMarker ( PolyShape.DoubleBorderMarkerPoint,
                        StandardDiagramObjectActions.MoveDoubleBorderPoint );
            }

            // Marker actions follow the arrow side. For Left, point 0 moves the left border, and
            // points 1 and 4 carry the right-border action, which Resize turns into a new depth.
            // Right mirrors this with left and right swapped. Any other edge value places no edge
            // markers.
            switch (PolyShape.Edge)
            {

            case AlfaEdgeDirection.Left:
                markers[markerIndex++] = new AlfaDiagramObjectMarker ( points[0],
                        StandardDiagramObjectActions.MoveItemLeftBorder );
                markers[markerIndex++] = new AlfaDiagramObjectMarker ( points[1],
                        StandardDiagramObjectActions.MoveItemRightBorder );
                markers[markerIndex++] = new AlfaDiagramObjectMarker ( points[2],
                        StandardDiagramObjectActions.MoveItemTopRightCorner );
                markers[markerIndex++] = new AlfaDiagramObjectMarker ( points[3],
                        StandardDiagramObjectActions.MoveItemBottomRightCorner );
                markers[markerIndex++] = new AlfaDiagramObjectMarker ( points[4],
                        StandardDiagramObjectActions.MoveItemRightBorder );
                break;

            case AlfaEdgeDirection.Right:
                markers[markerIndex++] = new AlfaDiagramObjectMarker ( points[0],
                        StandardDiagramObjectActions.MoveItemRightBorder );
                markers[markerIndex++] = new AlfaDiagramObjectMarker ( points[1],
                        StandardDiagramObjectActions.MoveItemLeftBorder );
                markers[markerIndex++] = new AlfaDiagramObjectMarker ( points[2],
                        StandardDiagramObjectActions.MoveItemBottomLeftCorner );
                markers[markerIndex++] = new AlfaDiagramObjectMarker ( points[3],
                        StandardDiagramObjectActions.MoveItemTopLeftCorner );
                markers[markerIndex++] = new AlfaDiagramObjectMarker ( points[4],
                        StandardDiagramObjectActions.MoveItemLeftBorder );
                break;

            default:
                break;

            }

            // markersNumber tells later code how many leading slots of markers are valid.
            markersNumber = markerIndex;

        }
        public override void ContinueCreateStep ( AlfaDPoint point, bool bShiftKey)
        {
            // The base step updates the working box first, so the quarter width below uses the new
            // size. A box 80 wide gives a depth of 20, while holding Shift keeps the previous
            // depth.
            base.ContinueCreateStep ( point, bShiftKey );

            if (! bShiftKey)
            {
                PolyShape.ArrowLength = opBox.Width / 4;
            }          
        }
        public override void EndCreateStep ()
        {
            base.EndCreateStep ();

            // If no depth was set during creation, for example because Shift was held at every
            // step, the arrow gets a quarter of the final width; a zero-width box still leaves it
            // at zero.
            if (PolyShape.ArrowLength == 0)
            {
                PolyShape.ArrowLength = opBox.Width / 4;
            }
        }
        public override void Resize ( AlfaDPoint point, bool bShiftKey )
        {
            // deltaSize holds either the x of a point that must stay fixed or the current box
            // width, depending on the branch; arrowLength is a working copy written back to the
            // shape at the end.
            double deltaSize = 0;
            double arrowLength = PolyShape.ArrowLength;

            if (action == StandardDiagramObjectActions.MoveItemLeftBorder)
            {
                if (PolyShape.Edge == AlfaEdgeDirection.Left)
                {
                    // For a left arrow, Left moves while Left plus the depth stays fixed. With
                    // Left 100 and depth 20 that point is at 120: dragging to 90 gives depth 30,
                    // and dragging to 130 gives -10, which is clamped to 0.
                    deltaSize = opBox.Left + arrowLength;
                    // Left never passes Right, so the width cannot become negative.
                    if (point.X > opBox.Right)
                    {
                        opBox.Left = opBox.Right;
                    }
                    else
                    {
                        opBox.Left = point.X;
                    }
                    arrowLength = deltaSize - opBox.Left;

                    if (arrowLength < 0)
                    {
                        arrowLength = 0;
                    }
                }
                else
                {
                    // For a right arrow this action only sets the depth, as the distance from
                    // Right to the pointer clamped to the box, and the box is not changed. With
                    // Left 0 and Right 100, x 70 gives 30, x -10 gives the full width 100 and x
                    // 120 gives 0.
                    if (point.X < opBox.Left)
                    {
                        arrowLength = opBox.Right - opBox.Left;
                    }
                    else if (point.X > opBox.Right)
                    {
                        arrowLength = 0;
                    }
                    else
                    {
                        arrowLength = opBox.Right - point.X;
                    }
                }
            }
            else if (action == StandardDiagramObjectActions.MoveItemRightBorder)
            {
                if ( PolyShape.Edge == AlfaEdgeDirection.Right )
                {
                    // Mirror of the left-arrow case: Right minus the depth stays fixed while Right
                    // follows the pointer, and Right never passes Left.
                    deltaSize = opBox.Right - arrowLength;
                    if (point.X < opBox.Left)
                    {
                        opBox.Right = opBox.Left;
                    }
                    else
                    {
                        opBox.Right = point.X;
                    }
                    arrowLength = opBox.Right - deltaSize;

                    if (arrowLength < 0)
                    {
                        arrowLength = 0;
                    }
                }
                else
                {
                    // For a left arrow the depth becomes the pointer's distance from Left, clamped
                    // between 0 and the width, and the box is left as it is.
                    if (point.X < opBox.Left)
                    {
                        arrowLength = 0;
                    }
                    else if (point.X > opBox.Right)
                    {
                        arrowLength = opBox.Right - opBox.Left;
                    }
                    else
                    {
                        arrowLength = point.X - opBox.Left;
                    }
                }
            }
            else if (action == StandardDiagramObjectActions.MoveItemTopLeftCorner)
            {
                // Corner drags move one horizontal and one vertical edge and keep the width from
                // going negative. They then cap the depth at the new width, so shrinking a box 100
                // wide with depth 30 down to 25 wide leaves a depth of 25.
                opBox.Top = point.Y;
                if ( point.X > opBox.Right )
                {
                    opBox.Left = opBox.Right;
                }
                else
                {
                    opBox.Left = point.X;
                }

                deltaSize = opBox.Right - opBox.Left;
                if (arrowLength > deltaSize)
                {
                    arrowLength = deltaSize;
                }
            }
            else if (action == StandardDiagramObjectActions.MoveItemBottomLeftCorner)
            {
                if (point.X > opBox.Right)
                {
                    opBox.Left = opBox.Right;
                }
                else
                {
                    opBox.Left = point.X;
                }
                opBox.Bottom = point.Y;

                deltaSize = opBox.Right - opBox.Left;
                if (arrowLength > deltaSize)
                {
                    arrowLength = deltaSize;
                }
            }
            else if (action == StandardDiagramObjectActions.MoveItemTopRightCorner)
            {
                if (point.X < opBox.Left)
                {
                    opBox.Right = opBox.Left;
                }
                else
                {
                    opBox.Right = point.X;
                }
                opBox.Top = point.Y;

                deltaSize = opBox.Right - opBox.Left;
                if (arrowLength > deltaSize)
                {
                    arrowLength = deltaSize;
                }
            }
            else if (action == StandardDiagramObjectActions.MoveItemBottomRightCorner)
            {
                if (point.X < opBox.Left)
                {
                    opBox.Right = opBox.Left;
                }
                else
                {
                    opBox.Right = point.X;
                }
                opBox.Bottom = point.Y;

                deltaSize = opBox.Right - opBox.Left;
                if (arrowLength > deltaSize)
                {
                    arrowLength = deltaSize;
                }
            }
            else if (action == StandardDiagramObjectActions.MoveDoubleBorderPoint)
            {
                // A pointer left of Left removes the double border. Otherwise a right arrow uses
                // the pointer's x offset from Left, and a left arrow uses the perpendicular
                // distance to the line through polygon points 0 and 1. Both results are capped by
                // GetMaxDoubleBorder and truncated to an int, so an offset of 12.7 under a maximum
                // of 30 gives 12.
                int doubleBorder = NodeShape.DoubleBorderSize;

                if (point.X < opBox.Left)
                {
                    doubleBorder = 0;
                }
                else
                {
                    if (PolyShape.Edge == AlfaEdgeDirection.Right)
                    {
                        doubleBorder = (int)Math.Min(point.X - opBox.Left, PolyShape.GetMaxDoubleBorder());
                    }
                    else
                    {
                        doubleBorder = PolyShape.GetPossibleDoubleBorder(0, 1, point);
                    }
                }

                NodeShape.DoubleBorderSize = doubleBorder;
            }

            // Written back for every action, including the double-border action and unmatched
            // actions, where the value is unchanged.
            PolyShape.ArrowLength = arrowLength;
        }
    }
}

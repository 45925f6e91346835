/*
 * Defines a polygonal diagram node whose orientation comes from PolyShape.Edge and whose arrow
 * depth is PolyShape.ArrowLength. During creation the depth defaults to a quarter of the width of
 * opBox. CreateMarkers places one tagged marker on each polygon point, plus an optional double
 * border marker. Resize reads the current action tag and moves opBox edges, changes the depth or
 * sets the double border size. Unlike the single-arrow object, dragging a side marker here can
 * also move the opposite end of the box, so that the point one depth in from that end stays where
 * it was.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

using Newtonsoft.Json;

namespace QuanoLix
{
    public class AlfaDiagramDoubleArrowRect : AlfaDiagramPolygonalObject
    {
        public static AlfaDiagramObjectCreateAction CreateAction
        {
            get
            {
                return new AlfaDiagramObjectCreateAction (
                    "Resources.DoubleArrowRectangle.bmp",
                    "Resources.DoubleArrowRectangle.cur",
                    Name );
            }
        }
        public static string Name
        {
            get
            {
                return "Double Arrow Rectangle";
            }
        }
        public static string ShortName
        {
            get
            {
                return "DAR";
            }
        }
        public AlfaDiagramDoubleArrowRect()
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
            return "DoubleArrowRect";
        }
        protected override AlfaDiagramObjectShape CreateShape ()
        {
            return new AlfaDiagramDoubleArrowRectangleShape ();
        }
        public override void CreateMarkers ()
        {
            // Slots 0 to 9 are emptied before the rebuild, which needs the markers array to be at
            // least ten entries long.
            Array.Clear (markers, 0, 10);

            int markerIndex = 0;

            // Indexes 0 to 5 are read below, so the polygon needs at least six points.
            AlfaDPoint[] points = PolyShape.GetPolygonPoints(PolyShape.Box);

            if (points == null)
            {
                return;
            }

            // When the double border is enabled its marker comes first, so together with the edge
            // markers the object has seven markers.
            if (NodeShape.BoxDoubleBorder)
            {
                markers[markerIndex++] = new AlfaDiagramObjectMarker ( PolyShape.DoubleBorderMarkerPoint,
                    StandardDiagramObjectActions.MoveDoubleBorderPoint );
            }

            // Each orientation maps the six points to border and corner actions. Left runs left,
            // top, top-right, right, bottom-right, bottom; Right runs right, bottom, bottom-left,
            // left, top-left, top, which is the same sequence turned half a turn.
            switch (PolyShape.Edge)
            {

            case AlfaEdgeDirection.Left:
                markers[markerIndex++] = new AlfaDiagramObjectMarker ( points[0],
                        StandardDiagramObjectActions.MoveItemLeftBorder );
                markers[markerIndex++] = new AlfaDiagramObjectMarker ( points[1],
                        StandardDiagramObjectActions.MoveItemTopBorder );
                markers[markerIndex++] = new AlfaDiagramObjectMarker ( points[2],
                        StandardDiagramObjectActions.MoveItemTopRightCorner );
                markers[markerIndex++] = new AlfaDiagramObjectMarker ( points[3],
                        StandardDiagramObjectActions.MoveItemRightBorder );
                markers[markerIndex++] = new AlfaDiagramObjectMarker ( points[4],
                        StandardDiagramObjectActions.MoveItemBottomRightCorner );
                markers[markerIndex++] = new AlfaDiagramObjectMarker ( points[5],
                        StandardDiagramObjectActions.MoveItemBottomBorder );
                break;

            case AlfaEdgeDirection.Right:
                markers[markerIndex++] = new AlfaDiagramObjectMarker ( points[0],
                        StandardDiagramObjectActions.MoveItemRightBorder );
                markers[markerIndex++] = new AlfaDiagramObjectMarker ( points[1],
                        StandardDiagramObjectActions.MoveItemBottomBorder );
                markers[markerIndex++] = new AlfaDiagramObjectMarker ( points[2],
                        StandardDiagramObjectActions.MoveItemBottomLeftCorner );
                markers[markerIndex++] = new AlfaDiagramObjectMarker ( points[3],
                        StandardDiagramObjectActions.MoveItemLeftBorder );
                markers[markerIndex++] = new AlfaDiagramObjectMarker ( points[4],
                        StandardDiagramObjectActions.MoveItemTopLeftCorner );
                markers[markerIndex++] = new AlfaDiagramObjectMarker ( points[5],
                        StandardDiagramObjectActions.MoveItemTopBorder );
                break;

            default:
                break;

            }

            // Only the first markersNumber slots are meaningful to code that reads the markers.
            markersNumber = markerIndex;

        }
        public override void ContinueCreateStep ( AlfaDPoint point, bool bShiftKey)
        {
            base.ContinueCreateStep ( point, bShiftKey);

            // Without Shift the depth follows a quarter of the width at every step, so 60 wide
            // gives 15; with Shift the previous depth is kept.
            if (! bShiftKey)
            {
                PolyShape.ArrowLength = opBox.Width / 4;
            }
        }
        public override void EndCreateStep ()
        {
            base.EndCreateStep();

            // A depth still at zero when creation ends falls back to a quarter of the final width.
            if (PolyShape.ArrowLength == 0)
            {
                PolyShape.ArrowLength = opBox.Width / 4;
            }
        }
        public override void Resize ( AlfaDPoint point, bool bShiftKey )
        {
            double deltaSize = 0;
            // arrowLength is a working copy; each branch may change it, and it is written back
            // once at the end.
            double arrowLength = PolyShape.ArrowLength;

            if (action == StandardDiagramObjectActions.MoveItemLeftBorder)
            {
                if (PolyShape.Edge == AlfaEdgeDirection.Left)
                {
                    // Same rule as the single-arrow object: Left plus the depth stays fixed while
                    // Left follows the pointer, up to Right.
                    deltaSize = opBox.Left + arrowLength;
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
                    // For a right arrow, Right minus the depth stays fixed, the new depth is the
                    // pointer's distance from Left, and Right is moved so the fixed point keeps
                    // its place. With Left 0, Right 100 and depth 20 the fixed point is 80: x 30
                    // gives depth 30 and Right 110, while a pointer outside the box gives depth 0
                    // and pulls Right back to 80.
                    deltaSize = opBox.Right - arrowLength;
                    if (point.X < opBox.Left)
                    {
                        arrowLength = 0;
                    }
                    else if (point.X > opBox.Right)
                    {
                        arrowLength = 0;
                    }
                    else
                    {
                        arrowLength = point.X - opBox.Left;
                    }
                    opBox.Right = deltaSize + arrowLength;
                }
            }
            else if (action == StandardDiagramObjectActions.MoveItemRightBorder)
            {
                if ( PolyShape.Edge == AlfaEdgeDirection.Right )
                {
                    // Right minus the depth stays fixed while Right follows the pointer, and Right
                    // never passes Left.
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
                    // For a left arrow, Left plus the depth stays fixed, the depth becomes the
                    // pointer's distance to Right, and Left moves to keep that point. With Left 0,
                    // Right 100 and depth 20 the point is 20: x 70 gives depth 30 and Left -10,
                    // while a pointer past Right gives depth 0 and Left 20.
                    deltaSize = opBox.Left + arrowLength;
                    if (point.X > opBox.Right)
                    {
                        arrowLength = 0;
                    }
                    else
                    {
                        arrowLength = opBox.Right - point.X;
                    }
                    opBox.Left = deltaSize - arrowLength;
                }
            }
            else if (action == StandardDiagramObjectActions.MoveItemTopLeftCorner)
            {
                // Corner drags clamp the moved horizontal edge so the width stays non-negative,
                // then cap the depth at that width; the vertical edge takes the pointer y
                // directly.
                opBox.Top = point.Y;
                if (point.X > opBox.Right)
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
            else if (action == StandardDiagramObjectActions.MoveItemTopBorder)
            {
                // Top and bottom border drags change only the height; the depth is kept.
                opBox.Top = point.Y;
            }
            else if (action == StandardDiagramObjectActions.MoveItemBottomBorder)
            {
                opBox.Bottom = point.Y;
            }
            else if (action == StandardDiagramObjectActions.MoveDoubleBorderPoint)
            {
                int doubleBorder = NodeShape.DoubleBorderSize;

                // For a right arrow, a pointer left of Left plus the depth clears the border;
                // otherwise the border is the distance to the line through polygon points 2 and 3.
                // For a left arrow the threshold is Left itself and points 0 and 1 are used.
                // GetPossibleDoubleBorder caps both results at the maximum border.
                if (PolyShape.Edge == AlfaEdgeDirection.Right)
                {
                    if (point.X < opBox.Left + arrowLength)
                    {
                        doubleBorder = 0;
                    }
                    else
                    {
                        doubleBorder = PolyShape.GetPossibleDoubleBorder(2, 3, point);
                    }
                }
                else
                {
                    if (point.X < opBox.Left)
                    {
                        doubleBorder = 0;
                    }
                    else
                    {
                        doubleBorder = PolyShape.GetPossibleDoubleBorder(0, 1, point);
                    }
                }

                NodeShape.DoubleBorderSize = doubleBorder;
            }

            // Stored for every action, even those that leave it unchanged.
            PolyShape.ArrowLength = arrowLength;
        }
    }
}

/*
 * Defines a triangle node whose apex points in the shape's edge direction, with its own name,
 * toolbox resources and shape. Marker actions depend on that edge. Dragging the double-border
 * marker sets the border width by a rule that also depends on the edge.
 */
using System;

namespace QuanoLix
{
	public class AlfaDiagramTriangle: AlfaDiagramPolygonalObject
	{
		public static AlfaDiagramObjectCreateAction CreateAction
		{
			get
			{
				return new AlfaDiagramObjectCreateAction("Resources.Triangle.bmp", "Resources.Triangle.cur", Name);
			}
		}

		public new static string Name
		{
			get
			{
				return "Triangle";
			}
		}

		public new static string ShortName
		{
			get
			{
				return "TR";
			}
		}

		public AlfaDiagramTriangle()
		{}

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

		public override string GetDesignNamePrefix()
		{
			return "Triangle";
		}

		protected override AlfaDiagramObjectShape CreateShape()
		{
			return new AlfaDiagramTriangleShape();
		}

		/// <summary>
		/// The double-border marker, if present, comes first, followed by three vertex markers,
		/// giving a count of 3 or 4. A null polygon leaves no markers and markersNumber unchanged.
		/// </summary>
		public override void CreateMarkers()
		{
			Array.Clear(markers, 0, 10);

			int		n = 0;

			AlfaDPoint[] aPoly = PolyShape.GetPolygonPoints(PolyShape.Box);

			if (aPoly == null)
			{
				return;
			}

			if (NodeShape.BoxDoubleBorder)
			{
				markers[n++] = new AlfaDiagramObjectMarker(PolyShape.DoubleBorderMarkerPoint, StandardDiagramObjectActions.MoveDoubleBorderPoint);
			}

			// aPoly[0] is the apex and gets the border action on the side it points to. The other
			// two vertices get corner actions. An edge value outside these four cases adds no
			// vertex markers.
			switch(PolyShape.Edge)
			{
				case AlfaEdgeDirection.Top:
					markers[n++] = new AlfaDiagramObjectMarker(aPoly[0], StandardDiagramObjectActions.MoveItemTopBorder);
					markers[n++] = new AlfaDiagramObjectMarker(aPoly[1], StandardDiagramObjectActions.MoveItemBottomRightCorner);
					markers[n++] = new AlfaDiagramObjectMarker(aPoly[2], StandardDiagramObjectActions.MoveItemBottomLeftCorner);
					break;
				case AlfaEdgeDirection.Right:
					markers[n++] = new AlfaDiagramObjectMarker(aPoly[0], StandardDiagramObjectActions.MoveItemRightBorder);
					markers[n++] = new AlfaDiagramObjectMarker(aPoly[1], StandardDiagramObjectActions.MoveItemBottomLeftCorner);
					markers[n++] = new AlfaDiagramObjectMarker(aPoly[2], StandardDiagramObjectActions.MoveItemTopLeftCorner);
					break;
				case AlfaEdgeDirection.Bottom:
					markers[n++] = new AlfaDiagramObjectMarker(aPoly[0], StandardDiagramObjectActions.MoveItemBottomBorder);
					markers[n++] = new AlfaDiagramObjectMarker(aPoly[1], StandardDiagramObjectActions.MoveItemTopLeftCorner);
					markers[n++] = new AlfaDiagramObjectMarker(aPoly[2], StandardDiagramObjectActions.MoveItemTopRightCorner);
					break;
				case AlfaEdgeDirection.Left:
					markers[n++] = new AlfaDiagramObjectMarker(aPoly[0], StandardDiagramObjectActions.MoveItemLeftBorder);
					markers[n++] = new AlfaDiagramObjectMarker(aPoly[1], StandardDiagramObjectActions.MoveItemTopRightCorner);
					markers[n++] = new AlfaDiagramObjectMarker(aPoly[2], StandardDiagramObjectActions.MoveItemBottomRightCorner);
					break;
			}
			
			markersNumber = n;
		}

		public override void Resize(AlfaDPoint point, bool bShiftKey)
		{
			// An edge value outside the four cases leaves the double border as it is.
			if (action == StandardDiagramObjectActions.MoveDoubleBorderPoint)
			{
				switch(PolyShape.Edge)
				{
					case AlfaEdgeDirection.Top:
						// Anything left of the first quarter of the width clears the border. For
						// example, with Left 100 and Width 80 the threshold is 120, so a point at
						// X 110 gives 0.
						if (point.X < opBox.Left + opBox.Width / 4)
						{
							NodeShape.DoubleBorderSize = 0;
						}
						else
						{
							// Measured against the edge from vertex 2 to the apex.
							NodeShape.DoubleBorderSize = 
								PolyShape.GetPossibleDoubleBorder(2, 0, point);
						}
						break;
					case AlfaEdgeDirection.Bottom:
						if (point.X < opBox.Left + opBox.Width / 4)
						{
							NodeShape.DoubleBorderSize = 0;
						}
						else
						{
							// Measured against the edge from vertex 1 to the apex.
							NodeShape.DoubleBorderSize = 
								PolyShape.GetPossibleDoubleBorder(1, 0, point);
						}
						break;
					case AlfaEdgeDirection.Right:
						if (point.X < opBox.Left)
						{
							NodeShape.DoubleBorderSize = 0;
						}
						else
						{
							// The border is the horizontal distance into the box, capped by the
							// shape's maximum and truncated to int. For example, Left 100, X 112.7
							// and a maximum of 20 give 12.
							NodeShape.DoubleBorderSize = (int)Math.Min(point.X - opBox.Left, PolyShape.GetMaxDoubleBorder());
						}
						break;
					case AlfaEdgeDirection.Left:
						if (point.X < opBox.Left)
						{
							NodeShape.DoubleBorderSize = 0;
						}
						else
						{
							// Measured against the edge from the apex to vertex 1.
							NodeShape.DoubleBorderSize = 
								PolyShape.GetPossibleDoubleBorder(0, 1, point);
						}
						break;
				}
			}
			else
			{
				base.Resize(point, bShiftKey);
			}
		}
	}
}

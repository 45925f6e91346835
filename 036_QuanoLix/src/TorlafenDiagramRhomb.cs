/*
 * Defines a four-vertex diamond node built on the polygonal base, with its own name, toolbox
 * resources and shape. The vertex markers take their positions from the shape's polygon, and
 * dragging the double-border marker sets the border width from the pointer.
 */
using System;

namespace QuanoLix
{
	public class AlfaDiagramRhomb: AlfaDiagramPolygonalObject
	{
		public static AlfaDiagramObjectCreateAction CreateAction
		{
			get
			{
				return new AlfaDiagramObjectCreateAction("Resources.Rhomb.bmp", "Resources.Rhomb.cur", Name);
			}
		}

		public new static string Name
		{
			get
			{
				return "Rhomb";
			}
		}

		public new static string ShortName
		{
			get
			{
				return "RM";
			}
		}

		public AlfaDiagramRhomb()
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
			return "Rhomb";
		}

		protected override AlfaDiagramObjectShape CreateShape()
		{
			return new AlfaDiagramRhombShape();
		}

		/// <summary>
		/// The optional double-border marker comes first. It is followed by the vertices in polygon
		/// order, acting as left, top, right and bottom border handles, so markersNumber ends at 4
		/// or 5. A null polygon leaves no markers and markersNumber unchanged.
		/// </summary>
		public override void CreateMarkers()
		{
			// Clears ten slots so that markers from an earlier call do not linger past the new
			// count.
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

			markers[n++] = new AlfaDiagramObjectMarker(aPoly[0], StandardDiagramObjectActions.MoveItemLeftBorder);
			markers[n++] = new AlfaDiagramObjectMarker(aPoly[1], StandardDiagramObjectActions.MoveItemTopBorder);
			markers[n++] = new AlfaDiagramObjectMarker(aPoly[2], StandardDiagramObjectActions.MoveItemRightBorder);
			markers[n++] = new AlfaDiagramObjectMarker(aPoly[3], StandardDiagramObjectActions.MoveItemBottomBorder);

			markersNumber = n;
		}

		public override void Resize(AlfaDPoint point, bool bShiftKey)
		{
			if (action == StandardDiagramObjectActions.MoveDoubleBorderPoint)
			{
				// Dragging left of the box removes the double border. Otherwise the width is
				// computed against the edge between vertices 0 and 1, the left and top vertices.
				if (point.X < opBox.Left)
				{
					NodeShape.DoubleBorderSize = 0;
				}
				else
				{
					NodeShape.DoubleBorderSize = 
						PolyShape.GetPossibleDoubleBorder(0, 1, point);
				}
			}
			else
			{
				base.Resize(point, bShiftKey);
			}
		}
	}
}

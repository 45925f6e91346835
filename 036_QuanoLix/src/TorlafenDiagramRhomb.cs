using System;

namespace QuanoLix
{
	public class TorlafenDiagramRhomb: TorlafenDiagramPolygonalObject
	{
		public static TorlafenDiagramObjectCreateAction CreateAction
		{
			get
			{
				return new TorlafenDiagramObjectCreateAction("Resources.Rhomb.bmp", "Resources.Rhomb.cur", Name);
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

		public TorlafenDiagramRhomb()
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

		protected override TorlafenDiagramObjectShape CreateShape()
		{
			return new TorlafenDiagramRhombShape();
		}

		/// <summary>
		/// Marker layout: an optional double-border handle first, then the four vertices in the
		/// order left, top, right, bottom. At most 5 of the 10 cleared slots are used.
		/// </summary>
		public override void CreateMarkers()
		{
			Array.Clear(markers, 0, 10);

			int		n = 0;

			TorlafenDPoint[] aPoly = PolyShape.GetPolygonPoints(PolyShape.Box);

			if (aPoly == null)
			{
				return;
			}

			if (NodeShape.BoxDoubleBorder)
			{
				markers[n++] = new TorlafenDiagramObjectMarker(PolyShape.DoubleBorderMarkerPoint, StandardDiagramObjectActions.MoveDoubleBorderPoint);
			}

			markers[n++] = new TorlafenDiagramObjectMarker(aPoly[0], StandardDiagramObjectActions.MoveItemLeftBorder);
			markers[n++] = new TorlafenDiagramObjectMarker(aPoly[1], StandardDiagramObjectActions.MoveItemTopBorder);
			markers[n++] = new TorlafenDiagramObjectMarker(aPoly[2], StandardDiagramObjectActions.MoveItemRightBorder);
			markers[n++] = new TorlafenDiagramObjectMarker(aPoly[3], StandardDiagramObjectActions.MoveItemBottomBorder);

			markersNumber = n;
		}

		public override void Resize(TorlafenDPoint point, bool bShiftKey)
		{
			if (action == StandardDiagramObjectActions.MoveDoubleBorderPoint)
			{
				// Dragging left of the box removes the double border. Otherwise its size is
				// limited by the edge from vertex 0 to vertex 1.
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

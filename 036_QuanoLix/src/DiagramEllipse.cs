/*
 * AlfaDiagramEllipse is a box-based diagram object with an elliptic shape. Its constructor marks
 * the shape non-rectangular and centres the text, and CreateShape supplies the ellipse shape. It
 * places resize markers at the midpoints of the box edges, plus an optional double-border marker,
 * and computes the device rectangle used for GDI drawing during an operation. AlfaDiagramCircle
 * keeps the box square while it is being created and resizes symmetrically around the box centre.
 */
using System.Drawing;
using MibeNor;

namespace QuanoLix
{
	/// <summary>
	/// This object differs from simple rectangle object only in its shape.
	/// It is drawn using FillEllipse method instead of FillRectangle.
	/// </summary>
	public class AlfaDiagramEllipse : AlfaDiagramRectObj
	{		
		public static AlfaDiagramObjectCreateAction CreateAction { get { return new AlfaDiagramObjectCreateAction("Resources.Ellipse.bmp", "Resources.Ellipse.cur", "Ellipse"); } }
		public static string Name { get { return "Ellipse"; } }
		public static string ShortName { get { return "E"; } }

		public AlfaDiagramEllipse()
		{
			NodeShape.BoxNonRectangular = true;
			NodeShape.TextAttr.HorAlign = HorAlignment.Center;
		}

		public override string ObjectName
		{
			get { return Name; }
		}
		public override string ObjectNameShort
		{
			get { return ShortName; }
		}

		public override string GetDesignNamePrefix()
		{
			return "Ellipse";
		}

		protected override AlfaDiagramObjectShape CreateShape()
		{
			return new AlfaDiagramEllipseShape();
		}

		/// <summary>
		/// The first ten slots are cleared so that no stale markers remain. The double-border
		/// marker goes first when BoxDoubleBorder is set, giving five markers, or four without it.
		/// Its offset is capped at half the smaller side minus 1. For example, a 40x20 box with
		/// DoubleBorderSize 15 gives min(15, 9) = 9, so the marker sits at Left+9.
		/// </summary>
		public override void CreateMarkers()
		{
			System.Array.Clear(markers, 0, 10);

			int n = 0;
			AlfaDPoint point = AlfaDPoint.Empty;
			AlfaDRect box = NodeShape.Box;

			if (NodeShape.BoxDoubleBorder)
			{
				double s = System.Math.Min(NodeShape.DoubleBorderSize, System.Math.Min(box.Width, box.Height) / 2 - 1);
				point = new AlfaDPoint(box.Left + s, box.CenterY);
				markers[n++] = new AlfaDiagramObjectMarker(point, StandardDiagramObjectActions.MoveDoubleBorderPoint);
			}

			point = new AlfaDPoint(box.CenterX, box.Top);
			markers[n++] = new AlfaDiagramObjectMarker(point, StandardDiagramObjectActions.MoveItemTopBorder);
 
			point = new AlfaDPoint(box.Left, box.CenterY);
			markers[n++] = new AlfaDiagramObjectMarker(point, StandardDiagramObjectActions.MoveItemLeftBorder);

			point = new AlfaDPoint(box.Right, box.CenterY);
			markers[n++] = new AlfaDiagramObjectMarker(point, StandardDiagramObjectActions.MoveItemRightBorder);

			point = new AlfaDPoint(box.CenterX, box.Bottom);
			markers[n++] = new AlfaDiagramObjectMarker(point, StandardDiagramObjectActions.MoveItemBottomBorder);

			markersNumber = n;
		}

		/// <summary>
		/// During MoveDoubleBorderPoint the rectangle is the shape's inner double-border rectangle,
		/// worked out from the box with the shadow size removed from width and height. Otherwise it
		/// is the normalised operation box. The device rectangle is then grown by one unit in width
		/// and in height.
		/// </summary>
		public Rectangle GetEllipseRectangleForGdiOp()
		{
			AlfaDRect devBox = AlfaDRect.Empty;
			double devRoundSize = 0.0;
			if (action == StandardDiagramObjectActions.MoveDoubleBorderPoint)
			{
				AlfaDRect box = new AlfaDRect(NodeShape.Box);
				if (NodeShape.Shadow)
				{
					box.Width -= state.ShadowSize;
					box.Height -= state.ShadowSize;
				}
				NodeShape.GetDoubleBorderRectangleAndRoundSize(ref box, ref devBox, ref devRoundSize);
			}
			else
			{
				devBox = opBox.Normalized();
				devRoundSize = NodeShape.RoundSize;
			}
			Rectangle rect = state.ToDevRect(devBox);
			rect.Width++; rect.Height++;
			return rect;
		}
	}

	/// <summary>
	/// This object differs from base class DiagramEllipse only in its resizing logic.
	/// It is drawn using FillEllipse method instead of FillRectangle.
	/// </summary>
	public class AlfaDiagramCircle : AlfaDiagramEllipse
	{		
		public static AlfaDiagramObjectCreateAction CreateAction { get { return new AlfaDiagramObjectCreateAction("Resources.Circle.bmp", "Resources.Circle.cur", "Circle"); } }
		public static string Name { get { return "Circle"; } }

		public AlfaDiagramCircle()
		{
		}

		public override string ObjectName
		{
			get { return Name; }
		}
		public override string GetDesignNamePrefix()
		{
			return "Circle";
		}
		/// <summary>
		/// Without Shift, the axis the pointer moved further along from the top-left corner sets
		/// both sides, which gives a square. Example: from (10,10) to (50,30), 40 is greater than
		/// 20, so Right=50 and Bottom=10+40=50. With Shift held, the box is left as it is here.
		/// </summary>
		public override void ContinueCreateStep( AlfaDPoint point, bool bShiftKey )
		{
			if( !bShiftKey )
			{
				if( System.Math.Abs(point.X - opBox.Left) > System.Math.Abs(point.Y - opBox.Top) )
				{
					opBox.Right = point.X;
					opBox.Bottom = opBox.Top + (opBox.Right - opBox.Left);
				}
				else
				{
					opBox.Bottom = point.Y;
					opBox.Right = opBox.Left + (opBox.Bottom - opBox.Top);
				}
			}
		}

		/// <summary>
		/// Each border drag keeps the centre fixed and sets all four sides from the distance
		/// between the centre and the dragged edge. Example: centre (50,50) with the right edge
		/// dragged to 70 gives sizeX 20, so the box runs from 30 to 70 on both axes. A
		/// double-border drag to the left of the box sets the size to 0. Otherwise it uses the same
		/// half-side-minus-1 cap as CreateMarkers, truncated to int. bShiftKey is not read.
		/// </summary>
		public override void Resize( AlfaDPoint point, bool bShiftKey )
		{
			double centerX = opBox.CenterX;
			double centerY = opBox.CenterY;
		  
			if( action == StandardDiagramObjectActions.MoveItemLeftBorder )
			{
				opBox.Left = point.X;
				double sizeX = centerX - opBox.Left;
				opBox.Left = centerX - sizeX;
				opBox.Right = centerX + sizeX;
				opBox.Top = centerY - sizeX;
				opBox.Bottom = centerY + sizeX;
			}
			else if( action == StandardDiagramObjectActions.MoveItemRightBorder )
			{
				opBox.Right = point.X;
				double sizeX = opBox.Right - centerX;
				opBox.Left = centerX - sizeX;
				opBox.Top = centerY - sizeX;
				opBox.Bottom = centerY + sizeX;
			}
			else if( action == StandardDiagramObjectActions.MoveItemTopBorder )
			{
				opBox.Top = point.Y;
				double sizeX = centerY - opBox.Top;
				opBox.Left = centerX - sizeX;
				opBox.Right = centerX + sizeX;
				opBox.Bottom = centerY + sizeX;
			}
			else if( action == StandardDiagramObjectActions.MoveItemBottomBorder )
			{
				opBox.Bottom = point.Y;
				double sizeX = opBox.Bottom - centerY;
				opBox.Left = centerX - sizeX;
				opBox.Right = centerX + sizeX;
				opBox.Top = centerY - sizeX;
			}
			else if( action == StandardDiagramObjectActions.MoveDoubleBorderPoint )
			{
				if( point.X < opBox.Left )
				{
					NodeShape.DoubleBorderSize = 0;
				}
				else
				{
					NodeShape.DoubleBorderSize = (int)System.Math.Min(point.X - opBox.Left, System.Math.Min(opBox.Width, opBox.Height) / 2 - 1);
				}
			}
		}
	}
}

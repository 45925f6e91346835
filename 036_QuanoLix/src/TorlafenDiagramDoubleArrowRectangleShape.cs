/*
 * Builds a six-point polygon shaped like a band with a pointed tip at one end and a notch at the
 * other. The edge field chooses whether the tip points left or right, and arrowLen sets how far
 * the tip and notch reach in from the box sides. Each constructor binds shapePoints to the points
 * array, so CreatePolygonPoints refills the polygon exposed through shapePoints, while
 * CreateExternalPolygonPoints fills a fresh array instead. The text rectangle, the marker point
 * and the maximum double border all read points, so they assume it holds the polygon for the
 * current box.
 */
using System;
using System.ComponentModel;
using System.Xml;
namespace QuanoLix
{
	public class AlfaDiagramDoubleArrowRectangleShape : AlfaDiagramPolygonalShape
	{
		/// <summary>
		/// Reused vertex storage, filled by FillPolygonPoints: index 0 is the tip, 3 is the notch,
		/// and edges 2-3 and 3-4 form the notch sides.
		/// </summary>
		protected AlfaDPoint[] points = new AlfaDPoint[6];

		public AlfaDiagramDoubleArrowRectangleShape()
		{
			// With arrowLen 0 the tip and notch lie on the box sides, so a new shape starts as a
			// plain rectangle pointing right.
			TextAttr.HorAlign = HorAlignment.Center;
			edge = AlfaEdgeDirection.Right;
			arrowLen = 0.0;
			shapePoints = points;
		}

		public AlfaDiagramDoubleArrowRectangleShape(AlfaDiagramDrawState aState) : base(aState)
		{
			TextAttr.HorAlign = HorAlignment.Center;
			edge = AlfaEdgeDirection.Right;
			arrowLen = 0.0;
			shapePoints = points;
		}

		public AlfaDiagramDoubleArrowRectangleShape(AlfaDiagramDoubleArrowRectangleShape aShape) : base(aShape)
		{
			// shapePoints must refer to this instance's own points array, because
			// CreatePolygonPoints writes into points.
			shapePoints = points;
		}

		public override string GetPolygonalType()
		{
			return AlfaDiagramDoubleArrowRect.ShortName;
		}

		protected override void Reset()
		{
			base.Reset();
			arrowLen = 0.0;
			edge = AlfaEdgeDirection.Right;
		}

		protected override void ReadXmlAttributes(XmlReader reader)
		{
			base.ReadXmlAttributes(reader);
			string attribute = reader.GetAttribute("EdgeDirection");
			if (attribute != null)
			{
				// The enum converter parses the stored name; an unrecognised name throws rather
				// than keeping the old direction.
				edge = (AlfaEdgeDirection)TypeDescriptor.GetConverter(edge).ConvertFrom(attribute);
			}
			attribute = reader.GetAttribute("ArrowLength");
			if (attribute != null)
			{
				arrowLen = XmlConvert.ToDouble(attribute);
			}
		}

		protected override void WriteXmlAttributes(AlfaXmlWriter writer)
		{
			base.WriteXmlAttributes(writer);
			((XmlWriter)writer).WriteAttributeString("EdgeDirection", (string)TypeDescriptor.GetConverter(edge).ConvertTo(edge, typeof(string)));
			((XmlWriter)writer).WriteAttributeString("ArrowLength", XmlConvert.ToString(arrowLen));
		}

		protected override void ReadXmlElement(XmlReader reader)
		{
			base.ReadXmlElement(reader);
		}

		protected override void WriteXmlElements(AlfaXmlWriter writer)
		{
			base.WriteXmlElements(writer);
		}

		public override object Clone()
		{
			AlfaDiagramDoubleArrowRectangleShape clone = new AlfaDiagramDoubleArrowRectangleShape(this);
			clone.CloneObjects();
			return clone;
		}

		public override void PutIntoBuffer(AlfaBuffer buffer)
		{
			base.PutIntoBuffer(buffer);
			int version = 500;
			buffer.Put(version);
			// The edge is narrowed to a byte and stored as an int; GetFromBuffer reads the
			// version, edge and length back in this order.
			buffer.Put((int)(byte)edge);
			buffer.Put(arrowLen);
		}

		public override void GetFromBuffer(AlfaBuffer buffer)
		{
			base.GetFromBuffer(buffer);
			buffer.GetInt();
			edge = (AlfaEdgeDirection)(byte)buffer.GetInt();
			arrowLen = buffer.GetDouble();
		}

		protected override void CreatePolygonPoints(AlfaDRect rect)
		{
			FillPolygonPoints(points, rect);
		}

		/// <summary>
		/// Example for Right with box 0..100 by 0..40 and arrowLen 10: tip (100,20), (90,40),
		/// (0,40), notch (10,20), (0,0), (90,0). Any other edge value leaves points untouched.
		/// </summary>
		protected override void FillPolygonPoints(AlfaDPoint[] points, AlfaDRect rect)
		{
			switch (edge)
			{
			case AlfaEdgeDirection.Left:
				points[0].X = rect.Left;
				points[0].Y = rect.CenterY;
				points[1].X = rect.Left + arrowLen;
				points[1].Y = rect.Top;
				points[2] = rect.TopRight;
				points[3].X = rect.Right - arrowLen;
				points[3].Y = rect.CenterY;
				points[4] = rect.BottomRight;
				points[5].X = rect.Left + arrowLen;
				points[5].Y = rect.Bottom;
				break;
			case AlfaEdgeDirection.Right:
				points[0].X = rect.Right;
				points[0].Y = rect.CenterY;
				points[1].X = rect.Right - arrowLen;
				points[1].Y = rect.Bottom;
				points[2] = rect.BottomLeft;
				points[3].X = rect.Left + arrowLen;
				points[3].Y = rect.CenterY;
				points[4] = rect.TopLeft;
				points[5].X = rect.Right - arrowLen;
				points[5].Y = rect.Top;
				break;
			}
		}

		public override AlfaDPoint[] CreateExternalPolygonPoints(AlfaDRect rect)
		{
			AlfaDPoint[] array = new AlfaDPoint[6];
			FillPolygonPoints(array, rect);
			return array;
		}

		public override bool GetTextRectangle(AlfaDRect rect, ref AlfaDRect result)
		{
			double penInflation = PenInflation();
			// Fills points for this rect before the double-border branch inflates that polygon.
			CreatePolygonPoints(rect);
			double arrowLength = arrowLen;
			if (BoxDoubleBorder)
			{
				double realDoubleBorder = RealDoubleBorder;
				AlfaDPoint[] innerPoints = InflatePolygonPoints(0.0 - realDoubleBorder);
				if (innerPoints == null)
				{
					return false;
				}
				if (!GetBoundedRectangle(innerPoints, ref rect))
				{
					return false;
				}
				if (rect.Height <= 0.0 || rect.Width <= 0.0)
				{
					return false;
				}
				// Uses the inner polygon's own tip depth, measured as the horizontal span between
				// inner points 1 and 0.
				arrowLength = Math.Abs(innerPoints[1].X - innerPoints[0].X);
			}
			if (state != null && state.UsePenWidthForTexts)
			{
				rect.Inflate(0.0 - penInflation, 0.0 - penInflation);
			}
			rect.Normalize();
			// Converts the font size from points to millimetres, then adds 0.5 plus a margin of 2.
			// For example, size 10 gives about 3.53 + 0.5 + 2 = 6.03.
			double textHeight = TextAttr.Size * 25.4 / 72.0 + 0.5;
			textHeight += 2.0;
			bool heightReduced = false;
			if (rect.Height < textHeight)
			{
				textHeight = rect.Height - 1.0;
				heightReduced = true;
			}
			if (textHeight < 1.0)
			{
				return false;
			}
			if (!heightReduced)
			{
				// Normal case: the text box spans the middle half of the height and is inset by
				// the full arrow on the notch side and half of it on the tip side. For example,
				// 0..100 by 0..40 with depth 10 pointing right gives (10,10)-(95,30), whose height
				// of 20 fits.
				switch (edge)
				{
				case AlfaEdgeDirection.Left:
					result.TopLeft = new AlfaDPoint(rect.Left + arrowLength / 2.0, rect.Top + rect.Height / 4.0);
					result.BottomRight = new AlfaDPoint(rect.Right - arrowLength, rect.Bottom - rect.Height / 4.0);
					break;
				case AlfaEdgeDirection.Right:
					result.TopLeft = new AlfaDPoint(rect.Left + arrowLength, rect.Top + rect.Height / 4.0);
					result.BottomRight = new AlfaDPoint(rect.Right - arrowLength / 2.0, rect.Bottom - rect.Height / 4.0);
					break;
				}
				if (result.Width < 1.0 || result.Height < 1.0)
				{
					return false;
				}
				if (result.Height >= textHeight)
				{
					return true;
				}
			}
			// Fallback: a horizontal line at the edge of a centred band textHeight tall, running
			// from the notch side toward the tip. It is then cut by the slanted tip edge from
			// points 5 to 0.
			AlfaDiagramLineSegmentShape textLine = new AlfaDiagramLineSegmentShape(state);
			AlfaDPoint intersection = AlfaDPoint.Empty;
			switch (edge)
			{
			case AlfaEdgeDirection.Left:
				textLine.Start = new AlfaDPoint(rect.Right - arrowLength, (rect.Top + rect.Bottom + textHeight) / 2.0);
				textLine.End = new AlfaDPoint(rect.Left, (rect.Top + rect.Bottom + textHeight) / 2.0);
				break;
			case AlfaEdgeDirection.Right:
				textLine.Start = new AlfaDPoint(rect.Left + arrowLength, (rect.Top + rect.Bottom - textHeight) / 2.0);
				textLine.End = new AlfaDPoint(rect.Right, (rect.Top + rect.Bottom - textHeight) / 2.0);
				break;
			default:
				return false;
			}
			double savedArrowLen = arrowLen;
			// Temporarily swaps in the possibly inner arrow depth so that points describe this
			// rect. The field is restored afterwards, but points keep the rect's polygon.
			arrowLen = arrowLength;
			CreatePolygonPoints(rect);
			arrowLen = savedArrowLen;
			if (!new AlfaDiagramLineSegmentShape(state)
			{
				Start = points[5],
				End = points[0]
			}.GetIntersectionPoint(textLine, false, ref intersection))
			{
				return false;
			}
			switch (edge)
			{
			case AlfaEdgeDirection.Left:
				result.TopLeft = new AlfaDPoint(intersection.X, (rect.Top + rect.Bottom - textHeight) / 2.0);
				result.BottomRight = textLine.Start;
				break;
			case AlfaEdgeDirection.Right:
				result.TopLeft = textLine.Start;
				result.BottomRight = new AlfaDPoint(intersection.X, (rect.Top + rect.Bottom + textHeight) / 2.0);
				break;
			}
			return true;
		}

		public override bool SetPointIntoObject(ref AlfaDPoint point)
		{
			if (base.SetPointIntoObject(ref point))
			{
				// Snaps the accepted point to the box centre shifted half an arrow toward the tip.
				// For example, centre (50,20) with arrowLen 10 pointing right gives (55,20).
				AlfaDPoint center = box.Center;
				if (edge == AlfaEdgeDirection.Right)
				{
					center.X += arrowLen / 2.0;
				}
				else
				{
					center.X -= arrowLen / 2.0;
				}
				center.Round();
				point = center;
				return true;
			}
			return false;
		}

		public override AlfaDPoint DoubleBorderMarkerPoint
		{
			get
			{
				// Starts at the middle of the box's left side. It then shifts right by
				// doubleBorder divided by the sine of the left-hand slanted edge's angle, and for
				// Right also by the notch depth. The shift is skipped when that sine is 0.
				AlfaDPoint result = new AlfaDPoint(box.Left, box.CenterY);
				double doubleBorder = RealDoubleBorder;
				switch (edge)
				{
				case AlfaEdgeDirection.Left:
				{
					double sinLeft = Math.Sin(LineAngle(ref points[0], ref points[1]));
					if (sinLeft != 0.0)
					{
						result.X += doubleBorder / sinLeft;
					}
					break;
				}
				case AlfaEdgeDirection.Right:
				{
					double sinRight = Math.Sin(LineAngle(ref points[2], ref points[3]));
					result.X += arrowLen;
					if (sinRight != 0.0)
					{
						result.X += doubleBorder / sinRight;
					}
					break;
				}
				}
				return result;
			}
		}

		public override double GetMaxDoubleBorder()
		{
			if (shapePoints == null)
			{
				return 0.0;
			}
			if (shapePoints.Length == 0)
			{
				return 0.0;
			}
			// Half the smallest of three distances, less 1: point 1 to the notch edge line, the
			// tip to the far corner, and the box height. For example, 100 by 40 with depth 10
			// gives min(80.5, 100, 40) / 2 - 1 = 19.
			return Math.Min(DistanceToLine(ref points[2], ref points[3], ref points[1]), Math.Min(Math.Abs(points[0].X - points[2].X), Math.Abs(points[1].Y - points[4].Y))) / 2.0 - 1.0;
		}
	}
}

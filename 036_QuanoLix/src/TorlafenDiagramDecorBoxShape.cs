using System;
using System.Collections.Generic;
using System.Drawing;

namespace QuanoLix
{
	/// <summary>
	/// A label box that may be tied to a link. It draws a leader from its side to the nearest point
	/// on that link.
	/// </summary>
	public class TorlafenDiagramDecorBoxShape : TorlafenDiagramNodeShape
	{
		TorlafenDiagramLinkShape attachedTo = null;
		TorlafenDiagramTiePosition tieInfo;

		public TorlafenDiagramDecorBoxShape()
		{
		}

		public TorlafenDiagramDecorBoxShape(TorlafenDiagramDrawState aState) : base(aState)
		{
		}

		public TorlafenDiagramDecorBoxShape(TorlafenDiagramDecorBoxShape aShape) : base(aShape)
		{
			// The link and tie position are shared with the source, not copied.
			attachedTo = aShape.attachedTo;
			tieInfo = aShape.tieInfo;
		}

		public override object Clone()
		{
			TorlafenDiagramDecorBoxShape shape = new TorlafenDiagramDecorBoxShape(this);
			shape.CloneObjects();
			return shape;
		}

		public TorlafenDiagramLinkShape AttachedTo
		{
			get { return attachedTo; }
			set { attachedTo = value; }
		}

		public TorlafenDiagramTiePosition TieInfo
		{
			get { return tieInfo; }
			set { tieInfo = value; }
		}

		public override void Draw()
		{
		  // An empty label draws neither the box nor its leader.
		  if (Text == "")
				return;

		  // Empty colours are replaced with defaults only for this call. The finally block
		  // restores the caller's values even if drawing throws.
		  Color pc = PenAttr.Color;
		  Color bc = BackColor;

		  try
		  {
			if (PenAttr.Color == Color.Empty)
			{
			  PenAttr.Color = Color.Silver;
			}
			if (BackColor == Color.Empty)
			{
			  BackColor = Color.White;
			}

			base.Draw ();

			if (attachedTo != null)
			{
				DrawLinkDecorationConnection (attachedTo);
			}
		  }
		  finally
		  {
		    PenAttr.Color = pc;
		    BackColor = bc;
		  }
		}

		public override void RenderHtml5Svg()
		{
		  if (Text == "")
				return;

		  // Defaults apply only while rendering, as in Draw.
		  Color pc = PenAttr.Color;
		  Color bc = BackColor;

		  try
		  {
			if (PenAttr.Color == Color.Empty)
			{
			  PenAttr.Color = Color.Silver;
			}
			if (BackColor == Color.Empty)
			{
			  BackColor = Color.White;
			}

			base.RenderHtml5Svg();
			if (attachedTo != null)
			{
				DrawLinkDecorationConnection (attachedTo);
			}
		  }
		  finally
		  {
		    PenAttr.Color = pc;
		    BackColor = bc;
		  }
		}

		public bool GetLinkDecorationPoint (TorlafenDiagramLinkShape aLink,
		  out TorlafenDPoint aPoint)
		{
			aPoint = TorlafenDPoint.Empty;

			if (!GetSimpleLinkDecorationPoint (aLink, ref aPoint))
				return false;
			// A point inside the box gives no visible leader, so it counts as no decoration point.
			// The same test is made before drawing.
			if (Contains(aPoint, true))
				return false;
			return true;
		}

		void DrawLinkDecorationConnection (TorlafenDiagramLinkShape aLink)
		{
			TorlafenDPoint point = TorlafenDPoint.Empty;

			if (!GetSimpleLinkDecorationPoint (aLink, ref point))
				return;

			if (Contains (point, true))
				return;

			// The angled leader is tried first. The straight leader from the projected point is
			// only a fallback when no 45-degree ray from the box's side midpoints hits the link.
			if (DrawDecorationBoxLineSlant (aLink))
				return;

			DrawDecorationBoxLine (aLink, ref point);
		}

		bool GetSimpleLinkDecorationPoint (TorlafenDiagramLinkShape aLink, 
			ref TorlafenDPoint aPoint)
		{
			TorlafenDPoint center = Box.Center;

			TorlafenDiagramLineSegmentShape segment = 
				aLink.CreateSegmentShape (tieInfo);
			if (segment == null)
				return false;

			double a = SegmentLength (segment.Start, center);
			double b = SegmentLength (center, segment.End);
			double c = SegmentLength (segment.End, segment.Start);

			// A zero side means the center lies on an end point, or the segment has no length; the
			// Acos divisions below would divide by zero.
			if (a == 0 || b == 0 || c == 0)
				return false;

			double halfpi = Math.PI / 2.0;
			// Law of cosines: C is the angle at segment.End and B the angle at segment.Start of
			// the triangle start–center–end. A rounding error can push the ratio just outside [-1,
			// 1], and then Acos returns NaN and the comparisons below are false.
			double C = Math.Acos ((b * b + c * c - a * a) / (2.0 * b * c));
			double B = Math.Acos ((a * a + c * c - b * b) / (2.0 * a * c));
			double d = segment.Angle;
			double diff = 1.0;

			// When both base angles are at most 90 degrees, the center projects onto the segment
			// and a*cos(B) is the distance from Start to the foot of the perpendicular. Example:
			// Start (0,0), End (10,0), center (3,4) gives a=5, cos B=0.6, diff=3, so the point is
			// (3,0). Otherwise the segment midpoint is used.
			if (C <= halfpi && B <= halfpi)
				diff = a * Math.Cos(B);
			else
				diff = c / 2.0;

			aPoint = GetLinePoint (diff, d, segment.Start);
			return true;
		}

		void DrawDecorationBoxLine (TorlafenDiagramLinkShape aLink, ref TorlafenDPoint aPoint)
		{
			TorlafenDPoint center = Box.Center;

			TorlafenDiagramLineSegmentShape segment = new TorlafenDiagramLineSegmentShape (state);
			segment.Start = aPoint;
			segment.End = center;

			// The segment from the link point to the center is cut at the box outline, so the
			// leader stops at the box edge. Nothing is drawn if no outline point is found.
			if (!GetConnectionPoint (segment, false, ref aPoint))
				return;

			segment.End = aPoint;
			segment.PenAttr.Color = PenAttr.Color;
			segment.Draw ();
		}

		/// <summary>
		/// Same search as DrawDecorationBoxLineSlant, but it returns the points and draws nothing.
		/// All three points are Empty when no ray hits the link.
		/// </summary>
		public (TorlafenDPoint, TorlafenDPoint, TorlafenDPoint)
		  GetDecorationBoxSlantPoints(TorlafenDiagramLinkShape aLink, 
		  TorlafenDiagramDrawState aState)
		{
			TorlafenDPoint iPoint = TorlafenDPoint.Empty;
			TorlafenDPoint fromPoint = TorlafenDPoint.Empty;
			TorlafenDPoint FipStart = TorlafenDPoint.Empty;

			TorlafenDRect decBox = Box;
			TorlafenDPoint boxCenter = decBox.Center;

			TorlafenDPointArray linkPoints = new TorlafenDPointArray();
			// The first and last points come from GetStartPoint/GetEndPoint, not Points, so the
			// leader is tested against the line as drawn at the nodes.
			for (int i = 0; i < aLink.Points.Count; i++)
			{
				if (i == 0)
					linkPoints.Add (aLink.GetStartPoint (false));
				else if (i == (aLink.Points.Count - 1))
					linkPoints.Add (aLink.GetEndPoint (false));
				else
					linkPoints.Add (aLink.Points[i]);
			}

			TorlafenDRect occupied = linkPoints.OccupiedRectangle ();
			// Inflating by 2 makes the rays end past a link lying exactly on the box edge, so the
			// intersection test can still find it.
			occupied.Inflate (2, 2);

			List<CheckPoint> checkPoints = new List<CheckPoint> ();

			TorlafenDPoint dbPoint = TorlafenDPoint.Empty;
			dbPoint = new TorlafenDPoint (decBox.X + decBox.Width, boxCenter.Y);
			// The left and right side midpoints are tried first. Top and bottom are tried only
			// when neither gives a ray that hits the link.
			GetDecorBoxCheckPoints (ref occupied, ref dbPoint, 1, 4, 
				TorlafenRectanglePort.Right, checkPoints);

			dbPoint = new TorlafenDPoint (decBox.X, boxCenter.Y);
			GetDecorBoxCheckPoints (ref occupied, ref dbPoint, 3, 2, 
				TorlafenRectanglePort.Left, checkPoints);

			TorlafenDiagramLineSegmentShape testSeg = 
				new TorlafenDiagramLineSegmentShape (aState);
			TorlafenDiagramLineSegmentShape segment = 
				new TorlafenDiagramLineSegmentShape (aState);
			CheckPoint minCP = 
				GetDecorBoxMinCheckPoint (testSeg, segment, checkPoints, linkPoints);
			if (minCP == null)
			{
				checkPoints = new List<CheckPoint> ();
				dbPoint = new TorlafenDPoint (boxCenter.X, decBox.Y);
				GetDecorBoxCheckPoints (ref occupied, ref dbPoint, 2, 1, 
					TorlafenRectanglePort.Top, checkPoints);

				dbPoint = new TorlafenDPoint (boxCenter.X, 
					decBox.Y + decBox.Height);
				GetDecorBoxCheckPoints (ref occupied, ref dbPoint, 4, 3, 
					TorlafenRectanglePort.Bottom, checkPoints);

				minCP = GetDecorBoxMinCheckPoint (testSeg, segment, 
						checkPoints, linkPoints);
			}

			if (minCP != null)
			{
				fromPoint = minCP.From;
				iPoint = minCP.IPoint;

				// The leader first runs 2 units straight out of the chosen side before it turns
				// diagonally. This keeps the bend clear of the box outline.
				int percent = 2;
				FipStart = TorlafenDPoint.Empty;
				switch (minCP.Port)
				{
					case TorlafenRectanglePort.Top:
						FipStart = 
							new TorlafenDPoint (fromPoint.X, fromPoint.Y - percent);
						break;
					case TorlafenRectanglePort.Right:
						FipStart = 
							new TorlafenDPoint (fromPoint.X + percent, fromPoint.Y);
						break;
					case TorlafenRectanglePort.Bottom:
						FipStart = 
							new TorlafenDPoint (fromPoint.X, fromPoint.Y + percent);
						break;
					case TorlafenRectanglePort.Left:
						FipStart = 
							new TorlafenDPoint (fromPoint.X - percent, fromPoint.Y);
						break;
				}
			}

			return (fromPoint, iPoint, FipStart);
		}

		bool DrawDecorationBoxLineSlant (TorlafenDiagramLinkShape aLink)
		{
			TorlafenDRect decBox = Box;
			TorlafenDPoint boxCenter = decBox.Center;

			TorlafenDPointArray linkPoints = new TorlafenDPointArray ();
			for (int i = 0; i < aLink.Points.Count; i++)
			{
				if (i == 0)
					linkPoints.Add (aLink.GetStartPoint (false));
				else if (i == (aLink.Points.Count - 1))
					linkPoints.Add (aLink.GetEndPoint (false));
				else
					linkPoints.Add (aLink.Points[i]);
			}

			TorlafenDRect occupied = linkPoints.OccupiedRectangle ();
			occupied.Inflate (2, 2);

			List<CheckPoint> checkPoints = new List<CheckPoint> ();

			TorlafenDPoint dbPoint = TorlafenDPoint.Empty;
			dbPoint = new TorlafenDPoint (decBox.X + decBox.Width, boxCenter.Y);
			GetDecorBoxCheckPoints (ref occupied, ref dbPoint, 1, 4, 
				TorlafenRectanglePort.Right, checkPoints);

			dbPoint = new TorlafenDPoint (decBox.X, boxCenter.Y);
			GetDecorBoxCheckPoints (ref occupied, ref dbPoint, 3, 2, 
				TorlafenRectanglePort.Left, checkPoints);

			TorlafenDiagramLineSegmentShape testSeg = 
				new TorlafenDiagramLineSegmentShape (State);
			TorlafenDiagramLineSegmentShape segment = 
				new TorlafenDiagramLineSegmentShape (State);
			CheckPoint minCP = 
				GetDecorBoxMinCheckPoint (testSeg, segment, checkPoints, linkPoints);
			if (minCP == null)
			{
			  checkPoints = new List<CheckPoint> ();
			  dbPoint = new TorlafenDPoint (boxCenter.X, decBox.Y);
			  GetDecorBoxCheckPoints (ref occupied, ref dbPoint, 2, 1, 
				  TorlafenRectanglePort.Top, checkPoints);

			  dbPoint = new TorlafenDPoint (boxCenter.X, 
				  decBox.Y + decBox.Height);
			  GetDecorBoxCheckPoints (ref occupied, ref dbPoint, 4, 3, 
				  TorlafenRectanglePort.Bottom, checkPoints);

			  minCP = GetDecorBoxMinCheckPoint (testSeg, segment, 
				  checkPoints, linkPoints);
			}

			if (minCP != null)
			{
				TorlafenDPoint fromPoint = minCP.From;
				TorlafenDPoint iPoint = minCP.IPoint;

				int percent = 2;
				TorlafenDPoint FipStart = TorlafenDPoint.Empty;
				switch (minCP.Port)
				{
					case TorlafenRectanglePort.Top:
						FipStart = 
							new TorlafenDPoint (fromPoint.X, fromPoint.Y - percent);
						break;
					case TorlafenRectanglePort.Right:
						FipStart = 
							new TorlafenDPoint (fromPoint.X + percent, fromPoint.Y);
						break;
					case TorlafenRectanglePort.Bottom:
						FipStart = 
							new TorlafenDPoint (fromPoint.X, fromPoint.Y + percent);
						break;
					case TorlafenRectanglePort.Left:
						FipStart = 
							new TorlafenDPoint (fromPoint.X - percent, fromPoint.Y);
						break;
				}
				testSeg.PenAttr.Color = PenAttr.Color;
				testSeg.Start = fromPoint;
				testSeg.End = FipStart;
				testSeg.Draw ();

				testSeg.Start = FipStart;
				testSeg.End = iPoint;
				testSeg.Draw ();

				return true;
			}

			//True углов нет: Box много больше Link
			return false;
		}

		void GetDecorBoxCheckPoints (ref TorlafenDRect aLinkBox, ref TorlafenDPoint aDBPoint, 
			int aFirstQ, int aSecondQ, TorlafenRectanglePort aPort, List<CheckPoint> checkPoints)
		{
			double lby = aLinkBox.Y + aLinkBox.Height;

			// The point's place relative to the link box decides which diagonal rays can reach it.
			// Only quadrants named by aFirstQ or aSecondQ are added, so each side of the box casts
			// rays only outward.
			if (aDBPoint.X < aLinkBox.X)
			{
				if (aDBPoint.Y < aLinkBox.Y) //4 Q
				{
					if (aFirstQ == 4 || aSecondQ == 4)
						PushDecorBoxCheckPoint (ref aLinkBox, ref aDBPoint, 4, aPort, checkPoints);
				}
				else if (aDBPoint.Y > lby) //1 Q
				{
					if (aFirstQ == 1 || aSecondQ == 1)
						PushDecorBoxCheckPoint (ref aLinkBox, ref aDBPoint, 1, aPort, checkPoints);
				}
				else //4 and 1 Q
				{
					if (aFirstQ == 4 || aSecondQ == 4)
						PushDecorBoxCheckPoint (ref aLinkBox, ref aDBPoint, 4, aPort, checkPoints);
					if (aFirstQ == 1 || aSecondQ == 1)
						PushDecorBoxCheckPoint (ref aLinkBox, ref aDBPoint, 1, aPort, checkPoints);
				}
			}
			else if (aDBPoint.X > aLinkBox.X + aLinkBox.Width)
			{
				if (aDBPoint.Y < aLinkBox.Y) //3 Q
				{
					if (aFirstQ == 3 || aSecondQ == 3)
						PushDecorBoxCheckPoint (ref aLinkBox, ref aDBPoint, 1, aPort, checkPoints);
				}
				else if (aDBPoint.Y > lby) //2 Q
				{
					if (aFirstQ == 2 || aSecondQ == 2)
						PushDecorBoxCheckPoint (ref aLinkBox, ref aDBPoint, 2, aPort, checkPoints);
				}
				else //3 and 2 Q
				{
					if (aFirstQ == 3 || aSecondQ == 3)
						PushDecorBoxCheckPoint (ref aLinkBox, ref aDBPoint, 3, aPort, checkPoints);
					if (aFirstQ == 2 || aSecondQ == 2)
						PushDecorBoxCheckPoint (ref aLinkBox, ref aDBPoint, 2, aPort, checkPoints);
				}
			}
			else
			{
				if (aDBPoint.Y < aLinkBox.Y) //3 and 4 Q
				{
					if (aFirstQ == 4 || aSecondQ == 4)
						PushDecorBoxCheckPoint (ref aLinkBox, ref aDBPoint, 4, aPort, checkPoints);
					if (aFirstQ == 3 || aSecondQ == 3)
						PushDecorBoxCheckPoint (ref aLinkBox, ref aDBPoint, 3, aPort, checkPoints);
				}
				else if (aDBPoint.Y > lby) //2 and 1 Q
				{
					if (aFirstQ == 1 || aSecondQ == 1)
						PushDecorBoxCheckPoint (ref aLinkBox, ref aDBPoint, 1, aPort, checkPoints);
					if (aFirstQ == 2 || aSecondQ == 2)
						PushDecorBoxCheckPoint (ref aLinkBox, ref aDBPoint, 2, aPort, checkPoints);
				}
				else //4 and 1 and 3 and 2 Q
				{
				  if (aFirstQ == 4 || aSecondQ == 4)
				  {
					PushDecorBoxCheckPoint (ref aLinkBox, ref aDBPoint, 4, aPort, checkPoints);
				  }
				  if (aFirstQ == 1 || aSecondQ == 1)
				  {
					PushDecorBoxCheckPoint (ref aLinkBox, ref aDBPoint, 1, aPort, checkPoints);
				  }
				  if (aFirstQ == 2 || aSecondQ == 2)
				  {
					PushDecorBoxCheckPoint (ref aLinkBox, ref aDBPoint, 2, aPort, checkPoints);
				  }
				  if (aFirstQ == 3 || aSecondQ == 3)
				  {
					PushDecorBoxCheckPoint (ref aLinkBox, ref aDBPoint, 3, aPort, checkPoints);
				  }
				}
			}
		}

		void PushDecorBoxCheckPoint (ref TorlafenDRect aLinkBox, ref TorlafenDPoint aDBPoint, 
			int aQuadrant, TorlafenRectanglePort aPort, List<CheckPoint> checkPoints)
		{
			int inc = 1;

			CheckPoint cp;
			switch (aQuadrant)
			{
				default:
					return;

				// Each case casts a 45-degree ray from aDBPoint to the top or bottom edge of the
				// link box. The x offset equals the vertical distance, so with dbPoint (10,50) and
				// box top 20, case 1 gives (40,20) and case 2 gives (-20,20).
				case 1: //4 <-> 3 Q
					inc = -1;
					cp = new CheckPoint (aDBPoint.X + inc * (aLinkBox.Y - aDBPoint.Y), 
						aLinkBox.Y);
					cp.From = aDBPoint;
					cp.Port = aPort;
					checkPoints.Add (cp);
					break;

				case 2: //1 <-> 2 Q
					inc = 1;
					cp = new CheckPoint (aDBPoint.X + inc * (aLinkBox.Y - aDBPoint.Y),
						aLinkBox.Y);
					cp.From = aDBPoint;
					cp.Port = aPort;
					checkPoints.Add (cp);
					break;

				case 3: //3 <-> 2 Q
					inc = -1;
					cp = new CheckPoint (aDBPoint.X + inc * 
						(aLinkBox.Y + aLinkBox.Height - aDBPoint.Y),
						aLinkBox.Y + aLinkBox.Height);
					cp.From = aDBPoint;
					cp.Port = aPort;
					checkPoints.Add (cp);
					break;

				case 4: //4 <-> 1 Q
					inc = 1;
					cp = new CheckPoint (aDBPoint.X + inc * 
						(aLinkBox.Y + aLinkBox.Height - aDBPoint.Y),
						aLinkBox.Y + aLinkBox.Height);
					cp.From = aDBPoint;
					cp.Port = aPort;
					checkPoints.Add (cp);
					break;
			}
		}

		CheckPoint GetDecorBoxMinCheckPoint (TorlafenDiagramLineSegmentShape aTestSeg, 
			TorlafenDiagramLineSegmentShape aLinkSeg, List<CheckPoint> checkPoints, TorlafenDPointArray linkPoints)
		{
			// If nothing intersects, the result stays null and callers fall back to other sides or
			// to the straight leader.
			double min = double.MaxValue;
			CheckPoint minCP = null;

			foreach (CheckPoint cp in checkPoints)
			{
				aTestSeg.Start = cp.From;
				aTestSeg.End = cp.Point;
				// Every check ray is tested against every link segment. The nearest hit measured
				// from the box side wins, and its intersection is stored on the winning
				// CheckPoint.
				for (int i = 0; i < linkPoints.Count-1; i++)
				{
					aLinkSeg.Start = linkPoints[i];
					aLinkSeg.End = linkPoints[i+1];
					TorlafenDPoint iPoint = TorlafenDPoint.Empty;
					if (aTestSeg.GetStraightIntersectionPoint (aLinkSeg, false, true, ref iPoint))
					{
						double cd = aTestSeg.SegmentLength (aTestSeg.Start, iPoint);
						if (cd < min)
						{
							min = cd;
							minCP = cp;
							minCP.IPoint = iPoint;
						}
					}
				}
			}

			return minCP;
		}

		// private members
		class CheckPoint
		{
			public TorlafenDPoint Point;
			public TorlafenDPoint From;
			public TorlafenDPoint IPoint;
			public TorlafenRectanglePort Port = TorlafenRectanglePort.Top;

			public CheckPoint()
			{ }

			public CheckPoint (double x, double y)
			{
				Point = new TorlafenDPoint (x, y);
			}
		}
	}
}

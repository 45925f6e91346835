/*
 * Draws a text box tied to a diagram link, then joins the box to that link with a connector line.
 * Drawing or SVG rendering first paints the box through the base node shape. Unset pen and back
 * colors are replaced by silver and white for that call only. The box then asks the link for the
 * segment chosen by TieInfo and finds the point on it nearest the box center. If that point lies
 * outside the box, the connector is first tried as a short stub plus a 45-degree slant from a side
 * midpoint to the nearest crossing with the link's polyline. Otherwise a straight line runs from
 * that point to the box border; GetDecorationBoxSlantPoints returns the slant geometry without
 * drawing it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace QuanoLix
{
	public class AlfaDiagramDecorBoxShape : AlfaDiagramNodeShape
	{
		/// <summary>
		/// Link the connector is drawn to; while it is null, Draw and RenderHtml5Svg paint only the
		/// box.
		/// </summary>
		AlfaDiagramLinkShape attachedTo = null;
		/// <summary>
		/// Passed to the link's CreateSegmentShape to choose which segment of the link the
		/// connector aims at.
		/// </summary>
		AlfaDiagramTiePosition tieInfo;

		public AlfaDiagramDecorBoxShape()
		{
		}

		public AlfaDiagramDecorBoxShape(AlfaDiagramDrawState aState) : base(aState)
		{
		}

		public AlfaDiagramDecorBoxShape(AlfaDiagramDecorBoxShape aShape) : base(aShape)
		{
			attachedTo = aShape.attachedTo;
			tieInfo = aShape.tieInfo;
		}

		/// <summary>
		/// Built through the copy constructor, so the clone refers to the same attached link and
		/// tie position before CloneObjects runs on it.
		/// </summary>
		public override object Clone()
		{
			AlfaDiagramDecorBoxShape shape = new AlfaDiagramDecorBoxShape(this);
			shape.CloneObjects();
			return shape;
		}

		public AlfaDiagramLinkShape AttachedTo
		{
			get { return attachedTo; }
			set { attachedTo = value; }
		}

		public AlfaDiagramTiePosition TieInfo
		{
			get { return tieInfo; }
			set { tieInfo = value; }
		}

		public override void Draw()
		{
		  // A box with empty text is skipped entirely, connector included.
		  if (Text == "")
				return;

		  // The current colors are saved so the silver and white defaults last only for this call;
		  // the finally block restores them even if drawing throws.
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

			// The connector is drawn inside the try block because its segments copy PenAttr.Color,
			// so they get the silver default while it is still in place.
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
		  // Same flow as Draw, with base SVG rendering in place of base drawing; the connector
		  // still goes through DrawLinkDecorationConnection.
		  if (Text == "")
				return;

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

		/// <summary>
		/// Returns false when the link yields no segment or a triangle side is zero, and aPoint
		/// then stays Empty. It also returns false when the point falls inside this box, but aPoint
		/// then holds that point.
		/// </summary>
		public bool GetLinkDecorationPoint (AlfaDiagramLinkShape aLink,
		  out AlfaDPoint aPoint)
		{
			aPoint = AlfaDPoint.Empty;

			if (!GetSimpleLinkDecorationPoint (aLink, ref aPoint))
				return false;
			if (Contains(aPoint, true))
				return false;
			return true;
		}

		void DrawLinkDecorationConnection (AlfaDiagramLinkShape aLink)
		{
			AlfaDPoint point = AlfaDPoint.Empty;

			if (!GetSimpleLinkDecorationPoint (aLink, ref point))
				return;

			// A foot point inside the box means the link already passes through it, so no
			// connector is drawn.
			if (Contains (point, true))
				return;

			// The slanted connector is preferred; the straight line is drawn only when no slant
			// check line crosses the link.
			if (DrawDecorationBoxLineSlant (aLink))
				return;

			DrawDecorationBoxLine (aLink, ref point);
		}

		bool GetSimpleLinkDecorationPoint (AlfaDiagramLinkShape aLink, 
			ref AlfaDPoint aPoint)
		{
			AlfaDPoint center = Box.Center;

			AlfaDiagramLineSegmentShape segment = 
				aLink.CreateSegmentShape (tieInfo);
			if (segment == null)
				return false;

			// Triangle Start–center–End: a is the side Start–center, b is center–End and c is the
			// segment itself.
			double a = SegmentLength (segment.Start, center);
			double b = SegmentLength (center, segment.End);
			double c = SegmentLength (segment.End, segment.Start);

			// A zero side would divide by zero in the law-of-cosines terms below, for example when
			// the center sits exactly on a segment end.
			if (a == 0 || b == 0 || c == 0)
				return false;

			double halfpi = Math.PI / 2.0;
			// Law of cosines: C is the angle at End and B is the angle at Start.
			double C = Math.Acos ((b * b + c * c - a * a) / (2.0 * b * c));
			double B = Math.Acos ((a * a + c * c - b * b) / (2.0 * a * c));
			double d = segment.Angle;
			double diff = 1.0;

			// When both end angles are at most 90 degrees, the perpendicular from the center lands
			// inside the segment, at distance a·cos B from Start. Example: Start (0,0), End
			// (10,0), center (4,3) gives a=5 and cos B=0.8, so diff=4. Otherwise the midpoint
			// distance c/2 is used.
			if (C <= halfpi && B <= halfpi)
				diff = a * Math.Cos(B);
			else
				diff = c / 2.0;

			// The point lies diff units from Start along the segment angle d.
			aPoint = GetLinePoint (diff, d, segment.Start);
			return true;
		}

		void DrawDecorationBoxLine (AlfaDiagramLinkShape aLink, ref AlfaDPoint aPoint)
		{
			AlfaDPoint center = Box.Center;

			AlfaDiagramLineSegmentShape segment = new AlfaDiagramLineSegmentShape (state);
			segment.Start = aPoint;
			segment.End = center;

			// GetConnectionPoint on the line from the foot point to the box center supplies the
			// connector's end; if it fails, nothing is drawn.
			if (!GetConnectionPoint (segment, false, ref aPoint))
				return;

			segment.End = aPoint;
			segment.PenAttr.Color = PenAttr.Color;
			segment.Draw ();
		}

		/// <summary>
		/// Same search as DrawDecorationBoxLineSlant, returning (From, intersection, stub end)
		/// instead of drawing them. All three stay Empty when no check line crosses the link; the
		/// temporary segments use aState rather than State.
		/// </summary>
		public (AlfaDPoint, AlfaDPoint, AlfaDPoint)
		  GetDecorationBoxSlantPoints(AlfaDiagramLinkShape aLink, 
		  AlfaDiagramDrawState aState)
		{
			AlfaDPoint iPoint = AlfaDPoint.Empty;
			AlfaDPoint fromPoint = AlfaDPoint.Empty;
			AlfaDPoint FipStart = AlfaDPoint.Empty;

			AlfaDRect decBox = Box;
			AlfaDPoint boxCenter = decBox.Center;

			AlfaDPointArray linkPoints = new AlfaDPointArray();
			// The first and last entries come from GetStartPoint and GetEndPoint rather than the
			// raw Points, so the polyline uses the link's computed ends.
			for (int i = 0; i < aLink.Points.Count; i++)
			{
				if (i == 0)
					linkPoints.Add (aLink.GetStartPoint (false));
				else if (i == (aLink.Points.Count - 1))
					linkPoints.Add (aLink.GetEndPoint (false));
				else
					linkPoints.Add (aLink.Points[i]);
			}

			AlfaDRect occupied = linkPoints.OccupiedRectangle ();
			// The link's bounding rectangle is grown by 2 so the diagonal check lines end just
			// past the polyline.
			occupied.Inflate (2, 2);

			List<CheckPoint> checkPoints = new List<CheckPoint> ();

			AlfaDPoint dbPoint = AlfaDPoint.Empty;
			dbPoint = new AlfaDPoint (decBox.X + decBox.Width, boxCenter.Y);
			// Right and left side midpoints are tried first, each only toward the two quadrants
			// facing away from the opposite side.
			GetDecorBoxCheckPoints (ref occupied, ref dbPoint, 1, 4, 
				AlfaRectanglePort.Right, checkPoints);

			dbPoint = new AlfaDPoint (decBox.X, boxCenter.Y);
			GetDecorBoxCheckPoints (ref occupied, ref dbPoint, 3, 2, 
				AlfaRectanglePort.Left, checkPoints);

			AlfaDiagramLineSegmentShape testSeg = 
				new AlfaDiagramLineSegmentShape (aState);
			AlfaDiagramLineSegmentShape segment = 
				new AlfaDiagramLineSegmentShape (aState);
			CheckPoint minCP = 
				GetDecorBoxMinCheckPoint (testSeg, segment, checkPoints, linkPoints);
			// Only when no left or right diagonal hits the link are the top and bottom midpoints
			// tried, with a fresh list.
			if (minCP == null)
			{
				checkPoints = new List<CheckPoint> ();
				dbPoint = new AlfaDPoint (boxCenter.X, decBox.Y);
				GetDecorBoxCheckPoints (ref occupied, ref dbPoint, 2, 1, 
					AlfaRectanglePort.Top, checkPoints);

				dbPoint = new AlfaDPoint (boxCenter.X, 
					decBox.Y + decBox.Height);
				GetDecorBoxCheckPoints (ref occupied, ref dbPoint, 4, 3, 
					AlfaRectanglePort.Bottom, checkPoints);

				minCP = GetDecorBoxMinCheckPoint (testSeg, segment, 
						checkPoints, linkPoints);
			}

			if (minCP != null)
			{
				fromPoint = minCP.From;
				iPoint = minCP.IPoint;

				// An absolute offset of 2 units, not a percentage.
				int percent = 2;
				FipStart = AlfaDPoint.Empty;
				// The stub end lies 2 units outward from the chosen side: up from the top, down
				// from the bottom, and outward from the left or right.
				switch (minCP.Port)
				{
					case AlfaRectanglePort.Top:
						FipStart = 
							new AlfaDPoint (fromPoint.X, fromPoint.Y - percent);
						break;
					case AlfaRectanglePort.Right:
						FipStart = 
							new AlfaDPoint (fromPoint.X + percent, fromPoint.Y);
						break;
					case AlfaRectanglePort.Bottom:
						FipStart = 
							new AlfaDPoint (fromPoint.X, fromPoint.Y + percent);
						break;
					case AlfaRectanglePort.Left:
						FipStart = 
							new AlfaDPoint (fromPoint.X - percent, fromPoint.Y);
						break;
				}
			}

			return (fromPoint, iPoint, FipStart);
		}

		/// <summary>
		/// Returns true only after drawing the stub and the slant.
		/// </summary>
		bool DrawDecorationBoxLineSlant (AlfaDiagramLinkShape aLink)
		{
			AlfaDRect decBox = Box;
			AlfaDPoint boxCenter = decBox.Center;

			AlfaDPointArray linkPoints = new AlfaDPointArray ();
			for (int i = 0; i < aLink.Points.Count; i++)
			{
				if (i == 0)
					linkPoints.Add (aLink.GetStartPoint (false));
				else if (i == (aLink.Points.Count - 1))
					linkPoints.Add (aLink.GetEndPoint (false));
				else
					linkPoints.Add (aLink.Points[i]);
			}

			AlfaDRect occupied = linkPoints.OccupiedRectangle ();
			occupied.Inflate (2, 2);

			List<CheckPoint> checkPoints = new List<CheckPoint> ();

			AlfaDPoint dbPoint = AlfaDPoint.Empty;
			dbPoint = new AlfaDPoint (decBox.X + decBox.Width, boxCenter.Y);
			GetDecorBoxCheckPoints (ref occupied, ref dbPoint, 1, 4, 
				AlfaRectanglePort.Right, checkPoints);

			dbPoint = new AlfaDPoint (decBox.X, boxCenter.Y);
			GetDecorBoxCheckPoints (ref occupied, ref dbPoint, 3, 2, 
				AlfaRectanglePort.Left, checkPoints);

			AlfaDiagramLineSegmentShape testSeg = 
				new AlfaDiagramLineSegmentShape (State);
			AlfaDiagramLineSegmentShape segment = 
				new AlfaDiagramLineSegmentShape (State);
			CheckPoint minCP = 
				GetDecorBoxMinCheckPoint (testSeg, segment, checkPoints, linkPoints);
			if (minCP == null)
			{
			  checkPoints = new List<CheckPoint> ();
			  dbPoint = new AlfaDPoint (boxCenter.X, decBox.Y);
			  GetDecorBoxCheckPoints (ref occupied, ref dbPoint, 2, 1, 
				  AlfaRectanglePort.Top, checkPoints);

			  dbPoint = new AlfaDPoint (boxCenter.X, 
				  decBox.Y + decBox.Height);
			  GetDecorBoxCheckPoints (ref occupied, ref dbPoint, 4, 3, 
				  AlfaRectanglePort.Bottom, checkPoints);

			  minCP = GetDecorBoxMinCheckPoint (testSeg, segment, 
				  checkPoints, linkPoints);
			}

			if (minCP != null)
			{
				AlfaDPoint fromPoint = minCP.From;
				AlfaDPoint iPoint = minCP.IPoint;

				int percent = 2;
				AlfaDPoint FipStart = AlfaDPoint.Empty;
				switch (minCP.Port)
				{
					case AlfaRectanglePort.Top:
						FipStart = 
							new AlfaDPoint (fromPoint.X, fromPoint.Y - percent);
						break;
					case AlfaRectanglePort.Right:
						FipStart = 
							new AlfaDPoint (fromPoint.X + percent, fromPoint.Y);
						break;
					case AlfaRectanglePort.Bottom:
						FipStart = 
							new AlfaDPoint (fromPoint.X, fromPoint.Y + percent);
						break;
					case AlfaRectanglePort.Left:
						FipStart = 
							new AlfaDPoint (fromPoint.X - percent, fromPoint.Y);
						break;
				}
				// Two pieces are drawn with the box's pen color: the short stub out of the side,
				// then the diagonal to the crossing on the link.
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

		/// <summary>
		/// Classifies the side midpoint against the link rectangle. Left-above is quadrant 4,
		/// left-below 1, right-above 3 and right-below 2. Points level with the rectangle count for
		/// both neighbouring quadrants. Only quadrants named by aFirstQ or aSecondQ get a check
		/// point.
		/// </summary>
		void GetDecorBoxCheckPoints (ref AlfaDRect aLinkBox, ref AlfaDPoint aDBPoint, 
			int aFirstQ, int aSecondQ, AlfaRectanglePort aPort, List<CheckPoint> checkPoints)
		{
			double lby = aLinkBox.Y + aLinkBox.Height;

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
						PushDecorBoxCheckPoint (ref aLinkBox, ref aDBPoint, 3, aPort, checkPoints);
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

		/// <summary>
		/// Each check point ends a 45-degree line from aDBPoint that reaches the far horizontal
		/// edge of the rectangle: the top edge for quadrants 1 and 2, the bottom edge for 3 and 4.
		/// Example for quadrant 1: aDBPoint (0,100) with top 10 gives x = 0 - (10 - 100) = 90, so
		/// the point is (90,10).
		/// </summary>
		void PushDecorBoxCheckPoint (ref AlfaDRect aLinkBox, ref AlfaDPoint aDBPoint, 
			int aQuadrant, AlfaRectanglePort aPort, List<CheckPoint> checkPoints)
		{
			int inc = 1;

			CheckPoint cp;
			switch (aQuadrant)
			{
				// Any quadrant outside 1 to 4 adds nothing.
				default:
					return;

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

		/// <summary>
		/// Returns the check point whose line meets the link polyline closest to its From point, or
		/// null if none intersects or the link has fewer than two points.
		/// </summary>
		CheckPoint GetDecorBoxMinCheckPoint (AlfaDiagramLineSegmentShape aTestSeg, 
			AlfaDiagramLineSegmentShape aLinkSeg, List<CheckPoint> checkPoints, AlfaDPointArray linkPoints)
		{
			double min = double.MaxValue;
			CheckPoint minCP = null;

			foreach (CheckPoint cp in checkPoints)
			{
				aTestSeg.Start = cp.From;
				aTestSeg.End = cp.Point;
				for (int i = 0; i < linkPoints.Count-1; i++)
				{
					aLinkSeg.Start = linkPoints[i];
					aLinkSeg.End = linkPoints[i+1];
					AlfaDPoint iPoint = AlfaDPoint.Empty;
					if (aTestSeg.GetStraightIntersectionPoint (aLinkSeg, false, true, ref iPoint))
					{
						double cd = aTestSeg.SegmentLength (aTestSeg.Start, iPoint);
						if (cd < min)
						{
							min = cd;
							minCP = cp;
							// IPoint is written only when a crossing beats the current minimum, so
							// the returned check point carries its nearest crossing.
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
			/// <summary>
			/// Far end of the diagonal check line.
			/// </summary>
			public AlfaDPoint Point;
			/// <summary>
			/// Side midpoint of the box where the check line starts.
			/// </summary>
			public AlfaDPoint From;
			/// <summary>
			/// Crossing with the link polyline, filled in by GetDecorBoxMinCheckPoint.
			/// </summary>
			public AlfaDPoint IPoint;
			/// <summary>
			/// Side of the box that From lies on; it decides which way the stub points.
			/// </summary>
			public AlfaRectanglePort Port = AlfaRectanglePort.Top;

			public CheckPoint()
			{ }

			public CheckPoint (double x, double y)
			{
				Point = new AlfaDPoint (x, y);
			}
		}
	}
}

/*
 * Models a diagram connector as a polyline of points and supplies its geometry, persistence and
 * drawing. Points are read and written as a space-separated XML attribute and as a versioned
 * buffer block. Hit tests, intersections and bounding rectangles walk consecutive point pairs
 * through a reusable segment shape. Layout code first snapshots points into orgPoints (via
 * SaveLayoutPosition or the RecalculateOriginal methods) and later rebuilds points from that
 * snapshot when the container is scaled or anchored. Tie methods convert between a free point and
 * a segment-relative position for attached items. Draw copies the pen's caps into the cap holders
 * before DrawWithCaps strokes the shortened polyline and draws each end cap.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace QuanoLix
{
	public class AlfaDiagramLineShape : AlfaDiagramObjectShape
	{
		/// <summary>
		/// Base cap length in logical units, used by GetLineCapPoint to pull the stroke back from a
		/// cap; Rhomb caps double it and triangle-like caps add the pen inflation.
		/// </summary>
		protected static int defArrowCapLength = 3;
		/// <summary>
		/// Indexed by the integer value of a cap size enum, so values 0 to 3 map to lengths 2, 3, 5
		/// and 7 (value 2 gives 5); any other value throws IndexOutOfRangeException.
		/// </summary>
		protected static int[] arrowLengths = new int[]{ 2, 3, 5, 7 };

		/// <summary>
		/// Layout snapshot of points that the Recalculate methods rebuild points from; it stays
		/// null until SaveLayoutPosition or a RecalculateOriginal method fills it.
		/// </summary>
		protected AlfaDPointArray	orgPoints;
		/// <summary>
		/// Current polyline vertices in logical coordinates, start point first; drawing needs at
		/// least two of them.
		/// </summary>
		protected AlfaDPointArray	points = new AlfaDPointArray();
		/// <summary>
		/// Cap holders that Draw fills from the pen attributes; GetLineStartCap and GetLineEndCap
		/// return them unless a subclass overrides those methods.
		/// </summary>
		protected DiagramLineCapInfo	startCapHolder =  new DiagramLineCapInfo();
		protected DiagramLineCapInfo	endCapHolder =new DiagramLineCapInfo();

		public AlfaDiagramLineShape()
		{
			points = new AlfaDPointArray();
		}


		public AlfaDiagramLineShape( AlfaDiagramDrawState aState )
			: base( aState )
		{
			points = new AlfaDPointArray();
		}


		/// <summary>
		/// Copy constructor: only points are cloned, so the copy gets fresh cap holders and a null
		/// orgPoints until layout code sets them again.
		/// </summary>
		public AlfaDiagramLineShape( AlfaDiagramLineShape aShape )
			: base( aShape )
		{
			points = (AlfaDPointArray)aShape.points.Clone();
		}


		public AlfaDPointArray Points
		{
			get { return points; }
		}


		public AlfaDPointArray OrgPoints
		{
			get { return orgPoints; }
		}


		/// <summary>
		/// Empties the vertex list after the base reset; orgPoints is left as it was.
		/// </summary>
		protected override void	Reset()
		{
			base.Reset();
			points.Clear();
		}


		public int	GetArrowLength( DiagramLineCapSize aSize )
		{
			return arrowLengths[(int)aSize];
		}


		public int	GetArrowLength( AlfaLinkArrowSize aSize )
		{
			return arrowLengths[(int)aSize];
		}
		

		/// <summary>
		/// Parses the "Points" attribute as space-separated x y pairs in XmlConvert (invariant)
		/// format. For example, "10.4 20.6 30 40" yields (10,21) and (30,40). A trailing odd value
		/// is ignored, and an unparsable value throws from XmlConvert.
		/// </summary>
		protected override void	ReadXmlAttributes( XmlReader reader )
		{
			base.ReadXmlAttributes( reader );

			string	pointsDataStr = reader.GetAttribute( "Points" );
			if( pointsDataStr != null )
			{
				AlfaStrArray	ptArrayStr = new AlfaStrArray( pointsDataStr, ' ' );

				// Steps two tokens at a time; the inner check drops a final X that has no matching
				// Y.
				for( int i = 0; i < ptArrayStr.Count; i+=2 )
				{
					if( i + 1 < ptArrayStr.Count )
					{
						AlfaDPoint		point = AlfaDPoint.Empty;
						point.X = XmlConvert.ToDouble( ptArrayStr[i] );
						point.Y = XmlConvert.ToDouble( ptArrayStr[i+1] );
						//round
						point.X = Math.Round( point.X );
						point.Y = Math.Round( point.Y );; 
						points.Add( point );
					}
				}	
			}

		}


		/// <summary>
		/// Writes the reverse of ReadXmlAttributes, "x1 y1 x2 y2 ...", without rounding. An empty
		/// line writes no attribute, so it reads back with no points.
		/// </summary>
		protected override void	WriteXmlAttributes( AlfaXmlWriter writer )
		{
			base.WriteXmlAttributes( writer );

			if( points.Count > 0 )
			{
				String	pointsDataStr = "";
				for( int i = 0; i < points.Count; i++ )
				{
					if( i > 0 )
						pointsDataStr += " ";
					pointsDataStr += XmlConvert.ToString( points[i].X );
					pointsDataStr += " " + XmlConvert.ToString( points[i].Y );
				}
				writer.WriteAttributeString( "Points", pointsDataStr );
			}
		}


		protected override void	ReadXmlElement( XmlReader reader )
		{
			base.ReadXmlElement (reader);
		}


		protected override void	WriteXmlElements( AlfaXmlWriter writer )
		{
			base.WriteXmlElements( writer );
		}


		/// <summary>
		/// CloneObjects runs on the new copy after the copy constructor has cloned the points;
		/// anything it copies comes from the base class.
		/// </summary>
		public override Object	Clone()
		{
			AlfaDiagramLineShape	shape = new AlfaDiagramLineShape( this );
			shape.CloneObjects();
			return shape;
		}


		/// <summary>
		/// Buffer layout is the base data, then an int block version (500), then the point array.
		/// GetFromBuffer must read in the same order.
		/// </summary>
		public override void PutIntoBuffer( AlfaBuffer buffer )
		{
			base.PutIntoBuffer( buffer );
			int	versionNumber = 500;

			buffer.Put( (int)versionNumber );
			points.PutIntoBuffer( buffer );
		}
		

		public override void GetFromBuffer( AlfaBuffer buffer )
		{
			 base.GetFromBuffer( buffer );
			 
			 // Reads and discards the version int; it only has to be consumed so the point array
			 // is read from the right offset.
			 buffer.GetInt();
			 points.GetFromBuffer( buffer );
		}


		/// <summary>
		/// Hit-tests each consecutive pair as a segment that uses this line's pen attributes, and
		/// stops at the first hit. With fewer than two points no segment is built and the result is
		/// false.
		/// </summary>
		public override bool	Contains( AlfaDPoint point, bool bUsePen )
		{			
			AlfaDiagramLineSegmentShape	line = new AlfaDiagramLineSegmentShape(state);
			line.PenAttr = penAttr; 

			for( int i = 0; i < points.Count; i++ )
			{
				if( i != points.Count - 1 )
				{
					line.Start = points[i];
					line.End   = points[i + 1];
					if( line.Contains( point, bUsePen ) )
						return true;
				}
			}	
			return false;
		}


		public override bool Contains( AlfaDRect rect, bool bUsePen )
		{
			return false;
		}


		public override bool IsBorderPoint( AlfaDPoint point, bool bUsePen )
		{
			return Contains ( point, bUsePen );
		}


		public override bool Touches( AlfaDRect rect, bool bUsePen )
		{
			return true;
		}


		/// <summary>
		/// True only when every vertex lies in rect, which for straight segments means the whole
		/// polyline does. An empty point list gives true.
		/// </summary>
		public override bool Inside( AlfaDRect rect, bool bUsePen )
		{
			for( int i = 0; i < points.Count; i++ )
			{
				if( !rect.Contains( points[i] ) )
					return false;
			}
			return true;
		}


		public override bool GetConnectionPoint( AlfaDiagramLineSegmentShape line, bool bUsePen,
												ref AlfaDPoint point ) 
		{
			return GetIntersectionPoint( line, bUsePen, ref point );
		}


		/// <summary>
		/// Intersects line with every segment and keeps the hit nearest to line.Start. For example,
		/// hits at distances 5 and 12 return the one at 5. estDist still at Double.MaxValue means
		/// no segment intersected, so point is left untouched and the result is false.
		/// </summary>
		public override bool GetIntersectionPoint( AlfaDiagramLineSegmentShape line, bool bUsePen,
												   ref AlfaDPoint point ) 
		{
			AlfaDPoint	intersect	= AlfaDPoint.Empty;

			AlfaDPoint	estPoint	= AlfaDPoint.Empty;
			double		estDist		= Double.MaxValue;
			double		dist		= 0;

			int pCount =  points.Count;
			AlfaDiagramLineSegmentShape	seg = new AlfaDiagramLineSegmentShape(state);
			seg.PenAttr = penAttr; 

			for( int i = 0; i < pCount-1; i++ )
			{
				seg.Start = points[i];
				seg.End   = points[i + 1];
				if( seg.GetIntersectionPoint( line, bUsePen, ref intersect ) )
				{
					dist = SegmentLength( line.Start, intersect );
					if( dist < estDist )
					{
						estPoint = intersect;
						estDist = dist;
					}
				}
			}

			if( estDist < Double.MaxValue )
			{
				point = estPoint;
				return true;
			}				
			return false;
		}


		/// <summary>
		/// Adds one rectangle per segment, spanning its two end points. Normalize orders the
		/// corners whatever the segment's direction, and the pen inflation is added on both axes so
		/// thick lines are fully covered.
		/// </summary>
		public override void UpdateRectangles( AlfaDRectArray rects )
		{
			double	pw = PenInflation();

			for( int i = 0; i < points.Count; i++ )
			{
				if( i != points.Count - 1 )
				{
					AlfaDRect	rect = new AlfaDRect( points[i], points[i + 1] );
					rect.Normalize();
					rect.Inflate( pw, pw );
					rects.Add( rect);
				}
			}
		}


		/// <summary>
		/// Bounding box of all vertices, grown from a zero-size rectangle at the first point. For
		/// example, (5,8) and (2,10) give Left 2, Right 5, Top 8, Bottom 10.
		/// </summary>
		public override AlfaDRect	OccupiedRectangle()
		{
			if( points.Count == 0 )
				return AlfaDRect.Empty;

			AlfaDRect	result = new AlfaDRect( points[0], points[0] );
			for( int i = 0; i < points.Count; i++ )
			{
				if( result.Left > points[i].X )
					result.Left = points[i].X;
				if( result.Right < points[i].X )
					result.Right = points[i].X;
				if( result.Top > points[i].Y )
					result.Top = points[i].Y;
				if( result.Bottom < points[i].Y )
					result.Bottom = points[i].Y;
			}
			return result;
		}


		/// <summary>
		/// Moves only the current points; orgPoints is not shifted, so a later Recalculate rebuild
		/// starts again from the saved snapshot.
		/// </summary>
		public override void	Shift( ref AlfaDSize offset )
		{
			for( int i = 0; i < points.Count; i++ )
				points[i] = points[i] + offset;
		}

		
		/// <summary>
		/// Copies the pen's start and end cap styles into the cap holders and uses the pen colour
		/// as the back colour before drawing. With a null pen the holders keep whatever styles they
		/// had.
		/// </summary>
		public override void Draw()
		{
			PenAttributes	pA = GetLinePenAttr();
			if( pA != null )
			{
				startCapHolder.Style = pA.StartCap;
				endCapHolder.Style = pA.EndCap;
				disabledBackColor	= System.Drawing.Color.Gray;
				backColor			= pA.Color;		
			}
			DrawWithCaps();
		}


		public override void DrawFrame()
		{
			Draw();
		}


		/// <summary>
		/// Returns the index of the first segment containing point, or -1. The last index tests a
		/// segment that closes back from the final point to points[0].
		/// </summary>
		public virtual int	GetSegmentIndex( AlfaDPoint point, bool bUsePen )
		{
			AlfaDiagramLineSegmentShape	seg = new AlfaDiagramLineSegmentShape(state);
			seg.PenAttr = penAttr; 

			for( int i = 0; i < points.Count; i++ )
			{
				seg.Start = points[i];
				if( i != points.Count - 1 )
					seg.End = points[i + 1];
				else
					seg.End = points[0];

				if( seg.Contains( point, bUsePen ) )
					return i;
			}
			return -1;
		}


		/// <summary>
		/// Rebuilds points by scaling each saved point by currSize/orgSize on each axis. For
		/// example, (10,20) with orgSize 100x200 and currSize 150x100 becomes (15,10). A zero
		/// orgSize dimension returns early to avoid dividing by zero, and no rounding is applied.
		/// </summary>
		public override void RecalculateScalablePosition( ref AlfaDSize orgSize, ref AlfaDSize currSize )
		{
			if( orgPoints == null )
				return;
			if( orgSize.Width == 0 || orgSize.Height == 0 )
				return;
           
			points.Clear();
			for( int i = 0; i < orgPoints.Count; i ++ )
			{
				AlfaDPoint	point = AlfaDPoint.Empty;
				point.X = orgPoints[i].X * currSize.Width / orgSize.Width;
				point.Y = orgPoints[i].Y * currSize.Height / orgSize.Height;
				
				points.Add( (Object)point );
			}			
		}


		/// <summary>
		/// Maps the saved points' bounding box onto the rectangle GetOffsetRectangle derives for
		/// the anchor, keeping each point's relative place in the box. For example, orgRect X 10
		/// and width 20 mapped to X 0 and width 40 sends X 20 to (20-10)*40/20+0 = 20.
		/// </summary>
		public override void RecalculateAnchoredPosition( AlfaDSize offsetSize )
		{
			if( orgPoints == null )
				return;

			AlfaDRect	orgRect = orgPoints.OccupiedRectangle();
			AlfaDRect	offsetRect = GetOffsetRectangle( ref orgRect, ref offsetSize, anchor );
			// Negative target sizes are clamped to zero, which collapses the line onto the target
			// edge instead of mirroring it.
			if( offsetRect.Width < 0 )
				offsetRect.Width = 0;
			if( offsetRect.Height < 0 )
				offsetRect.Height = 0;

			points.Clear();
			for( int i = 0; i < orgPoints.Count; i ++ )
			{
				AlfaDPoint	point = AlfaDPoint.Empty;
				// A box with zero width (a vertical line) can't be scaled proportionally, so every
				// X goes to the centre of the target; the same holds for height and Y below.
				if( orgRect.Width == 0 )
					point.X = offsetRect.Width / 2 + offsetRect.X;
				else
					point.X = (orgPoints[i].X - orgRect.X) * offsetRect.Width / orgRect.Width + offsetRect.X;
				
				if( orgRect.Height == 0 )
					point.Y = offsetRect.Height / 2 + offsetRect.Y;
				else
					point.Y = (orgPoints[i].Y - orgRect.Y) * offsetRect.Height / orgRect.Height + offsetRect.Y;

				points.Add( (Object)point );
			}
		}


		/// <summary>
		/// The snapshot is taken only for non-Scale anchors; for Scale, orgPoints keeps what
		/// RecalculateOriginalScalablePosition last stored.
		/// </summary>
		public override void	SaveLayoutPosition()
		{
			if( anchor != DiagramObjectAnchor.Scale )
			{
				orgPoints = (AlfaDPointArray)points.Clone();
			}
		}


		/// <summary>
		/// Inverse of RecalculateScalablePosition: derives orgPoints by scaling the current points
		/// by orgSize/currSize. For example, (15,10) with currSize 150x100 and orgSize 100x200
		/// gives (10,20). A zero currSize dimension returns early.
		/// </summary>
		public override void RecalculateOriginalScalablePosition( ref AlfaDSize orgSize, ref AlfaDSize currSize )
		{
			if( points == null )
				return;

			if( currSize.Width == 0 || currSize.Height == 0 )
				return;

			if( orgPoints == null )
				orgPoints = new AlfaDPointArray();

			orgPoints.Clear();
			for( int i = 0; i < points.Count; i ++ )
			{
				AlfaDPoint	point = AlfaDPoint.Empty;
				point.X = points[i].X * orgSize.Width / currSize.Width;
				point.Y = points[i].Y * orgSize.Height / currSize.Height;
				orgPoints.Add( (Object)point );
			}
		}


		/// <summary>
		/// Fills orgPoints from the current points by the same bounding-box mapping
		/// RecalculateAnchoredPosition uses, with the current bounding box as the source. Zero-size
		/// boxes again collapse a coordinate to the target centre.
		/// </summary>
		public override void RecalculateOriginalPosition( AlfaDSize offsetSize )
		{
			if( points == null )
				return;

			AlfaDRect	orgRect = points.OccupiedRectangle();
			AlfaDRect	offsetRect = GetOffsetRectangle( ref orgRect, ref offsetSize, anchor );
			if( offsetRect.Width < 0 )
				offsetRect.Width = 0;
			if( offsetRect.Height < 0 )
				offsetRect.Height = 0;

			if( orgPoints == null )
				orgPoints = new AlfaDPointArray();

			orgPoints.Clear();
			for( int i = 0; i < points.Count; i ++ )
			{
				AlfaDPoint	point = AlfaDPoint.Empty;
				if( orgRect.Width == 0 )
					point.X = offsetRect.Width / 2 + offsetRect.X;
				else
					point.X = (points[i].X - orgRect.X) * offsetRect.Width / orgRect.Width + offsetRect.X;
				
				if( orgRect.Height == 0 )
					point.Y = offsetRect.Height / 2 + offsetRect.Y;
				else
					point.Y = (points[i].Y - orgRect.Y) * offsetRect.Height / orgRect.Height + offsetRect.Y;
				
				orgPoints.Add( (Object)point );
			}
		}


		/// <summary>
		/// Returns AlfaDPoint.Empty when there are no points; bUsePen is unused here but lets
		/// overrides adjust for the pen.
		/// </summary>
		public virtual AlfaDPoint	GetStartPoint( bool bUsePen )
		{
			AlfaDPoint	point = AlfaDPoint.Empty;
			if( points.Count > 0 )
				point = points[0];
			return point;
		}


		/// <summary>
		/// Needs at least two points, so a single-point line returns Empty rather than its only
		/// point.
		/// </summary>
		public virtual AlfaDPoint	GetEndPoint( bool bUsePen )
		{
			AlfaDPoint	point = AlfaDPoint.Empty;
			if( points.Count > 1 )
				point = points[points.Count - 1];
			return point;
		}


		/// <summary>
		/// Computes where an item tied to the line sits, from its segment position, along-segment
		/// fraction (Distance), perpendicular offset (OrtoDistance) and Angle. SetTiePosition
		/// produces these values. With fewer than two points it returns Empty.
		/// </summary>
		public AlfaDPoint	GetTiePoint( AlfaDiagramTiePosition	tieInfo )
		{	
			int	pointsCount = points.Count;
			
			if( pointsCount < 2 )
				return AlfaDPoint.Empty;

			int	currPosition = AlfaDiagramTiePosition.ToPointIndex( tieInfo.Position, pointsCount );
			
			double	segmentAngle;
			double	segmentLenght;
			int	lastPosition = pointsCount - 2;
			AlfaDPoint	startPosition = GetStartPoint( false );
			AlfaDPoint	endPosition = GetEndPoint( false );
			AlfaDPoint	segmentStartPoint;
			AlfaDiagramLineSegmentShape	seg = new AlfaDiagramLineSegmentShape( State );

			// A tie on the final point measures from the end point along the reversed last
			// segment, so its offsets are mirrored relative to forward segments.
			if( currPosition == pointsCount - 1 )
			{
				seg.Start = points[lastPosition + 1];
				seg.End = points[lastPosition];
				segmentAngle = seg.Angle;
				segmentStartPoint = endPosition;
				if( lastPosition == 0 )
					segmentLenght = SegmentLength( endPosition, startPosition );
				else
					segmentLenght = SegmentLength( endPosition, points[lastPosition] );
			}
			else
			{
				seg.Start = points[currPosition];
				seg.End = points[currPosition + 1];
				segmentAngle = seg.Angle;
				if( currPosition == 0 )
				{
					segmentStartPoint = startPosition;
					if( lastPosition == 0 )
						segmentLenght = SegmentLength( endPosition, startPosition );
					else
						segmentLenght = SegmentLength( points[1], startPosition );
				}
				else
				{
					segmentStartPoint = points[currPosition];
					// For the last forward segment the length runs to GetEndPoint, which overrides
					// may place somewhere other than the stored last vertex.
					if( currPosition == lastPosition )
						segmentLenght = SegmentLength( points[currPosition], endPosition );
					else
						segmentLenght = SegmentLength( points[currPosition], points[currPosition + 1] );
				}
			}

			double	realAngle = RealAngle( segmentLenght * tieInfo.Distance, tieInfo.OrtoDistance, tieInfo.Angle );
			double	realOrto;
			// RealAngle combines the along and perpendicular offsets into a direction from the
			// segment start. When its sine is zero the tie lies on the segment line and the
			// distance is just the fraction of the length. Otherwise the hypotenuse is
			// OrtoDistance/|sin|, for example 10/0.5 = 20 at 30 degrees.
			if( Math.Sin( realAngle ) == 0 )
				realOrto = segmentLenght * tieInfo.Distance;
			else
				realOrto = tieInfo.OrtoDistance / Math.Abs( Math.Sin( realAngle ) );

			AlfaDPoint	tiePoint = GetLinePoint( realOrto, segmentAngle + realAngle, segmentStartPoint );
			tiePoint.Round();
			return tiePoint;
		}


		/// <summary>
		/// Inverse of GetTiePosition: picks the segment a dropped point belongs to and stores
		/// Position, Angle, OrtoDistance and Distance in tieInfo. Predefined positions -2, -3 and
		/// -4 select the first segment, the middle segment and the reversed last segment without
		/// searching.
		/// </summary>
		public void	SetTiePosition( AlfaDiagramTiePosition tieInfo, AlfaDPoint point )
		{
			double	relAngle, dist, dst, segmentLength;
			double	minDst = Double.MaxValue;
			bool	hasInDistance =  false;
			int		indexMinAll = -1;
			double	interpointDist;
			bool	inside = false;
			int	pointsCount = points.Count;
			int	lastPosition = pointsCount - 2;
			AlfaDPoint		startPosition	= GetStartPoint( false );
			AlfaDPoint		endPosition		= GetEndPoint( false );
			int	pointIndex1 = 0;
			int	pointIndex2 = 0;
			AlfaDiagramLineSegmentShape	seg = new AlfaDiagramLineSegmentShape( State );

			if( tieInfo.HasPredefinedPosition() )
			{
				if( tieInfo.Position == -2 )
				{
					pointIndex1 = 0;
					pointIndex2 = 1;
				}
				else if( tieInfo.Position == -3 )
				{
					// Middle segment starts at Count/2-1; for example, 5 points give the segment
					// from index 1 to index 2.
					pointIndex1 = pointsCount / 2 - 1;
					pointIndex2 = pointIndex1 + 1;
				}
				else if( tieInfo.Position == -4 )
				{
					pointIndex1 = lastPosition + 1;
					pointIndex2 = lastPosition;
				}
			}
			else
			{
				double	minInterpointDist = Double.MaxValue;
				int	indexMinInterpointDist = -1;

				// Tracks two candidates: the segment whose start vertex is nearest, and the
				// segment nearest by GetPointDistance. Segments reporting inside replace any
				// earlier non-inside best, and once one has been found, non-inside segments are no
				// longer considered.
				for( int j = 0; j < points.Count - 1; j++ )
				{
					seg.Start = points[j];
					seg.End = points[j+1];
					interpointDist = SegmentLength( seg.Start, point );
					if( interpointDist < minInterpointDist )
					{
						minInterpointDist = interpointDist;
						indexMinInterpointDist = j;
					}
                    
					dist = seg.GetPointDistance( ref point,	ref inside );
					if( hasInDistance == inside )
					{
						if( dist < minDst )
						{
							minDst = dist;
							indexMinAll = j;
						}
					}
					else if( !hasInDistance  && inside )
					{
						minDst = dist;
						indexMinAll = j;
						hasInDistance = true;
					}
				}

				// No segment was examined, which happens with fewer than two points, so tieInfo is
				// left unchanged.
				if( indexMinAll == -1 )
					return;

				// When the nearest vertex is closer than the best segment distance, the tie
				// attaches to the segment starting at that vertex.
				if( minDst > minInterpointDist )
					indexMinAll = indexMinInterpointDist;

				// Near the end of the line, the tie moves to the last point (index lastPosition+1,
				// measured backward) when the point is at least as close to the final vertex as to
				// the one before it.
				if( indexMinAll >= lastPosition )
				{
					if( indexMinAll > lastPosition )
						indexMinAll = lastPosition + 1;
					else
					{
						if( SegmentLength( points[lastPosition], point ) >= SegmentLength( points[lastPosition + 1], point ) )
							indexMinAll = lastPosition + 1;
					}
				}

				tieInfo.Position = indexMinAll;
				if( indexMinAll > lastPosition )
				{
					pointIndex1 = indexMinAll;
					pointIndex2 = indexMinAll - 1;
				}
				else
				{
					pointIndex1 = indexMinAll;
					pointIndex2 = indexMinAll + 1;
				}
			}

			// End indices use GetStartPoint and GetEndPoint instead of raw vertices, so overrides
			// that move the ends are respected.
			if( pointIndex1 == 0 )
				seg.Start = startPosition;
			else if( pointIndex1 == lastPosition + 1 )
				seg.Start = endPosition;
			else
				seg.Start = points[pointIndex1];

			if( pointIndex2 == 0 )
				seg.End = startPosition;
			else if( pointIndex2 == lastPosition + 1 )
				seg.End = endPosition;
			else
				seg.End = points[pointIndex2];

			relAngle = seg.GetAngleFromStart( ref point );
			dst = SegmentLength( seg.Start, point );
			segmentLength = seg.Length;
			dist = seg.GetPointDistance( ref point, ref inside );

			// Angle is stored relative to the segment direction. Distance is the projection of the
			// start-to-point length onto the segment as a fraction of its length. For example, dst
			// 10 at 60 degrees on a 40-long segment gives 10*0.5/40 = 0.125; a zero-length segment
			// stores 0.
			tieInfo.Angle = relAngle - seg.Angle;
			tieInfo.OrtoDistance = dist;
			if( segmentLength == 0 )
				tieInfo.Distance = 0;
			else
				tieInfo.Distance = dst * Math.Abs( Math.Cos( tieInfo.Angle ) ) / segmentLength ;
		}


		/// <summary>
		/// Rebuilds the same segment SetTiePosition chose, from the stored Position, without
		/// searching again. It returns null with fewer than two points.
		/// </summary>
		public AlfaDiagramLineSegmentShape	CreateSegmentShape( AlfaDiagramTiePosition tieInfo )
		{			
			if( points.Count < 2 )
				return null;

			int	lastPosition = points.Count - 2;
			int	pointIndex1 = 0;
			int	pointIndex2 = 0;
			AlfaDiagramLineSegmentShape	seg = new AlfaDiagramLineSegmentShape(State);
			AlfaDPoint		startPosition, endPosition;

			if( tieInfo.HasPredefinedPosition() )
			{
				if( tieInfo.Position == -2 )
				{
					pointIndex1 = 0;
					pointIndex2 = 1;
				}
				else if( tieInfo.Position == -3 )
				{
					pointIndex1 = points.Count / 2 - 1;
					pointIndex2 = pointIndex1 + 1;
				}
				else if( tieInfo.Position == -4 )
				{
					pointIndex1 = lastPosition + 1;
					pointIndex2 = lastPosition;
				}
			}
			else
			{
				int	pointPart =  tieInfo.Position;
				if( pointPart > lastPosition )
				{
					pointIndex1 = pointPart;
					pointIndex2 = pointPart - 1;
				}
				else
				{
					pointIndex1 = pointPart;
					pointIndex2 = pointPart + 1;
				}
			}

			startPosition	= GetStartPoint( false );
			endPosition		= GetEndPoint( false );
			if( pointIndex1 == 0 )
				seg.Start = startPosition;
			else if( pointIndex1 == lastPosition + 1 )
				seg.Start = endPosition;
			else
				seg.Start = points[pointIndex1];

			if( pointIndex2 == 0 )
				seg.End = startPosition;
			else if( pointIndex2 == lastPosition + 1 )
				seg.End = endPosition;
			else
				seg.End = points[pointIndex2];

			return seg;
		}


		/// <summary>
		/// True when every consecutive pair shares an X or a Y, meaning all segments are horizontal
		/// or vertical. Empty and single-point lines count as straight.
		/// </summary>
		public bool	IsStraight()
		{
			bool	bResult = true;	
			if( points.Count == 0 )
				return true;
			
			AlfaDPoint	lastPoint = points[0];
			AlfaDPoint	currPoint;

			for( int i = 0; i < points.Count; i++ )
			{
				currPoint = points[i];
				if( currPoint.X != lastPoint.X && currPoint.Y != lastPoint.Y )
				{
					bResult = false;
					break;
				}
				lastPoint = currPoint;
			}
			return bResult;
		}


		/// <summary>
		/// Tells whether the segment at segmentIndex and the segment after it run along the same
		/// vertical or horizontal line, with indices wrapping around the ends. Going backward first
		/// steps the index one point forward and then walks back over three points.
		/// </summary>
		public bool	HasSameDirection( int segmentIndex, bool bForward )
		{
			if( points.Count == 0 )
				return false;
			if( segmentIndex < 0 || segmentIndex >= points.Count )
				return false;
			if( !bForward )
				segmentIndex = GetNextPointIndex( segmentIndex, true );

			AlfaDPoint	currPos = points[segmentIndex];
			int	nextPointIndex = GetNextPointIndex( segmentIndex, bForward );
			AlfaDPoint	nextPos = points[nextPointIndex];
			nextPointIndex = GetNextPointIndex( nextPointIndex, bForward );
			AlfaDPoint	secondPos = points[nextPointIndex];
			if( currPos.X == nextPos.X )
			{
				if( nextPos.X == secondPos.X )
					return true;
				return false;
			}
			if( currPos.Y == nextPos.Y )
			{
				if( nextPos.Y == secondPos.Y )
					return true;
				return false;
			}
			return false;
		}


		/// <summary>
		/// Cyclic neighbour index: forward from the last point wraps to 0, and backward from 0
		/// wraps to the last point.
		/// </summary>
		protected int	GetNextPointIndex( int pointIndex, bool bForward )
		{
			int	index = 0;
			if( bForward )
			{
				if( pointIndex == points.Count - 1 )
					index = 0;
				else
					index = pointIndex + 1;
			}
			else
			{
				if( pointIndex == 0 )
					index = points.Count - 1;
				else
					index = pointIndex - 1;
			}
			return index;
		}


		/// <summary>
		/// Snaps point onto the axis of a horizontal or vertical segment. For example, segment
		/// (5,0)-(5,30) turns (7,12) into (5,12). Out-of-range indices return point unchanged.
		/// </summary>
		public AlfaDPoint	AdjustToSegment( int segmentIndex, AlfaDPoint point )
		{
			if( points.Count == 0 )
				return point;
			if( segmentIndex < 0 || segmentIndex >= points.Count )
				return point;

			AlfaDPoint	currPos = points[segmentIndex];
			int	nextPointIndex = GetNextPointIndex( segmentIndex, true );
			AlfaDPoint	nextPos = points[nextPointIndex];
			if( currPos.X == nextPos.X )
				point.X = currPos.X;
			if( currPos.Y == nextPos.Y )
				point.Y = currPos.Y;
			return point;
		}


		public virtual PenAttributes	GetLinePenAttr()
		{
			return PenAttr;
		}


		public virtual DiagramLineCapInfo	GetLineStartCap()
		{
			return startCapHolder;
		}


		public virtual DiagramLineCapInfo	GetLineEndCap()
		{
			return endCapHolder;
		}


		public virtual double	GetLinePenInflation()
		{
			return PenInflation( penAttr );
		}


		/// <summary>
		/// Cap arm half-angle in degrees grows with pen width: 13 + 1.5*width, so width 1 gives
		/// 14.5 and width 4 gives 19. A null pen counts as width 1.
		/// </summary>
		public double	LineCapAngle( PenAttributes aPenAttr )
		{
			double	penAttrWidth = 1;
			if( aPenAttr != null )
				penAttrWidth = aPenAttr.Width;
			return 13 + 3 * penAttrWidth / 2;
		}


		/// <summary>
		/// Anchor caps treat width 1, or a null pen, as 3 so the anchor stays visible on thin
		/// lines.
		/// </summary>
		public float	GetAnchorCapPenWidth( PenAttributes aPenAttr )
		{
			float	penWidth = 1;
			if( aPenAttr != null )
				penWidth = aPenAttr.Width;
			if( penWidth == 1 )
				penWidth = 3;
			return penWidth;
		}


		/// <summary>
		/// Returns where the polyline stroke should end at fromPoint so it doesn't cover the cap,
		/// moved toward toPoint (the neighbouring vertex) by a cap-specific length. Anchor, flat,
		/// none, circle, square and one-to-N caps keep the end point itself.
		/// </summary>
		public AlfaDPoint	GetLineCapPoint( DiagramLineCapInfo aCapInfo, AlfaDPoint fromPoint, AlfaDPoint toPoint )
		{
			AlfaDPoint	point = new AlfaDPoint( 0, 0 );
			double	angle = LineAngle( ref fromPoint, ref toPoint );
			double	capLength = defArrowCapLength;

			PenAttributes	pA = GetLinePenAttr();

			switch( aCapInfo.Style )
			{
				case DiagramLineCap.ArrowAnchor:
					capLength = state.GetLogPenWidth( GetAnchorCapPenWidth( pA ) ) / Math.Tan( DegreesToRadians( 30 ) ) - 0.1;
					AlfaDPoint	begApoint = GetLinePoint( capLength, angle, fromPoint );
					// For horizontal or vertical segments the shared coordinate is copied back
					// exactly, so angle round-off can't bend the end of the stroke.
					if( fromPoint.X == toPoint.X )
						begApoint.X = fromPoint.X;
					if( fromPoint.Y == toPoint.Y )
						begApoint.Y = fromPoint.Y;
					point = begApoint;					
					break;
				case DiagramLineCap.Flat:
				case DiagramLineCap.DiamondAnchor:
				case DiagramLineCap.RoundAnchor:
				case DiagramLineCap.SquareAnchor:
					point = fromPoint;
					break;
				case DiagramLineCap.None:
					point = fromPoint;
					break;
				case DiagramLineCap.Angle:					
					capLength = GetLinePenInflation() / Math.Sin( DegreesToRadians( LineCapAngle( pA ) ) );
					point = GetLinePoint( capLength, angle, fromPoint );
					break;
				case DiagramLineCap.LeftAngle:
				case DiagramLineCap.RightAngle:
					capLength = GetLinePenInflation() * 2 / Math.Sin( DegreesToRadians( LineCapAngle( pA ) ) );
					point = GetLinePoint( capLength, angle, fromPoint );
					break;
				case DiagramLineCap.Rhomb:
				case DiagramLineCap.ColoredRhomb:
					// Rhomb caps reserve twice the base length plus the pen inflation; the default
					// case reserves the base length plus inflation, one less for arrowed
					// triangles.
					capLength = GetLinePenInflation() + capLength * 2;
					AlfaDPoint	x2Apoint = GetLinePoint( capLength, angle, fromPoint );
					if( fromPoint.X == toPoint.X )
						x2Apoint.X = fromPoint.X;
					if( fromPoint.Y == toPoint.Y )
						x2Apoint.Y = fromPoint.Y;
					point = x2Apoint;					
					break;
				case DiagramLineCap.Circle:
				case DiagramLineCap.Square:
				case DiagramLineCap.RelationOneToN:
					point = fromPoint;
					break;
				default:
					capLength = GetLinePenInflation() + capLength;
					if( aCapInfo.Style == DiagramLineCap.ArrowedTriangle || aCapInfo.Style == DiagramLineCap.ColoredArrowedTriangle )
						capLength--;
					AlfaDPoint	apoint = GetLinePoint( capLength, angle, fromPoint );
					if( fromPoint.X == toPoint.X )
						apoint.X = fromPoint.X;
					if( fromPoint.Y == toPoint.Y )
						apoint.Y = fromPoint.Y;
					point = apoint;
					break;
			}
			return point;
		}


		/// <summary>
		/// Needs at least two points, because it indexes points[1] and points[Count-2]. The stroke
		/// runs through all vertices with its two ends replaced by the cap points, and each cap is
		/// then drawn from the neighbouring vertex to the true end.
		/// </summary>
		public void	DrawWithCaps()
		{
			Pen	pen = CreatePen();

			AlfaDPoint	begPoint = GetStartPoint( true );
			AlfaDPoint	endPoint = GetEndPoint( true );

			DiagramLineCapInfo	begCap = GetLineStartCap();
			DiagramLineCapInfo	endCap = GetLineEndCap();

			AlfaDPoint	begApoint = GetLineCapPoint( begCap, begPoint, points[1] );
			AlfaDPoint	endApoint = GetLineCapPoint( endCap, endPoint, points[points.Count - 2] );

			Point[]	devPoints = new Point[points.Count];
			devPoints[0] = state.ToDevPoint( begApoint );
			for( int i = 1; i < points.Count - 1; i++ )
				devPoints[i] = state.ToDevPoint( points[i] );
			devPoints[points.Count - 1] = state.ToDevPoint( endApoint );

			state.Graphics.DrawLines( pen, devPoints );
			
			pen.Dispose();

			if( begCap.Style != DiagramLineCap.None )
				DrawLineCap( begCap, points[1], begPoint );

			if( endCap.Style != DiagramLineCap.None )
				DrawLineCap( endCap, points[points.Count - 2], endPoint );
		}	


		/// <summary>
		/// Draws one end cap with its tip at toPoint, pointing away from fromPoint. Anchor styles
		/// are filled shapes centred on the tip. Square and Circle are outlined shapes. The
		/// remaining styles are built from two arm points around the tip, with each branch
		/// disposing the pens and brushes it creates.
		/// </summary>
		protected void	DrawLineCap( DiagramLineCapInfo arrow, AlfaDPoint fromPoint, AlfaDPoint toPoint )
		{
			if( arrow.Style == DiagramLineCap.None || arrow.Style == DiagramLineCap.Flat )
				return;

			AlfaDPoint	lastApoint;

			double	mp = GetLinePenInflation();			
			PenAttributes	pA = GetLinePenAttr();
			double	capAngle = LineCapAngle( pA );
			double	capLength = mp + arrowLengths[(int)arrow.Size];
			Point	devFromPoint = state.ToDevPoint( fromPoint );
			Point	devToPoint = state.ToDevPoint( toPoint );
			Pen		pen = null;
			Brush	br = null;

			if( arrow.Style == DiagramLineCap.SquareAnchor || arrow.Style == DiagramLineCap.DiamondAnchor || arrow.Style == DiagramLineCap.RoundAnchor )
			{
				double	penWidth = state.GetLogPenWidth( GetAnchorCapPenWidth( pA ) );
				// Anchor shapes are sized at 1.5 times the logical anchor pen width.
				penWidth *= 1.5;
				double	toFromAngle = LineAngle( ref toPoint, ref fromPoint );
				Brush	apBr;
				if( pA.IsTransparent )
					apBr = CreateTransparentBrush();
				else
					apBr = CreateBrush( pA.Color );
				if( arrow.Style == DiagramLineCap.RoundAnchor )
				{
					AlfaDRect	elRect = new AlfaDRect( toPoint, new AlfaDSize( 0, 0 ) );
					elRect.Inflate( penWidth, penWidth );
					Rectangle	elDevRect = state.ToDevRect( elRect );
					state.Graphics.FillEllipse( apBr, elDevRect );
					apBr.Dispose();
					return;
				}
				else
				{
					double piOn2 = Math.PI / 2;
					double piOn4 = Math.PI / 4;
					double	sectSize = piOn2;
					// IEEERemainder reduces the direction modulo a quarter turn. A result near 0
					// for SquareAnchor, or near pi/4 for DiamondAnchor, means the shape's edges
					// lie on the axes, so it is filled as a plain rectangle.
					double	changeAngle = Math.IEEERemainder( toFromAngle + Math.PI, sectSize );
					bool	isRectangle = false;
					if( ( arrow.Style == DiagramLineCap.SquareAnchor && Math.Abs( changeAngle ) < 0.000005 )
						|| ( arrow.Style == DiagramLineCap.DiamondAnchor && Math.Abs( changeAngle - piOn4 ) < 0.000005 ) )
						isRectangle = true;

					if( isRectangle )
					{
						AlfaDRect	elRect = new AlfaDRect( toPoint, new AlfaDSize( 0, 0 ) );
						elRect.Inflate( penWidth / 2, penWidth / 2 );
						Rectangle	elDevRect = state.ToDevRect( elRect );
						state.Graphics.FillRectangle( apBr, elDevRect );
					}
					else
					{
						// Otherwise four corners at half the width from the tip, a quarter turn
						// apart, are rotated with the line; SquareAnchor adds pi/4 so its edges,
						// not its corners, face along the line.
						double	dstFromOrigin = penWidth / 2;
						double	newAngle = 0;
						if( arrow.Style == DiagramLineCap.SquareAnchor )
							newAngle = piOn4;
						Point[]	descPoints = new Point[4];
						AlfaDPoint	anchorPoint = GetLinePoint( dstFromOrigin, To2PiInterval( toFromAngle + ( piOn2 * 0 + newAngle ) ), toPoint );
						descPoints[0] = state.ToDevPoint( anchorPoint );
						anchorPoint = GetLinePoint( dstFromOrigin, To2PiInterval( toFromAngle + ( piOn2 * 1 + newAngle ) ), toPoint );
						descPoints[1] = state.ToDevPoint( anchorPoint );
						anchorPoint = GetLinePoint( dstFromOrigin, To2PiInterval( toFromAngle + ( piOn2 * 2 + newAngle ) ), toPoint );
						descPoints[2] = state.ToDevPoint( anchorPoint );
						anchorPoint = GetLinePoint( dstFromOrigin, To2PiInterval( toFromAngle + ( piOn2 * 3 + newAngle ) ), toPoint );
						descPoints[3] = state.ToDevPoint( anchorPoint );
						state.Graphics.FillPolygon( apBr, descPoints);
					}
				}
				apBr.Dispose();
				return;
			}

			if( arrow.Style == DiagramLineCap.Square || arrow.Style == DiagramLineCap.Circle )
			{
				AlfaDRect	dRect = new AlfaDRect( toPoint, new AlfaDSize( 0, 0 ) );
				dRect.Inflate( capLength / 2, capLength / 2 );
				pen = CreateSolidPen();
				br = CreateBrush();
				Rectangle	devRect = state.ToDevRect( dRect );
				if( arrow.Style == DiagramLineCap.Square )
					state.Graphics.DrawRectangle( pen, br, devRect );
				else
					state.Graphics.DrawEllipse( pen, br, devRect );
				pen.Dispose();
				br.Dispose();
				return;
			}
			
			// When both ends land on the same device pixel there is no usable direction, so only a
			// short line is drawn.
			if( devFromPoint == devToPoint )
			{				
				pen = CreatePen();
				state.Graphics.DrawLine( pen, devFromPoint, devToPoint );
				pen.Dispose();
				return;
			}

			double	toFromAngleGeneryc = LineAngle( ref toPoint, ref fromPoint );
			if( arrow.Style == DiagramLineCap.ArrowAnchor )
			{
				double	piOn2 = Math.PI / 2;
				// The arrow anchor is a filled triangle whose base lies ptWidth/tan(30 degrees)
				// back from the tip with half-width ptWidth; axis-aligned lines get exact base
				// corners.
				double	ptWidth = state.GetLogPenWidth( GetAnchorCapPenWidth( pA ) );
				capLength = ptWidth / Math.Tan( DegreesToRadians( 30 ) );
				AlfaDPoint	begApoint = GetLinePoint( capLength, toFromAngleGeneryc, toPoint );
				if( fromPoint.X == toPoint.X )
					begApoint.X = fromPoint.X;
				if( fromPoint.Y == toPoint.Y )
					begApoint.Y = fromPoint.Y;
				AlfaDPoint[]	dPoints = new AlfaDPoint[3];
				dPoints[1] = toPoint;
				if( fromPoint.X == toPoint.X )
				{
					dPoints[0] = new AlfaDPoint( fromPoint.X - ptWidth, begApoint.Y );
					dPoints[2] = new AlfaDPoint( fromPoint.X + ptWidth, begApoint.Y );
				} 
				else if( fromPoint.Y == toPoint.Y )
				{
					dPoints[0] = new AlfaDPoint( begApoint.X, fromPoint.Y - ptWidth );
					dPoints[2] = new AlfaDPoint( begApoint.X, fromPoint.Y + ptWidth );
				} 
				else
				{
					dPoints[0] = GetLinePoint( ptWidth, To2PiInterval( toFromAngleGeneryc + piOn2 ), begApoint );
					dPoints[2] = GetLinePoint( ptWidth, To2PiInterval( toFromAngleGeneryc + piOn2 * 3 ), begApoint );
				}
				Point[]	arrowDevPoints = new Point[3];
				arrowDevPoints[0] = state.ToDevPoint( dPoints[0] );
				arrowDevPoints[1] = state.ToDevPoint( dPoints[1] );
				arrowDevPoints[2] = state.ToDevPoint( dPoints[2] );

				Brush	dBr;
				if( pA.IsTransparent )
					dBr = CreateTransparentBrush();
				else
					dBr = CreateBrush( pA.Color );
				state.Graphics.FillPolygon( dBr, arrowDevPoints);
				dBr.Dispose();
				return;
			}

			pen = CreateSolidPen();
			AlfaDPoint	lapPoint = new AlfaDPoint( 0, 0 );	
			lastApoint = AlfaDPoint.Empty;
			AlfaDPoint	prevApoint = AlfaDPoint.Empty;
			// Works out how far the widened pen outline of the cap overshoots its tip. It builds
			// the cap in local device coordinates with the tip at the origin, widens and flattens
			// the path, and takes the most negative X. The tip is then pulled back by that amount
			// along the line.
			if( arrow.Style != DiagramLineCap.RelationOneToN )
			{
				double	triangLength = 0;
				if( arrow.Style == DiagramLineCap.ArrowedTriangle || arrow.Style == DiagramLineCap.ColoredArrowedTriangle )
				{
					// Arrowed triangles with a one-unit pen use a fixed 0.1 pull-back, which also
					// skips the path measurement below.
					if( penAttr.Width == 1 )
						triangLength = 0.1;
					else
					{
						lastApoint = new AlfaDPoint( capLength, 0 );
						prevApoint = GetLinePoint( capLength, 0 + DegreesToRadians( capAngle ), lapPoint );
					}
				}
				else
				{
					lastApoint = GetLinePoint( capLength, 0 + DegreesToRadians( capAngle ), lapPoint );
					prevApoint = GetLinePoint( capLength, 0 + DegreesToRadians( -capAngle ), lapPoint );
				}
				if( triangLength == 0 )
				{
					Point[]	trDevPoints = new Point[3];
					trDevPoints[0] = (Point)lastApoint;
					trDevPoints[1] = (Point)lapPoint;
					trDevPoints[2] = (Point)prevApoint;
					GraphicsPath	trPath = new GraphicsPath();
					trPath.AddLines( trDevPoints );
					trPath.Widen( pen );
					trPath.Flatten();
					float	minX = 0;
					for( int i = 0; i < trPath.PointCount; i++ )
					{
						if( trPath.PathPoints[i].X < minX )
							minX = trPath.PathPoints[i].X;
					}
					triangLength = (int)( -minX );
					trPath.Dispose();
				}

				toPoint = GetLinePoint( state.ToLogXSize( triangLength ), toFromAngleGeneryc, toPoint );
			}

			switch( arrow.Style )
			{
				case DiagramLineCap.RelationOneToN:
				case DiagramLineCap.Rhomb:
				case DiagramLineCap.ColoredRhomb:
					// Rhomb and one-to-N arms sit capLength back along the line, half of capLength
					// to each side of it.
					lastApoint = GetLinePoint( capLength, toFromAngleGeneryc, toPoint );
					prevApoint = GetLinePoint( capLength / 2 , toFromAngleGeneryc + DegreesToRadians( 90 ), lastApoint );
					lastApoint = GetLinePoint( capLength / 2 , toFromAngleGeneryc + DegreesToRadians( -90 ), lastApoint );
					break;
				case DiagramLineCap.LeftAngle:
					// The angle caps keep one arm on the line itself, just long enough to clear
					// the pen width, and the other at the cap angle, to the left or right.
					lastApoint = GetLinePoint( state.ToLogXSize( penAttr.Width ) / Math.Sin( DegreesToRadians( capAngle ) ), toFromAngleGeneryc, toPoint );
					prevApoint = GetLinePoint( capLength, toFromAngleGeneryc + DegreesToRadians( -capAngle ), toPoint );
					break;
				case DiagramLineCap.RightAngle:
					lastApoint = GetLinePoint( state.ToLogXSize( penAttr.Width ) / Math.Sin( DegreesToRadians( capAngle ) ), toFromAngleGeneryc, toPoint );
					prevApoint = GetLinePoint( capLength, toFromAngleGeneryc + DegreesToRadians( capAngle ), toPoint );
					break;
				default:
					lastApoint = GetLinePoint( capLength, toFromAngleGeneryc + DegreesToRadians( capAngle ), toPoint );
					prevApoint = GetLinePoint( capLength, toFromAngleGeneryc + DegreesToRadians( -capAngle ), toPoint );
					break;
			}

			Point[]	devPoints = new Point[3];
			devPoints[0] = state.ToDevPoint( lastApoint );
			devPoints[1] = state.ToDevPoint( toPoint );
			devPoints[2] = state.ToDevPoint( prevApoint );
			switch( arrow.Style )
			{
					case DiagramLineCap.Angle:
					case DiagramLineCap.LeftAngle:
					case DiagramLineCap.RightAngle:
					state.Graphics.DrawLines( pen, devPoints );
					break;
				// Triangle uses the default brush, while the Colored variants fill with the pen
				// colour or a transparent brush.
				case DiagramLineCap.Triangle:
					br = CreateBrush();
					state.Graphics.DrawPolygon( pen, br, devPoints );
					break;					
				case DiagramLineCap.ColoredTriangle:
					if( pA.IsTransparent )
						br = CreateTransparentBrush();
					else
						br = CreateBrush( pA.Color );
					state.Graphics.DrawPolygon( pen, br, devPoints );
					break;					
				case DiagramLineCap.ArrowedTriangle:
					br = CreateBrush();
					// Arrowed triangles add a fourth point capLength-1 back along the line, giving
					// the polygon its notched back edge.
					Point[]	descPoints1 = new Point[4];
					devPoints.CopyTo( descPoints1, 0 );
					AlfaDPoint	prAPoint = GetLinePoint( capLength - 1 , toFromAngleGeneryc + DegreesToRadians( 0 ), toPoint );
					descPoints1[3] = state.ToDevPoint( prAPoint );
					state.Graphics.DrawPolygon( pen, br, descPoints1 );
					break;
				case DiagramLineCap.ColoredArrowedTriangle:
					if( pA.IsTransparent  )
						br = CreateTransparentBrush();
					else
						br = CreateBrush( pA.Color );
					Point[]	descPoints2 = new Point[4];
					devPoints.CopyTo( descPoints2, 0 );
					AlfaDPoint	phApoint = GetLinePoint( capLength - 1 , toFromAngleGeneryc + DegreesToRadians( 0 ), toPoint );
					descPoints2[3] = state.ToDevPoint( phApoint );
					state.Graphics.DrawPolygon( pen, br, descPoints2 );
					break;
				case DiagramLineCap.Rhomb:
					br = CreateBrush();
					// The fourth point at twice capLength, opposite the tip, closes the two side
					// points into a rhombus.
					Point[]	descPoints3 = new Point[4];
					devPoints.CopyTo( descPoints3, 0 );
					AlfaDPoint	rmApoint = GetLinePoint( capLength * 2 , toFromAngleGeneryc + DegreesToRadians( 0 ), toPoint );
					descPoints3[3] = state.ToDevPoint( rmApoint );
					state.Graphics.DrawPolygon( pen, br, descPoints3 );
					break;
				case DiagramLineCap.ColoredRhomb:
					if( pA.IsTransparent )
						br = CreateTransparentBrush();
					else
						br = CreateBrush( pA.Color );
					Point[]	descPoints4 = new Point[4];
					devPoints.CopyTo( descPoints4, 0 );
					AlfaDPoint	crApoint = GetLinePoint( capLength * 2 , toFromAngleGeneryc + DegreesToRadians( 0 ), toPoint );
					descPoints4[3] = state.ToDevPoint( crApoint );
					state.Graphics.DrawPolygon( pen, br, descPoints4 );
					break;
				case DiagramLineCap.RelationOneToN:
					// One-to-N draws only the crossbar between the two side points; when they are
					// aligned on an axis, the comparisons decide which of them the line starts
					// from.
					int	firstPointIndex = 2, secondPointIndex = 0;
					if( devPoints[0].X == devPoints[2].X && 	Math.Abs( devPoints[0].Y - devPoints[1].Y ) < Math.Abs( devPoints[2].Y - devPoints[1].Y ) )
					{
						firstPointIndex = 0;
						secondPointIndex = 2;
					}
					if( devPoints[0].Y == devPoints[2].Y && 	Math.Abs( devPoints[0].X - devPoints[1].X ) < Math.Abs( devPoints[2].X - devPoints[1].X ) )
					{
						firstPointIndex = 0;
						secondPointIndex = 2;
					}
					state.Graphics.DrawLine( pen, devPoints[firstPointIndex], devPoints[secondPointIndex] );
					break;
			}
			if( br != null )
				br.Dispose();
			pen.Dispose();
		}
	}
}

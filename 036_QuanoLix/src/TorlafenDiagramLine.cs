/*
 * A polyline diagram object whose committed points live in its AlfaDiagramLineShape. Interactive
 * create, move and resize steps work on a scratch list, opPoints, and change the shape's points
 * only when a step ends: EndCreateStep writes the point directly, and EndResize goes through an
 * undoable command. resizedPoint, set by SetOpObject and moved on by breakpoint insertion, links
 * StartResize, Resize and EndResize. Text boxes tied to positions along the line are re-tied or
 * moved after edits, and removing duplicated points shifts their tie indices to match.
 */
using System;
using QuanoLix;
namespace QuanoLix
{
	//-------------------------------------------------------------------------------
	public class AlfaDiagramLine : AlfaDiagramObject
	//-------------------------------------------------------------------------------
	{
		//-----------------------------------------------------------------------
		public static AlfaDiagramObjectCreateAction CreateAction
		//-----------------------------------------------------------------------
		{
			get
			{return new AlfaDiagramObjectCreateAction("Resources.Line.bmp", 
					"Resources.Line.cur",AlfaDiagramObjectCreationSteps.Multiple, Name);}
		}
		//-----------------------------------------------------------------------
		public static string Name
		//-----------------------------------------------------------------------
		{
			get
			{return "Line";}
		}
		//-----------------------------------------------------------------------
		public static string ShortName
		//-----------------------------------------------------------------------
		{
			get
			{return "LN";}
		}

		//-----------------------------------------------------------------------
		public AlfaDiagramLine()
				//-----------------------------------------------------------------------
		{
		} //end of TorlafenDiagramLine

		/// <summary>
		/// The index of the shape point being edited. SetOpObject sets it before a resize, and
		/// StartResize moves it on by one when a breakpoint is inserted.
		/// </summary>
		protected int resizedPoint = 0;
		protected override void Dispose(bool disposing)
		//-----------------------------------------------------------------------
		{
			base.Dispose ( disposing );
		}


		//-----------------------------------------------------------------------
		public override string ObjectName
		//-----------------------------------------------------------------------
		{
			get
			{ return Name;}
		}


		//-----------------------------------------------------------------------
		public override string ObjectNameShort
		//-----------------------------------------------------------------------
		{
			get
			{return ShortName;}
		}

    //----------------------------------------------------------------------
    public override string GetDesignNamePrefix()
    //----------------------------------------------------------------------
    {
      return "Line";
    }

    //-----------------------------------------------------------------------
		protected AlfaDiagramLineShape LineShape
		//-----------------------------------------------------------------------
		{
			// The cast holds because CreateShape returns an AlfaDiagramLineShape.
			get
			{return (AlfaDiagramLineShape)shape;}
		}

		//-----------------------------------------------------------------------
		protected override AlfaDiagramObjectShape CreateShape()
		//-----------------------------------------------------------------------
		{
			return new AlfaDiagramLineShape();
		}

		//-----------------------------------------------------------------------
		public AlfaDPointArray Points
		//-----------------------------------------------------------------------
		{
			get
			{return LineShape.Points;}
		}
		//-----------------------------------------------------------------------
		public override AlfaDSize GetDefaultSize()
		//-----------------------------------------------------------------------
		{
			return new AlfaDSize(10, 10);
		} //end of GetDefaultSize

    //------------------------------------------------------------------------
    public override string GetObjectDescriptor()
    //------------------------------------------------------------------------
    {
      return GetDescriptorTypeString("AlfaDiagramLineDescriptor");
    }

    //------------------------------------------------------------------------
    public override string GetDesignObjectDescriptor()
    //------------------------------------------------------------------------
    {
      return GetDesignDescriptorTypeString("AlfaDesignDiagramLineDescriptor");
    }

		//-----------------------------------------------------------------------
		protected AlfaDPointArray opPoints = new AlfaDPointArray();
		protected AlfaDPoint mp = new AlfaDPoint(0, 0);	
		//-----------------------------------------------------------------------
		public AlfaDPointArray GetLinePointsForGdiOp()
		//-----------------------------------------------------------------------
		{
			// Returns the live scratch list itself, not a copy, so later step methods change what
			// the caller holds.
			return opPoints;
		}	

		//-----------------------------------------------------------------------
		public override AlfaDRect CurrentActionRectangle()
		//-----------------------------------------------------------------------
		{
			// The bounds start from the first point, so opPoints must not be empty. For example,
			// points (5,8) and (2,10) give Left 2, Right 5, Top 8 and Bottom 10.
			AlfaDRect rect = new AlfaDRect(opPoints[0], opPoints[0]);

			for (int i = 0; i < opPoints.Count; i++) {
				if (rect.Left > opPoints[i].X)
					rect.Left = opPoints[i].X;
				if (rect.Right < opPoints[i].X)
					rect.Right = opPoints[i].X;
				if (rect.Top > opPoints[i].Y)
					rect.Top = opPoints[i].Y;
				if (rect.Bottom < opPoints[i].Y)
					rect.Bottom = opPoints[i].Y;
			}
			return rect;
		}

		//-----------------------------------------------------------------------
		public override bool Initialize(AlfaDPoint point)
		//-----------------------------------------------------------------------
		{
			
			// Initialize adds the first point, so every later StartCreateStep has a previous point
			// to pair with.
			LineShape.Points.Add(point);
			Initialized = true;			
			actionComplete = false;
			return true;		
		}


		//-----------------------------------------------------------------------
		public override void StartCreateStep(AlfaDPoint point)
		//-----------------------------------------------------------------------
		{
			actionComplete = false;
			this.action = null;

			AlfaDPointArray pa = LineShape.Points;
			// After the Add there are at least two points, and opPoints holds the last segment:
			// the previous point at index 0 and the new point at index 1.
			pa.Add(point);

			opPoints.Clear();
			opPoints.Add(pa[pa.Count - 2]);
			opPoints.Add(pa[pa.Count - 1]);
		} //end of StartCreate

		//-----------------------------------------------------------------------
		public override void ContinueCreateStep(AlfaDPoint point, bool bShiftKey)
		//-----------------------------------------------------------------------
		{
			// Only the preview end moves here. With Shift held the segment snaps to the axis with
			// the larger change. For example, (0,0) to (3,10) becomes (0,10), a vertical segment;
			// equal changes give a horizontal one.
			opPoints[1] = point;
			if (bShiftKey)
			{
				if(Math.Abs(opPoints[0].X - opPoints[1].X) < Math.Abs(opPoints[0].Y - opPoints[1].Y))
				{
					AlfaDPoint temp = opPoints[1];
					temp.X = opPoints[0].X;
					opPoints[1] = temp;
				}
				else
				{
					AlfaDPoint temp = opPoints[1];
					temp.Y = opPoints[0].Y;
					opPoints[1] = temp;
				}
			}
		}

		//-----------------------------------------------------------------------
		public override void EndCreateStep()
		//-----------------------------------------------------------------------
		{
			// The guard makes the commit happen once per step; the previewed end overwrites the
			// shape's last point.
			if (this.actionComplete)
				return;
			actionComplete = true;
			AlfaDPointArray pa = LineShape.Points;
			pa[pa.Count - 1] = opPoints[1];
		}

		//-----------------------------------------------------------------------
		public override void StartMove(AlfaDiagramObjectAction anAction)
		//-----------------------------------------------------------------------
		{
			base.StartMove(anAction);

			// opPoints starts as a copy of the committed points for the move preview.
			opPoints.Clear();
			AlfaDPointArray pa = LineShape.Points;
			for (int i = 0; i < pa.Count; i ++) {
				opPoints.Add(pa[i]);
			}
		}

		//-----------------------------------------------------------------------
		public override void Move(ref AlfaDSize offset)
		//-----------------------------------------------------------------------
		{
			// The preview is rebuilt from the committed points each time, so offset is the total
			// displacement since the move began, not a step from the last call.
			opPoints.Clear();

			AlfaDPointArray pa = LineShape.Points;
			for (int i = 0; i < pa.Count; i ++) {
				opPoints.Add((pa[i] + offset));
			}
		}

		//-----------------------------------------------------------------------
		public override bool ValidateMove(ref AlfaDSize offset)
		//-----------------------------------------------------------------------
		{
			return base.ValidateMove(ref offset);
		}

		//-----------------------------------------------------------------------
		public override void StartResize(AlfaDiagramObjectAction anAction, AlfaDPoint point)
		//-----------------------------------------------------------------------
		{
			AlfaDPointArray pa = LineShape.Points;
			this.action = anAction;
			actionComplete = false;
			// A new breakpoint is snapped onto segment resizedPoint and inserted just after that
			// segment's start, and the new point becomes the one being edited. For example, a
			// click on segment 1 inserts at index 2.
			if (this.action == StandardDiagramObjectActions.InsertBreakPoint) {
				point = LineShape.AdjustToSegment(resizedPoint, point); 
				resizedPoint ++;
				pa.Insert(resizedPoint, point);
			}
			int index = resizedPoint;
			opPoints.Clear();
			// opPoints[1] is always the moving point and opPoints[0] a neighbour used as the
			// anchor. An inner point also gets its other neighbour at index 2. For the first
			// point, pa[1] serves as the anchor. At least two points are needed.
			if (index == 0) {
				opPoints.Add(pa[1]);
				opPoints.Add(pa[0]);
			}
			else if (index == pa.Count - 1) {
				opPoints.Add(pa[index - 1]);
				opPoints.Add(pa[index]);
			}
			else {
				opPoints.Add(pa[index - 1]);
				opPoints.Add(pa[index]);
				opPoints.Add(pa[index + 1]);
			}
		} //end of StartResize

		//-----------------------------------------------------------------------
		public override void Resize(AlfaDPoint point, bool bShiftKey)
		//-----------------------------------------------------------------------
		{
			// Shift snapping works as in creation. When there is a second neighbour, the free
			// coordinate also snaps to it if it is within 10 units, which forms a right-angle
			// corner. For example, anchor (0,0), neighbour (20,30) and a drag to (3,28) give
			// (0,30).
			opPoints[1] = point;
			if (bShiftKey)
			{
				if(Math.Abs(opPoints[0].X - opPoints[1].X) < Math.Abs(opPoints[0].Y - opPoints[1].Y))
				{
					AlfaDPoint temp = opPoints[1];
					temp.X = opPoints[0].X;
					if (opPoints.Count > 2){
						if(Math.Abs(opPoints[2].Y - opPoints[1].Y) < 10){
							temp.Y = opPoints[2].Y;
						}
					}
					opPoints[1] = temp;
				}
				else
				{
					AlfaDPoint temp = opPoints[1];
					temp.Y = opPoints[0].Y;
					if (opPoints.Count > 2){
						if(Math.Abs(opPoints[2].X - opPoints[1].X) < 10){
							temp.X = opPoints[2].X;
						}
					}
					opPoints[1] = temp;

				}
			}
		} //end of Resize

		//-----------------------------------------------------------------------
		public override void EndResize()
		//-----------------------------------------------------------------------
		{
			if (actionComplete)
				return;
			AlfaDPointArray pa = LineShape.Points;
			actionComplete = true;

			AlfaDRect rect = CurrentActionRectangle();
			// If the rectangle is refused, the breakpoint inserted in StartResize is removed, and
			// the shape returns to its points before the resize.
			if (!(CanEndResize(rect))) {
				if (this.action == StandardDiagramObjectActions.InsertBreakPoint)
					pa.RemoveAt(resizedPoint);
				return;
			}

			// The text box ties are updated while the temporary breakpoint still exists, then the
			// breakpoint is removed. The command is handed the InsertBreakPoint action and the
			// index, so the recorded command is what changes the shape.
			if (this.action == StandardDiagramObjectActions.InsertBreakPoint) {
				SetTextBoxTiePositions(resizedPoint, true);
				pa.RemoveAt(resizedPoint);
			}
			
			AlfaDPoint point = opPoints[1];
			AlfaDiagramCommandModifyLinePoint command = 
				new AlfaDiagramCommandModifyLinePoint(owner, 
				this, action, ref point, resizedPoint) ;
			// The command is recorded with the undo manager and then executed. Only text boxes
			// tied near the edited point are moved afterwards.
			owner.UndoManager.AddCommand(command);
			command.Execute();

			MoveTextBoxes(resizedPoint);
		} //end of EndResize

		//-----------------------------------------------------------------------
		public override void SetOpObject(object anObj)
		//-----------------------------------------------------------------------
		{
			// The object must be a boxed int; any other type throws InvalidCastException.
			resizedPoint = (int)anObj;
		}

		//-----------------------------------------------------------------------
		public override string GetActionMessage(AlfaDiagramObjectAction anAction)
		//-----------------------------------------------------------------------
		{
			return "";
		}



		//-----------------------------------------------------------------------
		public override void SetPosition(AlfaDRect rect, bool bMoveAttachment)
		//-----------------------------------------------------------------------
		{
			// The old points are copied for the undo command before Shift changes them.
			AlfaDPointArray oldPoints = new AlfaDPointArray(LineShape.Points);

			AlfaDRect currentRegion = OccupiedRectangle();
			// Only the top-left corner of rect is used, and its size is ignored. For example, an
			// occupied area at (10,10) and a rect at (40,15) shift the line by (30,5).
			AlfaDSize offset = rect.TopLeft - currentRegion.TopLeft;
			Shift(ref offset);

			AlfaDiagramCommandLinePosition command
				= new AlfaDiagramCommandLinePosition(
				owner, this, oldPoints, LineShape.Points);
			// The command is only recorded, not executed, because Shift has already applied the
			// move.
			owner.UndoManager.AddCommand(command);
			if (bMoveAttachment) {
				MoveTextBoxes(-1);
			}else {
				SetTextBoxTiePositions(-1, true);
			}
			
		}

    //-----------------------------------------------------------------------
    public override void MoveAttachedTextBox(AlfaDiagramTextBox tb, int tiePosRange, bool bAddCommand=true)
		//-----------------------------------------------------------------------
		{
			// Boxes with TieInfo.Position -1 are skipped, and so are lines with fewer than two
			// points.
			if (tb.TieInfo.Position == -1)
				return;
			int this_points_count = LineShape.Points.Count;
			if (this_points_count < 2)
				return;
			
			int actualTiePointIndex = AlfaDiagramTiePosition.ToPointIndex(tb.TieInfo.Position, this_points_count);

			// With a range given, only boxes whose tie point index is within one of the range's
			// point index are moved.
			if (tiePosRange != -1) {
				int tiePosRangePointIndex = AlfaDiagramTiePosition.ToPointIndex(tiePosRange, this_points_count);
				if (Math.Abs(actualTiePointIndex - tiePosRangePointIndex) > 1)
					return;
			}

			AlfaDPoint tbpos = tb.Box.Center;
			AlfaDPoint tiepos = GetTiePoint(tb.TieInfo);
			// The box is moved so that its center lands on the tie point. MoveAll is used when the
			// move is recorded and Shift when it is not; update rectangles are added both before
			// and after the move.
			AlfaDSize offset = tiepos - tbpos;
			if ((offset.Width != 0) || (offset.Height != 0)) {
				AddBackUpdateRectangles(tb);
				if (bAddCommand) {
					tb.MoveAll(ref offset);
				} else {
					tb.Shift(ref offset);
				}
				AddBackUpdateRectangles(tb);
			}
		} //end of MoveAttachedTextBox

    //-----------------------------------------------------------------------
    public void SetTextBoxTiePositions()
    //-----------------------------------------------------------------------
    {
      // Re-ties every attached box to its current position without recording undo commands.
      foreach (AlfaDiagramTextBox anTb in this.AttachedBoxes)
      {
        SetTextBoxTiePosition(anTb, -1, false);
      }
    }

    //-----------------------------------------------------------------------
    public override void SetTextBoxTiePosition(AlfaDiagramTextBox tb, int tiePosRange, bool bAddCommand)
		//-----------------------------------------------------------------------
		{
			if (tb.TieInfo.Position == -1)
				return;
			int this_points_count = LineShape.Points.Count;
			if (this_points_count < 2)
				return;

			int actualTiePointIndex = AlfaDiagramTiePosition.ToPointIndex(tb.TieInfo.Position, this_points_count);

			if (tiePosRange != -1) {
				int tiePosRangePointIndex = AlfaDiagramTiePosition.ToPointIndex(tiePosRange, this_points_count);
				if (Math.Abs(actualTiePointIndex - tiePosRangePointIndex) > 1)
					return;
			}

			// The tie is recomputed from the box's rounded center. The command always runs and is
			// added to the undo manager only when bAddCommand is true.
			AlfaDPoint point = tb.Box.Center;
			point.Round();

			AlfaDiagramTiePosition tiePos = new AlfaDiagramTiePosition();
			LineShape.SetTiePosition(tiePos,point);
			AlfaDiagramCommandTextBoxTieInfo cmd = new AlfaDiagramCommandTextBoxTieInfo(this.Owner, tb, tiePos);
			cmd.Execute();
			if (bAddCommand) {
				owner.UndoManager.AddCommand(cmd);
			}
		} //end SetTextBoxTiePosition

		//-----------------------------------------------------------------------
		public void RemoveDuplicatedPoints()
		//-----------------------------------------------------------------------
		{
			// Scans the interior points from the second-to-last back to the second and deletes
			// each one equal to the next point kept after it. The first and last points are never
			// deleted. For example, [A,B,B,B,C] becomes [A,B,C]. Going backward keeps the indices
			// still to be visited valid.
			AlfaDPointArray this_points = LineShape.Points;
			if (this_points.Count <= 2)
				return;

			AlfaDPoint last_point = this_points[this_points.Count - 1];
			AlfaIntArray delObjects = new AlfaIntArray();

			for (int i = this_points.Count - 2; i >= 1; i--)
			{
				AlfaDPoint curr_point = this_points[i];
				if (curr_point == last_point) {
					AlfaDiagramCommandModifyLinePoint command = 
						new AlfaDiagramCommandModifyLinePoint(owner, 
						this, StandardDiagramObjectActions.DeleteBreakPoint, ref curr_point, i);
					owner.UndoManager.AddCommand(command);
					command.Execute();
					delObjects.Add(i);
				} else {
					last_point = curr_point;
				}
			}

			// Each box with no predefined position has its tie index lowered by the number of
			// deleted indices below it. For example, with deletions at 3 and 2, a box tied at 4
			// moves to 2.
			if (delObjects.Count > 0) {
				for (int i = 0; i < this.attachedBoxes.Count; i++) {
					AlfaDiagramTextBox attBox = this.attachedBoxes[i];
					if (!(attBox.TieInfo.HasPredefinedPosition())) {
						int delCnt = 0;
						for (int j = 0; j < delObjects.Count; j++) {
							if (attBox.TieInfo.Position > delObjects[j]) {
								delCnt++;
							}
						}
						if (delCnt > 0) {
							AlfaDiagramTiePosition tiePos = new AlfaDiagramTiePosition(attBox.TieInfo);
							tiePos.Position = tiePos.Position - delCnt;
							AlfaDiagramCommandTextBoxTieInfo cmd = new AlfaDiagramCommandTextBoxTieInfo(owner, attBox, tiePos);
							owner.UndoManager.AddCommand(cmd);
							cmd.Execute();
						}
					}
				}
			}
		} //end of RemoveDuplicatedPoints

		//-----------------------------------------------------------------------
		public AlfaDiagramTiePosition GetTiePositionInfo(LinkDecoration aDecor)
		//-----------------------------------------------------------------------
		{
			// By default the decoration sits 5 units off the line at angle 0. The Pure variants
			// set that offset to 0. Start, center and end map to positions -2, -3 and -4; start
			// and end sit at distance 0.2, or 0.3 on lines with more than two points, and center
			// at 0.5.
			AlfaDiagramTiePosition aTiePosition = new AlfaDiagramTiePosition();
			aTiePosition.Angle = 0.0;
			aTiePosition.OrtoDistance = 5.0;

			switch (aDecor.Position)
			{
				case AlfaDecorationPosition.PureStart:
					aTiePosition.OrtoDistance = 0;
					aTiePosition.Position = -2;
					aTiePosition.Distance = 0.2;
					if (this.LineShape.Points.Count > 2)
						aTiePosition.Distance = 0.3;
					break;
				case AlfaDecorationPosition.Start:
					aTiePosition.Position = -2;
					aTiePosition.Distance = 0.2;
					if (this.LineShape.Points.Count > 2)
						aTiePosition.Distance = 0.3;
					break;
				case AlfaDecorationPosition.Center:
					aTiePosition.Position = -3;
					aTiePosition.Distance = 0.5;
					break;
				case AlfaDecorationPosition.PureCenter:
					aTiePosition.Position = -3;
					aTiePosition.Distance = 0.5;
					aTiePosition.OrtoDistance = 0;
					break;
				case AlfaDecorationPosition.PureEnd:
					aTiePosition.OrtoDistance = 0;
					aTiePosition.Position = -4;
					aTiePosition.Distance = 0.2;
					if (this.LineShape.Points.Count > 2)
						aTiePosition.Distance = 0.3;
					break;
				case AlfaDecorationPosition.End:
					aTiePosition.Position = -4;
					aTiePosition.Distance = 0.2;
					if (this.LineShape.Points.Count > 2)
						aTiePosition.Distance = 0.3;
					break;
			}
			return aTiePosition;
		} // end GetTiePositionInfo

		//-----------------------------------------------------------------------
		public AlfaDPoint GetTiePoint(LinkDecoration aDecor)
		//-----------------------------------------------------------------------
		{
			AlfaDiagramTiePosition tpi = GetTiePositionInfo(aDecor); 
			return GetTiePoint(tpi);
		}

		//-----------------------------------------------------------------------
		public AlfaDPoint GetTiePoint(AlfaDiagramTiePosition anInfo)
		//-----------------------------------------------------------------------
		{
			// The tie point geometry is delegated to the shape.
			return LineShape.GetTiePoint(anInfo);
		}		
		//-----------------------------------------------------------------------
		public override bool IsCorrectContent()
		//-----------------------------------------------------------------------
		{
			// A line is valid content only if the base check passes and it has at least two
			// points.
			if (!(base.IsCorrectContent()))
				return false;
			if (this.Points.Count < 2)
				return false;
			return true;
		}
	} //end of TorlafenDiagramLine class
}

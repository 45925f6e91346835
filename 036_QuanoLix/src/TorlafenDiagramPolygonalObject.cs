/*
 * Serves as the base for diagram nodes drawn as polygons. It forwards arrow length and edge
 * direction to the polygonal shape that subclasses create. It computes the polygon to draw during
 * an interactive operation. A resize that changes the arrow length becomes an undoable property
 * change: StartResize snapshots the value and EndResize compares against that snapshot, so the two
 * must be called as a pair.
 */
namespace QuanoLix
{
	public class AlfaDiagramPolygonalObject: AlfaDiagramRectObj
	{
		/// <summary>
		/// Arrow length captured by StartResize, compared by EndResize to decide whether an undo
		/// command is needed.
		/// </summary>
		protected double svArrowLength;

		public AlfaDiagramPolygonalObject()
		{
			// Marks the box as non-rectangular for the node shape created by the base class.
			NodeShape.BoxNonRectangular = true;
		}

		public override string GetObjectDescriptor()
		{
			return GetDescriptorTypeString("AlfaDiagramPolygonalDescriptor");
		}

		public override string GetDesignObjectDescriptor()
		{
			return GetDesignDescriptorTypeString("AlfaDesignDiagramPolygonalDescriptor");
		}

		protected AlfaDiagramPolygonalShape PolyShape
		{
			get
			{
				// Throws InvalidCastException when the shape is not a
				// TorlafenDiagramPolygonalShape. Subclasses must override CreateShape to return
				// one.
				return (AlfaDiagramPolygonalShape)shape;
			}
		}

		protected override AlfaDiagramObjectShape CreateShape()
		{
			return new AlfaDiagramNodeShape();
		}

		public double ArrowLength 
		{
			get
			{
				return PolyShape.ArrowLength;
			}
			set
			{
				PolyShape.ArrowLength = value;
			}
		}

		public AlfaEdgeDirection DesignEdgeDirection 
		{
			get
			{
				return PolyShape.Edge;
			}
			set
			{
				PolyShape.Edge = value;

				// Re-checks attached links after the edge changes, since the polygon's outline
				// moves.
				CheckLinks();
			}
		}

		/// <summary>
		/// Only Left, Right and LeftRight map across. Any other edge, such as Top, reads as Left.
		/// The setter ignores other values but still calls CheckLinks.
		/// </summary>
		public AlfaDesignArrowEdgeDirection DesignArrowEdgeDirection 
		{
			get
			{
				if (PolyShape.Edge == AlfaEdgeDirection.Left)
				{
					return AlfaDesignArrowEdgeDirection.Left;
				}
				
				if (PolyShape.Edge == AlfaEdgeDirection.Right)
				{
					return AlfaDesignArrowEdgeDirection.Right;
				}
					
				if (PolyShape.Edge == AlfaEdgeDirection.LeftRight)
				{
					return AlfaDesignArrowEdgeDirection.LeftRight;
				}

				return AlfaDesignArrowEdgeDirection.Left;
			}
			set
			{
				if (value == AlfaDesignArrowEdgeDirection.Left)
				{
					PolyShape.Edge = AlfaEdgeDirection.Left;
				}
				
				if (value == AlfaDesignArrowEdgeDirection.Right)
				{
					PolyShape.Edge = AlfaEdgeDirection.Right;
				}

				if (value == AlfaDesignArrowEdgeDirection.LeftRight)
				{
					PolyShape.Edge = AlfaEdgeDirection.LeftRight;
				}

				CheckLinks();
			}
		}

		/// <summary>
		/// While the double border is dragged, the outer polygon comes from the shape's own box
		/// minus the shadow, and it is then shrunk by the current double border. Any other action
		/// uses the normalized operation box.
		/// </summary>
		public AlfaDPoint[] GetPolygonalObjectPointsForGdiOp()
		{
			AlfaDRect	rc = AlfaDRect.Empty;
			AlfaDPoint[] aPoly = null;
			
			if (action == StandardDiagramObjectActions.MoveDoubleBorderPoint)
			{
				AlfaDRect opBox1 = new AlfaDRect(NodeShape.Box);
				
				if (NodeShape.Shadow)
				{
					// For example, a 100 by 60 box with a shadow and ShadowSize 2 yields a 98 by
					// 58 box.
					opBox1.Width -= state.ShadowSize;
					opBox1.Height -= state.ShadowSize;
				}

				aPoly = PolyShape.GetPolygonPoints(opBox1);

				double dDoubleBorder = PolyShape.RealDoubleBorder;

				if (dDoubleBorder > 0)
				{
					aPoly = PolyShape.InflatePolygonPoints(-dDoubleBorder);
				}
			}
			else
			{
				rc = opBox.Normalized();

				aPoly = PolyShape.GetPolygonPoints(rc);
			}

			return aPoly;
		}

		public override void StartResize(AlfaDiagramObjectAction anAction, AlfaDPoint point)
		{
			// Snapshots the arrow length before the base resize starts changing the shape.
			svArrowLength = PolyShape.ArrowLength;

			base.StartResize(anAction, point);
		}

		public override void EndResize()
		{
			// Skips all work once the action has already been completed, so a repeated call adds
			// no second undo command.
			if (actionComplete)
			{
				return;
			}

			base.EndResize();

			// Records an undo command only when the arrow length actually changed. SourceValue is
			// the snapshot, and FillTargetValue takes the current value.
			if (PolyShape.ArrowLength != svArrowLength)
			{
				AlfaDiagramPropertyInfo info = new AlfaDiagramPropertyInfo(PolyShape, "ArrowLength");

				info.SourceValue = svArrowLength;
				info.FillTargetValue();

				AlfaDiagramCommandModifyProperty command = new AlfaDiagramCommandModifyProperty(owner, this,
					info);

				owner.UndoManager.AddCommand(command);
			}
		}
	}
}

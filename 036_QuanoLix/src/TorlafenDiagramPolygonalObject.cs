namespace QuanoLix
{
	/// <summary>
	/// Base for nodes whose outline is a polygon inside the bounding box. It records the arrow
	/// length when a resize starts so the change can be undone.
	/// </summary>
	public class TorlafenDiagramPolygonalObject: TorlafenDiagramRectObj
	{
		protected double svArrowLength;

		public TorlafenDiagramPolygonalObject()
		{
			// Marks the box as non-rectangular, so the outline, not the full rectangle, is used
			// for the node's shape.
			NodeShape.BoxNonRectangular = true;
		}

		public override string GetObjectDescriptor()
		{
			return GetDescriptorTypeString("TorlafenDiagramPolygonalDescriptor");
		}

		public override string GetDesignObjectDescriptor()
		{
			return GetDesignDescriptorTypeString("TorlafenDesignDiagramPolygonalDescriptor");
		}

		protected TorlafenDiagramPolygonalShape PolyShape
		{
			get
			{
				// Throws InvalidCastException when the shape is not a
				// TorlafenDiagramPolygonalShape. Subclasses must override CreateShape to return
				// one.
				return (TorlafenDiagramPolygonalShape)shape;
			}
		}

		protected override TorlafenDiagramObjectShape CreateShape()
		{
			return new TorlafenDiagramNodeShape();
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

		public TorlafenEdgeDirection DesignEdgeDirection 
		{
			get
			{
				return PolyShape.Edge;
			}
			set
			{
				PolyShape.Edge = value;

				// Changing the edge direction moves the outline, so attached links are checked
				// again.
				CheckLinks();
			}
		}

		public TorlafenDesignArrowEdgeDirection DesignArrowEdgeDirection 
		{
			get
			{
				if (PolyShape.Edge == TorlafenEdgeDirection.Left)
				{
					return TorlafenDesignArrowEdgeDirection.Left;
				}
				
				if (PolyShape.Edge == TorlafenEdgeDirection.Right)
				{
					return TorlafenDesignArrowEdgeDirection.Right;
				}
					
				if (PolyShape.Edge == TorlafenEdgeDirection.LeftRight)
				{
					return TorlafenDesignArrowEdgeDirection.LeftRight;
				}

				// Any edge other than Left, Right or LeftRight is shown as Left.
				return TorlafenDesignArrowEdgeDirection.Left;
			}
			set
			{
				if (value == TorlafenDesignArrowEdgeDirection.Left)
				{
					PolyShape.Edge = TorlafenEdgeDirection.Left;
				}
				
				if (value == TorlafenDesignArrowEdgeDirection.Right)
				{
					PolyShape.Edge = TorlafenEdgeDirection.Right;
				}

				if (value == TorlafenDesignArrowEdgeDirection.LeftRight)
				{
					PolyShape.Edge = TorlafenEdgeDirection.LeftRight;
				}

				CheckLinks();
			}
		}

		public TorlafenDPoint[] GetPolygonalObjectPointsForGdiOp()
		{
			TorlafenDRect	rc = TorlafenDRect.Empty;
			TorlafenDPoint[] aPoly = null;
			
			// While the double border is being dragged, the polygon comes from the live box minus
			// the shadow, shrunk by the current double border. Otherwise it comes from the
			// normalized operation box.
			if (action == StandardDiagramObjectActions.MoveDoubleBorderPoint)
			{
				TorlafenDRect opBox1 = new TorlafenDRect(NodeShape.Box);
				
				if (NodeShape.Shadow)
				{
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

		public override void StartResize(TorlafenDiagramObjectAction anAction, TorlafenDPoint point)
		{
			// Saved here so EndResize can compare it with the final value.
			svArrowLength = PolyShape.ArrowLength;

			base.StartResize(anAction, point);
		}

		public override void EndResize()
		{
			// Does nothing when the action has already been completed, so no second undo command
			// is recorded.
			if (actionComplete)
			{
				return;
			}

			base.EndResize();

			// Only a resize that actually changed the arrow length adds an undo step, with the
			// saved value as source and the current value as target.
			if (PolyShape.ArrowLength != svArrowLength)
			{
				TorlafenDiagramPropertyInfo info = new TorlafenDiagramPropertyInfo(PolyShape, "ArrowLength");

				info.SourceValue = svArrowLength;
				info.FillTargetValue();

				TorlafenDiagramCommandModifyProperty command = new TorlafenDiagramCommandModifyProperty(owner, this,
					info);

				owner.UndoManager.AddCommand(command);
			}
		}
	}
}

using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace QuanoLix
{
	/// <summary>
	/// What the diagram designer asks of an object while the user edits it: hit tests against
	/// areas, the grey frame left where an object is dragged from, the end of a move and the
	/// defaults a new object starts with.
	/// </summary>
	public partial class AlfaDiagramObject
	{
		/// <summary>
		/// True when aNode is a group owner of this object: its group owner, the owner of that
		/// owner, and so on up to the outermost group. An object is not its own group parent.
		/// </summary>
		public bool HasGroupParent(AlfaDiagramObject aNode)
		{
			if (aNode == null)
				return false;
			for (AlfaDiagramObject owner = GroupOwner; owner != null && owner != this; owner = owner.GroupOwner)
			{
				if (owner == aNode)
					return true;
			}
			return false;
		}

		/// <summary>
		/// The rectangle the object occupies together with its group items and attached boxes
		/// (and theirs).
		/// </summary>
		public AlfaDRect FullOccupiedRectangle()
		{
			AlfaDRect r = OccupiedRectangle();
			foreach (AlfaDiagramObject item in group)
				r |= item.FullOccupiedRectangle();
			foreach (AlfaDiagramObject box in attachedBoxes)
				r |= box.OccupiedRectangle();
			return r;
		}

		/// <summary>True when the object lies wholly within rect (an area selection).</summary>
		public virtual bool Inside(AlfaDRect rect)
		{
			AlfaDRect r = rect.Normalized();
			return r.Contains(OccupiedRectangle());
		}

		/// <summary>The active reference of the shape at point (a clickable value), or an empty one.</summary>
		public virtual AlfaReference GetActiveReference(AlfaDPoint point)
		{
			AlfaReference result = shape != null ? shape.GetActiveReference(point) : null;
			return result ?? AlfaReference.Empty;
		}

		/// <summary>
		/// Draws a grey dotted frame around the place the object occupies (in the draw state's
		/// graphics), marking where a copy-drag started.
		/// </summary>
		public virtual void DrawGrayFrame()
		{
			if (state == null || state.Graphics == null || state.Graphics.Graphics == null)
				return;
			Rectangle rc = state.ToDevRect(OccupiedRectangle());
			using (Pen pen = new Pen(Color.Gray, 1))
			{
				pen.DashStyle = DashStyle.Dot;
				state.Graphics.Graphics.DrawRectangle(pen, rc);
			}
		}

		/// <summary>
		/// Ends the running action without applying it (bComplete) or marks it as running again;
		/// the designer calls this when a move was refused.
		/// </summary>
		public virtual void SetActionState(bool bComplete)
		{
			actionComplete = bComplete;
			if (bComplete)
				action = null;
		}

		/// <summary>
		/// Applies a move by offset that ValidateMove accepted (an undoable step where the object
		/// type records one), moves the attached text boxes along and tells the diagram.
		/// </summary>
		public virtual void EndMove(ref AlfaDSize offset)
		{
			action = null;
			actionComplete = true;
			Modified = true;
			MoveTextBoxes(-1);
			if (owner != null)
				owner.OnEndMove(this);
		}

		/// <summary>
		/// Gives a new object the defaults of the designer: the diagram's default text attributes
		/// (the options hold no per-object defaults; the shadow size they hold is the draw state's).
		/// </summary>
		public virtual void SetDefaultValues(AlfaDiagramOptions anOptions)
		{
			if (owner != null)
				owner.SetDefaultDesignTextAttributes(this);
		}
	}
}

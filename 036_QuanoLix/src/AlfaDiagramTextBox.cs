using System;
using System.Xml;

namespace QuanoLix
{
	/// <summary>
	/// A free text box of a diagram, or a label attached to another diagram object (a link or a
	/// node). Its shape is a decoration box; an attached box keeps its tie position on the object it
	/// is attached to, so the owner can move it along when the owner changes.
	/// </summary>
	public partial class AlfaDiagramTextBox : AlfaDiagramObject
	{
		protected AlfaDiagramObject attachedTo;
		protected int id = -1;
		protected DiagramObjectDecoration decorDef;
		protected string locParam = "";

		public AlfaDiagramTextBox()
		{
		}

		public override string ObjectName { get { return StandardDiagramObjects.TextBox; } }
		public override string ObjectNameShort { get { return DiagramObjectShortName.TextBox; } }
		public override string GetDesignNamePrefix() { return "TextBox"; }

		protected override AlfaDiagramObjectShape CreateShape() { return new AlfaDiagramDecorBoxShape(); }

		/// <summary>The decoration box shape of the text box.</summary>
		public AlfaDiagramDecorBoxShape BoxShape { get { return (AlfaDiagramDecorBoxShape)shape; } }

		/// <summary>The rectangle of the box in diagram coordinates.</summary>
		public AlfaDRect Box
		{
			get { return BoxShape.Box; }
			set
			{
				BoxShape.Box = value;
				Modified = true;
			}
		}

		/// <summary>
		/// The object the box is attached to, null for a free text box. Setting it also attaches the
		/// shape to the link shape, when the object is a link.
		/// </summary>
		public AlfaDiagramObject AttachedTo
		{
			get { return attachedTo; }
			set
			{
				attachedTo = value;
				SetStateFlags(AlfaDiagramObjectState.Attached, value != null);
				BoxShape.AttachedTo = value == null ? null : value.Shape as AlfaDiagramLinkShape;
			}
		}

		/// <summary>
		/// Identifies the box among the boxes attached to one object; a decoration box carries the
		/// value of its AlfaDecorationPosition, -1 for a box without decoration.
		/// </summary>
		public int Id { get { return id; } set { id = value; } }

		/// <summary>The decoration definition the box was created from, null for a user box.</summary>
		public DiagramObjectDecoration DecorDef { get { return decorDef; } set { decorDef = value; } }

		/// <summary>Localisation parameter of the text; empty when the text is not localised.</summary>
		public string LocParam { get { return locParam; } set { locParam = value ?? ""; } }

		/// <summary>The text shown in the box.</summary>
		public string Text
		{
			get { return BoxShape.Text; }
			set
			{
				BoxShape.Text = value;
				Modified = true;
			}
		}

		public double RoundSize { get { return BoxShape.RoundSize; } set { BoxShape.RoundSize = value; } }
		public bool Shadow { get { return BoxShape.Shadow; } set { BoxShape.Shadow = value; } }

		/// <summary>Where the box is tied on the object it is attached to (Position -1: not tied).</summary>
		public AlfaDiagramTiePosition TieInfo
		{
			get { return BoxShape.TieInfo; }
			set { BoxShape.TieInfo = value; }
		}

		public override AlfaDSize GetDefaultSize() { return new AlfaDSize(40, 20); }
		/// <summary>Sizes the box to aContent in its text attributes, with a unit of margin on each side and below.</summary>
		public void SetBoxSize(string aContent)
		{
			AlfaDSize textSize = BoxShape.GetTextSize(BoxShape.TextAttr, aContent);
			textSize.Width += 2;
			textSize.Height++;
			BoxShape.SetBoxSize(textSize);
		}

		public override void SetPosition(AlfaDRect rect, bool bMoveAttachment)
		{
			Box = rect;
		}

		/// <summary>
		/// Moves the box by offset through Move, so that it is validated and marked as modified the
		/// same way as an interactive move.
		/// </summary>
		public virtual void MoveAll(ref AlfaDSize offset)
		{
			if (!ValidateMove(ref offset))
			{
				return;
			}
			Move(ref offset);
		}

		public override void RemoveCascade()
		{
			if (attachedTo != null)
			{
				attachedTo.AttachedBoxes.Remove(this);
				AttachedTo = null;
			}
			base.RemoveCascade();
		}
	}
}

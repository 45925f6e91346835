/*
 * Holds how a decoration attached to a diagram object looks and where it sits: an id, position,
 * text, orientation and colors. An instance is built directly, copied from another decoration
 * through the virtual Set, or filled from a DecorationDescription, which supplies only the id,
 * position and orientation.
 */
using System.Drawing;

namespace QuanoLix
{
	public class DiagramObjectDecoration
	{
		protected int id;
		protected bool bAlwaysNew;
		protected AlfaDecorationPosition position = AlfaDecorationPosition.Start;
		protected string text = "";
		public TextOrientation Orientation { get; set; }
		public Color TextColor { get; set; } = Color.Empty;
		protected Color backColor = Color.Transparent;
		protected Color disabledBackColor = Color.Empty;
		protected Color borderColor = Color.Transparent;

		public DiagramObjectDecoration() {}

		public DiagramObjectDecoration(int anId) { this.id = anId;}

		public DiagramObjectDecoration(int anId, AlfaDecorationPosition aPosition, string aText)
		{
			this.id = anId;
			this.position = aPosition;
			this.text = aText;
		}

		/// <summary>
		/// Set runs before the text is assigned, and it does not touch the colors, so they keep
		/// their field defaults.
		/// </summary>
		public DiagramObjectDecoration(DecorationDescription aDec, string aText)
		{
			Set(aDec);
			this.text = aText;
		}

		public bool AlwaysNew
		{
			get { return this.bAlwaysNew; }
			set { this.bAlwaysNew = value; }
		}

		public int Id
		{
			get { return this.id; }
			set { this.id = value; }
		}

		public string Text
		{
			get { return this.text; }
			set { this.text = value; }
		}

		public AlfaDecorationPosition Position
		{
			get{ return this.position; }
			set{ this.position = value; }
		}

		public Color BackColor
		{
			get { return this.backColor; }
			set { this.backColor = value; }
		}
		public Color BorderColor
		{
			get { return this.borderColor; }
			set { this.borderColor = value; }
		}

		public Color DisabledBackColor
		{
			get { return this.disabledBackColor; }
			set { this.disabledBackColor = value; }
		}

		/// <summary>
		/// Copies every field except bAlwaysNew, which keeps this instance's current value.
		/// </summary>
		public virtual void Set(DiagramObjectDecoration aDec)
		{
			this.id = aDec.id;
			this.position = aDec.position;
			this.text = aDec.text;
			this.backColor = aDec.backColor;
			this.disabledBackColor = aDec.disabledBackColor;
			this.borderColor = aDec.borderColor;
			this.TextColor = aDec.TextColor;
			this.Orientation = aDec.Orientation;
		}

		/// <summary>
		/// Changes only the id, position and orientation; the text and colors stay as they were.
		/// </summary>
		public void Set(DecorationDescription aDec)
		{
			// The id is offset by 8 from the description's index, so an IndexId of 3 gives an id
			// of 11.
			this.id = 8 + aDec.IndexId; 
			this.position = aDec.Position;
			Orientation = aDec.Orientation;
		}
	}
}

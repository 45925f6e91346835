/*
 * Draws one palette row: an image in a picture box on the left and the display name beside it,
 * with a flat, raised or sunken look chosen from two flags. The owner sets Selected. The highlight
 * flag follows the mouse, and the picture box's enter and leave events feed the same handlers as
 * the panel's own, so hovering the image counts as hovering the row. Each change repaints at once.
 * OnPaint draws the fill, then the border lines, then the text, so the text stays on top.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BellaTra
{
	public class AlfaTopicItemPanel : Panel
	{
		public AlfaTopicItemPanel(String aName, String aShowName, Image anImage)
		{
			bSelected = false;
			bHighlighted = false;

			drawFormat = new StringFormat();

			this.Name = aName;
			this.showName = aShowName;
			this.Height = PaletteConstants.SecItemHeight;

			pictureBox = new PictureBox();
			Controls.Add(this.pictureBox);
			pictureBox.Name = showName;
			// With a 24-pixel row and a 20-pixel image the margin is 4, so the image sits at
			// (2,2), centred in the row's height.
			int margin = PaletteConstants.SecItemHeight - PaletteConstants.ToolboxTopicImage;
			pictureBox.Location = new System.Drawing.Point(margin/2, margin/2);
			pictureBox.Size = new Size(PaletteConstants.ToolboxTopicImage, PaletteConstants.ToolboxTopicImage);
			pictureBox.BackColor = Color.Transparent;
			pictureBox.SizeMode = PictureBoxSizeMode.CenterImage;
			pictureBox.MouseEnter += new EventHandler(MouseEnteredChild);
			pictureBox.MouseLeave += new EventHandler(MouseLeftChild);
			// Shows the bitmap returned by AlfaImageUtils.CreateTransparentBitmap, which this
			// panel disposes in Dispose.
			pictureBox.Image = (Image)AlfaImageUtils.CreateTransparentBitmap(anImage);
		}

		/// <summary>
		/// Also releases the string format and the picture box's image when disposing.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose (disposing);
			if ( disposing )
			{
				if (drawFormat != null)
				{
					drawFormat.Dispose();
					drawFormat = null;
				}
				if (pictureBox != null && pictureBox.Image != null)
				{
					pictureBox.Image.Dispose();
				}
			}
		}

		private bool							bSelected;
		private bool							bHighlighted;
		private PictureBox					pictureBox;
		private String						showName;
		private StringFormat					drawFormat;

		/// <summary>
		/// Repaints only when the value actually changes.
		/// </summary>
		public bool Selected
		{
			get
			{
				return this.bSelected;
			}
			set
			{
				if ( bSelected != value )
				{
					bSelected = value;
					this.Refresh();
				}
			}
		}

		private void MouseEnteredChild(object sender, EventArgs e)
		{
			ProcessMouseEnter();
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter (e);
			ProcessMouseEnter();
		}

		/// <summary>
		/// Refresh repaints synchronously, so the highlight shows before the next mouse event is
		/// handled.
		/// </summary>
		private void ProcessMouseEnter()
		{
			bHighlighted = true;
			this.Refresh();
		}

		private void MouseLeftChild(object sender, EventArgs e)
		{
			ProcessMouseLeft();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave (e);
			ProcessMouseLeft();
		}

		private void ProcessMouseLeft()
		{
			bHighlighted = false;
			this.Refresh();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			
			Graphics	g = e.Graphics;

			DrawBody(g);

			DrawBounds(g);

			DrawText(g);

		}

		/// <summary>
		/// Fills with SelectedColor only for a selected row that is not under the mouse; a hovered
		/// row keeps the panel background.
		/// </summary>
		private void DrawBody(Graphics g)
		{
			if ( !bHighlighted && bSelected )
			{
				Brush pen = new SolidBrush(PaletteConstants.SelectedColor);
				g.FillRectangle(pen, 0, 0, Width - 1, Height - 1);
				pen.Dispose();
			}
		}

		/// <summary>
		/// A selected row gets the outline colour on its top and left edges and the light system
		/// colour on its right and bottom, a sunken look, with or without hover. An unselected
		/// hovered row swaps the colours for a raised look. An unselected row without hover gets no
		/// border.
		/// </summary>
		private void DrawBounds(Graphics g)
		{
			if ( bSelected )
			{
				/// Draw pressed rectangle
				if ( bHighlighted )
				{
					/// Drawing for pressed and it's child is highlighted
					/// -------------
					/// |###		|
					/// | 			|
					/// 
					Pen blackPen = new Pen(ToolboxConstants.OutlineColor, 1);
					Pen whitePen = new Pen(SystemColors.ControlLightLight, 1);

					g.DrawLine(blackPen, 0, 0, Width - 1, 0);
					g.DrawLine(blackPen, 0, 0, 0, Height);
					g.DrawLine(whitePen, Width - 1, 0, Width - 1, Height);
					g.DrawLine(whitePen, 0, Height - 1, Width, Height - 1);
					blackPen.Dispose();
					whitePen.Dispose();
				}
				else
				{
					/// Drawing for pressed and it's child is NOT highlighted
					/// -------------
					/// |###			|
					/// |###			|
					/// -------------
					Pen blackPen = new Pen(ToolboxConstants.OutlineColor, 1);
					Pen whitePen = new Pen(SystemColors.ControlLightLight, 1);

					g.DrawLine(blackPen, 0, 0, Width - 1, 0);
					g.DrawLine(blackPen, 0, 0, 0, Height);
					g.DrawLine(whitePen, Width - 1, 0, Width- 1, Height);
					g.DrawLine(whitePen, 0, Height - 1, Width, Height - 1);
					blackPen.Dispose();
					whitePen.Dispose();
				}
			}
			else
			{
				/// Drawing for non-pressed and it's child is highlighted
				/// -------------
				/// |				|
				/// | 			|
				/// 
				if ( bHighlighted )
				{
					Pen whitePen = new Pen(ToolboxConstants.OutlineColor, 1);
					Pen blackPen = new Pen(SystemColors.ControlLightLight, 1);

					g.DrawLine(blackPen, 0, 0, Width - 1, 0);
					g.DrawLine(blackPen, 0, 0, 0, Height);
					g.DrawLine(whitePen, Width - 1, 0, Width - 1, Height);
					g.DrawLine(whitePen, 0, Height - 1, Width, Height - 1);
					blackPen.Dispose();
					whitePen.Dispose();
				}
			}
		}

		private void DrawText(Graphics g)
		{
			SolidBrush textBrush = new SolidBrush(Color.Black);
			// Text starts 4 pixels right of the 20-pixel image column, at x=24 and y=5.
			float x = PaletteConstants.ToolboxTopicImage + 4;
			float y = 5;
			g.DrawString(showName, this.Font, textBrush, x, y, drawFormat);
			textBrush.Dispose();
		}

		/// <summary>
		/// Returns the text height for a 20-pixel layout width, rounded to the nearest pixel by
		/// adding 0.5 before truncating.
		/// </summary>
		private int MeasureText()
		{
			Graphics g = this.CreateGraphics();
			int retVal = (int)(g.MeasureString(showName, this.Font, 20, drawFormat).Height + 0.5);
			g.Dispose();
			return retVal;
		}
	}
}

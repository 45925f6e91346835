/*
 * A topic tab in the toolbox strip. It is a 24x24 square with a centred 20x20 picture and the
 * display name drawn vertically beneath it, shown only when expanded. Setting Collapsed animates
 * the height one pixel at a time between 24 and 24 plus the text length plus 2, forcing a repaint
 * on each step. Mouse entry on the picture is forwarded as the panel's own MouseEnter, so the
 * toolbox's handler fires anywhere on the tab.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BellaTra;
public class AlfaTopicPanel : Panel {
	private string showName;
	private bool bCollapsed = true;
	private StringFormat drawFormat = null;
	private int textWidth = 0;
	private PictureBox pictureBox = null;

	public AlfaTopicPanel(String aShowName, Image anImage) {
		Font = new Font("Microsoft Sans Serif", 9, FontStyle.Regular, GraphicsUnit.Point, ((Byte) (0)));
		drawFormat = new StringFormat();
		drawFormat.FormatFlags = StringFormatFlags.DirectionVertical;
		showName = aShowName;
		bCollapsed = true;
		Width = ToolboxConstants.ToolboxTopic;
		Height = ToolboxConstants.ToolboxTopic;
		// The measured vertical text length plus a 5-pixel margin sets how far the panel grows
		// when expanded.
		textWidth = MeasureText() + 5;
		BackColor = ToolboxConstants.WorkspaceColor;
		pictureBox = new PictureBox();
		Controls.Add(pictureBox);
		pictureBox.Name = showName;
		int dif = ToolboxConstants.ToolboxTopic - ToolboxConstants.ToolboxTopicImage;
		// The 4-pixel difference is split evenly, which places the picture at (2,2).
		pictureBox.Location = new Point(dif / 2, dif / 2);
		pictureBox.Size = new Size(ToolboxConstants.ToolboxTopicImage, ToolboxConstants.ToolboxTopicImage);
		pictureBox.BackColor = Color.Transparent;
		pictureBox.SizeMode = PictureBoxSizeMode.CenterImage;
		pictureBox.MouseEnter += MouseEnteredChild;
		pictureBox.Image = AlfaImageUtils.CreateTransparentBitmap(anImage);
	}

	protected override void Dispose(bool disposing) {
		base.Dispose(disposing);
		if ((drawFormat != null) && disposing)  {
			drawFormat.Dispose();
			drawFormat = null;
		}
	}

	public bool Collapsed {
		get {return bCollapsed;}
		set {
			if ( bCollapsed == value )  {
				return;
			}
			if ( bCollapsed )  {
				// Expanding runs from Height+1 up to 24+textWidth+2. For example, a textWidth of
				// 60 grows the panel to 86. Each step redraws a 2-pixel strip at the old bottom
				// edge, where the border line was, and Update paints it at once.
				for ( int i = Height + 1; i <= ToolboxConstants.ToolboxTopic + textWidth + 2; i++ )  {
					Rectangle refRect = new Rectangle(0, Height - 1, Width, 2);
					Height = i;
					Invalidate(refRect);
					Update();
				}
			} else {
				for ( int i = Height - 1; i >= ToolboxConstants.ToolboxTopic; i-- )  {
					Height = i;
					Rectangle refRect = new Rectangle(0, Height - 1, Width, 1);
					Invalidate(refRect);
					Update();
				}
			}
			// The flag is stored only after the animation, because the loops pick their direction
			// from the old value.
			bCollapsed = value; 
		}
	}

	private void MouseEnteredChild(object sender, EventArgs e) {
		OnMouseEnter(e);
	}

	protected override void OnPaint(PaintEventArgs e)  {
		base.OnPaint(e);
		Graphics g = e.Graphics;
		DrawBounds(g);
		DrawText(g);
	}

	private void DrawBounds(Graphics g) {
		Pen pen = new Pen(ToolboxConstants.OutlineColor, 1f);
		// Only a panel at the top draws a top edge. Lower panels rely on the bottom line of the
		// panel above.
		if ( Location.Y == 0 )  {
			g.DrawLine(pen, 0, 0, Width, 0);
		}
		g.DrawLine(pen, Width - 1, 0, Width - 1, Height - 1);
		g.DrawLine(pen, 0, Height - 1, Width - 1, Height - 1);
		pen.Dispose();
	}

	private void DrawText(Graphics g) {
		SolidBrush brush = new SolidBrush(Color.Black);
		float xPos = 1f;
		// The text starts at y=24, just below the picture square, so it shows only in the expanded
		// part.
		float yPos = (float) ToolboxConstants.ToolboxTopic;
		g.DrawString(showName, Font, brush, xPos, yPos, drawFormat);
		brush.Dispose();
	}

	private int MeasureText() {
		Graphics g = CreateGraphics();
		// Measured with the same vertical format used for drawing, within 20 pixels of width, and
		// rounded to the nearest pixel.
		int height = (int) (g.MeasureString(showName, Font, 20, drawFormat).Height + 0.5);
		g.Dispose();
		return height;
	}
}

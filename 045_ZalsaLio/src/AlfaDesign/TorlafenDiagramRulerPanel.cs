/*
 * Draws a horizontal or vertical ruler beside a diagram control, with labelled major ticks and
 * nine minor ticks between each pair. Painting reads the control's draw state to convert between
 * logical diagram units and device pixels, and reads its scrollbar visibility to keep the scale
 * clear of scrollbar-sized margins. Major tick spacing comes from one tenth of the state's initial
 * extent, and each label shows the logical coordinate divided by ten.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using QuanoLix;
using AlfaCore;

namespace AlfaDesign
{
	public class AlfaDiagramRulerPanel : Panel
	{
		private AlfaDiagramControl diagramControl;
		private AlfaDiagramRuler direction = AlfaDiagramRuler.Horizontal;

		public AlfaDiagramRulerPanel(AlfaDiagramControl aDiagramControl,
													AlfaDiagramRuler aDirection)
		{
			diagramControl = aDiagramControl;
			direction = aDirection;

			BackColor = Color.LightGray;

			// A horizontal ruler stretches with the parent's width and a vertical one with its
			// height.
			if (direction == AlfaDiagramRuler.Horizontal)
				Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
			else
				Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Bottom;

			Paint += new PaintEventHandler(OnPaint);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
		}

		private void OnPaint(object sender, PaintEventArgs e)
		{
			int scrollH = SystemInformation.HorizontalScrollBarHeight;
			int scrollW = SystemInformation.VerticalScrollBarWidth;

			Rectangle r = ClientRectangle;

			Pen pen = new Pen(Color.White);
			if (direction == AlfaDiagramRuler.Horizontal)
			{
				e.Graphics.DrawLine(pen, 0, 0, r.Width, 0);
				e.Graphics.DrawLine(pen, 0, 0, 0, r.Height);
			}
			else
			{
				e.Graphics.DrawLine(pen, 0, 0, 0, r.Bottom);
			}
			pen.Dispose();

			Pen blackPen = new Pen(Color.Black);      //for ruler
			Rectangle clipRect = e.ClipRectangle;
			Rectangle extent = r;

			if (direction == AlfaDiagramRuler.Horizontal)
			{
				// The scale starts one vertical-scrollbar width in from the left, and when the
				// diagram's vertical scrollbar is visible a further width is cut from the right.
				extent = new Rectangle(scrollW, 0, r.Width - scrollW, r.Height);
				if (diagramControl.VerScrollVisible) extent.Width -= scrollW;
			}
			else
			{
				extent = new Rectangle(0, scrollH, r.Width, r.Height - scrollH);
				if (diagramControl.HorScrollVisible) extent.Height -= scrollH;
			}

			clipRect.Intersect(extent);
			e.Graphics.IntersectClip(clipRect);

			// Widened by a pixel on each side so ticks lying on the clip edge are still reached.
			clipRect.Inflate(1, 1);

			AlfaDiagramDrawState state = diagramControl.State;

			if (direction == AlfaDiagramRuler.Horizontal)
			{
				int iRight = r.Height;
				r.Height = iRight - 1;

				e.Graphics.DrawLine(blackPen, scrollW, r.Bottom, r.Right, r.Bottom);

				// Removes the ruler's left offset so the rectangle is in diagram device
				// coordinates before conversion; the offset is added back to each tick's x.
				clipRect.X -= scrollW;

				int width = state.InitExtent.Width / 10;

				double sizeLog = state.ToLogXSize(width);
				int size;
				// Spacing is at least 10 logical units; larger values go up to the next multiple
				// of 10 strictly above, so 37.4 becomes 40 and exactly 40 becomes 50.
				if (sizeLog <= 10)
				{
					size = 10;
				}
				else
				{
					size = (int)sizeLog;
					size = (size / 10 + 1) * 10;
				}
				int sizeDev = state.ToDevXSize(size);

				AlfaDRect r1 = state.ToLogRect(clipRect);

				// Snaps the range to whole steps, starting at or before the visible left edge and
				// running one step past the right, so labels that are partly in view are drawn.
				r1.Left = Math.Floor((r1.Left) / size) * size;
				r1.Right = Math.Ceiling(r1.Right / size + 1) * size;

				Font font = new Font("Arial", 2 * r.Bottom / 3f, GraphicsUnit.Pixel);
				StringFormat strFormat = (StringFormat)StringFormat.GenericTypographic.Clone();
				strFormat.LineAlignment = StringAlignment.Near;
				Brush brush = new SolidBrush(Color.Black);

				AlfaDPoint p1 = AlfaDPoint.Empty;
				int top = 1;
				for (p1.X = r1.Left; p1.X < r1.Right; p1.X += size)
				{
					Point p2 = state.ToDevPoint(p1);
					int x = p2.X + scrollW;

					e.Graphics.DrawLine(blackPen, x, 1, x, r.Height);

					Rectangle r2 = new Rectangle(x + 1, top, sizeDev - 1, r.Height);
					int value = (int)(p1.X / 10);
					string description = value.ToString();

					e.Graphics.DrawString(description,
						font, brush, r2, strFormat);

					AlfaDPoint p3 = AlfaDPoint.Empty;

					// Nine minor ticks split each step into tenths; the fifth, at the midpoint,
					// reaches halfway up the ruler and the others are two pixels long.
					for (int i = 1; i < 10; i++)
					{
						p3.X = p1.X + i * size / 10.0;
						p2 = state.ToDevPoint(p3);
						x = p2.X + scrollW;

						if (i == 5)
						{
							e.Graphics.DrawLine(blackPen, x, r.Bottom / 2 - 1, x, r.Bottom);
						}
						else
						{
							e.Graphics.DrawLine(blackPen, x, r.Bottom - 2, x, r.Bottom);
						}
					}
				}

				font.Dispose();
				brush.Dispose();
				blackPen.Dispose();
				strFormat.Dispose();
			}
			else
			{
				int iRight = r.Width;
				r.Width = iRight - 1;

				e.Graphics.DrawLine(blackPen, r.Right, (int)scrollH, r.Right, r.Bottom);

				clipRect.Y -= scrollH;

				int width = state.InitExtent.Height / 10;

				double sizeLog = state.ToLogYSize(width);
				int size;
				if (sizeLog <= 10)
				{
					size = 10;
				}
				else
				{
					size = (int)sizeLog;
					size = (size / 10 + 1) * 10;
				}

				int sizeDev = state.ToDevYSize(size);

				AlfaDRect r1 = state.ToLogRect(clipRect);

				r1.Top = Math.Floor(r1.Top / size) * size;
				r1.Bottom = Math.Ceiling(r1.Bottom / size + 1) * size;

				Font font = new Font("Arial", 2 * r.Right / 3f, GraphicsUnit.Pixel);
				StringFormat strFormat = (StringFormat)StringFormat.GenericTypographic.Clone();
				strFormat.Alignment = StringAlignment.Far;
				strFormat.LineAlignment = StringAlignment.Near;
				Brush brush = new SolidBrush(Color.Black);

				AlfaDPoint p1 = AlfaDPoint.Empty;

				// Top and Bottom are now whole multiples of size, so this is the number of major
				// ticks the loop below visits; the arrays hold each tick's pixel y and label
				// value.
				int N = (int)Math.Ceiling(r1.Height / size);
				int[] yTab = new int[N];
				int[] descrTab = new int[N];
				int j = 0;
				for (p1.Y = r1.Top; p1.Y < r1.Bottom; p1.Y += size)
				{
					Point p2 = state.ToDevPoint(p1);
					int y = p2.Y + scrollH;
					yTab[j] = y;
					descrTab[j] = (int)(p1.Y / 10);

					e.Graphics.DrawLine(blackPen, 1, y, r.Right, y);

					AlfaDPoint p3 = AlfaDPoint.Empty;

					for (int i = 1; i < 10; i++)
					{
						p3.Y = p1.Y + i * size / 10.0;
						p2 = state.ToDevPoint(p3);
						y = p2.Y + scrollH;

						if (i == 5)
						{
							e.Graphics.DrawLine(blackPen, r.Right / 2 - 1, y, r.Right, y);
						}
						else
						{
							e.Graphics.DrawLine(blackPen, r.Right - 2, y, r.Right, y);
						}
					}

					j++;
				}

				// Labels are drawn after all tick lines, each under its own transform.
				int desX = 2;
				float angle = 270;
				for (int i = 0; i < j; i++)
				{
					Matrix mtx = e.Graphics.Transform;
					// Moves the origin to the tick and rotates 270 degrees so the text reads
					// bottom to top; the box spans one step below the tick, and far alignment puts
					// the end of the text at the tick.
					e.Graphics.TranslateTransform(desX, yTab[i]);

					Rectangle r4 = new Rectangle(-sizeDev, -desX, sizeDev, r.Width);
					e.Graphics.RotateTransform(angle);

					string description = descrTab[i].ToString();
					e.Graphics.DrawString(description,
						font, brush, r4, strFormat);

					// Restores the saved transform so rotations do not accumulate across labels.
					e.Graphics.Transform = mtx;
					mtx.Dispose();
				}

				font.Dispose();
				brush.Dispose();
				blackPen.Dispose();
				strFormat.Dispose();
			}
		}
	}
}

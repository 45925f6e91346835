/*
 * Hosts the tab workspace and sizes every child to its own area on each resize or appearance
 * change. The eAdvanced appearance insets the children, and every appearance other than eDotNet
 * draws a framed border with single-pixel shading at the corners.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BellaTra
{
	public class AlfaTabControlWorkspaceHolder : Panel
	{
		public AlfaTabControlWorkspaceHolder()
		{
		}
		//
		public AlfaTabAppearanceType AppearanceType
		{
			get
			{
				return appType;
			}
			set
			{
				if(appType != value)
				{
					appType = value;
					ProcessBackground();
					ProcessResize();
					Refresh();
				}
			}
		}
		//
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			ProcessResize();
			Invalidate();
		}
		//
		private void ProcessBackground()
		{
		}
		//
		private void ProcessResize()
		{
			if(appType == AlfaTabAppearanceType.eAdvanced)
			{
				// Fit children
				for(int i = 0; i < Controls.Count; i++)
				{
					Controls[i].Bounds = new Rectangle(2, 2, Width - 6, Height - 6);
				}
			}
			else
			{
				// Fit children
				for(int i = 0; i < Controls.Count; i++)
				{
					Controls[i].Bounds = new Rectangle(0, 0, Width, Height);
				}
			}
		}
		//
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);
			//
			if(appType != AlfaTabAppearanceType.eDotNet)
			{
				DrawAdvBounds(e.Graphics);
			}
		}
		/// <summary>
		/// Lines are drawn with pens that are disposed right after, then single pixels are drawn
		/// through AlfaTabUtils.
		/// </summary>
		private void DrawAdvBounds(Graphics g)
		{
			Pen p177 = new Pen(AlfaTabUtils.Color177);
			Pen p201 = new Pen(AlfaTabUtils.Color201);
			Pen p255 = new Pen(AlfaTabUtils.Color255);
			//
			g.DrawLine(p255, 0, 0, 0, Height - 4);
			g.DrawLine(p255, Width - 4, 0, Width - 4, Height - 4);

			g.DrawLine(p201, Width - 3, 1, Width - 3, Height - 4);
			g.DrawLine(p177, Width - 2, 1, Width - 2, Height - 4);
			g.DrawLine(p201, Width - 1, 1, Width - 1, Height - 4);
			
			g.DrawLine(p255, 1, Height - 3, Width - 5, Height - 3);

			g.DrawLine(p177, 4, Height - 2, Width - 4, Height - 2);
			g.DrawLine(p201, 4, Height - 1, Width - 4, Height - 1);
			//
			p177.Dispose();
			p201.Dispose();
			p255.Dispose();
			//
			AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color190, Width - 3, 0);
			AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color184, Width - 2, 0);
			AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color207, Width - 1, 0);

			AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color219, 1, Height - 2);
			AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color201, 2, Height - 2);
			AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color219, 2, Height - 1);
			AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color184, 3, Height - 2);
			AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color207, 3, Height - 1);

			AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color201, Width - 4, Height - 3);
			AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color190, Width - 3, Height - 3);
			AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color184, Width - 2, Height - 3);
			AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color207, Width - 1, Height - 3);

			AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color184, Width - 3, Height - 2);
			AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color201, Width - 2, Height - 2);
			AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color219, Width - 1, Height - 2);

			AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color207, Width - 3, Height - 1);
			AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color219, Width - 2, Height - 1);
		}
		//
		private AlfaTabAppearanceType appType;
	}
}

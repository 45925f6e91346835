/*
 * Paints a back-arrow button on the AlfaButtonControl base. The constructor loads a two-image list
 * from embedded resources. Each paint picks the enabled or inactive arrow from Enabled, then draws
 * the background texture, the arrow, the text, the border frame, and optional default and focus
 * rectangles. Colors are read from AlfaGuiScheme.CurrentScheme on every paint, so a scheme change
 * shows at the next repaint.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using QuanoLix;

namespace BellaTra
{
    /// <summary>
    /// Summary description for BackButtonControl.
    /// </summary>
    public class BackButtonControl : AlfaButtonControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private IContainer components;

		/// <summary>
		/// The image list to use.
		/// </summary>
		private ImageList backImageList;

		/// <summary>
		/// Default constructor to create a BackButtonControl.
		/// </summary>
		public BackButtonControl()
		{
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			components = new Container();
			// OnPaint picks images by position, so index 0 must stay the enabled arrow and index 1
			// the inactive one.
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BellaTra.BackButtonControl));
			this.backImageList = new System.Windows.Forms.ImageList(this.components);
			// 
			// backImageList
			// 
			this.backImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("backImageList.ImageStream")));
			// White pixels in both bitmaps are drawn transparent.
			this.backImageList.TransparentColor = System.Drawing.Color.White;
			this.backImageList.Images.SetKeyName(0, "BackArrow.bmp");
			this.backImageList.Images.SetKeyName(1, "BackArrowInactive.bmp");
		}
		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Base disposal runs first, and then the container that owns the image list is
			// released.
			base.Dispose (disposing);
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
					components = null;
				}
			}
		}

		/// <summary>
		/// OnPaint the button.
		/// </summary>
		/// <param name="sender">The object sending this event.</param>
		/// <param name="e">PaintEventData</param>
		protected override void OnPaint(object sender, PaintEventArgs e)
		{
			// The arrow is chosen again on every paint, so a change to Enabled shows at the next
			// repaint.
			if (Enabled)
			{
				this.picture = this.backImageList.Images[0];
			}
			else
			{
				this.picture = this.backImageList.Images[1];
			}
			Pen borderPen = new Pen(AlfaGuiScheme.CurrentScheme.BtnBorderColor);
			try
			{
				// The background images are built on the first paint that finds none.
				if (this.bgImage == null) { this.GenerateImages(); }
				TextureBrush tuftBrush = null;
				if (this.bActive)
				{
					if (this.activeBgImage != null) { tuftBrush = new TextureBrush(this.activeBgImage); }
				}
				else
				{
					if (this.bgImage != null) { tuftBrush = new TextureBrush(this.bgImage); }
				}
				Rectangle rect = new Rectangle();
				if (tuftBrush != null)
				{
					// The texture is shifted down one pixel before it fills the whole client area.
					tuftBrush.TranslateTransform(0, 1);
					rect = new Rectangle(0, 0, Width, Height);
					e.Graphics.FillRectangle(tuftBrush, rect);
					tuftBrush.Dispose();
				}
				// The arrow is drawn at the fixed offset (6,5), over the background and before the
				// text.
				if (this.picture != null){e.Graphics.DrawImage(picture, 6, 5);}
				Rectangle ClientRect = new Rectangle(0, 0, Width, Height);
				rect = new Rectangle(0, 0, Width, Height);
				DrawText(e.Graphics);
				// The disabled color wins over the hover color because it is set afterwards.
				if (this.bMouseOver){borderPen.Color = AlfaGuiScheme.CurrentScheme.BtnBorderOverColor;}
				if (!Enabled){borderPen.Color = AlfaGuiScheme.CurrentScheme.BtnBorderDisColor;}
				int frameL = 0; int frameR = Width - 1;
				// For the drop-down type, the main frame stops ddWidth pixels short of the right
				// edge, and a second frame encloses that strip. For example, Width 80 and ddWidth
				// 16 give frames spanning 0..63 and 63..79.
				if (this.type == AlfaButtonControlType.DrowDown) { frameR -= this.ddWidth; }

				int frameT = 0; int frameB = ClientRect.Height - 1;
				this.DrawFrame(e, borderPen, frameL, frameT, frameR, frameB);
				if (this.type == AlfaButtonControlType.DrowDown)
				{
					frameL = frameR; frameR = Width - 1;
					this.DrawFrame(e, borderPen, frameL, frameT, frameR, frameB);
					frameT = Height / 2;
					e.Graphics.DrawImage(this.typeImage, frameL + 4, frameT - 1);
				}
				if (this.IsDefault)
				{
					borderPen.Color = AlfaGuiScheme.CurrentScheme.BtnBorderColor;
					Rectangle r5 = ClientRectangle;
					// The rectangle is inset one pixel, then shrunk one more because DrawRectangle
					// covers width+1 by height+1 pixels.
					r5.Inflate(-1, -1);
					r5.Width -= 1; r5.Height -= 1;
					e.Graphics.DrawRectangle(borderPen, r5);
				}

				if (this.Focused)
				{
					// The focus cue is a dotted rectangle inset four pixels.
					borderPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
					borderPen.Color = AlfaGuiScheme.CurrentScheme.BtnBorderColor;
					Rectangle r5 = ClientRectangle;
					r5.Inflate(-4, -4);
					r5.Width -= 1; r5.Height -= 1;
					e.Graphics.DrawRectangle(borderPen, r5);
				}
			}
			catch (Exception ex)
			{
				// A paint failure is logged, not rethrown, so the button may appear partly drawn.
				LogHelper.WriteDebug(LogSubjects.Error,ex.Message,ex);
			}
			// The pen is disposed after the catch, so it is also released when painting failed.
			borderPen.Dispose();
		}

		#region Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BackButtonControl));
			this.backImageList = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// backImageList
			// 
			this.backImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("backImageList.ImageStream")));
			this.backImageList.TransparentColor = System.Drawing.Color.White;
			this.backImageList.Images.SetKeyName(0, "BackArrow.bmp");
			this.backImageList.Images.SetKeyName(1, "BackArrowInactive.bmp");
			// 
			// backButtonControl
			// 
			this.FlatAppearance.BorderSize = 0;
			this.ResumeLayout(false);
		}
		#endregion
	}
}

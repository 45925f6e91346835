/*
 * Draws a row of tab ears inside a double-buffered panel and reports which ear the user presses.
 * Each ear is one index shared by three parallel lists (internal names, display names, images),
 * which AddItem, AddItemAt, UpdateItem and DeleteItem change together before calling AjustWidth to
 * fit the panel to the summed ear widths. OnPaint places ears left to right through GetItemRect,
 * which adds up GetItemWidth, and passes each ear to a selected or unselected painter that
 * branches on AppearanceType into a system-colour style or a shaded style. Selection, appearance
 * and proportional mode all change widths or fonts, so their setters recompute width or repaint. A
 * mouse press is mapped to an ear by EarAtPoint and forwarded to the EarClick delegate.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;


namespace BellaTra
{
	/// <summary>
	/// Summary description for TorlafenEarsTCHeaderPanel
	/// </summary>
	public class AlfaEarsTCHeaderPanel : System.Windows.Forms.Panel
	{
		// Private Members
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Passed to every DrawString call; disposed in Dispose and set to null.
		/// </summary>
		private System.Drawing.StringFormat drawFormat;
		/// <summary>
		/// names, showNames and images must stay the same length, since one index addresses an ear
		/// in all three; only showNames is drawn, measured and shown as a tooltip.
		/// </summary>
		private System.Collections.ArrayList names = new ArrayList( );
		private System.Collections.ArrayList showNames = new ArrayList( );
		/// <summary>
		/// Entries may be null, meaning the ear has no image; the painters and width functions test
		/// for that.
		/// </summary>
		private System.Collections.ArrayList images = new ArrayList( );
		/// <summary>
		/// Index of the first ear laid out; ears below it get an empty rectangle from GetItemRect
		/// and are skipped by OnPaint.
		/// </summary>
		private int iFirst;
		/// <summary>
		/// -1 means no ear is selected, so no ear takes the selected painter or a bold font.
		/// </summary>
		private int iSelected;
		private AlfaTabAppearanceType appType;
		private bool bDistribProportionally;
		private System.Windows.Forms.ToolTip toolTip;
		/// <summary>
		/// Invoked from ProcessEarClick with the ear index, mouse button and screen point; may be
		/// null.
		/// </summary>
		private AlfaEarClickedHandler earClickHandler;

		// constructor
		public AlfaEarsTCHeaderPanel()
		{
			// The tooltip is created with this container, so disposing components in Dispose also
			// disposes the tooltip.
			components = new System.ComponentModel.Container();
			drawFormat = new System.Drawing.StringFormat();
		    iFirst = 0;
		    iSelected = -1; //default is no selection
		    appType = AlfaTabAppearanceType.eDotNet; //default to .Net Appearance
		    bDistribProportionally = false; //default to normal headers sizes
			BackColor = Color.Transparent;
			// Double buffering with all painting in WM_PAINT and user paint lets OnPaint draw the
			// whole strip without flicker on top of the transparent background.
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);

			//the tool tip
			toolTip = new ToolTip(components);
			toolTip.AutoPopDelay = 5000;
			toolTip.InitialDelay = 1000;
			toolTip.ReshowDelay = 500;
			toolTip.ShowAlways = true;
			toolTip.SetToolTip(this, "");
		}

		/// <summary>
		/// Releases the container (and with it the tooltip) and the string format only on an
		/// explicit dispose.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				if (drawFormat != null) {
					drawFormat.Dispose();
					drawFormat = null;
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Changing the selection changes the selected ear's font to bold and, in the shaded style,
		/// adds 2 pixels to its width, so the panel is resized before it is redrawn; setting the
		/// same index does nothing.
		/// </summary>
		public int EarSelected {
			get {
				return iSelected;
			}
			set {
				 if (iSelected != value) {
			     	iSelected = value;
			     	AjustWidth();
			     	Invalidate();
				 }
			}
		}

		public AlfaEarClickedHandler EarClick {
			get {
				return earClickHandler;
			}
			set {
				earClickHandler = value;
			}
		}

		/// <summary>
		/// Number of ears, taken from the names list.
		/// </summary>
		public int EarsAmmount() {
			return names.Count;
		}
		    
		public AlfaTabAppearanceType AppearanceType {
			get {
				return appType;
			}
			// Refresh paints at once rather than waiting; widths are recomputed first, since the
			// style changes the width of every tab.
			set {
				if (appType != value) {
					appType = value;
					AjustWidth();
					Refresh();
				}
			}
		}

		/// <summary>
		/// When true, every ear gets an equal share of the current panel width and long captions
		/// are shortened by FitString; the width itself is then left to the container.
		/// </summary>
		public bool DistribProportionally {
			get {
				return bDistribProportionally;
			}
			set {
				if (bDistribProportionally != value) {
			   		Invalidate();
				}		
				bDistribProportionally = value;
			}
		}

		/// <summary>
		/// Sets the panel width to the sum of the ear widths, e.g. ears of 65 and 80 pixels give
		/// Width 145. In proportional mode the widths are derived from Width itself, so summing
		/// them would be circular and the method returns at once.
		/// </summary>
		private void  AjustWidth()
		{
			if (bDistribProportionally) {
				return;
			}
		    SuspendLayout();
			int tot = 0;
			for (int i = 0; i < names.Count; i++) {
				tot = tot + GetItemWidth(i);
			}
			Width = tot;
			ResumeLayout();
		}

		/// <summary>
		/// Shows the display name of the ear under the cursor as the tooltip, replacing the text
		/// only when it differs so the same tip is not reset on every move.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);
			Point at = new Point(e.X, e.Y);
			for (int i = 0; i < names.Count; i++) {
				if (GetItemRect(i).Contains(at) &&
					!toolTip.GetToolTip(this).Equals((string)showNames[i])) {
			    	toolTip.SetToolTip(this, (string)showNames[i]);
			    }
			}
		}

		/// <summary>
		/// Paints the base line first, then each ear from iFirst; the ear directly left of the
		/// selected one gets no right separator, so the separator does not touch the raised
		/// selected ear.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			Graphics g = e.Graphics;
			Prepaint(g);
			for (int i = iFirst; i < showNames.Count; i++) {
				Image anImage = (Image)images[i];
				Rectangle aRect = GetItemRect(i);
				if (i == iSelected)
				{
					DrawSelected(g, aRect, i, anImage);
				} else {
			    	// Example: with ear 2 selected, ear 1 receives false and draws no separator,
			    	// while ears 0 and 3 draw one.
			    	DrawUnSelected(g, aRect, i, anImage, (iSelected != (i+1)));
		    	}
			}
		}
		
		/// <summary>
		/// Draws the strip along the bottom edge that the ears stand on: one line two pixels from
		/// the bottom in the shaded style, otherwise a white line over two control-coloured lines.
		/// </summary>
		private void Prepaint(Graphics g)
		{
			if (appType == AlfaTabAppearanceType.eAdvanced) {
				AlfaTabUtils.DrawLine(g, AlfaTabUtils.Color255, 0, Height - 2, Width - 1, Height - 2);
				return;
			}

			Pen whitePen = new Pen(Color.White, 1);
			Pen ctrlPen = new Pen(SystemColors.Control, 1);

			g.DrawLine(whitePen, 0, Height - 3, Width - 1, Height - 3);
			g.DrawLine(ctrlPen, 0, Height - 2, Width - 1, Height - 2);
			g.DrawLine(ctrlPen, 0, Height - 1, Width - 1, Height - 1);
			whitePen.Dispose();
			ctrlPen.Dispose();
		}


		/// <summary>
		/// Dispatches to the shaded or system-colour painter for the selected ear.
		/// </summary>
		private void DrawSelected(Graphics g, Rectangle aRect, int iEar, Image anImage)
		{
			if (appType == AlfaTabAppearanceType.eAdvanced) {
				DrawSelectedAdv(g, aRect, iEar, anImage);
				return;
			}
			DrawSelectedDotNet(g, aRect, iEar, anImage);
		}


		/// <summary>
		/// Same dispatch for unselected ears; bDravSeparator is passed through to the painter.
		/// </summary>
		private void DrawUnSelected(Graphics g, Rectangle aRect, int iEar, Image anImage, bool bDravSeparator)
		{
			if (appType == AlfaTabAppearanceType.eAdvanced) {
				DrawUnSelectedAdv(g, aRect, iEar, anImage, bDravSeparator);
				return;
			}
			DrawUnSelectedDotNet(g, aRect, iEar, anImage, bDravSeparator);
		}

		/// <summary>
		/// Fills the ear with the control colour inside a 2-pixel top and bottom margin, draws a
		/// white top and left edge and a black right edge, then the image and the caption in black.
		/// </summary>
		private void DrawSelectedDotNet(Graphics g, Rectangle aRect, int iEar, Image anImage)
		{
			//The correction of X, Y points
			aRect.Y += 2;
		    aRect.Height -= 4;
		    SolidBrush selBrush = new SolidBrush( SystemColors.Control);
		    g.FillRectangle(selBrush, aRect);
		    selBrush.Dispose();
		    Pen righPen = new Pen(Color.Black, 1);
		    g.DrawLine(righPen, aRect.X + aRect.Width - 1, aRect.Y, 
			aRect.X + aRect.Width - 1, aRect.Y + aRect.Height - 1);
			righPen.Dispose();
		    Pen leftPen = new Pen(Color.White, 1);
		    g.DrawLine(leftPen, aRect.X, aRect.Y, aRect.X, aRect.Y + aRect.Height - 1);
		    g.DrawLine(leftPen, aRect.X, aRect.Y, aRect.X + aRect.Width - 1, aRect.Y);
		    leftPen.Dispose();
		    
		    // Content starts 4 pixels in; an image takes at most 16 pixels plus 3 of spacing, e.g.
		    // a 24-pixel image advances iPos from 4 to 23.
		    int iPos = AlfaTCConstants.TCBeforeEarContent;
		    
		    if (anImage != null) {
		        int iWidth = anImage.Width;
		        if (iWidth > 16) {
		            iWidth = 16;
		        }
		        Rectangle imRect = new Rectangle(aRect.X + iPos, aRect.Y + 1, iWidth, aRect.Height);
		        iPos += iWidth;
		        iPos += AlfaTCConstants.TCAfterEarImage; 
		        // If the image and its spacing would pass the right edge, neither the image nor
		        // the caption is drawn for this ear.
		        if (iPos > aRect.Width) {
		            return;
		        }
		        DrawImage(g, imRect, anImage);
		    }
		    
		    SolidBrush btxtBrush = new SolidBrush( Color.Black);
		    float x = aRect.X + iPos;
		    float y = aRect.Y + 2;
		    string sText;
		    // In proportional mode the caption gets the room left after the image and the 2-pixel
		    // trailing gap; otherwise it is drawn whole because the ear was sized to fit it.
		    if (bDistribProportionally) {
		    	sText = FitString(iEar, aRect.Width - iPos - AlfaTCConstants.TCAfterEarContent);
		    } else {
		    	sText = PreprocessShowName((string)showNames[iEar]);		    
		    }
		    Font aFont = GetFont(iEar);
		    g.DrawString(sText, aFont, btxtBrush, x, y, drawFormat);
		    btxtBrush.Dispose();
		    aFont.Dispose();
		}
		
		/// <summary>
		/// Draws the unselected ear without a fill: the image if it fits, the caption in the
		/// outline colour, and optionally a vertical separator at the right edge.
		/// </summary>
		private void DrawUnSelectedDotNet(Graphics g, Rectangle aRect, int iEar, Image anImage, bool bDravSeparator)
		{
			//The correction of X, Y points
			aRect.Y += 2;
		    aRect.Height -= 4;
		    int iPos = AlfaTCConstants.TCBeforeEarContent;
		    
		    if (anImage != null) {
		        int iWidth = anImage.Width;
		        if (iWidth > 16) {
		            iWidth = 16;
		        }
		        Rectangle imRect = new Rectangle(aRect.X + iPos, aRect.Y + 1, iWidth, aRect.Height);
		        iPos += iWidth;
		        iPos += AlfaTCConstants.TCAfterEarImage; 
		        // Unlike the selected painter, a non-fitting image is only skipped; iPos still
		        // advances past it, so the caption stays in the same place.
		        if (iPos < aRect.Width) {
					DrawImage(g, imRect, anImage);
		        }
		    }
		
		    // This brush is disposed after drawing, as is the one in DrawSelectedDotNet.
		    SolidBrush btxtBrush = new SolidBrush( AlfaTCConstants.OutlineColor);
		    float x = aRect.X + iPos;
		    float y = aRect.Y + 2;
		    Font aFont = GetFont(iEar);
			string sText;
		    if (bDistribProportionally) {
		    	sText = FitString(iEar, aRect.Width - iPos - AlfaTCConstants.TCAfterEarContent);
		    } else {
		    	sText = PreprocessShowName((string)showNames[iEar]);
		    }
		    g.DrawString(sText, aFont, btxtBrush, x, y, drawFormat);
		    btxtBrush.Dispose();
		    aFont.Dispose();
		    
		    // The separator is inset 2 pixels from the top and bottom of the reduced rectangle.
		    if (bDravSeparator) {
		        Pen sepPen = new Pen (AlfaTCConstants.OutlineColor);
		        g.DrawLine(sepPen, aRect.X + aRect.Width - 1, aRect.Y + 2, 
						    aRect.X + aRect.Width - 1, aRect.Y + aRect.Height - 3);
				sepPen.Dispose();
		    }
		}			
	
		
		/// <summary>
		/// Paints the raised selected ear in the shaded style: edge lines in fixed AlfaTabUtils
		/// colours, a vertical gradient fill, a pixel-by-pixel rounded top-right corner, then the
		/// image and caption.
		/// </summary>
		private void DrawSelectedAdv(Graphics g, Rectangle aIniRect, int iEar, Image anImage)
		{
			// The ear is inset one pixel on each side and two from the top, keeping the drawing
			// inside the rectangle from GetItemRect.
			Rectangle aRect = new Rectangle(aIniRect.X + 1, aIniRect.Y + 2, aIniRect.Width - 2, aIniRect.Height - 3);
		    Pen c255pen = new Pen(AlfaTabUtils.Color255, 1);
		    g.DrawLine(c255pen, aRect.X, aRect.Y + 2, aRect.X, aRect.Y + (aRect.Height - 1));
		    g.DrawLine(c255pen, aRect.X + 2, aRect.Y, aRect.X + aRect.Width - 6, aRect.Y);
		    AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color255, aRect.X + 1, aRect.Y + 1);
		    c255pen.Dispose();
		    Pen c228pen = new Pen(AlfaTabUtils.Color228, 1);
		    g.DrawLine(c228pen, aRect.X + 2, aRect.Y + 1, aRect.X + aRect.Width - 5, aRect.Y + 1);
		    c228pen.Dispose();
		    Pen c225pen = new Pen(AlfaTabUtils.Color225, 1);
		    g.DrawLine(c225pen, aRect.X + 1, aRect.Y + 2, aRect.X + 1, aRect.Y + (aRect.Height - 1));
		    g.DrawLine(c225pen, aRect.X + (aRect.Width - 4), aRect.Y + 2, 
					   aRect.X + (aRect.Width - 4), aRect.Y + (aRect.Height - 1));
		    c225pen.Dispose();
		    	    
		    Pen c131pen = new Pen(AlfaTabUtils.Color131, 1);
		    g.DrawLine(c131pen, aRect.X + (aRect.Width - 3), aRect.Y + 4, 
					   aRect.X + (aRect.Width - 3), aRect.Y + (aRect.Height - 2));
		    c131pen.Dispose();
		    Pen c154pen = new Pen(AlfaTabUtils.Color154, 1);
		    g.DrawLine(c154pen, aRect.X + (aRect.Width - 2), aRect.Y + 4, 
					   aRect.X + (aRect.Width - 2), aRect.Y + (aRect.Height - 2));
		    c154pen.Dispose();
		    Pen c201pen = new Pen(AlfaTabUtils.Color201, 1);
		    g.DrawLine(c201pen, aRect.X + (aRect.Width - 1), aRect.Y + 4, 
					   aRect.X + (aRect.Width - 1), aRect.Y + (aRect.Height - 2));
		    c201pen.Dispose();
				
			// One gradient line is drawn per row of the inner height, between the left and right
			// edge lines.
			int iHeight = aRect.Height - 2;
			double phi = 1.0577777777777777;
			Color earBaseColor = GetEarBaseColor();
 		    for (int i = 0; i < iHeight; i ++)
		    {      
				// Each channel is lifted above the base colour by an amount that shrinks linearly
				// toward the bottom, rounded and capped at 255; for a base channel of 238, row 0
				// gets 238 + 13 = 251 and the last rows approach 238.
				int iRed = (int)(earBaseColor.R + (earBaseColor.R - earBaseColor.R / phi) / iHeight *(iHeight - i) + 0.5);
				if (iRed > 255) {
				   iRed = 255;
				}
				int iGreen = (int)(earBaseColor.G + (earBaseColor.G - earBaseColor.G / phi) / iHeight *(iHeight - i) + 0.5);
				if (iGreen > 255) {
				   iGreen = 255;
				}
				int iBlue = (int)(earBaseColor.B + (earBaseColor.B - earBaseColor.B / phi) / iHeight *(iHeight - i) + 0.5);
				if (iBlue > 255) {
				   iBlue = 255;
				}
				Pen iPen = new Pen(Color.FromArgb(iRed, iGreen, iBlue), 1);
		        g.DrawLine(iPen, aRect.X + 2, aRect.Y + 2 + i, 
					       aRect.X + aRect.Width - 5, aRect.Y + 2 + i);
			    iPen.Dispose();
		    }
		    // These pixels shape the rounded top-right corner over the ends of the edge and
		    // gradient lines.
		    AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color201, 
			aRect.X + aRect.Width - 5, aRect.Y);
		    AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color207, 
			aRect.X + aRect.Width - 4, aRect.Y);
		    AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color219, 
			aRect.X + aRect.Width - 3, aRect.Y);
		    AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color166, 
			aRect.X + aRect.Width - 4, aRect.Y + 1);
		    AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color195, 
			aRect.X + aRect.Width - 3, aRect.Y + 1);
		    AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color219, 
			aRect.X + aRect.Width - 2, aRect.Y + 1);
		    AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color161, 
			aRect.X + aRect.Width - 3, aRect.Y + 2);
		    AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color195, 
			aRect.X + aRect.Width - 2, aRect.Y + 2);
		    AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color219, 
			aRect.X + aRect.Width - 1, aRect.Y + 2);
		    AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color137, 
			aRect.X + aRect.Width - 3, aRect.Y + 3);
		    AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color166, 
			aRect.X + aRect.Width - 2, aRect.Y + 3);
		    AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color207, 
			aRect.X + aRect.Width - 1, aRect.Y + 3);
		    		    		    
		    // Content starts 8 pixels in; the image box is fixed at 16 pixels high and 7 below the
		    // top.
		    int iPos = 8;
		    
		    if (anImage != null) {
		        int iWidth = anImage.Width;
		        if (iWidth > 16) {
		            iWidth = 16;
		        }
		        Rectangle imRect = new Rectangle(aRect.X + iPos, aRect.Y + 7, iWidth, 16);
		        int iPos1 = iPos;
		        iPos1 += iWidth;
		        iPos1 += AlfaTCConstants.TCAfterEarImage; 
		        // The image is drawn and the caption moved past it only if the image and its
		        // spacing end inside the ear; otherwise the caption starts at 8.
		        if (iPos1 < aRect.Width) {
					DrawImage(g, imRect, anImage);
		            iPos = iPos1;
		        }
		    }
		    SolidBrush btxtBrush = new SolidBrush( Color.FromArgb(66, 111, 140));
		    float x = aRect.X + iPos;
		    float y = aRect.Y + 5;
		    string sText;
		    if (bDistribProportionally) {
		    	// The 11 pixels reserved here match the 8-pixel lead plus the extra right space
		    	// this style adds to a selected ear.
		    	sText = FitString(iEar, aRect.Width - iPos - (8 + 2 + 1));
		    } else {
		    	sText = PreprocessShowName((string)showNames[iEar]);
		    }
		    Font aFont = GetFont(iEar);
		    g.DrawString(sText, aFont, btxtBrush, x, y, drawFormat);
		    btxtBrush.Dispose();
		    aFont.Dispose();
		}

		/// <summary>
		/// Paints an unselected shaded-style ear as a flat fill slightly darker than the base
		/// colour, with a clipped top-left corner and a right edge line.
		/// </summary>
		private void DrawUnSelectedAdv(Graphics g, Rectangle aIniRect, int iEar, Image anImage, bool bDravSeparator)
		{
			// Inset one pixel more from the top than the selected ear, so the selected ear appears
			// to stand higher.
			Rectangle aRect = new Rectangle(aIniRect.X + 1, aIniRect.Y + 3, aIniRect.Width - 2, aIniRect.Height - 4);
			//base color
			Color earBaseColor = GetEarBaseColor();
			// Each channel is scaled to about 91.6 percent and rounded, e.g. 238 becomes 218.
			double phi = 1 - 0.0844444444444444;
			Color earColor = Color.FromArgb(
				(int)(earBaseColor.R * phi + 0.5), 
				(int)(earBaseColor.G * phi + 0.5), 
				(int)(earBaseColor.B * phi + 0.5)
			);

			Pen ePen = new Pen(earColor, 1);
			g.DrawLine(ePen, aRect.X + 2, aRect.Y, aRect.X + aRect.Width - 3, aRect.Y);
			g.DrawLine(ePen, aRect.X + 1, aRect.Y + 1, aRect.X + aRect.Width - 3, aRect.Y + 1);
			ePen.Dispose();
			SolidBrush eBrush = new SolidBrush(earColor);
			g.FillRectangle(eBrush, aRect.X, aRect.Y + 2, 
				aRect.Width - 1, aRect.Height - 3);
			eBrush.Dispose();

			AlfaTabUtils.DrawPixel(g, AlfaTabUtils.Color190, 
				aRect.X + aRect.Width - 2, aRect.Y + 1);
			AlfaTabUtils.DrawLine(g, AlfaTabUtils.Color190, 
				aRect.X + aRect.Width - 1, aRect.Y + 2, 
				aRect.X + aRect.Width - 1, aRect.Y + aRect.Height - 2);


		    int iPos = 8;
		    
		    if (anImage != null) {
		        int iWidth = anImage.Width;
		        if (iWidth > 16) {
		            iWidth = 16;
		        }
		        Rectangle imRect = new Rectangle(aRect.X + iPos, aRect.Y + 6, 
					iWidth, 16);
		        int iPos1 = iPos;
		        iPos1 += iWidth;
		        iPos1 += AlfaTCConstants.TCAfterEarImage; 
		        // This fit test compares against the uninset rectangle width, while the caption
		        // width below uses the inset one.
		        if (iPos1 < aIniRect.Width) {
		        	DrawImage(g, imRect, anImage);
		            iPos = iPos1;
		        }
		    }
		    
		    SolidBrush btxtBrush = new SolidBrush( Color.Black);
		    float x = aRect.X + iPos;
		    float y = aRect.Y + 4;
			string sText;
		    if (bDistribProportionally) {
		    	sText = FitString(iEar, aRect.Width - iPos - (8 + 1));
		    } else {
		    	sText = PreprocessShowName((string)showNames[iEar]);
		    }
		    Font aFont = GetFont(iEar);
		    g.DrawString(sText, aFont, btxtBrush, x, y, drawFormat);
		    btxtBrush.Dispose();
		    aFont.Dispose();
		}
		
		// draws an image centralized and eventually cliped
		// on the passed rectangle position
		private void DrawImage(Graphics g, Rectangle aRect, Image anImage) {
		    // Centres the image in aRect without stretching it up: a smaller image keeps its size,
		    // a wider one is scaled down to the rectangle width, and a part that is still too tall
		    // is cut equally from top and bottom via the source rectangle.
		    RectangleF dRect = new RectangleF(aRect.X, aRect.Y, aRect.Width, aRect.Height);
		    RectangleF sRect = new RectangleF(0, 0, anImage.Width, anImage.Height);
		    // Example: a 10×10 image in a 16×20 box is moved 3 right and 5 down and drawn at
		    // 10×10.
		    if (anImage.Width <= aRect.Width) {
		        dRect.X += (float)((aRect.Width - anImage.Width)/2d);
		        dRect.Width = anImage.Width;
		        if (anImage.Height <= aRect.Height) {
		            dRect.Y += (float)((aRect.Height - anImage.Height)/2d);
		            dRect.Height = anImage.Height;
		        }
		        else {
		            sRect.Y += (float)((anImage.Height - aRect.Height)/2d);
		            sRect.Height = aRect.Height;
		        }
		    }
		    else {
		        // Example: a 32×32 image in a 16×20 box gives a factor 0.5 and a 16×16 image moved
		        // 2 down.
		        float imageProportion = (float)aRect.Width/(float)anImage.Width;
		        if (anImage.Height*imageProportion <= aRect.Height) {
		            dRect.Y += (float)((aRect.Height - anImage.Height*imageProportion)/2d);
		            dRect.Height = anImage.Height*imageProportion;
		        }
		        else {
		            // The overflow is measured in scaled pixels, so it is divided by the factor to
		            // find the matching offset inside the source image.
		            sRect.Y += (float)((anImage.Height*imageProportion - aRect.Height )/2d) / imageProportion;
		            sRect.Height = aRect.Height/imageProportion;
		        }
		    }
		    g.DrawImage(anImage, dRect, sRect, System.Drawing.GraphicsUnit.Pixel);
		}
		

		/// <summary>
		/// Takes the background of the control three levels up when there are four ancestors and
		/// that colour is not transparent; otherwise uses a light grey of 238 in each channel.
		/// </summary>
		protected Color GetEarBaseColor()
		{
			if ((Parent != null) &&
			    (Parent.Parent != null) &&
			    (Parent.Parent.Parent != null) &&
			    (Parent.Parent.Parent.Parent != null)) {
				Color color = Parent.Parent.Parent.BackColor;
				if (!color.Equals(Color.Transparent)) {
					return color;
				}
			}
			return Color.FromArgb(238, 238, 238);
		}

		/// <summary>
		/// An ear's x position is the sum of the widths of the ears before it, starting at iFirst;
		/// it spans the full panel height. Example: ears 0 and 1 of 50 and 60 pixels put ear 2 at x
		/// 110.
		/// </summary>
		public Rectangle GetItemRect(int aNum)
		{
		    // Ears before iFirst get an empty rectangle at x -1, which contains no point, so
		    // EarAtPoint and OnMouseMove never match them.
		    if (aNum < iFirst) {
		        return new Rectangle(-1, 0, 0, 0);
		    }
		    int pos = 0;
			for (int i = iFirst; i < aNum; i++) {
		        pos += GetItemWidth(i);
			}
		    return new Rectangle(pos, 0, GetItemWidth(aNum), Height);
		}
	
		/// <summary>
		/// Width of one ear under the current appearance; it is measured each time rather than
		/// stored.
		/// </summary>
		private int GetItemWidth(int aNum)
		{
			if (appType == AlfaTabAppearanceType.eAdvanced) {
		    	return GetItemWidthAdv(aNum);
			}
			return GetItemWidthDotNet(aNum);
		}    

		/// <summary>
		/// In proportional mode each ear gets Width divided by the number of ears, with the integer
		/// remainder left unused, e.g. 300 pixels and 4 ears give 75 each.
		/// </summary>
		private int GetItemWidthDotNet(int aNum)
		{
		    int iRet = 0;
		    if (bDistribProportionally) {
		    	iRet = Width / showNames.Count;
		    	return iRet;
		    }
			
			iRet += AlfaTCConstants.TCBeforeEarContent;
		    
		    // Otherwise the width is 4 before the content, the image up to 16 plus 3 of spacing,
		    // the measured caption and 2 after, e.g. 4 + 16 + 3 + 40 + 2 = 65.
		    if (images[aNum] != null) {
		        Image anImage = (Image)images[aNum];
		        if (anImage.Width < 16) {
		            iRet += anImage.Width;
		        }
		        else {
		            iRet += 16;
		        }
		        iRet += AlfaTCConstants.TCAfterEarImage;
		    }
		                    
		    Font aFont = GetFont(aNum);
		    string showName = PreprocessShowName((string)showNames[aNum]);
		    // A graphics object is created for measuring because none is at hand outside painting;
		    // the font is per ear because the selected ear is bold.
		    Graphics								    g = CreateGraphics();
		    int width = (int)g.MeasureString(showName, aFont).Width;
		    aFont.Dispose();
		    g.Dispose();
		    iRet += width;
		    
		    iRet += AlfaTCConstants.TCAfterEarContent;
		    
		    return iRet;
		}
	
		  
		/// <summary>
		/// Width in the shaded style: an 8-pixel lead, an image slot of 16 or the image width when
		/// wider, plus 3 of spacing, the caption, 3 more, and 4 for the selected ear or 2 for
		/// others.
		/// </summary>
		private int GetItemWidthAdv(int aNum)
		{
		    int iRet = 0;
		    if (bDistribProportionally) {
		    	iRet = Width / showNames.Count;
		    	return iRet;
		    }
			
			iRet += 8;
		    
		    if (images[aNum] != null) {
		        Image anImage = (Image)images[aNum];
		        if (anImage.Width > 16) {
		            iRet += anImage.Width;
		        }
		        else {
		            iRet += 16;
		        }
		        iRet += AlfaTCConstants.TCAfterEarImage;
		    }
		                    
		    Font aFont = GetFont(aNum);
		    string showName = PreprocessShowName((string)showNames[aNum]);
		    Graphics	g = CreateGraphics();
		    int width = (int)g.MeasureString(showName, aFont).Width;
		    aFont.Dispose();
		    g.Dispose();
		    iRet += width;
		    
		    iRet += 3;
		    
		    // The extra 2 pixels for the selected ear leave room for its edge lines, which is why
		    // the EarSelected setter recomputes the panel width.
		    if (aNum == iSelected) {
		        iRet += 4;
		    }
		    else {
		        iRet += 2;
		    }            
		    
		    return iRet;
		}
		
		/// <summary>
		/// Returns the name unchanged; every painter and width function passes captions through it.
		/// </summary>
		private string PreprocessShowName(string aName)
		{
			return aName;
		}
		
		/// <summary>
		/// Returns the longest caption that fits aWidth pixels: the full name, else the longest
		/// prefix followed by "...", else the first character with "..", ".", or alone, else an
		/// empty string.
		/// </summary>
		private string FitString(int aNum, int aWidth)
		{
		    Font aFont = GetFont(aNum);
		    string ret = "";
		    string showName = (string)showNames[aNum];
			Graphics								    g = CreateGraphics();
		    if ((int)g.MeasureString(showName, aFont).Width <= aWidth) {
		        ret = showName;
		    }
		    else 
		    {
		        string tmp = "";
		        // Prefixes shrink one character at a time from the full length minus one down to a
		        // single character, so the first fit found is the longest.
		        for (int k = (showName.Length-1); k >= 1; k--) {
		            tmp = showName.Substring(0, k);
		            tmp += "...";
		            if ((int)g.MeasureString(tmp, aFont).Width <= aWidth) {
		                ret = tmp;
		                break;
		            }
		        }
		        if (ret.Equals("")) {
		            tmp = showName.Substring(0, 1);
		            tmp += "..";
		            if ((int)g.MeasureString(tmp, aFont).Width <= aWidth) {
		                ret = tmp;
		            }
		            else {
		                tmp = showName.Substring(0, 1);
		                tmp += ".";
		                if ((int)g.MeasureString(tmp, aFont).Width <= aWidth) {
		                    ret = tmp;
		                }
		                else {
		                    tmp = showName.Substring(0, 1);
		                    if ((int)g.MeasureString(tmp, aFont).Width <= aWidth) {
		                        ret = tmp;
		                    }
		                }
		            }
		        }
		    }
		    aFont.Dispose();
		    g.Dispose();
		    return ret;
		}	  

		/// <summary>
		/// Builds a new font for each call, which the caller must dispose: Arial 10 in the shaded
		/// style, Tahoma 7.8 otherwise, bold only for the selected ear.
		/// </summary>
		private Font GetFont(int iEar) {
			string familyFont;
			float fontSize;
			if (appType == AlfaTabAppearanceType.eAdvanced) {
				familyFont = "Arial";
				fontSize = 10;
			}
			else {
				familyFont = "Tahoma";
				fontSize = 7.8F;
			}
			Font aFont = null;
			try {
				if (iSelected == iEar) {
					aFont = new Font(familyFont, fontSize, FontStyle.Bold,
										GraphicsUnit.Point,(byte)0);;
				}
				else {
					aFont = new Font(familyFont, fontSize, FontStyle.Regular,
										GraphicsUnit.Point,(byte)0);
				}
			} catch (Exception e) {
				// If the font cannot be created, the message goes to the console and a regular MS
				// Sans Serif font of the same size is used.
				Console.WriteLine(e.Message);
				aFont = new Font("MS Sans Serif", fontSize, FontStyle.Regular,
									GraphicsUnit.Point,(byte)0);
			}
			return aFont;	    
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			ProcessEarClick(e);
		}

		/// <summary>
		/// The point goes to screen coordinates because EarAtPoint takes a screen point and the
		/// handler receives it too; presses outside every ear, or with no handler set, are ignored.
		/// </summary>
		private void ProcessEarClick(MouseEventArgs e) {
			Point at = PointToScreen(new Point(e.X, e.Y));
			int which = EarAtPoint(at);
			if (which >= 0 && earClickHandler != null) {
				earClickHandler(which, e.Button, at);
			}
		}

		private void ProcessLeftButton(MouseEventArgs e) {

		}
		private void ProcessRightButton(MouseEventArgs e) {

		}

		/*
		Return the ear tht this at point sceen point is inside
		-1 if the point is not inside an ear
		*/
		public int EarAtPoint(Point screenPoint) {

		    // The first ear whose rectangle holds the point wins; -1 is returned when none does.
		    Point at = PointToClient(screenPoint);
		    for (int i = 0; i < names.Count; i++) {
		        if (GetItemRect(i).Contains(at)) {
		        	return i;
		        }
		    }	
			return -1;
		}

	    public void AddItem(string aName, string aShowName, Image anImage) {

	        names.Add(aName);
	        showNames.Add(aShowName);
	        // The image is stored as given here, while AddItemAt and UpdateItem store a
	        // transparent copy from TorlafenImageUtils.
	        images.Add(anImage);
	        AjustWidth();
	    }
	    
	    /// <summary>
	    /// iPos must be between 0 and the ear count; the three lists are inserted at the same index
	    /// to stay aligned.
	    /// </summary>
	    public void AddItemAt(string aName, string aShowName, Image anImage, int iPos) {

	        names.Insert(iPos, aName);
	        showNames.Insert(iPos, aShowName);
	        Image cpy = AlfaImageUtils.CreateTransparentBitmap(anImage);
	        images.Insert(iPos, cpy);
	        AjustWidth();
	    }
	    
		/// <summary>
		/// Replaces all three entries of an existing ear and resizes the panel for the new caption
		/// and image.
		/// </summary>
		public void UpdateItem(int iItem, string aName, 
							   string aShowName, Image anImage)
		{

			names[iItem] = aName;
			showNames[iItem] = aShowName;
			Image cpy = AlfaImageUtils.CreateTransparentBitmap(anImage);
			images[iItem] = cpy;
			AjustWidth();
		}
	    
		/// <summary>
		/// Removes the ear from all three lists at the same index and resizes the panel.
		/// </summary>
		public void DeleteItem(int iItem)
		{
	        names.RemoveAt(iItem);
	        showNames.RemoveAt(iItem);
	        images.RemoveAt(iItem);
	        AjustWidth();
		}	

	} //TorlafenEarsTCHeaderPanel

} //namespace

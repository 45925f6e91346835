/*
 * Provides a transparent panel that acts as an image button: it paints one of two centred images
 * depending on Enabled and, while the mouse is over it, a one-pixel bevel around its edge. Mouse
 * enter and leave set mouseIn, mouse down and up set pressed, and each change repaints the control
 * so the bevel follows the pointer. The pressed flag swaps the bevel colours so the button looks
 * sunk while held. Both images are stored as copies from AlfaImageUtils.CreateTransparentBitmap
 * and are disposed with the control.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using System.Drawing;

namespace BellaTra
{
	public class AlfaTCHeaderButton : System.Windows.Forms.Panel
    {
        // Private Attributes
        private System.Drawing.Image enabledImage;
        /// <summary>
        /// Painted instead of the enabled image while Enabled is false.
        /// </summary>
        private System.Drawing.Image diasabledImage;
        private bool mouseIn;
        private bool pressed;
        
        //constructor
        public AlfaTCHeaderButton(Image imEnab, Image imDisab)
        {
            BackColor = Color.Transparent;
            mouseIn = false;
            pressed = false;
            EnabledImage = imEnab;
            DisabledImage = imDisab;
        }

        /// <summary>
        /// Disposes the two stored image copies on an explicit dispose.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if (disposing) {
                if (enabledImage != null) {
                    enabledImage.Dispose();
                    enabledImage = null;
                }
                if (diasabledImage != null) {
                    diasabledImage.Dispose();
                    diasabledImage = null;
                }
            }
            base.Dispose( disposing );
        }

	    public Image EnabledImage {
	    	set {
	    		// The image is kept as a transparent copy made by TorlafenImageUtils, not as the
	    		// passed-in instance.
	    		enabledImage = AlfaImageUtils.CreateTransparentBitmap(value);
		    }
	    }
	    public Image DisabledImage {
	    	set {
	    		diasabledImage = AlfaImageUtils.CreateTransparentBitmap(value);
		    }
	    }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Enabled) {
	            DrawImage(e.Graphics, enabledImage);
            }  else {
                DrawImage(e.Graphics, diasabledImage);	            
            }
            if (mouseIn) {
                DrawHighlighting(e.Graphics);
            }	         
        }
        
        /// <summary>
        /// Bottom and right edges use one pen and top and left the other; unpressed, the dark
        /// outline colour is on the bottom and right, which looks raised, and pressing swaps the
        /// colours.
        /// </summary>
        protected void DrawHighlighting(Graphics g)
        {
            Pen mrkPenDn; 
            Pen mrkPenUp;
            if (pressed) {
                mrkPenDn = new Pen(AlfaTCConstants.OutlineColor, 1);
                mrkPenUp = new Pen(SystemColors.Control, 1);            
            } else {
                mrkPenDn = new Pen(SystemColors.Control, 1);
                mrkPenUp = new Pen(AlfaTCConstants.OutlineColor, 1);        
            }
            g.DrawLine(mrkPenUp, 0, Height - 1, Width - 1, Height - 1);
            g.DrawLine(mrkPenUp, Width - 1, 0, Width - 1, Height - 1);
            g.DrawLine(mrkPenDn, 0, 0, Width - 1, 0);
            g.DrawLine(mrkPenDn, 0, 0, 0, Height - 1);
            mrkPenDn.Dispose();
            mrkPenUp.Dispose();
        }
        
		// draws an image centralized on the component	
		protected void DrawImage(Graphics g, Image anImage) {
			// A null image leaves the button blank apart from any highlighting.
			if (anImage == null) {
				return;
			}
			// The image keeps its own size; e.g. 16×16 in a 20×20 button is drawn at (2, 2), and a
			// larger image gets negative offsets and is clipped at the edges.
			Rectangle rec = new Rectangle((Width - anImage.Width)/2, 
					   			  		  (Height - anImage.Height)/2, 
					   			  		  anImage.Width, anImage.Height);
		    g.DrawImage(anImage, rec);
		}

		protected override void OnMouseEnter(EventArgs e) {
			base.OnMouseEnter(e);
			mouseIn = true;
			// Invalidate(true) also repaints child controls, so the highlight is redrawn at once.
			Invalidate(true);
		}

		protected override void OnMouseLeave(EventArgs e) {
			base.OnMouseLeave(e);
			mouseIn = false;
			Invalidate(true);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// Pressed only changes the bevel colours; it is drawn only while mouseIn is also set.
			pressed = true;
			Invalidate(true);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			pressed = false;
			Invalidate(true);
		}
		
    } //class TorlafenTCHeaderButton
        
} //namespace

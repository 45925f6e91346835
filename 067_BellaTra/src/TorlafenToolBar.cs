/*
 * Implements a toolbar panel that hosts buttons through an AlfaToolBarControlsCollection and gives
 * the space after them to a user panel. The background is rendered once into an off-screen bitmap
 * (back colour, an optional left-to-right gradient, then any BackgroundPaint handler) and copied
 * to the screen on each paint. Appearance setters and resizes discard that bitmap, so the next
 * paint rebuilds it. Docking left or right switches the collection to vertical layout. Each
 * button's click and press are re-raised with the button wrapped in AlfaToolBarButtonEventArgs.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace BellaTra;

public class AlfaToolBar : System.Windows.Forms.Panel
{
    /// <summary>
    /// The bar's thickness across its dock direction is this value plus 2, which leaves a 1-pixel
    /// margin on each side for buttons placed at offset 1.
    /// </summary>
    private int normalButonDimension = AlfaToolBarConsts.DefNormalButtonDimension;
    /// <summary>
    /// This panel fills the remaining length after the last button, and ArrangeSizes positions it.
    /// </summary>
    private System.Windows.Forms.Panel freeSpacePan;
    private bool gradientBackground;
    private System.Drawing.Color startGradientColor;
    private System.Drawing.Color endGradientColor;
    /// <summary>
    /// Holds a cached rendering of the whole background; null means OnPaint must rebuild it.
    /// </summary>
    private Bitmap bitmap;
    private AlfaToolBarControlsCollection tbControls;
    private AlfaToolBarButtonEventHandler buttonClick;
    private AlfaToolBarButtonEventHandler buttonDown;
    private System.Windows.Forms.PaintEventHandler backgroundPaint;
    public AlfaToolBar()
    {
        bitmap = null;
        this.freeSpacePan = new System.Windows.Forms.Panel();
        this.freeSpacePan.BackColor = System.Drawing.Color.Transparent;
        this.Controls.Add(this.freeSpacePan);
        this.tbControls = new AlfaToolBarControlsCollection(this);
        this.BackColor = System.Drawing.Color.Transparent;
        this.Dock = DockStyle.Top;
        this.gradientBackground = false;
        this.Height = AlfaToolBarConsts.DefNormalButtonDimension + 2;
        // Uses user painting with double buffering, and OnPaint draws everything from the cached
        // bitmap.
        this.SetStyle(ControlStyles.UserPaint, true);
        this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        this.SetStyle(ControlStyles.DoubleBuffer, true);
        this.SetStyle(ControlStyles.ResizeRedraw, true);
        this.SetStyle(ControlStyles.ContainerControl, true);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            DeleteBitmap();
        }
        base.Dispose(disposing);
    }

    internal DockStyle ToolBarDock
    {
        get => this.Dock;
        set
        {
            // The early exit avoids re-laying out the buttons when the dock is unchanged.
            if (this.Dock == value)
            {
                return;
            }

            this.Dock = value;
            // Left and Right docking stack the buttons vertically, while every other dock style,
            // including Fill and None, lays them out horizontally.
            if ((this.Dock == DockStyle.Left) ||
                (this.Dock == DockStyle.Right))
            {
                tbControls.OrientationHorizontal = false;
            }
            else
            {
                tbControls.OrientationHorizontal = true;
            }
            ArrangeSizes();
        }
    }
    public AlfaToolBarButtonEventHandler ButtonClick
    {
        get
        { return buttonClick; }
        set
        { buttonClick = value; }
    }
    public AlfaToolBarButtonEventHandler ButtonDown
    {
        get
        { return buttonDown; }
        set
        { buttonDown = value; }
    }
    public System.Windows.Forms.PaintEventHandler BackgroundPaint
    {
        get
        { return backgroundPaint; }
        set
        {
            backgroundPaint = value;
            // Unlike the other appearance setters, this one rebuilds the bitmap at once, so the
            // new handler's drawing is part of it.
            CreateBitmap();
            Invalidate();
        }
    }
    public AlfaToolBarControlsCollection Buttons => tbControls;
    public System.Windows.Forms.Panel UserPanel => freeSpacePan;
    public bool GradientBackground
    {
        get
        { return gradientBackground; }
        set
        {
            gradientBackground = value;
            // Dropping the bitmap makes the next OnPaint render again with the new setting.
            DeleteBitmap();
            Invalidate();
        }
    }
    public System.Drawing.Color StartGradientColor
    {
        get
        { return startGradientColor; }
        set
        {
            startGradientColor = value;
            DeleteBitmap();
            Invalidate();
        }
    }
    public System.Drawing.Color EndGradientColor
    {
        get
        { return endGradientColor; }
        set
        {
            endGradientColor = value;
            DeleteBitmap();
            Invalidate();
        }
    }

    public int NormalButtonDimension
    {
        get
        {
            return normalButonDimension;
        }
        set
        {
            // Only a real change resizes every button and re-lays them out through the collection.
            if (normalButonDimension != value)
            {
                normalButonDimension = value;
                tbControls.ResetButtonSizes();
            }
        }
    }

    protected void DeleteBitmap()
    {
        if (bitmap != null)
        {
            bitmap.Dispose();
        }
        bitmap = null;
    }
    protected void CreateBitmap()
    {
        DeleteBitmap();
        // create memory bitmap and palint on it
        if ((this.Width > 0) && (this.Height > 0))
        {
            bitmap = new Bitmap(this.Width, this.Height);
            Graphics g
                = Graphics.FromImage(bitmap);
            this.PaintSelf(g);
            g.Dispose();
        }
    }
    internal void ArrangeSizes()
    {
        // Fixes the thickness to the button dimension plus 2, then gives the user panel everything
        // from the end of the last button to the far edge. Example: horizontal, width 300, buttons
        // ending at 120 gives a panel at (120,0) with width 180.
        if ((this.Dock == DockStyle.Left) || (this.Dock == DockStyle.Right))
        {
            this.Width = normalButonDimension + 2;
            int btnsLen = tbControls.ButtonsLength();
            freeSpacePan.Location = new System.Drawing.Point(0, btnsLen);
            freeSpacePan.Size = new System.Drawing.Size(normalButonDimension + 2, this.Height - btnsLen);
        }
        else
        {
            this.Height = normalButonDimension + 2;
            int btnsLen = tbControls.ButtonsLength();
            freeSpacePan.Location = new System.Drawing.Point(btnsLen, 0);
            freeSpacePan.Size = new System.Drawing.Size(this.Width - btnsLen, normalButonDimension + 2);
        }
        freeSpacePan.Refresh();
    }
    protected override void OnResize(System.EventArgs e)
    {
        base.OnResize(e);
        // The cached bitmap has the old control size, so it is discarded before layout and the
        // button refresh.
        DeleteBitmap();
        ArrangeSizes();
        tbControls.RefreshButtons();
    }
    protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
    {
        base.OnPaint(e);
        // Rebuilds the bitmap lazily after any change that discarded the cache.
        if (bitmap == null)
        {
            CreateBitmap();
        }
        e.Graphics.DrawImage(bitmap, new Rectangle(0, 0, this.Width, this.Height));
    }
    protected void PaintSelf(Graphics g)
    {
        var rect = new Rectangle(0, 0, this.Width, this.Height);
        // The base fill comes first, so the gradient and the handler draw over it.
        var b = new SolidBrush(this.BackColor);
        g.FillRectangle(b, rect);
        b.Dispose();
        if (gradientBackground)
        {
            // Computes a per-column step for each channel. Example: start R 0, end R 200, width
            // 100 gives add_r 2, so column 10 gets 0 + 20 + 0.5, truncated to 20; adding 0.5
            // rounds to the nearest value.
            double add_r = (double)(endGradientColor.R - startGradientColor.R) / (double)rect.Width;
            double add_g = (double)(endGradientColor.G - startGradientColor.G) / (double)rect.Width;
            double add_b = (double)(endGradientColor.B - startGradientColor.B) / (double)rect.Width;
            double add_a = (double)(endGradientColor.A - startGradientColor.A) / (double)rect.Width;
            // Draws one vertical 1-pixel line per column, so the gradient always runs left to
            // right whatever the dock side.
            for (int i = 0; i < rect.Width; i++)
            {
                var pen = new Pen(
                    Color.FromArgb(
                        (int)(startGradientColor.A + (add_a * i) + 0.5),
                        (int)(startGradientColor.R + (add_r * i) + 0.5),
                        (int)(startGradientColor.G + (add_g * i) + 0.5),
                        (int)(startGradientColor.B + (add_b * i) + 0.5)
                    ), 1);
                g.DrawLine(pen, i, 0, i, rect.Height - 1);
                pen.Dispose();
            }
        }
        // The handler runs last and draws into the bitmap over the fill and gradient, not onto the
        // screen.
        EmitBackgroundPaint(g, rect);
    }
    internal void PaintRect(System.Drawing.Rectangle aRect, System.Drawing.Graphics g)
    {
        // Copies the aRect portion of the cached background to the origin of g.
        g.DrawImage(bitmap, 0, 0, aRect, System.Drawing.GraphicsUnit.Pixel);
    }
    /// <summary>
    /// The sender must be a TorlafenToolBarButton; anything else throws on the cast.
    /// </summary>
    internal void ButtonClicked(object sender, System.EventArgs e)
    {
        EmitButtonClicked((AlfaToolBarButton)sender);
    }
    internal void ButtonDowned(object sender, System.EventArgs e)
    {
        EmitButtonDowned((AlfaToolBarButton)sender);
    }


    // message emitters
    protected void EmitButtonClicked(AlfaToolBarButton aBtn)
    {
        // No args object is built when nothing is listening.
        if (buttonClick != null)
        {
            var toolBarButtonEventArgs = new AlfaToolBarButtonEventArgs(aBtn);
            buttonClick(this, toolBarButtonEventArgs);
        }
    }
    protected void EmitButtonDowned(AlfaToolBarButton aBtn)
    {
        if (buttonDown != null)
        {
            var toolBarButtonEventArgs = new AlfaToolBarButtonEventArgs(aBtn);
            buttonDown(this, toolBarButtonEventArgs);
        }
    }
    protected void EmitBackgroundPaint(Graphics g, Rectangle aRect)
    {
        if (backgroundPaint != null)
        {
            var paintEventArgs = new PaintEventArgs(g, aRect);
            backgroundPaint(this, paintEventArgs);
        }
    }
}

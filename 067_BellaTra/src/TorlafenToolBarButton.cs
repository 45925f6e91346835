/*
 * A panel-based toolbar button that paints its own states and reports presses and clicks through
 * delegate properties rather than events. Mouse state lives in mouseIn and pressed, set by the
 * mouse handlers. BorderColour and FillColour read that state, and OnPaint draws from them. Size
 * comes from SetButtonSize, which takes the owning toolbar's dimension if one is set, the button's
 * own dimension and its style. It reruns whenever style, dimension or orientation changes. Any
 * content control placed inside, and its descendants, gets the same mouse handlers, so pointing at
 * the content acts like pointing at the button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BellaTra;
public class AlfaToolBarButton : Panel {
	private AlfaToolBar				toolbar;
	private EventHandler			buttonClicked = null;
	private EventHandler			buttonDowned = null;
	private EventHandler			buttonSizeChanged = null;
	private ToolTip					toolTip = null;
	private AlfaToolBarButtonStyle	buttonStyle = AlfaToolBarButtonStyle.eNormalButton;
	private int						buttonDimension = 0;
	private bool					bHorizontal = true;
	private bool					bChecked = false;
	private Image					image = null;
	private Image					disabledImage = null;
	private bool					mouseIn = false;
	private bool					pressed = false;
	private string					toolTipText = "";

	public AlfaToolBarButton() {
		Size = new Size(AlfaToolBarConsts.DefNormalButtonDimension, AlfaToolBarConsts.DefNormalButtonDimension);
		BackColor = Color.Transparent;
		toolTip = new ToolTip();
		toolTip.AutoPopDelay = 5000;
		toolTip.InitialDelay = 200;
		toolTip.ReshowDelay = 500;
		toolTip.ShowAlways = true;
		toolTip.SetToolTip(this, "");
		// Double buffering and user painting stop flicker. Transparent back colour support lets
		// RefreshBackground show the toolbar behind the button.
		SetStyle(ControlStyles.DoubleBuffer,			true);
		SetStyle(ControlStyles.UserPaint,				true);
		SetStyle(ControlStyles.AllPaintingInWmPaint,	true);
		SetStyle(ControlStyles.SupportsTransparentBackColor,	true);
		MouseEnter += MOnMouseEnter;
		MouseLeave += MOnMouseLeave;
		MouseDown += MOnMouseDown;
		MouseUp += MOnMouseUp;
		ControlAdded += MOnControlAdded;
		ControlRemoved += MOnControlRemoved;
	}

	protected override void Dispose(bool disposing)  {
		if ( disposing )  {
			// Only disabledImage is disposed here because this button creates it. The Image
			// property value belongs to the caller.
			toolTip.Dispose();
			if ( disabledImage != null )  {
				disabledImage.Dispose();
			}
		}
		base.Dispose(disposing);
	}

	public AlfaToolBarButtonStyle	ButtonStyle {
		get {return buttonStyle;}
		set {
			if ( buttonStyle == value )  {
				return;
			}
			buttonStyle = value;
			SetButtonSize();
		}
	}

	public int ButtonDimension {
		get {return buttonDimension;}
		set {
			if ( buttonDimension == value )  {
				return;
			}
			buttonDimension = value;
			SetButtonSize();
		}
	}

	public bool OrientationHorizontal {
		get {return bHorizontal;}
		set {
			if ( bHorizontal == value )  {
				return;
			}
			bHorizontal = value;
			SetButtonSize();
		}
	}

	internal AlfaToolBar ToolBar {
		get {return toolbar;}
		set {toolbar = value;}
	}

	public bool Checked {
		get {return bChecked;}
		set {
			// Invalidate only queues a repaint, so the new value is already stored by the time
			// painting runs.
			if ( bChecked != value )  {
				AppearanceChanged();
			}
			bChecked = value;
		}
	}

	public Image Image {
		get {return image;}
		set {
			if ( image != value )  {
				image = value;
				// The disabled copy is rebuilt on every image change, so DrawNormalButton can rely
				// on it whenever image is non-null.
				CreateDisabledImage();
				AppearanceChanged();
			}
		}
	}

	public String ToolTipText {
		get {return toolTipText;}
		set {toolTipText = value;}
	}

	public EventHandler ButtonClicked {
		get {return buttonClicked;}
		set {buttonClicked = value;}
	}

	public EventHandler ButtonDowned {
		get {return buttonDowned;}
		set {buttonDowned = value;}
	}

	public EventHandler ButtonSizeChanged {
		get {return buttonSizeChanged;}
		set {buttonSizeChanged = value;}
	}

	private void CreateDisabledImage() {
		if ( disabledImage != null )  {
			disabledImage.Dispose();
		}
		disabledImage = null;
		if ( image != null )  {
			disabledImage = AlfaImageUtils.CreateDisabledImage(image);
		}
	}

	/// <summary>
	/// Width comes from the style and dimension, and height comes from the toolbar dimension.
	/// Vertical orientation swaps the two. For example, with no toolbar, a horizontal separator
	/// becomes 5x22 and a vertical one becomes 22x5. A normal button with ButtonDimension 30
	/// becomes 30x22. A ButtonDimension of 0 means use the toolbar or default value.
	/// </summary>
	internal void SetButtonSize() {
		int width = Width;
		int height = Height;
		int dim = AlfaToolBarConsts.DefNormalButtonDimension;
		int toolBarDim = AlfaToolBarConsts.DefNormalButtonDimension;
		if ( toolbar != null )  {
			dim = toolbar.NormalButtonDimension;
			toolBarDim = toolbar.NormalButtonDimension;
		}
		if ( buttonDimension != 0 )  {
			dim = buttonDimension;
		}
		if ( buttonStyle == AlfaToolBarButtonStyle.eSeparator )  {
			width = AlfaToolBarConsts.DefSeparatorButtonDimension;
			height = toolBarDim;
		} else if ( buttonStyle == AlfaToolBarButtonStyle.eNormalButton )  {
			width = dim;
			height = toolBarDim;
		} else {
			width = dim;
			height = toolBarDim;
		}
		if ( !bHorizontal )  {
			int sw = width;
			width = height;
			height = sw;
		}
		// ButtonSizeChanged is raised only when the size actually changes, so listeners are not
		// triggered by no-op calls.
		if ( Width != width || Height != height )  {
			Width = width;
			Height = height;
			EmitSizeChanged();
		}
	}

	/// <summary>
	/// MousePosition is in screen coordinates, so it is converted to client coordinates before the
	/// bounds test. MouseUp uses this to click only when the button is released over the button.
	/// </summary>
	private bool MouseOverButton() {
		Point pt = PointToClient(MousePosition);
		Rectangle rect = new Rectangle(0, 0, Width, Height);
		return rect.Contains(pt);
	}

	/// <summary>
	/// If the control is already a child, nothing happens. Otherwise every existing child is
	/// removed first, and MOnControlRemoved unhooks each one, so the button holds one content
	/// control at a time.
	/// </summary>
	public void SetContent(Control aCnt) {
		if ( !Controls.Contains(aCnt) )  {
			Controls.Clear();
			aCnt.Dock = DockStyle.Fill;
			Controls.Add(aCnt);
		}
	}

	public void EmitButtonClicked() {
		if ( buttonClicked != null )  {
			EventArgs e = new EventArgs();
			buttonClicked(this, e);
		}
	}

	public void EmitButtonDowned() {
		if ( buttonDowned != null )  {
			EventArgs e = new EventArgs();
			buttonDowned(this, e);
		}
	}

	private void EmitSizeChanged() {
		if ( buttonSizeChanged != null )  {
			EventArgs e = new EventArgs();
			buttonSizeChanged(this, e);
		}
	}

	private void AppearanceChanged()  {
		Invalidate();
	}

	protected void MOnMouseEnter(object sender, EventArgs e)  {
		mouseIn = true;
		AppearanceChanged();
		// The tooltip is attached to whichever control raised the event, so it appears over
		// content children too.
		toolTip.SetToolTip((Control) sender, toolTipText);
	}

	protected void MOnMouseLeave(object sender, EventArgs e)  {
		mouseIn = false;
		toolTip.SetToolTip((Control) sender, "");
		AppearanceChanged();
	}

	protected void MOnMouseDown(object sender, MouseEventArgs e)  {
		// Capture keeps MouseUp coming to this control even if the pointer is released outside it.
		Capture = true;
		pressed = true;
		AppearanceChanged();
		EmitButtonDowned();
		// If a ButtonDowned handler took the capture away, the press is cancelled here, so the
		// later MouseUp will not raise a click.
		if ( !Capture )  {
			pressed = false;
			Invalidate();
		}
	}

	protected void MOnMouseUp(object sender, MouseEventArgs e)  {
		Capture = false;
		if ( pressed )  {
			pressed = false;
			AppearanceChanged();
			if ( MouseOverButton() )  {
				EmitButtonClicked();
			}
		}
	}

	/// <summary>
	/// Each added child, and recursively each of its descendants, gets the button's mouse and
	/// control-tracking handlers. Grandchildren added later are hooked in turn.
	/// </summary>
	protected void MOnControlAdded(object sender, ControlEventArgs e)  {
		Control cnt = e.Control;
		cnt.MouseEnter += MOnMouseEnter;
		cnt.MouseLeave += MOnMouseLeave;
		cnt.MouseDown += MOnMouseDown;
		cnt.MouseUp += MOnMouseUp;
		cnt.ControlAdded += MOnControlAdded;
		cnt.ControlRemoved += MOnControlRemoved;
		for ( int i = 0; i < cnt.Controls.Count; i++ )  {
			ControlEventArgs arg = new ControlEventArgs(cnt.Controls[i]);
			MOnControlAdded(cnt, arg);
		}
	}

	/// <summary>
	/// Mirrors MOnControlAdded so that removed subtrees no longer drive this button's state.
	/// </summary>
	protected void MOnControlRemoved(object sender, ControlEventArgs e)  {
		Control cnt = e.Control;
		cnt.MouseEnter -= MOnMouseEnter;
		cnt.MouseLeave -= MOnMouseLeave;
		cnt.MouseDown -= MOnMouseDown;
		cnt.MouseUp -= MOnMouseUp;
		cnt.ControlAdded -= MOnControlAdded;
		cnt.ControlRemoved -= MOnControlRemoved;
		for ( int i = 0; i < cnt.Controls.Count; i++ )  {
			ControlEventArgs arg = new ControlEventArgs(cnt.Controls[i]);
			MOnControlRemoved(cnt, arg);
		}
	}

	protected override void OnPaint(PaintEventArgs e)  {
		base.OnPaint(e);
		// Any style other than separator or normal paints nothing beyond the base panel.
		if ( buttonStyle == AlfaToolBarButtonStyle.eSeparator )  {
			DrawSeparatorButton(e.Graphics);
		} else if ( buttonStyle == AlfaToolBarButtonStyle.eNormalButton )  {
			DrawNormalButton(e.Graphics);
		}
	}

	protected void	DrawSeparatorButton(Graphics g) {
		RefreshBackground(g);
		Pen pen = new Pen(SeparatorColour, 1);
		if ( bHorizontal )  {
			// For a 5x22 horizontal separator, this draws a line at x=2 from y=1 to y=20.
			g.DrawLine(pen, 2, 1, 2, Height - 2);
		} else {
			g.DrawLine(pen, 1, 2, Width - 1, 2);
		}
		pen.Dispose();
	}

	protected void	DrawNormalButton(Graphics g) {
		// The toolbar background is painted first, so partly transparent fills and borders blend
		// over it.
		RefreshBackground(g);
		DrawBackground(g);
		if ( image != null )  {
			if ( !Enabled )  {
				g.DrawImage(disabledImage, new Rectangle(4, 4, disabledImage.Width, disabledImage.Height));
			} else if ( mouseIn && !bChecked && !pressed ) {
				g.DrawImage(disabledImage, new Rectangle(4, 4, disabledImage.Width, disabledImage.Height));
				g.DrawImage(image, new Rectangle(2, 2, image.Width, image.Height));
			} else {
				g.DrawImage(image, new Rectangle(4, 4, image.Width, image.Height));
			}
		}
	}

	protected void	RefreshBackground(Graphics g) {
		if ( toolbar != null )  {
			// Bounds are in the parent's coordinates, which is what is handed to the toolbar's
			// PaintRect together with this button's Graphics.
			toolbar.PaintRect(Bounds, g);
		}
	}

	protected void	DrawBackground(Graphics g) {
		SolidBrush solid = new SolidBrush(FillColour);
		g.FillRectangle(solid, ClientRectangle);
		solid.Dispose();
		Pen pen = new Pen(BorderColour, 1);
		g.DrawLine(pen, 0, 0, Width-1, 0);
		g.DrawLine(pen, 0, Height-1, Width-1, Height-1);
		g.DrawLine(pen, 0, 0, 0, Height-1);
		g.DrawLine(pen, Width-1, 0, Width-1, Height-1);
		pen.Dispose();
	}

	public Color SeparatorColour {
		get {return Color.FromArgb(220, 150, 150, 150);}
	}

	public Color BorderColour {
		get {
			// An alpha of 0 makes the border invisible when the button is disabled or idle.
			// Pressed, checked and hover states all use the same 200-alpha border.
			if ( !Enabled )  {
				return Color.FromArgb(0, 255, 0, 0);
			}
			if ( pressed )  {
				return Color.FromArgb(200, 100, 100, 150);
			}
			if ( bChecked )  {
				return Color.FromArgb(200, 100, 100, 150);
			}
			if ( mouseIn )  {
				return Color.FromArgb(200, 100, 100, 150);
			}
			return Color.FromArgb(0, 100, 100, 150);
		}
	}

	public Color FillColour {
		get {
			if ( !Enabled )  {
				return Color.FromArgb(0, 220, 223, 233);
			}
			// Pressed and checked share the darker fill. Hover gets a lighter one. Otherwise the
			// fill is fully transparent.
			if ( pressed || bChecked )  {
				return Color.FromArgb(180, 133, 145, 180);
			}
			if ( mouseIn )  {
				return Color.FromArgb(180, 182, 189, 210);
			}
			return Color.FromArgb(0, 220, 223, 233);
		}
	}
}

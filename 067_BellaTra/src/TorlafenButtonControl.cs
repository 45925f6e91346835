/*
 * Draws a flat, scheme-coloured button entirely in its own Paint handler. GenerateImages builds a
 * normal and an active background strip, plus a glyph for the current type, from
 * AlfaGuiScheme.CurrentScheme. OnPaint then layers the background, text, frames and glyph. Mouse
 * and key handlers toggle bActive and raise OnButtonClick with -1 for the main area. When a
 * DropDownList is set, a press in the rightmost ddWidth pixels opens an AlfaDropDownForm, and
 * closing it raises OnButtonClick with the chosen index. Setting Type or DropDownList regenerates
 * the images, and a resize drops the background strip so the next paint rebuilds it.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Drawing;
using QuanoLix;

namespace BellaTra
{
	/// <summary>
	/// A themed button with an optional drop-down list and glyph.
	/// </summary>
	public class AlfaButtonControl : Button
	{
		/// <summary>
		/// A non-null list makes a press in the right ddWidth strip open the popup, and removes
		/// that strip from the click area in OnMouseUp.
		/// </summary>
		protected ArrayList dropDownList;
		/// <summary>
		/// Shared by every DrawText call, which resets its alignment from stringAlignment each
		/// time; Dispose nulls it after disposing.
		/// </summary>
		protected StringFormat format = new StringFormat();
		protected Image picture;
		/// <summary>
		/// When true, the button width follows the text through CalculateButtonSize.
		/// </summary>
		protected bool bAutoSize;
		protected Image bgImage;
		protected Image activeBgImage;
		protected Image typeImage;
		/// <summary>
		/// Set by mouse enter and leave; only changes the border colour.
		/// </summary>
		protected bool bMouseOver;
		/// <summary>
		/// Chooses the active strip and the hover text colour; it stays true after release only for
		/// push buttons.
		/// </summary>
		protected bool bActive;
		protected object userData;
		protected bool bPushButton;
		protected SolidBrush textBrush = new SolidBrush(Color.White);
		/// <summary>
		/// Pixel width of the arrow area at the right edge; DrawText also reserves it for every
		/// type other than Simple.
		/// </summary>
		protected int ddWidth = 14;
		protected StringAlignment stringAlignment = StringAlignment.Center;
		/// <summary>
		/// Handed to the popup; Left also shifts the popup origin right by the button width.
		/// </summary>
		protected DockStyle popupAlignment = DockStyle.Right;
		protected bool bPictureFrame = true;
		protected AlfaButtonControlType type;
		/// <summary>
		/// Receives -1 for main-area clicks and Enter or Space, or the index picked in the popup.
		/// </summary>
		public AlfaButtonEventHandler OnButtonClick;

		public AlfaButtonControl()
		{
			InitializeComponent();
			this.DoubleBuffered = true;
			// Repaint on resize still happens because OnResize calls Invalidate.
			this.ResizeRedraw = false;
			this.Height = 22;
			this.BackColor = AlfaGuiScheme.CurrentScheme.BtnBackColor;

			format.Alignment = stringAlignment;
			format.LineAlignment = StringAlignment.Near;

			// Marking Enter and Space as input keys lets them reach OnKeyDown.
			PreviewKeyDown += new PreviewKeyDownEventHandler(OnPreviewKeydown);
		}

		/// <summary>
		/// The Picture image is not disposed here.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (textBrush != null)
				{
					textBrush.Dispose();
				}
				if (bgImage != null)
				{
					bgImage.Dispose();
				}
				if (activeBgImage != null)
				{
					activeBgImage.Dispose();
				}
				if (typeImage != null)
				{
					typeImage.Dispose();
				}
				if (format != null)
				{
					format.Dispose();
					format = null;
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Old images are disposed before new ones are made, so repeated calls from Type,
		/// DropDownList and OnPaint do not pile up images. An exception is logged and swallowed,
		/// which can leave the fields null; OnPaint then skips the background. Types with no case
		/// below, such as Simple, leave typeImage null.
		/// </summary>
		protected void GenerateImages()
		{
			try
			{
				if (bgImage != null)
				{
					bgImage.Dispose();
					bgImage = null;
				}
				if (activeBgImage != null)
				{
					activeBgImage.Dispose();
					activeBgImage = null;
				}
				if (typeImage != null)
				{
					typeImage.Dispose();
					typeImage = null;
				}
				AlfaImageGenerator Gen = new AlfaImageGenerator();

				// At the default height of 22 the strip is 20 pixels tall, and OnPaint shifts it
				// down one pixel to sit between the top and bottom frame lines.
				bgImage = Gen.CreateStrip(
					Height - 2,
					AlfaGuiScheme.CurrentScheme.BtnBackColor1,
					AlfaGuiScheme.CurrentScheme.BtnBackColor2,
					AlfaGuiScheme.CurrentScheme.BtnBackColor3);

				activeBgImage = Gen.CreateStrip(
					Height - 2,
					AlfaGuiScheme.CurrentScheme.BtnBackSelColor1,
					AlfaGuiScheme.CurrentScheme.BtnBackSelColor2,
					AlfaGuiScheme.CurrentScheme.BtnBackSelColor3);

				switch (type)
				{
					case AlfaButtonControlType.DrowDown:
						typeImage = Gen.CreateArrow(7, 4, AlfaGuiScheme.CurrentScheme.BtnForeColor, "Down");
						break;
					case AlfaButtonControlType.Expand:
						typeImage = Gen.CreateArrow(4, 7, AlfaGuiScheme.CurrentScheme.BtnForeColor, "Right");
						break;
					case AlfaButtonControlType.Collapse:
						typeImage = Gen.CreateArrow(4, 7, AlfaGuiScheme.CurrentScheme.BtnForeColor, "Left");
						break;
					case AlfaButtonControlType.Refresh:
						typeImage = Gen.CreateRefreshImage(AlfaGuiScheme.CurrentScheme.BtnForeColor);
						break;
					case AlfaButtonControlType.Close:
						typeImage = Gen.CreateCross(9, 8, AlfaGuiScheme.CurrentScheme.BtnForeColor);
						break;
					case AlfaButtonControlType.Find:
						typeImage = Gen.CreateFind(12, 11, AlfaGuiScheme.CurrentScheme.BtnForeColor);
						break;
					case AlfaButtonControlType.FindNext:
						typeImage = Gen.CreateFindNext(10, 7, AlfaGuiScheme.CurrentScheme.BtnForeColor);
						break;
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
			}
		}

		/// <summary>
		/// Hides the base Text so that, with AutoSize on, every assignment resizes the button,
		/// including an empty one.
		/// </summary>
		public new string Text
		{
			get
			{
				return base.Text;
			}
			set
			{
				base.Text = value;
				if (bAutoSize)
				{
					CalculateButtonSize();
				}
			}
		}

		public bool DrawPictureFrame
		{
			get
			{
				return bPictureFrame;
			}
			set
			{
				bPictureFrame = value;
			}
		}

		public DockStyle PopupAlignment
		{
			get
			{
				return popupAlignment;
			}
			set
			{
				popupAlignment = value;
			}
		}

		public bool AutoSize
		{
			get
			{
				return bAutoSize;
			}
			set
			{
				bAutoSize = value;
				// Turning AutoSize on with empty text leaves the width unchanged.
				if (bAutoSize && Text != "")
				{
					CalculateButtonSize();
				}
			}
		}

		public int DropDownAreaWidth
		{
			get
			{
				return ddWidth;
			}
		}

		public bool PushButton
		{
			get
			{
				return bPushButton;
			}
			set
			{
				bPushButton = value;
			}
		}

		public Image Picture
		{
			get
			{
				return picture;
			}
			set
			{
				picture = value;
			}
		}
		public object UserData
		{
			get
			{
				return userData;
			}
			set
			{
				userData = value;
			}
		}
		public bool Active
		{
			get
			{
				return bActive;
			}
			set
			{
				bActive = value;
			}
		}

		public StringAlignment StringAlignment
		{
			get
			{
				return stringAlignment;
			}
			set
			{
				stringAlignment = value;
			}
		}

		/// <summary>
		/// A non-null list forces the DrowDown type and rebuilds the glyph; a null list leaves the
		/// type as it is.
		/// </summary>
		public ArrayList DropDownList
		{
			get
			{
				return dropDownList;
			}
			set
			{
				dropDownList = value;
				if (DropDownList != null)
				{
					type = AlfaButtonControlType.DrowDown;
					GenerateImages();
				}
			}
		}

		public AlfaButtonControlType Type
		{
			get
			{
				return type;
			}
			set
			{
				type = value;
				GenerateImages();
			}
		}
		/// <summary>
		/// Measures the text through a temporary auto-sized Label, padded by one space on each
		/// side; only the width changes.
		/// </summary>
		protected void CalculateButtonSize()
		{
			Label ALabel = new Label();
			ALabel.Text = " " + Text + " ";
			ALabel.Font = Font;
			ALabel.AutoSize = true;
			Size S = new Size(0, 0);
			Width = ALabel.GetPreferredSize(S).Width;
			ALabel.Dispose();
		}

		/// <summary>
		/// Layers are drawn in order, each over the last: background, picture, text, frames, glyph,
		/// image-list icon, default and focus rectangles. Any exception is logged and skips the
		/// remaining layers, but the pen is still disposed after the catch.
		/// </summary>
		protected virtual void OnPaint(object sender, PaintEventArgs e)
		{
			Pen aPen = new Pen(AlfaGuiScheme.CurrentScheme.BtnBorderColor);

			try
			{
				// A null strip, on the first paint or after a resize, triggers regeneration at the
				// current height.
				if (bgImage == null)
				{
					GenerateImages();
				}
				TextureBrush bgBrush = null;
				if (bActive)
				{
					if (activeBgImage != null)
					{
						bgBrush = new TextureBrush(activeBgImage);
					}
				}
				else
				{
					if (bgImage != null)
					{
						bgBrush = new TextureBrush(bgImage);
					}
				}
		   
				Rectangle Area = new Rectangle();

				if (bgBrush != null)
				{
					bgBrush.TranslateTransform(0f, 1f);

					Area = new Rectangle(0, 0, Width, Height);
					e.Graphics.FillRectangle(bgBrush, Area);
					bgBrush.Dispose();
				}
				if (picture != null)
				{
					e.Graphics.DrawImage(picture, 0, 0);
				}

				Area = new Rectangle(0, 0, Width, Height);
				DrawText(e.Graphics);

				if (bMouseOver)
				{
					aPen.Color = AlfaGuiScheme.CurrentScheme.BtnBorderOverColor;
				}
				// This assignment comes after the hover colour, so the disabled colour wins over
				// hover.
				if (!Enabled)
				{
					aPen.Color = AlfaGuiScheme.CurrentScheme.BtnBorderDisColor;
				}

				int x1, y1, x2, y2;
				if ((picture != null) && (bPictureFrame))
				{
					x1 = 0;
					x2 = picture.Width - 1;
					y1 = 0;
					y2 = picture.Height - 1;
					DrawFrame(e, aPen, x1, y1, x2, y2);
				}

				x1 = 0;
				x2 = Width - 1;
				// With Width 100 and ddWidth 14, the main frame ends at x2 = 85, and the arrow
				// section spans 85 to 99.
				if (type == AlfaButtonControlType.DrowDown)
				{
					x2 -= ddWidth;
				}
				y1 = 0;
				y2 = Area.Height - 1;

				if ((picture != null) && (bPictureFrame))
				{
					// The picture frame covers 0 to Width-1 of the picture, so the main frame
					// starts two pixels after it.
					x1 += picture.Width + 2;
				}

				DrawFrame(e, aPen, x1, y1, x2, y2);

				// If GenerateImages failed, typeImage is null here and the resulting exception
				// lands in the catch below.
				switch (type)
				{
					case AlfaButtonControlType.Refresh:
						x1 = (Width - typeImage.Width) / 2;
						y1 = (Height - typeImage.Height) / 2 + 1;
						e.Graphics.DrawImage(typeImage, x1, y1);
						break;
					case AlfaButtonControlType.Find:
						x1 = (Width - typeImage.Width) / 2;
						y1 = (Height - typeImage.Height) / 2 + 1;
						e.Graphics.DrawImage(typeImage, x1, y1);
						break;
					case AlfaButtonControlType.FindNext:
						x1 = (Width - typeImage.Width) / 2 + 1;
						y1 = (Height - typeImage.Height) / 2 + 1;
						e.Graphics.DrawImage(typeImage, x1, y1);
						break;
					case AlfaButtonControlType.DrowDown:
						// The arrow frame reuses the main frame's right edge as its divider, and
						// the arrow sits 4 pixels right of it, one pixel above the middle.
						x1 = x2;
						x2 = Width - 1;
						DrawFrame(e, aPen, x1, y1, x2, y2);
						y1 = Height / 2;
						e.Graphics.DrawImage(typeImage, x1 + 4, y1 - 1);
						break;
					case AlfaButtonControlType.Expand:
						// With no text the glyph is roughly centred; otherwise it goes in the
						// right area, e.g. Width 100 and ddWidth 14 give x = 100 - 7 - 3 = 90.
						if (Text == "")
						{
							x2 = Width / 2 - 3;
						}
						else
						{
							x2 = Width - ddWidth / 2 - 3;
						}
						y1 = Height / 2 - 3;
						e.Graphics.DrawImage(typeImage, x2, y1);
						break;
					case AlfaButtonControlType.Collapse:
						y1 = Height / 2 - 3;
						if (Text == "")
						{
							x2 = Width / 2 - 3;
						}
						else
						{
							x2 = Width - ddWidth / 2 - 3;
						}
						e.Graphics.DrawImage(typeImage, x2, y1);
						break;
					case AlfaButtonControlType.Close:
						y1 = (Height - typeImage.Height) / 2;
						x2 = (Width - typeImage.Width) / 2 + 1;
						e.Graphics.DrawImage(typeImage, x2, y1);
						break;
				}
				if (ImageList != null)
				{
					if (!string.IsNullOrEmpty(ImageKey))
					{
						Image img = ImageList.Images[ImageKey];
						if (img != null)
						{
							// The icon is a square with side min(Height-4, img.Height), centred
							// within a 2-pixel margin. With Height 22 and a 16-pixel image, top =
							// 2 + (18-16)/2 = 3, drawn at x = 5.
							int iSizeY = Math.Min(Height - 4, img.Height);
							int iSizeX = iSizeY;
							int iTop = 2 + (Height - 4 - iSizeY) / 2;

							Rectangle destRect = new Rectangle(5, iTop, iSizeX, iSizeY);
							if (Enabled)
							{
								e.Graphics.DrawImage(img, destRect, 0, 0, img.Width, img.Height, GraphicsUnit.Pixel);
							}
							else
							{
								// GrayScaleAttr builds a new object on every read, so it is
								// disposed here.
								using (ImageAttributes grayAttr = GrayScaleAttr)
								{
									e.Graphics.DrawImage(img, destRect, 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, grayAttr);
								}
							}
						}
					}
				}

				if (IsDefault)
				{
					aPen.Color = AlfaGuiScheme.CurrentScheme.BtnBorderColor;
					// A default button gets an inner rectangle inset by one pixel.
					e.Graphics.DrawRectangle(aPen, ClientRectangle.X+1, ClientRectangle.Y+1, ClientRectangle.Width-3, ClientRectangle.Height-3);
				}

				if (this.Focused)
				{
					aPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
					aPen.Color = AlfaGuiScheme.CurrentScheme.BtnBorderColor;
					// The dotted focus rectangle is inset by four pixels.
					e.Graphics.DrawRectangle(aPen, ClientRectangle.X+4, ClientRectangle.Y+4, ClientRectangle.Width-9, ClientRectangle.Height-9);
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Error, ex.Message, ex);
			}
			aPen.Dispose();
		}

		/// <summary>
		/// Draws four sides that stop one pixel short of each corner, leaving the corner pixels
		/// untouched.
		/// </summary>
		protected void DrawFrame(PaintEventArgs e, Pen aPen, int x1, int y1, int x2, int y2)
		{
			e.Graphics.DrawLine(aPen, x1, y1 + 1, x1, y2 - 1);
			e.Graphics.DrawLine(aPen, x1 + 1, y1, x2 - 1, y1);
			e.Graphics.DrawLine(aPen, x2, y1 + 1, x2, y2 - 1);
			e.Graphics.DrawLine(aPen, x1 + 1, y2, x2 - 1, y2);
		}

		/// <summary>
		/// The text area excludes the picture width plus 2, and ddWidth for non-Simple types. It is
		/// centred vertically on the measured text height; with Height 22 and a text height of 14,
		/// Y = 4. The disabled colour overrides the active or normal one.
		/// </summary>
		protected void DrawText(Graphics gr)
		{
			Rectangle Area = new Rectangle(0, 0, Width, Height);
			if (picture != null)
			{
				Area.X += picture.Width + 2;
				// The width shrinks by the same offset the area was moved right.
				Area.Width -= Area.X;
			}
			if (type != AlfaButtonControlType.Simple)
			{
				Area.Width -= ddWidth;
			}
			if (bActive)
			{
				textBrush.Color = AlfaGuiScheme.CurrentScheme.BtnForeOverColor;
			}
			else
			{
				textBrush.Color = AlfaGuiScheme.CurrentScheme.BtnForeColor;
			}
			if (!Enabled)
			{
				textBrush.Color = AlfaGuiScheme.CurrentScheme.BtnForeDisColor;
			}
			SizeF strSize = gr.MeasureString(Text, Font);
			Area.Y = (int) ((Area.Height - strSize.Height) / 2);
			Area.Height = (int) strSize.Height;
			format.Alignment = stringAlignment;
			gr.DrawString(Text, Font, textBrush, Area, format);
		}

		protected void OnMouseEnter(object sender, EventArgs e)
		{
			bMouseOver = true;
			Invalidate();
		}

		protected void OnMouseLeave(object sender, EventArgs e)
		{
			bMouseOver = false;
			Invalidate();
		}

		/// <summary>
		/// Emulates the OnButtonClick
		/// </summary>
		public void EmulateButtonClick()
		{
			// Point (1,1) lies inside the main click area, so OnButtonClick fires with -1. bActive
			// ends cleared unless PushButton is set.
			MouseEventArgs args = new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0);
			OnMouseUp(this, args);
		}


		protected void OnMouseDown(object sender, MouseEventArgs e)
		{
			// The popup opens on press, not on release, and only when a list is set.
			if (dropDownList != null)
			{
				Rectangle Area = new Rectangle(0, 0, Width, Height);
				Area.X = Width - ddWidth;
				Area.Width = ddWidth;
				if (Area.Contains(e.Location))
				{
					bActive = true;
					Invalidate();
					ShowBreadcrumbWindow();
					return;
				}
			}
			bActive = true;
			Invalidate();
		}

		/// <summary>
		/// Push buttons stay active after release. A click is raised only if the release point lies
		/// in the main area, outside the arrow strip, so releasing elsewhere cancels.
		/// </summary>
		protected void OnMouseUp(object sender, MouseEventArgs e)
		{
			bActive = true;
			if (!bPushButton)
			{
				bActive = false;
			}
			Invalidate();

			Rectangle Area = new Rectangle(0, 0, Width, Height);

			if (dropDownList != null)
			{
				Area.Width -= ddWidth;
			}
			if (Area.Contains(e.Location))
			{
				if (OnButtonClick != null)
				{
					OnButtonClick(this, -1);
				}
			}
		}

		/// <summary>
		/// Allows the handling of the Enter and Space key strokes
		/// </summary>
		private void OnPreviewKeydown(object sender, PreviewKeyDownEventArgs e)
		{
			if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Space)
			{
			    e.IsInputKey = true;
			}
		}

		/// <summary>
		/// Processes the Enter and Space keys
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Enter or Space go to OnButtonClick when it has a handler; otherwise they fall back
			// to PerformClick.
			base.OnKeyDown(e);

			// --- For button controls ---
			switch (e.KeyCode)
			{
				case Keys.Enter:
				case Keys.Space:
				{
					bActive = true;
					if (!bPushButton)
					{
						bActive = false;
					}
					Invalidate();
					if (OnButtonClick != null)
					{
						OnButtonClick(this, -1);
					}
					else
					{
						PerformClick();
					}
					break;
				}
			}
		}

		/// <summary>
		/// An empty list returns without opening anything. The popup is placed 3 pixels below the
		/// button in screen coordinates computed through Parent, so the button needs a parent.
		/// </summary>
		protected void ShowBreadcrumbWindow()
		{
			if (dropDownList.Count == 0)
			{
				return;
			}
			AlfaDropDownForm aForm = new AlfaDropDownForm();
			aForm.Closed += new EventHandler(BreadcrumbWindowClosed);
			aForm.Alignment = popupAlignment;
			aForm.Items = dropDownList;

			Point Pos = Parent.PointToScreen(this.Location);
			Pos.Y += this.Height + 3;
			if (popupAlignment == DockStyle.Left)
			{
				Pos.X += this.Width;
			}
			aForm.Location = Pos;
			
			aForm.Show();

		}

		protected void BreadcrumbWindowClosed(object sender, EventArgs args)
		{
			// Clears the active state set in OnMouseDown; a SelectedIndex of -1 means nothing was
			// chosen, and no event is raised.
			bActive = false;
			Invalidate();

			int iIndex = ((AlfaDropDownForm) sender).SelectedIndex;

			if (iIndex == -1)
			{
				return;
			}
			if (OnButtonClick != null)
			{
				OnButtonClick(this, iIndex);
			}
		}

		#region Overrides

		protected override void OnResize(EventArgs eventargs)
		{
			base.OnResize(eventargs);
			// Drop the strips so OnPaint rebuilds them for the new height.
			if (bgImage != null)
			{
				bgImage.Dispose();
				bgImage = null;
			}
			Invalidate();
		}

		#endregion Overrides
		
		#region Gray Scale Attribute

		/// <summary>
		/// Each colour channel becomes 0.5 × (R + G + B) while alpha is kept, so pure red (1, 0, 0)
		/// turns into mid grey 0.5. A new instance is returned on each read, and the caller
		/// disposes it.
		/// </summary>
		protected ImageAttributes GrayScaleAttr
		{
			get
			{
				ImageAttributes attributes = new ImageAttributes();
				ColorMatrix matrix = new ColorMatrix(
					new float[][]{
													new float[]{0.5f, 0.5f, 0.5f, 0, 0},
													new float[]{0.5f, 0.5f, 0.5f, 0, 0},
													new float[]{0.5f, 0.5f, 0.5f, 0, 0},
													new float[]{0, 0, 0, 1, 0},
													new float[]{0, 0, 0, 0, 1}
												});
				attributes.SetColorMatrix(matrix);
				return attributes;
			}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			SuspendLayout();
			FlatStyle = FlatStyle.Flat;
			FlatAppearance.BorderSize = 0;
			Cursor = Cursors.Hand;
			Font = new System.Drawing.Font("Arial", 8.25f);
			Size = new System.Drawing.Size(238, 22);
			MouseLeave += new System.EventHandler(OnMouseLeave);
			MouseDown += new System.Windows.Forms.MouseEventHandler(OnMouseDown);
			MouseEnter += new System.EventHandler(OnMouseEnter);
			Paint += new System.Windows.Forms.PaintEventHandler(OnPaint);
			MouseUp += new System.Windows.Forms.MouseEventHandler(OnMouseUp);
			ResumeLayout(false);
		}
		#endregion
		#endregion GrayScale Attribute
	}
}

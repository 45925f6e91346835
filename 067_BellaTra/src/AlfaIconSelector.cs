/*
 * Owner-drawn drop-down list of icons of one icon type. Setting IconType refills the items from
 * the runtime model source's icon manager. Each item is painted as a 16x16 image with its text
 * beside it. InitializeComponent wires the draw handler and fixes the item height at 16 to match
 * the image.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;

namespace BellaTra
{
	public class AlfaIconSelector : System.Windows.Forms.ComboBox
	{
		protected AlfaIconType iconType;

		public AlfaIconSelector()
		{
			InitializeComponent();
		}

		public AlfaIconType IconType
		{
			get { return iconType; }
			set 
			{ 
				iconType = value;

				// Clearing first means repeated sets replace the list rather than appending to it.
				Items.Clear();

				AlfaIconArray iArray = AlfaRunTimeEnv.ModelSource.IconManager.GetAllIcons(iconType);
				for (int i=0; i<iArray.Count;i++)	Items.Add(iArray[i]);
				// Selects the first icon whenever any exist; an empty array leaves no selection.
				if (iArray.Count > 0)	SelectedIndex = 0;
			}
		}

		private void OnDrawIcon(object sender, DrawItemEventArgs e)
		{
			// Index is -1 when there is no item to draw, for example an empty box.
			if (e.Index < 0)	return;

			AlfaIcon iIcon = (AlfaIcon)Items[e.Index];
			Bitmap iBmp = new Bitmap(iIcon.Image, new Size(16,16));
			// The bottom-left pixel is taken as the background colour and made transparent, so the
			// icon's backdrop blends with the fill.
			Color c = iBmp.GetPixel(0, iBmp.Height-1);
			iBmp.MakeTransparent(c);


			bool bIsSelected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
			if (bIsSelected) 
			{
				e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds.Left, e.Bounds.Top, e.Bounds.Width, e.Bounds.Height);
			}
			else
			{
				SolidBrush iBfyBrush = new SolidBrush(BackColor);
				e.Graphics.FillRectangle(iBfyBrush, 0, e.Bounds.Top, e.Bounds.Width, e.Bounds.Height);
				iBfyBrush.Dispose();
			}
	
			// Centres the image vertically: in a 16px row it is drawn at Top, in a 20px row at Top
			// + 2.
			e.Graphics.DrawImage(iBmp, 0, e.Bounds.Top+ (e.Bounds.Height-iBmp.Height)/2);

			// The width is kept before disposal because the text rectangle starts right after the
			// image.
			int iWidthInPixels = iBmp.Width;
			iBmp.Dispose();

			if (bIsSelected) 
			{
				e.Graphics.DrawString(iIcon.ToString(),
					e.Font,
					SystemBrushes.HighlightText,
					new RectangleF(iWidthInPixels, e.Bounds.Top, e.Bounds.Right - iWidthInPixels, e.Bounds.Height));
			}
			else
			{
				e.Graphics.DrawString(iIcon.ToString(),
					e.Font,
					SystemBrushes.ControlText,
					new RectangleF(iWidthInPixels, e.Bounds.Top, e.Bounds.Right - iWidthInPixels, e.Bounds.Height));
			}
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.FormattingEnabled = true;
			this.ItemHeight = 16;

			this.DrawItem += new DrawItemEventHandler(this.OnDrawIcon);

		}
		#endregion
	}
}

/*
 * Shows one horizontal slider row for each row of the manager's data set and lets the user drag
 * each knob to change that row's value. Rescan rebuilds everything. It clears the child controls,
 * has AlfaSliderControlManager initialise, works out the row layout from the control's width and
 * font, then adds each row's controls. Per-row state lives in SliderItem objects kept in a
 * SliderItemArray. Dragging a knob snaps the value to RangeStep; depending on the manager's Mode,
 * it either shifts other unlocked rows so the total stays unchanged or undoes the move when the
 * total would exceed CompareValue. When the control loses focus, each row's current value is
 * written back to the data set.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using QuanoLix;
using BellaTra;
using PrideRen;

namespace AlfaDesign
{
	public class AlfaSliderControl : System.Windows.Forms.UserControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Image 0 is shown for an unlocked row and image 1 for a locked one; DrawSlider passes
		/// every image through AlfaImageUtils.CreateTransparentBitmap before any row is built.
		/// </summary>
		private System.Windows.Forms.ImageList imageList;

		/// <summary>
		/// Holds the layout and range settings that CalculateSliderItemSettings fills in and
		/// DrawSliderItem reads; Rescan calls its Init before either runs.
		/// </summary>
		AlfaSliderControlManager slManager = new AlfaSliderControlManager();
		/// <summary>
		/// One SliderItem per data-set row, in row order; OnExitSlider relies on index i matching
		/// row i when it writes values back.
		/// </summary>
		SliderItemArray items = new SliderItemArray();
		PrideRen.AlfaControl control;			//source control
		/// <summary>
		/// Pixels per range unit, set in DrawSlider from the bar width left for knob travel; for
		/// example, a 210-pixel bar, a 10-pixel knob and a range of 0 to 100 give 2.
		/// </summary>
		double widthProRangeEl;								//pro range units to width
		/// <summary>
		/// Vertical inset of the knob and used bar inside the bar, equal to the bar's border width
		/// so they sit within its border.
		/// </summary>
		int itemBarInOffset;
		/// <summary>
		/// Knob and used-bar heights are both the row height minus the bar border on both sides.
		/// </summary>
		int itemBarKnobHeight;
		int itemBarUsedHeight;

		public AlfaSliderControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Values reach the data set only through this handler; OnItemMouseDown focuses the
			// control so that a later loss of focus fires it.
			LostFocus += new EventHandler(OnExitSlider);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AlfaSliderControl));
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			// 
			// imageList
			// 
			this.imageList.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// TorlafenSliderControl
			// 
			this.Name = "AlfaSliderControl";
		}
		#endregion

		public void Rescan()
		{
			try
			{
				// Disposing a child removes it from Controls, so walking from the last index down
				// keeps the remaining indices valid.
				for(int i = Controls.Count - 1; i >= 0; i--)
				{
					Controls[i].Dispose();
				}
				Controls.Clear();
				items.Clear();
				// Order matters: layout reads the freshly initialised manager settings, and
				// drawing uses the widths that layout stores. Any exception is shown by its
				// message instead of being rethrown.
				slManager.Init();
				CalculateSliderItemSettings();
				DrawSlider();
			}
			catch(Exception e)
			{
				AlfaGui.ShowError(e.Message);
			}
		}

		private void DrawSlider()
		{
			AutoScroll = true;
			AutoScrollPosition = new Point( Location.X + Size.Width, Location.Y);
			CreateTransparentBitmaps();

			// Only the bar width minus one knob width is usable travel, because the knob's left
			// edge can go no further than that.
			widthProRangeEl = (slManager.ItemBarWidth - slManager.ItemBarKnobWidth) / (slManager.RangeMaxValue - slManager.RangeMinValue);

			Point endPoint = new Point(0, 0);

			if(slManager.DataSet != null)
			{
				for(int i = 0; i < slManager.DataSet.Count; i++)
				{
					// Each row starts at the point the previous row returned, so rows stack
					// downward from (0,0) at the same X.
					endPoint = DrawSliderItem(slManager.DataSet.GetString(i, slManager.NameColumn), slManager.DataSet.GetReal(i, slManager.ValueColumn), endPoint);
				}
			}
		}


		private void CalculateSliderItemSettings()
		{
			int itemHeight = Font.Height;
			int width = Size.Width;
			
			Size sz = GetBorderSize(slManager.ItemNameBorderStyle);

			// A zero ItemHeight means no preset, so the row height is derived: font height 13 and
			// border height 1 give 13 + 2 + 2 = 17.
			if(slManager.ItemHeight == 0)
			{
				slManager.ItemHeight = itemHeight;
				slManager.ItemHeight += 2 * sz.Height;
				slManager.ItemHeight += 2;
			}
			if(slManager.DataSet != null)
			{		
				// When all rows together are taller than the control, a vertical scroll bar will
				// take room, so its width is taken off the usable width.
				if(slManager.ItemHeight * slManager.DataSet.Count > Size.Height)
				{
					int scrWidth = SystemInformation.VerticalScrollBarWidth;
					width -= scrWidth;
				}
			}

			if(slManager.ItemNameWidthInPercent > 0 || slManager.ItemNameWidthInPercent < 100)
			{
				// For example, width 300 and 40 percent give a name width of 120; a result of zero
				// or less, or one as wide as the whole row, falls back to half the width.
				slManager.ItemNameWidth = width * slManager.ItemNameWidthInPercent / 100;

				if(slManager.ItemNameWidth <= 0 || slManager.ItemNameWidth >= width)
				{
					slManager.ItemNameWidth = width / 2;
				}
			}
			else
			{
				slManager.ItemNameWidth = width / 2;
			}
			// The bar takes the rest of the row for now; value and value-text widths are taken off
			// below, so image, gap, name, bar, value and value text add up to the usable width.
			slManager.ItemBarWidth = width - slManager.ItemNameWidth;

			// A row set that the manager leaves editable still becomes read-only when the source
			// control's definition says so.
			if(!slManager.ReadOnly && slManager.Control != null && slManager.Control.ControlDef != null)
			{
				slManager.ReadOnly = slManager.Control.ControlDef.ReadOnly;
			}
			// The lock image and its gap come out of the name width, so the row stays the same
			// total width.
			if(slManager.IsLockable && !slManager.ReadOnly)
			{
				sz = GetBorderSize(slManager.ImageBorderStyle);
				slManager.ImageSize  = new System.Drawing.Size(slManager.ImageWidth + 2 * sz.Width, slManager.ItemHeight);
				slManager.ItemNameWidth -= slManager.ImageSize.Width;
				slManager.ItemNameWidth -= slManager.WidthBetweenImgAndBar;
			}

			sz = GetBorderSize(slManager.ItemBarBorderStyle);
			itemBarKnobHeight = slManager.ItemHeight - 2 * sz.Width; 
			itemBarUsedHeight = slManager.ItemHeight - 2 * sz.Width; 
			itemBarInOffset = sz.Width;

			// With no preset knob width, the knob is made square.
			if(slManager.ItemBarKnobWidth == 0)
			{
				slManager.ItemBarKnobWidth = itemBarKnobHeight;
			}

			sz = GetBorderSize(slManager.ItemValueBorderStyle);	
			// The value label is sized to the text of RangeMaxValue plus its borders.
			slManager.ItemValueWidth = GetFontWidth(slManager.RangeMaxValue.ToString()) + 2 * sz.Width;
	
			slManager.ItemBarWidth -= slManager.ItemValueWidth;

			if(slManager.ItemValueTextValue != "")
			{
				if(slManager.ItemValueTextWidth == 0)
				{
					sz = GetBorderSize(slManager.ItemValueTextBorderStyle);
					slManager.ItemValueTextWidth = GetFontWidth(slManager.ItemValueTextValue.ToString()) + 2 * sz.Width;
				}
				slManager.ItemBarWidth -= slManager.ItemValueTextWidth;
			}
			else
			{
				// A zero value-text width tells DrawSliderItem to skip the value-text label.
				slManager.ItemValueTextWidth = 0;
			}
		}

		/// <summary>
		/// Pixel width that the control's font needs for str.
		/// </summary>
		int  GetFontWidth(string str)
		{
			return (int) (float)TextRenderer.MeasureText(str, Font).Width;
		}

		/// <summary>
		/// Border thickness to reserve on each side: zero for BorderStyle.None, and the system
		/// border size for any other style.
		/// </summary>
		Size GetBorderSize(BorderStyle brdStyle)
		{
			if(brdStyle == BorderStyle.None)
			{
				return new Size(0, 0);
			}
			return SystemInformation.BorderSize;
		}

		/// <summary>
		/// State of one row. Every child control stores this object in its Tag so event handlers
		/// can find their row. DefaultValue is the data-set value; CurrentValue is what dragging
		/// changes.
		/// </summary>
		public class SliderItem
		{
			public bool					IsLocked = false;
			public bool					IsChanged = false;

			public double  				DefaultValue = 0;
			public double  				CurrentValue = 0;
			
			public PictureBox			ImageBox;
			public Label				ItemNameLbl;
			public Panel				ItemBar;
			public Panel				ItemUsedBar;
			public Panel				ItemKnob;
			public Label				ItemValueLbl;
			public Label				ItemValueTextLbl;

			public string				DisplayName = "";
			public SliderItem(string name, double val)
			{
				DefaultValue = val;
				DisplayName = name;
			}
		}

		/// <summary>
		/// ArrayList with a typed indexer; the cast throws if an entry is not a SliderItem.
		/// </summary>
		public class SliderItemArray : ArrayList
		{
			public new SliderItem this[int index]
			{
				get{ return (SliderItem) base[index];		}
				set{ base[index] = value;					}
			}

			/// <summary>
			/// CurrentValue of every item, in item order.
			/// </summary>
			public AlfaRealArray GetValues()
			{
				AlfaRealArray res = new AlfaRealArray(Count);
				
				for(int i = 0; i < Count; i++)
				{
					res.Add(this[i].CurrentValue);
				}

				return res;
			}

			/// <summary>
			/// Reads vals[0] to vals[Count-1]; only the values change, not the bars or labels.
			/// </summary>
			public void SetValues(AlfaRealArray vals)
			{
				for(int i = 0; i < Count; i++)
				{
					this[i].CurrentValue = vals[i];
				}
			}

			/// <summary>
			/// Lowest CurrentValue among unlocked items, with the first one winning ties; returns
			/// null when the list is empty or every item is locked.
			/// </summary>
			public SliderItem GetMinimumValueActiveItem()
			{
				double val = double.MaxValue;
				int index = -1;

				for(int i = 0; i < Count; i++)
				{
					if(!this[i].IsLocked && this[i].CurrentValue < val)
					{
						val = this[i].CurrentValue;
						index = i;
					}
				}

				if(index == -1)
				{
					return null;
				}
				
				return this[index];
			}

			/// <summary>
			/// Mirror of GetMinimumValueActiveItem for the highest value, again returning null when
			/// no item is unlocked.
			/// </summary>
			public SliderItem GetMaximumValueActiveItem()
			{
				double val = double.MinValue;
				int index = -1;

				for(int i = 0; i < Count; i++)
				{
					if(!this[i].IsLocked && this[i].CurrentValue > val)
					{
						val = this[i].CurrentValue;
						index = i;
					}
				}

				if(index == -1)
				{
					return null;
				}
				
				return this[index];
			}


			public int GetActiveItemsCount()
			{
				int count = 0;

				for(int i = 0; i < Count; i++)
				{
					if(!this[i].IsLocked)
					{
						count++;
					}
				}
				return count;
			}
		}

		#region Methods for calculation of the slider item image

		void CreateTransparentBitmaps()
		{
			for(int i = 0; i < imageList.Images.Count; i++)
			{
				imageList.Images[i] = AlfaImageUtils.CreateTransparentBitmap(imageList.Images[i]);
			}
		}
		

		/// <summary>
		/// Converts a pixel offset to range units without adding RangeMinValue; for example, 60
		/// pixels at 2 pixels per unit give 30.
		/// </summary>
		double CalculateRangeValue(int width)
		{
			return width / widthProRangeEl;
		}

		/// <summary>
		/// Pixel offset of the knob for the default value, clamped to 0 to ItemBarWidth; a default
		/// of 30 with minimum 0 at 2 pixels per unit gives 60.
		/// </summary>
		int CalculateItemInitialWidth(SliderItem slItem)
		{
			int initialWidth = (int)(widthProRangeEl * (slItem.DefaultValue - slManager.RangeMinValue));
			if(initialWidth > slManager.ItemBarWidth)
			{
				return slManager.ItemBarWidth;
			}
			if(initialWidth < 0)
			{
				return 0;
			}
			return initialWidth;
		}

		/// <summary>
		/// Adds one row's controls from left to right starting at pnt, advancing pnt.X past each
		/// one, and returns where the next row starts.
		/// </summary>
		private Point DrawSliderItem(string name, double val, Point pnt)
		{
			int retX = pnt.X;
			
			SliderItem sliderItem = new SliderItem(name, val);
			
			items.Add(sliderItem);

			// The lock toggle exists only for lockable, editable sets; layout already reserved its
			// width in the name column.
			if(slManager.IsLockable && !slManager.ReadOnly)
			{
				sliderItem.ImageBox = new PictureBox();
				sliderItem.ImageBox.Name = sliderItem.DisplayName + "_Img";
				sliderItem.ImageBox.Location = pnt;
				sliderItem.ImageBox.Size = slManager.ImageSize;
				sliderItem.ImageBox.Tag = sliderItem;
				sliderItem.ImageBox.BorderStyle = slManager.ImageBorderStyle;
				sliderItem.ImageBox.SizeMode = PictureBoxSizeMode.CenterImage;
				pnt.X = pnt.X + slManager.ImageSize.Width;
				
				sliderItem.ImageBox.Click += new EventHandler(OnChangeSliderState);
				sliderItem.ImageBox.MouseEnter+= new EventHandler(OnItemImageMouseEnter);
				sliderItem.ImageBox.MouseLeave += new EventHandler(OnItemMouseLeave);
				// A new item is never locked, so image 0 is what gets shown here.
				if(sliderItem.IsLocked)
				{
					sliderItem.ImageBox.Image = imageList.Images[1];
				}
				else
				{
					sliderItem.ImageBox.Image = imageList.Images[0];
				}
				Controls.Add(sliderItem.ImageBox);

				pnt.X += slManager.WidthBetweenImgAndBar;
			}

			sliderItem.ItemNameLbl = new Label();
			sliderItem.ItemNameLbl.Name = sliderItem.DisplayName + "_NameLbl";
			sliderItem.ItemNameLbl.Location = pnt;
			sliderItem.ItemNameLbl.Size = new Size(slManager.ItemNameWidth, slManager.ItemHeight);
			sliderItem.ItemNameLbl.Text = sliderItem.DisplayName;
			sliderItem.ItemNameLbl.BackColor = slManager.ItemNameBackColor;
			sliderItem.ItemNameLbl.ForeColor = slManager.ItemNameForeColor;
			sliderItem.ItemNameLbl.TextAlign = ContentAlignment.MiddleLeft;
			sliderItem.ItemNameLbl.BorderStyle = slManager.ItemNameBorderStyle;
			pnt.X += slManager.ItemNameWidth;

			Controls.Add(sliderItem.ItemNameLbl);

			sliderItem.CurrentValue = sliderItem.DefaultValue;

			sliderItem.ItemKnob = new Panel();
			sliderItem.ItemKnob.Name = sliderItem.DisplayName + "_Knob";
			sliderItem.ItemKnob.Size = new Size(slManager.ItemBarKnobWidth, itemBarKnobHeight);
			sliderItem.ItemKnob.BringToFront();
			// The used bar gets the same width, so its right edge meets the knob's left edge.
			int initialWidth = CalculateItemInitialWidth(sliderItem);
			sliderItem.ItemKnob.Location = new Point(pnt.X + initialWidth, pnt.Y + itemBarInOffset);
			sliderItem.ItemKnob.Tag = sliderItem;
			sliderItem.ItemKnob.Paint+= new PaintEventHandler(OnItemKnobPaint);
			// Read-only rows keep a painted knob but get no mouse handlers, so they cannot be
			// dragged.
			if(!slManager.ReadOnly)
			{
				sliderItem.ItemKnob.MouseEnter += new EventHandler(OnItemKnobMouseEnter);
				sliderItem.ItemKnob.MouseLeave += new EventHandler(OnItemMouseLeave);
				sliderItem.ItemKnob.MouseDown+= new MouseEventHandler(OnItemMouseDown);
				sliderItem.ItemKnob.MouseUp+= new MouseEventHandler(OnItemMouseUp);
				sliderItem.ItemKnob.MouseMove+= new MouseEventHandler(OnItemResize);
			}			
			// Earlier-added children sit higher in the z-order, so adding knob, then used bar,
			// then bar keeps the knob on top and the bar underneath.
			Controls.Add(sliderItem.ItemKnob);

			sliderItem.ItemUsedBar = new Panel();
			sliderItem.ItemUsedBar.Name = sliderItem.DisplayName + "_UsedBar";
			sliderItem.ItemUsedBar.BackColor = slManager.ItemBarUsedColor;
			sliderItem.ItemUsedBar.Location = new Point(pnt.X, pnt.Y + itemBarInOffset);
			sliderItem.ItemUsedBar.Tag = sliderItem;
			sliderItem.ItemUsedBar.Size = new Size(initialWidth, itemBarUsedHeight);
			sliderItem.ItemUsedBar.AllowDrop = true;
			Controls.Add(sliderItem.ItemUsedBar);

			sliderItem.ItemBar = new Panel();
			sliderItem.ItemBar.Name = sliderItem.DisplayName + "_Bar";
			sliderItem.ItemBar.BackColor = slManager.ItemBarColor;
			sliderItem.ItemBar.Size = new Size(slManager.ItemBarWidth, slManager.ItemHeight);
			sliderItem.ItemBar.Location = pnt;
			sliderItem.ItemBar.Tag = sliderItem;
			sliderItem.ItemBar.BorderStyle = slManager.ItemBarBorderStyle;
			Controls.Add(sliderItem.ItemBar);

			pnt.X = pnt.X + sliderItem.ItemBar.Size.Width;
			
			sliderItem.ItemValueLbl = new Label();
			sliderItem.ItemValueLbl.Name = sliderItem.DisplayName + "_ValueLbl";
			sliderItem.ItemValueLbl.Location = pnt;
			sliderItem.ItemValueLbl.Size = new Size(slManager.ItemValueWidth, slManager.ItemHeight);
			sliderItem.ItemValueLbl.Text = sliderItem.CurrentValue.ToString();
			sliderItem.ItemValueLbl.BackColor = slManager.ItemValueBackColor;
			sliderItem.ItemValueLbl.ForeColor = slManager.ItemValueForeColor;
			sliderItem.ItemValueLbl.BorderStyle = slManager.ItemValueBorderStyle;
			sliderItem.ItemValueLbl.TextAlign = ContentAlignment.MiddleRight;

			Controls.Add(sliderItem.ItemValueLbl);

			pnt.X = pnt.X + sliderItem.ItemValueLbl.Size.Width;

			if(slManager.ItemValueTextWidth > 0)
			{
				sliderItem.ItemValueTextLbl = new Label();
				sliderItem.ItemValueTextLbl.Name = sliderItem.DisplayName + "_ValueTextLbl";
				sliderItem.ItemValueTextLbl.Location = pnt;
				sliderItem.ItemValueTextLbl.Size = new Size(slManager.ItemValueTextWidth, slManager.ItemHeight);
				sliderItem.ItemValueTextLbl.Text = slManager.ItemValueTextValue;
				sliderItem.ItemValueTextLbl.BackColor = slManager.ItemValueTextBackColor;
				sliderItem.ItemValueTextLbl.ForeColor = slManager.ItemValueTextForeColor;
				sliderItem.ItemValueTextLbl.BorderStyle = slManager.ItemValueTextBorderStyle;
				sliderItem.ItemValueTextLbl.TextAlign = ContentAlignment.MiddleRight;
				Controls.Add(sliderItem.ItemValueTextLbl);
			}

			// X returns to the row's start; Y moves down by one row height plus the spacing
			// between rows.
			return new Point(retX, pnt.Y + slManager.ItemHeight + slManager.HeightBetweenItems);
		}

		#endregion

		/// <summary>
		/// Paints the knob panel over its whole size as a normal raised button face.
		/// </summary>
		private void OnItemKnobPaint(object sender, PaintEventArgs e)
		{
			Size sz = ((Panel)((SliderItem)((Panel)sender).Tag).ItemKnob).Size;
			ControlPaint.DrawButton(e.Graphics, 0, 0, sz.Width, sz.Height, ButtonState.Normal);
		}

		/// <summary>
		/// Only unlocked knobs show the hand cursor, matching OnItemResize ignoring drags on locked
		/// rows.
		/// </summary>
		private void OnItemKnobMouseEnter(object sender, EventArgs e)
		{
			if(!((SliderItem)((Panel)sender).Tag).IsLocked)	//if is not locked
			{
				Cursor = Cursors.Hand;
			}
		}

		private void OnItemImageMouseEnter(object sender, EventArgs e)
		{
			Cursor = Cursors.Hand;
		}

		private void OnItemMouseLeave(object sender, EventArgs e)
		{
			Cursor = Cursors.Default;
		}

		/// <summary>
		/// X position inside the knob where the current drag began; it is zero when no drag is in
		/// progress.
		/// </summary>
		int knobDelta;
		private void OnItemMouseDown(object sender, MouseEventArgs e)
		{
			SliderItem slItem = (SliderItem) ((Panel)sender).Tag;
			// Capturing the mouse keeps MouseMove events arriving at the knob even when the
			// pointer leaves it during the drag.
			slItem.ItemKnob.Capture = true;
			// The bar's parent is this control; focusing it makes sure a later loss of focus runs
			// OnExitSlider.
			slItem.ItemBar.Parent.Focus();
			knobDelta = e.X;
		}

		private void OnItemMouseUp(object sender, MouseEventArgs e)
		{
			((SliderItem) ((Panel)sender).Tag).ItemKnob.Capture = false;
			knobDelta = 0;
		}

		private void OnExitSlider(object sender, EventArgs e)
		{
			// With no data set, or an empty one, there are no rows to write back.
			if(slManager.DataSet == null || slManager.DataSet.Count == 0)
			{
				return;
			}
			for(int i = 0; i < items.Count; i++)
			{
				slManager.DataSet.GetValue(i, slManager.ValueColumn).Set(items[i].CurrentValue);
			}
		}

		/// <summary>
		/// Toggles the row's lock and swaps its image; a locked row ignores drags and is never
		/// picked by ResizeOtherSliders.
		/// </summary>
		private void OnChangeSliderState(object sender, EventArgs e)
		{
			PictureBox imgBox = (PictureBox) sender;
			SliderItem slItem = (SliderItem) imgBox.Tag;
			if(slItem.IsLocked)
			{
				slItem.IsLocked = false;
				imgBox.Image = imageList.Images[0];
			}
			else
			{
				slItem.IsLocked = true;
				imgBox.Image = imageList.Images[1];
			}
		}


		double GetProperRangeValue(SliderItem slItm, int width)
		{
			// Pixel width minus the knob width is converted to a range value and rounded up to a
			// step multiple.
			double rangeVal = CalculateRangeValue(width - slManager.ItemBarKnobWidth) + slManager.RangeMinValue;
			
			return GetProperRangeValue(slItm, rangeVal, true);
		}

		double GetProperRangeValue(SliderItem slItm, double currRangeVal, bool increaseOnRound)
		{	
			// Worked example with step 2: 7.3 gives 3.65, truncated to 3. With increaseOnRound
			// that becomes 4 and the result is 8; without it the result is 6. Fractions below
			// 0.001 count as whole.
			double newRangeValue = currRangeVal / slManager.RangeStep;
			
			int intValue = (int) newRangeValue;
			if( (intValue * 1000) != (int)(newRangeValue * 1000))	//for example 1.9  ----> 2
			{
				if(increaseOnRound && newRangeValue > 0)
				{
					intValue++;
				}
			}

			// Absolute value plus the sign of currRangeVal keeps negative inputs negative;
			// negatives are truncated toward zero and never rounded up.
			double res = Math.Abs(intValue * slManager.RangeStep);

			if(currRangeVal < 0)
			{
				res = res * -1;
			}
			
			return res;
		}

		int CalculateWidth(double rangeValue)
		{
			// Inverse of CalculateRangeValue, offset by the minimum: with minimum 10 and 2 pixels
			// per unit, value 40 gives 60 pixels.
			return (int)(widthProRangeEl * (rangeValue - slManager.RangeMinValue));
		}
		
		void SetProperWidthAndValue(SliderItem slItm, double newRange)
		{
			int width = CalculateWidth(newRange);

			slItm.ItemUsedBar.Size = new Size(width + slManager.ItemBarKnobWidth, slItm.ItemBar.Height);
			slItm.ItemKnob.Location = new Point(slItm.ItemBar.Location.X + width, slItm.ItemKnob.Location.Y);

			slItm.ItemValueLbl.Text = newRange.ToString();
			slItm.CurrentValue = newRange + slManager.RangeMinValue;
		}

		void SetProperWidthAndValue(SliderItem slItm, int newWidth)
		{
			double rangeVal = GetProperRangeValue(slItm, newWidth);

			slItm.ItemUsedBar.Size = new Size(newWidth, slItm.ItemBar.Height);
			slItm.ItemKnob.Location = new Point(slItm.ItemBar.Location.X + newWidth, slItm.ItemKnob.Location.Y);
			slItm.ItemValueLbl.Text = rangeVal.ToString();
			slItm.CurrentValue = rangeVal + slManager.RangeMinValue;
		}

 		/// <summary>
 		/// MouseMove handler for a knob; it acts only while this knob holds capture from
 		/// OnItemMouseDown.
 		/// </summary>
 		void OnItemResize(object sender, MouseEventArgs e)
		{
			SliderItem slItm = (SliderItem) ((Panel)sender).Tag;
			if(slItm.IsLocked || !slItm.ItemKnob.Capture)
			{
				return;
			}
			
			// e.X is relative to the knob, so subtracting the grab offset gives how far the knob
			// should move.
			int newX = e.X - knobDelta;
			
			// Moves shorter than one range step are dropped; the knob stays put, so the offset
			// keeps growing until it is worth a step.
			if(Math.Abs(CalculateRangeValue(newX)) < slManager.RangeStep)
			{
				return;
			}

			int minX = slItm.ItemBar.Location.X;
			// maxX is the farthest the knob's left edge may go, one knob width short of the bar's
			// end.
			int maxX = minX + slManager.ItemBarWidth - slManager.ItemBarKnobWidth;
			Point newPnt = new Point(newX + slItm.ItemKnob.Location.X, e.Y);

			double oldRange = slItm.CurrentValue;
			double newRange = 0;
			int newWidth = 0;
			// Positions at or past either end of the bar set the exact range minimum or maximum
			// without step rounding.
			if( newPnt.X <= minX )
			{
				slItm.CurrentValue = slManager.RangeMinValue;
			}
			else if( newPnt.X >= maxX)
			{
				slItm.CurrentValue = slManager.RangeMaxValue;
			}
			else
			{
				newWidth = newPnt.X - slItm.ItemBar.Location.X;
				newRange = CalculateRangeValue(newWidth) + slManager.RangeMinValue;
				//Range value must be multiplier of the range step
				if(newRange > oldRange)
				{
					// Growing values are truncated to a step multiple and shrinking ones rounded
					// up, as done by GetProperRangeValue.
					newRange = GetProperRangeValue(slItm, newRange, false);
				}
				else
				{
					newRange = GetProperRangeValue(slItm, newRange, true);
				}
				slItm.CurrentValue = newRange;
			}
						
			//Other sliders must be resized too !
			if(slManager.Mode == AlfaSliderSetType.SumEqual)
			{
				// Whatever the other rows could not absorb comes back as remain and is taken off
				// this row, so the total stays unchanged.
				double diffRange = slItm.CurrentValue - oldRange;
				slItm.CurrentValue -= ResizeOtherSliders(slItm, diffRange);
			}
			else if(slManager.Mode == AlfaSliderSetType.SumLessEqual)
			{
				// Here the move is simply undone when the sum of all rows, locked ones included,
				// would exceed CompareValue.
				if(!IsSummLessEqual())
				{
					slItm.CurrentValue = oldRange;
				}
			}

			// Redraws only the dragged row; rows changed by ResizeOtherSliders were already
			// redrawn there.
			ResizeSliderItem(slItm);
		}

		//diffRange > 0 --> increase for diffRange
		//diffRange < 0 --> decrease for diffRange
		double ResizeOtherSliders(SliderItem currItem, double diffRange)
		{
			// Takes diffRange away from the other unlocked rows, one row at a time, and returns
			// the part none of them could take. For example, with rows 46 (just raised by 6), 30
			// and 30 and step 1, the other rows each give 3 and end at 27, and 0 is returned.
			double remain = diffRange;
			SliderItem slItem = null;
			while(Math.Abs(remain) > 0)
			{
				if(diffRange > 0)
				{
					// The dragged row is locked only while picking, so it cannot pick itself; it
					// is unlocked again before the share is worked out.
					currItem.IsLocked = true;
					slItem = items.GetMaximumValueActiveItem();
					// The largest active row is already at the minimum, so every other active row
					// is too and nothing more can be given.
					if(slItem == null || slItem.CurrentValue == slManager.RangeMinValue)
					{
						currItem.IsLocked = false;
						break;
					}
					currItem.IsLocked = false;

				}
				else
				{
					currItem.IsLocked = true;
					slItem = items.GetMinimumValueActiveItem();
					if(slItem == null || slItem.CurrentValue == slManager.RangeMaxValue)
					{
						currItem.IsLocked = false;
						break;
					}
					currItem.IsLocked = false;
				}

				// The dragged row is unlocked again at this point, so subtracting one leaves the
				// count of the other active rows to share the change.
				double itemDiffRange = diffRange / (items.GetActiveItemsCount() - 1);
				double neededDiffRange = GetProperRangeValue(slItem, itemDiffRange, false);	//Range value must be multiplier of the range step			
				
				// A share that rounds down to zero, such as 1 split over 3 rows, still moves one
				// step so the loop makes progress.
				if(neededDiffRange == 0)
				{
					if(diffRange < 0)		//decrease on step
					{
						neededDiffRange = -1 * slManager.RangeStep;
					}
					else
					{
						neededDiffRange = slManager.RangeStep;
					}
				}
				// The last row never takes more than what is still left.
				if(Math.Abs(neededDiffRange) > Math.Abs(remain))
				{
					neededDiffRange = remain;
				}
				double newRange = slItem.CurrentValue - neededDiffRange;
				// A bar stops at RangeMinValue or RangeMaxValue. Only the amount it actually gave is taken off
				// remain, and the rest goes to the next bar.
				if(newRange < slManager.RangeMinValue)
				{
					newRange = slManager.RangeMinValue;
					neededDiffRange = slItem.CurrentValue - slManager.RangeMinValue;
				}
				else if(newRange > slManager.RangeMaxValue)
				{
					newRange = slManager.RangeMaxValue;
					neededDiffRange = slItem.CurrentValue - slManager.RangeMaxValue;
				}
				slItem.CurrentValue = newRange;
				slItem.IsChanged = true;			//mark to refresh
				// remain shrinks by what this row actually absorbed, so the loop ends when remain
				// reaches zero or no row can give more.
				remain -= neededDiffRange;
			}

			//refresh after all calculations            
			for(int i = 0; i < items.Count; i++)
			{
				slItem = items[i];
				// Locked rows are never picked above, so only unlocked rows marked as changed are
				// redrawn here, and their flag is cleared.
				if(!slItem.IsLocked && slItem.IsChanged)
				{
					ResizeSliderItem(slItem);
					slItem.IsChanged = false;
				}
			}

			return remain;
		}


		/// <summary>
		/// Redraws a row from its CurrentValue: the used bar is sized to the value's pixel offset,
		/// the knob is placed at its right edge, and the label shows the value.
		/// </summary>
		void ResizeSliderItem(SliderItem itm)
		{
			double itmRange = itm.CurrentValue;
			
			int width = CalculateWidth(itmRange);

			itm.ItemUsedBar.Size = new Size(width, itm.ItemUsedBar.Size.Height);
			itm.ItemKnob.Location = new Point(itm.ItemUsedBar.Location.X + width, itm.ItemKnob.Location.Y);
			itm.ItemValueLbl.Text = itmRange.ToString();
		}

		/// <summary>
		/// Sums CurrentValue over all rows, locked ones included, and compares the total with
		/// CompareValue; a total equal to it still passes.
		/// </summary>
		bool IsSummLessEqual()
		{
			double summ = 0;
			
			for(int i = 0; i < items.Count; i++)
			{
				summ += items[i].CurrentValue;
			}

			if(summ > slManager.CompareValue)
			{
				return false;
			}
			return true;
		}
	}
}

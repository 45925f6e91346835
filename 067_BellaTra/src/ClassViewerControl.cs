/*
 * Shows one model class as a box in a central column, with related classes in left and right
 * columns, each joined to it by relation labels, and lets the user move between classes.
 * classStack holds the navigation history, and its last entry is the class on show. Rescan asks
 * AlfaClassNavigator for three LaneInfo lanes, then flattens their items and relations into
 * mouseObjects for hit-testing. Layout is deferred to the first paint: OnPaint calls LayoutContent
 * while bLayoutCalculated is false, and Clear and panel resizes reset that flag. Mouse and toolbar
 * handlers select items, then either push a class onto the history or raise ExternalNavigating.
 * ModelSource and CurrentClass should be set before Load, because OnLoad fills the class combo box
 * and performs the first navigation.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using AlfaCore;
using QuanoLix;

namespace BellaTra
{
/// <summary>
/// Summary description for ClassViewerControl.
/// </summary>
public class ClassViewerControl : System.Windows.Forms.UserControl, IDesignWindow
{
	/// <summary>
	/// Raised by NavigateToClass in place of internal navigation when ExternalNavigation is true.
	/// The args carry the target class name and the current table-view flag. With no handler
	/// attached, that navigation has no effect.
	/// </summary>
	public event ClassViewerEventHandler ExternalNavigating;
	protected AlfaCore.DesignObjectInfo baseObject = null;

	/// <summary>
	/// Combo box entry pairing a shown name with an alternate name. In table view Name is the DB
	/// table name and BackName the class name; otherwise it is the reverse. Hashing and equality
	/// use Name only, so IndexOf and FindStringExact on the combo match by shown name.
	/// </summary>
	class TwoNameInfo : System.IComparable
	{
		public string Name = "";
		public string BackName = "";

		public TwoNameInfo(string aName, string aBackName)
		{
			Name = aName;
			BackName = aBackName;
		}

		public override string ToString()
		{
			return Name.ToString();
		}

		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}
		public override bool Equals(object obj)
		{
			// Compares Name with obj.ToString(), so two entries with the same Name are equal
			// whatever their BackName.
			return Name.Equals(obj.ToString());
		}
		public int CompareTo(object obj)
		{
			// Null or foreign objects compare as equal (0); other entries are ordered by Name.
			if (obj == null) return 0;
			if (!(obj is ClassViewerControl.TwoNameInfo)) return 0;
			ClassViewerControl.TwoNameInfo dest = (ClassViewerControl.TwoNameInfo)obj;
			return Name.CompareTo(dest.Name);
		}
	}

	/// <summary>
	/// Navigation history of class names, with the shown class last. The CurrentClass setter resets
	/// it to a single entry, NavigateToClass pushes onto it and OnClickBack pops from it.
	/// </summary>
	QuanoLix.AlfaStrArray classStack = new QuanoLix.AlfaStrArray();
	AlfaCore.AlfaModelSource ms = null;
	/// <summary>
	/// The three lanes start empty and are replaced with new instances by Rescan whenever the
	/// current class is found.
	/// </summary>
	LaneInfo rightLane = new LaneInfo();
	LaneInfo leftLane = new LaneInfo();
	LaneInfo centralLane = new LaneInfo();
	System.Drawing.Font itemFont = null;
	System.Drawing.Font relFont = null;
	System.Drawing.StringFormat defStringFormat = null;
	/// <summary>
	/// False means the next OnPaint must measure and position everything before drawing, because
	/// measuring text needs the paint Graphics.
	/// </summary>
	bool bLayoutCalculated = false;
	/// <summary>
	/// Lower bound for the width of each relation-label column.
	/// </summary>
	int defRelTextWidth = 100;
	/// <summary>
	/// Item boxes always get this width; the height is a minimum that grows with wrapped text.
	/// </summary>
	System.Drawing.Size defItemSize = new System.Drawing.Size(170, 34);
	/// <summary>
	/// Vertical gap between stacked relation labels and between successive item bands in a lane.
	/// </summary>
	int defRelTextSpacing = 5;
	/// <summary>
	/// Only the four edges of these rectangles are read. With zero width and height, Right and
	/// Bottom equal Left and Top, so each side is 4 (or 10) and each pair sums to 8 (or 20).
	/// </summary>
	System.Drawing.Rectangle textMargin = System.Drawing.Rectangle.FromLTRB(4, 4, 4, 4);
	System.Drawing.Rectangle winMargin = System.Drawing.Rectangle.FromLTRB(10, 10, 10, 10);
	/// <summary>
	/// Horizontal gap between an item column and a relation-label column.
	/// </summary>
	int relIndent = 10;
	/// <summary>
	/// Pen width of the selection outline; GetSelectionInvalidation also inflates repaint areas by
	/// twice this value.
	/// </summary>
	int selectionWidth = 4;
	/// <summary>
	/// Corner arc diameters passed to GetPathRectangle for item boxes and relation labels.
	/// </summary>
	int itemRoundSize = 18;
	int relRoundSize = 5;
	ItemInfo selectedItem = null;
	System.Drawing.Color itemBorderColor = System.Drawing.Color.FromArgb(0x0F, 0x3E, 0x8C);
	System.Drawing.Color itemTextColor = System.Drawing.Color.FromArgb(0x0F, 0x3E, 0x8C);
	System.Drawing.Color relTextColor = System.Drawing.Color.FromArgb(0x40, 0x40, 0x40);
	System.Drawing.Color relLineColor = Color.Gray;
	System.Drawing.Color selectionColor = Color.Salmon;
	/// <summary>
	/// Current relation-column width, recomputed by SetLayoutParameters on each layout and read by
	/// SetSize and the lane offsets.
	/// </summary>
	int relTextWidth = 100;
	/// <summary>
	/// Scrollable content size from the last layout; OnPaint copies it to
	/// workPanel.AutoScrollMinSize.
	/// </summary>
	Size layoutArea = Size.Empty;
	ToolTip toolTip = null;
	/// <summary>
	/// Items and their relations in lane order (left, central, right) with each item followed by
	/// its relations. GetObject returns the first hit in this order.
	/// </summary>
	ArrayList mouseObjects = new ArrayList();
	bool bTableView = false;
	bool bSingleClickNavigation = false;
	bool bExternalNavigation = false;
	bool bShowHeaderPanel = false;
	bool bShowNavigateButtons = false;
	bool bShowTableViewButton = false;
	/// <summary>
	/// Table-view mode in effect when OnLoad filled the combo box. Combo handlers read it instead
	/// of bTableView, because toggling the view does not rebuild the list.
	/// </summary>
	bool bComboTableView = false;

	bool bShowClasses = true;
	int testCount;
	/// <summary>
	/// Optional log writer: WriteTestLog writes to it only when it is set, and Dispose flushes and
	/// closes it.
	/// </summary>
	System.IO.StreamWriter tw = null;
	/// <summary>
	/// Text the user last typed into the combo, recorded by OnClassesTextUpdate and matched when
	/// Return is pressed.
	/// </summary>
	private string lastUpdatedText = "";

	public ClassViewerControl()
	{
		// This call is required by the Windows.Forms Designer.
		InitializeComponent();
		// Takes the runtime environment's model source; otherwise the same as the constructor that
		// receives one.
		ms = AlfaCore.AlfaRunTimeEnv.ModelSource;
		BackColor = System.Drawing.Color.White;
		itemFont = new Font("Microsoft Sans Serif", 8.25f, System.Drawing.GraphicsUnit.Point);
		relFont = new Font("Microsoft Sans Serif", 8.25f, System.Drawing.GraphicsUnit.Point);
		defStringFormat	= CreateStringFormat();
		relTextWidth = defRelTextWidth;
		toolTip = new ToolTip();
		// Hooks the inner ComboBox so Return is flagged as an input key in OnClassesPreviewKeydown
		// and reaches OnClassesKeyDown.
		cmbClasses.ComboBox.PreviewKeyDown += new PreviewKeyDownEventHandler(OnClassesPreviewKeydown);
	}
	public ClassViewerControl(AlfaCore.AlfaModelSource aMS)
	{
		// This call is required by the Windows.Forms Designer.
		InitializeComponent();
		ms = aMS;
		BackColor = System.Drawing.Color.White;
		itemFont = new Font("Microsoft Sans Serif", 8.25f, System.Drawing.GraphicsUnit.Point);
		relFont = new Font("Microsoft Sans Serif", 8.25f, System.Drawing.GraphicsUnit.Point);
		defStringFormat	= CreateStringFormat();
		relTextWidth = defRelTextWidth;
		toolTip = new ToolTip();
		cmbClasses.ComboBox.PreviewKeyDown += new PreviewKeyDownEventHandler(OnClassesPreviewKeydown);
	}

	public AlfaCore.DesignObjectInfo BaseObject
	{
		get { return baseObject; }
		set { baseObject = value; }
	}

	public AlfaCore.AlfaModelSource ModelSource
	{
		set
		{ 
			ms = value;
		}
		get
		{ 
			return ms;
		}
	}

	public bool ShowNavigateButtons
	{
		set
		{ 
			bShowNavigateButtons = value;
		}
		get
		{ 
			return bShowNavigateButtons;
		}
	}

	public bool TableView
	{
		set
		{ 
			bTableView = value;
		}
		get
		{ 
			return bTableView;
		}
	}

	public bool SingleClickNavigation
	{
		set
		{ 
			bSingleClickNavigation = value;
		}
		get
		{ 
			return bSingleClickNavigation;
		}
	}

	public bool ExternalNavigation
	{
		set
		{ 
			bExternalNavigation = value;
		}
		get
		{ 
			return bExternalNavigation;
		}
	}

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		// Besides the designer components, releases the log writer, tooltip, string format and
		// both fonts created in the constructor.
		if (disposing && components != null)
		{
			components.Dispose();
		}
		if (disposing)
			{
			if (tw != null)
			{
				tw.Flush();
				tw.Close();
			}
			if(toolTip != null)
			{
				toolTip.RemoveAll();
				toolTip.Dispose();
				toolTip = null;
			}

			if (defStringFormat != null)
			{ 
				defStringFormat.Dispose();
				defStringFormat = null;
			}
			itemFont.Dispose();
			relFont.Dispose();
		}
		base.Dispose( disposing );
	}

	/// <summary>
	/// Setting discards the whole history and leaves the value as its only entry. Nothing is
	/// rescanned until a later NavigateToCurrentClass, such as the one in OnLoad.
	/// </summary>
	public string CurrentClass
	{
		set
		{
			classStack.Clear();
			classStack.Add(value);
		}
		get
		{
			return GetCurrentClass();
		}
	}

	/// <summary>
	/// Returns the top of the history, or an empty string when the history is empty.
	/// </summary>
	string GetCurrentClass()
	{
		if (classStack.Count == 0)
			return "";
		return classStack[classStack.Count-1];
	}
	/// <summary>
	/// Works on a clone so the shared GenericTypographic instance is left unchanged. Text is
	/// left-aligned and vertically centred, LineLimit draws only whole lines, and trimming cuts at
	/// characters.
	/// </summary>
	StringFormat CreateStringFormat()
	{
		StringFormat stringFormat = (StringFormat)StringFormat.GenericTypographic.Clone();
		stringFormat.Alignment = StringAlignment.Near;
		stringFormat.LineAlignment = StringAlignment.Center;
		stringFormat.FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.DisplayFormatControl;
		stringFormat.FormatFlags |= StringFormatFlags.LineLimit;
		stringFormat.Trimming = StringTrimming.Character;
		return stringFormat;
	}
	/// <summary>
	/// Empties the lanes, selection and hit list, and scrolls back to the origin. Resetting
	/// bLayoutCalculated makes the next paint lay everything out again.
	/// </summary>
	void Clear()
	{
		leftLane.Clear();
		centralLane.Clear();
		rightLane.Clear();

		bLayoutCalculated = false;
		selectedItem = null;
		mouseObjects.Clear();

		layoutArea = new Size(0, 0);
		workPanel.AutoScrollPosition = new Point(0, 0);
	
	} 
	/// <summary>
	/// Rebuilds the lanes for the top history entry, using bTableView for the navigator. When no
	/// class has that name, the lanes stay empty and the header is blanked.
	/// </summary>
	public void Rescan()
	{
		Clear();

		AlfaCore.AlfaClass cl = ms.FindClassByName(GetCurrentClass());
		if (cl != null) 
		{
			AlfaClassNavigator scan = new AlfaClassNavigator(ModelSource, bTableView);
			centralLane = scan.CreateCentralLane(cl);
			leftLane = scan.CreateLeftLane(cl);
			rightLane = scan.CreateRightLane(cl);
			FillMouseObjectsArray();
		}
		SetHeaderText(cl);
	}
	/// <summary>
	/// Header is the translated caption; in table view the class name follows in parentheses with a
	/// trailing space.
	/// </summary>
	void SetHeaderText(AlfaClass aClass)
	{
		string sHeader = "";
		if (aClass != null)
		{
			sHeader = AlfaCore.Tr.TranslateMM(aClass.Caption);
			if(bTableView)
			{
				sHeader +=  "(" + aClass.Name + ") ";
			}
		}
		headerLabel.Text = sHeader;

	}
	/// <summary>
	/// The order matters here. SetLayoutParameters sets relTextWidth, which SetSize uses to measure
	/// labels. Sizes must exist before LayoutLane stacks them. Offsets come last, because
	/// LayoutLane places every Y from zero.
	/// </summary>
	void LayoutContent(Graphics aGraphics)
	{
		// layout columns
		SetLayoutParameters();
		SetLaneSizes(leftLane, aGraphics);
		SetLaneSizes(centralLane, aGraphics);
		SetLaneSizes(rightLane, aGraphics);

		LayoutLane(leftLane, aGraphics);	
		// layoutArea starts as the panel client size, so the content height is never less than the
		// visible panel and grows to the tallest lane plus 20 px of margins.
		layoutArea.Height =  Math.Max((int)Math.Ceiling(leftLane.Height) + (winMargin.Top+winMargin.Bottom), layoutArea.Height);
		LayoutLane(centralLane, aGraphics);	
		layoutArea.Height =  Math.Max((int)Math.Ceiling(centralLane.Height) + (winMargin.Top+winMargin.Bottom), layoutArea.Height);
		LayoutLane(rightLane, aGraphics);	
		layoutArea.Height =  Math.Max((int)Math.Ceiling(rightLane.Height) + (winMargin.Top+winMargin.Bottom), layoutArea.Height);
		// left lane offset
		float yPos = 0;
		float xPos = winMargin.Left;
		// Left items sit at the left margin (x=10), with their labels to the right at 10+170+10 =
		// 190, between them and the centre.
		OffsetLane(leftLane, xPos, xPos + defItemSize.Width + relIndent);
		// central lane offset
		xPos = xPos + defItemSize.Width + relIndent + relTextWidth + relIndent;
		yPos = 0;
		OffsetLane(centralLane, xPos, yPos);
		// right lane offset
		xPos = layoutArea.Width - winMargin.Right - defItemSize.Width;
		OffsetLane(rightLane, xPos, xPos - relTextWidth - relIndent);
	}
	/// <summary>
	/// Rebuilds the hit-test list after Rescan so that it refers to the new lane objects.
	/// </summary>
	void FillMouseObjectsArray()
	{
		mouseObjects.Clear();
		FillMouseObjectsArray(leftLane);
		FillMouseObjectsArray(centralLane);
		FillMouseObjectsArray(rightLane);
	}
	void FillMouseObjectsArray(LaneInfo aLane)
	{
		for (int index = 0; index < aLane.Items.Count; index++)
		{
			ItemInfo anInfo = (ItemInfo)aLane.Items[index];
			mouseObjects.Add(anInfo);
			for (int relIndex = 0; relIndex < anInfo.Relations.Count; relIndex++)
			{
				RelInfo rel = (RelInfo)anInfo.Relations[relIndex];
				mouseObjects.Add(rel);
			}
		}
	}

	/// <summary>
	/// The width left after the margins, three item columns and four indents is split between the
	/// two label columns, and a share of 100 or less falls back to 100. A panel 900 wide gives
	/// (900-570)/2 = 165 and a total width of 900. A panel 600 wide gives 15, so the width becomes
	/// 770 and the panel scrolls horizontally.
	/// </summary>
	void SetLayoutParameters()
	{
		layoutArea = workPanel.ClientRectangle.Size;
		int areaForRels = layoutArea.Width - (winMargin.Left  
								+ defItemSize.Width*3 
								+ relIndent*4
								+ winMargin.Right);
		areaForRels = areaForRels / 2;
		if (areaForRels  > defRelTextWidth) 
		{
			relTextWidth = areaForRels;
		} 
		else 
		{
			relTextWidth = defRelTextWidth;
		}
		layoutArea.Width = relTextWidth * 2
						   + (winMargin.Left  
								+ defItemSize.Width*3 
								+ relIndent*4
								+ winMargin.Right);

	}
	/// <summary>
	/// Each item gets a band as tall as the larger of its box and its stacked labels, and both are
	/// centred within that band. For example, a 34 px box with two 15 px labels gives 35, so the
	/// labels start at the band top and the box 0.5 px lower. Lane height ends at the last band,
	/// without the trailing gap, and is 0 when the lane is empty.
	/// </summary>
	void LayoutLane(LaneInfo aLane, Graphics aGraphics)
	{
		float yPos = 0;
		float origYPos = 0;
		for (int index = 0; index < aLane.Items.Count; index++)
		{
			ItemInfo anInfo = (ItemInfo)aLane.Items[index];
			RectangleF rcLocation = anInfo.Rectangle;
			float relFullSize = GetRelFullHeight(anInfo.Relations);
			float itemFullSize = rcLocation.Height;
			float yLocation = Math.Max(relFullSize, itemFullSize);
			float yRelLocation = yPos + (yLocation - relFullSize)/2; ;
			SetRelYPos(anInfo.Relations, yRelLocation);
			float yItemLocation = yPos + (yLocation - itemFullSize)/2;
			rcLocation.Y = yItemLocation;
			anInfo.Rectangle = rcLocation;



			yPos = yPos + yLocation;
			origYPos = yPos;
			yPos += defRelTextSpacing;
		}
		aLane.Height = origYPos;
	}
	/// <summary>
	/// SetSize leaves every rectangle at X=0, so these offsets become absolute X positions; all
	/// items also move down by the top margin.
	/// </summary>
	void OffsetLane(LaneInfo aLane, float xItemPos, float xRelPos)
	{
		float yPos = winMargin.Top;
		OffsetLaneItems(aLane, xItemPos, xRelPos, yPos);
	}
	void OffsetLaneItems(LaneInfo aLane, float xItemOffset, float xRelOffset, float yOffset)
	{
		for (int index = 0; index < aLane.Items.Count; index++)
		{
			ItemInfo anInfo = (ItemInfo)aLane.Items[index];
			RectangleF rcLocation = anInfo.Rectangle;
			rcLocation.Offset(xItemOffset, yOffset);
			anInfo.Rectangle = rcLocation;


			for (int relIndex = 0; relIndex < anInfo.Relations.Count; relIndex++)
			{
				RelInfo rel = (RelInfo)anInfo.Relations[relIndex];
				rcLocation = rel.Rectangle;
				rcLocation.Offset(xRelOffset, yOffset);
				rel.Rectangle = rcLocation;
			}
		}
	}
	/// <summary>
	/// Sums the label heights plus one gap between each pair: three 15 px labels give 45+2*5 = 55.
	/// An empty list gives 0.
	/// </summary>
	float GetRelFullHeight(RelInfoArray rels)
	{
		float result = 0;
		for (int index = 0; index < rels.Count; index++)
		{
			RelInfo anInfo = (RelInfo)rels[index];
			result += anInfo.Rectangle.Height;
		}
		if (rels.Count > 1)
			result += defRelTextSpacing * (rels.Count-1);
		return result;

	}
	/// <summary>
	/// Stacks the labels downward from aStartY, each one a gap below the previous label's bottom.
	/// </summary>
	void SetRelYPos(RelInfoArray rels, float aStartY)
	{
		// do Y offset
		for (int index = 0; index < rels.Count; index++)
		{
			RelInfo anInfo = (RelInfo)rels[index];
			RectangleF rcRel = anInfo.Rectangle;
			rcRel.Y = aStartY;
			anInfo.Rectangle = rcRel;
			aStartY += rcRel.Height + defRelTextSpacing;
		}
	}

	void SetLaneSizes(LaneInfo aLane, Graphics aGraphics)
	{
		for (int itemIndex = 0; itemIndex < aLane.Items.Count; itemIndex++)
		{
			ItemInfo anInfo = (ItemInfo)aLane.Items[itemIndex];
			SetSize(anInfo, aGraphics);

		}
	}
	/// <summary>
	/// Rectangles are rebuilt from Empty, which drops any previous position. Item text wraps at
	/// 170-8 = 162 px, gets 1 px extra height and at least 34 in total. Label text wraps at
	/// relTextWidth-8, or 16 px less when the label shows the array icon. Each label is at least 15
	/// high and always exactly relTextWidth wide.
	/// </summary>
	void SetSize(ItemInfo anInfo, Graphics aGraphics)
	{

		RectangleF rcRel = RectangleF.Empty;
		int relSize;
		SizeF stringSize;

		// first measure the item	
		relSize = defItemSize.Width - (textMargin.Left + textMargin.Right);
		stringSize = aGraphics.MeasureString(anInfo.Name, itemFont, relSize, defStringFormat);
		stringSize.Height += 1;
		rcRel.Height = Math.Max(defItemSize.Height, stringSize.Height + (textMargin.Top + textMargin.Bottom));
		rcRel.Width = defItemSize.Width;
		anInfo.Rectangle = rcRel;

		// then measure the relations
		for (int relIndex = 0; relIndex < anInfo.Relations.Count; relIndex++)
		{
			RelInfo rel = (RelInfo)anInfo.Relations[relIndex];
			rcRel = RectangleF.Empty;
			relSize = relTextWidth - (textMargin.Left + textMargin.Right);
			if(rel.IsRefArray)
				relSize -= 16;
			stringSize = aGraphics.MeasureString(rel.Name, relFont, relSize, defStringFormat);
			stringSize.Height += 1;
			stringSize.Height = Math.Max((float)15, stringSize.Height + (textMargin.Top + textMargin.Bottom));
			stringSize.Width = relTextWidth;
			rcRel.Size = stringSize;
			rel.Rectangle = rcRel;

		}
	}
	/// <summary>
	/// The background is filled before the scroll transform, so e.ClipRectangle stays in panel
	/// coordinates.
	/// </summary>
	void OnPaint(object sender, System.Windows.Forms.PaintEventArgs e)
	{
		// check delayed layout calculation
		if (bLayoutCalculated == false)
		{
			LayoutContent(e.Graphics);
			workPanel.AutoScrollMinSize = layoutArea;
			bLayoutCalculated = true;
		}
		// fill background with bkgnd color
		SolidBrush brushBkgnd = new SolidBrush(workPanel.BackColor);
		e.Graphics.FillRectangle(brushBkgnd, e.ClipRectangle);
		brushBkgnd.Dispose();

		// AutoScrollPosition is zero or negative, so translating by it shifts the content up and
		// left by the scrolled amount.
		Point scroll = workPanel.AutoScrollPosition;
		e.Graphics.TranslateTransform(scroll.X, scroll.Y);
		// central lane  lines
		if (centralLane.Items.Count > 0)
		{
			// Connectors start from the first central item only, and are drawn before the boxes so
			// that box fills cover the line ends.
			DrawLeftLines(e.Graphics, (ItemInfo)centralLane.Items[0], leftLane);
			DrawRightLines(e.Graphics, (ItemInfo)centralLane.Items[0], rightLane);
		}
		// draw content (as back to front since right lane could go over the central)
		DrawLane(e.Graphics, leftLane);
		DrawLane(e.Graphics, centralLane);
		DrawLane(e.Graphics, rightLane);

		// draw selection last
		DrawSelection(e.Graphics);
	}
	/// <summary>
	/// For each item, draws a gradient-filled rounded box, its text inset by textMargin and its
	/// border. Then each relation label is drawn the same way with smaller corners. Pens and
	/// brushes are created once per lane and disposed at the end.
	/// </summary>
	void DrawLane(Graphics aGraphics, LaneInfo aLane)
	{
		Brush backItemGradient = null;
		Brush itemTextBrush = new System.Drawing.SolidBrush(itemTextColor);
		Pen itemPen = new Pen(itemBorderColor);
		Brush backRelGradient = null;
		Brush relTextBrush = new System.Drawing.SolidBrush(relTextColor);
		Pen relPen = new Pen(System.Drawing.Color.Silver);
		GraphicsPath rectPath = null;
		// Looked up by the key set on imageList in InitializeComponent. If it is missing no icon
		// is drawn, but the label text is still narrowed by 16 px.
		System.Drawing.Image imageRefArray = imageList.Images["RefArray"];

		// first draw items and related links
		for (int itemIndex = 0; itemIndex < aLane.Items.Count; itemIndex++)
		{
			ItemInfo anInfo = (ItemInfo)aLane.Items[itemIndex];
			Rectangle rcShow = Rectangle.Ceiling(anInfo.Rectangle);
			// draw the items background
			rectPath = GetPathRectangle(rcShow, itemRoundSize);
			backItemGradient = CreateItemGradientBrush(rcShow);
			aGraphics.FillPath(backItemGradient, rectPath);
			backItemGradient.Dispose();

			// draw the item name
			Rectangle rcName = rcShow;
			// correct margins first
			rcName.X += textMargin.Left;
			rcName.Width -= (textMargin.Left + textMargin.Right);
			rcName.Y += textMargin.Top;
			rcName.Height -= (textMargin.Top + textMargin.Bottom);
			aGraphics.DrawString(anInfo.Name, itemFont, itemTextBrush, rcName, defStringFormat);
			// draw item border
			aGraphics.DrawPath(itemPen, rectPath);
			rectPath.Dispose();

			// draw related hyperlinks
			for (int relIndex = 0; relIndex < anInfo.Relations.Count; relIndex++)
			{
				RelInfo trace = (RelInfo)anInfo.Relations[relIndex];
				Rectangle rcRel = Rectangle.Ceiling(trace.Rectangle);
				
				// draw background
				backRelGradient = CreateRelGradientBrush(rcRel);
				rectPath = GetPathRectangle(rcRel, relRoundSize);
				aGraphics.FillPath(backRelGradient, rectPath);
				backRelGradient.Dispose();
				// draw the "array" image if needed
				if (trace.IsRefArray)
				{
					if (imageRefArray != null)
					{
						Point pointST;
						pointST = new Point();
						// Places the icon 18 px from the label's right edge, with its top 8 px
						// above the label's vertical middle.
						pointST.X = rcRel.Right - 18;
						pointST.Y = rcRel.Y + rcRel.Height/2 - 8;
						aGraphics.DrawImage(imageRefArray, pointST);
					}
				}
				
				rcName = rcRel;
				// correct margins first
				rcName.X += textMargin.Left;
				rcName.Width -= (textMargin.Left + textMargin.Right);
				if(trace.IsRefArray)
				{
					rcName.Width -= 16;
				}
				rcName.Y += textMargin.Top;
				rcName.Height -= (textMargin.Top + textMargin.Bottom);
				aGraphics.DrawString(trace.Name, relFont, relTextBrush, rcName, defStringFormat);
				aGraphics.DrawPath(relPen, rectPath);
				rectPath.Dispose();

			}
		}
		itemTextBrush.Dispose();
		itemPen.Dispose();
		relTextBrush.Dispose();
		relPen.Dispose();
	}
	/// <summary>
	/// For every label of every right-lane item, draws a six-point polyline. It runs from the
	/// middle of the central item's right edge out 5 px, along to the label's middle height, and
	/// past the label's right edge by 5 px. From there it runs to the item's middle height and into
	/// the item's left edge. Points 0–1 are fixed, point 5 is set once per item and points 2–4 are
	/// set per label.
	/// </summary>
	private void DrawRightLines(Graphics aGraphics, ItemInfo anInfo, LaneInfo aLane)
	{
		RectangleF itemLocation = anInfo.Rectangle;

		float indent = relIndent/2f;
		// line components
		PointF[] points = new PointF[6];
		PointF point = new PointF();
		// start point
		point.X = itemLocation.Right;
		point.Y = itemLocation.Top + itemLocation.Height / 2;
		points[0] = point;
		point.X += indent;
		points[1] = point;

		Pen linePen = new Pen(relLineColor);
		// all right items
		for (int itemIndex = 0; itemIndex< aLane.Items.Count; itemIndex++)
		{
			ItemInfo inf = (ItemInfo)aLane.Items[itemIndex] ;
			RectangleF infoRect = inf.Rectangle;
			point.X = infoRect.Left;
			point.Y = infoRect.Top + infoRect.Height / 2;
			points[5] = point;

			for (int relIndex = 0; relIndex < inf.Relations.Count; relIndex ++)
			{
				RectangleF relRect = inf.Relations[relIndex].Rectangle;
				point.X = points[1].X;
				point.Y = relRect.Top + relRect.Height / 2;
				points[2] = point;
				point.X = relRect.Right + indent;
				points[3] = point;
				point.Y = infoRect.Top + infoRect.Height / 2;
				points[4] = point;

				// draw the points
				aGraphics.DrawLines(linePen, points);
			}
		}
		linePen.Dispose();
	}
	/// <summary>
	/// Mirror of DrawRightLines: leaves from the central item's left edge, passes 5 px beyond each
	/// label's left edge and ends at the right edge of the left-lane item.
	/// </summary>
	private void DrawLeftLines(Graphics aGraphics, ItemInfo anInfo, LaneInfo aLane)
	{
		RectangleF itemLocation = anInfo.Rectangle;

		float indent = relIndent/2f;
		// line components
		PointF[] points = new PointF[6];
		PointF point = new PointF();
		// start point
		point.X = itemLocation.Left;
		point.Y = itemLocation.Top + itemLocation.Height / 2;
		points[0] = point;
		point.X -= indent;
		points[1] = point;

		Pen linePen = new Pen(relLineColor);
		// all left items
		for (int itemIndex = 0; itemIndex< aLane.Items.Count; itemIndex++)
		{
			ItemInfo inf = (ItemInfo)aLane.Items[itemIndex] ;
			RectangleF infoRect = inf.Rectangle;
			point.X = infoRect.Right;
			point.Y = infoRect.Top + infoRect.Height / 2;
			points[5] = point;

			for (int relIndex = 0; relIndex < inf.Relations.Count; relIndex ++)
			{
				RectangleF relRect = inf.Relations[relIndex].Rectangle;
				point.X = points[1].X;
				point.Y = relRect.Top + relRect.Height / 2;
				points[2] = point;
				point.X = relRect.Left - indent;
				points[3] = point;
				point.Y = infoRect.Top + infoRect.Height / 2;
				points[4] = point;
				
				// draw the points
				aGraphics.DrawLines(linePen, points);
			}
		}
		linePen.Dispose();
	}
	/// <summary>
	/// Drawn after all lanes so the 4 px outline sits on top of the item box and the neighbouring
	/// lines.
	/// </summary>
	void DrawSelection(Graphics aGraphics)
	{
		// only items are drawn as selected
		if (selectedItem != null)
		{
			Pen selectionPen = new Pen(selectionColor, selectionWidth);
			Rectangle rcBitem = Rectangle.Ceiling(selectedItem.Rectangle);
			GraphicsPath rectPath = GetPathRectangle(rcBitem, itemRoundSize);
			aGraphics.DrawPath(selectionPen, rectPath);
			rectPath.Dispose();
			selectionPen.Dispose();
		}
	}
	/// <summary>
	/// Adds four quarter arcs of diameter roundSize clockwise from the top-left corner; CloseFigure
	/// joins the last arc to the first. Rectangles smaller than roundSize give overlapping arcs.
	/// </summary>
	GraphicsPath GetPathRectangle(Rectangle rect, int roundSize)
	{
		GraphicsPath graphPath = new GraphicsPath();
		graphPath.StartFigure();
		Rectangle roundRect = new Rectangle(rect.Location, new Size(roundSize, roundSize));
		graphPath.AddArc(roundRect, 180, 90);
		roundRect.X = rect.Right - roundSize;
		graphPath.AddArc(roundRect, 270, 90);
		roundRect.Y = rect.Bottom - roundSize;
		graphPath.AddArc(roundRect, 0, 90);
		roundRect.X = rect.Left;
		graphPath.AddArc(roundRect, 90, 90);
		graphPath.CloseFigure();
		return graphPath;
	}
	/// <summary>
	/// Navigate is enabled only when a selected item points to a class other than the one shown.
	/// Back is enabled only when the history has more than one entry.
	/// </summary>
	void EnableButtons()
	{
		btnNavigate.Enabled = (selectedItem != null) 
								&& (selectedItem.ClassName != GetCurrentClass());
		btnBack.Enabled = (classStack.Count > 1);
		btnTableView.Enabled = true;
		btnTableView.Checked = bTableView;
	}
	/// <summary>
	/// Rescan resets the layout flag, so the invalidated panel lays itself out again on its next
	/// paint.
	/// </summary>
	void NavigateToCurrentClass()
	{
		Rescan();
		workPanel.Invalidate();
		EnableButtons();
	}

	/// <summary>
	/// Does nothing when the target is already shown. External mode only raises the event and
	/// leaves the history unchanged; internal mode pushes the target and rebuilds.
	/// </summary>
	void NavigateToClass(string aClassName)
	{
		if (aClassName == GetCurrentClass())
			return;
		if (bExternalNavigation)
		{
			if(ExternalNavigating != null)
			{
				ClassViewerEventArgs ea = new ClassViewerEventArgs(aClassName);
				ea.TableView = bTableView;
				this.ExternalNavigating(this, ea);
			}
		} 
		else
		{
			// use internal navigation
			classStack.Add(aClassName);
			NavigateToCurrentClass();
		}
	}

	/// <summary>
	/// Converts panel coordinates to layout coordinates by subtracting the scroll position: mouse y
	/// 50 with scroll y -120 gives 170. When bCheckSelectable is set, hits that are not selectable
	/// are skipped and the search continues.
	/// </summary>
	IMouseObject GetObject(Point aMousePoint, bool bCheckSelectable)
	{
		Point scroll = workPanel.AutoScrollPosition;
		PointF convertedMousePoint = new PointF(aMousePoint.X - scroll.X, aMousePoint.Y - scroll.Y); 
		for (int index = 0; index < mouseObjects.Count; index++)
		{
			IMouseObject inf = (IMouseObject)mouseObjects[index];
			if (inf.Contains(convertedMousePoint))
			{
				if (!bCheckSelectable || inf.Selectable)
				{
					return inf;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Repaints only the old and new outline areas when the selection changes, but always refreshes
	/// the buttons.
	/// </summary>
	void SelectItem(ItemInfo aSelObj)
	{
		ItemInfo oldObj = selectedItem;
		selectedItem = aSelObj;
		if (oldObj != selectedItem)
		{
			if (oldObj != null)
			{
				Rectangle rcOldSelectionBounds = GetSelectionInvalidation(oldObj);
				workPanel.Invalidate(rcOldSelectionBounds);
			}
			if (selectedItem != null)
			{
				Rectangle rcNewSelBounds = GetSelectionInvalidation(selectedItem);
				workPanel.Invalidate(rcNewSelBounds);
			}
		}
		EnableButtons();
	}
	/// <summary>
	/// Inflates by 8 px on each side to cover the 4 px pen, then adds the scroll position to get
	/// back to panel coordinates for Invalidate.
	/// </summary>
	Rectangle GetSelectionInvalidation(ItemInfo anItemInfo )
	{
		RectangleF bounds = anItemInfo.Rectangle;
		int inflateSize = selectionWidth * 2;
		bounds.Inflate(inflateSize, inflateSize);
		bounds.Offset(workPanel.AutoScrollPosition.X, workPanel.AutoScrollPosition.Y);
		return Rectangle.Ceiling(bounds);
	}
	/// <summary>
	/// Builds a horizontal gradient over a 1 px-high rectangle as wide as the item is tall, rotates
	/// it 90 degrees and moves it to rc.Top. The result runs from the item's top to its bottom
	/// through three stops, with the middle colour at the halfway point. TileFlipX mirrors the
	/// gradient outside that span.
	/// </summary>
	Brush CreateItemGradientBrush(Rectangle rc)
	{
		Color colorStart = Color.White;
		Color colorMid	 = Color.FromArgb(0xD3, 0xE2	, 0xFA);
		Color colorEnd	 = Color.FromArgb(0xAE, 0xCA, 0xF7);	

		float midPosition  = 0.5f;
		LinearGradientMode mode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
		WrapMode wrapMode = System.Drawing.Drawing2D.WrapMode.TileFlipX; 

		//Get the size of the gradient to be used
		Rectangle rcBounds =  new Rectangle(0, 0, 1, 1);
		//Define the type of gradient
		mode = System.Drawing.Drawing2D.LinearGradientMode.Horizontal;
		//Define the wrap mode = tileFlip
		wrapMode = System.Drawing.Drawing2D.WrapMode.TileFlipX;
		rcBounds.Width = rc.Height;
		//Create the gradient 
		LinearGradientBrush grad = new LinearGradientBrush(rcBounds, colorStart , colorEnd, mode);
		//Define center of the gradient by translating the brush to desired position
		grad.TranslateTransform(0, rc.Top);
		// Turn 90° to lie vertically
		grad.RotateTransform(90);
		// Avoid stains on the other side
		grad.WrapMode = wrapMode;
		//Create the custom blend Center 0-> start mid, 1->end
		ColorBlend blend = new ColorBlend(3);
		blend.Colors[0] = colorStart;
		blend.Positions[0] = 0;
		blend.Colors[1] = colorMid;
		blend.Positions[1] = midPosition;
		blend.Colors[2] = colorEnd;
		blend.Positions[2] = 1;
		//Apply the custom blend to the gradient
		grad.InterpolationColors = blend;
		// Return
		return grad;
	}
	/// <summary>
	/// Same construction as CreateItemGradientBrush, with grey tones for the relation labels.
	/// </summary>
	Brush CreateRelGradientBrush(Rectangle rc)
	{
		Color colorStart = Color.White;
		Color colorMid	 = Color.FromArgb(240	, 240	, 240);
		Color colorEnd	 = Color.WhiteSmoke;	

		float midPosition  = 0.5f;
		LinearGradientMode mode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
		WrapMode wrapMode = System.Drawing.Drawing2D.WrapMode.TileFlipX; 

		//Get the size of the gradient to be used
		Rectangle rcBounds =  new Rectangle(0, 0, 1, 1);
		//Define the type of gradient
		mode = System.Drawing.Drawing2D.LinearGradientMode.Horizontal;
		//Define the wrap mode = tileFlip
		wrapMode = System.Drawing.Drawing2D.WrapMode.TileFlipX;
		rcBounds.Width = rc.Height;
		//Create the gradient 
		LinearGradientBrush grad = new LinearGradientBrush(rcBounds, colorStart , colorEnd, mode);
		//Define center of the gradient by translating the brush to desired position
		grad.TranslateTransform(0, rc.Top);
		// Turn 90° to lie vertically
		grad.RotateTransform(90);
		// Avoid stains on the other side
		grad.WrapMode = wrapMode;
		//Create the custom blend Center 0-> start mid, 1->end
		ColorBlend blend = new ColorBlend(3);
		blend.Colors[0] = colorStart;
		blend.Positions[0] = 0;
		blend.Colors[1] = colorMid;
		blend.Positions[1] = midPosition;
		blend.Colors[2] = colorEnd;
		blend.Positions[2] = 1;
		//Apply the custom blend to the gradient
		grad.InterpolationColors = blend;
		// Return
		return grad;
	}
	/// <summary>
	/// Does nothing without a model source. Only classes that have a table are listed, named by
	/// table or by class according to the view mode at this moment. IndexOf finds the current class
	/// through TwoNameInfo.Equals and gives -1, which clears the selection, when it is absent. The
	/// first navigation follows.
	/// </summary>
	void OnLoad(object sender, System.EventArgs e)
	{
		if (ms == null)
			return;
		headerPanel.Visible = bShowHeaderPanel;
		btnBack.Visible = bShowNavigateButtons;
		btnNavigate.Visible = bShowNavigateButtons;
		btnTableView.Visible = bShowTableViewButton;

		cmbClasses.Visible = bShowClasses;
		cmbClasses.Items.Clear();
		bComboTableView = bTableView;
		foreach (AlfaCore.AlfaClass anInfo in ms.Classes)
		{
			if(anInfo.HasTable)
			{
				ClassViewerControl.TwoNameInfo cname = null;
				if(bTableView)
					cname = new TwoNameInfo(anInfo.DBTableName, anInfo.Name);
				else
					cname = new TwoNameInfo(anInfo.Name, anInfo.DBTableName);
				cmbClasses.Items.Add(cname);
			}
		}
		AlfaCore.AlfaClass cl = ms.FindClassByName(GetCurrentClass());
		if (cl != null) 
		{
			int itemIndex = -1;
			if(bTableView) 
				itemIndex = cmbClasses.Items.IndexOf(new ClassViewerControl.TwoNameInfo(cl.DBTableName, cl.Name));
			else
				itemIndex = cmbClasses.Items.IndexOf(new ClassViewerControl.TwoNameInfo(cl.Name, cl.DBTableName));

			cmbClasses.SelectedIndex = itemIndex;
		}
	
		NavigateToCurrentClass();
	}
	/// <summary>
	/// Rebuilds the lanes in the other mode; the combo box keeps the naming it was filled with.
	/// </summary>
	private void OnClickTableView(object sender, System.EventArgs e)
	{
		bTableView = !bTableView;
		NavigateToCurrentClass();
	}
	private void OnClickNavigate(object sender, System.EventArgs e)
	{
		if (selectedItem == null)
			return;

		string navClassName = selectedItem.ClassName;
		NavigateToClass(navClassName);
	}
	/// <summary>
	/// When only one entry remains, nothing is popped, so the first class stays reachable.
	/// </summary>
	private void OnClickBack(object sender, System.EventArgs e)
	{
		if (classStack.Count == 1)
			return;
		classStack.RemoveAt(classStack.Count-1);
		NavigateToCurrentClass();   	
	}
	/// <summary>
	/// Only selectable objects are picked; clicking empty space clears the selection.
	/// </summary>
	private void OnPanelMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
	{
		Point pt = new Point(e.X, e.Y);
		IMouseObject inf = GetObject(pt, true);
		SelectItem((ItemInfo)inf);
	}
	/// <summary>
	/// The tooltip is reset only when the hint changes, and is removed over empty space or objects
	/// without a hint. The hand cursor is shown only in single-click mode.
	/// </summary>
	void OnPanelMouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
	{
		Point mouse = new Point(e.X, e.Y);
		IMouseObject inf = GetObject(mouse, false);
		// when click is enabled only items can be navigated
		if (inf != null && inf.Hint != "")
		{
			if (toolTip.GetToolTip(workPanel) != inf.Hint)
			{
				toolTip.SetToolTip(workPanel, inf.Hint);
			}
		} 
		else
		{
			toolTip.RemoveAll();
		}
		if(bSingleClickNavigation)
		{
			if(inf != null && inf.Selectable)
			{
				workPanel.Cursor = Cursors.Hand;
			}
			else
			{
				workPanel.Cursor = Cursors.Default;
			}
		}
	}

	/// <summary>
	/// In single-click mode navigation happens on release, after OnPanelMouseDown has selected the
	/// item under the pointer.
	/// </summary>
	void OnPanelMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
	{
		if (bSingleClickNavigation)
		{
			if (selectedItem != null)
			{
				OnClickNavigate(sender, new EventArgs()); 
			}
		}
	}

	/// <summary>
	/// Double-click navigates only in the default, non-single-click mode.
	/// </summary>
	void OnPanelMouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
	{
		if (!bSingleClickNavigation)
		{
			OnClickNavigate(sender, new EventArgs());
		}
	}
	/// <summary>
	/// Marks the layout stale so the next paint recomputes column widths for the new panel size.
	/// </summary>
	void OnPanelResize(object sender, System.EventArgs e)
	{
			bLayoutCalculated= false;
			workPanel.Invalidate();
	}
	/// <summary>
	/// Reads the class name from the chosen entry, taking BackName when the list was built in table
	/// view.
	/// </summary>
	void OnClassesDropDownClosed(object sender, System.EventArgs e)
	{
		if(cmbClasses.SelectedIndex>=0)
		{
			ClassViewerControl.TwoNameInfo cname = (ClassViewerControl.TwoNameInfo) cmbClasses.Items[cmbClasses.SelectedIndex];
			string className = cname.Name;
			if(bComboTableView)
				className = cname.BackName;
			NavigateToClass(className);
		}
	}
	void OnStripPreviewKeydown(object sender, System.Windows.Forms.PreviewKeyDownEventArgs e)
	{
		testCount++;
	}
	private void OnStripKeydown(object sender, System.Windows.Forms.KeyEventArgs e)
	{
		testCount++;
	}

	/// <summary>
	/// Marking Return as an input key lets it reach OnClassesKeyDown instead of being taken by the
	/// tool strip.
	/// </summary>
	void OnClassesPreviewKeydown(object sender, System.Windows.Forms.PreviewKeyDownEventArgs e)
	{
		WriteTestLog("PreviewKeyDown:'" + e.KeyCode.ToString() + "'");
		if(e.KeyCode == Keys.Return)
			e.IsInputKey = true;

	}

	/// <summary>
	/// On Return, matches the last typed text rather than the current text, and the match is
	/// against entry ToString, meaning Name. When it matches, the typed text is put back in the box
	/// and the class is opened. When nothing matches, nothing happens.
	/// </summary>
	void OnClassesKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
	{
		WriteTestLog("KeyDown:'" + e.KeyCode.ToString() + "'");
			
		if(e.KeyCode == Keys.Return)
		{
			String currentText = cmbClasses.Text;
			WriteTestLog("KeyDown is Return:'" + currentText + "'Dropped: " + cmbClasses.DroppedDown.ToString());
			int index = cmbClasses.FindStringExact(this.lastUpdatedText);
			if (index >= 0)
			{
				ClassViewerControl.TwoNameInfo cname = (ClassViewerControl.TwoNameInfo) cmbClasses.Items[index];
				string className = cname.Name;
				if(bComboTableView)
					className = cname.BackName;
				WriteTestLog("KeyDown is Return ClassName:'" + className.ToString() + "'");
				cmbClasses.Text = this.lastUpdatedText;
				NavigateToClass(className);
			}
		}
	}

	/// <summary>
	/// Records the text as the user edits it, for the Return handling in OnClassesKeyDown.
	/// </summary>
	void OnClassesTextUpdate(object sender, System.EventArgs e)
	{
		WriteTestLog("TextUpdate");
		lastUpdatedText = cmbClasses.Text;
	}
	void OnClassesClick(object sender, System.EventArgs e)
	{
		testCount++;
	}
	void OnClassesTextChanged(object sender, System.EventArgs e)
	{
		WriteTestLog("TextChanged");
	}
	/// <summary>
	/// Increments the counter on every call, whether or not a writer is set. Each line holds the
	/// counter, selected index, event name and combo text, and is flushed at once.
	/// </summary>
	void WriteTestLog(string anEventName)
	{
		testCount++;
		if(tw != null)
		{
			tw.WriteLine(testCount.ToString() + "\t"
							+ cmbClasses.SelectedIndex.ToString() + "\t"
							+ anEventName + ":'" + cmbClasses.Text + "'");
			tw.Flush();
		}
	}

#region IDesignWindow Implementation
	/// <summary>
	/// Close, Activate and Deactivate have no work to do for this window.
	/// </summary>
	public void Close()
	{
		// nothing todo 
	}
	public void Activate()
	{
		// nothing todo 
	}

	public void Deactivate()
	{
		// nothing todo 
	}
	/// <summary>
	/// The caption is the shown class name, or an empty string when the history is empty.
	/// </summary>
	public String GetDocumentCaption()
	{
		return GetCurrentClass();
	}
	// rescan for changed structures, relations...
	public void Rescan(object anObj)
	{
		// nothing todo 
	}
#endregion

#region Component Designer generated code
	/// <summary> 
	/// Required designer variable.
	/// </summary>
	private System.ComponentModel.IContainer components=null;
	private System.Windows.Forms.ImageList imageList;
	private System.Windows.Forms.Panel btnPanel;
	/// <summary>
	/// Drawing and mouse input come through the handlers attached to this panel in
	/// InitializeComponent.
	/// </summary>
	ClassViewerWorkPanel workPanel;
	private System.Windows.Forms.ToolStrip toolStrip;
	private System.Windows.Forms.ToolStripButton btnNavigate;
	private System.Windows.Forms.ToolStripButton btnBack;
	private System.Windows.Forms.Panel headerPanel;
	private System.Windows.Forms.Label headerLabel;
	private System.Windows.Forms.ToolStripButton btnTableView;
	private System.Windows.Forms.ToolStripComboBox cmbClasses;
	private System.Windows.Forms.ToolStripLabel toolStripLabel1;
	/// <summary>
	/// Docking follows the reverse of the order in which controls were added. The button and header
	/// panels, added last, take the top first, and workPanel fills what remains. This method also
	/// names the image "RefArray" that DrawLane looks up.
	/// </summary>
	private void InitializeComponent()
	{
        this.components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ClassViewerControl));
        this.btnPanel = new System.Windows.Forms.Panel();
        this.toolStrip = new System.Windows.Forms.ToolStrip();
        this.btnBack = new System.Windows.Forms.ToolStripButton();
        this.btnNavigate = new System.Windows.Forms.ToolStripButton();
        this.btnTableView = new System.Windows.Forms.ToolStripButton();
        this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
        this.cmbClasses = new System.Windows.Forms.ToolStripComboBox();
        this.headerPanel = new System.Windows.Forms.Panel();
        this.headerLabel = new System.Windows.Forms.Label();
        this.imageList = new System.Windows.Forms.ImageList(this.components);
        this.workPanel = new ClassViewerWorkPanel();
        this.btnPanel.SuspendLayout();
        this.toolStrip.SuspendLayout();
        this.headerPanel.SuspendLayout();
        this.SuspendLayout();
        // 
        // btnPanel
        // 
        this.btnPanel.Controls.Add(this.toolStrip);
        this.btnPanel.Dock = System.Windows.Forms.DockStyle.Top;
        this.btnPanel.Location = new System.Drawing.Point(0, 0);
        this.btnPanel.Name = "btnPanel";
        this.btnPanel.Size = new System.Drawing.Size(474, 25);
        this.btnPanel.TabIndex = 0;
        // 
        // toolStrip
        // 
        this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
        this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnBack,
            this.btnNavigate,
            this.btnTableView,
            this.toolStripLabel1,
            this.cmbClasses});
        this.toolStrip.Location = new System.Drawing.Point(0, 0);
        this.toolStrip.Name = "toolStrip";
        this.toolStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
        this.toolStrip.Size = new System.Drawing.Size(474, 25);
        this.toolStrip.TabIndex = 0;
        this.toolStrip.Text = "";
        this.toolStrip.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnStripKeydown);
        this.toolStrip.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.OnStripPreviewKeydown);
        // 
        // btnBack
        // 
        this.btnBack.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.btnBack.Image = ((System.Drawing.Image)(resources.GetObject("btnBack.Image")));
        this.btnBack.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.btnBack.Name = "btnBack";
        this.btnBack.Size = new System.Drawing.Size(23, 22);
        this.btnBack.Text = "Back";
        this.btnBack.Click += new System.EventHandler(this.OnClickBack);
        // 
        // btnNavigate
        // 
        this.btnNavigate.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.btnNavigate.Image = ((System.Drawing.Image)(resources.GetObject("btnNavigate.Image")));
        this.btnNavigate.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.btnNavigate.Name = "btnNavigate";
        this.btnNavigate.Size = new System.Drawing.Size(23, 22);
        this.btnNavigate.Text = "Navigate";
        this.btnNavigate.Click += new System.EventHandler(this.OnClickNavigate);
        // 
        // btnTableView
        // 
        this.btnTableView.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
        this.btnTableView.Image = ((System.Drawing.Image)(resources.GetObject("btnTableView.Image")));
        this.btnTableView.ImageTransparentColor = System.Drawing.Color.Magenta;
        this.btnTableView.Name = "btnTableView";
        this.btnTableView.Size = new System.Drawing.Size(23, 22);
        this.btnTableView.Text = "Table View";
        this.btnTableView.Click += new System.EventHandler(this.OnClickTableView);
        // 
        // toolStripLabel1
        // 
        this.toolStripLabel1.Name = "toolStripLabel1";
        this.toolStripLabel1.Size = new System.Drawing.Size(71, 22);
        this.toolStripLabel1.Text = " Select Class:";
        // 
        // cmbClasses
        // 
        this.cmbClasses.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
        this.cmbClasses.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
        this.cmbClasses.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.cmbClasses.MaxDropDownItems = 10;
        this.cmbClasses.Name = "cmbClasses";
        this.cmbClasses.Size = new System.Drawing.Size(260, 25);
        this.cmbClasses.DropDownClosed += new System.EventHandler(this.OnClassesDropDownClosed);
        this.cmbClasses.TextUpdate += new System.EventHandler(this.OnClassesTextUpdate);
        this.cmbClasses.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnClassesKeyDown);
        this.cmbClasses.Click += new System.EventHandler(this.OnClassesClick);
        this.cmbClasses.TextChanged += new System.EventHandler(this.OnClassesTextChanged);
        // 
        // headerPanel
        // 
        this.headerPanel.BackColor = System.Drawing.SystemColors.Control;
        this.headerPanel.Controls.Add(this.headerLabel);
        this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
        this.headerPanel.Location = new System.Drawing.Point(0, 25);
        this.headerPanel.Name = "headerPanel";
        this.headerPanel.Size = new System.Drawing.Size(474, 30);
        this.headerPanel.TabIndex = 1;
        // 
        // headerLabel
        // 
        this.headerLabel.BackColor = System.Drawing.Color.WhiteSmoke;
        this.headerLabel.Dock = System.Windows.Forms.DockStyle.Fill;
        this.headerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.headerLabel.ForeColor = System.Drawing.Color.DimGray;
        this.headerLabel.Location = new System.Drawing.Point(0, 0);
        this.headerLabel.Name = "headerLabel";
        this.headerLabel.Size = new System.Drawing.Size(474, 30);
        this.headerLabel.TabIndex = 0;
        this.headerLabel.Text = "Header Label";
        this.headerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        // 
        // imageList
        // 
        this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
        this.imageList.TransparentColor = System.Drawing.Color.Transparent;
        this.imageList.Images.SetKeyName(0, "RefArray");
        // 
        // workPanel
        // 
        this.workPanel.AutoScroll = true;
        this.workPanel.BackColor = System.Drawing.Color.White;
        this.workPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
        this.workPanel.Dock = System.Windows.Forms.DockStyle.Fill;
        this.workPanel.Location = new System.Drawing.Point(0, 55);
        this.workPanel.Name = "workPanel";
        this.workPanel.Size = new System.Drawing.Size(474, 408);
        this.workPanel.TabIndex = 2;
        this.workPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaint);
        this.workPanel.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.OnPanelMouseDoubleClick);
        this.workPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPanelMouseDown);
        this.workPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnPanelMouseMove);
        this.workPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPanelMouseUp);
        this.workPanel.Resize += new System.EventHandler(this.OnPanelResize);
        // 
        // ClassViewerControl
        // 
        this.Controls.Add(this.workPanel);
        this.Controls.Add(this.headerPanel);
        this.Controls.Add(this.btnPanel);
        this.Name = "ClassViewerControl";
        this.Size = new System.Drawing.Size(474, 463);
        this.Load += new System.EventHandler(this.OnLoad);
        this.btnPanel.ResumeLayout(false);
        this.btnPanel.PerformLayout();
        this.toolStrip.ResumeLayout(false);
        this.toolStrip.PerformLayout();
        this.headerPanel.ResumeLayout(false);
        this.ResumeLayout(false);

    }
#endregion
}
}

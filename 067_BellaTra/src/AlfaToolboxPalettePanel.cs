/*
 * Shows a palette of topic sections as a WinForms control. Assigning CurrentTopic rebuilds one
 * button per section plus a fill-docked panel that lists the expanded section's items as
 * AlfaTopicItemPanel rows. AlfaTopic, AlfaTopicSection and AlfaTopicItem hold the model, and the
 * control writes expansion and selection back into it, so the model and the controls share state.
 * Clicking a section button changes ExpandedSection, refills the rows and re-docks the buttons.
 * Pressing the mouse on a row makes its item the only selected item of the topic and passes the
 * topic to the ItemSelected delegate.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace BellaTra
{
	public class AlfaToolboxPalettePanel : UserControl
	{
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Holds the section buttons and sectionPanel; OnResize keeps it inset inside the border
		/// lines.
		/// </summary>
		private Panel contentPanel;
		private Panel sectionPanel;

		/// <summary>
		/// Button of the expanded section; ButtonClicked ignores clicks on it.
		/// </summary>
		private Button curButton;

		public AlfaToolboxPalettePanel()
		{
			InitializeComponent();

			BackColor = SystemColors.Control;
			paletteLocation = AlfaPaletteLocation.Right;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.contentPanel = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// contentPanel
			// 
			this.contentPanel.BackColor = System.Drawing.SystemColors.Control;
			this.contentPanel.Location = new System.Drawing.Point(40, 136);
			this.contentPanel.Name = "contentPanel";
			this.contentPanel.Size = new System.Drawing.Size(152, 100);
			this.contentPanel.TabIndex = 0;
			// 
			// AlfaToolboxPalettePanel
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.contentPanel});
			this.Name = "AlfaToolboxPalettePanel";
			this.Size = new System.Drawing.Size(232, 400);
			this.ResumeLayout(false);

		}

		private AlfaPaletteLocation	paletteLocation;
		/// <summary>
		/// Topic currently shown; null after Empty.
		/// </summary>
		private AlfaTopic				curTopic;

		public AlfaPaletteLocation PaletteLocation
		{
			get
			{
				return paletteLocation;
			}
			set
			{
				paletteLocation = value;
			}
		}

		private AlfaPaletteItemSelectionHandler		selectionHandler;

		public AlfaPaletteItemSelectionHandler ItemSelected
		{
			get
			{
				return selectionHandler;
			}
			set
			{
				selectionHandler = value;
			}
		}

		/// <summary>
		/// Section buttons in the same order as curTopic.Sections, so an index into one is an index
		/// into the other.
		/// </summary>
		private ArrayList	buttons = new ArrayList();

		public AlfaTopic	CurrentTopic
		{
			get
			{
				return curTopic;
			}
			set
			{
				// The setter does not just store value but rebuilds every control from it, so
				// value must not be null.
				FillSelf(value);
			}
		}

		/// <summary>
		/// Returns the fixed palette width of 140, whatever the control's actual Width is.
		/// </summary>
		public int MeasureWidth()
		{
			return PaletteConstants.PaletteWidth;
		}

		/// <summary>
		/// Focus moves to contentPanel first so it is not left on a child about to be disposed.
		/// Disposing a child removes it from its parent's Controls, which is why the loop counts
		/// down.
		/// </summary>
		public void Empty()
		{
			if (AlfaFocusUtil.FocusInSubcontrols(contentPanel))
			{
				this.contentPanel.Focus();
			}
			for ( int i = this.contentPanel.Controls.Count - 1; i >= 0; --i )
				this.contentPanel.Controls[i].Dispose();
			this.contentPanel.Controls.Clear();
			buttons.Clear();

			curButton		= null;
			sectionPanel	= null;
			curTopic		= null;
		}


		/// <summary>
		/// A topic with no sections leaves the control empty but still current. Otherwise a missing
		/// ExpandedSection defaults to the first section, and buttons are made in section order.
		/// </summary>
		private void FillSelf(AlfaTopic aTop)
		{
			Empty();
			curTopic = aTop;
			if (aTop.Sections.Count <= 0)
				return;

			if ( aTop.ExpandedSection == null )
				aTop.ExpandedSection = (AlfaTopicSection)aTop.Sections[0];

			// sectionPanel is added first and docked Fill. RearrangeButtons keeps it at child
			// index 0, so WinForms docks it last and it takes the space left between the top and
			// bottom buttons.
			this.sectionPanel = new System.Windows.Forms.Panel();
			contentPanel.Controls.Add(this.sectionPanel);
			sectionPanel.Dock = DockStyle.Fill;
			
			for ( int i = 0; i < aTop.Sections.Count; ++i )
			{
				AlfaTopicSection curSec = (AlfaTopicSection)aTop.Sections[i];
				Button b = new Button();
				contentPanel.Controls.Add(b);
				buttons.Add(b);
				b.Height = PaletteConstants.SecButtonHeight;
				b.Text = curSec.ShowName;
				b.Name = curSec.Name;
				b.Click += new EventHandler(ButtonClicked);
				if ( curSec == aTop.ExpandedSection )
				{
					curButton = b;
					b.Dock = DockStyle.Top;
				}
				else
				{
					b.Dock = DockStyle.Bottom;
				}
			}
			RearrangeButtons();
			FillSection(aTop.ExpandedSection);
		}

		/// <summary>
		/// Walks the buttons from last to first. secIndex stays 0 until the expanded section's
		/// button is found by name, so buttons after it go Bottom, and it and the ones before it go
		/// Top. Child indices start at 1 to leave index 0 for sectionPanel. With four buttons and
		/// button 1 expanded: 3 goes Bottom at index 4, 2 goes Bottom at 3, 1 goes Top at 1, and 0
		/// goes Top at 2. curTopic.ExpandedSection must be non-null.
		/// </summary>
		protected void RearrangeButtons()
		{
			int secIndex = 0;
			for(int i = buttons.Count - 1; i >= 0; --i)
			{
				Button but = (Button)buttons[i];
				if ( but.Name.Equals(curTopic.ExpandedSection.Name) )
				{
					secIndex = i;
				}
				if ( secIndex >= i )
				{
					but.Dock = DockStyle.Top;
					contentPanel.Controls.SetChildIndex(but, secIndex - i + 1);
				}
				else
				{
					but.Dock = DockStyle.Bottom;
					contentPanel.Controls.SetChildIndex(but, i + 1);
				}
			}
		}

		/// <summary>
		/// Replaces the rows with one AlfaTopicItemPanel per item, copying each item's Selected
		/// flag. Layout is suspended so the rows are docked once, after all are added.
		/// </summary>
		protected void FillSection(AlfaTopicSection aSec)
		{
			this.sectionPanel.SuspendLayout();
			if (AlfaFocusUtil.FocusInSubcontrols(sectionPanel))
			{
				this.sectionPanel.Focus();
			}
			for ( int i = this.sectionPanel.Controls.Count - 1; i >= 0; --i )
				this.sectionPanel.Controls[i].Dispose();
			this.sectionPanel.Controls.Clear();
			// Items are added last to first and each is docked Top, so the rows appear in list
			// order with the first item at the top.
			for ( int i = 0; i < aSec.Items.Count; ++i )
			{
				AlfaTopicItem	curItem = (AlfaTopicItem)aSec.Items[aSec.Items.Count - i - 1];

				AlfaTopicItemPanel itemPanel = new AlfaTopicItemPanel(curItem.Name, curItem.ShowName, curItem.Image);
				sectionPanel.Controls.Add(itemPanel);
				itemPanel.Selected = curItem.Selected;
				itemPanel.Dock = DockStyle.Top;
				itemPanel.MouseDown += new MouseEventHandler(ItemClicked);
			}
			this.sectionPanel.ResumeLayout();
		}

		/// <summary>
		/// Insets contentPanel 3 pixels from the left, 2 from the top and bottom, and 5 from the
		/// right. At 232×400 it becomes 224×396 at (3,2), clear of the lines DrawBorder paints in
		/// the two outer columns.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);

			this.contentPanel.Location = new Point(3, 2);
			this.contentPanel.Size = new Size(this.Width - 8, this.Height - 4);
		}

		/// <summary>
		/// The clicked button's index is its section's index in curTopic.Sections, and that section
		/// becomes the expanded one. A sender not found in buttons changes nothing, but the buttons
		/// are still re-docked.
		/// </summary>
		public void ButtonClicked(Object sender, EventArgs e)
		{
			if ( sender == curButton )
				return;

			for ( int i = 0; i < buttons.Count; ++i )
			{
				Button but = (Button)buttons[i];
				if ( but == sender )
				{
					curButton = but;
					AlfaTopicSection sec = (AlfaTopicSection)curTopic.Sections[i];
					curTopic.ExpandedSection = sec;
					FillSection(sec);
				}
			}
			RearrangeButtons();

		}

		/// <summary>
		/// Hooked to each row's MouseDown. A row that is already selected is ignored. Otherwise the
		/// expanded section becomes the topic's SelectedSection, the items of every other section
		/// are cleared, and only the clicked row and its item are marked.
		/// </summary>
		public void ItemClicked(Object sender, MouseEventArgs e)
		{
			AlfaTopicItemPanel itemButton = (AlfaTopicItemPanel)sender;

			if ( itemButton.Selected )
				return;

			AlfaTopicSection expSection = curTopic.ExpandedSection;
			for ( int i = 0; i < CurrentTopic.Sections.Count; ++i )
			{
				AlfaTopicSection sec = (AlfaTopicSection)CurrentTopic.Sections[i];
				if ( sec == expSection )
				{
					CurrentTopic.SelectedSection = sec;
				}
				else
				{
					sec.UnselectAll();
				}
			}
			
			// Rows and items share the index i, so the section needs at least as many items as
			// there are rows. The item is matched to the row by name, not by position.
			for ( int i = 0; i < this.sectionPanel.Controls.Count; ++i )
			{
				AlfaTopicItemPanel panel = (AlfaTopicItemPanel)(sectionPanel.Controls[i]);
				if ( panel == itemButton )
					panel.Selected = true;
				else
					panel.Selected = false;

				AlfaTopicItem	curItem = (AlfaTopicItem)expSection.Items[i];
				if ( curItem.Name.Equals( itemButton.Name ) )
				{
					expSection.SelectedItem = curItem;
				}
				else
				{
					curItem.Selected = false;
				}
			}
			// The delegate gets the whole topic; the chosen item is reached through
			// SelectedSection and its SelectedItem.
			if (selectionHandler != null)
			{
				selectionHandler(curTopic);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			
			Graphics g = e.Graphics;

			DrawBorder(g);
		}

		/// <summary>
		/// Paints a dark outer line and an outline-colour inner line along the right edge for
		/// Right, and along the left edge for any other location.
		/// </summary>
		private void DrawBorder(Graphics g)
		{
			Pen blackPen = new Pen(ToolboxConstants.BlackColor, 1);
			Pen outlinePen = new Pen(ToolboxConstants.OutlineColor, 1);
			
			if ( this.paletteLocation == AlfaPaletteLocation.Right )
			{
				g.DrawLine(blackPen, this.Width - 1, 0, this.Width - 1, this.Height);
				g.DrawLine(outlinePen, this.Width - 2, 0, this.Width - 2, this.Height);
				
			}
			else
			{
				g.DrawLine(blackPen, 0, 0, 0, this.Height);
				g.DrawLine(outlinePen, 1, 0, 1, this.Height);
			}
			blackPen.Dispose();
			outlinePen.Dispose();

		}
	}

	/// <summary>
	/// Named group of sections that records which section is expanded in the palette and which
	/// section holds the selection.
	/// </summary>
	public class AlfaTopic
	{
		private String							name;
		private AlfaTopicSection					expandedSection;
		private AlfaTopicSection					selectedSection;
		private ArrayList							sections = new ArrayList();

		public AlfaTopic(String aName)
		{
			name = aName;
			expandedSection	= null;
			selectedSection	= null;
		}
		public String Name
		{
			get
			{
				return name;
			}
		}
		public ArrayList Sections
		{
			get
			{
				return sections;
			}
		}

		/// <summary>
		/// Returns false, changing nothing, if a section with that name exists; names compare by
		/// value.
		/// </summary>
		public bool AddSection(String aName, String aShowName)
		{
			// Is section already there?
			for ( int i = 0; i < sections.Count; ++i )
			{
				if ( ((AlfaTopicSection)sections[i]).Name == aName )
				{
					return false;
				}
			}

			AlfaTopicSection	sec = new AlfaTopicSection(aName, aShowName);

			sections.Add(sec);
			return true;
		}

		/// <summary>
		/// Adds the item to the section named secName. If that section is absent it is appended,
		/// using secName as its display name. Returns false only when the item name already exists
		/// in that section.
		/// </summary>
		public bool AddItem(String secName, String aName, String aShowName, Image anImage, Object anObj)
		{
			// Is section already there?
			for ( int i = 0; i < sections.Count; ++i )
			{
				AlfaTopicSection	curSec = (AlfaTopicSection)sections[i];
				if ( curSec.Name == secName )
				{
					return curSec.AddItem(aName, aShowName, anImage, anObj);
				}
			}
			AlfaTopicSection	sec = new AlfaTopicSection(secName, secName);
			sections.Add(sec);

			return sec.AddItem(aName, aShowName, anImage, anObj);
		}

		public AlfaTopicSection GetSectionByName(String aName)
		{
			for ( int i = 0; i < sections.Count; ++i )
			{
				AlfaTopicSection	curSec = (AlfaTopicSection)sections[i];
				if ( curSec.Name == aName )
				{
					return curSec;
				}
			}

			return null;
		}

		public void UnselectAll()
		{
			selectedSection = null;
			for ( int i = 0; i < sections.Count; ++i )
			{
				((AlfaTopicSection)sections[i]).UnselectAll();
			}
		}

		public AlfaTopicSection ExpandedSection
		{
			get
			{
				return expandedSection;
			}
			// Only a section already in Sections is stored; any other value, null included, leaves
			// ExpandedSection null.
			set
			{
				expandedSection = null;
				for ( int i = 0; i < sections.Count; ++i )
				{
					if ( ((AlfaTopicSection)sections[i]) == value )
					{
						this.expandedSection = value;
					}
				}
			}
		}
		public AlfaTopicSection SelectedSection
		{
			get
			{
				return selectedSection;
			}
			set
			{
				this.selectedSection = value;
			}
		}

	}

	public class AlfaTopicSection
	{
		private String						name;
		private String						showName;
		private ArrayList						items = new ArrayList();

		public AlfaTopicSection(String aName, String aShowName)
		{
			name		= aName;
			showName	= aShowName;
		}
		public String Name
		{
			get
			{
				return name;
			}
		}
		public String ShowName
		{
			get
			{
				return showName;
			}
		}

		public ArrayList Items
		{
			get
			{
				return items;
			}
		}
		
		/// <summary>
		/// Returns false without adding when the item name is already present.
		/// </summary>
		public bool AddItem(String aName, String aShowName, Image anImage, Object anObj)
		{
			// Is item already there?
			for ( int i = 0; i < items.Count; ++i )
			{
				if ( ((AlfaTopicItem)items[i]).Name == aName )
				{
					return false;
				}
			}

			AlfaTopicItem itm = new AlfaTopicItem(aName, aShowName, anImage, anObj);
			items.Add(itm);

			return true;
		}

		public void UnselectAll()
		{
			for ( int i = 0; i < items.Count; ++i )
			{	
				((AlfaTopicItem)items[i]).Selected = false;
			}
		}

		/// <summary>
		/// The getter returns the first item flagged Selected, or null. The setter flags only the
		/// item equal by reference to value and clears the rest, so null clears all.
		/// </summary>
		public AlfaTopicItem	SelectedItem
		{
			get
			{
				for ( int i = 0; i < items.Count; ++i )
				{
					AlfaTopicItem	itm = (AlfaTopicItem)items[i];
					if ( itm.Selected )
						return itm;
				}
				return null;
			}
			set
			{
				for ( int i = 0; i < items.Count; ++i )
				{
					AlfaTopicItem	itm = (AlfaTopicItem)items[i];
					if ( itm != value )
					{
						itm.Selected = false;
					}
					else
					{
						itm.Selected = true;
					}
				}
			}
		}

		public AlfaTopicItem GetItemByName(String aName)
		{
			for ( int i = 0; i < items.Count; ++i )
			{
				AlfaTopicItem	curItem = (AlfaTopicItem)items[i];
				if ( curItem.Name == aName )
				{
					return curItem;
				}
			}
			return null;
		}

	}

	public class AlfaTopicItem
	{
		private String						name;
		private String						showName;
		private Image							image;
		/// <summary>
		/// Caller-supplied payload, handed back unchanged by AttachedObject.
		/// </summary>
		private Object						attObject;
		private bool							bSelected;

		public AlfaTopicItem(String aName, String aShowName, Image anImage, Object anObj)
		{
			name		= aName;
			showName	= aShowName;
			image		= anImage;
			attObject	= anObj;
		}
		public String Name
		{
			get
			{
				return name;
			}
		}
		public String ShowName
		{
			get
			{
				return showName;
			}
		}
		public Image Image
		{
			get
			{
				return image;
			}
		}
		public Object AttachedObject
		{
			get
			{
				return attObject;
			}
		}

		public bool Selected
		{
			get
			{
				return this.bSelected;
			}
			set
			{
				if ( bSelected != value )
				{
					bSelected = value;
				}
			}
		}

	}


	/// <summary>
	/// Pixel sizes shared by the palette and its rows. SecItemHeight minus ToolboxTopicImage gives
	/// the 4-pixel margin around each row's image.
	/// </summary>
	public class PaletteConstants
	{
		public		static		readonly		int 		SecButtonHeight = 22;
		public		static		readonly		int 		SecItemHeight = 24;
		public		static		readonly		int			ToolboxTopicImage = 20;
		public		static		readonly		int 		PaletteWidth = 140;
		public		static		readonly		Color		SelectedColor = Color.Gainsboro;

	}

}

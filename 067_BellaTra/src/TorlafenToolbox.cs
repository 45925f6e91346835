/*
 * A narrow, left-docked strip of topic panels with a pop-out palette. Each AddTopic appends, at
 * the same index, a panel to topicPanels and an AlfaTopic to topics. Pointing at a panel expands
 * it, collapses the rest, gives the palette that topic and places it beside the strip in the
 * parent. The palette is hidden and removed when the mouse is outside both the strip and the
 * palette. That check runs on MouseLeave of either and on every Application.Idle. Palette
 * selections clear other topics and go out through ItemSelected as a descriptor. Showing the
 * palette needs Parent to be set.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace BellaTra;
public class AlfaToolbox : UserControl {
	private System.ComponentModel.IContainer components;
	private System.Windows.Forms.ImageList toolbarImageList;
	private AlfaToolboxItemSelectedHandler itemSelectedHandler = null;
	private System.Windows.Forms.Panel topicContainerPanel;
	private System.Collections.ArrayList topicPanels = new System.Collections.ArrayList();
	private System.Collections.ArrayList topics = new System.Collections.ArrayList();
	private AlfaToolboxPalettePanel palette = null;
	private AlfaPaletteLocation paletteLocation = AlfaPaletteLocation.Right;

	public AlfaToolbox() {
		InitializeComponent();
		// Setting Width from its designer value of 112 raises OnResize, which lays out the topic
		// container through ProcessSize.
		Dock = DockStyle.Left;
		Width = ToolboxConstants.ToolboxWidth;
		topicContainerPanel.Width = ToolboxConstants.ToolboxTopic;
		MouseLeave += MouseLeftToolboxOrPalette;
		palette = new AlfaToolboxPalettePanel();
		palette.MouseLeave += MouseLeftToolboxOrPalette;
		palette.ItemSelected += OnPaletteItemSelected;
		paletteLocation = AlfaPaletteLocation.Right;
		// This subscribes to a static event, so it must be removed in Dispose, or the application
		// would keep calling into this control.
		Application.Idle += IdleEventHandler;
	}

	protected override void Dispose(bool disposing) {
		Application.Idle -= IdleEventHandler;
		if ( disposing && (components != null) ) {
			components.Dispose();
		}
		base.Dispose(disposing);
	}


	private void InitializeComponent() {
		components = new System.ComponentModel.Container();
		toolbarImageList = new System.Windows.Forms.ImageList(components);
		topicContainerPanel = new System.Windows.Forms.Panel();
		this.SuspendLayout();
		// 
		// toolbarImageList
		// 
		toolbarImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
		toolbarImageList.ImageSize = new System.Drawing.Size(24, 14);
		toolbarImageList.TransparentColor = System.Drawing.Color.Transparent;
		// 
		// topicContainerPanel
		// 
		topicContainerPanel.Location = new System.Drawing.Point(8, 168);
		topicContainerPanel.Name = "topicContainerPanel";
		topicContainerPanel.Size = new System.Drawing.Size(40, 100);
		topicContainerPanel.TabIndex = 0;
		// 
		// TorlafenToolbox
		// 
		BackColor = System.Drawing.Color.OldLace;
		this.Controls.AddRange(new System.Windows.Forms.Control[] {
			this.topicContainerPanel});
		this.Name = "AlfaToolbox";
		this.Size = new System.Drawing.Size(112, 520);
		this.ResumeLayout(false);

	}
	
	public AlfaToolboxItemSelectedHandler ItemSelected {
		get {return itemSelectedHandler;}
		set {itemSelectedHandler = value;}
	}

	public AlfaPaletteLocation PaletteLocation {
		get {return paletteLocation;}
		set {
			paletteLocation = value;
			// The palette is told the side as well, and the topic column is shifted for it.
			palette.PaletteLocation = value;
			ProcessSize();
		}
	}

	public	void Empty() {
		topicContainerPanel.Controls.Clear();
		// Handlers are removed before disposal so the disposed panels hold no reference to this
		// toolbox.
		foreach ( AlfaTopicPanel tp in topicPanels )  {
			tp.MouseEnter -= MouseEnteredTopic;
			tp.Dispose();
		}
		topicPanels.Clear();
		topics.Clear();
	}

	public bool AddTopic(string aName, String showName, Image anImage) {
		// Returns false for a duplicate topic name. The two lists always grow together, so
		// topicPanels.Count indexes topics.
		for ( int i = 0; i < topicPanels.Count; i++ )  {
			if ( ((AlfaTopic) topics[i]).Name == aName )  {
				return false;
			}
		}
		AlfaTopicPanel tpane = new AlfaTopicPanel(showName, anImage);
		tpane.Dock = DockStyle.Top;
		tpane.TabIndex = topicPanels.Count;
		topicPanels.Add(tpane);
		topicContainerPanel.Controls.Add(tpane);
		// Top-docked controls are laid out starting from the end of the collection. Moving each
		// new panel to index 0 docks it last, so panels stack top to bottom in insertion order.
		topicContainerPanel.Controls.SetChildIndex(tpane, 0);
		tpane.MouseEnter += MouseEnteredTopic;
		AlfaTopic topic = new AlfaTopic(aName);
		topics.Add(topic);
		return true;
	}

	public bool AddSection(string aTopicName, string aSectionName, string aSectionShowName) {
		AlfaTopic theTopic = null;
		for ( int i = 0; i < topics.Count; i++ )  {
			AlfaTopic topic = (AlfaTopic) topics[i];
			if ( topic.Name == aTopicName )  {
				theTopic = topic;
				break;
			}
		}
		// Returns false when no topic has the given name. Otherwise the topic's own result is
		// passed through.
		if ( theTopic == null )  {
			return false;
		}
		return theTopic.AddSection(aSectionName, aSectionShowName);
	}

	public bool AddItem(AlfaToolboxItemDescr itDescr) {
		AlfaTopic theTopic = null;
		for ( int i = 0; i < topics.Count; i++ )  {
			AlfaTopic topic = (AlfaTopic) topics[i];
			if (topic.Name == itDescr.TopicName)  {
				theTopic = topic;
				break;
			}
		}
		if ( theTopic == null )  {
			return false;
		}
		return theTopic.AddItem(itDescr.SectionName, itDescr.ItemName, itDescr.ItemShowName, itDescr.ItemImage, itDescr.Object);
	}
	
	/// <summary>
	/// Fills the caller's descriptor from the first topic and section, in list order, that has a
	/// selected item. It returns false and leaves the descriptor untouched when nothing is
	/// selected.
	/// </summary>
	public bool GetSelectedItem(ref AlfaToolboxItemDescr itDescr) {
		for ( int i = 0; i < topics.Count; i++ )  {
			AlfaTopic topic = (AlfaTopic) topics[i];
			for ( int j = 0; j < topic.Sections.Count; j++ )  {
				AlfaTopicSection section = (AlfaTopicSection) topic.Sections[j];
				AlfaTopicItem item = section.SelectedItem;
				if ( item != null )  {
					itDescr.TopicName = topic.Name;
					itDescr.SectionName = section.Name;
					itDescr.ItemName = item.Name;
					itDescr.ItemShowName = item.ShowName;
					itDescr.ItemImage = item.Image;
					itDescr.Object = item.AttachedObject;
					return true;
				}
			}
		}
		return false;
	}

	public void SetSelectedItem(AlfaToolboxItemDescr itDescr) {
		// Every topic is cleared first, so passing null simply clears the selection.
		for (int i = 0; i < topics.Count; i++) {
			((AlfaTopic)topics[i]).UnselectAll();
		}
		if ( itDescr != null )  {
			for ( int i = 0; i < topics.Count; i++ )  {
				AlfaTopic topic = (AlfaTopic) topics[i];
				if ( topic.Name.Equals(itDescr.TopicName) )  {
					for ( int j = 0; j < topic.Sections.Count; j++ )  {
						AlfaTopicSection section = (AlfaTopicSection) topic.Sections[j];
						if ( section.Name.Equals(itDescr.SectionName) )  {
							for ( int k = 0; k < section.Items.Count; k++ )  {
								AlfaTopicItem item = (AlfaTopicItem) section.Items[k];
								if ( item.Name.Equals(itDescr.ItemName) )  {
									// Names are matched exactly. The matching section, item and
									// palette topic are all updated together so the palette shows
									// the selection.
									topic.SelectedSection = section;
									section.SelectedItem = item;
									item.Selected = true;
									palette.CurrentTopic = topic;
								}
							}
						}
					}
				}
			}
		}
	}

	private void MouseEnteredTopic(object sender, EventArgs e) {

		// Collapse all topics, except the one to be painted
		int index = -1;
		for ( int i = 0; i < topicPanels.Count; i++ )  {
			AlfaTopicPanel panel = (AlfaTopicPanel) topicPanels[i];
			if ( panel == sender )  {
				panel.Collapsed = false;
				index = i;
			} else {
				panel.Collapsed = true;
			}
		}

		// Check Palette
		if ( palette.CurrentTopic != (AlfaTopic) topics[index] )  {
			palette.CurrentTopic = (AlfaTopic) topics[index];
		}

		// Display Palette
		SlipOutPalette(palette);
	}

	protected void IdleEventHandler(object sender, EventArgs e) {
		// Rechecks the pointer on each idle, so the palette closes even when neither this control
		// nor the palette receives a MouseLeave.
		MouseLeftToolboxOrPalette(sender, e);
	}

	protected void OnPaletteItemSelected(AlfaTopic aTopic) {
		for ( int i = 0; i < topics.Count; i++ )  {
			AlfaTopic t = (AlfaTopic) topics[i];
			if (t != aTopic)  {
				t.UnselectAll();
			}
		}
		// Other topics are cleared even without a handler. Nothing is reported unless the topic
		// has both a selected section and a selected item.
		if ( itemSelectedHandler != null )  {
			AlfaTopicSection section = aTopic.SelectedSection;
			if ( section == null )  {
				return;
			}
			AlfaTopicItem item = section.SelectedItem;
			if ( item == null )  {
				return;
			}
			AlfaToolboxItemDescr	itDescr = new AlfaToolboxItemDescr(aTopic.Name, section.Name, item.Name,
																		item.ShowName, item.Image,
																		item.AttachedObject);
			itemSelectedHandler(this, new AlfaToolboxSelArgs(itDescr));
		}
	}

	private void MouseLeftToolboxOrPalette(object sender, EventArgs e) {
		// Idle can run during or after disposal, so both this control and its parent are checked
		// first.
		if ( Disposing || IsDisposed )  {
			return;
		}
		if ( Parent == null || Parent.Disposing || Parent.IsDisposed )  {
			return;
		}
		// Bounds and palette.Bounds are both in the parent's coordinates, so the screen position
		// is converted to that space.
		Point pt = (Point) Parent.PointToClient(MousePosition);
		Rectangle rect = Bounds;
		if ( !rect.Contains(pt) )  {
			rect = palette.Bounds;
			if ( !rect.Contains(pt ) )  {
				MouseLeftToolboxAndPalette();
			}
		}
	}

	private void MouseLeftToolboxAndPalette() {
		SlipInPalette(palette);
		// Focus is moved to the toolbox before removal so it is not left on a control that is
		// leaving the form.
		if ( AlfaFocusUtil.FocusInSubcontrols(palette) )  {
			Focus();
		}
		Parent.Controls.Remove(palette);
	}
			
	private void SlipOutPalette(AlfaToolboxPalettePanel pal) {
		int w = pal.MeasureWidth();
		// The palette takes its own measured width and the parent's full height.
		pal.Size = new Size(w, Parent.Height);
		if ( paletteLocation == AlfaPaletteLocation.Right )  {
			Point pt = new Point();
			// For example, a toolbox at x=0 with width 26 puts the palette at x=26. With the left
			// option, the palette ends at the toolbox's left edge.
			pt.X = Location.X + Width;
			pt.Y = Location.Y;
			palette.Location = pt;
		} else {
			Point pt = new Point();
			pt.X = Location.X - w;
			pt.Y = Location.Y;
			palette.Location = pt;
		}
		if ( !Parent.Contains(palette) )  {
			Parent.Controls.Add(palette);
			// Index 0 is the top of the z-order, so the palette is drawn over its siblings.
			Parent.Controls.SetChildIndex(palette, 0);
		}
		pal.Show();
	}

	private void SlipInPalette(AlfaToolboxPalettePanel pal) {
		pal.Hide();
	}

	protected override void OnResize(EventArgs e) {
		base.OnResize(e);
		ProcessSize();
	}

	private void	ProcessSize() {
		if ( paletteLocation == AlfaPaletteLocation.Right )  {
			// With width 26 and topic width 24, the column sits at (0,2) for a right-side palette
			// or (2,2) otherwise. Its height is Height-2, for example 518 for a 520-pixel toolbox.
			topicContainerPanel.Location = new Point(0, ToolboxConstants.ToolboxWidth - ToolboxConstants.ToolboxTopic);
		} else {
			topicContainerPanel.Location = new Point(ToolboxConstants.ToolboxWidth - ToolboxConstants.ToolboxTopic,
														ToolboxConstants.ToolboxWidth - ToolboxConstants.ToolboxTopic);
		}
		topicContainerPanel.Size = new Size(ToolboxConstants.ToolboxTopic,
											Height - (ToolboxConstants.ToolboxWidth - ToolboxConstants.ToolboxTopic));
	}
}

/*
 * A modal picker dialog that shows one or more model classes as root nodes of a tree, each with
 * its properties as child nodes, and lets the user build an ordered list of query properties. The
 * user adds properties by dragging selected tree nodes onto the list box or through a right-click
 * Select entry, then reorders or removes them with the toolbar above the list. The filter decides
 * which properties appear in the tree (CanShow) and which may be added (CanSelect), and it can add
 * extra entries of its own. The selection array is shared state: the tree handlers add to it, the
 * toolbar handlers reorder it, and every change is mirrored into the list box. The OK button is
 * enabled only while that array is non-empty.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using QuanoLix;
using AlfaCore;
using BellaTra;

namespace BellaTra
{
	/// <summary>
	/// Summary description for TorlafenPropertyPickerEx.
	/// </summary>
	public class AlfaPropertyPickerEx : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel pnBottom;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Panel pnTop;

		private System.ComponentModel.IContainer components;

		private AlfaModelSource ms;

		private System.Windows.Forms.ImageList propPickerImageList;
		private System.Windows.Forms.ListBox lbSelection;
		private System.Windows.Forms.Splitter splitter1;
		private MultiSelectTreeview tvProps;
		private System.Windows.Forms.Panel pnSelection;
		/// <summary>
		/// Rebuilt on every right click, so it holds only the entries that fit the node under the
		/// cursor.
		/// </summary>
		private AlfaContextMenu currentContextMenu;

		/// <summary>
		/// Default filter, used only by the constructor that takes no filter argument; the other
		/// constructors replace it.
		/// </summary>
		private AlfaPropPickerFilter filter = new AlfaPropPickerFilter();
		/// <summary>
		/// Keys become the root node captions. Because the list is sorted, roots appear in key
		/// order, and a key that differs from its class name becomes the class alias of that
		/// class's properties.
		/// </summary>
		private SortedList allClasses = new SortedList();
		/// <summary>
		/// Ordered result of the dialog. Its indices match the list box items one to one, which the
		/// up, down and delete handlers rely on.
		/// </summary>
		private AlfaQueryPropArray selection = new AlfaQueryPropArray();

		/*----------------------------------------------------------------*/
		private AlfaPropertyPickerEx()
		{
			// Required for Windows Form Designer support.
			InitializeComponent();

			// This changes all the image list colors to transparent values.
			AlfaImageUtils.MakeImageListTransparent(propPickerImageList);

			// Must run after InitializeComponent, because the toolbar is placed into pnSelection,
			// which that method creates.
			CreateMyControls();

			FormsTr.TranslateControl(this);
		}	//  TorlafenPropertyPickerEx()
		/*-----------------------------------------------------------------
		/*-----------------------------------------------------------------*/
		public AlfaPropertyPickerEx(AlfaModelSource aMs, AlfaClass aClass) :
			this()
		{
			// Both fields must be set before BuildRoot, since BuildChildren passes them to
			// filter.CanShow while filling the tree.
			ms = aMs;

			allClasses.Add(aClass.Name, aClass);
			BuildRoot();
			SetButtons();
		}	//  TorlafenPropertyPickerEx()
		/*-----------------------------------------------------------------*/
		public AlfaPropertyPickerEx(AlfaModelSource aMs, AlfaClass aClass, AlfaPropPickerFilter aFilter) :
			this()
		{
			ms = aMs;
			allClasses.Add(aClass.Name, aClass);

			filter = aFilter;

			BuildRoot();
			SetButtons();
		}	//  TorlafenPropertyPickerEx()
		/*-----------------------------------------------------------------*/
		public AlfaPropertyPickerEx(AlfaModelSource aMs, SortedList aClassArray, AlfaPropPickerFilter aFilter) :
			this()
		{
			ms = aMs;
			// The caller's SortedList is kept as given, not copied into the default one.
			allClasses = aClassArray;

			filter = aFilter;

			// The filter has to be assigned before this call, or the tree would be built with the
			// default filter.
			BuildRoot();
			SetButtons();
		}	//  TorlafenPropertyPickerEx()
		/*-----------------------------------------------------------------
		/*-----------------------------------------------------------------*/
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}	//  Dispose()
		/*-----------------------------------------------------------------*/
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaPropertyPickerEx));
			this.pnBottom = new System.Windows.Forms.Panel();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.pnTop = new System.Windows.Forms.Panel();
			this.tvProps = new BellaTra.MultiSelectTreeview();
			this.propPickerImageList = new System.Windows.Forms.ImageList(this.components);
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.pnSelection = new System.Windows.Forms.Panel();
			this.lbSelection = new System.Windows.Forms.ListBox();
			this.pnBottom.SuspendLayout();
			this.pnTop.SuspendLayout();
			this.pnSelection.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnBottom
			// 
			this.pnBottom.Controls.Add(this.btnOK);
			this.pnBottom.Controls.Add(this.btnCancel);
			this.pnBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnBottom.Location = new System.Drawing.Point(0, 373);
			this.pnBottom.Name = "pnBottom";
			this.pnBottom.Size = new System.Drawing.Size(480, 56);
			this.pnBottom.TabIndex = 0;
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(299, 17);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(390, 17);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 0;
			this.btnCancel.Text = "Cancel";
			// 
			// pnTop
			// 
			this.pnTop.Controls.Add(this.tvProps);
			this.pnTop.Controls.Add(this.splitter1);
			this.pnTop.Controls.Add(this.pnSelection);
			this.pnTop.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnTop.Location = new System.Drawing.Point(0, 0);
			this.pnTop.Name = "pnTop";
			this.pnTop.Size = new System.Drawing.Size(480, 373);
			this.pnTop.TabIndex = 1;
			// 
			// tvProps
			// 
			this.tvProps.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvProps.ImageIndex = 0;
			this.tvProps.ImageList = this.propPickerImageList;
			this.tvProps.Location = new System.Drawing.Point(0, 0);
			this.tvProps.Name = "tvProps";
			this.tvProps.SelectedImageIndex = 0;
			this.tvProps.SelectedNodes = ((System.Collections.Generic.List<System.Windows.Forms.TreeNode>)(resources.GetObject("tvProps.SelectedNodes")));
			this.tvProps.Size = new System.Drawing.Size(480, 258);
			this.tvProps.TabIndex = 2;
			this.tvProps.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.OnBeforeExpand);
			this.tvProps.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnTreeViewMouseDown);
			// 
			// propPickerImageList
			// 
			this.propPickerImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("propPickerImageList.ImageStream")));
			this.propPickerImageList.TransparentColor = System.Drawing.Color.Transparent;
			this.propPickerImageList.Images.SetKeyName(0, "");
			this.propPickerImageList.Images.SetKeyName(1, "");
			this.propPickerImageList.Images.SetKeyName(2, "");
			this.propPickerImageList.Images.SetKeyName(3, "");
			this.propPickerImageList.Images.SetKeyName(4, "");
			this.propPickerImageList.Images.SetKeyName(5, "");
			this.propPickerImageList.Images.SetKeyName(6, "");
			this.propPickerImageList.Images.SetKeyName(7, "");
			this.propPickerImageList.Images.SetKeyName(8, "");
			this.propPickerImageList.Images.SetKeyName(9, "");
			this.propPickerImageList.Images.SetKeyName(10, "");
			this.propPickerImageList.Images.SetKeyName(11, "");
			this.propPickerImageList.Images.SetKeyName(12, "");
			this.propPickerImageList.Images.SetKeyName(13, "");
			this.propPickerImageList.Images.SetKeyName(14, "role.bmp");
			this.propPickerImageList.Images.SetKeyName(15, "indicator.bmp");
			// 
			// splitter1
			// 
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.splitter1.Location = new System.Drawing.Point(0, 258);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(480, 3);
			this.splitter1.TabIndex = 1;
			this.splitter1.TabStop = false;
			// 
			// pnSelection
			// 
			this.pnSelection.Controls.Add(this.lbSelection);
			this.pnSelection.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnSelection.Location = new System.Drawing.Point(0, 261);
			this.pnSelection.Name = "pnSelection";
			this.pnSelection.Size = new System.Drawing.Size(480, 112);
			this.pnSelection.TabIndex = 0;
			// 
			// lbSelection
			// 
			this.lbSelection.AllowDrop = true;
			this.lbSelection.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lbSelection.IntegralHeight = false;
			this.lbSelection.Location = new System.Drawing.Point(0, 0);
			this.lbSelection.Name = "lbSelection";
			this.lbSelection.Size = new System.Drawing.Size(480, 112);
			this.lbSelection.TabIndex = 0;
			this.lbSelection.DragDrop += new System.Windows.Forms.DragEventHandler(this.lbSelection_DragDrop);
			this.lbSelection.DragEnter += new System.Windows.Forms.DragEventHandler(this.lbSelection_DragEnter);
			// 
			// TorlafenPropertyPickerEx
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(480, 429);
			this.Controls.Add(this.pnTop);
			this.Controls.Add(this.pnBottom);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "AlfaPropertyPickerEx";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Properties Browser";
			this.pnBottom.ResumeLayout(false);
			this.pnTop.ResumeLayout(false);
			this.pnSelection.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		/*-----------------------------------------------------------------
		/*-----------------------------------------------------------------*/
		private void CreateMyControls()
		{
			// Two toolbar groups on the selection panel: up and down in the first, delete in the
			// second. Each entry's enabler reads the list box selection, so the buttons follow the
			// highlighted row.
			AlfaMenuToolbar menuToolbar = new AlfaMenuToolbar(pnSelection, false, true);
			AlfaUniEntry entry1 = new AlfaUniEntry("arrowRoot");
			menuToolbar.AddToFirstPart(entry1);

			AlfaUniEntry entry = AlfaMenuManager.CreateUpEntry();
			entry.Handler += new ActionHandler(UpHandler);
			entry.Enabler += new ItemEnabler(UpChanger);
			entry1.AddEntry(entry);

			entry = AlfaMenuManager.CreateDownEntry();
			entry.Handler += new ActionHandler(DownHandler);
			entry.Enabler += new ItemEnabler(DownChanger);
			entry1.AddEntry(entry);

			AlfaUniEntry entry2 = new AlfaUniEntry("operationRoot");
			menuToolbar.AddToFirstPart(entry2);

			entry = AlfaMenuManager.CreateDeleteEntry();
			entry.Handler += new ActionHandler(DeleteHandler);
			entry.Enabler += new ItemEnabler(DeleteChanger);
			entry2.AddEntry(entry);
		}	//	CreateMyControls()
		/*-----------------------------------------------------------------*/
		private void BuildRoot()
		{
			tvProps.BeginUpdate();
			tvProps.Nodes.Clear();
			tvProps.EndUpdate();

			// Each root is built and filled with its property children straight away, so the roots
			// can already be expanded before any BeforeExpand event.
			IDictionaryEnumerator classEnum = allClasses.GetEnumerator();
			while(classEnum.MoveNext())
			{
				tvProps.BeginUpdate();
				TreeNode firstLevelNode = new TreeNode((string) classEnum.Key);
				firstLevelNode.Tag = (AlfaClass) classEnum.Value;
				SetClassNodeImage(firstLevelNode, (AlfaClass) classEnum.Value);
				tvProps.Nodes.Add(firstLevelNode);
				tvProps.EndUpdate();

				BuildChildren(firstLevelNode);
			}
			// A single class is opened at once; with several classes, all roots stay collapsed.
			if(tvProps.Nodes.Count == 1)
				tvProps.Nodes[0].Expand();
		}	//  BuildRoot()
		/*-----------------------------------------------------------------*/
		private void BuildSelectionListBox()
		{
			// The list box items are the AlfaQueryProperty objects themselves, so the order on
			// screen is the order of selection.
			lbSelection.Items.Clear();
			for(int i = 0 ; i < selection.Count ; ++i)
				lbSelection.Items.Add(selection[i]);
		}	//	BuildSelectionListBox()
		/*-----------------------------------------------------------------*/
		private void SetButtons()
		{
			// Up and down do not call this because they leave the count unchanged; add, delete and
			// the Selection setter do.
			btnOK.Enabled = (selection.Count > 0);
		}	//	SetButtons()
		/*-----------------------------------------------------------------*/
		private void BuildChildren(TreeNode aParNode)
		{
			tvProps.BeginUpdate();
			aParNode.Nodes.Clear();

			// Only class nodes get children. A node tagged with a query property is just cleared,
			// which leaves it as a leaf.
			if(aParNode.Tag is AlfaClass)
			{
				AlfaClass aClass = (AlfaClass) aParNode.Tag;
				AlfaPropertyArray props = new AlfaPropertyArray(aClass.GlobalProperties);
				props.Sort();
				// Resulting order: REFSTR first, then MANDATEMASK when the class has mandates,
				// then the global properties in sorted order. The second insert at index 0 pushes
				// MANDATEMASK to position 1.
				if(aClass.HasMandates)
					props.Insert(0, aClass.GetProperty("MANDATEMASK"));
				props.Insert(0, aClass.GetProperty("REFSTR"));

				// Empty for a root whose caption is the class name. For example, a root added
				// under key "X" for a class named "Y" gives its properties the alias "X".
				string defaultClassAlias = "";
				if(aParNode.Text != aClass.Name)
					defaultClassAlias = aParNode.Text;
				for(int i = 0 ; i < props.Count ; ++i)
				{
					AlfaProperty prop = props[i];

					// Reference properties are skipped unless they have reference support. All
					// other types always pass this check.
					if(prop.Type != AlfaValueType.Reference || prop.HasRefSupport)
					{
						AlfaQueryProperty aQueryProp = new AlfaQueryProperty(aClass.Name, prop.Name);
						aQueryProp.ClassAlias = defaultClassAlias;

						if(filter.CanShow(ms, aQueryProp))
						{
							TreeNode propNode = new TreeNode(prop.Name + " (" + prop.Type + ")");
							propNode.Tag = aQueryProp;
							SetPropertyNodeImage(propNode);
							aParNode.Nodes.Add(propNode);
						}
					}
				}

				// Entries supplied by the filter are appended after the model properties and are
				// not checked with CanShow.
				AlfaQueryPropArray additionalEntries = filter.GetAdditionalEntries(ms, aClass, defaultClassAlias, null);
				for(int i = 0 ; i < additionalEntries.Count ; ++i)
				{
					AlfaQueryProperty prop = additionalEntries[i];
					TreeNode propNode = new TreeNode(prop.Name + " (" + prop.Type + ")");
					propNode.Tag = prop;
					SetPropertyNodeImage(propNode);
					aParNode.Nodes.Add(propNode);
				}
			}
			tvProps.EndUpdate();
		}	// BuildChildren()
		/*-----------------------------------------------------------------*/
		private void SetClassNodeImage(TreeNode aNode, AlfaClass aClass)
		{
			// Classes without a table use image 2 and the others use image 3; both indices point
			// into propPickerImageList.
			if(!aClass.HasTable)
			{
				aNode.ImageIndex = 2;
				aNode.SelectedImageIndex = 2;
				return;
			}

			aNode.ImageIndex = 3;
			aNode.SelectedImageIndex = 3;
		}	// SetClassNodeImage
		/*-----------------------------------------------------------------
		/*-----------------------------------------------------------------*/
		private void SetPropertyNodeImage(TreeNode aNode)
		{
			if(aNode.Tag != null)
			{
				AlfaQueryProperty prop = (AlfaQueryProperty) aNode.Tag;

				// A real property takes image 8 and stops here. Otherwise RoleType and Indicator
				// get the role and indicator images (keys at 14 and 15). Any other type keeps the
				// tree's default image 0.
				if(prop.IsProperty)
				{
					aNode.ImageIndex = 8;
					aNode.SelectedImageIndex = 8;
					return;
				}

				if(prop.Type == "RoleType")
				{
					aNode.ImageIndex = 14;
					aNode.SelectedImageIndex = 14;
				}
				if(prop.Type == "Indicator")
				{
					aNode.ImageIndex = 15;
					aNode.SelectedImageIndex = 15;
				}
			}
		}	// SetPropertyNodeImage
		/*-----------------------------------------------------------------
		/*-----------------------------------------------------------------*/
		private void OnBeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			TreeNode parNode = e.Node;
			// Builds the children of every child, so one level below the expanded node is always
			// filled in and those nodes show an expand glyph. BuildChildren clears and rebuilds,
			// so expanding again refreshes them. A child whose Tag is not a TorlafenClass ends up
			// with no children.
			for(int i = 0 ; i < parNode.Nodes.Count ; ++i)
				BuildChildren(parNode.Nodes[i]);
		}	//	OnBeforeExpand()
		/*-----------------------------------------------------------------
		/*-----------------------------------------------------------------*/
		public AlfaQueryPropArray Selection
		{
			get { return selection; }
			// The given array replaces the internal one, so later edits in the dialog change the
			// caller's object. The getter likewise returns the live array, not a copy.
			set
			{
				selection = value;
				BuildSelectionListBox();
				SetButtons();
			}
		}	//	Selection
		/*-----------------------------------------------------------------
		 * 
		 * Context Menu management
		 *
		/*-----------------------------------------------------------------*/
		private void OnTreeViewMouseDown(object sender, MouseEventArgs e)
		{
			// The "Add" operation is allowed only with left mouse click or dragging...
			if(e.Button != MouseButtons.Right)
			{
				// Manage Dragging
				List<AlfaQueryProperty> draggedFields = new List<AlfaQueryProperty>();
				// Pressing the left or middle button with nodes selected starts a copy drag. The
				// dragged list holds only selectable properties that are not in the selection yet,
				// and it may be empty.
				if(tvProps.SelectedNodes.Count > 0)
				{
					foreach(TreeNode curNode in tvProps.SelectedNodes)
					{
						if(curNode.Tag is AlfaQueryProperty)
						{
							AlfaQueryProperty prop = (AlfaQueryProperty) curNode.Tag;
							if(filter.CanSelect(ms, prop))
							{
								// Duplicates are filtered here, at drag start; the drop handler
								// adds whatever the list carries.
								if(selection.FindEqual(prop) == null)
									draggedFields.Add(prop);
							}
						}
					}
					tvProps.DoDragDrop(draggedFields, DragDropEffects.Copy);
				}
				return;
			}
			//...else Right Mouse Button management
			currentContextMenu = new AlfaContextMenu();

			// Clicking on empty space shows no menu at all, not even Collapse All.
			TreeNode currentNode = tvProps.GetNodeAt(e.X, e.Y);
			if(currentNode == null)
			{
				return;
			}

			//...mark as selected the node on wich we are positioned
			tvProps.SelectedNode = currentNode;

			if(currentNode.Tag is AlfaQueryProperty)
			{
				AlfaQueryProperty aQueryProp = (AlfaQueryProperty) currentNode.Tag;

				if(filter.CanSelect(ms, aQueryProp))
				{
					// Select is offered only for a selectable property that has not been picked
					// already; other nodes get just the navigation entry.
					if(selection.FindEqual(aQueryProp) == null)
					{
						AlfaUniEntry addEntry = new AlfaUniEntry("select", true, false, null);
						addEntry.Text = Tr.Translate("Select");
						addEntry.Handler += new ActionHandler(OnSelectPath);
						currentContextMenu.AddEntry(addEntry);
					}
				}
			}
			AddNavigationMenu(currentContextMenu);

			if(currentContextMenu.Entries.Count > 0)
				currentContextMenu.Show(tvProps, new Point(e.X, e.Y));
		}	//	OnTreeViewMouseDown()
		/*-----------------------------------------------------------------*/
		private void OnSelectPath(AlfaUniEntry entry)
		{
			// SelectedNode was set to the right-clicked node before the menu was shown, so this is
			// the node the menu was opened for.
			AlfaQueryProperty prop = (AlfaQueryProperty) tvProps.SelectedNode.Tag;
			if(prop != null)
			{
				selection.Add(prop);
				BuildSelectionListBox();
				SetButtons();
			}
		}	//	OnSelectPath()
		/*-----------------------------------------------------------------*/
		private void AddNavigationMenu(AlfaContextMenu aCntMenu)
		{
			// The separator is added only when a Select entry comes before it, so the menu never
			// starts with a separator.
			if(aCntMenu.Entries.Count > 0)
				aCntMenu.AddEntry(AlfaMenuManager.CreateSeparatorEntry());

			AlfaUniEntry collapseAllEntry = new AlfaUniEntry("collapse", true, false, null);
			collapseAllEntry.Text = Tr.Translate("Collapse All");
			collapseAllEntry.Handler += new ActionHandler(OnCollapseAll);
			aCntMenu.AddEntry(collapseAllEntry);
		}	//	AddNavigationMenu()
		/*-----------------------------------------------------------------*/
		private void OnCollapseAll(AlfaUniEntry entry)
		{
			tvProps.BeginUpdate();
			tvProps.CollapseAll();
			tvProps.EndUpdate();
		}	//  OnCollapseAll()
		/*-----------------------------------------------------------------
		 * 
		 * Up / Down / Delete
		 *
		/*-----------------------------------------------------------------*/
		private void UpHandler(AlfaUniEntry entry)
		{
			// UpChanger enables this entry only for index 1 or higher, so index - 1 is valid. For
			// example, index 2 swaps with 1, and row 1 is then highlighted.
			int index = lbSelection.SelectedIndex;

			AlfaQueryProperty tmpProp = selection[index];
			selection[index]     = selection[index - 1];
			selection[index - 1] = tmpProp;

			BuildSelectionListBox();
			// Rebuilding the list box clears its selection, so the moved item is selected again so
			// that repeated clicks keep moving it.
			lbSelection.SelectedIndex = index - 1;
		}	//  UpHandler()
		/*-----------------------------------------------------------------*/
		private void UpChanger(AlfaUniEntry entry)
		{
			entry.Enabled = (lbSelection.SelectedIndex >= 1);
		}	//	UpChanger()
		/*-----------------------------------------------------------------*/
		private void DownHandler(AlfaUniEntry entry)
		{
			int index = lbSelection.SelectedIndex;

			AlfaQueryProperty tmpProp = selection[index];
			selection[index]     = selection[index + 1];
			selection[index + 1] = tmpProp;

			BuildSelectionListBox();
			lbSelection.SelectedIndex = index + 1;
		}	//  DownHandler()
		/*-----------------------------------------------------------------*/
		private void DownChanger(AlfaUniEntry entry)
		{
			// Enabled from row 0 through Count - 2. With 4 items, rows 0 to 2 can move down and
			// row 3 cannot.
			entry.Enabled = ((lbSelection.SelectedIndex >= 0) && (lbSelection.SelectedIndex < lbSelection.Items.Count - 1));
		}	//	DownChanger()
		/*-----------------------------------------------------------------*/
		private void DeleteHandler(AlfaUniEntry entry)
		{
			int index = lbSelection.SelectedIndex;
			// DeleteChanger ensures a row is selected, so index is never -1 here.
			selection.RemoveAt(index);

			BuildSelectionListBox();
			// The row above the deleted one gets the highlight. Deleting row 0 sets -1, which
			// leaves nothing selected and disables up, down and delete.
			lbSelection.SelectedIndex = index - 1;
			SetButtons();
		}	//  DeleteHandler()
		/*-----------------------------------------------------------------*/
		private void DeleteChanger(AlfaUniEntry entry)
		{
			entry.Enabled = (lbSelection.SelectedIndex != -1);
		}	//	DeleteChanger()
		/*-----------------------------------------------------------------
		 * 
		 * Drag & Drop
		 *
		/*-----------------------------------------------------------------*/
		private void lbSelection_DragEnter(object sender, DragEventArgs e)
		{
			// Only the list type built by the tree's mouse handler is accepted, and only when the
			// source allows exactly Copy, which is what that handler passes.
			if((e.Data.GetDataPresent(typeof(List<AlfaQueryProperty>))) && (e.AllowedEffect == DragDropEffects.Copy))
				e.Effect = DragDropEffects.Copy;
			else e.Effect = DragDropEffects.None;
		}	//	lbSelection_DragEnter()
		/*-----------------------------------------------------------------*/
		private void lbSelection_DragDrop(object sender, DragEventArgs e)
		{
			// Verify that what we are dropping is a field (an TorlafenQueryProperty)
			if(e.Data.GetDataPresent(typeof(List<AlfaQueryProperty>)))
			{
				List<AlfaQueryProperty> draggedProps = (List<AlfaQueryProperty>) e.Data.GetData(typeof(List<AlfaQueryProperty>));
				// An empty drag, started by clicking nodes that cannot be selected, changes
				// nothing and leaves the list box and buttons as they are.
				if(draggedProps.Count > 0)
				{
					foreach(AlfaQueryProperty prop in draggedProps)
					{
						if(prop != null)
							selection.Add(prop);
					}
					BuildSelectionListBox();
					SetButtons();
				}
			}
		}	//	lbSelection_DragDrop()
		/*-----------------------------------------------------------------*/
	}	//	class
}

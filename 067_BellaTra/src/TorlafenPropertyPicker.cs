/*
 * A modal dialog that lets the user choose query properties from one or more classes of a model
 * source. BuildRoot makes one root node per entry of allClasses and fills it with property nodes
 * that pass the filter. OnBeforeExpand then builds the children of the nodes about to be shown.
 * Right-clicking a property node offers Select, which adds it to the selection shown in the list
 * box under the splitter. OK stays disabled while the selection is empty. Each public constructor
 * must set ms, allClasses and filter before BuildRoot, because BuildChildren reads all three.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using AlfaCore;

namespace BellaTra
{
	public class AlfaPropertyPicker: System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel pnBottom;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Panel pnTop;
		private System.ComponentModel.IContainer components = null;
		private	AlfaModelSource ms;
        private System.Windows.Forms.ImageList propPickerImageList;
		private System.Windows.Forms.ListBox lbSelection;
		private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.TreeView tvProps;
		private System.Windows.Forms.Panel pnSelection;
		private	AlfaContextMenu currentContextMenu = null;
		/// <summary>
		/// Default filter, kept when a constructor is given no filter of its own.
		/// </summary>
		private AlfaPropPickerFilter filter = new AlfaPropPickerFilter();
		/// <summary>
		/// Maps the text of a root node to its class; being a SortedList, roots are added in key
		/// order.
		/// </summary>
		private SortedList allClasses = new SortedList();
		private	AlfaQueryPropArray selection = new AlfaQueryPropArray();

		/// <summary>
		/// Shared setup that builds only the controls. ms stays null and the tree stays empty until
		/// a public constructor chains here and fills them.
		/// </summary>
		private AlfaPropertyPicker()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// fix the image list transparency
			AlfaImageUtils.MakeImageListTransparent( propPickerImageList );
			
			// Runs after InitializeComponent because the toolbar is placed on pnSelection, which
			// must already exist.
			CreateMyControls();
			
			FormsTr.TranslateControl(this);	
		}

		public AlfaPropertyPicker(AlfaModelSource	aMs, AlfaClass aClass): this()
		{
			ms = aMs;
			allClasses.Add(aClass.Name,aClass);
			BuildRoot();
			SetButtons();
		}

		public AlfaPropertyPicker(AlfaModelSource	aMs, AlfaClass aClass, AlfaPropPickerFilter aFilter):this()
		{
			ms = aMs;
			allClasses.Add(aClass.Name,aClass);
			filter = aFilter;
			BuildRoot();
			SetButtons();
		}
		
		public AlfaPropertyPicker(AlfaModelSource	aMs, SortedList aClassArray, AlfaPropPickerFilter aFilter): this()
		{
			ms = aMs;
			// The caller's list is used as given. A key that differs from its class's Name becomes
			// the class alias of that root's properties, because BuildChildren compares the node
			// text with the name.
			allClasses = aClassArray;
			filter = aFilter;
			BuildRoot();
			SetButtons();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaPropertyPicker));
            pnBottom = new Panel();
            btnOK = new Button();
            btnCancel = new Button();
            pnTop = new Panel();
            tvProps = new TreeView();
            propPickerImageList = new ImageList(components);
            splitter1 = new Splitter();
            pnSelection = new Panel();
            lbSelection = new ListBox();
            pnBottom.SuspendLayout();
            pnTop.SuspendLayout();
            pnSelection.SuspendLayout();
            SuspendLayout();
            // 
            // pnBottom
            // 
            pnBottom.Controls.Add(btnOK);
            pnBottom.Controls.Add(btnCancel);
            pnBottom.Dock = DockStyle.Bottom;
            pnBottom.Location = new Point(0, 373);
            pnBottom.Name = "pnBottom";
            pnBottom.Size = new Size(480, 56);
            pnBottom.TabIndex = 0;
            // 
            // btnOK
            // 
            btnOK.Anchor = AnchorStyles.Right;
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new Point(299, 17);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(75, 23);
            btnOK.TabIndex = 1;
            btnOK.Text = "OK";
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(390, 17);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 23);
            btnCancel.TabIndex = 0;
            btnCancel.Text = "Cancel";
            // 
            // pnTop
            // 
            pnTop.Controls.Add(tvProps);
            pnTop.Controls.Add(splitter1);
            pnTop.Controls.Add(pnSelection);
            pnTop.Dock = DockStyle.Fill;
            pnTop.Location = new Point(0, 0);
            pnTop.Name = "pnTop";
            pnTop.Size = new Size(480, 373);
            pnTop.TabIndex = 1;
            // 
            // tvProps
            // 
            tvProps.Dock = DockStyle.Fill;
            tvProps.ImageIndex = 0;
            tvProps.ImageList = propPickerImageList;
            tvProps.Location = new Point(0, 0);
            tvProps.Name = "tvProps";
            tvProps.SelectedImageIndex = 0;
            tvProps.Size = new Size(480, 258);
            tvProps.TabIndex = 2;
            tvProps.BeforeExpand += OnBeforeExpand;
            tvProps.MouseDown += OnTreeViewMouseDown;
            // 
            // propPickerImageList
            // 
            propPickerImageList.ImageStream = ((ImageListStreamer)(resources.GetObject("propPickerImageList.ImageStream")));
            propPickerImageList.TransparentColor = Color.Transparent;
            propPickerImageList.Images.SetKeyName(0, "");
            propPickerImageList.Images.SetKeyName(1, "");
            propPickerImageList.Images.SetKeyName(2, "");
            propPickerImageList.Images.SetKeyName(3, "");
            propPickerImageList.Images.SetKeyName(4, "");
            propPickerImageList.Images.SetKeyName(5, "");
            propPickerImageList.Images.SetKeyName(6, "");
            propPickerImageList.Images.SetKeyName(7, "");
            propPickerImageList.Images.SetKeyName(8, "");
            propPickerImageList.Images.SetKeyName(9, "");
            propPickerImageList.Images.SetKeyName(10, "");
            propPickerImageList.Images.SetKeyName(11, "");
            propPickerImageList.Images.SetKeyName(12, "");
            propPickerImageList.Images.SetKeyName(13, "");
            propPickerImageList.Images.SetKeyName(14, "role.bmp");
            propPickerImageList.Images.SetKeyName(15, "indicator.bmp");
            // 
            // splitter1
            // 
            splitter1.Dock = DockStyle.Bottom;
            splitter1.Location = new Point(0, 258);
            splitter1.Name = "splitter1";
            splitter1.Size = new Size(480, 3);
            splitter1.TabIndex = 1;
            splitter1.TabStop = false;
            // 
            // pnSelection
            // 
            pnSelection.Controls.Add(lbSelection);
            pnSelection.Dock = DockStyle.Bottom;
            pnSelection.Location = new Point(0, 261);
            pnSelection.Name = "pnSelection";
            pnSelection.Size = new Size(480, 112);
            pnSelection.TabIndex = 0;
            // 
            // lbSelection
            // 
            lbSelection.Dock = DockStyle.Fill;
            lbSelection.IntegralHeight = false;
            lbSelection.Location = new Point(0, 0);
            lbSelection.Name = "lbSelection";
            lbSelection.Size = new Size(480, 112);
            lbSelection.TabIndex = 0;
            // 
            // TorlafenPropertyPicker
            // 
            AutoScaleBaseSize = new Size(5, 13);
            ClientSize = new Size(480, 429);
            Controls.Add(pnTop);
            Controls.Add(pnBottom);
            Icon = ((Icon)(resources.GetObject("$this.Icon")));
            Name = "AlfaPropertyPicker";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Properties Browser";
            pnBottom.ResumeLayout(false);
            pnTop.ResumeLayout(false);
            pnSelection.ResumeLayout(false);
            ResumeLayout(false);

		}
		#endregion
		
		private void CreateMyControls()
		{
			AlfaMenuToolbar	mtb = new AlfaMenuToolbar(pnSelection,false,true);
			
			// Create navigation menu entries
			AlfaUniEntry	arrowRoot  = new AlfaUniEntry("arrowRoot");
			mtb.AddToFirstPart(arrowRoot);
			AlfaUniEntry	epUp		= AlfaMenuManager.CreateUpEntry();
			epUp.Handler			   += new ActionHandler(UpHandler);
			epUp.Enabler			   += new ItemEnabler(UpChanger);
			arrowRoot.AddEntry(epUp);
			AlfaUniEntry	epDown		= AlfaMenuManager.CreateDownEntry();
			epDown.Handler			   += new ActionHandler(DownHandler);
			epDown.Enabler			   += new ItemEnabler(DownChanger);
			arrowRoot.AddEntry(epDown);
			
			AlfaUniEntry operationRoot = new AlfaUniEntry("operationRoot");
			mtb.AddToFirstPart(operationRoot);
			AlfaUniEntry epDelete = AlfaMenuManager.CreateDeleteEntry();
			epDelete.Handler		+= new ActionHandler(DeleteHandler);
			epDelete.Enabler		+= new ItemEnabler(DeleteChanger);
			operationRoot.AddEntry(epDelete);
		}
		
		/// <summary>
		/// Root nodes get their property children at once; deeper levels are built only when a node
		/// is expanded.
		/// </summary>
		private void BuildRoot()
		{
			tvProps.BeginUpdate();
			tvProps.Nodes.Clear();
			tvProps.EndUpdate();
			IDictionaryEnumerator myEnumerator = allClasses.GetEnumerator();
			while (myEnumerator.MoveNext())
			{
				tvProps.BeginUpdate();
				TreeNode tn = new TreeNode((string)myEnumerator.Key);
				tn.Tag = (AlfaClass)myEnumerator.Value;
				SetClassNodeImage(tn, (AlfaClass)myEnumerator.Value);
				tvProps.Nodes.Add(tn);
				tvProps.EndUpdate();
				BuildChildren(tn);
			}

			// Expanding the single root raises BeforeExpand, so OnBeforeExpand runs for its
			// property nodes too.
			if (tvProps.Nodes.Count == 1)
			{
				tvProps.Nodes[0].Expand();
			}
		}
		
		private void BuildSelectionListBox()
		{
			lbSelection.Items.Clear();
			for (int i = 0; i < selection.Count; i++)
			{
				lbSelection.Items.Add(selection[i]);
			}
		}
		
		private void SetButtons()
		{
			btnOK.Enabled = (selection.Count > 0);
		}
		
		/// <summary>
		/// Only nodes tagged with a TorlafenClass get children. Any other node is just emptied.
		/// </summary>
		private void BuildChildren(TreeNode aParNode)
		{
			tvProps.BeginUpdate();
			aParNode.Nodes.Clear();
			if (aParNode.Tag is AlfaClass)
			{
				AlfaClass cl = (AlfaClass)aParNode.Tag;
				
				// After sorting, REFSTR and possibly MANDATEMASK are inserted at index 0.
				// Inserting MANDATEMASK first and then REFSTR gives the order REFSTR, MANDATEMASK,
				// then the sorted global properties.
				AlfaPropertyArray ap = new AlfaPropertyArray(cl.GlobalProperties);
				ap.Sort();

				if (cl.HasMandates)
				{
					ap.Insert(0, cl.GetProperty("MANDATEMASK"));
				}
				ap.Insert(0, cl.GetProperty("REFSTR"));
				
				// The alias stays empty when the node text equals the class name, for example a
				// root added under its own Name.
				string s = "";
				if (aParNode.Text != cl.Name)
				{
					s = aParNode.Text;
				}
				for (int i=0; i < ap.Count; i++)
				{
					AlfaProperty		prop = (AlfaProperty)ap[i];
					AlfaQueryProperty	qrg  = new AlfaQueryProperty(cl.Name, prop.Name);
					qrg.ClassAlias = s;
					// Only properties in ap go through CanShow. The additional entries below are
					// added as the filter returns them, without that check.
					if (filter.CanShow(ms, qrg))
					{
						TreeNode chnode = new TreeNode(prop.Name+" ("+prop.Type+")");
						chnode.Tag = qrg;
						SetPropertyNodeImage(chnode);
						aParNode.Nodes.Add(chnode);
					}
				}
				// Add links properties
				AlfaQueryPropArray apa = filter.GetAdditionalEntries(ms, cl, s, null);
				for (int i=0; i < apa.Count; i++)
				{
					AlfaQueryProperty	aqp   = (AlfaQueryProperty)apa[i];
					TreeNode		chnode = new TreeNode(aqp.Name+" ("+aqp.Type+")");
					chnode.Tag = aqp;
					SetPropertyNodeImage(chnode);
					aParNode.Nodes.Add(chnode);
				}
			}
			tvProps.EndUpdate();
		}
		
		/// <summary>
		/// Classes without a table get image 2 and classes with one get image 3, both for normal
		/// and selected state.
		/// </summary>
		private void SetClassNodeImage(TreeNode aNode, AlfaClass aClass)
		{
			if ( ! aClass.HasTable)
			{
				aNode.ImageIndex = 2;
				aNode.SelectedImageIndex = 2;
				return;
			}
			aNode.ImageIndex = 3;
			aNode.SelectedImageIndex = 3;
		}
		
		/// <summary>
		/// Plain properties get image 8. Otherwise RoleType gets 14 and Indicator gets 15. Any
		/// other type keeps the tree's default image 0.
		/// </summary>
		private void SetPropertyNodeImage(TreeNode aNode)
		{
			if (aNode.Tag != null)
			{
				AlfaQueryProperty qprop = (AlfaQueryProperty)aNode.Tag;
				if (qprop.IsProperty)
				{
					aNode.ImageIndex = 8;
					aNode.SelectedImageIndex = 8;
					return;
				}
				if (qprop.Type == "RoleType")
				{
					aNode.ImageIndex = 14;
					aNode.SelectedImageIndex = 14;
				}
				if (qprop.Type == "Indicator")
				{
					aNode.ImageIndex = 15;
					aNode.SelectedImageIndex = 15;
				}				
			}
		}
		
		/// <summary>
		/// Fills each child before it becomes visible, so children that have children show an
		/// expand mark. A child not tagged with a class is simply emptied.
		/// </summary>
		private void OnBeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			TreeNode tn = e.Node;
			for (int i=0; i < tn.Nodes.Count; i++)
			{
				BuildChildren(tn.Nodes[i]);
			}
		}
		
		public AlfaQueryPropArray Selection
		{
			get {return selection;}
			// Replacing the selection also rebuilds the list box and updates OK, so callers can
			// preload earlier choices.
			set
			{
				selection = value;
				BuildSelectionListBox();
				SetButtons();
			}
		}
		
		private void OnTreeViewMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button != System.Windows.Forms.MouseButtons.Right)
			{
				return;
			}
			// A new menu is built on each right-click, so its entries always match the node under
			// the mouse.
			currentContextMenu = new AlfaContextMenu();
			TreeNode nd = tvProps.GetNodeAt(e.X, e.Y);
			if (nd == null)
			{
				return;
			}
			tvProps.SelectedNode = nd;
			if (nd.Tag is AlfaQueryProperty)
			{
				AlfaQueryProperty qprop = (AlfaQueryProperty)nd.Tag;
				// Select is offered only when the filter allows it and no equal entry is already
				// selected, which keeps duplicates out of the selection.
				if (filter.CanSelect(ms, qprop) && selection.FindEqual(qprop) == null)
				{
					AlfaUniEntry	entry = new AlfaUniEntry("select", true, false, null);
					entry.Text			  = Tr.Translate("Select");
					entry.Handler			 += new ActionHandler(OnSelectPath);
					currentContextMenu.AddEntry(entry);
				}
			}
			AddNavigationMenu(currentContextMenu);
			// Collapse All is always added, so the menu appears whenever a node was hit.
			if (currentContextMenu.Entries.Count > 0)
			{
				currentContextMenu.Show(tvProps, new Point(e.X, e.Y));
			}
		}
		
		private void OnSelectPath(AlfaUniEntry entry)
		{
			// Relies on the mouse-down handler having made the clicked node the selected node
			// before the menu opened.
			AlfaQueryProperty qprop = (AlfaQueryProperty)tvProps.SelectedNode.Tag;
			if (qprop != null)
			{
				selection.Add(qprop);
				BuildSelectionListBox();
				SetButtons();
			}
		}
		
		private void AddNavigationMenu(AlfaContextMenu aCntMenu)
		{
			// The separator goes in only when a Select entry comes before it.
			if (aCntMenu.Entries.Count > 0)
			{
				aCntMenu.AddEntry(AlfaMenuManager.CreateSeparatorEntry());
			}
			AlfaUniEntry	entry = new AlfaUniEntry("collapse", true, false, null);
			entry.Text			  = Tr.Translate("Collapse All");
			entry.Handler			 += new ActionHandler(OnCollapseAll);
			aCntMenu.AddEntry(entry);
		}
		
		private void OnCollapseAll(AlfaUniEntry entry)
		{
			tvProps.BeginUpdate();
			tvProps.CollapseAll();
			tvProps.EndUpdate();
		}
		
		// - - - - - - - - - - - - - - - - - - - Operations - - - - - - - - - - - - - - - - - - -
		private void UpHandler(AlfaUniEntry entry)
		{
		}
		
		private void UpChanger(AlfaUniEntry entry)
		{
			// Up is enabled only when the selected item is not the first one.
			entry.Enabled = (lbSelection.SelectedIndex > 0);
		}

		private void DownHandler(AlfaUniEntry entry)
		{
		}

		private void DownChanger(AlfaUniEntry entry)
		{
			// Down is enabled only when an item is selected and it is not the last one.
			entry.Enabled = (lbSelection.SelectedIndex >= 0 && lbSelection.SelectedIndex < lbSelection.Items.Count-1);
		}
		
		private void DeleteHandler(AlfaUniEntry entry)
		{
			// Deleting from three items at index 2 leaves two items, so index 2 is out of range
			// and item 1 is selected. Deleting the only item sets the index to -1, which clears
			// the selection.
			int	ind = lbSelection.SelectedIndex;
			selection.RemoveAt(ind);
			BuildSelectionListBox();
			if (ind >= selection.Count)
			{
				ind--;
			}
			lbSelection.SelectedIndex = ind;
			SetButtons();
		}
		
		private void DeleteChanger(AlfaUniEntry entry)
		{
			// Delete is enabled only with a selected item, so DeleteHandler never calls RemoveAt
			// with -1.
			entry.Enabled = (lbSelection.SelectedIndex != -1);
		}
	}
}

/*
 * A dialog for picking query properties of model classes. The constructors fill allClasses, and
 * SetupSearch decides which of them go into foundClasses. BuildRoot turns foundClasses into root
 * nodes of the tree, and BuildChildren fills each class node with its properties, guided by the
 * filter. The user moves properties into the selection list by dragging them or through the
 * right-click Select entry, then reorders or deletes them with the toolbar. OK is enabled only
 * while the selection is non-empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using QuanoLix;
using AlfaCore;

namespace BellaTra
{
  public class AlfaPropertyPickerWithSearch : Form
  {
    private Panel pnBottom;
    private Button btnCancel;
    private Button btnOK;
    private Panel pnTop;
    private IContainer components;
    private AlfaModelSource ms;
    private ImageList propPickerImageList;
    private ListBox lbSelection;
    /// <summary>
    /// Replaced by the constructors that take a filter. It is consulted for root visibility, child
    /// listing, selectability and extra entries.
    /// </summary>
    private AlfaPropPickerFilter filter = new AlfaPropPickerFilter(); //by default we use empty filter

    /// <summary>
    /// Every class the dialog can offer, keyed by display text. Search reads it but never changes
    /// it.
    /// </summary>
    private SortedList<string, AlfaClass> allClasses = new SortedList<string, AlfaClass>();
    /// <summary>
    /// The subset actually shown as roots. BuildRoot reads only this list, so whatever is missing
    /// here is absent from the tree.
    /// </summary>
    private SortedList<string, AlfaClass> foundClasses = new SortedList<string, AlfaClass>();
    private AlfaQueryPropArray selection = new AlfaQueryPropArray();
    private Splitter splitter1;
    private MultiSelectTreeview tvProps;
    private Panel pnSelection;
    private Panel searchPanel;
    private InputSearchControl txtClassesToSearchFor;
    private AlfaContextMenu currentContextMenu;
    /// <summary>
    /// Search is offered only when there are more than this many classes. With three or fewer, all
    /// classes are shown and the search panel is hidden.
    /// </summary>
    private const int minClassCountForSearch = 3;
    private const int minSearchTextLength = 3;
    /// <summary>
    /// Assigned only when the search panel stays visible, which is the only case where onSearch can
    /// be triggered.
    /// </summary>
    private CompareInfo compareInfo;

    /// <summary>
    /// Assigning a new array also refreshes the list box and the OK button, so callers can preload
    /// an existing selection.
    /// </summary>
    public AlfaQueryPropArray Selection
    {
      get { return selection; }
      set
      {
        selection = value;
        BuildSelectionListBox();
        SetButtons();
      }
    }


    /// <summary>
    /// Builds the UI only. Each public constructor chains here and then sets the model source,
    /// classes and filter before building the tree.
    /// </summary>
    private AlfaPropertyPickerWithSearch()
    {
      this.InitializeComponent();
      AlfaImageUtils.MakeImageListTransparent(propPickerImageList);

      this.CreateMyControls();

      this.txtClassesToSearchFor.OnSearch = this.onSearch;
      this.txtClassesToSearchFor.Placeholder = Tr.Translate("3 or more symbols of class name/caption");

      // this will cause automatic afterstart translation
      FormsTr.TranslateControl(this);
    }

    public AlfaPropertyPickerWithSearch(AlfaModelSource aMs, AlfaClass aClass, string aClassCaption = null) : this()
    {
      this.ms = aMs;
      // The display key becomes the root node's text. When a caption differs from the class name,
      // BuildChildren uses that text as the class alias of every query property.
      string displayClassName = aClassCaption ?? aClass.Name;
      this.allClasses.Add(displayClassName, aClass);

      // Must run before BuildRoot, because BuildRoot reads foundClasses, which SetupSearch fills
      // in the small-list case.
      this.SetupSearch();
      this.BuildRoot();
      this.SetButtons();
    }

    public AlfaPropertyPickerWithSearch(AlfaModelSource aMs, AlfaClass aClass, AlfaPropPickerFilter aFilter, string aClassCaption = null) : this()
    {
      this.ms = aMs;
      string displayClassName = aClassCaption ?? aClass.Name;
      this.allClasses.Add(displayClassName, aClass);
      this.filter = aFilter;

      this.SetupSearch();
      this.BuildRoot();
      this.SetButtons();
    }

    public AlfaPropertyPickerWithSearch(AlfaModelSource aMs, SortedList<string, AlfaClass> aClassArray, AlfaPropPickerFilter aFilter) : this()
    {
      this.ms = aMs;
      this.allClasses = aClassArray;
      this.filter = aFilter;

      this.SetupSearch();
      this.BuildRoot();
      this.SetButtons();
    }

    /// <summary>
    /// With more than three classes, foundClasses stays empty here, so the tree is blank until the
    /// user searches. For example, five classes give an empty tree, while two classes are both
    /// shown at once.
    /// </summary>
    private void SetupSearch()
    {
      if (this.allClasses.Count <= minClassCountForSearch)
      {
        this.foundClasses = new SortedList<string, AlfaClass>(this.allClasses);
        this.searchPanel.Visible = false;
      }
      else
      {
        this.compareInfo = this.ms.CurrentCulture.CompareInfo;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = (IContainer) new System.ComponentModel.Container();
      ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof (AlfaPropertyPickerWithSearch));
      this.pnBottom = new System.Windows.Forms.Panel();
      this.btnOK = new System.Windows.Forms.Button();
      this.btnCancel = new System.Windows.Forms.Button();
      this.pnTop = new System.Windows.Forms.Panel();
      this.splitter1 = new System.Windows.Forms.Splitter();
      this.pnSelection = new System.Windows.Forms.Panel();
      this.lbSelection = new System.Windows.Forms.ListBox();
      this.tvProps = new MultiSelectTreeview();
      this.propPickerImageList = new System.Windows.Forms.ImageList(this.components);
      this.searchPanel = new System.Windows.Forms.Panel();
      this.txtClassesToSearchFor = new InputSearchControl();
      this.pnBottom.SuspendLayout();
      this.pnTop.SuspendLayout();
      this.pnSelection.SuspendLayout();
      this.searchPanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // pnBottom
      // 
      this.pnBottom.Controls.Add((Control) this.btnOK);
      this.pnBottom.Controls.Add((Control) this.btnCancel);
      this.pnBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.pnBottom.Location = new System.Drawing.Point(0, 373);
      this.pnBottom.Name = "pnBottom";
      this.pnBottom.Size = new System.Drawing.Size(480, 56);
      this.pnBottom.TabIndex = 0;
      // 
      // btnOK
      // 
      this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      this.btnOK.DialogResult = DialogResult.OK;
      this.btnOK.Location = new System.Drawing.Point(299, 17);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(75, 23);
      this.btnOK.TabIndex = 1;
      this.btnOK.Text = "OK";
      // 
      // btnCancel
      // 
      this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      this.btnCancel.DialogResult = DialogResult.Cancel;
      this.btnCancel.Location = new System.Drawing.Point(390, 17);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(75, 23);
      this.btnCancel.TabIndex = 0;
      this.btnCancel.Text = "Cancel";
      // 
      // pnTop
      // 
      this.pnTop.Controls.Add((Control) this.splitter1);
      this.pnTop.Controls.Add((Control) this.pnSelection);
      this.pnTop.Controls.Add((Control) this.tvProps);
      this.pnTop.Dock = System.Windows.Forms.DockStyle.Fill;
      this.pnTop.Location = new System.Drawing.Point(0, 47);
      this.pnTop.Name = "pnTop";
      this.pnTop.Size = new System.Drawing.Size(480, 326);
      this.pnTop.TabIndex = 1;
      // 
      // splitter1
      // 
      this.splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.splitter1.Location = new System.Drawing.Point(0, 211);
      this.splitter1.Name = "splitter1";
      this.splitter1.Size = new System.Drawing.Size(480, 3);
      this.splitter1.TabIndex = 1;
      this.splitter1.TabStop = false;
      // 
      // pnSelection
      // 
      this.pnSelection.Controls.Add((Control) this.lbSelection);
      this.pnSelection.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.pnSelection.Location = new System.Drawing.Point(0, 214);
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
      // tvProps
      // 
      this.tvProps.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tvProps.ImageIndex = 0;
      this.tvProps.ImageList = this.propPickerImageList;
      this.tvProps.Location = new System.Drawing.Point(0, 0);
      this.tvProps.Name = "tvProps";
      this.tvProps.SelectedImageIndex = 0;
      this.tvProps.SelectedNodes = (List<TreeNode>) resources.GetObject("tvProps.SelectedNodes");
      this.tvProps.Size = new System.Drawing.Size(480, 326);
      this.tvProps.TabIndex = 2;
      this.tvProps.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.OnBeforeExpand);
      this.tvProps.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnTreeViewMouseDown);
      // 
      // propPickerImageList
      // 
      this.propPickerImageList.ImageStream = (ImageListStreamer) resources.GetObject("propPickerImageList.ImageStream");
      this.propPickerImageList.TransparentColor = Color.Transparent;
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
      // searchPanel
      // 
      this.searchPanel.Controls.Add((Control) this.txtClassesToSearchFor);
      this.searchPanel.Dock = System.Windows.Forms.DockStyle.Top;
      this.searchPanel.Location = new System.Drawing.Point(0, 0);
      this.searchPanel.Name = "searchPanel";
      this.searchPanel.Size = new System.Drawing.Size(480, 47);
      this.searchPanel.TabIndex = 2;
      // 
      // txtClassesToSearchFor
      // 
      this.txtClassesToSearchFor.BackColor = Color.Transparent;
      this.txtClassesToSearchFor.Location = new System.Drawing.Point(3, 12);
      this.txtClassesToSearchFor.Name = "txtClassesToSearchFor";
      this.txtClassesToSearchFor.Placeholder = "";
      this.txtClassesToSearchFor.Size = new System.Drawing.Size(462, 21);
      this.txtClassesToSearchFor.TabIndex = 0;
      // 
      // TorlafenPropertyPickerWithSearch
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(480, 429);
      this.Controls.Add((Control) this.pnTop);
      this.Controls.Add((Control) this.pnBottom);
      this.Controls.Add((Control) this.searchPanel);
      this.Name = "AlfaPropertyPickerWithSearch";
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "Properties Browser";
      this.pnBottom.ResumeLayout(false);
      this.pnTop.ResumeLayout(false);
      this.pnSelection.ResumeLayout(false);
      this.searchPanel.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Attaches a toolbar to the selection panel. Each entry's Enabler callback reads the list box
    /// selection to decide whether Up, Down or Delete is usable.
    /// </summary>
    private void CreateMyControls()
    {
      // menu bar for selection control
      AlfaMenuToolbar bar = new AlfaMenuToolbar(this.pnSelection, false, true);
      // edit parts
      AlfaUniEntry editPart = new AlfaUniEntry("arrowRoot");
      bar.AddToFirstPart(editPart);
      // up
      AlfaUniEntry entry = AlfaMenuManager.CreateUpEntry();
      entry.Handler += new ActionHandler(this.UpHandler);
      entry.Enabler += new ItemEnabler(this.UpChanger);
      editPart.AddEntry(entry);
      // down
      entry = AlfaMenuManager.CreateDownEntry();
      entry.Handler += new ActionHandler(this.DownHandler);
      entry.Enabler += new ItemEnabler(this.DownChanger);
      editPart.AddEntry(entry);
      // operation part
      AlfaUniEntry operationPart = new AlfaUniEntry("operationRoot");
      bar.AddToFirstPart(operationPart);
      // delete
      entry = AlfaMenuManager.CreateDeleteEntry();
      entry.Handler += new ActionHandler(this.DeleteHandler);
      entry.Enabler += new ItemEnabler(this.DeleteChanger);
      operationPart.AddEntry(entry);
    }


    /// <summary>
    /// Rebuilds the whole tree from foundClasses, skipping classes the filter rejects. Children are
    /// built right away so each root shows an expand marker before it is opened.
    /// </summary>
    private void BuildRoot()
    {
      // first clear the tree and then (re)build it
      this.tvProps.BeginUpdate();
      this.tvProps.Nodes.Clear();
      this.tvProps.EndUpdate();

      foreach(KeyValuePair<string, AlfaClass> pair in this.foundClasses.Where((e) => filter.CanShow(e.Value)))
      {
        this.tvProps.BeginUpdate();
        TreeNode node = new TreeNode(pair.Key);
        node.Tag = pair.Value;
        this.SetClassNodeImage(node, pair.Value);
        this.tvProps.Nodes.Add(node);
        this.tvProps.EndUpdate();
        this.BuildChildren(node);
      }

      // auto-expand if a single root node
      if (this.tvProps.Nodes.Count == 1)
      {
        this.tvProps.Nodes[0].Expand();
      }
    }

    private void BuildSelectionListBox()
    {
      this.lbSelection.Items.Clear();
      for (int i = 0; i < this.selection.Count; i++)
        this.lbSelection.Items.Add((object) this.selection[i]);
    }

    private void SetButtons()
    {
      // OK is enabled if the selection  array is not empty
      this.btnOK.Enabled = this.selection.Count > 0;
    }

    /// <summary>
    /// Clears the previous results first, so text shorter than three characters leaves the tree
    /// empty rather than showing everything. Matching is an ordinal, case-insensitive substring
    /// test on the display key. For example, "ord" matches both "Order" and "PurchaseRecord".
    /// </summary>
    private void onSearch(object sender, string aStr)
    {
      // first clear search results
      this.foundClasses.Clear();
      if (aStr.Length >= minSearchTextLength)
      {
        // linear search :(
        foreach (KeyValuePair<string, AlfaClass> pair in this.allClasses.Where((e) => this.compareInfo.IndexOf(e.Key, aStr, CompareOptions.OrdinalIgnoreCase) >= 0))
        {
          this.foundClasses.Add(pair.Key, pair.Value);
        }
      }

      this.BuildRoot();
      this.SetButtons();
    }

    /// <summary>
    /// Clears and rebuilds the child nodes of one node. Only class nodes get children. For property
    /// nodes the existing children are cleared and nothing is added, so they stay leaves.
    /// </summary>
    private void BuildChildren(TreeNode aParNode)
    {
      this.tvProps.BeginUpdate();
      aParNode.Nodes.Clear();
      if (aParNode.Tag is AlfaClass)
      {
        AlfaClass classAnchor = (AlfaClass) aParNode.Tag;
        string classNameOrAlias = classAnchor.Name;
        // In this branch, node text and tags come entirely from the filter, and the class-property
        // traversal and additions below are skipped.
        if (this.filter.CanProvideProperetiesList) // when filter can provide list of properties - just add it
        {
            foreach (KeyValuePair<string, AlfaQueryProperty> pair in this.filter.GetEligibleClassProperties(this.ms, classAnchor, classNameOrAlias))
            {
                var node = new TreeNode(pair.Key) { Tag = pair.Value };
                this.SetPropertyNodeImage(node);
                aParNode.Nodes.Add(node);
            }
        } else { // otherwise - traverse (else statement)
            // Works on a sorted copy, so the inserts below do not change the class's own property
            // list.
            AlfaPropertyArray classProps = new AlfaPropertyArray(classAnchor.GlobalProperties);
            classProps.Sort();

            // append root mandate
            if (classAnchor.HasMandates)
                classProps.Insert(0, classAnchor.GetProperty("MANDATEMASK"));

            // append reference str always ?
            classProps.Insert(0, classAnchor.GetProperty("REFSTR"));

            string alias = "";
            // The alias is set only when the root text is a caption other than the class name.
            // Otherwise it stays empty.
            if (aParNode.Text != classAnchor.Name)
                alias = aParNode.Text;

            for (int i = 0; i < classProps.Count; i++)
            {
                AlfaProperty prop = classProps[i];
                // for now skip string arrays
                if (prop.Type == AlfaValueType.StringArray && !prop.HasRefSupport)
                    continue;
                AlfaQueryProperty queryProp = new AlfaQueryProperty(classAnchor.Name, prop.Name);
                queryProp.ClassAlias = alias;

                // filter only those that are properties or roles
                // also filter relationship if it is not a referene
                // all mandates must be added by filter too
                if (this.filter.CanShow(this.ms, queryProp))
                {
                    // The display text appends the value type in parentheses. For example, a
                    // property Amount of type Decimal shows as "Amount (Decimal)".
                    TreeNode node = new TreeNode(prop.Name + " (" + prop.Type.ToString() + ")");
                    node.Tag = queryProp;
                    this.SetPropertyNodeImage(node);
                    aParNode.Nodes.Add(node);
                }
            }


            // get additional entries
            AlfaQueryPropArray additions = this.filter.GetAdditionalEntries(this.ms, classAnchor, alias, null);
            for(int i = 0; i < additions.Count; i ++)
            {
                AlfaQueryProperty symbol = additions[i];
                TreeNode node = new TreeNode(symbol.Name + " (" + symbol.Type + ")");
                node.Tag = symbol;
                this.SetPropertyNodeImage(node);
                aParNode.Nodes.Add(node);
            }
        }
      }
      this.tvProps.EndUpdate();
    }

    /// <summary>
    /// Picks image 2 for classes without a table and image 3 for classes with one.
    /// </summary>
    private void SetClassNodeImage(TreeNode aNode, AlfaClass aClass)
    {
      if (aClass.HasTable == false)
      {
        aNode.ImageIndex = 2;
        aNode.SelectedImageIndex = 2;
      }
      else
      {
        aNode.ImageIndex = 3;
        aNode.SelectedImageIndex = 3;
      }
    }

    /// <summary>
    /// Property nodes get image 8. Role types and indicators get the images keyed role.bmp and
    /// indicator.bmp. Any other non-property keeps the tree's default image 0.
    /// </summary>
    private void SetPropertyNodeImage(TreeNode aNode)
    {
      if (aNode.Tag != null)
      {
        // special case for references
        AlfaQueryProperty queryProp = (AlfaQueryProperty) aNode.Tag;
        if (queryProp.IsProperty)
        {
          aNode.ImageIndex = 8;
          aNode.SelectedImageIndex = 8;
        }
        else
        {
          if (queryProp.Type == "RoleType")
          {
            aNode.ImageIndex = 14;
            aNode.SelectedImageIndex = 14;
          }
          if (queryProp.Type == "Indicator")
          {
            aNode.ImageIndex = 15;
            aNode.SelectedImageIndex = 15;
          }
        }
      }
    }

    /// <summary>
    /// Builds the children of the expanding node's children, which keeps the tree populated one
    /// level ahead of what is visible.
    /// </summary>
    private void OnBeforeExpand(object sender, TreeViewCancelEventArgs e)
    {
      TreeNode node = e.Node;
      for (int i = 0; i < node.Nodes.Count; i++)
        this.BuildChildren(node.Nodes[i]);
    }

    /// <summary>
    /// A non-right click starts a copy drag of the selected nodes that the filter allows and that
    /// are not already selected. A right click instead builds a fresh context menu for the node
    /// under the cursor.
    /// </summary>
    private void OnTreeViewMouseDown(object sender, MouseEventArgs e)
    {
      if (e.Button != MouseButtons.Right)
      {
        List<AlfaQueryProperty> paths = new List<AlfaQueryProperty>();
        // add possibility to drag selection items
        if (this.tvProps.SelectedNodes.Count > 0)
        {
          foreach (TreeNode node in this.tvProps.SelectedNodes)
          {
            if (node.Tag is AlfaQueryProperty)
            {
              AlfaQueryProperty queryProp = (AlfaQueryProperty) node.Tag;
              // arrity and entity check
              if (this.filter.CanSelect((AlfaModelSource) this.ms, queryProp) &&
                  this.selection.FindEqual(queryProp) == null)
              {
                paths.Add(queryProp);
              }
            }
          }

          // The drag starts whenever nodes are selected, even if none of them passed the checks,
          // in which case an empty list is dragged.
          this.tvProps.DoDragDrop((object) paths, DragDropEffects.Copy);
        }
      }
      else
      {
        // context menu
        this.currentContextMenu = new AlfaContextMenu();

        // find the node under the cursor
        TreeNode node = this.tvProps.GetNodeAt(e.X, e.Y);
        if (node == null)
          return;
        // select the node - required by context menu
        this.tvProps.SelectedNode = node;
        if (node.Tag is AlfaQueryProperty)
        {
          AlfaQueryProperty queryProp = (AlfaQueryProperty) node.Tag;
          if (this.filter.CanSelect((AlfaModelSource) this.ms, queryProp) &&
              this.selection.FindEqual(queryProp) == null)
          {
            AlfaUniEntry entry = new AlfaUniEntry("select", true, false);
            entry.Text = Tr.Translate("Select");
            entry.Handler += new ActionHandler(this.OnSelectPath);
            this.currentContextMenu.AddEntry(entry);
          }
        }

        // now add navigation functionality - this includes collapse
        this.AddNavigationMenu(this.currentContextMenu);

        // now show it
        if (this.currentContextMenu.Entries.Count > 0)
          this.currentContextMenu.Show((Control) this.tvProps, new Point(e.X, e.Y));
      }
    }

    /// <summary>
    /// Adds the right-clicked property and refreshes the list and the OK button. The eligibility
    /// and duplicate checks were already made when the entry was offered.
    /// </summary>
    private void OnSelectPath(AlfaUniEntry entry)
    {
      // we need a valid selected 
      AlfaQueryProperty queryProp = (AlfaQueryProperty) this.tvProps.SelectedNode.Tag;
      if (queryProp != null)
      {
        this.selection.Add(queryProp);
        this.BuildSelectionListBox();
        this.SetButtons();
      }
    }

    /// <summary>
    /// A separator is added only when a Select entry precedes it, so the menu never starts with
    /// one.
    /// </summary>
    private void AddNavigationMenu(AlfaContextMenu aCntMenu)
    {
      // check if navigation menu should be shown
      if (aCntMenu.Entries.Count > 0)
        aCntMenu.AddEntry(AlfaMenuManager.CreateSeparatorEntry());

      AlfaUniEntry entry = new AlfaUniEntry("collapse", true, false);
      entry.Text = Tr.Translate("Collapse All");
      entry.Handler += new ActionHandler(this.OnCollapseAll);
      aCntMenu.AddEntry(entry);
    }

    private void OnCollapseAll(AlfaUniEntry entry)
    {
      this.tvProps.BeginUpdate();
      this.tvProps.CollapseAll();
      this.tvProps.EndUpdate();
    }

    /// <summary>
    /// Swaps the chosen item with the one above it, rebuilds the list, and moves the highlight
    /// along so repeated clicks keep moving the same item. UpChanger keeps the index at 1 or
    /// higher.
    /// </summary>
    private void UpHandler(AlfaUniEntry entry)
    {
      int index = this.lbSelection.SelectedIndex;
      AlfaQueryProperty sep = this.selection[index];
      this.selection[index] = this.selection[index - 1];
      this.selection[index - 1] = sep;

      this.BuildSelectionListBox();
      this.lbSelection.SelectedIndex = index - 1;
    }

    private void UpChanger(AlfaUniEntry entry)
    {
      entry.Enabled = this.lbSelection.SelectedIndex >= 1;
    }

    /// <summary>
    /// Mirror of UpHandler. DownChanger ensures there is an item below, for example allowing
    /// indices 0 and 1 of a three-item list.
    /// </summary>
    private void DownHandler(AlfaUniEntry entry)
    {
      int index = this.lbSelection.SelectedIndex;
      AlfaQueryProperty sep = this.selection[index];
      this.selection[index] = this.selection[index + 1];
      this.selection[index + 1] = sep;

      this.BuildSelectionListBox();
      this.lbSelection.SelectedIndex = index + 1;
    }

    private void DownChanger(AlfaUniEntry entry)
    {
      entry.Enabled = this.lbSelection.SelectedIndex >= 0 &&
                      this.lbSelection.SelectedIndex < this.lbSelection.Items.Count - 1;
    }

    /// <summary>
    /// After a removal the highlight moves to the previous item. Deleting the first item gives
    /// index -1, which leaves nothing selected. SetButtons disables OK once the list is empty.
    /// </summary>
    private void DeleteHandler(AlfaUniEntry entry)
    {
      int index = this.lbSelection.SelectedIndex;
      this.selection.RemoveAt(index);
      this.BuildSelectionListBox();
      this.lbSelection.SelectedIndex = index - 1;
      SetButtons();
    }

    private void DeleteChanger(AlfaUniEntry entry)
    {
      entry.Enabled = this.lbSelection.SelectedIndex != -1;
    }

    private void lbSelection_DragEnter(object sender, DragEventArgs e)
    {
      // A drop is accepted only when the source allows exactly Copy and carries a List of
      // TorlafenQueryProperty, which is what the tree drag produces.
      if (e.Data.GetDataPresent(typeof(List<AlfaQueryProperty>)) && e.AllowedEffect == DragDropEffects.Copy)
        e.Effect = DragDropEffects.Copy;
      else
        e.Effect = DragDropEffects.None;
    }

    /// <summary>
    /// Appends every non-null dropped property in order. Duplicates are not checked here, because
    /// the drag source already excluded properties that were selected when the drag began.
    /// </summary>
    private void lbSelection_DragDrop(object sender, DragEventArgs e)
    {
      if (e.Data.GetDataPresent(typeof(List<AlfaQueryProperty>)))
      {
        List<AlfaQueryProperty> paths = (List<AlfaQueryProperty>) e.Data.GetData(typeof(List<AlfaQueryProperty>));
        if (paths.Count > 0)
        {
          foreach (AlfaQueryProperty queryPropPath in paths)
            if (queryPropPath != null)
              this.selection.Add(queryPropPath);

          this.BuildSelectionListBox();
          SetButtons();
        }
      }
    }
  }
}

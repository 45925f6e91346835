/*
 * A WinForms panel that hosts the visual editor for one view definition. It stacks a design panel
 * over a control panel inside a scrolling container and adds a tool strip whose buttons depend on
 * the view's kind and on whether the user is a developer. It also keeps a list of background
 * bitmaps that is looked up by DesignControlBackImage. The design panel does the editing work.
 * This class sizes the panels from the view definition, forwards keys, focus and clicks to the
 * design panel, and raises DesignViewEvent so listeners learn which view and control are selected.
 */
using System;
using System.Drawing;
using System.IO;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using FlexCel.Core;

using BellaTra;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace AlfaDesign
{
  public class AlfaViewDesigner : Panel, BellaTra.IDesignWindow
  {
    /// <summary>
    /// Scrolling container that fills this control; it holds the design panel and the control panel
    /// at the same origin.
    /// </summary>
    private System.Windows.Forms.Panel mainPanel;
    
    private AlfaCore.AlfaModelSource ms;
    private QuanoLix.AlfaViewDef viewDef;
    /// <summary>
    /// Filled by the constructor in a fixed order, with one entry per resource and null where a
    /// resource is missing, so each position stays where GetBackgroundImage expects it.
    /// </summary>
    private ArrayList backgroundImages = new ArrayList();
    private BellaTra.AlfaDesignManager designManager;
    private AlfaViewDesignPanel designPanel;
    private AlfaViewDesignControlPanel controlPanel;
    
    private System.Windows.Forms.ImageList imageListToolBox;
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Raised only through CallEvents.
    /// </summary>
    public event AlfaDesignViewHandler DesignViewEvent;
    public AlfaDesignViewHandler DesignGoToDefEvent;
    
    /// <summary>
    /// Starts at 2; setting GridSize repaints the design panel.
    /// </summary>
    private int gridSize = 2;
    
    /// <summary>
    /// Only read and written through BaseObject here.
    /// </summary>
    protected AlfaCore.DesignObjectInfo baseObject;
    
    public AlfaViewDesigner(BellaTra.AlfaDesignManager aDesignManager, QuanoLix.AlfaViewDef aViewDef)
    {
      // ms is taken from the manager before anything else, because CreateToolbar, called later in
      // this constructor, checks ms.ExpandManager.IsDeveloper.
      this.ms = aDesignManager.ModelSource;
      this.viewDef = aViewDef;

      // InitializeComponent fills imageListToolBox, which the toolbar builders index into, so it
      // must run before CreateToolbar.
      InitializeComponent();
      
      this.designManager  = aDesignManager;
      
      mainPanel = new System.Windows.Forms.Panel();
      mainPanel.SuspendLayout();
      this.SuspendLayout();
      
      mainPanel.Size = new System.Drawing.Size(704, 560);
      mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      mainPanel.BackColor = System.Drawing.Color.Transparent;
      mainPanel.AutoScroll = true;
      mainPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MainPanelMouseDown);
      
      // Both panels start at 704 by 560 at the origin; ShowContent and Rescan later resize them to
      // the view definition.
      designPanel = new AlfaViewDesignPanel(this);
      designPanel.Dock = System.Windows.Forms.DockStyle.None;
      designPanel.Size = new System.Drawing.Size(704, 560);
      designPanel.Location = new System.Drawing.Point(0, 0);
      
      controlPanel = new AlfaViewDesignControlPanel(this);
      controlPanel.Dock = System.Windows.Forms.DockStyle.None;
      controlPanel.Size = new System.Drawing.Size(704, 560);
      controlPanel.Location = new System.Drawing.Point(0, 0);
      controlPanel.BackColor = System.Drawing.Color.Transparent;
      controlPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      // This colour replaces the Transparent set two lines above; ShowContent may replace it again
      // with a widget view's own colour.
      controlPanel.BackColor = AlfaGuiScheme.CurrentScheme.EditorBackColor;
      // Gives the design panel a reference to the control panel that shares its position and size.
      designPanel.ControlPanel = controlPanel;
      
      this.Dock = System.Windows.Forms.DockStyle.Fill;
      this.Font = AlfaGuiScheme.CurrentScheme.ViewFont.CreateFont();

      // Because it is added first, designPanel sits at index 0 of mainPanel's controls and so in
      // front of controlPanel.
      mainPanel.Controls.Add(designPanel);
      mainPanel.Controls.Add(controlPanel);
      
      this.Controls.Add(mainPanel);
      
      // CreateToolbar needs designPanel, whose handler it wires to every button, and viewDef, so
      // it runs after both exist. It adds the strip to this control after mainPanel. WinForms
      // docks from the end of the collection first, so the strip, docked to the top by default,
      // claims its edge before mainPanel fills the rest.
      CreateToolbar();
      
      mainPanel.ResumeLayout(false);
      this.ResumeLayout(false);

      // Resource lookups go to the assembly running this code; a name that doesn't exactly match
      // an embedded resource yields a null stream.
      System.Reflection.Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();

      // Each lookup appends exactly one entry, a Bitmap or null, so the thirteen entries keep
      // their order: index 0 is BrowserBack and index 12 is TimePickerBack.
      Stream myStream = myAssembly.GetManifestResourceStream("ZalsaLio.Resources.BrowserBack.bmp");
      if (myStream != null) 
        backgroundImages.Add(new Bitmap(myStream));
      else
        backgroundImages.Add(null);

      myStream = myAssembly.GetManifestResourceStream("ZalsaLio.Resources.TreeBack.bmp");
      if (myStream != null) 
        backgroundImages.Add(new Bitmap(myStream));
      else
        backgroundImages.Add(null);

      myStream = myAssembly.GetManifestResourceStream("ZalsaLio.Resources.AffinityMatrixBack.bmp");
      if (myStream != null) 
        backgroundImages.Add(new Bitmap(myStream));
      else
        backgroundImages.Add(null);

      myStream = myAssembly.GetManifestResourceStream("ZalsaLio.Resources.DataTableBack.bmp");
      if (myStream != null) 
        backgroundImages.Add(new Bitmap(myStream));
      else
        backgroundImages.Add(null);

      myStream = myAssembly.GetManifestResourceStream("ZalsaLio.Resources.UserItemBack.bmp");
      if (myStream != null) 
        backgroundImages.Add(new Bitmap(myStream));
      else
        backgroundImages.Add(null);

      myStream = myAssembly.GetManifestResourceStream("ZalsaLio.Resources.DiagramBack.bmp");
      if (myStream != null) 
        backgroundImages.Add(new Bitmap(myStream));
      else
        backgroundImages.Add(null);
      
      myStream = myAssembly.GetManifestResourceStream("ZalsaLio.Resources.HtmlBack.bmp");
      if (myStream != null) 
        backgroundImages.Add(new Bitmap(myStream));
      else
      	backgroundImages.Add(null);

      myStream = myAssembly.GetManifestResourceStream("ZalsaLio.Resources.SliderBack.bmp");
      if (myStream != null) 
      	backgroundImages.Add(new Bitmap(myStream));
      else
      	backgroundImages.Add(null);

      myStream = myAssembly.GetManifestResourceStream("ZalsaLio.Resources.LifecycleEditorBack.bmp");
      if (myStream != null) 
      	backgroundImages.Add(new Bitmap(myStream));
      else
      	backgroundImages.Add(null);

      myStream = myAssembly.GetManifestResourceStream("ZalsaLio.Resources.SimpleTab.bmp");
      if (myStream != null) 
      	backgroundImages.Add(new Bitmap(myStream));
      else
      	backgroundImages.Add(null);

      myStream = myAssembly.GetManifestResourceStream("ZalsaLio.Resources.PanelBack.bmp");
      if (myStream != null) 
      	backgroundImages.Add(new Bitmap(myStream));
      else
      	backgroundImages.Add(null);

      myStream = myAssembly.GetManifestResourceStream("ZalsaLio.Resources.FlowPanelBack.bmp");
      if (myStream != null)
        backgroundImages.Add(new Bitmap(myStream));
      else
        backgroundImages.Add(null);

      // Last entry, at index 12; a new image added after it takes index 13.
      myStream = myAssembly.GetManifestResourceStream("ZalsaLio.Resources.TimePickerBack.bmp");
      if (myStream != null) 
      	backgroundImages.Add(new Bitmap(myStream));
      else
      	backgroundImages.Add(null);
    }
    
    public AlfaCore.DesignObjectInfo BaseObject
    {
      get {return this.baseObject;}
      set {this.baseObject = value;}
    }

    /// <summary>
    /// The source read from the design manager at construction.
    /// </summary>
    public AlfaModelSource ModelSource
    {
      get {return ms;}
    }
    
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // Only components, which owns imageListToolBox, is disposed here; child controls such as
      // mainPanel are disposed by base.Dispose.
      if( disposing )
      {
        if( components != null )
          components.Dispose();
      }
      base.Dispose( disposing );
    }

    /// <summary>
    /// Toolbox images load from the resource stream in a fixed order. Indices 0 to 24 have empty
    /// keys and can only be reached by number, while 25 to 34 also carry names. The toolbar
    /// builders use both forms; for example, imgl["FlowPanel.bmp"] is index 32. Reordering the
    /// images therefore changes the toolbar icons.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlfaDesign.AlfaViewDesigner));
      this.imageListToolBox = new System.Windows.Forms.ImageList(this.components);
      this.SuspendLayout();
      // 
      // imageListToolBox
      // 
      this.imageListToolBox.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListToolBox.ImageStream")));
      this.imageListToolBox.TransparentColor = System.Drawing.Color.Transparent;
      this.imageListToolBox.Images.SetKeyName(0, "");
      this.imageListToolBox.Images.SetKeyName(1, "");
      this.imageListToolBox.Images.SetKeyName(2, "");
      this.imageListToolBox.Images.SetKeyName(3, "");
      this.imageListToolBox.Images.SetKeyName(4, "");
      this.imageListToolBox.Images.SetKeyName(5, "");
      this.imageListToolBox.Images.SetKeyName(6, "");
      this.imageListToolBox.Images.SetKeyName(7, "");
      this.imageListToolBox.Images.SetKeyName(8, "");
      this.imageListToolBox.Images.SetKeyName(9, "");
      this.imageListToolBox.Images.SetKeyName(10, "");
      this.imageListToolBox.Images.SetKeyName(11, "");
      this.imageListToolBox.Images.SetKeyName(12, "");
      this.imageListToolBox.Images.SetKeyName(13, "");
      this.imageListToolBox.Images.SetKeyName(14, "");
      this.imageListToolBox.Images.SetKeyName(15, "");
      this.imageListToolBox.Images.SetKeyName(16, "");
      this.imageListToolBox.Images.SetKeyName(17, "");
      this.imageListToolBox.Images.SetKeyName(18, "");
      this.imageListToolBox.Images.SetKeyName(19, "");
      this.imageListToolBox.Images.SetKeyName(20, "");
      this.imageListToolBox.Images.SetKeyName(21, "");
      this.imageListToolBox.Images.SetKeyName(22, "");
      this.imageListToolBox.Images.SetKeyName(23, "");
      this.imageListToolBox.Images.SetKeyName(24, "");
      this.imageListToolBox.Images.SetKeyName(25, "LifecycleTool.bmp");
      this.imageListToolBox.Images.SetKeyName(26, "SimpleTab.bmp");
      this.imageListToolBox.Images.SetKeyName(27, "Url.bmp");
      this.imageListToolBox.Images.SetKeyName(28, "TableLayoutPanel.bmp");
      this.imageListToolBox.Images.SetKeyName(29, "ValueControl.bmp");
      this.imageListToolBox.Images.SetKeyName(30, "Picture.bmp");
      this.imageListToolBox.Images.SetKeyName(31, "RadioButtonGroup.bmp");
      this.imageListToolBox.Images.SetKeyName(32, "FlowPanel.bmp");
      this.imageListToolBox.Images.SetKeyName(33, "TimePickerBtn.bmp");
      this.imageListToolBox.Images.SetKeyName(34, "Ctrl_RoleEditSearch");
      this.ResumeLayout(false);

    }

    internal AlfaViewDesignPanel DesignPanel
    {
      get
      {
        return this.designPanel;
      }
    }
    
    internal AlfaDesignManager DesignManager
    {
      get
      {
        return this.designManager;
      }
    }
    
    internal ImageList ToolsImageList
    {
      get
      {
        return imageListToolBox;
      }
    }

    /// <summary>
    /// Both panels take the view definition's size; for example, a 400 by 300 view makes each panel
    /// 400 by 300 at the origin, with mainPanel scrolling if it is smaller.
    /// </summary>
    public void ShowContent()
    {
      this.designPanel.Width = viewDef.Width;
      this.designPanel.Height = viewDef.Height;

      this.controlPanel.Width = viewDef.Width;
      this.controlPanel.Height = viewDef.Height;


      // Only widget views with a defined colour use their own background; all other cases keep the
      // scheme's editor colour set in the constructor.
      if ((viewDef.Type == AlfaViewDef.Types.Widget) &&
          (viewDef.BColorDefined))
        this.controlPanel.BackColor = viewDef.BColor;

      this.CalculateAutoScrollMinSize();
      
      // Hiding the panel around the ViewDef assignment keeps whatever that setter does to it from
      // being drawn while it happens.
      this.controlPanel.Visible = false;
      this.controlPanel.ViewDef = viewDef;
      this.controlPanel.Visible = true;
    }

    internal QuanoLix.AlfaViewDef ViewDef
    {
      get {return this.viewDef;}
    }
    
    internal int GridSize
    {
      get {return this.gridSize;}

      set
      {
        this.gridSize = value;
        this.designPanel.Repaint();
      }
    }

    #region IDesignWindow Members

    /// <summary>
    /// Close, Activate and Deactivate return at once. Closing through the interface doesn't dispose
    /// this control, and menu and toolbar switching happens in the focus handlers instead.
    /// </summary>
    public void Close()
    {
      return;
    }

    public void Activate()
    {
      return;
    }

    public void Deactivate()
    {
      return;	
    }

    #endregion

    /// <summary>
    /// Gaining focus installs the design panel's menu and toolbar, and OnLostFocus removes them, so
    /// the two calls stay paired.
    /// </summary>
    protected override void OnGotFocus(EventArgs e)
    {
      base.OnGotFocus (e);
      
      this.designPanel.SetMenu();
      this.designPanel.SetToolBar();
    }

    protected override void OnLostFocus(EventArgs e)
    {
      base.OnLostFocus (e);

      this.designPanel.RemoveMenu();
      this.designPanel.RemoveToolBar();
    }

    /// <summary>
    /// For example, a view named Orders with unsaved changes gets the caption "Orders*".
    /// </summary>
    public string GetDocumentCaption()
    {
      string caption = viewDef.Name;
      if (viewDef.Changed)
        caption += "*";
      return caption;
    }
    
    /// <summary>
    /// Picks one of three button sets. A cockpit owner comes first, then widget views, and every
    /// other view gets the generic set.
    /// </summary>
    internal void CreateToolbar()
    {
      ToolStrip ts = new ToolStrip();
      this.Controls.Add(ts);

      ImageList.ImageCollection imgl = this.ToolsImageList.Images;
      // A cockpit owner wins over the view type. UsePanelStyleByDefault isn't set on this path, so
      // the design panel keeps its own default.
      if ((this.ViewDef.OwnerTag is QuanoLix.AlfaObjectCockpitDef))
      {
        CreateCockpitDefToolbar(ts, imgl);
        return;
      }
      else 
      {
        if (viewDef.Type == AlfaViewDef.Types.Widget)
        {
          // A GraphicView widget gets an empty strip but still uses panel style.
          if (viewDef.DesignType != AlfaViewDef.DesignTypes.GraphicView)
            CreateWidgetDefToolbar(ts, imgl);

          this.DesignPanel.UsePanelStyleByDefault = true;
        }
        else
        {
          CreateGenericDefToolbar(ts, imgl);
          this.DesignPanel.UsePanelStyleByDefault = false;
        }
      }
    }

    /// <summary>
    /// A fixed set of buttons in which only Button is conditional. Every button's Click goes to
    /// designPanel.DesignItemSelected, which receives the clicked button as sender. The image
    /// numbers index imageListToolBox in the order set by InitializeComponent.
    /// </summary>
    private void CreateCockpitDefToolbar(ToolStrip ts, ImageList.ImageCollection imgl)
    {
      AlfaDesignToolButton aTool;
			           
      aTool = new AlfaDesignToolButton("FlowPanel", Tr.Translate("Flow Panel"), imgl["FlowPanel.bmp"], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      aTool = new AlfaDesignToolButton("TableLayoutPanel", Tr.Translate("Table Layout Panel"), imgl[28], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      aTool = new AlfaDesignToolButton("Panel", Tr.Translate("Panel"), imgl[7], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      aTool = new AlfaDesignToolButton("StaticText", Tr.Translate("Static Text"), imgl[2], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);
			
      aTool = new AlfaDesignToolButton("ValueControl", Tr.Translate("Value Control"), imgl[29], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      aTool = new AlfaDesignToolButton("Icon", Tr.Translate("Icon"), imgl[30], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      aTool = new AlfaDesignToolButton("Presentation", Tr.Translate("Presentation Object"), imgl[13], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      aTool = new AlfaDesignToolButton("Html", Tr.Translate("HTML Content"), imgl[17], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      aTool = new AlfaDesignToolButton("GroupBox", Tr.Translate("Group Box"), imgl[10], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      // Developers always get Button, and other users get it unless the view is a Puzzle; for
      // example, a non-developer editing a Puzzle view has no Button tool.
      if ((this.ms.ExpandManager.IsDeveloper) || (ViewDef.Type != AlfaViewDef.Types.Puzzle)) 
      {
        aTool = new AlfaDesignToolButton("Button", Tr.Translate("Button"), imgl[3], this);
        aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
        ts.Items.Add(aTool);
      }

      aTool = new AlfaDesignToolButton("Edit", Tr.Translate("Edit Field"), imgl[4], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      aTool = new AlfaDesignToolButton("CheckBox", Tr.Translate("Check Box"), imgl[6], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      aTool = new AlfaDesignToolButton("CheckedListBox", Tr.Translate("Checked List Box"), imgl[8], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      aTool = new AlfaDesignToolButton("CheckedComboBox", Tr.Translate("Checked Combo Box"), imgl[24], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      aTool = new AlfaDesignToolButton("ComboBox", Tr.Translate("Combo Box"), imgl[9], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      aTool = new AlfaDesignToolButton("RadioButtonGroup", Tr.Translate("Radio Button Group"), imgl[31], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      aTool = new AlfaDesignToolButton("EditSearch", Tr.Translate("Edit Search Field"), imgl[22], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);
			
      aTool = new AlfaDesignToolButton("Slider", Tr.Translate("Slider"), imgl[21], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);
    }

    /// <summary>
    /// The largest set. CharacterControl, FileSelector, UrlEditor, both reorder controls,
    /// LifecycleEditor, SimpleTab and ColorLegend appear only for developers. RoleEditSearch
    /// appears only in Puzzle or Data views. Several buttons share an image: index 8 serves
    /// ListBox, CheckedListBox and both reorder controls, 22 serves EditSearch and FileSelector,
    /// and 30 serves Picture and Icon.
    /// </summary>
    private void CreateGenericDefToolbar(ToolStrip ts, ImageList.ImageCollection imgl)
    {
      AlfaDesignToolButton aTool;
			           
      aTool = new AlfaDesignToolButton("FlowPanel", Tr.Translate("Flow Panel"), imgl["FlowPanel.bmp"], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      aTool = new AlfaDesignToolButton("TableLayoutPanel", Tr.Translate("Table Layout Panel"), imgl[28], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      aTool = new AlfaDesignToolButton("Panel", Tr.Translate("Panel"), imgl[7], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      aTool = new AlfaDesignToolButton("StaticText", Tr.Translate("Static Text"), imgl[2], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);
			
      if ((this.ms.ExpandManager.IsDeveloper) || (ViewDef.Type != AlfaViewDef.Types.Puzzle)) 
      {
        aTool = new AlfaDesignToolButton("Button", Tr.Translate("Button"), imgl[3], this);
        aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
        ts.Items.Add(aTool);
      }
            
      aTool = new AlfaDesignToolButton("Edit", Tr.Translate("Edit Field"), imgl[4], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      aTool = new AlfaDesignToolButton("Memo", Tr.Translate("Memo"), imgl[5], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      aTool = new AlfaDesignToolButton("CheckBox", Tr.Translate("Check Box"), imgl[6], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      aTool = new AlfaDesignToolButton("ListBox", Tr.Translate("List Box"), imgl[8], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      aTool = new AlfaDesignToolButton("CheckedListBox", Tr.Translate("Checked List Box"), imgl[8], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);
      
      aTool = new AlfaDesignToolButton("CheckedComboBox", Tr.Translate("Checked Combo Box"), imgl[24], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);
      
      aTool = new AlfaDesignToolButton("ComboBox", Tr.Translate("Combo Box"), imgl[9], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);
      
      aTool = new AlfaDesignToolButton("RadioButtonGroup", Tr.Translate("Radio Button Group"), imgl[31], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      aTool = new AlfaDesignToolButton("EditSearch", Tr.Translate("Edit Search Field"), imgl[22], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      // Uses image 34, the one keyed "Ctrl_RoleEditSearch".
      if ((this.ViewDef.Type == AlfaViewDef.Types.Puzzle) || (this.ViewDef.Type == AlfaViewDef.Types.Data))
      {
        aTool = new AlfaDesignToolButton("RoleEditSearch", Tr.Translate("Role Edit Search Field"), imgl[34], this);
        aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
        ts.Items.Add(aTool);
      }

      aTool = new AlfaDesignToolButton("TimePicker", Tr.Translate("Time Picker"), imgl[33], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      if (this.ms.ExpandManager.IsDeveloper)
      {
        aTool = new AlfaDesignToolButton("CharacterControl", Tr.Translate("Character Control"), imgl[23], this);
        aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
        ts.Items.Add(aTool);

        aTool = new AlfaDesignToolButton("FileSelector", Tr.Translate("File Selector"), imgl[22], this);
        aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
        ts.Items.Add(aTool);

        aTool = new AlfaDesignToolButton("UrlEditor", Tr.Translate("URL Editor"), imgl[27], this);
        aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
        ts.Items.Add(aTool);
      }

      aTool = new AlfaDesignToolButton("Picture", Tr.Translate("Picture"), imgl[30], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      aTool = new AlfaDesignToolButton("Icon", Tr.Translate("Icon"), imgl[30], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);
			
      if (this.ms.ExpandManager.IsDeveloper)
      {
        aTool = new AlfaDesignToolButton("ReorderControl", Tr.Translate("Reorder Control"), imgl[8], this);
        aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
        ts.Items.Add(aTool);

        aTool = new AlfaDesignToolButton("CheckedReorderControl", Tr.Translate("Checked Reorder Control"), imgl[8], this);
        aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
        ts.Items.Add(aTool);
      }
			
      aTool = new AlfaDesignToolButton("ValueControl", Tr.Translate("Value Control"), imgl[29], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      aTool = new AlfaDesignToolButton("GroupBox", Tr.Translate("Group Box"), imgl[10], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      aTool = new AlfaDesignToolButton("Html", Tr.Translate("HTML Content"), imgl[17], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      aTool = new AlfaDesignToolButton("Presentation", Tr.Translate("Presentation Object"), imgl[13], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);
			
      if (this.ms.ExpandManager.IsDeveloper)
      {
        aTool = new AlfaDesignToolButton("LifecycleEditor", Tr.Translate("Lifecycle Editor"), imgl[25], this);
        aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
        ts.Items.Add(aTool);

        aTool = new AlfaDesignToolButton("SimpleTab", Tr.Translate("Simple Tab"), imgl[26], this);
        aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
        ts.Items.Add(aTool);
      }
      
      aTool = new AlfaDesignToolButton("Page", Tr.Translate("Page"), imgl[18], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      if (this.ms.ExpandManager.IsDeveloper)
      {
        aTool = new AlfaDesignToolButton("ColorLegend", Tr.Translate("Color Legend"), imgl[19], this);
        aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
        ts.Items.Add(aTool);
      }
			
      aTool = new AlfaDesignToolButton("Slider", Tr.Translate("Slider"), imgl[21], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);
    }

    /// <summary>
    /// Five fixed buttons with no role or type checks. WidgetText reuses the static text image at
    /// index 2, and WidgetPicture reuses the picture image at index 30.
    /// </summary>
    private void CreateWidgetDefToolbar(ToolStrip ts, ImageList.ImageCollection imgl)
    {
      AlfaDesignToolButton aTool;
			           
      aTool = new AlfaDesignToolButton("FlowPanel", Tr.Translate("Flow Panel"), imgl["FlowPanel.bmp"], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      aTool = new AlfaDesignToolButton("TableLayoutPanel", Tr.Translate("Table Layout Panel"), imgl[28], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      aTool = new AlfaDesignToolButton("Panel", Tr.Translate("Panel"), imgl[7], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);

      aTool = new AlfaDesignToolButton("WidgetText", Tr.Translate("Widget Text"), imgl[2], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);
			
      aTool = new AlfaDesignToolButton("WidgetPicture", Tr.Translate("Widget Picture"), imgl[30], this);
      aTool.Click += new System.EventHandler(this.designPanel.DesignItemSelected);
      ts.Items.Add(aTool);
    }

    /// <summary>
    /// A TorlafenViewDef only resizes the panels. Any other object is cast to TorlafenControlDef,
    /// so passing some other type throws InvalidCastException. A control definition with no
    /// matching control on the canvas only causes a repaint.
    /// </summary>
    public void Rescan(object anObj)
    {
      // This branch resizes the panels but, unlike ShowContent, doesn't reapply the background
      // colour or the control panel's ViewDef.
      if (anObj is QuanoLix.AlfaViewDef)
      {
        QuanoLix.AlfaViewDef aViewDef = (QuanoLix.AlfaViewDef)anObj;
        this.designPanel.Width = aViewDef.Width;
        this.designPanel.Height = aViewDef.Height;

        this.controlPanel.Width = aViewDef.Width;
        this.controlPanel.Height = aViewDef.Height;
      }
      else
      {
        QuanoLix.AlfaControlDef aControlDef = (QuanoLix.AlfaControlDef)anObj;
        // The lookup searches the control panel for the control built from this definition.
        Control aControl = this.designPanel.FindControlFromDef(this.controlPanel, aControlDef);
        if (aControl != null)
        {
          this.designPanel.RescanControlType(aControl, aControlDef);
          this.designPanel.RescanControl(aControlDef);

          this.CalculateAutoScrollMinSize();
        }
      }
       
      // Runs in every case, including a definition that matched no control.
      designPanel.Repaint();
    }
    
    /// <summary>
    /// Neither handler is attached anywhere in this class.
    /// </summary>
    protected void LostFocusEvent(object sender, EventArgs e)
    {
    }

    protected void GotFocusEvent(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Entering the designer refreshes both panels and reports the design panel's current control
    /// again with changed set to false, so listeners match the selection already on the canvas.
    /// </summary>
    protected override void OnEnter(EventArgs e)
    {
      this.controlPanel.Refresh();
      this.designPanel.Refresh();
      CallEvents(this.designPanel.CurrentControlDef, false);
    }

    /// <summary>
    /// Clicks on the empty area of mainPanel and clicks on this control both lead to SelectView.
    /// </summary>
    protected void MainPanelMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      this.SelectView();
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      this.SelectView();
    }

    /// <summary>
    /// Clears the canvas selection and reports a null control definition, which tells listeners
    /// that the view itself is selected.
    /// </summary>
    protected void SelectView()
    {
      designPanel.ClearSelection();
      designPanel.Repaint();
      this.CallEvents(null, false);
    }
    
    private void CalculateAutoScrollMinSize()
    {
      Size size = this.mainPanel.AutoScrollMinSize;
      this.mainPanel.AutoScrollMinSize = size;
    }

    /// <summary>
    /// mainPanel is set 20 pixels narrower and shorter than this control; for example, at 800 by
    /// 600 it is set to 780 by 580.
    /// </summary>
    protected override void OnResize(EventArgs e)
    {
      base.OnResize (e);
      
      mainPanel.Width = this.Width - 20;
      mainPanel.Height = this.Height - 20;

      this.controlPanel.Refresh();
      this.designPanel.Refresh();
    }
    
    /// <summary>
    /// Does nothing when there are no subscribers. The arguments carry this designer's viewDef, the
    /// given control definition (null for the view itself) and the changed flag.
    /// </summary>
    internal void CallEvents(AlfaControlDef aControlDef, bool bChanged)
    {
      if (this.DesignViewEvent != null)
      {
        AlfaDesignViewEventArgs e = new AlfaDesignViewEventArgs(viewDef, aControlDef); 
        e.IsChanged = bChanged;
        this.DesignViewEvent(this, e);
      }
    }

    /// <summary>
    /// The enum value is cast straight to a position in backgroundImages, so a value of 2 returns
    /// the third entry loaded, AffinityMatrixBack. The result is null if that resource was missing,
    /// and a value outside 0 to 12 makes the ArrayList throw ArgumentOutOfRangeException.
    /// </summary>
    internal Image GetBackgroundImage(DesignControlBackImage imagePos)
    {
      return ((Image)backgroundImages[(int)imagePos]);
    }

    /// <summary>
    /// Key presses go straight to the design panel's ProcessKeyDown; this control doesn't handle
    /// them itself.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
      this.designPanel.ProcessKeyDown(e);
    }
  }
}

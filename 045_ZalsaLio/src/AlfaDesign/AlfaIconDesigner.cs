/*
 * Lists the icons of one icon type from the model's icon manager in an owner-drawn list box, and
 * lets the user add, delete, copy, paste, drag in and export them. Rescan refills the list from
 * Icons. Selecting an item puts a descriptor of that icon into the design manager's property grid,
 * and edits made there come back through OnNodeChanged, which saves the icon. Each time focus
 * enters the control, a fresh menu and toolbar are built; they are removed on leave or deactivate.
 * Every item's enabled state comes from MenuItemEnabler, and its action from MenuItemExecutor or a
 * dedicated handler. Set IconType before Rescan, because it chooses which icons are listed, how
 * files are loaded and which export formats apply.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using BellaTra;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using DevExpress.Utils.Svg;
using ZendeLin;

namespace AlfaDesign
{
  /// <summary>
  /// Design window for the icon list; create it with the constructor that takes a design manager,
  /// because every menu, list and property-grid path uses designManager and im.
  /// </summary>
  public class AlfaIconDesigner : UserControl, IDesignWindow
  {
    System.Windows.Forms.ListBox listBox;

    /// <summary>
    /// Icon manager, read from AlfaRunTimeEnv.ModelSource in the manager constructor and left null
    /// by the parameterless one.
    /// </summary>
    AlfaIconManager im;
    /// <summary>
    /// Returned by both GetDocumentCaption and Caption; it starts as "Icons" until a caller sets
    /// it.
    /// </summary>
    string caption = "Icons";
    AlfaDesignManager designManager = null;

    /// <summary>
    /// Chooses which icons are listed, which file filter AddIcons offers, whether files are kept as
    /// raw bytes, and which export items are enabled.
    /// </summary>
    AlfaIconType iconType;

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    public AlfaIconDesigner()
    {
      // Double buffering cuts flicker when the frame and the owner-drawn items are repainted.
      SetStyle(ControlStyles.DoubleBuffer, true);
      // This call is required by the Windows.Forms Designer.
      InitializeComponent();
    }

    /// <summary>
    /// Stores the manager for menus and the property grid. The icon manager comes from the runtime
    /// environment, not from aMngr.
    /// </summary>
    public AlfaIconDesigner(AlfaDesignManager aMngr)
    {
      SetStyle(ControlStyles.DoubleBuffer, true);
      designManager = aMngr;
      // This call is required by the Windows.Forms Designer.
      im = AlfaRunTimeEnv.ModelSource.IconManager;
      InitializeComponent();
    }

    protected DesignObjectInfo baseObject;

    public DesignObjectInfo BaseObject
    {
      get { return baseObject; }
      set { baseObject = value; }
    }

    /// <summary>
    /// Builds the menu and toolbar anew on every focus entry, so each new set of items is wired to
    /// this instance's handlers.
    /// </summary>
    protected override void OnEnter(EventArgs e)
    {
      base.OnEnter(e);
      SetMenu();
      SetToolBar();
    }

    /// <summary>
    /// RemoveMenu takes down both toolbars as well as the menu.
    /// </summary>
    protected override void OnLeave(EventArgs e)
    {
      base.OnLeave(e);
      this.RemoveMenu();
    }

    #region IDesignWindow Members

    /// <summary>
    /// Nothing is released here; resources are freed in Dispose.
    /// </summary>
    public void Close()
    {
    }

    /// <summary>
    /// Shows the current selection in the property grid before taking focus, so the grid matches
    /// the list as soon as the window is active.
    /// </summary>
    public void Activate()
    {
      SetPropertyGridObject();
      this.Focus();
    }

    public void Deactivate()
    {
      this.RemoveMenu();
    }

    public string GetDocumentCaption()
    {
      return caption;
    }

    public string Caption
    {
      get { return caption; }
      set { caption = value; }
    }

    #endregion

    public AlfaIconType IconType
    {
      set { iconType = value; }
      get { return iconType; }
    }

    /// <summary>
    /// Queries the manager on every read. In expand mode only public icons of iconType are
    /// returned, otherwise all of them.
    /// </summary>
    public AlfaIconArray Icons
    {
      get
      {
        if (designManager.ModelSource.ExpandManager.IsExpand)
          return im.GetPublicIconArray(iconType);

        return im.GetAllIcons(iconType);
      }
    }

    /// <summary>
    /// Clears and refills the list from the sorted Icons array, then selects anObj by its index in
    /// that array. If anObj is third after sorting, index 2 is selected, which raises
    /// SelectedIndexChanged and refreshes the property grid. A null or unknown anObj leaves nothing
    /// selected.
    /// </summary>
    public void Rescan(object anObj)
    {
      listBox.Items.Clear();
      AlfaIconArray allScrips = Icons;
      // Sorting before the items are added keeps list positions equal to array positions, which
      // the IndexOfObject lookup below relies on.
      allScrips.Sort();
      foreach (AlfaIcon scr in allScrips)
        listBox.Items.Add(scr);

      if (anObj != null)
      {
        // IndexOfObject returns -1 when anObj is not among the listed icons, so the selection is
        // left unset.
        int selIndex = allScrips.IndexOfObject(anObj);
        if (selIndex != -1)
          listBox.SelectedIndex = selIndex;
      }
    }

    private void OnSelectItem(object sender, EventArgs e)
    {
      SetPropertyGridObject();
    }

    /// <summary>
    /// Passes null to both toolbar removals and this control to the menu removal.
    /// </summary>
    private void RemoveMenu()
    {
      designManager.RemoveToolBar1(null);
      designManager.RemoveToolBar2(null);
      designManager.RemoveMenu(this);
    }

    /// <summary>
    /// Builds toolbar buttons from the same button mask as SetMenu and hooks each one to the shared
    /// enabler and executor. Every item is cast to AlfaDesignToolButton, so any other item type
    /// would throw. The second toolbar slot is set to null.
    /// </summary>
    internal void SetToolBar()
    {
      AlfaDesignMenuTemplate menu = new AlfaDesignMenuTemplate();
      menu.ButtonTypes = DesignButtonType.New | DesignButtonType.Open | DesignButtonType.Save | DesignButtonType.SaveAs |
              DesignButtonType.ZoomIn | DesignButtonType.ZoomOut | DesignButtonType.List | DesignButtonType.Undo | DesignButtonType.Redo | DesignButtonType.Cut | DesignButtonType.Copy | DesignButtonType.Paste | DesignButtonType.Delete | DesignButtonType.Search |
              DesignButtonType.Cross;
      // Clearing the Export and Import bits keeps those buttons out of the strip built from this
      // mask.
      menu.ButtonTypes &= ~DesignButtonType.Export;
      menu.ButtonTypes &= ~DesignButtonType.Import;
      ToolStrip toolStrip = menu.GetToolStrip();
      for (int j = 0; j < toolStrip.Items.Count; j++)
      {
        AlfaDesignToolButton item = (AlfaDesignToolButton)toolStrip.Items[j];
        item.DesignWindow = this;
        item.Enabler += new DesignToolStripItemEnabler(MenuItemEnabler);
        item.Click += new EventHandler(MenuItemExecutor);
      }
      designManager.AddToolBar1(toolStrip);
      designManager.AddToolBar2(null);
    }

    /// <summary>
    /// Wires the template menu, then appends an "Icon Manager" menu. It holds add, delete-all, a
    /// separator and eight export items: all icons or the selected icon, each as bmp, gif, png or
    /// svg. MenuItemEnabler enables these by name, and ExportIcons uses the name to choose between
    /// all icons and the selected one.
    /// </summary>
    internal void SetMenu()
    {
      AlfaDesignMenuTemplate menu = new AlfaDesignMenuTemplate();
      menu.ButtonTypes = DesignButtonType.New | DesignButtonType.Open | DesignButtonType.Save | DesignButtonType.SaveAs |
              DesignButtonType.ZoomIn | DesignButtonType.ZoomOut | DesignButtonType.List | DesignButtonType.Undo | DesignButtonType.Redo | DesignButtonType.Cut | DesignButtonType.Copy | DesignButtonType.Paste | DesignButtonType.Delete | DesignButtonType.Search |
              DesignButtonType.Cross;
      menu.ButtonTypes &= ~DesignButtonType.Export;
      menu.ButtonTypes &= ~DesignButtonType.Import;
      MenuStrip mainMenu = menu.GetMenuStrip();
      AlfaDesignMenuItem mainMenuItem = null;
      for (int j = 0; j < mainMenu.Items.Count; j++)
      {
        mainMenuItem = (AlfaDesignMenuItem)mainMenu.Items[j];
        mainMenuItem.DesignWindow = this;
        mainMenuItem.Enabler += new DesignToolStripItemEnabler(MenuItemEnabler);
        mainMenuItem.Click += new EventHandler(MenuItemExecutor);
        // Only the first level of drop-down items is wired; items nested deeper get no enabler or
        // click handler here.
        if (mainMenuItem.DropDownItems != null)
        {
          for (int j1 = 0; j1 < mainMenuItem.DropDownItems.Count; j1++)
          {
            AlfaDesignMenuItem itemMenu = ((AlfaDesignMenuItem)mainMenuItem.DropDownItems[j1]);
            itemMenu.Enabler += new DesignToolStripItemEnabler(MenuItemEnabler);
            itemMenu.Click += new EventHandler(MenuItemExecutor);
          }
        }
      }

      // The top-level Icon Manager item gets no Enabler, so only its sub-items are enabled or
      // disabled by name.
      mainMenuItem = new AlfaDesignMenuItem("IconManager", Tr.Translate("Icon Manager"), this);
      mainMenu.Items.Add(mainMenuItem);

      AlfaDesignMenuItem menuItemAdd = mainMenuItem.CreateSubItem("AddIcons", Tr.Translate("Add New Icons"));
      menuItemAdd.Enabler += new DesignToolStripItemEnabler(MenuItemEnabler);
      menuItemAdd.Click += new EventHandler(AddIcons);

      AlfaDesignMenuItem menuItemDeleteAll = mainMenuItem.CreateSubItem("DeleteAllIcons", Tr.Translate("Delete All Icons"));
      menuItemDeleteAll.Enabler += new DesignToolStripItemEnabler(MenuItemEnabler);
      menuItemDeleteAll.Click += new EventHandler(DeleteAllIcons);

      mainMenuItem.CreateSeparator();

      // UserTag carries the file extension that ExportIcons passes to SaveImage to pick the output
      // format.
      AlfaDesignMenuItem menuItemExportBmp = mainMenuItem.CreateSubItem("ExportAllIconsBmp", Tr.Translate("Export All Icons *.bmp"));
      menuItemExportBmp.UserTag = ".bmp";
      menuItemExportBmp.Enabler += new DesignToolStripItemEnabler(MenuItemEnabler);
      menuItemExportBmp.Click += new EventHandler(ExportIcons);

      AlfaDesignMenuItem menuItemExportGif = mainMenuItem.CreateSubItem("ExportAllIconsGif", Tr.Translate("Export All Icons *.gif"));
      menuItemExportGif.UserTag = ".gif";
      menuItemExportGif.Enabler += new DesignToolStripItemEnabler(MenuItemEnabler);
      menuItemExportGif.Click += new EventHandler(ExportIcons);

      AlfaDesignMenuItem menuItemExportPng = mainMenuItem.CreateSubItem("ExportAllIconsPng", Tr.Translate("Export All Icons *.png"));
      menuItemExportPng.UserTag = ".png";
      menuItemExportPng.Enabler += new DesignToolStripItemEnabler(MenuItemEnabler);
      menuItemExportPng.Click += new EventHandler(ExportIcons);

      AlfaDesignMenuItem menuItemExportASvg = mainMenuItem.CreateSubItem("ExportAllIconsSvg", Tr.Translate(AlfaUIControlTexts.ExportAllIconsSVG));
      menuItemExportASvg.UserTag = ".svg";
      menuItemExportASvg.Enabler += new DesignToolStripItemEnabler(MenuItemEnabler);
      menuItemExportASvg.Click += new EventHandler(ExportIcons);

      // The "ExportIcon…" names, unlike "ExportAllIcons…", make ExportIcons write only the
      // selected icon.
      AlfaDesignMenuItem menuItemExportBmp1 = mainMenuItem.CreateSubItem("ExportIconBmp", Tr.Translate("Export Selected Icon *.bmp"));
      menuItemExportBmp1.UserTag = ".bmp";
      menuItemExportBmp1.Enabler += new DesignToolStripItemEnabler(MenuItemEnabler);
      menuItemExportBmp1.Click += new EventHandler(ExportIcons);

      AlfaDesignMenuItem menuItemExportGif1 = mainMenuItem.CreateSubItem("ExportIconGif", Tr.Translate("Export Selected Icon *.gif"));
      menuItemExportGif1.UserTag = ".gif";
      menuItemExportGif1.Enabler += new DesignToolStripItemEnabler(MenuItemEnabler);
      menuItemExportGif1.Click += new EventHandler(ExportIcons);

      AlfaDesignMenuItem menuItemExportPng1 = mainMenuItem.CreateSubItem("ExportIconPng", Tr.Translate("Export Selected Icon *.png"));
      menuItemExportPng1.UserTag = ".png";
      menuItemExportPng1.Enabler += new DesignToolStripItemEnabler(MenuItemEnabler);
      menuItemExportPng1.Click += new EventHandler(ExportIcons);

      AlfaDesignMenuItem menuItemExportASvg1 = mainMenuItem.CreateSubItem("ExportIconSvg", Tr.Translate(AlfaUIControlTexts.ExportSelectedIconSVG));
      menuItemExportASvg1.UserTag = ".svg";
      menuItemExportASvg1.Enabler += new DesignToolStripItemEnabler(MenuItemEnabler);
      menuItemExportASvg1.Click += new EventHandler(ExportIcons);


      designManager.AddMenu(mainMenu);
    }

    /// <summary>
    /// Sets each item's Enabled flag from its Name, the list contents and iconType. For example,
    /// with iconType SVG and five icons listed, ExportAllIconsSvg is enabled and ExportAllIconsPng
    /// is disabled. Names not listed fall through to default and are enabled. The add item built in
    /// SetMenu is named "AddIcons", not "AddIcon", so it takes that default path.
    /// </summary>
    private void MenuItemEnabler(ToolStripItem item)
    {
      switch (item.Name)
      {
        case "Delete":
        case "deleteMenuItem":
          // Delete needs a selected icon, since DeleteIcon acts on the selection.
          item.Enabled = listBox.SelectedItem != null;
          break;
        case "Copy":
        case "copyMenuItem":
        case "Cut":
        case "cutMenuItem":
        case "Paste":
        case "pasteMenuItem":
          // Cut, copy and paste are always disabled here, although MenuItemExecutor has handlers
          // for them.
          item.Enabled = false;
          break;
        case "DeleteAllIcons":
          if (listBox.Items.Count == 0)
          {
            item.Enabled = false;
            return;
          }
          else
            item.Enabled = true;
          break;
        case "ExportAllIconsBmp":
        case "ExportAllIconsPng":
        case "ExportAllIconsGif":
          // Raster exports of all icons need at least one icon and a non-SVG icon type, because
          // SaveImage reads anIcon.Image for those formats.
          if (listBox.Items.Count == 0 || iconType == AlfaIconType.SVG)
          {
            item.Enabled = false;
            return;
          }
          else
            item.Enabled = true;
          break;
        case "ExportAllIconsSvg":
          if (listBox.Items.Count == 0 || iconType != AlfaIconType.SVG)
          {
            item.Enabled = false;
            return;
          }
          else
            item.Enabled = true;
          break;
        case "ExportIconBmp":
        case "ExportIconPng":
        case "ExportIconGif":
          // Single-icon exports also need a selection, because ExportIcons adds
          // listBox.SelectedItem.
          if (listBox.SelectedIndex != -1 && iconType != AlfaIconType.SVG)
            item.Enabled = true;
          else
            item.Enabled = false;

          break;
        case "ExportIconSvg":
          if (listBox.SelectedIndex != -1 && iconType == AlfaIconType.SVG)
            item.Enabled = true;
          else
            item.Enabled = false;
          break;
        case "AddIcon":
          break;
        default:
          item.Enabled = true;
          break;
      }
    }

    /// <summary>
    /// Only delete, cut, copy and paste are handled; other template items such as New or Save do
    /// nothing in this control.
    /// </summary>
    private void MenuItemExecutor(object sender, EventArgs arg)
    {
      switch (((ToolStripItem)sender).Name)
      {
        case "Delete":
        case "deleteMenuItem":
          DeleteIcon();
          break;
        case "Cut":
        case "cutMenuItem":
          CutIcon();
          break;
        case "Copy":
        case "copyMenuItem":
          CopyIcon();
          break;
        case "Paste":
        case "pasteMenuItem":
          PasteIcon();
          break;
      }
    }

    /// <summary>
    /// Asks before deleting, then removes the selected entry from the list and from the manager;
    /// passing true asks RemoveIcon to make the removal final. Any exception is shown as an error
    /// message rather than rethrown.
    /// </summary>
    private void DeleteIcon()
    {
      AlfaIcon ic = (AlfaIcon)listBox.SelectedItem;

      if (ic == null)
        return;

      if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to irrevocably delete the image?")))
        return;

      try
      {
        int index = listBox.SelectedIndex;
        listBox.Items.RemoveAt(index);
        im.RemoveIcon(ic, true);
        listBox.Refresh();
      }
      catch (Exception e)
      {
        AlfaGui.ShowError(e.Message);
      }
    }

    /// <summary>
    /// Writes the selected icon as UTF-8 XML into memory and puts that text on the clipboard.
    /// PasteIcon parses it back from Unicode text.
    /// </summary>
    private void CopyIcon()
    {
      AlfaIcon ic = (AlfaIcon)listBox.SelectedItem;

      if (ic == null) return;

      MemoryStream memoryStream = new MemoryStream();

      try
      {
        AlfaXmlWriter xmlWriter = new AlfaXmlWriter(memoryStream, Encoding.UTF8);
        xmlWriter.WriteStartDocument();
        ic.WriteXml(xmlWriter);  
        xmlWriter.Flush();
        // Rewinding is required; without it the StreamReader would start at the end and ReadToEnd
        // would return an empty string.
        memoryStream.Position = 0;
        // The second argument, true, keeps the data on the clipboard after the application exits.
        Clipboard.SetDataObject(new StreamReader(memoryStream).ReadToEnd(), true);
      }
      catch (Exception ex)
      {
        AlfaGui.ShowError(ex.Message);
      }
      finally
      {
        memoryStream.Close();
      }
    }

    /// <summary>
    /// Copy runs first. If the user declines the delete prompt, the icon stays in place but is
    /// still on the clipboard.
    /// </summary>
    private void CutIcon()
    {
      CopyIcon();
      DeleteIcon();
    }

    /// <summary>
    /// Re-encodes clipboard text to a UTF-8 stream and reads XML until the first element. Only if
    /// that element is AlfaIcon is a new icon built, renamed to a unique name, saved, downloaded,
    /// added and selected. Any other first element ends the method without a change. Text that is
    /// not valid XML raises an exception, which is shown as an error.
    /// </summary>
    private void PasteIcon()
    {
      try
      {
        IDataObject dataObject = Clipboard.GetDataObject();
        if (dataObject.GetDataPresent(DataFormats.UnicodeText))
        {
          String str = (string)dataObject.GetData(DataFormats.UnicodeText);
          MemoryStream memoryStream = new MemoryStream(1024);
          try
          {
            StreamWriter syncWriter = new StreamWriter(memoryStream, Encoding.UTF8);
            syncWriter.Write(str);
            syncWriter.Flush();
            memoryStream.Position = 0;

            XmlTextReader xmlReader = new XmlTextReader(new StreamReader(memoryStream, Encoding.UTF8));
            // A null resolver keeps the reader from fetching external DTDs or entities named in
            // the pasted text.
            xmlReader.XmlResolver = null;

            while (xmlReader.Read())
            {
              if (xmlReader.NodeType == XmlNodeType.Element)
              {
                if (xmlReader.Name == "AlfaIcon")
                {
                  AlfaIcon icon = new AlfaIcon();
                  icon.ReadXml(xmlReader);
                  // GetUniqueName keeps a pasted copy of an existing icon from colliding with the
                  // original within this icon type.
                  icon.Name = im.GetUniqueName(icon.Name, iconType);

                  if (designManager.ModelSource.ExpandManager.IsDeveloper)
                    icon.Accessibility = AlfaAccessibility.Public;
                  else
                    icon.Accessibility = AlfaAccessibility.Public;

                  im.SaveIcon(icon);

                  AlfaViewManager.DownloadIcon(icon);

                  // The icon must be in the manager before Rescan, or IndexOfObject could not find
                  // it to select it.
                  im.AddIcon(icon);
                  Rescan(icon);
                }
                // Returns after the first element whatever its name, so only one icon can be
                // pasted per clipboard string.
                return;
              }
            }
          }
          finally
          {
            memoryStream.Close();
          }
        }
      }
      catch (Exception ex)
      {
        AlfaGui.ShowError(this, ex);
      }
    }

    /// <summary>
    /// Clears the grid and its caption first, so an empty selection leaves no stale icon shown. A
    /// selected icon is wrapped in a new descriptor, and OnNodeChanged is subscribed to its change
    /// event.
    /// </summary>
    private void SetPropertyGridObject()
    {
      designManager.PropertyGrid.SelectedObject = null;
      designManager.SetGridCaption("");
      if (listBox.SelectedItem == null) return;

      AlfaIcon ic = (AlfaIcon)listBox.SelectedItem;
      designManager.SetGridCaption("Icon: " + ic.Name);

      ZendeLin.AlfaIconDescriptor itemDescriptor = new ZendeLin.AlfaIconDescriptor(designManager.PropertyGrid, ic);
      designManager.PropertyGrid.SelectedObject = itemDescriptor;
      itemDescriptor.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
    }

    /// <summary>
    /// Handles a property edit: finds the edited object, marks its tech info changed, saves it if
    /// it is an icon, and repaints the list so a new name or image shows.
    /// </summary>
    public void OnNodeChanged(object sender, AlfaDEventArgs e)
    {
      object obj = e.Descriptor.BaseObject;
      // Edits to nested tech info come from a descriptor of an IxviDexInfo. They are mapped back
      // to the selected icon so that icon gets marked changed and saved.
      if (obj is IxviDexInfo)
        obj = listBox.SelectedItem;

      // Any object implementing IIxviDexInfo, including a selected icon substituted above, gets
      // ChangeTechInfo before being saved.
      if (obj is IIxviDexInfo)
        ((IIxviDexInfo)obj).TechInfo.ChangeTechInfo();

      AlfaIcon icon = obj as AlfaIcon;
      if (icon != null)
        designManager.ModelSource.IconManager.SaveIcon(icon);
      listBox.Refresh();
    }


    /// <summary>
    /// Adds each dropped file as an icon named after the file. Each file's errors are caught and
    /// shown, so one bad file does not stop the rest. Rescan then selects the last icon added, or
    /// none if every file failed.
    /// </summary>
    private void OnDragDrop(object sender, DragEventArgs e)
    {
      base.OnDragDrop(e);

      if (e.Data.GetDataPresent(DataFormats.FileDrop))
      {
        e.Effect = DragDropEffects.Copy;
        string[] filelist = (string[])e.Data.GetData(DataFormats.FileDrop);
        AlfaIcon icon = null;

        for (int i = 0; i < filelist.Length; i++)
        {
          try
          {

            string filename = filelist[i];
            FileInfo fileInfo = new FileInfo(filename);
            // Strips the extension from the file name; for example "arrow.png" becomes "arrow".
            string name = fileInfo.Name.Substring(0, fileInfo.Name.Length - fileInfo.Extension.Length);

            AlfaAccessibility accesability = AlfaAccessibility.Public;
            if (designManager.ModelSource.ExpandManager.IsExpand)
              accesability = AlfaAccessibility.Public;

            ImageFormat imageFormat = AlfaImage.GetImageFormat(filename);

            object imageObject = null;

            // SVG files, and non-BMP files for the OriginalImage type, are passed as raw bytes.
            // Everything else is decoded into an Image.
            if (iconType == AlfaIconType.SVG)
            {
              imageObject = File.ReadAllBytes(filename);
            }
            else if ((iconType == AlfaIconType.OriginalImage) && (imageFormat != ImageFormat.Bmp))
            {
              imageObject = File.ReadAllBytes(filename);
            }
            else
            {
              imageObject = Image.FromFile(filename);
            }

            AlfaIcon icn = im.AddIcon(im.GetUniqueName(name, iconType), filename, imageObject, iconType, true, accesability);

            // The decoded Image is disposed after AddIcon returns, which also releases the file
            // lock Image.FromFile holds.
            if (imageObject is Image)
            {
              ((Image)imageObject).Dispose();
            }

            icon = icn;
          }
          catch (Exception ex)
          {
            AlfaGui.ShowError(ex.Message);
          }
        }
        Rescan(icon);
      }
    }

    /// <summary>
    /// Shows the copy cursor only for file drops, so any other dragged data is refused.
    /// </summary>
    private void OnDragOver(object sender, DragEventArgs e)
    {
      base.OnDragOver(e);

      if (e.Data.GetDataPresent(DataFormats.FileDrop))
        e.Effect = DragDropEffects.Copy;
      else
        e.Effect = DragDropEffects.None;
    }

    /// <summary>
    /// Asks first, then removes icons of iconType. In expand mode only the public ones are removed,
    /// matching what Icons lists. Rescan(null) leaves no selection.
    /// </summary>
    private void DeleteAllIcons(object sender, EventArgs e)
    {
      if (!AlfaGui.ShowWarningYesNo("Would you like to irrevocably delete all images?"))
        return;

      try
      {
        if (designManager.ModelSource.ExpandManager.IsExpand)
          im.RemoveAllPublicIcons(iconType);
        else
          im.RemoveAllIcons(iconType);

        Rescan(null);
      }
      catch (Exception ex)
      {
        AlfaGui.ShowError(ex.Message);
      }
    }

    /// <summary>
    /// Lets the user pick several image files and adds each one under a unique name. Loading
    /// matches OnDragDrop, and the developer flag chooses the AddIcon overload without an
    /// accessibility argument. Unlike OnDragDrop, one exception stops the remaining files, and the
    /// icons already added stay.
    /// </summary>
    private void AddIcons(object sender, EventArgs e)
    {
      OpenFileDialog ofd = new OpenFileDialog();
      ofd.Filter =
        "Bitmap Files (*.bmp)|*.bmp|" +
        "Dib Files (*.dib)|*.dib|" +
        "Gif Files (*.gif)|*.gif|" +
        "JPG Files (*.jpg)|*.jpg|" +
        "JPE Files (*.jpe)|*.jpe|" +
        "PNG Files (*.png)|*.png|" +
        "Icon Files (*.ico)|*.ico";

      // For SVG icons the raster filter is replaced, so only .svg files can be picked.
      if (iconType == AlfaIconType.SVG)
        ofd.Filter = "SVG Files (*.svg)|*.svg";

      ofd.Multiselect = true;
      if (ofd.ShowDialog() != DialogResult.OK)
        return;

      try
      {
        AlfaIcon result = null;

        for (int i = 0; i < ofd.FileNames.Length; i++)
        {
          string filename = ofd.FileNames[i];
          ImageFormat format = AlfaImage.GetImageFormat(filename);
          object image = null;

          if (iconType == AlfaIconType.SVG)
            image = File.ReadAllBytes(filename);

          else if ((iconType == AlfaIconType.OriginalImage) && (format != ImageFormat.Bmp))
            image = File.ReadAllBytes(filename);
          else
            image = Image.FromFile(filename);

          try
          {
            FileInfo fi = new FileInfo(filename);
            string name = fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length);
            if (designManager.ModelSource.ExpandManager.IsDeveloper)
              result = im.AddIcon(im.GetUniqueName(name, iconType), filename, image, iconType, true);
            else
              result = im.AddIcon(im.GetUniqueName(name, iconType), filename, image, iconType, true, AlfaAccessibility.Public);
          }
          finally
          {
            // Disposing in finally frees the decoded Image even when AddIcon throws.
            if (image is Image)
            {
              ((Image)image).Dispose();
            }
          }
        }
        Rescan(result);
      }
      catch (Exception ex)
      {
        AlfaGui.ShowError(ex.Message);
      }
    }

    /// <summary>
    /// Asks for a target folder; a cancelled dialog or an empty path ends without exporting. The
    /// sender's name decides between every listed icon and the selected one, and its UserTag gives
    /// the extension. A wait cursor shows while the files are written and is reset on error too.
    /// </summary>
    private void ExportIcons(object sender, EventArgs e)
    {
      AlfaDesignMenuItem itemMenu = (AlfaDesignMenuItem)sender;
      AlfaFolderBrowser exportFolderBrowser = new AlfaFolderBrowser();

      if (exportFolderBrowser.ShowDialog() != DialogResult.OK)
      {
        exportFolderBrowser.Dispose();
        return;
      }

      if (exportFolderBrowser.DirectoryPath == "")
      {
        exportFolderBrowser.Dispose();
        return;
      }


      string exportPath = exportFolderBrowser.DirectoryPath;
      exportFolderBrowser.Dispose();
      string iconFormat = (string)itemMenu.UserTag;
      try
      {
        AlfaIconArray icons = new AlfaIconArray();

        if (itemMenu.Name == "ExportAllIconsGif" ||
            itemMenu.Name == "ExportAllIconsBmp" ||
            itemMenu.Name == "ExportAllIconsPng" ||
            itemMenu.Name == "ExportAllIconsSvg")
        {
          for (int i = 0; i < listBox.Items.Count; i++)
          {
            AlfaIcon icon = (AlfaIcon)listBox.Items[i];
            icons.Add(icon);
          }
        }
        else
        {
          icons.Add((AlfaIcon)listBox.SelectedItem);
        }

        Cursor = Cursors.WaitCursor;
        for (int i = 0; i < icons.Count; i++)
        {
          AlfaIcon anIcon = icons[i];
          SaveImage(exportPath, anIcon, iconFormat);
        }
        Cursor = Cursors.Default;
      }
      catch (Exception ex)
      {
        Cursor = Cursors.Default;
        AlfaGui.ShowError(ex.Message);
      }
    }

    /// <summary>
    /// Writes one icon to dir\Name plus the extension; for example "D:\out", "arrow" and ".png"
    /// give "D:\out\arrow.png". BMP and JPEG are saved from a Bitmap copy, PNG and GIF go through
    /// the transparent save helpers, and SVG is rebuilt from raw bytes. An unknown extension shows
    /// an error and writes nothing.
    /// </summary>
    private void SaveImage(string dir, AlfaIcon anIcon, string aFormat)
    {
      string fileName = dir + @"\" + (anIcon.Name) + aFormat;

      Bitmap bmp = null;

      try
      {
        switch (aFormat)
        {
          case ".bmp":
            bmp = new Bitmap(anIcon.Image);
            bmp.Save(fileName, ImageFormat.Bmp);
            break;
          case ".png":
            bmp = new Bitmap(anIcon.Image);
            QuanoLixImageUtils.SaveTransparentPNG(anIcon.Image, fileName);
            break;
          case ".jpeg":
            bmp = new Bitmap(anIcon.Image);
            bmp.Save(fileName, ImageFormat.Jpeg);
            break;
          case ".gif":
            bmp = new Bitmap(anIcon.Image);
            QuanoLixImageUtils.SaveTransparentGIF(anIcon.Image, fileName);
            break;
          case ".svg":
            SvgImage aSvg = null;

            // SVG export parses the icon's raw ImageBuffer rather than its Image, because SVG
            // icons are stored as bytes.
            using (var stream = new MemoryStream(anIcon.ImageBuffer))
            {
              aSvg = SvgImage.FromStream(stream);
            }
            aSvg.Save(fileName);
            break;
          default:
            AlfaGui.ShowError("Unknown file format.");
            break;
        }
      }
      finally
      {
        // The Bitmap copy is disposed even if saving throws.
        if (bmp != null)
          bmp.Dispose();
      }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Code inserted by Designer
    /// <summary>
    /// The list box fills the control inside a 1-pixel padding. It handles drag and drop, owner
    /// draws its rows and refreshes the property grid on selection. The control's Paint event draws
    /// the frame.
    /// </summary>
    private void InitializeComponent()
    {
      listBox = new ListBox();
      SuspendLayout();
      listBox.AllowDrop = true;
      listBox.BorderStyle = BorderStyle.None;
      listBox.Dock = DockStyle.Fill;
      listBox.DrawMode = DrawMode.OwnerDrawFixed;
      listBox.IntegralHeight = false;
      listBox.ItemHeight = 16;
      listBox.Location = new Point(1, 1);
      listBox.Name = "listBox";
      listBox.Size = new Size(582, 483);
      listBox.TabIndex = 4;
      listBox.DragDrop += new DragEventHandler(OnDragDrop);
      listBox.DrawItem += new DrawItemEventHandler(OnDrawItem);
      listBox.SelectedIndexChanged += new EventHandler(OnSelectItem);
      listBox.DragOver += new DragEventHandler(OnDragOver);

      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      Controls.Add(listBox);
      Name = "AlfaIconDesigner";
      Padding = new System.Windows.Forms.Padding(1);
      Size = new Size(584, 485);
      Paint += new PaintEventHandler(OnPaintFrame);
      ResumeLayout(false);

    }
    #endregion

    /// <summary>
    /// Draws a 1-pixel border in the padding area around the docked list. Width - 1 and Height - 1
    /// keep the right and bottom edges inside the control.
    /// </summary>
    private void OnPaintFrame(object sender, PaintEventArgs e)
    {
      Pen pen = new Pen(AlfaGuiScheme.CurrentScheme.DataSetBorderColor);
      e.Graphics.DrawRectangle(pen, 0, 0, this.Width - 1, this.Height - 1);
      pen.Dispose();
    }

    /// <summary>
    /// Owner-draws one row. A raster icon is scaled to 22×22, its bottom-left pixel colour is made
    /// transparent, and the text starts 22 pixels in. SVG rows get the default background and text
    /// from x 0. Index -1 arrives when there is no item to draw and is ignored.
    /// </summary>
    private void OnDrawItem(object sender, DrawItemEventArgs e)
    {
      if (e.Index < 0)
        return;

      AlfaIcon icon = (AlfaIcon)listBox.Items[e.Index];
      bool selected = ((e.State & DrawItemState.Selected) == DrawItemState.Selected);
      int pictureRightPos = 0;
      if (icon.IconType != AlfaIconType.SVG)
      {
        Bitmap bmp = new Bitmap(icon.Image, 22, 22);
        // The bottom-left pixel is taken as the icon's background colour, so every pixel of that
        // colour becomes transparent.
        Color bc = bmp.GetPixel(0, bmp.Height - 1);
        bmp.MakeTransparent(bc);
        if (selected)
        {
          e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds.Left, e.Bounds.Top, e.Bounds.Width, e.Bounds.Height);
        }
        else
        {
          SolidBrush brush = new SolidBrush(listBox.BackColor);
          e.Graphics.FillRectangle(brush, 0, e.Bounds.Top, e.Bounds.Width, e.Bounds.Height);
          brush.Dispose();
        }

        // With ItemHeight 16 the offset is (16 - 22) / 2 = -3, so the image extends 3 pixels
        // beyond the top and bottom of its row.
        e.Graphics.DrawImage(bmp, 0, e.Bounds.Top + (e.Bounds.Height - bmp.Height) / 2);
        pictureRightPos = bmp.Width;
        bmp.Dispose();
      }
      else
        e.DrawBackground();

      if (selected)
      {
        e.Graphics.DrawString(icon.ToString(), e.Font, SystemBrushes.HighlightText, new RectangleF(pictureRightPos, e.Bounds.Top, e.Bounds.Right - pictureRightPos, e.Bounds.Height));
      }
      else
      {
        e.Graphics.DrawString(icon.ToString(), e.Font, SystemBrushes.ControlText, new RectangleF(pictureRightPos, e.Bounds.Top, e.Bounds.Right - pictureRightPos, e.Bounds.Height));
      }
    }

  }
}

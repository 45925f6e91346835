/*
 * Hosts a modal dialog for editing a cards-view report definition as a tree beside a property
 * grid. On load, the form finds the report view's "Presentation"/"CardsView" control and parses
 * its XML into a CardsViewReportDef. It shows that definition as a root node with a "Root Query"
 * child and a container of picture definitions. Selecting a node puts a descriptor for its Tag in
 * the grid, and descriptor change events update node captions. Right-click menus add, delete, copy
 * or paste definitions. Edits work directly on the parsed object, which is written back to the
 * control's XML only when the dialog closes with OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Drawing.Text;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using PrideRen;
using QuanoLix;
using AlfaCore;
using BellaTra;

namespace ITPlanDesign
{
	public class CardsViewReportDesigner : ReportDesignerBase
	{
		/// <summary>
		/// Parsed copy of the control's XML that every tree node Tag points into; stays null when
		/// the view has no cards-view control.
		/// </summary>
		CardsViewReportDef report;

    private System.ComponentModel.IContainer components;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.TreeView treeView;
		private System.Windows.Forms.ImageList imageList;
    private AlfaPropertyGrid propGrid;
    private Panel btnPanel;
    private AlfaButtonControl btnCancel;
    private AlfaButtonControl btnOk;
    private Panel rightPanel;
    private Panel objectCaptionPanel;
    private Label captionLabel;

    // node tags
    private string pictContTag = "PictCont";

    public CardsViewReportDesigner()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
      // InitBase must run after InitializeComponent, because propGrid and captionLabel are created
      // there.
      InitBase(propGrid, captionLabel);
    }

    public CardsViewReportDesigner(AlfaModelSource aMS, AlfaReport aReport)
      : base(aMS, aReport)
    {
      InitializeComponent();
      InitBase(propGrid, captionLabel);
    }

    /// <summary>
    /// Opens the designer modally for the report and disposes it afterwards. It returns false only
    /// on Cancel, so any other dialog result counts as accepted.
    /// </summary>
    public static bool Start(Control aParent, AlfaModelSource ms, AlfaReport aReport)
    {
      // An empty View name is rejected before any form is built.
      if (aReport.View == "")
      {
        throw new AlfaSolutionException(ITPlanSolution.SolTr.Translate("You must first create a view for the report."));
      }
      CardsViewReportDesigner sep = new CardsViewReportDesigner(ms, aReport);
      DialogResult dr = sep.ShowDialog(aParent);
      sep.Dispose();
      if (dr == DialogResult.Cancel)
      {
        return false;
      }
      return true;
    }

		/// <summary>
		/// Load handler: uses the report's view, creating a custom one if none exists, and takes
		/// the first control whose Type is "Presentation" and SubType is "CardsView". If no control
		/// matches, report stays null and the tree is left empty.
		/// </summary>
		private void OnLoad(object sender, EventArgs e)
		{
      AlfaViewDef view = alfaReport.ViewDef;
      if (view == null)
      {
        view = alfaReport.CreateCustomReportView(ms);
      }

      AlfaControlDefArray cda = view.GetAllControls();

      // find Presentation.CardView design
      for (int i = 0; i < cda.Count; i++)
      {
        AlfaControlDef cd = cda[i];
        if (cd.Type.Equals("Presentation") && cd.SubType.Equals("CardsView"))
        {
          controlDef = cd;
          break;
        }
      }

      if (controlDef != null)
      {
        report = new CardsViewReportDef();
        report.ReadXml(controlDef.XmlDef);
        // The definition's name is taken from the report so the root node caption matches it.
        report.Name = alfaReport.Name;
        RescanTree(null);
      }
    }

    /// <summary>
    /// Serializes the edited definition back into the control only on OK. On Cancel the parsed copy
    /// is discarded, so edits made in the grid are lost.
    /// </summary>
    private void OnClosing(object sender, FormClosingEventArgs e)
		{
      if (DialogResult == DialogResult.OK && controlDef != null && report != null)
      {
        controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
      }
		}

    public TreeNodeCollection Nodes
    {
      get { return treeView.Nodes; }
    }

    protected TreeNode SelectedNode
    {
      get { return treeView.SelectedNode; }
      set { treeView.SelectedNode = value; }
    }

    protected void BeginUpdate()
    {
      treeView.BeginUpdate();
    }

    protected void EndUpdate()
    {
      treeView.EndUpdate();
    }

    protected TreeNode GetNodeAt(Point aPoint)
    {
      return treeView.GetNodeAt(aPoint);
    }

    private void OnAfterSelect(object sender, TreeViewEventArgs e)
		{
			SetPropertyGridObject(SelectedNode);
      SetGridCaption(SelectedNode);
    }

    /// <summary>
    /// Rebuilds the whole tree from report inside BeginUpdate/EndUpdate to avoid flicker. With a
    /// null aSelObj the root node ends up selected. Exceptions are collected into errors instead of
    /// propagating, and the finally block always resets the cursor to Default.
    /// </summary>
    public void RescanTree(Object aSelObj)
    {
      try
      {
        errors.Clear();

        Cursor currCursor = this.Cursor;
        this.Cursor = Cursors.WaitCursor;

        BeginUpdate();
        Nodes.Clear();

        reportRoot = Nodes.Add(alfaReport.Name);
        reportRoot.Tag = report;
        reportRoot.ImageKey = "Report";
        reportRoot.SelectedImageKey = "Report";

        BuildReportNode(reportRoot, report, aSelObj);

        EndUpdate();
        this.Cursor = currCursor;

        reportRoot.Expand();
        if (aSelObj == null)
        {
          SelectedNode = reportRoot;
        }
        SelectedNode.EnsureVisible();
      }
      catch (Exception exc)
      {
        EndUpdate();
        errors.Add(exc.Message);
      }
      finally
      {
        this.Cursor = Cursors.Default;
      }
    }

    /// <summary>
    /// Sets a node's Tag, caption and image from the semantic object's type. The report shows its
    /// Name, the query a fixed translated caption and a picture definition its ColName. Objects of
    /// other types leave the node unchanged.
    /// </summary>
    private void SetNodeProperties(TreeNode aNode, Object aSemObj)
    {
      // report def node
      if (aSemObj is CardsViewReportDef)
      {
        CardsViewReportDef report = (CardsViewReportDef)aSemObj;
        aNode.Tag = report;
        aNode.Text = report.Name;
        aNode.ImageKey = "Report";
        aNode.SelectedImageKey = "Report";
        return;
      }

      // root query node
      if (aSemObj is ReportQueryDef)
      {
        ReportQueryDef rootQuery = (ReportQueryDef)aSemObj;
        aNode.Tag = rootQuery;
        aNode.Text = Tr.Translate("Root Query");
        aNode.ImageKey = "Sql";
        aNode.SelectedImageKey = "Sql";
        return;
      }

      // picture def node
      if (aSemObj is CardsViewReportDef.CardViewPictureDef)
      {
        CardsViewReportDef.CardViewPictureDef pictDef = (CardsViewReportDef.CardViewPictureDef)aSemObj;
        aNode.Tag = pictDef;
        aNode.Text = pictDef.ColName;
        aNode.ImageKey = "Item";
        aNode.SelectedImageKey = "Item";
      }
    }

    /// <summary>
    /// Builds two children under the report node: the root query node and the picture container,
    /// which holds one child per entry in report.PictureDefs, in list order.
    /// </summary>
    private void BuildReportNode(TreeNode aNode, CardsViewReportDef anObj, Object aSelObj)
    {
      aNode.Nodes.Clear();
      SetNodeProperties(aNode, anObj);

      TreeNode tnRootQuery = aNode.Nodes.Add("");
      SetNodeProperties(tnRootQuery, anObj.RootQuery);

      // subnode PictureDefs
      TreeNode tnPictureDefs = aNode.Nodes.Add(ITPlanSolution.SolTr.Translate("Picture rendering definitions"));
      tnPictureDefs.Tag = pictContTag;

      for (int i = 0; i < report.PictureDefs.Count; i++)
      {
        CardsViewReportDef.CardViewPictureDef pictDef = report.PictureDefs[i];
        CreatePictDefNode(tnPictureDefs, pictDef, pictDef);
      }
    }

    /// <summary>
    /// Adds a picture node under the parent and selects it when anObj is the requested selection.
    /// CmAddNewPictDef relies on this to select a newly added definition.
    /// </summary>
    private void CreatePictDefNode(TreeNode aParentNode, CardsViewReportDef.CardViewPictureDef anObj, Object aSelObj)
    {
      TreeNode node = aParentNode.Nodes.Add(anObj.ColName);
      if (anObj == aSelObj)
      {
        SelectedNode = node;
      }
      BuildPictDefNode(node, anObj, aSelObj);
    }

    private void BuildPictDefNode(TreeNode aNode, CardsViewReportDef.CardViewPictureDef anObj, Object aSelObj)
    {
      aNode.Nodes.Clear();
      SetNodeProperties(aNode, anObj);
    }

    /// <summary>
    /// Shows the node's Tag in the property grid by wrapping it in the matching descriptor. The
    /// caption is cleared first so it stays empty when there is no node. Tags of other types, such
    /// as the container string, leave the grid empty.
    /// </summary>
    private void SetPropertyGridObject(TreeNode aNode)
    {
      captionLabel.Text = "";
      if (propGrid == null)
        return;
      if (aNode == null)
        return;

      // check for PropertyGrid problems, workaround for .NET bug	
      propGrid.SelectedObject = null;
      // select current node content into PropertyGrid
      captionLabel.Text = aNode.Text;
      AlfaObjDescriptor descr = null;
      if ((aNode.Tag is CardsViewReportDef))
      {
        CardsViewReportDef tmp = (CardsViewReportDef)aNode.Tag;
        descr = new CardsViewReportDescriptor(propGrid, tmp);
        propGrid.SelectedObject = descr;
        // Member changes of each descriptor are routed to OnNodeChanged. Only the report
        // descriptor also forwards method changes.
        descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
        descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
      }
      else if (aNode.Tag is ReportQueryDef)
      {
        ReportQueryDef tmp = (ReportQueryDef)aNode.Tag;
        descr = new ITPlanSolution.ReportQueryDescriptor(propGrid, tmp);
        propGrid.SelectedObject = descr;
        descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
      }
      else if (aNode.Tag is CardsViewReportDef.CardViewPictureDef)
      {
        CardsViewReportDef.CardViewPictureDef tmp = (CardsViewReportDef.CardViewPictureDef)aNode.Tag;
        descr = new CardViewPictureDescriptor(propGrid, tmp);
        propGrid.SelectedObject = descr;
        descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
      }
    }

    /// <summary>
    /// Reacts to a property edit on the selected node. Objects implementing IIxviDexInfo get their
    /// TechInfo updated. The node is relabelled only for "Name" or "ColName", the two properties
    /// SetNodeProperties uses as captions.
    /// </summary>
    public void OnNodeChanged(object sender, AlfaDEventArgs e)
    {
      TreeNode node = SelectedNode;
      if (node == null)
        return;

      Object obj = SelectedNode.Tag;
      if (obj is IIxviDexInfo)
      {
        ((IIxviDexInfo)obj).TechInfo.ChangeTechInfo();
      }
      if (e.Property.Name == "Name" || e.Property.Name == "ColName")
      {
        BeginUpdate();
        SetNodeProperties(SelectedNode, node.Tag);
        EndUpdate();
      }
      propGrid.Refresh();
    }

    private bool IsPictContNode(TreeNode aNode)
    {
      return (aNode.Tag is string) && (((string)aNode.Tag) == pictContTag);
    }

    /// <summary>
    /// Right-click handler: first selects the node under the pointer so the menu commands act on
    /// it. It then builds a menu for that node's kind: "add" for the picture container, copy/paste
    /// for the root query, delete for a picture definition. The report root gets no entries, so no
    /// menu is shown.
    /// </summary>
    private void OnMouseDown(object sender, MouseEventArgs e)
    {
      if (e.Button != MouseButtons.Right)
      {
        return;
      }

      TreeNode node = GetNodeAt(new Point(e.X, e.Y));
      if (node == null)
      {
        return;
      }

      SelectedNode = node;

      AlfaUniEntry entry = null;
      currentContextMenu = new AlfaContextMenu();
      TreeNode currNode = node;

      if (currNode != null)
      {
        if (IsPictContNode(node))
        {
          entry = new AlfaUniEntry("addNewPictDef", ITPlanSolution.SolTr.Translate("Add Picture Definition"), null, false);
          entry.Handler += new ActionHandler(CmAddNewPictDef);
          currentContextMenu.Entries.Add(entry);
        }
        else if (currNode.Tag is ReportQueryDef)
        {
          entry = AlfaMenuManager.CreateCopyEntry();
          entry.Handler += new ActionHandler(CmCopy);
          entry.Enabler += new ItemEnabler(CeCopy);
          currentContextMenu.AddEntry(entry);

          entry = AlfaMenuManager.CreatePasteEntry();
          entry.Handler += new ActionHandler(CmPaste);
          entry.Enabler += new ItemEnabler(CePaste);
          currentContextMenu.AddEntry(entry);
        }
        else if (currNode.Tag is CardsViewReportDef.CardViewPictureDef)
        {
          entry = AlfaMenuManager.CreateDeleteEntry();
          entry.Handler += new ActionHandler(CmDelete);
          entry.Enabler += new ItemEnabler(CeDelete);
          currentContextMenu.AddEntry(entry);
        }
      }

      if (currentContextMenu.Entries.Count > 0)
      {
        currentContextMenu.Show(this, new Point(e.X, e.Y));
      }
    }

    /// <summary>
    /// Serializes the selected Tag inside a DefFragment wrapper element to UTF-8 text, then puts it
    /// on the clipboard. A serialization failure shows a warning and returns before the clipboard
    /// is touched. A Tag that is not IAlfaXmlSerializable yields an empty DefFragment.
    /// </summary>
    private void CmCopy(AlfaUniEntry anEntry)
    {
      string textContent = "";
      AlfaXmlWriter writer = null;
      StreamReader sr = null;

      try
      {
        TreeNode tn = SelectedNode;
        if (tn == null)
        {
          return;
        }

        MemoryStream ms = new MemoryStream();
        writer = new AlfaXmlWriter(ms, Encoding.UTF8);
        writer.WriteStartDocument();
        writer.WriteStartElement("DefFragment");

        // write selected def fragment
        if (tn.Tag is IAlfaXmlSerializable)
          ((IAlfaXmlSerializable)tn.Tag).WriteXml(writer);

        writer.WriteEndElement();
        writer.WriteEndDocument();
        writer.Flush();
        // The stream is rewound so the reader starts at the beginning of the written XML.
        ms.Position = 0;

        sr = new StreamReader(ms, Encoding.UTF8);
        textContent = sr.ReadToEnd();
      }
      catch (Exception e)
      {
        AlfaGui.ShowWarning(e.Message);
        return;
      }
      finally
      {
        if (writer != null)
          writer.Close();
        if (sr != null)
          sr.Close();
      }

      try
      {
        // Passing true keeps the data available after the application exits.
        Clipboard.SetDataObject(textContent, true);
      }
      catch (Exception e)
      {
        AlfaGui.ShowWarning(e.Message);
      }
    }

    /// <summary>
    /// Enables Copy only when the selected Tag can serialize itself to XML.
    /// </summary>
    private void CeCopy(AlfaUniEntry entry)
    {
      bool act = false;
      TreeNode tn = SelectedNode;
      if (tn != null && tn.Tag != null && tn.Tag is IAlfaXmlSerializable)
      {
        act = true;
      }
      entry.Enabled = act;
    }

    /// <summary>
    /// Reads clipboard text as XML, preferring Unicode text and falling back to plain text; with
    /// neither present it does nothing. The content is applied only when the selected node holds a
    /// ReportQueryDef.
    /// </summary>
    private void CmPaste(AlfaUniEntry anEntry)
    {
      XmlTextReader reader = null;

      try
      {
        TreeNode selNode = SelectedNode;
        if (selNode == null)
        {
          return;
        }

        IDataObject dataObject = Clipboard.GetDataObject();

        if (dataObject.GetDataPresent(DataFormats.UnicodeText))
        {
          reader = new XmlTextReader(new StringReader(
            (string)dataObject.GetData(DataFormats.UnicodeText)));
        }
        else if (dataObject.GetDataPresent(DataFormats.Text))
        {
          reader = new XmlTextReader(new StringReader(
            (string)dataObject.GetData(DataFormats.Text)));
        }
        else
        {
          return;
        }
        // A null XmlResolver stops external references in the pasted XML from being resolved.
        reader.XmlResolver = null;

        if (selNode.Tag is ReportQueryDef)
        {
          PasteInRootQuery(reader, selNode);
        }
      }
      catch (Exception e)
      {
        AlfaGui.ShowWarning(e.Message);
      }
      finally
      {
        if (reader != null)
          reader.Close();
      }
    }

    /// <summary>
    /// Enables Paste whenever any node is selected and the clipboard reports Text. Clipboard access
    /// errors are swallowed and leave the entry disabled.
    /// </summary>
    private void CePaste(AlfaUniEntry entry)
    {
      bool act = false;
      if (SelectedNode != null)
      {
        try
        {
          IDataObject dataObject = Clipboard.GetDataObject();

          if (dataObject.GetDataPresent(DataFormats.Text))
          {
            act = true;
          }
        }
        catch
        {
        }
      }
      entry.Enabled = act;
    }

    /// <summary>
    /// Scans forward to the first element named "Query" at any depth and reads it into the existing
    /// root query. For example, "&lt;DefFragment&gt;&lt;Query .../&gt;&lt;/DefFragment&gt;" skips
    /// the wrapper and reads the inner element. The grid is then rebuilt so it shows the new
    /// values; if no such element exists, a warning is shown.
    /// </summary>
    private void PasteInRootQuery(XmlReader reader, TreeNode aNode)
    {
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element &&
          reader.Name == "Query")
        {
          report.RootQuery.ReadXml(reader);
          SetPropertyGridObject(SelectedNode);
          return;
        }
      }

      AlfaGui.ShowWarning(Tr.Translate("Clipboard contains no valid definition."));
    }

    protected void OnDoubleClick(object sender, System.EventArgs e)
    {
      if (SelectedNode == null)
      {
        return;
      }
      Object obj = SelectedNode.Tag;
    }

    /// <summary>
    /// Invoked from the container node's menu, so SelectedNode is the container when this starts.
    /// The new definition is added to report.PictureDefs before its node is created. Because
    /// pictDef is passed as the selection, SelectedNode is the new node afterwards and the grid
    /// shows it.
    /// </summary>
    protected void CmAddNewPictDef(AlfaUniEntry anEntry)
    {
      try
      {
        if (SelectedNode == null || SelectedNode.Tag == null)
        {
          return;
        }

        CardsViewReportDef.CardViewPictureDef pictDef = CardsViewReportDef.CardViewPictureDef.CreatePictDef(report);
        report.PictureDefs.Add(pictDef);

        BeginUpdate();
        CreatePictDefNode(SelectedNode, pictDef, pictDef);
        if (SelectedNode != null)
        {
          SelectedNode.EnsureVisible();
        }

        EndUpdate();
        SetPropertyGridObject(SelectedNode);
      }
      catch (Exception exc)
      {
        AlfaGui.ShowError(exc.Message);
      }
    }

    private void CeDelete(AlfaUniEntry entry)
    {
      entry.Enabled = true;    
    }

    /// <summary>
    /// After confirmation, removes the definition from the model first and then its node, keeping
    /// the tree and report.PictureDefs in step.
    /// </summary>
    private void CmDelete(AlfaUniEntry anEntry)
    {
      TreeNode tn = SelectedNode;
      if (tn != null && tn.Tag is CardsViewReportDef.CardViewPictureDef)
      {
        if (AlfaGui.ShowWarningYesNo(ITPlanSolution.SolTr.Translate("Would you like to delete the picture definition?")))
        {
          CardsViewReportDef.CardViewPictureDef pictDef = (CardsViewReportDef.CardViewPictureDef)tn.Tag;
          report.PictureDefs.Remove(pictDef);
          DeleteNode(tn);
        }
      }
    }

    /// <summary>
    /// The replacement selection is read before Remove, because a detached node no longer has a
    /// sibling or parent. It uses the next sibling, or else the parent: deleting the last of three
    /// picture nodes selects the container.
    /// </summary>
    private void DeleteNode(TreeNode aNode)
    {
      BeginUpdate();
      TreeNode tn = aNode.NextNode;
      if (tn == null)
      {
        tn = aNode.Parent;
      }
      aNode.Remove();
      if (tn != null)
      {
        SelectedNode = tn;
        SelectedNode.EnsureVisible();
      }
      EndUpdate();
    }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only managed components are released, and only when disposing explicitly; base
			// cleanup always runs.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TreeMapReportDesigner));
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.treeView = new System.Windows.Forms.TreeView();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.rightPanel = new System.Windows.Forms.Panel();
			this.propGrid = new BellaTra.AlfaPropertyGrid();
			this.objectCaptionPanel = new System.Windows.Forms.Panel();
			this.captionLabel = new System.Windows.Forms.Label();
			this.btnPanel = new System.Windows.Forms.Panel();
			this.btnCancel = new BellaTra.AlfaButtonControl();
			this.btnOk = new BellaTra.AlfaButtonControl();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.rightPanel.SuspendLayout();
			this.objectCaptionPanel.SuspendLayout();
			this.btnPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.treeView);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.rightPanel);
			this.splitContainer1.Size = new System.Drawing.Size(834, 482);
			this.splitContainer1.SplitterDistance = 312;
			this.splitContainer1.TabIndex = 0;
			// 
			// treeView
			// 
			this.treeView.AllowDrop = true;
			this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeView.ImageIndex = 0;
			this.treeView.ImageList = this.imageList;
			this.treeView.Location = new System.Drawing.Point(0, 0);
			this.treeView.Name = "treeView";
			this.treeView.SelectedImageIndex = 0;
			this.treeView.Size = new System.Drawing.Size(312, 482);
			this.treeView.TabIndex = 0;
			this.treeView.HideSelection = false;
			this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterSelect);
			this.treeView.DoubleClick += new System.EventHandler(this.OnDoubleClick);
			this.treeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
			// 
			// imageList
			// 
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList.Images.SetKeyName(0, "Report");
			this.imageList.Images.SetKeyName(4, "Item");
			this.imageList.Images.SetKeyName(5, "Sql");
			// 
			// rightPanel
			// 
			this.rightPanel.Controls.Add(this.propGrid);
			this.rightPanel.Controls.Add(this.objectCaptionPanel);
			this.rightPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rightPanel.Location = new System.Drawing.Point(0, 0);
			this.rightPanel.Name = "rightPanel";
			this.rightPanel.Size = new System.Drawing.Size(518, 482);
			this.rightPanel.TabIndex = 1;
			// 
			// propGrid
			// 
			this.propGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.propGrid.Location = new System.Drawing.Point(0, 29);
			this.propGrid.Name = "propGrid";
			this.propGrid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
			this.propGrid.Size = new System.Drawing.Size(518, 453);
			this.propGrid.TabIndex = 0;
			this.propGrid.ToolbarVisible = false;
			// 
			// objectCaptionPanel
			// 
			this.objectCaptionPanel.Controls.Add(this.captionLabel);
			this.objectCaptionPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.objectCaptionPanel.Location = new System.Drawing.Point(0, 0);
			this.objectCaptionPanel.Name = "objectCaptionPanel";
			this.objectCaptionPanel.Size = new System.Drawing.Size(518, 29);
			this.objectCaptionPanel.TabIndex = 0;
			// 
			// captionLabel
			// 
			this.captionLabel.AutoSize = true;
			this.captionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.captionLabel.Location = new System.Drawing.Point(7, 6);
			this.captionLabel.Name = "captionLabel";
			this.captionLabel.Size = new System.Drawing.Size(0, 13);
			this.captionLabel.TabIndex = 0;
			// 
			// btnPanel
			// 
			this.btnPanel.Controls.Add(this.btnCancel);
			this.btnPanel.Controls.Add(this.btnOk);
			this.btnPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.btnPanel.Location = new System.Drawing.Point(0, 482);
			this.btnPanel.Name = "btnPanel";
			this.btnPanel.Size = new System.Drawing.Size(834, 57);
			this.btnPanel.TabIndex = 4;
			// 
			// btnCancel
			// 
			this.btnCancel.Active = false;
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.BackColor = System.Drawing.Color.FromArgb(((int)(222)), ((int)(222)), ((int)(222)));
			this.btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.DrawPictureFrame = true;
			this.btnCancel.DropDownList = null;
			this.btnCancel.FlatAppearance.BorderSize = 0;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnCancel.Font = new System.Drawing.Font("Arial", 8.25F);
			this.btnCancel.Location = new System.Drawing.Point(742, 20);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Picture = null;
			this.btnCancel.PopupAlignment = System.Windows.Forms.DockStyle.Right;
			this.btnCancel.PushButton = false;
			this.btnCancel.Size = new System.Drawing.Size(80, 25);
			this.btnCancel.StringAlignment = System.Drawing.StringAlignment.Center;
			this.btnCancel.TabIndex = 10;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Type = BellaTra.AlfaButtonControlType.Simple;
			this.btnCancel.UseVisualStyleBackColor = false;
			this.btnCancel.UserData = null;
			// 
			// btnOk
			// 
			this.btnOk.Active = false;
			this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOk.BackColor = System.Drawing.Color.FromArgb(((int)(222)), ((int)(222)), ((int)(222)));
			this.btnOk.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.DrawPictureFrame = true;
			this.btnOk.DropDownList = null;
			this.btnOk.FlatAppearance.BorderSize = 0;
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnOk.Font = new System.Drawing.Font("Arial", 8.25F);
			this.btnOk.Location = new System.Drawing.Point(657, 20);
			this.btnOk.Name = "btnOk";
			this.btnOk.Picture = null;
			this.btnOk.PopupAlignment = System.Windows.Forms.DockStyle.Right;
			this.btnOk.PushButton = false;
			this.btnOk.Size = new System.Drawing.Size(80, 25);
			this.btnOk.StringAlignment = System.Drawing.StringAlignment.Center;
			this.btnOk.TabIndex = 9;
			this.btnOk.Text = "OK";
			this.btnOk.Type = BellaTra.AlfaButtonControlType.Simple;
			this.btnOk.UseVisualStyleBackColor = false;
			this.btnOk.UserData = null;
			// 
			// CardViewReportDesigner
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(834, 539);
			this.Controls.Add(this.splitContainer1);
			this.Controls.Add(this.btnPanel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "CardViewReportDesigner";
			this.Text = "Card View Report Assistant";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
			this.Load += new System.EventHandler(this.OnLoad);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.rightPanel.ResumeLayout(false);
			this.objectCaptionPanel.ResumeLayout(false);
			this.objectCaptionPanel.PerformLayout();
			this.btnPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}

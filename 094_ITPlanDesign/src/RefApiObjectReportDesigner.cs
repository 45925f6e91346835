/*
 * Runs a modal dialog that edits a report definition stored as XML inside the report view's first
 * control of type "Presentation" and subtype "DataSet". Start opens the dialog. OnLoad finds that
 * control, reads its XmlDef into a RefApiObjectReportDef, and builds a two-level tree: a report
 * root with a single query child. Selecting a node puts a descriptor for its Tag into the property
 * grid, and edits there come back through OnNodeChanged. Copy and paste move a node's definition
 * through the clipboard as XML. Closing with OK writes the report back into the control's XmlDef;
 * Cancel leaves it unchanged.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Linq;
using System.IO;

using AlfaCore;
using QuanoLix;
using PrideRen;
using BellaTra;

namespace ITPlanDesign {
  public class RefApiObjectReportDesigner:ReportDesignerBase {
    /// <summary>
    /// The definition being edited. It stays null until OnLoad finds the DataSet control, is
    /// replaced when a report is pasted onto the root, and is serialized back on an OK close.
    /// </summary>
    private ITPlanSolution.RefApiObjectReportDef report;             

    public RefApiObjectReportDesigner() {
      InitializeComponent();
      InitBase(propGrid, captionLabel);
    }

    /// <summary>
    /// The model source and report go to the base constructor; OnLoad later reads them through ms
    /// and alfaReport.
    /// </summary>
    public RefApiObjectReportDesigner(AlfaModelSource aMS, AlfaReport aReport):base(aMS, aReport) {
      InitializeComponent();
      InitBase(propGrid, captionLabel);
    }
  
    /// <summary>
    /// Throws when the report's View is the empty string, so a view must exist before the dialog
    /// opens. Returns false only for a Cancel result and true for any other result; the dialog is
    /// disposed before returning.
    /// </summary>
    public static bool Start(System.Windows.Forms.Control aParent, AlfaModelSource ms, AlfaReport aReport) {
      if (aReport.View=="")    
        throw new AlfaSolutionException(ITPlanSolution.SolTr.Translate("You must first create a view for the report."));

      RefApiObjectReportDesigner designer=new RefApiObjectReportDesigner(ms, aReport);
      DialogResult result= designer.ShowDialog(aParent);
      designer.Dispose();

      if (result==DialogResult.Cancel)
        return false;
      else
        return true;
    }

    private void OnLoad(object sender, System.EventArgs e) {
      // Get the view and control definitions
      AlfaViewDef viewDef=alfaReport.ViewDef;
      // A report without a view definition gets a custom report view built from the model source.
      if (viewDef==null) viewDef=alfaReport.CreateCustomReportView(ms); 

      AlfaControlDefArray controlDefArray=viewDef.GetAllControls();
      int count=controlDefArray.Count;                         
      // Scans in order and keeps the first Presentation/DataSet control. If none matches, report
      // stays null, no tree is built and OnClosing writes nothing.
      for (int i=0; i<count; i++) {
        AlfaControlDef controlDef=controlDefArray[i];
        if (controlDef.Type.Equals("Presentation") && controlDef.SubType.Equals("DataSet")) {
          this.controlDef=controlDef;
          break;
        }
      }

      if (controlDef!=null) {
        // Populate the definition with data from the XmlDef
        report=new ITPlanSolution.RefApiObjectReportDef();
        report.ReadXml(controlDef.XmlDef);
        // The name always comes from the report object, whatever name the stored XML holds.
        report.Name=alfaReport.Name;
        // Recreate the TreeView's contents
        RescanTree(null);
      }
    }

    private void OnClosing(object sender, System.Windows.Forms.FormClosingEventArgs e) {
      // Needs OK plus both controlDef and report. The whole report, including any pasted
      // replacement held in this.report, overwrites the previous XmlDef.
      if (this.DialogResult==DialogResult.OK && controlDef!=null && report!=null)
        controlDef.XmlDef=XmlSerializableUtils.WriteXml(report);              
    }    

    #region TreeView
    
    #region TreeView - selection handling

    /// <summary>
    /// Thin pass-throughs to treeView, used by the tree building, selection and menu code below.
    /// </summary>
    public TreeNodeCollection Nodes {
      get {return treeView.Nodes;}
    }

    protected TreeNode SelectedNode {
      get {return treeView.SelectedNode;}
      set {treeView.SelectedNode=value;}
    }
    
    protected void BeginUpdate() {
      treeView.BeginUpdate();
    }

    protected void EndUpdate() {
      treeView.EndUpdate();
    } 

    protected TreeNode GetNodeAt(Point aPoint) {
      return treeView.GetNodeAt(aPoint);
    }

    #endregion TreeView - selection handling

    #region TreeView - Events
   
    /// <summary>
    /// Each selection rebinds the property grid and the caption to the newly selected node.
    /// </summary>
    private void OnAfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e) {
      SetPropertyGridObject(SelectedNode);
      SetGridCaption(SelectedNode);
    }
    
    #endregion TreeView - Events

    #region TreeView - TreeView graph

    /// <summary>
    /// Rebuilds the whole tree from report, using alfaReport.Name for the root's text. aSelObj is
    /// compared by reference with the query so its node can be selected; if nothing ends up
    /// selected, the root is. On failure the message is stored in errors and shown as a warning.
    /// The finally block sets the default cursor even when a different cursor was saved.
    /// </summary>
    public void RescanTree(object aSelObj) {
      try {
        errors.Clear();
        Cursor cursor=Cursor;
        Cursor=Cursors.WaitCursor;
        BeginUpdate();
        Nodes.Clear();
        reportRoot=Nodes.Add(alfaReport.Name);
        reportRoot.Tag=report;
        reportRoot.ImageKey="Report";
        reportRoot.SelectedImageKey="Report";
        BuildReportNode(reportRoot, report, aSelObj);

        EndUpdate();
        Cursor=cursor;
        reportRoot.Expand();
        if (SelectedNode==null) SelectedNode=reportRoot;
        SelectedNode.EnsureVisible();
      }
      catch (Exception exc) {
        errors.Add(exc.Message);
        EndUpdate();
        AlfaGui.ShowWarning(exc.Message);
      }
      finally {
        Cursor=Cursors.Default;
      }
    }

    #region Setting node properties
  
    /// <summary>
    /// Tag, text and image depend on the object's runtime type; any other type leaves the node
    /// unchanged. The keys "Report" and "Sql" must match names given to imageList.
    /// </summary>
    private void SetNodeProperties(TreeNode aNode, object aSemObj) {
      if (aSemObj is ITPlanSolution.RefApiObjectReportDef) {
        ITPlanSolution.RefApiObjectReportDef entry= (ITPlanSolution.RefApiObjectReportDef)aSemObj;
        aNode.Tag=entry;
        aNode.Text=entry.Name;
        aNode.ImageKey="Report";
        aNode.SelectedImageKey="Report";
      }
     
      if (aSemObj is ReportQueryDef) {            
        ReportQueryDef entry=(ReportQueryDef)aSemObj;
        aNode.Tag=entry;
        aNode.Text=GetQueryNodeText(entry);
        aNode.ImageKey="Sql";
        aNode.SelectedImageKey="Sql";
      }
    }

    /// <summary>
    /// Every query node gets the same translated label, so renaming a query never changes its tree
    /// text.
    /// </summary>
    private string GetQueryNodeText(ReportQueryDef anObj) {
      return ITPlanSolution.SolTr.Translate("Report Query");
    }
  
    #endregion Setting node properties
  
    #region Creating nodes

    /// <summary>
    /// Clearing the children first keeps exactly one query child under the report after repeated
    /// builds.
    /// </summary>
    private void BuildReportNode(TreeNode aNode, ITPlanSolution.RefApiObjectReportDef anObj, object aSelObj) {
      aNode.Nodes.Clear();
      SetNodeProperties(aNode, anObj);
      CreateQueryNode(aNode, anObj.Query, aSelObj);
    }

    private void CreateQueryNode(TreeNode aParentNode, ReportQueryDef anObj, object aSelObj) {
      // The node is first added with the query's name, but BuildQueryNode then replaces that text
      // with the fixed label.
      TreeNode node=aParentNode.Nodes.Add(anObj.Name);
      if (anObj==aSelObj) SelectedNode=node;
      BuildQueryNode(node, anObj, aSelObj);
    }

    private void BuildQueryNode(TreeNode aNode, AlfaSearchEntry anObj, object aSelObj) {
      // No children. The query is supposed to contain a single query definition...
      aNode.Nodes.Clear();
      // The parameter type is AlfaSearchEntry, but SetNodeProperties styles the node only when the
      // object is a ReportQueryDef.
      SetNodeProperties(aNode, anObj);
    }
 
    #endregion Creating nodes

    #region Get current node

    /// <summary>
    /// Walks from aNode up through Parent until a Tag's type equals aType or derives from it, and
    /// returns null after the root. For example, starting at the query node with the report type,
    /// the query Tag fails, the walk moves to the root, and the root matches. aNode must not be
    /// null.
    /// </summary>
    private TreeNode GetCurrentTypeNode(TreeNode aNode, Type aType) {
      while (true) {
        if (aNode.Tag!=null) {
          Type type=aNode.Tag.GetType();
          if (type.Equals(aType) || type.IsSubclassOf(aType)) return aNode;
        }

        if (aNode.Parent==null) return null;
        aNode=aNode.Parent;
      }
    }

    private ITPlanSolution.RefApiObjectReportDef GetCurrentReport(TreeNode aNode) {
      TreeNode reportNode=GetCurrentTypeNode(aNode, typeof(ITPlanSolution.RefApiObjectReportDef));
      if (reportNode!=null) return reportNode.Tag as ITPlanSolution.RefApiObjectReportDef;
      return null;
    }

    #endregion Get current node

    #endregion TreeView - TreeView graph

    #region PropertyGrid interaction

    private void SetPropertyGridObject(TreeNode aNode) {
      // The caption is cleared first, so it stays empty when there is no grid or node.
      captionLabel.Text="";
      if (propGrid==null) return;
      if (aNode==null) return;

      propGrid.SelectedObject=null;
      captionLabel.Text=aNode.Text;
      AlfaObjDescriptor objDescr=null;

      // Report nodes listen to both member and method changes. Query nodes further down listen
      // only to member changes and hide the Name property.
      if (aNode.Tag is ITPlanSolution.RefApiObjectReportDef) {
        ITPlanSolution.RefApiObjectReportDef obj=aNode.Tag as ITPlanSolution.RefApiObjectReportDef;
        objDescr= new ITPlanSolution.RefApiObjectReportDescriptor(propGrid, obj);
        propGrid.SelectedObject=objDescr;
        objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeChanged);
        objDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeChanged);
      }

      if (aNode.Tag is ReportQueryDef) {            
        ReportQueryDef obj=(ReportQueryDef)aNode.Tag;
        objDescr=new ITPlanSolution.ReportQueryBaseDescriptor(propGrid, obj);
        ((ITPlanSolution.ReportQueryBaseDescriptor)objDescr).NameVisible=false;
        propGrid.SelectedObject=objDescr;
        objDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeChanged);
      }
    }

    /// <summary>
    /// Tags implementing IIxviDexInfo get their tech info marked as changed on every edit. Only
    /// Name, ClassName or MapName edits reapply the node's text and image; because query labels are
    /// fixed, only a report rename shows in the tree.
    /// </summary>
    public void OnNodeChanged(object sender, AlfaDEventArgs e) {
      TreeNode selectedNode=SelectedNode;
      if (selectedNode==null) return;
      object tag=SelectedNode.Tag;

      // Update the techInfo so stream server knows that this object has changed - signature and definition stream
      if (tag is IIxviDexInfo) ((IIxviDexInfo)tag).TechInfo.ChangeTechInfo();

      // Get the current report
      ITPlanSolution.RefApiObjectReportDef report=GetCurrentReport(selectedNode);

      // Is the node name being changed?
      if (e.Property.Name=="Name" || e.Property.Name=="ClassName" || e.Property.Name=="MapName") {
        // The label needs to be changed as well, so rebuild the entire node.
        BeginUpdate();
        SetNodeProperties(SelectedNode, selectedNode.Tag);
        EndUpdate();
      }
      // Refreshing lets the grid show values the edit may have changed indirectly.
      propGrid.Refresh();
    }
    #endregion PropertyGrid interaction
 
    #region TreeView - Context menu / drag & drop

    #region TreeView - Context menu

    /// <summary>
    /// Only right clicks build a menu. The clicked node is selected first, so the enablers and
    /// handlers below act on it. A new menu is created on every click and kept in
    /// currentContextMenu.
    /// </summary>
    private void OnMouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
      if (e.Button != System.Windows.Forms.MouseButtons.Right) return;

      TreeNode node= GetNodeAt(new Point(e.X,e.Y));
      if (node==null) return;
      SelectedNode=node;

      currentContextMenu= new AlfaContextMenu();
     
      AlfaUniEntry menuEntry=null;
      
      // Copy function
      menuEntry=AlfaMenuManager.CreateCopyEntry();
      menuEntry.Handler+= new ActionHandler(CmCopy);
      menuEntry.Enabler+= new ItemEnabler(CeCopy);
      currentContextMenu.AddEntry(menuEntry);

      // Paste function
      menuEntry=AlfaMenuManager.CreatePasteEntry();
      menuEntry.Handler+= new ActionHandler(CmPaste);
      menuEntry.Enabler+= new ItemEnabler(CePaste);
      currentContextMenu.AddEntry(menuEntry);

      // Show the context menu
      currentContextMenu.Show(this, new Point(e.X, e.Y));
    } 

    protected void OnDoubleClick(object sender, System.EventArgs e) {
    }

    #endregion TreeView - Context menu

    #region TreeView - Drag & drop

    private void OnItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e) {
    }

    protected void OnDragEnter(object sender, System.Windows.Forms.DragEventArgs e) {
      // Any data dragged into the tree shows the move effect.
      e.Effect=DragDropEffects.Move;
    }

    protected void OnDragLeave(object sender, System.EventArgs e) {
    }

    private void OnDragOver(object sender, System.Windows.Forms.DragEventArgs e) {
    }

    private void OnDragDrop(object sender, System.Windows.Forms.DragEventArgs e) {
    }

    #endregion TreeView - Drag & drop 
            
    #region TreeView - Copy and paste

    /// <summary>
    /// Writes a complete XML document whose DefFragment root contains the tag's own XML. A tag that
    /// is not IAlfaXmlSerializable gives an empty fragment. A failure while writing shows a warning
    /// and leaves the clipboard unchanged. The writer is closed in every case.
    /// </summary>
    private void CmCopy(AlfaUniEntry anEntry) {
      string serXml="";

      AlfaXmlWriter wr=null;

      try {
        TreeNode node=SelectedNode;
        if (node==null) return;

        StringWriter stringWriter=new StringWriter();
        wr=new AlfaXmlWriter(stringWriter);
        
        wr.WriteStartDocument();
        wr.WriteStartElement("DefFragment");
        if (node.Tag is IAlfaXmlSerializable) ((IAlfaXmlSerializable)node.Tag).WriteXml(wr);
        wr.WriteEndElement();
        wr.WriteEndDocument();
        wr.Flush();

        serXml=stringWriter.ToString();
      }
      catch (Exception exc) {
        AlfaGui.ShowWarning(exc.Message);
        return;
      }
      finally {
        if (wr!=null) wr.Close();
      }

      try {
        // Passing true asks Windows Forms to keep the text on the clipboard after the application
        // exits.
        System.Windows.Forms.Clipboard.SetDataObject(serXml, true);
      }
      catch(Exception exc) {
        AlfaGui.ShowWarning(exc.Message);
      }
    }

    private void CeCopy(AlfaUniEntry entry) {
      bool enabled=false;
      TreeNode node=SelectedNode;

      // Copy is enabled only for nodes whose Tag can write itself as XML.
      if (node!=null && node.Tag!=null && node.Tag is IAlfaXmlSerializable) enabled=true;
      entry.Enabled=enabled;
    }

    /// <summary>
    /// Any clipboard text enables Paste; whether it holds a usable definition is checked only when
    /// pasting. Clipboard exceptions are swallowed and leave the entry disabled.
    /// </summary>
    private void CePaste(AlfaUniEntry entry) {
      bool enabled=false;
      TreeNode node=SelectedNode;
      
      if (node!=null) {
        try {
          IDataObject data=System.Windows.Forms.Clipboard.GetDataObject();
          if (data.GetDataPresent(DataFormats.Text)) enabled=true;
        }
        catch {
        }
 
      }
      entry.Enabled=enabled;
    }

    private void CmPaste(AlfaUniEntry anEntry) {
      XmlTextReader reader=null;

      try {
        TreeNode node=SelectedNode;
        if (node==null) return;
      
        IDataObject data=System.Windows.Forms.Clipboard.GetDataObject();
        // Unicode text is preferred over plain text; if the clipboard has neither, nothing
        // happens.
        if (data.GetDataPresent(DataFormats.UnicodeText)) {
          reader=new XmlTextReader(new StringReader((string)data.GetData(DataFormats.UnicodeText)));
        }
        else if (data.GetDataPresent(DataFormats.Text)) {
          reader=new XmlTextReader(new StringReader((string)data.GetData(DataFormats.Text)));
        }
        else return;
        // Without a resolver the reader loads no external entities or DTDs named in the pasted
        // text.
        reader.XmlResolver=null;

        // The target depends on the selected node: the root takes whole reports and the query node
        // takes queries. Malformed XML surfaces as a warning from the catch below.
        if (node.Tag is ITPlanSolution.RefApiObjectReportDef)
          PasteInReport(reader, node);
       
        if (node.Tag is ReportQueryDef)
          PasteInReportQuery(reader, node);
      }
      catch (Exception exc) {
        AlfaGui.ShowWarning(exc.Message);
      }
      finally {
        if (reader!=null) reader.Close();
      }
    }
            
    /// <summary>
    /// Reads forward to the first RefApiObjectReportDef element anywhere in the text. Answering No
    /// cancels silently. The new report keeps the old name and replaces this.report when the node
    /// held the edited report, which is always true for the root. The node is rebuilt, the grid is
    /// rebound, and a warning appears only when no such element exists.
    /// </summary>
    private void PasteInReport(XmlReader reader, TreeNode aNode) {
      ITPlanSolution.RefApiObjectReportDef report=aNode.Tag as ITPlanSolution.RefApiObjectReportDef;

      while (reader.Read()) {
        if (reader.NodeType == XmlNodeType.Element && reader.Name == "RefApiObjectReportDef") {
          if (!AlfaGui.ShowWarningYesNo("Would you like to replace the content of the report?")) return;
          
          ITPlanSolution.RefApiObjectReportDef newReport=new ITPlanSolution.RefApiObjectReportDef();
          newReport.ReadXml(reader);
          newReport.Name=report.Name;
          if (this.report==report) this.report=newReport;

          BeginUpdate();
          BuildReportNode(aNode, newReport, newReport);
          EndUpdate();
          SetPropertyGridObject(SelectedNode);
          return;
        }
      }

      AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
    }

    /// <summary>
    /// Reads forward to the first Query element. The new query keeps the old name and replaces
    /// Query on the report found above the node, which is the same object OnClosing saves. The
    /// existing tree node stays and receives the new query as its Tag.
    /// </summary>
    private void PasteInReportQuery(XmlReader reader, TreeNode aNode) {
      ITPlanSolution.RefApiObjectReportDef report=GetCurrentReport(aNode);
      ReportQueryDef query=(ReportQueryDef)aNode.Tag;

      while (reader.Read()) {
        if (reader.NodeType == XmlNodeType.Element && reader.Name == "Query") {
          if (!AlfaGui.ShowWarningYesNo("Would you like to replace the content of the report query?")) return;

          ReportQueryDef newQuery=new ReportQueryDef();
          newQuery.ReadXml(reader);
          newQuery.Name=query.Name;
          report.Query=newQuery;

          BeginUpdate();
          BuildQueryNode(aNode, newQuery, newQuery);
          EndUpdate();
          SetPropertyGridObject(SelectedNode);
          return;
        }
      }

      AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
    }

    #endregion TreeView - Copy and paste

  #endregion TreeView - Context menu / drag & drop

    #endregion TreeView

    #region Code generated by the Visual Designer

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing) {
      // Releases the components container, which owns imageList.
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RefApiObjectReportDesigner));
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
      this.treeView.HideSelection = false;
      this.treeView.ImageIndex = 0;
      this.treeView.ImageList = this.imageList;
      this.treeView.Location = new System.Drawing.Point(0, 0);
      this.treeView.Name = "treeView";
      this.treeView.SelectedImageIndex = 0;
      this.treeView.Size = new System.Drawing.Size(312, 482);
      this.treeView.TabIndex = 0;
      this.treeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.OnItemDrag);
      this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterSelect);
      this.treeView.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDrop);
      this.treeView.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnDragEnter);
      this.treeView.DragOver += new System.Windows.Forms.DragEventHandler(this.OnDragOver);
      this.treeView.DragLeave += new System.EventHandler(this.OnDragLeave);
      this.treeView.DoubleClick += new System.EventHandler(this.OnDoubleClick);
      this.treeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
      // 
      // imageList
      // 
      this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
      this.imageList.TransparentColor = System.Drawing.Color.Transparent;
      this.imageList.Images.SetKeyName(0, "Report");
      this.imageList.Images.SetKeyName(1, "Cell");
      this.imageList.Images.SetKeyName(2, "ColorRule");
      this.imageList.Images.SetKeyName(3, "IndicatorRule");
      this.imageList.Images.SetKeyName(4, "Item");
      this.imageList.Images.SetKeyName(5, "Sql_v10_1");
      this.imageList.Images.SetKeyName(6, "SizeRule");
      this.imageList.Images.SetKeyName(7, "Sql");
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
      this.propGrid.ModelSource = null;
      this.propGrid.Name = "propGrid";
      this.propGrid.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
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
      this.btnCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(222)))), ((int)(((byte)(222)))));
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
      this.btnCancel.StringAlignment = System.Drawing.StringAlignment.Far;
      this.btnCancel.TabIndex = 10;
      this.btnCancel.Text = "Cancel";
      this.btnCancel.Type = BellaTra.AlfaButtonControlType.Simple;
      this.btnCancel.UserData = null;
      this.btnCancel.UseVisualStyleBackColor = false;
      // 
      // btnOk
      // 
      this.btnOk.Active = false;
      this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btnOk.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(222)))), ((int)(((byte)(222)))), ((int)(((byte)(222)))));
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
      this.btnOk.StringAlignment = System.Drawing.StringAlignment.Far;
      this.btnOk.TabIndex = 9;
      this.btnOk.Text = "OK";
      this.btnOk.Type = BellaTra.AlfaButtonControlType.Simple;
      this.btnOk.UserData = null;
      this.btnOk.UseVisualStyleBackColor = false;
      // 
      // RefApiObjectReportDesigner
      // 
      this.AcceptButton = this.btnOk;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(834, 539);
      this.Controls.Add(this.splitContainer1);
      this.Controls.Add(this.btnPanel);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "RefApiObjectReportDesigner";
      this.Text = "Reference API Object Report Assistant";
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

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.SplitContainer splitContainer1;
    private System.Windows.Forms.TreeView treeView;
    /// <summary>
    /// Holds the images whose keys "Report" and "Sql" SetNodeProperties assigns to nodes.
    /// </summary>
    private System.Windows.Forms.ImageList imageList;
    private BellaTra.AlfaPropertyGrid propGrid;
    private System.Windows.Forms.Panel btnPanel;
    /// <summary>
    /// btnCancel and btnOk set the Cancel and OK dialog results. These close the modal dialog,
    /// decide whether OnClosing saves, and decide what Start returns.
    /// </summary>
    private BellaTra.AlfaButtonControl btnCancel;
    private BellaTra.AlfaButtonControl btnOk;
    private System.Windows.Forms.Panel rightPanel;
    private System.Windows.Forms.Panel objectCaptionPanel;
    private System.Windows.Forms.Label captionLabel;

    #endregion Code generated by the Visual Designer
  }
}

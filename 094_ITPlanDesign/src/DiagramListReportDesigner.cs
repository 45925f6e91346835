/*
 * Runs a modal dialog that edits a diagram list report definition stored as XML inside one control
 * of the report's view. On load it finds the first Presentation/DataSet control, reads its XML
 * into a DiagramListReportDef working copy and mirrors that copy in a tree. Each node's Tag points
 * at a model object: the report root, a Definitions group of DiagramDefInfo items or a Queries
 * group of ReportQueryDef items. Selecting a node binds a descriptor for its Tag to the property
 * grid. A right-click menu adds, cuts, copies, pastes and deletes items through XML text on the
 * clipboard, and the working copy is written back only when the dialog closes with OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using ITPlanSolution;
using QuanoLix;
using AlfaCore;
using PrideRen;
using BellaTra;

namespace ITPlanDesign
{
  /// <summary>
  /// Tree and model are kept in step by hand: each command changes the model list first, then adds,
  /// rebuilds or removes only the affected node instead of calling RescanTree again.
  /// </summary>
  public class DiagramListReportDesigner : ReportDesignerBase
  {
    /// <summary>
    /// Working copy read from controlDef.XmlDef in OnLoad. It is replaced outright when a whole
    /// report is pasted, so OnClosing saves whichever object this field holds at that moment.
    /// </summary>
    DiagramListReportDef report;

    public DiagramListReportDesigner()
    {
      // InitializeComponent must run before InitBase, because InitBase receives the grid and
      // caption label that InitializeComponent creates; the other constructor keeps the same
      // order.
      InitializeComponent();
      InitBase(propGrid, captionLabel);
    }

    public DiagramListReportDesigner(AlfaModelSource aMS, AlfaReport aReport) : base(aMS, aReport)
    {
      InitializeComponent();
      InitBase(propGrid, captionLabel);
    }

    /// <summary>
    /// Opens the designer modally and returns false only when the user cancels; any other dialog
    /// result counts as accepted. It throws before creating the form when the report has no view.
    /// </summary>
    static public bool Start(Control aParent, AlfaModelSource ms, AlfaReport aReport)
    {
      if (aReport.View == "")
      {
        throw new AlfaSolutionException(ITPlanSolution.SolTr.Translate("You must first create a view for the report."));
      }

      DiagramListReportDesigner aDlg = new DiagramListReportDesigner(ms, aReport);
      DialogResult aRes = aDlg.ShowDialog(aParent);
      // A form shown with ShowDialog is not disposed when it closes, so it is disposed here once
      // its result has been read.
      aDlg.Dispose();

      if (aRes == DialogResult.Cancel)
      {
        return false;
      }

      return true;
    }

    void OnLoad(object sender, EventArgs e)
    {
      // When the report has no view definition object yet, a custom report view is created from
      // the model source so the control search below has something to scan.
      AlfaViewDef vdef = alfaReport.ViewDef;
      if (vdef == null)
      {
        vdef = (AlfaViewDef)alfaReport.CreateCustomReportView(ms);
      }

      // Takes the first control whose type is Presentation and subtype is DataSet; later matches
      // are ignored. When none matches and controlDef is null, no tree is built and OnClosing
      // writes nothing.
      AlfaControlDefArray controls = vdef.GetAllControls();
      for (int i = 0; i < controls.Count; i++)
      {
        AlfaControlDef cntrl = controls[i];
        if (cntrl.Type.Equals("Presentation") && cntrl.SubType.Equals("DataSet"))
        {
          controlDef = cntrl;
          break;
        }
      }

      if (controlDef != null)
      {
        report = new DiagramListReportDef();
        // ReadXml builds a separate object from the stored text, so tree edits leave
        // controlDef.XmlDef untouched until OnClosing. The display name comes from the report, not
        // from the XML.
        report.ReadXml(controlDef.XmlDef);
        report.Name = alfaReport.Name;
        RescanTree(null);
      }
    }

    void OnClosing(object sender, FormClosingEventArgs e)
    {
      // Only an OK close serializes the working copy back; any other result discards every edit,
      // because the stored XML was never changed.
      if (DialogResult == DialogResult.OK)
      {
        if (controlDef != null && report != null)
        {
          controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
        }
      }
    }

    public TreeNodeCollection Nodes
    {
      get { return this.treeView.Nodes; }
    }

    protected TreeNode SelectedNode
    {
      get { return this.treeView.SelectedNode; }
      // Assigning this raises the tree's AfterSelect event, so OnAfterSelect rebinds the property
      // grid whenever code selects a node, not only on user clicks.
      set { this.treeView.SelectedNode = value; }
    }

    /// <summary>
    /// BeginUpdate and EndUpdate are used in pairs around batch changes; the tree does not repaint
    /// between them.
    /// </summary>
    protected void BeginUpdate()
    {
      this.treeView.BeginUpdate();
    }

    protected void EndUpdate()
    {
      this.treeView.EndUpdate();
    }

    protected TreeNode GetNodeAt(System.Drawing.Point aPoint)
    {
      return this.treeView.GetNodeAt(aPoint);
    }

    void OnAfterSelect(object sender, TreeViewEventArgs e)
    {
      SetPropertyGridObject(SelectedNode);
      SetGridCaption(SelectedNode);
    }

    /// <summary>
    /// Throws away every node and rebuilds the whole tree from the report field. aSelObj is
    /// compared by reference with each group, definition and query while building, and the matching
    /// node is selected. If nothing matched, the report root is selected. Exceptions are added to
    /// errors instead of propagating.
    /// </summary>
    public void RescanTree(object aSelObj)
    {
      try
      {
        errors.Clear();
        Cursor lastCursor = Cursor;
        Cursor = Cursors.WaitCursor;

        BeginUpdate();

        Nodes.Clear();

        // The root's Tag must be the report object, because GetCurrentReport finds the report by
        // walking up to the node whose Tag is a DiagramListReportDef.
        reportRoot = Nodes.Add(alfaReport.Name);
        reportRoot.Tag = report;
        reportRoot.ImageKey = "Report";
        reportRoot.SelectedImageKey = "Report";
        BuildReportNode(reportRoot, report, aSelObj);

        EndUpdate();
        Cursor = lastCursor;

        reportRoot.Expand();
        if (SelectedNode == null)
        {
          SelectedNode = reportRoot;
        }

        SelectedNode.EnsureVisible();
      }
      catch (System.Exception e)
      {
        errors.Add(e.Message);
      }
      finally
      {
        Cursor = Cursors.Default;
      }
    }

    /// <summary>
    /// Maps a model object to the node's Tag, text and image key. The keys must exist in imageList.
    /// The two group lists get fixed translated captions, queries use ToString and definitions use
    /// ShowName. An object of any other type leaves the node unchanged.
    /// </summary>
    void SetNodeProperties(TreeNode aNode, object aSemObj)
    {
      if (aSemObj is DiagramListReportDef)
      {
        DiagramListReportDef rep = (DiagramListReportDef)aSemObj;
        aNode.Tag = rep;
        aNode.Text = rep.Name;
        aNode.ImageKey = "Report";
        aNode.SelectedImageKey = "Report";
      }
      else if (aSemObj is ReportQueryDefArray)
      {
        ReportQueryDefArray rep = (ReportQueryDefArray)aSemObj;
        aNode.Tag = rep;
        aNode.Text = AlfaCore.Tr.Translate("Queries");
        aNode.ImageKey = "Item";
        aNode.SelectedImageKey = "Item";
      }
      else if (aSemObj is List<DiagramListReportDef.DiagramDefInfo>)
      {
        List<DiagramListReportDef.DiagramDefInfo> defs = aSemObj as List<DiagramListReportDef.DiagramDefInfo>;
        aNode.Tag = defs;
        aNode.Text = AlfaCore.Tr.Translate("Definitions");
        aNode.ImageKey = "Item";
        aNode.SelectedImageKey = "Item";
      }
      else if (aSemObj is ReportQueryDef)
      {
        ReportQueryDef qry = (ReportQueryDef)aSemObj;
        aNode.Tag = qry;
        aNode.Text = qry.ToString();
        aNode.ImageKey = "Sql";
        aNode.SelectedImageKey = "Sql";
      }
      else if (aSemObj is DiagramListReportDef.DiagramDefInfo)
      {
        DiagramListReportDef.DiagramDefInfo def = aSemObj as DiagramListReportDef.DiagramDefInfo;
        aNode.Tag = def;
        aNode.Text = def.ShowName;
        aNode.ImageKey = "Item";
        aNode.SelectedImageKey = "Item";
      }
    }

    /// <summary>
    /// Rebuilds one report subtree. The Definitions group is added before the Queries group, which
    /// fixes their order under the root.
    /// </summary>
    void BuildReportNode(TreeNode aNode, DiagramListReportDef anObj, object aSelObj)
    {
      aNode.Nodes.Clear();
      SetNodeProperties(aNode, anObj);
      CreateDefGroupNode(aNode, anObj.Defs, aSelObj);
      CreateSqlGroupNode(aNode, anObj.Queries, aSelObj);
    }

    void CreateDefGroupNode(TreeNode aParentNode, List<DiagramListReportDef.DiagramDefInfo> anObj, object aSelObj)
    {
      // The Defs text is provisional: BuildDefGroupNode calls SetNodeProperties, which replaces it
      // with the translated caption. Every Create method has this shape: add a child, select it
      // when its object is aSelObj by reference, then fill it through the matching Build method.
      TreeNode aNode = aParentNode.Nodes.Add("Defs");
      if (anObj == aSelObj)
      {
        SelectedNode = aNode;
      }

      BuildDefGroupNode(aNode, anObj, aSelObj);
    }

    void BuildDefGroupNode(TreeNode aNode, List<DiagramListReportDef.DiagramDefInfo> anObj, object aSelObj)
    {
      // Clearing first lets the Build methods refill an existing node in place as well as fill a
      // new one, as the paste routines do.
      aNode.Nodes.Clear();
      SetNodeProperties(aNode, anObj);
      for (int i = 0; i < anObj.Count; i++)
      {
        DiagramListReportDef.DiagramDefInfo rec = anObj[i];
        CreateDefNode(aNode, rec, aSelObj);
      }
    }

    void CreateDefNode(TreeNode aParentNode, DiagramListReportDef.DiagramDefInfo anObj, object aSelObj)
    {
      // This text is temporary; BuildDefNode calls SetNodeProperties, which replaces it with
      // ShowName.
      TreeNode aNode = aParentNode.Nodes.Add(anObj.Name);
      if (anObj == aSelObj)
      {
        SelectedNode = aNode;
      }

      BuildDefNode(aNode, anObj, aSelObj);
    }

    void BuildDefNode(TreeNode aNode, DiagramListReportDef.DiagramDefInfo anObj, object aSelObj)
    {
      aNode.Nodes.Clear();
      SetNodeProperties(aNode, anObj);
    }

    void CreateSqlGroupNode(TreeNode aParentNode, ReportQueryDefArray anObj, object aSelObj)
    {
      TreeNode aNode = aParentNode.Nodes.Add("Queries");
      if (anObj == aSelObj)
      {
        SelectedNode = aNode;
      }

      BuildSqlGroupNode(aNode, anObj, aSelObj);
    }

    void BuildSqlGroupNode(TreeNode aNode, ReportQueryDefArray anObj, object aSelObj)
    {
      aNode.Nodes.Clear();
      SetNodeProperties(aNode, anObj);
      for (int i = 0; i < anObj.Count; i++)
      {
        ReportQueryDef rec = anObj[i];
        CreateQueryNode(aNode, rec, aSelObj);
      }
    }

    void CreateQueryNode(TreeNode aParentNode, ReportQueryDef anObj, object aSelObj)
    {
      TreeNode aNode = aParentNode.Nodes.Add(anObj.Name);
      if (anObj == aSelObj)
      {
        SelectedNode = aNode;
      }

      BuildQueryNode(aNode, anObj, aSelObj);
    }

    /// <summary>
    /// Callers pass a ReportQueryDef, so it converts to AlfaSearchEntry. SetNodeProperties still
    /// chooses its branch by the object's runtime type.
    /// </summary>
    void BuildQueryNode(TreeNode aNode, AlfaSearchEntry anObj, object aSelObj)
    {
      aNode.Nodes.Clear();
      SetNodeProperties(aNode, anObj);
    }

    /// <summary>
    /// Walks from aNode itself up through its parents and returns the first node whose Tag type is
    /// aType or derives from it, or null once the root has been checked. Example: from a query node
    /// the walk checks the query, then the Queries group, then the report root, which matches
    /// typeof(DiagramListReportDef).
    /// </summary>
    TreeNode GetCurrentTypeNode(TreeNode aNode, Type aType)
    {
      while (aNode != null)
      {
        if (aNode.Tag != null)
        {
          Type t = aNode.Tag.GetType();
          if (t.Equals(aType) || t.IsSubclassOf(aType))
          {
            return aNode;
          }
        }

        if (aNode.Parent == null)
        {
          return null;
        }
        else
        {
          aNode = aNode.Parent;
        }
      }

      return null;
    }

    TreeNode GetCurrentReportNode(TreeNode aNode)
    {
      return GetCurrentTypeNode(aNode, typeof(DiagramListReportDef));
    }

    /// <summary>
    /// Finds the report owning any node, or null when no node on the path to the root carries a
    /// DiagramListReportDef.
    /// </summary>
    DiagramListReportDef GetCurrentReport(TreeNode aNode)
    {
      TreeNode node = GetCurrentTypeNode(aNode, typeof(DiagramListReportDef));
      if (node != null)
      {
        return node.Tag as DiagramListReportDef;
      }

      return null;
    }

    /// <summary>
    /// True when aParentNode is the parent of aNode or of any of its ancestors, so aNode lies
    /// somewhere below it. A null aParentNode matches as soon as the walk reaches a root node.
    /// </summary>
    bool HasParent(TreeNode aNode, TreeNode aParentNode)
    {
      bool occurs = false;
      while (aNode != null)
      {
        if (aNode.Parent == aParentNode)
        {
          occurs = true;
          break;
        }

        aNode = aNode.Parent;
      }

      return occurs;
    }

    /// <summary>
    /// Shows the node's text as caption and binds a fresh descriptor for its Tag. It subscribes to
    /// the descriptor's change events so edits made in the grid reach OnNodeChanged.
    /// </summary>
    void SetPropertyGridObject(TreeNode aNode)
    {
      captionLabel.Text = "";

      if (propGrid == null)
      {
        return;
      }

      if (aNode == null)
      {
        return;
      }

      // Cleared before the type checks, so a group node, which gets no descriptor, leaves the grid
      // empty instead of still showing the previous object.
      propGrid.SelectedObject = null;

      captionLabel.Text = aNode.Text;
      AlfaObjDescriptor descr = null;

      if (aNode.Tag is DiagramListReportDef)
      {
        DiagramListReportDef rep = (DiagramListReportDef)aNode.Tag;
        descr = new DiagramListReportDescriptor(propGrid, rep);
        propGrid.SelectedObject = descr;
        descr.OnMemberChangeEvent += OnNodeChanged;
        // Only the report descriptor also forwards method-driven changes.
        descr.OnMethodChangeEvent += OnNodeChanged;
      }
      else if (aNode.Tag is ReportQueryDef)
      {
        ReportQueryDef qry = (ReportQueryDef)aNode.Tag;
        descr = new ReportQueryBaseDescriptor(propGrid, qry);
        propGrid.SelectedObject = descr;
        descr.OnMemberChangeEvent += OnNodeChanged;
      }
      else if (aNode.Tag is DiagramListReportDef.DiagramDefInfo)
      {
        DiagramListReportDef.DiagramDefInfo def = (DiagramListReportDef.DiagramDefInfo)aNode.Tag;
        descr = new DiagramDefInfoDescriptor(propGrid, def);
        propGrid.SelectedObject = descr;
        descr.OnMemberChangeEvent += OnNodeChanged;
      }
    }

    /// <summary>
    /// Runs after a property edit in the grid. Objects implementing IIxviDexInfo have their
    /// TechInfo updated first. The node is relabelled only when the edited property is Name or
    /// ClassName, and the grid is then refreshed.
    /// </summary>
    public void OnNodeChanged(object sender, AlfaDEventArgs e)
    {
      TreeNode selNode = SelectedNode;
      if (selNode == null)
      {
        return;
      }

      object obj = SelectedNode.Tag;
      if (obj is IIxviDexInfo)
      {
        IIxviDexInfo tObj = (IIxviDexInfo)obj;
        tObj.TechInfo.ChangeTechInfo();
      }

      GetCurrentReport(selNode);
      if (e.Property.Name == "Name" || e.Property.Name == "ClassName")
      {
        BeginUpdate();
        SetNodeProperties(SelectedNode, selNode.Tag);
        EndUpdate();
      }

      propGrid.Refresh();
    }

    /// <summary>
    /// Right-click only. The node under the pointer is selected first, which also rebinds the grid,
    /// so every menu handler acts on SelectedNode. Menu by Tag: the report root gets Copy and
    /// Paste. The Queries group gets Add New Query, Copy and Paste. The Definitions group gets Add
    /// New Definition, Copy, Paste and Delete. A query or definition gets Cut, Copy, Paste and
    /// Delete.
    /// </summary>
    void OnMouseDown(object sender, MouseEventArgs e)
    {
      if (e.Button != MouseButtons.Right)
      {
        return;
      }

      TreeNode aNode = GetNodeAt(new System.Drawing.Point(e.X, e.Y));
      if (aNode == null)
      {
        return;
      }

      SelectedNode = aNode;

      currentContextMenu = new AlfaContextMenu();
      AlfaUniEntry entry = null;

      if (!(aNode.Tag is DiagramListReportDef))
      {
        if (aNode.Tag is ReportQueryDefArray)
        {
          entry = new AlfaUniEntry("addNewQuery", SolTr.Translate("Add New Query"), null, false);
          entry.Handler += new ActionHandler(CmAddNewQuery);
          currentContextMenu.Entries.Add(entry);
          currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
        }
        else if (aNode.Tag is List<DiagramListReportDef.DiagramDefInfo>)
        {
          entry = new AlfaUniEntry("addNewDef", SolTr.Translate("Add New Definition"), null, false);
          entry.Handler += new ActionHandler(CmAddNewDef);
          currentContextMenu.Entries.Add(entry);
          currentContextMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
        }
      }

      if (!(aNode.Tag is DiagramListReportDef) && !(aNode.Tag is ReportQueryDefArray) && !(aNode.Tag is List<DiagramListReportDef.DiagramDefInfo>))
      {
        entry = AlfaMenuManager.CreateCutEntry();
        entry.Handler += new ActionHandler(CmCut);
        entry.Enabler += new ItemEnabler(CeCut);
        currentContextMenu.AddEntry(entry);
      }

      entry = AlfaMenuManager.CreateCopyEntry();
      entry.Handler += new ActionHandler(CmCopy);
      entry.Enabler += new ItemEnabler(CeCopy);
      currentContextMenu.AddEntry(entry);

      entry = AlfaMenuManager.CreatePasteEntry();
      entry.Handler += new ActionHandler(CmPaste);
      entry.Enabler += new ItemEnabler(CePaste);
      currentContextMenu.AddEntry(entry);

      if (!(aNode.Tag is DiagramListReportDef) && !(aNode.Tag is ReportQueryDefArray))
      {
        entry = AlfaMenuManager.CreateDeleteEntry();
        entry.Handler += new ActionHandler(CmDelete);
        entry.Enabler += new ItemEnabler(CeDelete);
        currentContextMenu.AddEntry(entry);
      }

      currentContextMenu.Show(this, new System.Drawing.Point(e.X, e.Y));
    }

    /// <summary>
    /// Cut is Copy followed by Delete. If the user declines the delete confirmation, the item stays
    /// and only the copy has happened.
    /// </summary>
    void CmCut(AlfaUniEntry anEntry)
    {
      CmCopy(anEntry);
      CmDelete(anEntry);
    }

    /// <summary>
    /// Cut follows the Delete rule, which in turn is the Copy rule.
    /// </summary>
    void CeCut(AlfaUniEntry entry)
    {
      CeDelete(entry);
    }

    /// <summary>
    /// Writes the selected object inside a DefFragment root element, as UTF-8 into a memory stream,
    /// and reads it back as a string for the clipboard. A Tag that is not IAlfaXmlSerializable
    /// yields an empty DefFragment element. Write errors are shown as a warning.
    /// </summary>
    void CmCopy(AlfaUniEntry anEntry)
    {
      string txtObj = "";

      AlfaXmlWriter xw = null;
      StreamReader sr = null;

      try
      {
        TreeNode selNode = SelectedNode;
        if (selNode == null)
        {
          return;
        }

        MemoryStream ms = new MemoryStream();

        xw = new AlfaXmlWriter(ms, System.Text.Encoding.UTF8);
        xw.WriteStartDocument();
        xw.WriteStartElement("DefFragment");

        if (selNode.Tag is IAlfaXmlSerializable)
        {
          ((IAlfaXmlSerializable)selNode.Tag).WriteXml(xw);
        }

        xw.WriteEndElement();
        xw.WriteEndDocument();
        xw.Flush();

        // Rewinds the stream so the reader starts at the first written byte rather than at the
        // end.
        ms.Position = 0;
        sr = new StreamReader(ms, System.Text.Encoding.UTF8);
        txtObj = sr.ReadToEnd();
      }
      catch (System.Exception exc)
      {
        AlfaGui.ShowWarning(exc.Message);
      }
      finally
      {
        if (xw != null)
        {
          xw.Close();
        }

        if (sr != null)
        {
          sr.Close();
        }
      }

      try
      {
        // The true argument keeps the text on the clipboard after this application exits.
        Clipboard.SetDataObject(txtObj, true);
      }
      catch (System.Exception exc)
      {
        AlfaGui.ShowWarning(exc.Message);
      }
    }

    /// <summary>
    /// Enabled only for nodes whose Tag can write itself as XML; Cut and Delete reuse this rule.
    /// </summary>
    void CeCopy(AlfaUniEntry entry)
    {
      TreeNode aNode = SelectedNode;
      bool enabled = false;
      if (aNode != null && aNode.Tag != null && (aNode.Tag is IAlfaXmlSerializable))
      {
        enabled = true;
      }

      entry.Enabled = enabled;
    }

    /// <summary>
    /// Checks only that text is present, not that it holds a usable fragment; CmPaste reports bad
    /// content later. Clipboard access can throw, and that is swallowed, leaving Paste disabled.
    /// </summary>
    void CePaste(AlfaUniEntry entry)
    {
      TreeNode aNode = SelectedNode;
      bool enabled = false;
      if (aNode != null)
      {
        try
        {
          if (Clipboard.GetDataObject().GetDataPresent(DataFormats.Text))
          {
            enabled = true;
          }
        }
        catch
        {
        }
      }

      entry.Enabled = enabled;
    }

    /// <summary>
    /// Loads the clipboard text into an XML reader, preferring Unicode text, and hands it to the
    /// paste routine chosen by the Tag type of the selected node. Each routine scans to the first
    /// element it accepts, so the DefFragment wrapper from CmCopy is passed over. Read and parse
    /// errors become warnings.
    /// </summary>
    void CmPaste(AlfaUniEntry anEntry)
    {
      XmlTextReader xtr = null;

      try
      {
        TreeNode aNode = SelectedNode;
        if (SelectedNode == null)
        {
          return;
        }
        IDataObject obj = Clipboard.GetDataObject();
        if (obj.GetDataPresent(DataFormats.UnicodeText))
        {
          xtr = new XmlTextReader(new StringReader((string)obj.GetData(DataFormats.UnicodeText)));
        }
        else
        {
          if (!obj.GetDataPresent(DataFormats.Text))
          {
            return;
          }

          xtr = new XmlTextReader(new StringReader((string)obj.GetData(DataFormats.Text)));
        }

        // With no resolver, external entities and DTDs referenced by the pasted text are not
        // fetched.
        xtr.XmlResolver = null;

        if (aNode.Tag is DiagramListReportDef)
        {
          PasteInReport(xtr, aNode);
        }

        if (aNode.Tag is ReportQueryDef)
        {
          PasteInReportQuery(xtr, aNode);
        }

        if (aNode.Tag is DiagramListReportDef.DiagramDefInfo)
        {
          PasteInDef(xtr, aNode);
        }

        if (aNode.Tag is ReportQueryDefArray)
        {
          PasteInQueriesGroup(xtr, aNode);
        }

        if (aNode.Tag is List<DiagramListReportDef.DiagramDefInfo>)
        {
          PasteInDefGroup(xtr, aNode);
        }
      }
      catch (System.Exception exc)
      {
        AlfaGui.ShowWarning(exc.Message);
      }
      finally
      {
        if (xtr != null)
        {
          xtr.Close();
        }
      }
    }

    /// <summary>
    /// On the report root, whichever accepted element comes first decides the action. A whole
    /// report replaces the working copy after confirmation and keeps the current name. A query is
    /// renamed to be unique and placed under the Queries group. A definition is appended under the
    /// Definitions group. New nodes are selected because each is passed as its own aSelObj.
    /// </summary>
    void PasteInReport(XmlReader reader, TreeNode aNode)
    {
      DiagramListReportDef rep = aNode.Tag as DiagramListReportDef;
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element)
        {
          if (reader.Name == "DiagramListReportDef")
          {
            if (!AlfaGui.ShowWarningYesNo(ITPlanSolution.SolTr.Translate("Would you like to replace the content of the report?")))
            {
              return;
            }

            DiagramListReportDef newRep = new DiagramListReportDef();
            newRep.ReadXml(reader);
            newRep.Name = rep.Name;
            // Replacing the field, not editing rep, is what makes OnClosing save the pasted
            // report.
            report = newRep;

            BeginUpdate();
            // Rebuilds the root in place. No child equals newRep, so the root stays selected and
            // SetPropertyGridObject rebinds the grid to its new Tag.
            BuildReportNode(aNode, newRep, newRep);
            EndUpdate();

            SetPropertyGridObject(SelectedNode);
            return;
          }
          else if (reader.Name == "Query")
          {
            ReportQueryDef newQu = new ReportQueryDef();
            newQu.ReadXml(reader);
            // A pasted query whose name already exists gets a different one from GetUniqueName, so
            // query names within the report stay distinct.
            newQu.Name = rep.Queries.GetUniqueName(newQu.Name);
            rep.Queries.Add(newQu);

            BeginUpdate();
            CreateQueryNode(FindChildNode(aNode, rep.Queries), newQu, newQu);
            EndUpdate();

            SetPropertyGridObject(SelectedNode);
            return;
          }
          else if (reader.Name == "DiagramDefInfo")
          {
            DiagramListReportDef.DiagramDefInfo def = new DiagramListReportDef.DiagramDefInfo();
            def.ReadXml(reader);
            rep.Defs.Add(def);

            BeginUpdate();
            CreateDefNode(FindChildNode(aNode, rep.Defs), def, def);
            EndUpdate();

            SetPropertyGridObject(SelectedNode);
            return;
          }
        }
      }

      AlfaGui.ShowWarning(AlfaCore.Tr.Translate("Clipboard does not contain a valid definition."));
    }

    /// <summary>
    /// Returns the direct child whose Tag is the given object by reference. If none matches, aNode
    /// itself is returned, so the new item is added directly under it.
    /// </summary>
    private TreeNode FindChildNode(TreeNode aNode, object aTag)
    {
      foreach (TreeNode child in aNode.Nodes)
      {
        if (child.Tag == aTag)
        {
          return child;
        }
      }

      return aNode;
    }

    /// <summary>
    /// Pasting on a group only appends: the first Query element becomes a new, uniquely named item
    /// in the report's list and a new selected node under this group.
    /// </summary>
    void PasteInQueriesGroup(XmlReader reader, TreeNode aNode)
    {
      DiagramListReportDef rep = GetCurrentReport(aNode);

      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element && reader.Name == "Query")
        {
          ReportQueryDef newQu = new ReportQueryDef();
          newQu.ReadXml(reader);
          newQu.Name = rep.Queries.GetUniqueName(newQu.Name);
          rep.Queries.Add(newQu);

          BeginUpdate();
          CreateQueryNode(aNode, newQu, newQu);
          EndUpdate();

          SetPropertyGridObject(SelectedNode);
          return;
        }
      }

      AlfaGui.ShowWarning(AlfaCore.Tr.Translate("Clipboard does not contain a valid definition."));
    }

    /// <summary>
    /// Same as PasteInQueriesGroup but for DiagramDefInfo elements; the pasted definition is not
    /// renamed.
    /// </summary>
    void PasteInDefGroup(XmlReader reader, TreeNode aNode)
    {
      DiagramListReportDef rep = GetCurrentReport(aNode);

      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element && reader.Name == "DiagramDefInfo")
        {
          DiagramListReportDef.DiagramDefInfo def = new DiagramListReportDef.DiagramDefInfo();
          def.ReadXml(reader);
          rep.Defs.Add(def);

          BeginUpdate();
          CreateDefNode(aNode, def, def);
          EndUpdate();

          SetPropertyGridObject(SelectedNode);
          return;
        }
      }

      AlfaGui.ShowWarning(AlfaCore.Tr.Translate("Clipboard does not contain a valid definition."));
    }

    /// <summary>
    /// Replaces the selected query after confirmation, keeping its name and its position in the
    /// list, then rebuilds the same node so its Tag points at the new object. Example: with queries
    /// A, B, C and B selected, the index is 1, B is removed and the pasted query is inserted at 1
    /// under the name B.
    /// </summary>
    void PasteInReportQuery(XmlReader reader, TreeNode aNode)
    {
      DiagramListReportDef rep = GetCurrentReport(aNode);
      ReportQueryDef qu = aNode.Tag as ReportQueryDef;
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element && reader.Name == "Query")
        {
          if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace the content of the report query?")))
          {
            return;
          }

          ReportQueryDef newQu = new ReportQueryDef();
          newQu.ReadXml(reader);
          newQu.Name = qu.Name;
          int i = rep.Queries.IndexOfObject(qu);

          rep.Queries.RemoveAt(i);
          rep.Queries.Insert(i, newQu);

          BeginUpdate();
          BuildQueryNode(aNode, newQu, newQu);
          EndUpdate();

          SetPropertyGridObject(SelectedNode);
          return;
        }
      }

      AlfaGui.ShowWarning(AlfaCore.Tr.Translate("Clipboard does not contain a valid definition."));
    }

    /// <summary>
    /// Like PasteInReportQuery, but for a definition: same list position and same node, while the
    /// pasted definition keeps its own name.
    /// </summary>
    void PasteInDef(XmlReader reader, TreeNode aNode)
    {
      DiagramListReportDef rep = GetCurrentReport(aNode);
      DiagramListReportDef.DiagramDefInfo def = aNode.Tag as DiagramListReportDef.DiagramDefInfo;
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element && reader.Name == "DiagramDefInfo")
        {
          if (!AlfaGui.ShowWarningYesNo(SolTr.Translate("Would you like to replace the content of the diagram definition?")))
          {
            return;
          }

          DiagramListReportDef.DiagramDefInfo newDef = new DiagramListReportDef.DiagramDefInfo();
          newDef.ReadXml(reader);
          int i = rep.Defs.IndexOf(def);

          rep.Defs.RemoveAt(i);
          rep.Defs.Insert(i, newDef);

          BeginUpdate();
          BuildDefNode(aNode, newDef, newDef);
          EndUpdate();

          SetPropertyGridObject(SelectedNode);
          return;
        }
      }

      AlfaGui.ShowWarning(AlfaCore.Tr.Translate("Clipboard does not contain a valid definition."));
    }

    /// <summary>
    /// Removes the selected definition or query from the report after confirmation, then removes
    /// its node; declining leaves both untouched. Nothing happens when the node is not under a
    /// report.
    /// </summary>
    void CmDelete(AlfaUniEntry anEntry)
    {
      TreeNode aNode = SelectedNode;
      if (aNode == null)
      {
        return;
      }
      DiagramListReportDef rep = GetCurrentReport(aNode);
      if (rep == null)
      {
        return;
      }

      if (aNode.Tag is DiagramListReportDef.DiagramDefInfo)
      {
        if (!AlfaGui.ShowWarningYesNo(ITPlanSolution.SolTr.Translate("Would you like to delete the definition?")))
        {
          return;
        }

        DiagramListReportDef.DiagramDefInfo def = aNode.Tag as DiagramListReportDef.DiagramDefInfo;
        rep.Defs.Remove(def);
      }

      if (aNode.Tag is ReportQueryDef)
      {
        if (!AlfaGui.ShowWarningYesNo(ITPlanSolution.SolTr.Translate("Would you like to delete the query?")))
        {
          return;
        }

        ReportQueryDef qu = aNode.Tag as ReportQueryDef;
        rep.Queries.RemoveObject(qu);
      }

      DeleteOneNode(aNode);
    }

    void CeDelete(AlfaUniEntry entry)
    {
      CeCopy(entry);
    }

    /// <summary>
    /// The next sibling, or else the parent, is picked before Remove so there is still a node to
    /// select afterwards. Example: deleting the last query selects the Queries group; deleting the
    /// first of two queries selects the second.
    /// </summary>
    void DeleteOneNode(TreeNode aNode)
    {
      BeginUpdate();

      TreeNode nextNode = aNode.NextNode;
      if (nextNode == null)
      {
        nextNode = aNode.Parent;
      }

      aNode.Remove();

      if (nextNode != null)
      {
        SelectedNode = nextNode;
        SelectedNode.EnsureVisible();
      }

      EndUpdate();
    }

    /// <summary>
    /// Only the Queries group menu offers this, so SelectedNode is that group and the new node
    /// becomes its child. The query is named from the base Query, made unique within the report,
    /// added to the model, and then given a node that is selected and bound to the grid.
    /// </summary>
    protected void CmAddNewQuery(AlfaUniEntry anEntry)
    {
      try
      {
        if (SelectedNode == null || SelectedNode.Tag == null)
        {
          return;
        }

        TreeNode aNode = SelectedNode;
        DiagramListReportDef rep = GetCurrentReport(aNode);
        if (rep == null)
        {
          return;
        }

        ReportQueryDef newQu = new ReportQueryDef();
        newQu.Name = rep.Queries.GetUniqueName("Query");
        rep.Queries.Add(newQu);

        BeginUpdate();
        CreateQueryNode(SelectedNode, newQu, newQu);
        if (SelectedNode != null)
        {
          SelectedNode.EnsureVisible();
        }

        EndUpdate();
        SetPropertyGridObject(SelectedNode);
      }
      catch (System.Exception exc)
      {
        AlfaGui.ShowError(exc.Message);
      }
    }

    /// <summary>
    /// Same flow as CmAddNewQuery for the Definitions group, except that the new definition is
    /// given no name here.
    /// </summary>
    protected void CmAddNewDef(AlfaUniEntry anEntry)
    {
      try
      {
        if (SelectedNode == null || SelectedNode.Tag == null)
        {
          return;
        }

        TreeNode aNode = SelectedNode;
        DiagramListReportDef rep = GetCurrentReport(aNode);
        if (rep == null)
        {
          return;
        }

        DiagramListReportDef.DiagramDefInfo newDef = new DiagramListReportDef.DiagramDefInfo();
        rep.Defs.Add(newDef);

        BeginUpdate();
        CreateDefNode(SelectedNode, newDef, newDef);
        if (SelectedNode != null)
        {
          SelectedNode.EnsureVisible();
        }

        EndUpdate();
        SetPropertyGridObject(SelectedNode);
      }
      catch (System.Exception exc)
      {
        AlfaGui.ShowError(exc.Message);
      }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // components owns the image list created in InitializeComponent, so disposing it releases
      // the images along with the form.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DiagramListReportDesigner));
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
      this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterSelect);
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
      this.imageList.Images.SetKeyName(7, "ConnectionRule");
      this.imageList.Images.SetKeyName(8, "Sql");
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
      this.btnCancel.StringAlignment = System.Drawing.StringAlignment.Center;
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
      this.btnOk.StringAlignment = System.Drawing.StringAlignment.Center;
      this.btnOk.TabIndex = 9;
      this.btnOk.Text = "OK";
      this.btnOk.Type = BellaTra.AlfaButtonControlType.Simple;
      this.btnOk.UserData = null;
      this.btnOk.UseVisualStyleBackColor = false;
      // 
      // DiagramListReportDesigner
      // 
      this.AcceptButton = this.btnOk;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(834, 539);
      this.Controls.Add(this.splitContainer1);
      this.Controls.Add(this.btnPanel);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "DiagramListReportDesigner";
      this.Text = "Diagram List Report Assistant";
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

    private SplitContainer splitContainer1;
    /// <summary>
    /// Holds the report structure. Each node's Tag is the model object it shows, which is how every
    /// command finds what to edit.
    /// </summary>
    private TreeView treeView;
    /// <summary>
    /// Keys set in InitializeComponent include Report, Item and Sql, the ones SetNodeProperties
    /// uses.
    /// </summary>
    private ImageList imageList;
    /// <summary>
    /// Shows one descriptor at a time, set by SetPropertyGridObject whenever the selection changes.
    /// </summary>
    private AlfaPropertyGrid propGrid;
    private System.Windows.Forms.Panel btnPanel;
    private AlfaButtonControl btnCancel;
    private AlfaButtonControl btnOk;
    private System.Windows.Forms.Panel rightPanel;
    private System.Windows.Forms.Panel objectCaptionPanel;
    private System.Windows.Forms.Label captionLabel;
    private IContainer components;

    #endregion
  }
}

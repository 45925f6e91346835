/*
 * Builds and edits the global filter parameter branch of a design tree. The branch has a root node
 * tagged with a GlobalFilterParameters object and one child per GlobalFilterParameter held by the
 * design-time global filter manager. RescanTree adds the root, reads the prefix into _paramSufix
 * and adds the sorted definitions as children; creating, pasting or renaming a parameter then sets
 * its parameterName to that prefix followed by its Name. FillContextMenu stores the clicked node
 * in _SelectedNode, which CmDelete (and CmCut through it) reads later, while CmCopy, CmPaste and
 * the property-change handlers read the tree's SelectedNode. Property grid edits reach the manager
 * through OnNodeChanged, and copy and paste move a parameter through the clipboard as XML text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml;

using QuanoLix;
using AlfaCore;
using AlfaCore.GlobalFilterParams;
using ZendeLin;
using PrideRen;
using BellaTra;

namespace AlfaDesign
{
  public class GlobalFilterParameters_TreeManager : DesignTreeManager, ISubTree
  {
    #region Variables, Properties
    /// <summary>
    /// Tells the owning explorer which subtree this manager serves; the value is always
    /// GlobalFilter.
    /// </summary>
    public SubTreeType SubTreeType
    {
      get { return SubTreeType.GlobalFilter; }
    }
    /// <summary>
    /// Node collection of the base tree, captured in the constructor; RescanTree adds the root node
    /// to it.
    /// </summary>
    private TreeNodeCollection _Nodes = null;
    /// <summary>
    /// Root of the branch; CreateGlobalFilterParamsTreeNodes and CmNewFilterParameter attach child
    /// nodes directly to it.
    /// </summary>
    private TreeNode _GlobalFilterParamsRoot = null;
    /// <summary>
    /// Node under the context menu, set by FillContextMenu; CmDelete removes this node.
    /// </summary>
    private TreeNode _SelectedNode = null;

    private AlfaModelSource _aMS = null;
    /// <summary>
    /// Pairs the key "GlobalFilter" with a translated caption; the caption becomes the root node
    /// text.
    /// </summary>
    public static AlfaStrValue GlobalFilter_NodeName = new AlfaStrValue(
      "GlobalFilter", Tr.Translate("Global Filter Parameters"));
    #endregion Variables, Properties

    /// <summary>
    /// Prefix from the manager that goes in front of a parameter's Name to form its parameterName;
    /// it stays empty until RescanTree runs.
    /// </summary>
    string _paramSufix = string.Empty;

    /// <summary>
    /// Base name passed to GetUniqueName when a new parameter is created.
    /// </summary>
    private string _newGlobalFilterParam = "GlobalFilterParameter";

    public GlobalFilterParameters_TreeManager(AlfaModelSource aMS, AlfaDesignExplorer aTree)
      : base(aMS, aTree)
    {
      _Nodes = this.Nodes;
      _aMS = aMS;
    }

    #region Public Methods

    public void SaveMetaModelChange()
    {
    }

    /// <summary>
    /// Each call adds another root node to _Nodes and does not remove earlier ones. The fresh
    /// GlobalFilterParameters tag is how SetPropertyGridObject and the menu code recognise the
    /// root. Any exception only goes to the debug log, which can leave a partly built branch.
    /// </summary>
    public override void RescanTree(object aSelObj)
    {
      try
      {
        GlobalFilterParameters globalFilterParameter = new GlobalFilterParameters();
        _GlobalFilterParamsRoot = _Nodes.Add(GlobalFilter_NodeName.TranslatedDatum.ToString());
        _GlobalFilterParamsRoot.Tag = globalFilterParameter;

        _GlobalFilterParamsRoot.ImageKey = "GlobalFilterRoot";
        _GlobalFilterParamsRoot.SelectedImageKey = "GlobalFilterRoot";
        _GlobalFilterParamsRoot.StateImageKey = SubTreeType.GlobalFilter.GetEnumName<SubTreeType>();

        // The prefix is read before the children are built, so later creates, pastes and renames
        // use the current value.
        _paramSufix = _aMS.GlobalFilterManager_design.GetGlobalFilterPrefix();
        _GlobalFilterParamsRoot.Nodes.Clear();

        // Sorts the manager's list in place, so children appear in the order defined by the
        // parameter type's comparison.
        _aMS.GlobalFilterManager_design.GlobalFilterParametersDef.Sort();
        _aMS.GlobalFilterManager_design.GlobalFilterParametersDef.ForEach(item =>
        {
          this.CreateGlobalFilterParamNode(_GlobalFilterParamsRoot, item);
        });
      }
      catch (Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.Application, ex.Message, ex, false, nameof(RescanTree));
      }
    }

    public override void SetPropertyGridObject(TreeNode aNode)
    {
      AlfaObjDescriptor descriptor = null;
      // The grid, when attached, is cleared before the check below, so it is empty even when no
      // node is given.
      if (propGrid == null)
        return;
      propGrid.SelectedObject = null;
      if (aNode == null)
        return;

      // Root and parameter nodes get different descriptors; a node with any other tag leaves the
      // grid empty.
      if (aNode.Tag is GlobalFilterParameters)
      {
        descriptor = new GlobalFilterParamRoot_Descriptor(propGrid, aNode.Tag as GlobalFilterParameters);
      }
      else if (aNode.Tag is GlobalFilterParameter)
      {
        descriptor = new GlobalFilterParameter_Descriptor(propGrid, aNode.Tag as GlobalFilterParameter);
      }

      if (descriptor != null)
      {
        propGrid.SelectedObject = descriptor;
        // Every call subscribes the new descriptor, and both member and method changes are routed
        // to OnNodeChanged.
        descriptor.OnMemberChangeEvent += OnNodeChanged;
        descriptor.OnMethodChangeEvent += OnNodeChanged;
      }
    }

    /// <summary>
    /// Cut, copy and delete are offered only on parameter nodes; paste is also allowed on the root.
    /// </summary>
    public override bool CanCreateCutEntry(TreeNode aNode)
    {
      if (aNode.Tag is GlobalFilterParameter)
      {
        return true;
      }
      return false;
    }
    public override bool CanCreateCopyEntry(TreeNode aNode)
    {
      if (aNode.Tag is GlobalFilterParameter)
      {
        return true;
      }
      return false;
    }
    /// <summary>
    /// On the root, paste adds a parameter under a unique name; on a parameter node, CmPaste gives
    /// the pasted object that parameter's identity fields.
    /// </summary>
    public override bool CanCreatePasteEntry(TreeNode aNode)
    {
      if (aNode.Tag is GlobalFilterParameter || aNode.Tag is GlobalFilterParameters)
      {
        return true;
      }
      return false;
    }
    public override bool CanCreateDeleteEntry(TreeNode aNode)
    {
      if (aNode.Tag is GlobalFilterParameter)
      {
        return true;
      }
      return false;
    }
    /// <summary>
    /// Returns true when items were added. The root gets create and paste items and returns early,
    /// a parameter node gets a separator plus the edit items, and any other tag adds nothing and
    /// returns false.
    /// </summary>
    public bool FillContextMenu(AlfaContextMenu cMenu, TreeNode aNode)
    {
      bool editMenus = false;
      _SelectedNode = aNode;

      if (aNode.Tag is GlobalFilterParameters)
      {
        cMenu.Add(Tr.Translate("Create New Filter Parameter"), new ActionHandler(CmNewFilterParameter));
        cMenu.AddSeparator();
        if (CanCreatePasteEntry(aNode))
        {
          cMenu.CreatePasteItem(new ActionHandler(CmPaste), null);
        }
        cMenu.AddSeparator();
        return true;
      }

      if (aNode.Tag is GlobalFilterParameter)
      {
        cMenu.AddSeparator();
        editMenus = true;
      }

      if (editMenus)
      {
        AddEditContextMenus(cMenu, aNode);
      }
      return editMenus;
    }
    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Gets a unique name from the base; for example, if GetUniqueName returns
    /// "GlobalFilterParameter1" and the prefix is "gf_", parameterName becomes
    /// "gf_GlobalFilterParameter1". The node text is translated but Name is not. The parameter is
    /// added to the manager, saved at once and then selected.
    /// </summary>
    void CmNewFilterParameter(AlfaUniEntry anEntry)
    {

      string newGlobalFilterName = _aMS.GlobalFilterManager_design.GetUniqueName(_newGlobalFilterParam);

      TreeNode node = _GlobalFilterParamsRoot.Nodes.Add(Tr.Translate(newGlobalFilterName));

      GlobalFilterParameter newGlobalFilter = new GlobalFilterParameter
      {
        Name = newGlobalFilterName,
        parameterName = _paramSufix + newGlobalFilterName,
        Changed = true
      };

      node.Tag = newGlobalFilter;
      node.Name = newGlobalFilterName;
      node.ImageKey = "GlobalFilterRoot";
      node.SelectedImageKey = "GlobalFilterRoot";
      node.StateImageKey = SubTreeType.GlobalFilter.GetEnumName<SubTreeType>();

      // Accessibility is set to Public only when the expand manager's IsExpand is set; otherwise
      // the parameter type's default is kept.
      if (_aMS.ExpandManager.IsExpand)
      {
        newGlobalFilter.Accessibility = AlfaAccessibility.Public;
      }

      newGlobalFilter.TechInfo.ChangeTechInfoAsCreated(false);
      _aMS.GlobalFilterManager_design.AddObject(newGlobalFilter);
      _aMS.GlobalFilterManager_design.SaveIntoDatabase(newGlobalFilter);

      this.SelectedNode = node;
    }

    private void AddEditContextMenus(AlfaContextMenu cMenu, TreeNode aNode)
    {
      if (CanCreateCutEntry(aNode))
      {
        cMenu.CreateCutItem(new ActionHandler(CmCut), null);
      }
      if (CanCreateCopyEntry(aNode))
      {
        cMenu.CreateCopyItem(new ActionHandler(CmCopy), null);
      }
      if (CanCreatePasteEntry(aNode))
      {
        cMenu.CreatePasteItem(new ActionHandler(CmPaste), null);
      }
      if (CanCreateDeleteEntry(aNode))
      {
        cMenu.CreateDeleteItem(new ActionHandler(CmDelete), null);
      }
    }

    /// <summary>
    /// Makes a node whose text is the parameter's Name, gives it the shared image keys and appends
    /// it to the root.
    /// </summary>
    private void CreateGlobalFilterParamsTreeNodes(TreeNode tnParent, GlobalFilterParameter itmGlobalFilterParam)
    {
      TreeNode subGlobalFilterParamsNode = new TreeNode(itmGlobalFilterParam.Name);
      subGlobalFilterParamsNode.Tag = itmGlobalFilterParam;

      subGlobalFilterParamsNode.ImageKey = "GlobalFilterRoot";
      subGlobalFilterParamsNode.SelectedImageKey = "GlobalFilterRoot";
      subGlobalFilterParamsNode.StateImageKey = SubTreeType.GlobalFilter.GetEnumName<SubTreeType>();

      _GlobalFilterParamsRoot.Nodes.Add(subGlobalFilterParamsNode);
    }

    /// <summary>
    /// For the root, only a change to customPrefix (case-insensitive) triggers UpdateFilterPrefix;
    /// for a parameter, every property change goes to FilterParamChange. The grid is refreshed
    /// afterwards so derived values such as parameterName show.
    /// </summary>
    private void OnNodeChanged(object sender, AlfaDEventArgs e)
    {
      Object selObj = SelectedNode.Tag;
      if (
        selObj is GlobalFilterParameters
        && string.Equals(e.Property.Name, "customPrefix", StringComparison.OrdinalIgnoreCase))
      {
        _aMS.GlobalFilterManager_design.UpdateFilterPrefix(selObj as GlobalFilterParameters);
      }

      if (selObj is GlobalFilterParameter)
      {
        FilterParamChange(selObj as GlobalFilterParameter, e.Property.Name);
      }
      this.propGrid.Refresh();
    }

    /// <summary>
    /// A Name change rebuilds the node text and parameterName from the prefix; the parameter is
    /// then marked changed, its tech info updated and saved. For example, renaming to "Region" with
    /// prefix "gf_" gives "gf_Region".
    /// </summary>
    private void FilterParamChange(GlobalFilterParameter anGlobalFilterParam, string sPropName)
    {
      bool _changed = true;

      if (anGlobalFilterParam == null)
      {
        return;
      }

      if (string.Equals(sPropName, nameof(GlobalFilterParameter.Name), StringComparison.OrdinalIgnoreCase))
      {
        // Ordinal, case-sensitive comparison, so a rename that only changes letter case still
        // updates the node.
        if (!string.Equals(SelectedNode.Text, anGlobalFilterParam.Name))
        {
          SelectedNode.Text = anGlobalFilterParam.Name;
          anGlobalFilterParam.parameterName = _paramSufix + anGlobalFilterParam.Name;
        }
      }

      if (_changed)
      {
        anGlobalFilterParam.Changed = true;
        anGlobalFilterParam.TechInfo.ChangeTechInfo();
        _aMS.GlobalFilterManager_design.SaveIntoDatabase(anGlobalFilterParam);
      }
    }

    /// <summary>
    /// In design light mode, parameters that are not Visible get no node; they remain in the
    /// manager.
    /// </summary>
    private void CreateGlobalFilterParamNode(TreeNode tnParent, GlobalFilterParameter itmGlobalFilterParam)
    {
      if (this.IsDesignLightMode && itmGlobalFilterParam.Visibility != QuanoLix.Visibility.Visible)
      {
        return;
      }

      CreateGlobalFilterParamsTreeNodes(_GlobalFilterParamsRoot, itmGlobalFilterParam);
    }

    /// <summary>
    /// Copies the parameter to the clipboard, then deletes it.
    /// </summary>
    internal void CmCut(AlfaUniEntry anEntry)
    {
      CmCopy(anEntry);
      CmDelete(anEntry);
    }

    /// <summary>
    /// Removes the parameter from the manager, then moves the selection to the parent before
    /// removing the node; BeginUpdate and EndUpdate batch the redraw.
    /// </summary>
    internal void CmDelete(AlfaUniEntry anEntry)
    {
      GlobalFilterParameter newGlobalFilterParam = _SelectedNode.Tag as GlobalFilterParameter;
      _aMS.GlobalFilterManager_design.RemoveObject(newGlobalFilterParam);

      this.SetChanges(null);
      this.BeginUpdate();
      this.SelectedNode = _SelectedNode.Parent;
      _SelectedNode.Remove();
      this.EndUpdate();
    }

    /// <summary>
    /// Writes the selected parameter as a UTF-8 XML document into memory and reads it back as a
    /// string; passing true to SetDataObject keeps the text on the clipboard after the application
    /// exits.
    /// </summary>
    internal void CmCopy(AlfaUniEntry anEntry)
    {
      TreeNode selNode = SelectedNode;
      if (selNode == null)
      {
        return;
      }
      GlobalFilterParameter globalFilterParam = selNode.Tag as GlobalFilterParameter;
      
      if (globalFilterParam != null)
      {
        MemoryStream m = new MemoryStream(1024);
        AlfaXmlWriter g = new AlfaXmlWriter(m, System.Text.Encoding.UTF8);
        g.WriteStartDocument();
        globalFilterParam.WriteXml(g);
        g.WriteEndDocument();
        g.Flush();
        // Rewinds so the reader starts from the beginning of what was written.
        m.Position = 0;
        StreamReader r = new StreamReader(m, System.Text.Encoding.UTF8);

        string txt = r.ReadToEnd();
        g.Close();
        //********************* build string for clipboard: stream does not work
        System.Windows.Forms.Clipboard.SetDataObject(txt, true);
      }
    }

    /// <summary>
    /// Each GlobalFilterParameter element starts a new object, and once one exists ReadXml is
    /// called after every Read; if the clipboard holds several such elements, the last one created
    /// is pasted.
    /// </summary>
    internal void CmPaste(AlfaUniEntry anEntry)
    {
      string sErrorEmptyClip = Tr.Translate("No objects found");
      XmlTextReader g;
      GetClipboardContent(out g);
      try
      {
        if (g == null)
        {
          return;
        }
        TreeNode selNode = SelectedNode;
        TreeNode parentNode = selNode;
        GlobalFilterParameter globalFilterParam = null;
        while (g.Read())
        {
          if (g.NodeType == XmlNodeType.Element && g.Name == nameof(GlobalFilterParameter))
          {
            globalFilterParam = new GlobalFilterParameter();
          }

          if (globalFilterParam != null)
          {
            globalFilterParam.ReadXml(g);
          }
        }

        // No matching element raises a translated error; the finally block still closes the
        // reader.
        if (globalFilterParam == null)
        {
          throw new AlfaSolutionException(sErrorEmptyClip);
        }

        // Pasting on the root keeps the copied content but gives it a unique name and a prefixed
        // parameterName.
        if (SelectedNode.Tag is GlobalFilterParameters)
        {
          globalFilterParam.Name = _aMS.GlobalFilterManager_design.GetUniqueName(globalFilterParam.Name);
          globalFilterParam.parameterName = this._paramSufix + globalFilterParam.Name;
        }
        else
        {
          // Pasting on a parameter node copies that parameter's name, parameterName, control and
          // value types, query and range onto the pasted object and uses the node's parent as the
          // parent node.
          GlobalFilterParameter selGlobalFilterParam = SelectedNode.Tag as GlobalFilterParameter;
          if (selGlobalFilterParam != null)
          {
            if (selGlobalFilterParam != null)
            {
              globalFilterParam.Name = selGlobalFilterParam.Name;
              globalFilterParam.parameterName = selGlobalFilterParam.parameterName;
              globalFilterParam.controlType = selGlobalFilterParam.controlType;
              globalFilterParam.valueType = selGlobalFilterParam.valueType;
              globalFilterParam.valueSubType = selGlobalFilterParam.valueSubType;
              globalFilterParam.query = selGlobalFilterParam.query;
              globalFilterParam.range = selGlobalFilterParam.range;
              parentNode = SelectedNode.Parent;
            }
          }
        }

        // The manager receives the object through UpdateObject before the node is built;
        // SetChanges runs last.
        globalFilterParam.Changed = true;
        _aMS.GlobalFilterManager_design.UpdateObject(globalFilterParam);
        this.BeginUpdate();
        CreateGlobalFilterParamNode(parentNode, globalFilterParam);
        this.EndUpdate();
        SetChanges(globalFilterParam);
      }

      finally
      {
        if (g != null)
        {
          g.Close();
        }
      }
    }
    #endregion Private Methods
  }
}

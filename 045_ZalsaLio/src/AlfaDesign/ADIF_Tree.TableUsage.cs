/*
 * Handles design-tree menu commands for a scheme's table usage entries, plus a user-hash dialog
 * and class-document navigation. Adding appends a manual entry to the selected node's usage list
 * and builds its node. Deleting walks up from the entry node to the usage list and scheme, removes
 * the entry, rebuilds, reselects the parent and saves. The manager rebuilds a scheme node after a
 * repository update only when the scheme reports changes.
 */
using System;
using System.Windows.Forms;

using QuanoLix;
using AlfaCore;
using AlfaCore.Design;
using BellaTra;
using ZendeLin;
using AlfaWin;
using AlfaCore.UIThemes;
using AlfaCore.DatabaseTableUsageModel;

namespace AlfaDesign
{
  public partial class ADIF_Tree : AlfaDesignExplorer
  {
    public enum ImportFileType
    {
      XML = 0,
      JSON = 1,
      TXT = 2,
      ZIP = 3,
      Excel = 4,
      CSV = 5,
      BPMN = 6
    }

    /// <summary>
    /// Exceptions from opening the document are only written to the debug log, so the user sees no
    /// error.
    /// </summary>
    private void OnNavigateToClassDocument(object sender, string anArg)
    {
      try
      {
        OpenClassDocWindow(anArg);

      }
      catch (Exception exep)
      {
        LogHelper.WriteDebug(LogSubjects.ADIF, exep.Message, exep);
      }
    }

    private void CmGenerateUserHash(AlfaUniEntry aMenuItem)
    {
      GenerateUserHashForm generateUserHashForm = new GenerateUserHashForm(ModelSource);
      generateUserHashForm.ShowDialog();
      // A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
      generateUserHashForm.Dispose();
    }

    private void CmAddTableUsageManually(AlfaUniEntry aMenuItem)
    {
      if (SelectedNode == null)
        return;

      DatabaseTablesUsage tablesUsage = SelectedNode.Tag as DatabaseTablesUsage;

      // The new entry starts with an empty, editable name and read usage.
      var tableUsageEntry = new DatabaseTableUsageEntry()
      {
        TableName = string.Empty,
        IsManualEntry = true,
        UsageMode = DatabaseTableUsageEntry.TableUsageMode.Read,
        RebuildIndicesAfterUsage = false,
        TableNameEditable = true
      };

      tablesUsage.Add(tableUsageEntry);

      BeginUpdate();

      BuildTableUsageNode(SelectedNode, tablesUsage, tableUsageEntry);

      EndUpdate();
    }
    private void CmDeleteTableUsage(AlfaUniEntry aMenuItem)
    {
      DatabaseTableUsageEntry tableUsage = SelectedNode.Tag as DatabaseTableUsageEntry;

      if (tableUsage == null)
        return;

      TreeNode parentNodeTablesUsage = SelectedNode.Parent;

      DatabaseTablesUsage tablesUsage = parentNodeTablesUsage?.Tag as DatabaseTablesUsage;

      if (tablesUsage == null)
        return;

      // The usage list node's parent must carry the scheme that is saved at the end.
      ADIF_Scheme scheme = parentNodeTablesUsage.Parent?.Tag as ADIF_Scheme;

      if (scheme == null)
        return;

      // When the entry is not removed, the tree and scheme stay untouched.
      if (!tablesUsage.RemoveEntry(tableUsage))
        return;

      BeginUpdate();

      BuildTableUsageNode(parentNodeTablesUsage, tablesUsage, tablesUsage);

      // The deleted entry's node is gone, so the parent is selected and shown in the property
      // grid.
      SelectedNode = parentNodeTablesUsage;

      SetPropertyGridObject(SelectedNode);

      EndUpdate();

      Save(scheme);
    }
  }

  public class ADIF_DesignTreeManager : DesignTreeManager, IDisposable
  {
    public ADIF_DesignTreeManager(AlfaModelSource aMS, AlfaDesignExplorer aTree) : base (aMS, aTree)
    {
    }

    public override void UpateFromRepository(IDefAttributes anObj)
    {
      try
      {
        TreeNode nd = SelectedNode;

        ADIF_Scheme sc = anObj as ADIF_Scheme;
        if (sc != null)
        {
          // An unchanged scheme only needs its icon refreshed.
          if (sc.Changed)
          {
            ((ADIF_Tree)(object)tree).BuildSchemeNode(nd, sc, sc);
          }
          else
          {
            SetNodeImage(nd);
          }
        }
        SetPropertyGridObject(SelectedNode);
      }
      catch (Exception exep)
      {
        AlfaGui.ShowError(tree, exep);
      }
    }

    internal override void SetNodeImage(TreeNode aNode)
    {
      aNode.ImageKey = aNode.Tag.GetAdifExplNodePicture();
      // Using the same key keeps the icon from changing when the node is selected.
      aNode.SelectedImageKey = aNode.ImageKey;

      SetRepositoryNodeImage(aNode);
    }
  }
}

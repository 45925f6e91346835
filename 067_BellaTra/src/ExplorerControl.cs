/*
 * Declares delegate signatures for tree drag starts and tree view events; the two tree view
 * delegates are marked serializable.
 */
using System;
using System.Windows.Forms;
using QuanoLix;

namespace BellaTra
{
  public delegate void    ExplorerStartDragEventHandler(AlfaTreeNode aNode);

  [Serializable]
  public delegate void AlfaTreeViewEventHandler(object sender, AlfaTreeViewEventArgs e);

  [Serializable]
  public delegate void AlfaTreeViewCancelEventHandler(object sender, AlfaTreeViewEventArgs e);
}

using System;
using System.Windows.Forms;
using QuanoLix;

namespace BellaTra
{
  public delegate void    ExplorerStartDragEventHandler(TorlafenTreeNode aNode);

  /// <summary>
  /// Marked serializable so that instances of the delegate can be serialized.
  /// </summary>
  [Serializable]
  public delegate void TorlafenTreeViewEventHandler(object sender, TorlafenTreeViewEventArgs e);

  [Serializable]
  public delegate void TorlafenTreeViewCancelEventHandler(object sender, TorlafenTreeViewEventArgs e);
}

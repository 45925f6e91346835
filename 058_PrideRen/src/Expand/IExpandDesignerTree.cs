/*
 * Declares the tree behind an expand designer. The tree holds a settable root node and a property
 * grid, and it can create or insert child nodes under a parent and select a node. Each node
 * carries text, a tag, a picture, a menu flag and its list of sub-nodes. A separate menu interface
 * adds items from a caption and a command.
 */
using System;
using System.Collections.Generic;

namespace PrideRen.Expand
{
  public interface IExpandDesignerTree : IExpandDesigner
  {
    IExpandDesignerTreeNode RootNode { get; set; }
    IAlfaPropertyGrid PropertyGrid { get; }
    void CreateRootNode();
    /// <summary>
    /// aTag defaults to null and anImage to an empty string; InsertSubNode below takes the same
    /// arguments plus an index into the parent's sub-nodes.
    /// </summary>
    IExpandDesignerTreeNode CreateSubNode(IExpandDesignerTreeNode aParentNode, String aName, String aText, Object aTag = null, String anImage = "");
    IExpandDesignerTreeNode InsertSubNode(IExpandDesignerTreeNode aParentNode, int index, String aName, String aText, Object aTag = null, String anImage = "");
    void SelectNode(IExpandDesignerTreeNode aNode);
  }

  public interface IExpandDesignerTreeNode
  {
    String Text { get; set; }
    Object Tag { get; set; }
    String Picture { get; set; }
    List<IExpandDesignerTreeNode> SubNodes { get; }
    bool HasMenu { get; set; }

    void Expand();
    void Collapse();
    void ClearSubNodes();
    void Remove();
  }

  public interface IWebDesignMenu
  {
    WebDesignerMenuItem AddItem(string aCaption, string aCommand);
    WebDesignerMenuItem AddItem(string aCaption, string aCommand, bool aFlag);
  }
}

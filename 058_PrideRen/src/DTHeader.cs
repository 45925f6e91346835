/*
 * Builds the tree of pivot headers, where each node carries a display value, the field it belongs
 * to and the pivot dataset column or column range it covers. CreateDSColumns walks the tree,
 * numbers every node from the table's counter and, at each leaf, adds one pivot column per data
 * field, hanging a new child header under that leaf for each column. CreateArea then runs
 * bottom-up so that every inner node gets the span from its first to its last descendant column.
 * The remaining recursive helpers set levels and the expand and display flags, and they collect
 * leaves, nodes at one level or the ancestor chain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
  public class DTHeader
  {
    private string name = "";
    private int level = 0;
    private int id = 0;
    private string hashKey = "";

    private AlfaValue val;
    private DTHeader parent;
    private List<DTHeader> children = new List<DTHeader>();
    private DTField field;
    private DTArea area;
    /// <summary>
    /// For a leaf, this is the index of its pivot dataset column. It stays -1 until CreateDSColumns
    /// or a caller sets it.
    /// </summary>
    private int pivotColIndex = -1;
    
    private Hashtable hash = new Hashtable();
    private bool bDummy = false;
    private bool bDisplay = true;
    private bool bExpanded = true;
    private bool bHidden = false;

    private AlfaDataSetCellInfo cellInfo = null;

    public DTHeader(string aName)
    {
      name = aName;
    }

    public string Name
    {
      get
      {
        return name;
      }
      set
      {
        name = value;
      }
    }
    
    public int Id
    {
      get
      {
        return id;
      }
      set
      {
        id = value;
      }
    }
    
    public DTHeader Parent
    {
      get
      {
        return parent;
      }
      set
      {
        parent = value;
      }
    }

    public AlfaValue Value
    {
      get
      {
        return val;
      }
      set
      {
        val = value;
      }
    }

    public List<DTHeader> Children
    {
      get
      {
        return children;
      }
    }

    public int PivotColIndex
    {
      get
      {
        return pivotColIndex;
      }
      set
      {
        pivotColIndex = value;
      }
    }

    public Hashtable Hash
    {
      get
      {
        return hash;
      }
    }

    public string HashKey
    {
      get
      {
        return hashKey;
      }
      set
      {
        hashKey = value;
      }
    }
    
    public DTArea Area
    {
      get
      {
        return area;
      }
      set
      {
        area = value;
      }
    }
    
    public int Level
    {
      get
      {
        return level;
      }
      set
      {
        level = value;
      }
    }

    public bool Display
    {
      get
      {
        return bDisplay;
      }
      set
      {
        bDisplay = value;
      }
    }

    public bool Expanded
    {
      get
      {
        return bExpanded;
      }
      set
      {
        bExpanded = value;
      }
    }

    public bool Hidden
    {
      get
      {
        return bHidden;
      }
      set
      {
        bHidden = value;
      }
    }

    public bool IsDummy
    {
      get
      {
        return bDummy;
      }
      set
      {
        bDummy = value;
      }
    }

    public AlfaDataSetCellInfo CellInfo
    {
      get
      {
        return cellInfo;
      }
      set
      {
        cellInfo = value;
      }
    }

    public DTField Field
    {
      get
      {
        return field;
      }
      set
      {
        field = value;
      }
    }

    /// <summary>
    /// Sets levels down the subtree, with each child one deeper than its parent. Calling it on a
    /// root with 0 gives the root level 0, its children 1, and so on.
    /// </summary>
    public void SetLevel(int aLevel)
    {
      level = aLevel;
      for (int i = 0; i < children.Count; i++)
        children[i].SetLevel(aLevel + 1);
    }

    public void SetDisplayFlag(bool aFlag)
    {
      bDisplay = aFlag;
      for (int i = 0; i < children.Count; i++)
        children[i].SetDisplayFlag(aFlag);
    }

    public void SetExpandFlag(bool aFlag)
    {
      bExpanded = aFlag;
      for (int i = 0; i < children.Count; i++)
        children[i].SetExpandFlag(aFlag);
    }
    
    public void ClearFlags()
    {
      bExpanded = true;
      bDisplay = true;
      bHidden = false;
      for (int i = 0; i < children.Count; i++)
        children[i].ClearFlags();
    }

    /// <summary>
    /// Walks up the parents and returns true on the first ancestor that is not expanded. The node's
    /// own Expanded flag is not checked.
    /// </summary>
    public bool HasCollapsedParent()
    {
      if (parent == null)
        return false;
      if (!parent.bExpanded)
        return true;
      return parent.HasCollapsedParent();
    }

    /// <summary>
    /// Post-order, so every child has its area before the parent reads it. Leaves get no area here
    /// and keep a null area.
    /// </summary>
    public void CreateArea()
    {
      for (int i = 0; i < children.Count; i++)
        children[i].CreateArea();
      
      if (children.Count > 0)
      {
        DTHeader hStart = children[0];
        DTHeader hEnd = children[children.Count - 1];
        int piColStart = pivotColIndex;
        int piColEnd = pivotColIndex;
        // A child that has an area contributes the end of its span, and a leaf contributes its own
        // pivot column. For example, children whose leaves sit on columns 3..4 and 5..6 give this
        // node the area (3, 6). The result depends on leaf PivotColIndex values already being set.
        if (hStart.area != null)
          piColStart = hStart.area.Start;
        else
          piColStart = hStart.pivotColIndex;

        if (hEnd.area != null)
          piColEnd = hEnd.area.End;
        else
          piColEnd = hEnd.pivotColIndex;
        area = new DTArea(piColStart, piColEnd);
      }
    }

    public override string ToString()
    {
      return name;
    }

    /// <summary>
    /// Counts leaf descendants, not the node itself. A node with no children therefore returns 0,
    /// while GetEndChildren would add the node.
    /// </summary>
    public int GetEndChildrenCount()
    {
      int iCount = 0;
      for (int i = 0; i < children.Count; i++)
      {
        if (children[i].Children.Count == 0)
          iCount++;
        else
          iCount += children[i].GetEndChildrenCount();
      }
      return iCount;
    }

    public void GetEndChildren(List<DTHeader> list)
    {
      if (children.Count == 0)
      {
        list.Add(this);
      }
      else
      {
        for (int i = 0; i < children.Count; i++)
        {
          children[i].GetEndChildren(list);
        }
      }
    }

    /// <summary>
    /// Stops descending once a node at the requested level is found, so only nodes at exactly that
    /// level are collected from the branches that reach it.
    /// </summary>
    public void GetChildrenByLevel(List<DTHeader> list, int aLevel)
    {
      if (level == aLevel)
        list.Add(this);
      else
      {
        for (int i = 0; i < children.Count; i++)
        {
          children[i].GetChildrenByLevel(list, aLevel);
        }
      }
    }

    /// <summary>
    /// Adds one per level while following only the first child at each step. For example, a node
    /// whose first-child chain is three nodes deep, called with 0, returns 3.
    /// </summary>
    public int GetSubColLevels(int level)
    {
      level++;
      if (children.Count > 0)
      {
        return children[0].GetSubColLevels(level);
      }
      return level;
    }

    /// <summary>
    /// Recurses to the root before adding, so the list comes out in order from root to this node.
    /// For example, a root R, a child C and a grandchild G called on G give [R, C, G].
    /// </summary>
    public void GetAllParents(List<DTHeader> headers)
    {
      if (parent != null)
      {
        parent.GetAllParents(headers);
        headers.Add(this);
      }
      else
      {
        headers.Add(this);
      }
    }

    /// <summary>
    /// Numbers nodes in pre-order from aTable.ColHeaderId, including the children it creates later
    /// under leaves once those get their own call. Every leaf at call time becomes a parent of new
    /// per-data-field leaves.
    /// </summary>
    public void CreateDSColumns(AlfaDataTable aTable)
    {
      id = aTable.ColHeaderId++;
      List<DTField> fields = aTable.DTDef.DataFields;
      AlfaDataSet data = aTable.DataSet;
      AlfaDataSet dsPivot = aTable.DsPivot;

      if (children.Count > 0)
      {
        for (int i = 0; i < children.Count; i++)
          children[i].CreateDSColumns(aTable);
        return;
      }
      else
      {
        // Set before any column is added, so it equals the index of the first column created for
        // this leaf.
        pivotColIndex = dsPivot.Columns.Count;
        // With no data fields, the leaf still gets exactly one string column and an empty child,
        // so the grid has a cell to show for it.
        if (fields.Count == 0)
        {
          string colName = "Col" + dsPivot.Columns.Count.ToString();
          dsPivot.AddColumn(colName, AlfaValueType.String, false);

          DTHeader child = new DTHeader("");
          child.Value = new AlfaStrValue("");
          child.PivotColIndex = dsPivot.Columns.Count - 1;
          AddChild(child);
          return;
        }
        for (int i = 0; i < fields.Count; i++)
        {
          DTField field = fields[i];

          // Column names follow the running column count. For example, with 4 existing columns the
          // next ones are "Col4", "Col5", and so on.
          string colName = "Col" + dsPivot.Columns.Count.ToString();
          dsPivot.AddColumn(colName, field.ValueType, false);

          DTHeader child = new DTHeader(field.ColName);
          child.Value = new AlfaStrValue(field.ColName);
          child.Field = field;
          child.PivotColIndex = dsPivot.Columns.Count - 1;
          AddChild(child);
        }
      }
    }

    /// <summary>
    /// Also sets the back-link to the parent, which HasCollapsedParent and GetAllParents depend on.
    /// </summary>
    public void AddChild(DTHeader aChild)
    {
      children.Add(aChild);
      aChild.parent = this;
    }
  }
}

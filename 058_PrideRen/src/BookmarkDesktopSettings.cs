/*
 * Captures a bookmark desktop's layout and selection state from an AlfaBookmarkDesktop: explorer
 * width, saved width, view type, the selected tree node's reference path and the first dataset
 * selection as text. CreateHashKey ignores its argument, so every instance gets the same key.
 */
using AlfaCore;

namespace PrideRen;

public class BookmarkDesktopSettings
{
  private string key = "";
  private int width = 200;
  private int savedWidth = 200;
  private string treeSelection = "";
  private string dsSelection = "";
  private BookmarkDesktopViewType bmViewType = BookmarkDesktopViewType.Details;

  public BookmarkDesktopSettings(AlfaBookmarkDesktop aPO)
  {
    key = BookmarkDesktopSettings.CreateHashKey(aPO);
    this.width = aPO.ExplorerWidth;
    this.savedWidth = aPO.SavedWidth;
    this.bmViewType = aPO.BMViewType;
    // The tree selection stays empty unless there is an explorer with a selected node.
    if (aPO.Explorer != null && aPO.Explorer.SelectedNode != null)
      this.treeSelection = aPO.Explorer.GetSelectedNodeReferencePath();
    // The early returns leave dsSelection empty when there is no dataset or its selection is
    // empty.
    if (aPO.DataSet == null)
      return;
    AlfaRefArray selection = aPO.DataSet.Selection;
    if (selection.Count == 0)
      return;
    // Only the first selected entry is kept, as its ToString text.
    this.dsSelection = ((object) selection[0]).ToString();
  }

  public static string CreateHashKey(AlfaBookmarkDesktop aPO) => "BOOKMARKDESKTOP";

  public string HashKey => this.key;

  public int Width
  {
    get => this.width;
    set => this.width = value;
  }

  public int SavedWidth
  {
    get => this.savedWidth;
    set => this.savedWidth = value;
  }

  public string TreeSelection
  {
    get => this.treeSelection;
    set => this.treeSelection = value;
  }

  public string DSSelection
  {
    get => this.dsSelection;
    set => this.dsSelection = value;
  }

  public BookmarkDesktopViewType BMViewType
  {
    get => this.bmViewType;
    set => this.bmViewType = value;
  }
}

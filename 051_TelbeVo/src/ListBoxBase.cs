using PrideRen.Html;
using PrideRen;

namespace TelbeVo
{
  public class ListBoxBase : ViewControl 
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public ListBoxBase(IContentProvider anOwner, AlfaControl aControl) :
        base(anOwner, aControl, "div")
    {
      AddClass("viewctrl");
      AddClass("_globalViewCtrl");

      Attributes["role"] = "listbox";
    }
    
    protected string _jsVarName = "";

    /// <summary>
    /// javascript variable name
    /// </summary>
    public string JsVarName
    {
      get
      {
        // An explicitly set name wins. An empty or null name falls back to a name derived from the
        // control ID.
        return   !string.IsNullOrEmpty(_jsVarName) ? _jsVarName : "_lbx_" + ID;
      }
      set {
        _jsVarName = value;
      }
    }

    /// <summary>
    /// Contained collection of ListBox Items.
    /// </summary>
    public ValuePairArray Items
    {
      get
      {
        return items;
      }
      set
      {
        items = value;
      }
    }
    // Container for items
    protected ValuePairArray items = new ValuePairArray();

    protected bool bShowItemsTooltips = false;

    /// <summary>
    /// Show items tolltips text in ListBox
    /// </summary>
    public bool ShowItemsTooltips
    {
      get => bShowItemsTooltips;
      set => bShowItemsTooltips = value;
    }

    /// <summary>
    /// Initialize items informaion from dataset
    /// </summary>
    public static void GetItemsFromDataset(AlfaCore.AlfaDataSet ds, ValuePairArray items)
    {
      // Items are appended to the list, not replacing existing entries. Each item's value is the
      // row index as a string.
      for (int i = 0; i < ds.Count; i++)
      {
        ValuePair item = GetItemFromDataset(ds, i);

        items.Add(item);
      }
    }

    /// <summary>
    /// Create ValuePair item from dataset
    /// </summary>
    /// <returns>ValuePair</returns>
    protected static ValuePair GetItemFromDataset(AlfaCore.AlfaDataSet ds, int index)
    {
      // The item text comes from the row's ref image, with " " passed to GetRefImage.
      AlfaCore.AlfaRefImage ri = ds.GetRefImage(index, " ", true, null);
      ValuePair item = new ValuePair(ri.Image, index.ToString());
      // Only selected rows set Selected. Others keep the ValuePair default.
      if (ds[index].IsSelected)
        item.Selected = true;
      return item;
    }
  }
}

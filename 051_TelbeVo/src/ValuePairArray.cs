namespace TelbeVo
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using System.Web;

  /// <summary>
  /// The items of a list control; GetJSON gives them to the client script.
  /// </summary>
  public class ValuePairArray : List<ValuePair>
  {
    public ValuePairArray()
    {
    }

    public ValuePairArray(int aCapacity) : base(aCapacity)
    {
    }

    public ValuePairArray(IEnumerable<ValuePair> anItems) : base(anItems)
    {
    }

    /// <summary>
    /// Appends an item whose value is its text and returns it.
    /// </summary>
    public ValuePair AddItem(string anItem)
    {
      ValuePair vp = new ValuePair(anItem);
      Add(vp);
      return vp;
    }

    /// <summary>
    /// Appends an item and returns it.
    /// </summary>
    public ValuePair AddItem(string anItem, string aValue)
    {
      ValuePair vp = new ValuePair(anItem, aValue);
      Add(vp);
      return vp;
    }

    /// <summary>
    /// Sorts the items by their shown text (current culture, ignoring case); items with equal
    /// text keep their order.
    /// </summary>
    public void SortByItems()
    {
      List<ValuePair> sorted = this.OrderBy(vp => vp.Item, StringComparer.CurrentCultureIgnoreCase).ToList();
      Clear();
      AddRange(sorted);
    }

    /// <summary>
    /// The items as a JSON array of objects, in list order.
    /// </summary>
    public string GetJSON()
    {
      StringBuilder sb = new StringBuilder("[");
      for (int i = 0; i < Count; i++)
      {
        ValuePair vp = this[i];
        if (i > 0)
          sb.Append(',');
        sb.Append("{\"item\":\"").Append(HttpUtility.JavaScriptStringEncode(vp.Item));
        sb.Append("\",\"value\":\"").Append(HttpUtility.JavaScriptStringEncode(vp.Value));
        sb.Append("\",\"shortCaption\":\"").Append(HttpUtility.JavaScriptStringEncode(vp.ShortCaption));
        sb.Append("\",\"picture\":\"").Append(HttpUtility.JavaScriptStringEncode(vp.Picture));
        sb.Append("\",\"color\":\"").Append(HttpUtility.JavaScriptStringEncode(vp.Color));
        sb.Append("\",\"selected\":").Append(vp.Selected ? "true" : "false");
        sb.Append(",\"separator\":").Append(vp.Separator ? "true" : "false");
        sb.Append(",\"emptyPicture\":").Append(vp.EmptyPicture ? "true" : "false");
        sb.Append('}');
      }
      sb.Append(']');
      return sb.ToString();
    }
  }
}

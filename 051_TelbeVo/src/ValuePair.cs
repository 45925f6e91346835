namespace TelbeVo
{
  /// <summary>
  /// One item of a list, combo box or radio group: the text shown (Item) and the value sent back
  /// (Value), with its selection state and optional picture.
  /// </summary>
  public class ValuePair
  {
    /// <summary>
    /// An item whose value is its text.
    /// </summary>
    public ValuePair(string anItem) : this(anItem, anItem)
    {
    }

    public ValuePair(string anItem, string aValue)
    {
      Item = anItem ?? "";
      Value = aValue ?? "";
    }

    /// <summary>
    /// The text shown.
    /// </summary>
    public string Item { get; set; }

    /// <summary>
    /// The value sent back when the item is chosen.
    /// </summary>
    public string Value { get; set; }

    public bool Selected { get; set; } = false;

    /// <summary>
    /// A separator row, not an item that can be chosen.
    /// </summary>
    public bool Separator { get; set; } = false;

    /// <summary>
    /// Shown instead of Item where space is short (e.g. the label of a closed combo box); empty
    /// means Item is shown.
    /// </summary>
    public string ShortCaption { get; set; } = "";

    /// <summary>
    /// Path of the item's picture; empty for none.
    /// </summary>
    public string Picture { get; set; } = "";

    /// <summary>
    /// The picture only keeps the place of a missing one, so that the texts stay aligned.
    /// </summary>
    public bool EmptyPicture { get; set; } = false;

    /// <summary>
    /// HTML color of the item's text; empty keeps the control's color.
    /// </summary>
    public string Color { get; set; } = "";

    public override string ToString()
    {
      return Item;
    }
  }
}

using PrideRen.Html;

namespace TelbeVo
{
  /// <summary>
  /// This control is a anchor control used for Help in pages.
  /// </summary>
  public class LinkHelper : GenericControl
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public LinkHelper(IContentProvider anOwner) : 
      base(anOwner, "a")
    {
      // The ID is fixed, so only one instance can exist per page without a duplicate ID.
      this.ID = "_linkHelper";
      this.Attributes["href"] = "#";
      this.Attributes["rel"] = "noopener noreferrer";
      this.Attributes["target"] = "_blank";
      // visibility:hidden keeps the anchor in the layout while hiding it, so script can still
      // locate it.
      this.Style["visibility"] = "hidden";
      InnerText = "linkHelper";
    }
  }
}

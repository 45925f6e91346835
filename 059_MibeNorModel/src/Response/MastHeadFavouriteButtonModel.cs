/*
 * Describes a masthead button with primary and secondary icons, caption, hint and ID.
 */
namespace MibeNor.Model.Response
{
    /// <summary>
    /// Model for displaying star menu
    /// </summary>
    public class MastHeadFavouriteButtonModel : MastheadItemBase
    {
        /// <summary>
        /// Defaults to a fixed selector class string that a caller can replace.
        /// </summary>
        public string SelectorClass { get; set; } = "alfa-masthead-favourite-button";

        public IconModel Icon { get; set; }
        public IconModel SecondaryIcon { get; set; }
        public string Caption { get; set; }
        public string Hint { get; set; }
        public string Id { get; set; }
    }
}

namespace MibeNor.Model.Response
{
    /// <summary>
    /// Masthead item carrying a menu. Menu stays null until it is assigned.
    /// </summary>
    public class MastheadMenuModel : MastheadItemBase
    {
        // Menu: A menu to be shown in the masthead.
        public MenuModel Menu { get; set; }
    }
}

namespace MibeNor.Model.Response
{
    /// <summary>
    /// Masthead button whose two flags mirror those in
    /// MastheadCommandUpdateNotificationsButtonState, which a later response can use to change
    /// them.
    /// </summary>
    public class MastheadNotificationButtonModel :MastheadItemBase
    {
        // HasNewNoficiations: indicates if there are new notifications available ( true ) or if no new
        // notification are available (false, there may still be notifications but the user has seen them all).
        public bool HasNewNoficiations { get; set; }
        public bool IsNewItem { get; set; }
        // Icon: the model of the icon to show for this button.
        public IconModel Icon { get; set; }
        public IconModel SecondaryIcon { get; set; }
        public string Caption { get; set; }
        public string Hint { get; set; } 
        public string Id { set; get; }
    }
}

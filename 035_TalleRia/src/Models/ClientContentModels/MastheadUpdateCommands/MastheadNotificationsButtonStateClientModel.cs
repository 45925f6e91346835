/*
 * Carries the masthead command that updates the notifications button: flags for adding the CSS
 * class and for new items, plus the button selector and class, both derived from the constants.
 */
namespace TalleRia.Models.ClientContentModels.MastheadUpdateCommands;

public class MastheadNotificationsButtonStateClientModel : MastheadUpdateCommandClientModelBase
{
    public bool IsAddCssClass { get; set; }
    public bool HasNewItem { get; set; }

    /// <summary>
    /// Prefixes a dot to the class constant, giving the selector
    /// ".alfa-masthead-notifications-button".
    /// </summary>
    public string NotificationButtonSelector { get; } = $".{NotificationsButtonSelectorClass}";
    public const string NotificationsButtonSelectorClass = "alfa-masthead-notifications-button";

    public string CssClass { get; } = NotificationsButtonHasNewItemsClass;
    public const string NotificationsButtonHasNewItemsClass = "alfa-has-new-notifications";

    public override string Command { get; } = "update-notifications-status";
}

/*
 * Models the page masthead sent to the client. It has a toolbar as its content and a server event
 * name for clicks. Fixed names for the notification and favourite buttons are exposed as instance
 * properties.
 */
using TalleRia.Models.ClientContentModels.DxToolbar;

namespace TalleRia.Models.ClientContentModels
{
    public class AlfaMastheadClientModel : AlfaControlClientModelBase
    {
        public string ClickServerEventName { get; set; }

        /// <summary>
        /// Sets the Type inherited from the base class so that the client sees this model tagged as
        /// a masthead.
        /// </summary>
        public AlfaMastheadClientModel()
        {
            Type = "masthead";
        }

        public ToolbarClientModel Content { get; set; }

        public const string DefaultNotificationButtonItemName = "notification-button";
        public const string FavouriteButtonName = "alfa-masthead-favourite-button";

        public string NotificationButtonItemName
        {
            get { return DefaultNotificationButtonItemName; }
        }

        public string FavoriteButtonItemName
        {
            get { return FavouriteButtonName; }
        }
    }
}

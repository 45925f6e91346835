/*
 * Holds the CSS class names and the item-id attribute name shared with the notification box
 * markup. The two selector properties turn a class name into a class selector by putting a dot in
 * front of it.
 */
using System;

namespace TalleRia.Models.ClientContentModels
{
    public static class AlfaEventNotificationBoxControlClientDefinitions
    {
        public const String MarkAsReadElementCssClass = "mark-as-read-icon-unread";
        public const String ActionButtonCssClass = "event-notification-item-action-btn";
        public const String DefaultItemIdAttributeName = "data-item-id";
        public const String ToolbarInteractiveClassName = "notification-center-toolbar-background-color-primary";

        /// <summary>
        /// For example, mark-as-read-icon-unread becomes .mark-as-read-icon-unread.
        /// </summary>
        public static String MarkAsReadElementCssSelector
        {
            get { return $".{MarkAsReadElementCssClass}"; }
        }

        public static String ActionButtonCssSelector
        {
            get { return $".{ActionButtonCssClass}"; }
        }

        public static String ItemIdAttributeName
        {
            get { return DefaultItemIdAttributeName; }
        }
    }
}

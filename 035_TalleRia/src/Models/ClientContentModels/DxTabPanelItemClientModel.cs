/*
 * Defines plain tab panel item shapes. The event-notification item repeats every field of the
 * generic item rather than inheriting it, and adds a list of actions. Each action pairs an id and
 * caption with the name of a server event. The data-quality finding action has the same three
 * fields as the event-notification action but is a separate type, so one cannot be passed where
 * the other is expected.
 */
using System;
using System.Collections.Generic;

namespace TalleRia.Models.ClientContentModels
{
    public class DxTabPanelItemClientModel
    {
        public string? Id { get; set; }
        public string? Badge { get; set; }
        public bool? Disabled { get; set; }
        public string? Icon { get; set; }

        public string? TabTemplate { get; set; }

        public string? Template { get; set; }

        public string? Text { get; set; }

        public string? Title { get; set; }
    }

    // Family of TabPanelItems.
    // EventNotification Item
    public class DxEventNotificationTabPanelItemClientModel
    {
        public string? Id { get; set; }
        public string? Badge { get; set; }
        public bool? Disabled { get; set; }
        public string? Icon { get; set; }

        public string? TabTemplate { get; set; }

        public string? Template { get; set; }

        public string? Text { get; set; }

        public string? Title { get; set; }

        /// <summary>
        /// Stays null unless assigned; no default list is created here.
        /// </summary>
        public List<DxEventNotificationItemAction>? ItemActions { get; set; }
    }

    // EventNotification Item Action
    public class DxEventNotificationItemAction
    {
        public string? Id { get; set; }
        public string? Caption { get; set; }

        /// <summary>
        /// Holds only the event name; nothing in this model raises the event.
        /// </summary>
        public string? ServerEventName { get; set; }
    }


    public class DxDataQualityFindingItemAction
    {
        public string? Id { get; set; }
        public string? Caption { get; set; }

        public string? ServerEventName { get; set; }
    }


}

using QuanoLix;
using QuanoLix.Cryptography;
using QuanoLix.TextFormatting;
using AlfaCore;
using AlfaCore.Events;
using AlfaCore.Infrastructure;
using AlfaCore.UserNotifications;
using MibeNor.Model.Response;
using MibeNor.Model.Response.EventNotifications;
using MibeNor.Model.Response.FormattedText;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PrideRen.NextGen.PresentationModelFactories.EventNotificationsFactories
{
   

    /// <summary>
    /// Factory class for creating <see cref="EventNotificationItemModel"/> from <see cref="EventNotificationPayload"/>.
    /// </summary>
    internal class EventNotificationItemModelFactory
    {
        #region Fields

        private readonly NotificationEventTypesToNotificationCategoryMapper _typeMapper;
        private readonly IRuntimePathManager _pathManager;
        private readonly string _dueDatePastColor = "#CC6A32";
        private readonly string _dueDateUpcomingColor = "#B32F47";

        static private readonly Dictionary<EventNotificationCategory, (string name, IconModel.IconSourceTypes type)> _catToTratsMap =
            new Dictionary<EventNotificationCategory, (string name, IconModel.IconSourceTypes type)>
            {
                // the categories DefaultUserEventsStorageManager stores
                { EventNotificationCategory.DataCapture, ("dlt torlafen-icon-notifactions-in-view", IconModel.IconSourceTypes.StockFontIcon) },
                { EventNotificationCategory.Workflow, ("dlt torlafen-icon-notifactions-in-view", IconModel.IconSourceTypes.StockFontIcon) },
                { EventNotificationCategory.ADIF, ("dlt torlafen-icon-notifactions-in-view", IconModel.IconSourceTypes.StockFontIcon) },
                { EventNotificationCategory.JobSchedule, ("dlt torlafen-icon-notifactions-in-view", IconModel.IconSourceTypes.StockFontIcon) },
                { EventNotificationCategory.ContenRepo, ("dlt torlafen-icon-notifactions-in-view", IconModel.IconSourceTypes.StockFontIcon) },
                { EventNotificationCategory.Communication, ("dlt torlafen-icon-notifactions-in-view", IconModel.IconSourceTypes.StockFontIcon) },
                { EventNotificationCategory.System, ("dlt torlafen-icon-notifactions-in-view", IconModel.IconSourceTypes.StockFontIcon) },
                { EventNotificationCategory.Record, ("dlt torlafen-icon-notifactions-in-view", IconModel.IconSourceTypes.StockFontIcon) },
                { EventNotificationCategory.Task, ("dlt torlafen-icon-notifactions-in-view", IconModel.IconSourceTypes.StockFontIcon) },
                { EventNotificationCategory.UserNotification, ("dlt torlafen-icon-notifactions-in-view", IconModel.IconSourceTypes.StockFontIcon) },
            };

        #endregion

        #region Constructor

        ///// <summary>
        ///// Initializes a new instance of the <see cref="EventNotificationItemModelFactory"/> class.
        ///// </summary>
        ///// <param name="mapper">Notification event type mapper.</param>
        ///// <param name="pathManager">Runtime path manager.</param>
        public EventNotificationItemModelFactory(NotificationEventTypesToNotificationCategoryMapper mapper, IRuntimePathManager pathManager)
        {
            _typeMapper = mapper;
            _pathManager = pathManager;
        }

        #endregion

        #region Private Methods


        ///// <summary>
        ///// Creates notification icon depending on category.
        ///// </summary>
        private IconModel CreateNotifIcon(EventNotificationCategory cat)
        {
            var (icon, type) = _catToTratsMap[cat];

            if (type == IconModel.IconSourceTypes.SystemIcon)
            {
                icon = _pathManager.GetSystemIconVirtualPath(icon);
            }

            return new IconModel
            {
                IconSource = icon,
                IconSourceType = type
            };
        }

        ///// <summary>
        ///// Creates action uniqiue ID.
        ///// </summary>
        ///// <param name="uniquePostFix">Unique postfix to be added before index (used to distinguish each creation of notification), postfix can not contain "-".</param>
        ///// <param name="itemIndex">Index of action.</param>
        ///// <param name="eventID">ID of event.</param>
        private string CreateActionItemID(string uniquePostFix, int itemIndex, string eventID)
        {
            return uniquePostFix + itemIndex.ToString(CultureInfo.InvariantCulture) + "-" + eventID;
        }

        #endregion

        #region Public Methods

        ///// <summary>
        ///// Creates PM model form notification data from <paramref name="inst"/> using parse model context
        ///// from <paramref name="ms"/>.
        ///// </summary>
        ///// <param name="inst"><see cref="TorlafenInstance"/> with prepared notification attributes.</param>
        ///// <param name="ms"><see cref="TorlafenModelSource"/> with live parse model data from which parse model using <paramref name="inst"/> can be queried.</param>
        ///// <returns>Event notification item model.</returns>
        ///// <exception cref="InvalidOperationException">Invalid Notification Item Category.</exception>
        public EventNotificationItemModel Create(AlfaInstance inst, AlfaModelSource ms)
        {
            var pmContext = ms.Context;
            
            var eventItemID = inst.Reference.ToString();
            var actsSer = pmContext.GetStrValue(inst, "ACTIONS");
            var actions = !string.IsNullOrEmpty(actsSer) ? JsonUtils.DeserializeObject<NotificationAction[]>(actsSer)
                                                         : [];

            var uniquePostfix = Base36Utility.CreateBase36Guid();

            var actionsPm = actions.Select((act, index) => CreateActionModel(act, CreateActionItemID(uniquePostfix, index, eventItemID))).ToArray();

            if (!Enum.TryParse<EventNotificationCategory>(pmContext.GetStrValue(inst, "NOTIFICATIONCATEGORY"), out var type))
            {
                throw new InvalidOperationException("Invalid Notification Item Category.");
            }

            if (!Enum.TryParse<EventCompletionStatusType>(pmContext.GetStrValue(inst, "COMPLETIONSTATUSTYPE"), out var eventCompletion))
            {
                eventCompletion = EventCompletionStatusType.Unknown;
            }

            var icon = CreateNotifIcon(type);
            var notifType = _typeMapper.TypeFromCategory(type);
            var isRead = pmContext.GetBoolValue(inst, "READ");

            var model = new EventNotificationItemModel
            {
                EventItemID = eventItemID,
                NotificationType = notifType,
                Caption = Tr.Translate(notifType.GetDescription()),

                CaptionBadgeIcon = new IconModel
                {
                    IconSourceType = IconModel.IconSourceTypes.StockFontIcon,
                    IconSource = "dlt dlt-icon-circle"
                },

                ShowBadgeIcon = eventCompletion == EventCompletionStatusType.Unknown,

                IsRead = isRead,

                NotificationIcon = icon,
                NotificationContentText = CreateTextModel(pmContext.GetStrValue(inst, "CAPTION")),

                Actions = actionsPm,
                MarkAsReadIcon = new IconModel
                {
                    IconSourceType = IconModel.IconSourceTypes.StockFontIcon,
                    IconSource = "torlafen torlafen-icon-square-checkbox-checked"
                },
                UnReadIcon = new IconModel
                {
                    IconSourceType = IconModel.IconSourceTypes.StockFontIcon,
                    IconSource = "torlafen torlafen-icon-square-checkbox-empty"
                },
                MarkAsReadServerEventName = PresentationEventType.UserNotification_MarkAsRead.ToString(),
                EventHappenedAt = pmContext.GetDateTimeValue(inst, "CREATION_TIME").ToString("f"),
                Selected = false
            };

            return model;
        }

        /// <summary>
        /// Creates PM model form notification data from results row <paramref name="row"/>.
        /// </summary>
        public EventNotificationItemModel Create(AlfaDataSetRow row, AlfaDataSet ds)
        {
            var Columns = ds.Columns;

            var eventItemID = row.Reference.ToString()!;
            var actsSer = row.GetString(Columns.IndexOf("ACTIONS"));
            var actions = !string.IsNullOrEmpty(actsSer) ? JsonUtils.DeserializeObject<NotificationAction[]>(actsSer)
                                                         : [];
            var uniquePostfix = Base36Utility.CreateBase36Guid();

            var actionsPm = actions.Select((act, index) => CreateActionModel(act, CreateActionItemID(uniquePostfix, index, eventItemID))).ToArray();

            if (!Enum.TryParse<EventNotificationCategory>(row.GetString(Columns.IndexOf("NOTIFICATIONCATEGORY")), out var type))
            {
                throw new InvalidOperationException("Invalid Notification Item Category.");
            }

            if (!Enum.TryParse<EventCompletionStatusType>(row.GetString(Columns.IndexOf("COMPLETIONSTATUSTYPE")), out var eventCompletion))
            {
                eventCompletion = EventCompletionStatusType.Unknown;
            }

            var icon = CreateNotifIcon(type);
            var notifType = _typeMapper.TypeFromCategory(type);
            var isRead = row.GetBool(Columns.IndexOf("READ"));
            EventNotificationItemModel model;
            // If this is workflow Type :Change the Model:
            if (notifType == EventNotificationTypes.WFS_TASK_CHANGED)
            {
               
                var dueDate = row.GetDate(Columns.IndexOf("WFS_DUEDATE"));


                var dueDateColor = string.Empty;

                if (DateTime.Now >= dueDate)
                {
                    dueDateColor = _dueDateUpcomingColor;
                }
                else
                {
                    dueDateColor = _dueDatePastColor;
                }

                model = new WorkflowNotificationItemModel
                {
                    EventItemID = eventItemID,
                    NotificationType = notifType,
                    Caption = Tr.Translate(notifType.GetDescription()),
                    CaptionBadgeIcon = new IconModel
                    {
                        IconSourceType = IconModel.IconSourceTypes.StockFontIcon,
                        IconSource = "dlt dlt-icon-circle"
                    },

                    ShowBadgeIcon = eventCompletion == EventCompletionStatusType.Unknown,

                    IsRead = isRead,

                    NotificationIcon = icon,
                    NotificationContentText = CreateTextModel(row.GetString(Columns.IndexOf("CAPTION"))),

                    Actions = actionsPm,
                    MarkAsReadIcon = new IconModel
                    {
                        IconSourceType = IconModel.IconSourceTypes.StockFontIcon,
                        IconSource = "torlafen torlafen-icon-square-checkbox-checked" 
                    },
                    UnReadIcon = new IconModel
                    {
                        IconSourceType = IconModel.IconSourceTypes.StockFontIcon,
                        IconSource = "torlafen torlafen-icon-square-checkbox-empty"
                    },
                    MarkAsReadServerEventName = PresentationEventType.UserNotification_MarkAsRead.ToString(),
                    EventHappenedAt = row.GetDate(Columns.IndexOf("CREATION_TIME")).ToString("f"),
                    Selected = row.IsSelected,
                    TaskName = row.GetString(Columns.IndexOf("WFS_TASK_NAME"), true),
                    DueDate = row.GetDate(Columns.IndexOf("WFS_DUEDATE")),
                    WF_Image = row.GetString(Columns.IndexOf("WF_IMAGE"), true),
                    StepDescription = row.GetString(Columns.IndexOf("WFS_DESCRIPTION"), true),
                    DueDateMessage = row.GetString(Columns.IndexOf("DUEDATEMESSAGE"), true),
                    DueDateColor = dueDateColor
                };
            }
            else
            {
                model = new EventNotificationItemModel
                {
                    EventItemID = eventItemID,
                    NotificationType = notifType,
                    Caption = Tr.Translate(notifType.GetDescription()),

                    CaptionBadgeIcon = new IconModel
                    {
                        IconSourceType = IconModel.IconSourceTypes.StockFontIcon,
                        IconSource = "dlt dlt-icon-circle"
                    },

                    ShowBadgeIcon = eventCompletion == EventCompletionStatusType.Unknown,

                    IsRead = isRead,

                    NotificationIcon = icon,
                    NotificationContentText = CreateTextModel(row.GetString(Columns.IndexOf("CAPTION"))),

                    Actions = actionsPm,
                    MarkAsReadIcon = new IconModel
                    {
                        IconSourceType = IconModel.IconSourceTypes.StockFontIcon,
                        IconSource = "torlafen torlafen-icon-square-checkbox-checked"
                    },
                    UnReadIcon = new IconModel
                    {
                        IconSourceType = IconModel.IconSourceTypes.StockFontIcon,
                        IconSource = "torlafen torlafen-icon-square-checkbox-empty"
                    },
                    MarkAsReadServerEventName = PresentationEventType.UserNotification_MarkAsRead.ToString(),
                    EventHappenedAt = row.GetDate(Columns.IndexOf("CREATION_TIME")).ToString("f"),
                    Selected = row.IsSelected,

                };
            }

            return model;
        }


        ///// <summary>
        ///// Gets event item id. Only an item part of complex item is returned. For example when provided with id of an action that triggerd the notificationEvent, this method
        ///// would return only event notification event id.
        ///// </summary>
        ///// <param name="actionId">Aciton id</param>
        ///// <returns>Event id or null.</returns>
        public string GetEventItemIdFromActionId(string? actionId)
        {
            if (actionId is null)
            {
                return null;
            }

            int index = actionId.IndexOf('-');

            if (index <= 0)
            {
                return null;
            }

            return actionId[(index + 1)..];
        }

        #endregion

        #region Private Methods


        ///// <summary>
        ///// Create PM model of action of <paramref name="action"/> with <paramref name="eventItemID"/>.
        ///// </summary>
        ///// <param name="action">Action for which model is created.</param>
        ///// <param name="eventItemID">Event item ID for which the model is created.</param>
        ///// <returns>Event notification action model base type.</returns>
        ///// <exception cref="InvalidOperationException">Unknown or not implemented notification action.</exception>
        private EventNotificationActionModelBase CreateActionModel(NotificationAction action, string eventItemID)
        {
            EventNotificationActionModelBase model;
            switch (action.ActionType)
            {
                case NotificationAction.NotificationActionTypes.DownloadResult:
                    model = new EventNotificationDownloadFileActionModel
                    {
                        ActionID = eventItemID,
                        ServerEventTypeName = PresentationEventType.UserNotification_DownloadFile.ToString(),
                        Icon = new IconModel
                        {
                            IconSourceType = IconModel.IconSourceTypes.StockFontIcon,
                            IconSource = "dlt dlt-icon-download"
                        },
                        Caption = Tr.Translate(action.Caption)
                    };

                    break;
                case NotificationAction.NotificationActionTypes.DownloadLog:
                    model = new EventNotificationDownloadLogActionModel
                    {
                        ActionID = eventItemID,
                        ServerEventTypeName = PresentationEventType.UserNotification_DownloadLog.ToString(),
                        Icon = new IconModel
                        {
                            IconSourceType = IconModel.IconSourceTypes.StockFontIcon,
                            IconSource = "dlt dlt-icon-download"
                        },
                        Caption = Tr.Translate(action.Caption)
                    };

                    break;
                case NotificationAction.NotificationActionTypes.NavigateToResult:
                    model = new EventNotificationNavigateToResultActionModel
                    {
                        ActionID = eventItemID,
                        ServerEventTypeName = PresentationEventType.UserNotification_NavigateToResult.ToString(),
                        Icon = new IconModel
                        {
                            IconSourceType = IconModel.IconSourceTypes.StockFontIcon,
                            IconSource = "dlt dlt-icon-arrow-right"
                        },
                        Caption = Tr.Translate(action.Caption)
                    };

                    break;
                default:
                    throw new InvalidOperationException($"Unknown or not implemented notification action of type {action.ActionType}.");
            }

            return model;
        }

        ///// <summary>
        ///// Cretaes text model for <paramref name="serializedTextModel"/>
        ///// </summary>
        ///// <param name="serializedTextModel">The serialized text model</param>
        ///// <returns>Text model.</returns>
        private FormattedTextModel? CreateTextModel(string serializedTextModel)
        {
            if (string.IsNullOrEmpty(serializedTextModel))
            {
                return null;
            }

            var deserModel = JsonUtils.DeserializeObject<FormattedText>(serializedTextModel);

            return new FormattedTextModel
            {
                Segments = deserModel?.Segments
            };
        }

        #endregion
    }

}

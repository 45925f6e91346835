/*
 * Turns an event-notification box model into one client model for a tab panel. Each notification
 * group becomes one tab, whose content is a server-rendered view of that group and whose action
 * list gathers the actions of every item in the group. Templates are rendered one group at a time
 * through the injected renderer. Once all tabs are built, the model's server event names are
 * attached and shared view properties are copied before the single result is yielded.
 */
using System.Collections.Generic;
using TalleRia.Models;
using TalleRia.Models.ClientContentModels;
using TalleRia.PresentationResponseConverters;
using MibeNor.Model.Response.EventNotifications;

namespace TalleRia.PresentationResponseConverters
{
    public class EventNotificationBoxResponseConverter : IPresentationModelToClientModelConverter<EventNotificationsBoxModel>
    {
        /// <summary>
        /// Injected renderer, reused for every group's template; the converter keeps no other
        /// state.
        /// </summary>
        private readonly ViewToStringRenderer _viewRenderer;

        public EventNotificationBoxResponseConverter(ViewToStringRenderer viewRenderer)
        {
            _viewRenderer = viewRenderer;
        }

        /// <summary>
        /// The stream holds exactly one element, yielded only after every group template has been
        /// rendered.
        /// </summary>
        public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(EventNotificationsBoxModel model)
        {
            // SelectedGroupIndex is passed through unchanged, with no check against the number of
            // groups.
            DxTabPanelClientModel tabPanel = new DxTabPanelClientModel()
            {
                ShowNavButtons = true,
                SelectedIndex = model.SelectedGroupIndex,
                Width = "100%"
            };

            // A null Groups collection is treated as empty, so the panel is still sent, just with
            // no tabs.
            List<DxEventNotificationTabPanelItemClientModel> tabPanelItemsList = new List<DxEventNotificationTabPanelItemClientModel>();

            //Уведомления, разбитые на группы
            foreach (EventNotificationGroupModel eventNotificationGroup in model.Groups ?? System.Array.Empty<EventNotificationGroupModel>())
            {
                DxEventNotificationTabPanelItemClientModel tabPanelItem=new DxEventNotificationTabPanelItemClientModel();

                // The group itself is the view's model; each render is awaited before the next
                // group starts, so tabs keep the order of the groups.
                tabPanelItem.Template = await _viewRenderer.RenderAsync("~/ControlViews/EventNotificationsBoxTemplateView.cshtml", eventNotificationGroup, true);

                tabPanelItem.Id = eventNotificationGroup.GroupID;
                tabPanelItem.Title = eventNotificationGroup.GroupCaption;
                tabPanelItem.Badge = eventNotificationGroup.GroupSuperscript;

                // Actions are flattened per tab in item order, then action order, and duplicates
                // are kept: items with 2 and 1 actions give 3 entries. Null Items or null Actions
                // add nothing.
                List<DxEventNotificationItemAction> groupActions = new List<DxEventNotificationItemAction>();

                if (eventNotificationGroup.Items != null)
                {
                    foreach (EventNotificationItemModel item in eventNotificationGroup.Items)
                    {
                        if (item.Actions != null)
                        {
                            foreach (EventNotificationActionModelBase module in item.Actions)
                            {
                                DxEventNotificationItemAction addItemGroupAction = new DxEventNotificationItemAction()
                                {
                                    Id = module.ActionID,
                                    Caption = module.Caption,
                                    ServerEventName = module.ServerEventTypeName
                                };

                                groupActions.Add(addItemGroupAction);
                            }
                        }
                    }
                }

                // A group without actions gets an empty list, not null.
                tabPanelItem.ItemActions = groupActions;

                tabPanelItemsList.Add(tabPanelItem);
            }

            tabPanel.Items = tabPanelItemsList;

            // Целевая модель для отправки на клиент
            AlfaEventNotificationBoxControlClientModel clientModel = new AlfaEventNotificationBoxControlClientModel()
            {
                Options = tabPanel,
                TabSelectionChangedServerEventName = model.SelectGroupServerEventName,
                MarkItemAsReadServerEventName = model.MarkItemAsReadServerEventName
            };

            // Common properties are applied last, after the notification-specific fields are set.
            AlfaViewControlResponseCommonConverter.SetCommonProps(clientModel, model);
            yield return clientModel;
        }
    }
}

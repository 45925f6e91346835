using AlfaCore;
using AlfaCore.UserNotifications;
using PrideRen.Infrastructure;
using PrideRen.Model;
using PrideRen.ViewHandlers;
using MibeNor.Model.Response;
using MibeNor.Model.Response.EventNotifications;
using System;
using System.Linq;

namespace PrideRen.NextGen.PresentationModelFactories.EventNotificationsFactories
{
    /// <summary>
    /// Factory class for providing presentation model for notifications box.
    /// </summary>
    internal class EventNotificationsBoxModelFactory : AlfaControlModelFactoryBase
    {
        #region Private fields

        private readonly EventNotificationItemModelFactory _itemFactory;
        private readonly IUserEventsNotificationManager _userEventsNotificationManager;
        private readonly IServiceProvider _servicesProvider;
        private readonly NotificationEventTypesToNotificationCategoryMapper _eventTypesMapper;

        #endregion

        #region Constructor

        ///// <summary>
        ///// Initializes a new instance of the <see cref="EventNotificationsBoxModelFactory"/> class.
        ///// </summary>
        ///// <param name="itemFactory">Item model factory.</param>
        ///// <param name="aPmAccessor">Access to <see cref="TorlafenPresentationManager"/>, PM model factories are singleton services.</param>
        ///// <param name="userEventsNotificationManager">User events notification.</param>
        ///// <param name="eventTypesMapper">Mapper of event types.</param>
        ///// <param name="servicesProvider">General services provider.</param>
        public EventNotificationsBoxModelFactory(EventNotificationItemModelFactory itemFactory, IAlfaPresentationManagerAccessor aPmAccessor,
            IUserEventsNotificationManager userEventsNotificationManager, NotificationEventTypesToNotificationCategoryMapper eventTypesMapper, IServiceProvider servicesProvider)
            : base(aPmAccessor)
        {
            _itemFactory = itemFactory;
            _userEventsNotificationManager = userEventsNotificationManager;
            _servicesProvider = servicesProvider;
            _eventTypesMapper = eventTypesMapper;
        }



        #endregion

        #region Public Methods

        ///// <summary>
        ///// Provides presentation model for <paramref name="aControl"/>.
        ///// </summary>
        ///// <param name="aControl">The torlafen control.</param>
        ///// <returns>Presentation model.</returns>
        public override ResponseModelPart Create(AlfaControl aControl)
        {
            var ds = EventNotificationsViewHelper.GetNotificationsDataSet(aControl.View);
            var currParams = EventNotificationsViewHelper.GetCurrentParameters(aControl.View);

            var items = ds.Rows.Enumerate().Select(r => _itemFactory.Create(r, ds)).ToArray();
            var itemsPerVIew = 6; //For now Hardcoded as internal default is 6.

            var selectedTypeStr = _eventTypesMapper.TypeFromCategory(currParams.SelectedNotificationCategory).ToString();

            var groups = EnumExtensions.GetEnumValueWithDescription<EventNotificationTypes>(true, false)
                                       .Select(nv => new EventNotificationGroupModel
                                       {
                                           GroupCaption = nv.Name,
                                           GroupSuperscript = GetMarkerValue(nv.Object),
                                           GroupID = nv.Object.ToString(),
                                           Items = items.Where(itm => (nv.Object == EventNotificationTypes.All) || nv.Object == itm.NotificationType).Take(itemsPerVIew).ToArray()
                                       })
                                       .ToArray();

            var selIndex = Array.FindIndex(groups, gr => gr.GroupID == selectedTypeStr);

            if (selIndex == -1)
            {
                selIndex = 0;
            }

            var model = new EventNotificationsBoxModel
            {
                Id = aControl.Id,
                Caption = Tr.Translate("Notifications"),
                Groups = groups,
                SelectedGroupIndex = selIndex,
                SelectGroupServerEventName = PresentationEventType.UserNotification_SelectGroup.ToString(),
                ConfigureIcon = new IconModel
                {
                    IconSourceType = IconModel.IconSourceTypes.StockFontIcon,
                    IconSource = "dlt dlt-icon-settings"
                },
                ConfigureServerEventName = PresentationEventType.UserNotification_Configure.ToString(),
                MarkItemAsReadCaption = Tr.Translate("Mark as read"),
                MarkItemAsReadServerEventName = PresentationEventType.UserNotification_MarkAsRead.ToString(),
                Invisible = false,
            };

            return model;

            string GetMarkerValue(EventNotificationTypes evType)
            {
                var notReadCount = items.Where(itm => !itm.IsRead && ((evType == EventNotificationTypes.All) || (itm.NotificationType == evType))).Count();

                if (notReadCount <= 0)
                {
                    return string.Empty;
                }

                return notReadCount.ToString();
            }
        }

        #endregion
    }

}

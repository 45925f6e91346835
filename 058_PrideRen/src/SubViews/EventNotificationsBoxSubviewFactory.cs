/*
 * Builds the notifications popup, a view holding the event notifications box. A top toolbar button
 * raises the mark-all-read client event. A bottom button raises the view-all event and shows the
 * current user's unread count. The subview has no close button and closes on click-away; it is
 * registered before its position, boundary, caption and CSS class are set.
 */
using System.Globalization;
using QuanoLix;
using AlfaCore;
using AlfaCore.UserNotifications;
using PrideRen.Infrastructure;
using PrideRen.ViewHandlers;

namespace PrideRen.SubViews;

internal class EventNotificationsBoxSubviewFactory : SubViewFactoryBase<UserNotificationsParameters>
{
    private readonly IUserEventsNotificationManager _notificationManager;

    public EventNotificationsBoxSubviewFactory(IAlfaPresentationManagerAccessor aPmAccessor, IUserEventsNotificationManager notificationManager) : base(aPmAccessor)
    {
        _notificationManager = notificationManager;
    }

    public override SubView Create(UserNotificationsParameters semanticObject)
    {
        AlfaViewDef viewDef = EventNotificationsViewHelper.CreateEventNotificationsBoxDef();

        var view = new AlfaView(pm.ModelSource, viewDef, "MastHeadNotificationsButton_box_view");
        view.InitWithoutGetData();
        view.CompleteInit();

        // The unread count is read once, at creation, for the current user.
        int unreadItemsCnt = _notificationManager.GetUnreadItemsCount(pm.ModelSource.User.Reference, pm.ModelSource);

        var markAllReadButton = new AlfaButton
        {
            Caption = Tr.Translate("Mark all as read"),
            ClientEvent = PresentationEventType.UserNotification_MarkAllRead.ToString()
        };

        // The count fills the translated format: with the text untranslated, 7 unread items give
        // "View all (7)".
        var viewAllButton = new AlfaButton
        {
            Caption = string.Format(Tr.Translate("View all ({0})"), unreadItemsCnt),
            ClientEvent = PresentationEventType.UserNotification_ViewAll.ToString(),
            Picture = "stock:dlt dlt-icon-arrow-right",
            PictureFollowsCaption = true
        };

        // Mark-all-read sits at the right of the top toolbar, and view-all at the left of the
        // bottom toolbar.
        var subView = new EventNotificationsBoxSubview(view)
        {
            TopToolbar = new SubView.ToolbarButton[]
            {
                new(markAllReadButton, SubView.ToolbarButtonPosition.Right)
            },
            BottomToolbar = new SubView.ToolbarButton[]
            {
                new(viewAllButton, SubView.ToolbarButtonPosition.Left)
            },
            HasCloseButton = false,
            ClickAway = true
        };
        RegisterSubView(subView);
        subView.Position = CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? PositionType.RightTop : PositionType.RightBottom;
        subView.Boundary = Boundaries.MainContent;
        subView.Caption = Tr.Translate("Notifications");
        subView.CssClass = "event-notification-box-popup";
        return subView;
    }
}

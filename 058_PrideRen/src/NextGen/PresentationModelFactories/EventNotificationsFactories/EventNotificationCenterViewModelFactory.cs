/*
 * Builds the view model for an event notification center from a control's data set. Each row
 * becomes an item through the item factory. The same loop counts selected items, unread items and
 * download actions on the selected items. BuildToolbarImpl turns those counts into a toolbar with
 * three entries: a select-all checkbox, a mark-all-read entry and a batch download entry, each
 * shown or hidden according to the counts. Server event names are passed as enum names so the
 * client can send them back. After the model is built, SetBaseControlProps from the base class
 * fills in the shared control properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlfaCore;
using AlfaCore.Infrastructure;
using PrideRen.Infrastructure;
using PrideRen.Model;
using PrideRen.NextGen.PresentationModelFactories.UtilsAndHelpers;
using MibeNor.Model.Response;
using MibeNor.Model.Response.AlfaControlModels.ControlToolbar;
using MibeNor.Model.Response.EventNotifications;
using static MibeNor.Model.Response.IconModel;

namespace PrideRen.NextGen.PresentationModelFactories.EventNotificationsFactories;

internal class EventNotificationCenterViewModelFactory : AlfaControlModelFactoryBase
{
    private readonly EventNotificationItemModelFactory _itemFactory;
    private readonly IRuntimePathManager _pathManager;
    public EventNotificationCenterViewModelFactory(
            EventNotificationItemModelFactory itemFactory,
            IRuntimePathManager pathManager,
            IAlfaPresentationManagerAccessor aPmAccessor)
        : base(aPmAccessor)
    {
        _itemFactory = itemFactory;
        _pathManager = pathManager;
    }

    public override ResponseModelPart Create(AlfaControl aControl)
    {
        // The data set may be null. In that case count is 0 and rows is empty, so no items are
        // produced and the select-all checkbox is hidden.
        AlfaDataSet? ds = aControl.DataSet;
        // allocate the item list with the number of rows in the dataset
        int count = ds?.Count ?? 0;
        AlfaDataSetRowArray rows = ds?.Rows ?? new AlfaDataSetRowArray();
        var items = new List<EventNotificationItemModel>(count);
        var allSelectedIds = new List<string>();
        int selectedCount = 0;
        // Starts true only when there are rows, so an empty list never reports that all items are
        // selected. Any unselected item clears it.
        bool allSelected = count > 0;
        bool anyUnread = false;
        int downloadableFilesCount = 0;
        // Each row is converted by the item factory, which also receives the data set.
        foreach (var item in rows.Enumerate().Select((r) => {
            return _itemFactory.Create(r, ds);
        })) {
            items.Add(item);
            if (item.Selected) {
                ++selectedCount;
                allSelectedIds.Add(item.EventItemID);
                if (item.Actions != null)
                {
                    // Only actions on selected items are counted, and both log and file download
                    // actions count. For example, two selected items that each have one file
                    // action and one log action give 4.
                    downloadableFilesCount += item.Actions.Where((action) =>
                    {
                        return action is EventNotificationDownloadLogActionModel ||
                            action is EventNotificationDownloadFileActionModel;
                    }).Count();
                }
            }
            else {
                allSelected = false;
            }

            if (!item.IsRead) {
                anyUnread = true;
            }
        }

        // The base id is the presentation object id, or the control id when there is none. The
        // toolbar items append their own suffixes to this toolbar id.
        string toolbarId = (AlfaControlPresentationModelExtensions.GetModelId(aControl)) + "_tb";

        // The toolbar counts as interactive once at least one item is selected.
        var model = new EventNotificationCenterViewModel
                {
                    IsToolbarMarkedInteractive = selectedCount > 0,
                    Items = items,
                    Toolbar = BuildToolbarImpl(downloadableFilesCount, selectedCount, allSelected, toolbarId, aControl.View.Id, anyUnread, count),
                    MarkItemAsReadServerEventName = PresentationEventType.UserNotification_MarkAsRead.ToString(),
                    SelectedItemIDs = allSelectedIds.ToArray(),
                    SelectItemsServerEventTypeName = PresentationEventType.UserNotification_SelectEvents.ToString(),
                    SelectAllItemsServerEventTypeName = PresentationEventType.UserNotification_SelectAllEvents.ToString()
                };

        SetBaseControlProps(model, aControl);

        return model;
    }

    private ControlToolbarModel BuildToolbarImpl(int downloadableFilesCount, int selectedItemsCount, bool areAllItemsSelected, string toolbarID, string ownerId, bool hasUnreadItems, int totalItemsCount)
    {
        // The caption shows the selected count only when it is nonzero. Otherwise it is empty.
        var caption = selectedItemsCount > 0 ? AlfaCore.Tr.Translate($"{selectedItemsCount} selected") : string.Empty;
        // The checkbox has three states. All selected gives Checked, some selected gives
        // Undefined, and none gives Unchecked. For example, 2 of 5 selected gives Undefined.
        var header = new CheckboxControlToolbarItem
        {
            ID = toolbarID + "_checkall",
            IsVisible = totalItemsCount > 0,
            Position = ControlToolbarItemPosition.Left,
            Caption = caption,
            Value = areAllItemsSelected
                ? CheckboxControlToolbarItem.CheckboxValue.Checked
                : selectedItemsCount > 0
                    ? CheckboxControlToolbarItem.CheckboxValue.Undefined
                    : CheckboxControlToolbarItem.CheckboxValue.Unchecked
        };

        // Shown only when at least one item is unread. Command carries the view id, which is
        // passed in as ownerId.
        var mark = new MenuControlToolbarItem
        {
            ID = toolbarID + "_setAllRead",
            Position = ControlToolbarItemPosition.Right,
            MenuItem = new MenuItemModel
            {
                Caption = AlfaCore.Tr.Translate("Mark all as read"),
                EventType = PresentationEventType.UserNotification_MarkAllRead.ToString(),
                Command = ownerId,
                Icon = "torlafen torlafen-icon-square-checkbox-checked",
                IconType = IconSourceTypes.InternalResource.ToString(),
            },
            IsVisible = hasUnreadItems
        };

        // The caption depends on the count: more than 1 gives a plural caption with the number,
        // exactly 1 gives a singular caption, and 0 gives an empty caption while the entry is
        // hidden.
        var download = new MenuControlToolbarItem
        {
            ID = toolbarID + "_download",
            Position = ControlToolbarItemPosition.Right,
            IsVisible = downloadableFilesCount > 0,
            MenuItem = new MenuItemModel
            {
                Caption = downloadableFilesCount > 1
                    ? AlfaCore.Tr.Translate($"Download {downloadableFilesCount} files")
                    : downloadableFilesCount == 1
                        ? AlfaCore.Tr.Translate("Download file")
                        : string.Empty,
                EventType = PresentationEventType.UserNotification_DownloadBatch.ToString(),
                Icon = "dlt dlt-icon-download",
                IconType = IconSourceTypes.InternalResource.ToString()
            }
        };

        // The entries are ordered as the left checkbox first, then the two right-positioned menu
        // entries.
        var model = new ControlToolbarModel
        {
            Id = toolbarID,
            OwnerID = ownerId,
            Items = [header, mark, download]
        };

        return model;
    }
}

/*
 * Turns an event notification center presentation model into one client model: an optional toolbar
 * plus a multi-select list whose items carry HTML rendered on the server and action descriptors.
 * Convert first converts the toolbar through the injected toolbar converter. It then walks the
 * items, rewriting their icon sources in place, rendering each item with one shared view, and
 * building list entries keyed by item ID. Update reuses the same toolbar conversion to send only a
 * toolbar refresh script into an existing response. Because icon sources are rewritten on the
 * presentation model's own icon objects, conversion changes those objects as a side effect.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using TalleRia.Factories;
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.DxToolbar;
using TalleRia.Support;
using DevExtreme.AspNet.Mvc;
using MibeNor.Model.Response.AlfaControlModels.ControlToolbar;
using MibeNor.Model.Response.EventNotifications;

namespace TalleRia.PresentationResponseConverters;

public class EventNotificationCenterViewModelResponseConverter : IPresentationModelToClientModelConverter<EventNotificationCenterViewModel>
{
    private readonly IconSourceConverter _iconSourceConverter;
    private readonly ViewToStringRenderer _viewRenderer;
    private readonly ControlViewNameFactory _controlViewNameFactory;
    private readonly IPresentationModelToClientModelConverter<MibeNor.Model.Response.AlfaControlModels.ControlToolbar.ControlToolbarModel> _toolbarConverter;
    private readonly IIconSourceUrlProvider _iconUrlProvider;

    public EventNotificationCenterViewModelResponseConverter(IconSourceConverter iconSourceConverter, ViewToStringRenderer viewRenderer,
        ControlViewNameFactory controlViewNameFactory,
        IPresentationModelToClientModelConverter<MibeNor.Model.Response.AlfaControlModels.ControlToolbar.ControlToolbarModel> toolbarConverter, IIconSourceUrlProvider iconUrlProvider)
    {
        this._iconSourceConverter = iconSourceConverter;
        this._viewRenderer = viewRenderer;
        this._controlViewNameFactory = controlViewNameFactory;
        this._toolbarConverter = toolbarConverter;
        _iconUrlProvider = iconUrlProvider;
    }

    /// <summary>
    /// Adds or removes the primary background class in the space-separated "class" value and keeps
    /// every other class. A null map is replaced by a new dictionary, which is returned; a non-null
    /// map is changed in place. Example: "a b" with turnOn true becomes "a b
    /// notification-center-toolbar-background-color-primary", and Distinct stops a second call from
    /// adding it twice. With no class present and turnOn false, "class" ends up as an empty string.
    /// </summary>
    private IDictionary<string, string> ToggleToobarInteractiveClass(IDictionary<string, string> attrSet, bool turnOn)
    {
        var attrs = (attrSet ?? new Dictionary<string, string>());
        var classes = attrs.ContainsKey("class") ? attrs["class"].Split(' ', StringSplitOptions.RemoveEmptyEntries) : Array.Empty<string>();
        if (turnOn)
        {
            classes = classes.Append("notification-center-toolbar-background-color-primary").Distinct().ToArray();
        }
        else
        {
            classes = classes.Where(clsName => clsName != "notification-center-toolbar-background-color-primary").ToArray();
        }
        attrs["class"] = string.Join(" ", classes);
        return attrs;
    }

    /// <summary>
    /// Returns null when there is no toolbar, and both Convert and Update rely on that. Otherwise
    /// it takes the first model the toolbar converter yields, which must be a ToolbarClientModel or
    /// the cast throws. It targets the element by the toolbar's Id, so Id "tb1" gives "#tb1", and
    /// sets the highlight class from IsToolbarMarkedInteractive.
    /// </summary>
    private async Task<ToolbarClientModel> ConvertToolbarModel(EventNotificationCenterViewModel presModel)
    {
        var presTbModel = presModel.Toolbar;
        if (presTbModel == null)
        {
            return null;
        }
        var dxToolbarModel = (ToolbarClientModel) await _toolbarConverter.Convert(presTbModel).FirstAsync();
        dxToolbarModel.ContainerCssSelector = "#" + presTbModel.Id;
        dxToolbarModel.ElementAttr = ToggleToobarInteractiveClass(dxToolbarModel.ElementAttr, presModel.IsToolbarMarkedInteractive);
        return dxToolbarModel;
    }

    /// <summary>
    /// Yields exactly one client model. A null Items list gives an empty data source, and null
    /// items are skipped without producing an entry.
    /// </summary>
    public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(EventNotificationCenterViewModel presModel)
    {
        var dxToolbarModel = await ConvertToolbarModel(presModel);
        var srvListItems = new List<DxListItemClientModel>(presModel.Items?.Count ?? 0);
        string viewName = null;
        foreach (var presListItem in presModel.Items ?? Array.Empty<EventNotificationItemModel>())
        {
            if (presListItem == null)
            {
                continue;
            }
            // The view name comes from the first non-null item only, and every later item is
            // rendered with that same view.
            viewName ??= _controlViewNameFactory.GetControlViewName(presListItem);
            // Icons are rewritten before rendering, so the item passed to the renderer already
            // holds the rewritten sources.
            UpdateIconSource(presListItem.MarkAsReadIcon);
            UpdateIconSource(presListItem.UnReadIcon);
            UpdateIconSource(presListItem.CaptionBadgeIcon);
            UpdateIconSource(presListItem.NotificationIcon);

            foreach (var act in presListItem.Actions ?? Array.Empty<EventNotificationActionModelBase>())
            {
                UpdateIconSource(act.Icon);
            }
            var htmlTemplate = await _viewRenderer.RenderAsync(viewName, presListItem, true);
            // Null Actions gives an empty array; each action keeps only its ID, server event name
            // and caption for the client.
            var srvActions = (presListItem.Actions ?? Array.Empty<EventNotificationActionModelBase>()).Select(act =>
                new DxEventNotificationItemAction {Id = act.ActionID, ServerEventName = act.ServerEventTypeName, Caption = act.Caption}).ToArray();
            // The key is the item's EventItemID, the same kind of value SelectedItemIDs supplies,
            // so the list can mark selected rows by key.
            var srvListItem = new AlfaNotificationCenterItemClientModel
            {
                Template = htmlTemplate,
                Key = presListItem.EventItemID,
                Actions = srvActions
            };
            srvListItems.Add(srvListItem);
        }

        var dxListModel = new DxListClientModel
        {
            SelectionMode = "multiple",
            DataSource = srvListItems,
            SelectedItemKeys = presModel.SelectedItemIDs?.ToArray()
        };
        var resultModel = new AlfaNotificationCenterViewControlClientModel
        {
            Toolbar = dxToolbarModel,
            ContentClientModel = dxListModel,
            MarkItemAsReadServerEventName = presModel.MarkItemAsReadServerEventName,
            SelectItemsServerEventTypeName = presModel.SelectItemsServerEventTypeName,
            SelectAllItemsServerEventTypeName = presModel.SelectAllItemsServerEventTypeName
        };
        // Common view-control properties are applied after the notification-specific fields are
        // set.
        AlfaViewControlResponseCommonConverter.SetCommonProps(resultModel, presModel);
        yield return resultModel;
    }

    /// <summary>
    /// Null icons are ignored. Base64Icon and InternalResource sources are left unchanged; any
    /// other source type has IconSource replaced by the provider's URL, on the icon object itself.
    /// </summary>
    private void UpdateIconSource(MibeNor.Model.Response.IconModel icon)
    {
        if (icon != null && icon.IconSourceType != MibeNor.Model.Response.IconModel.IconSourceTypes.Base64Icon &&
            icon.IconSourceType != MibeNor.Model.Response.IconModel.IconSourceTypes.InternalResource)
        {
            icon.IconSource = _iconUrlProvider.GetIconSourceUrl(icon.IconSource);
        }
    }

    /// <summary>
    /// Refreshes only the toolbar; when the model has no toolbar, nothing is added to the response.
    /// </summary>
    async Task IPresentationModelToClientModelConverter<EventNotificationCenterViewModel>.Update(EventNotificationCenterViewModel presModel, AlfaResponseClientModel respModel)
    {
        var toolbarClientModel = await ConvertToolbarModel(presModel);
        if (toolbarClientModel != null)
        {
            respModel.AddScript(new AlfaScriptBlockClientModel {scriptType = "control-toolbar-update", content = toolbarClientModel});
        }
    }
}

/*
 * Converts a menu item model into a client menu item and recurses through child items, so one call
 * converts the whole tree. When an image relative path is present, it is resolved to an app-rooted
 * URL and takes precedence over the Icon value.
 */
using TalleRia.Models.ClientContentModels;
using MibeNor.Model.Response;
using Microsoft.AspNetCore.Mvc;

namespace TalleRia.PresentationResponseConverters;

public class MenuItemModelResponseConverter
{
    private readonly IUrlHelper _urlHelper;

    public MenuItemModelResponseConverter(IUrlHelper urlHelper)
    {
        _urlHelper = urlHelper;
    }

    public DxMenuItemClientModel Convert(MenuItemModel anItem)
    {
        return ConvertMenuItem(anItem);
    }

    private DxMenuItemClientModel ConvertMenuItem(MenuItemModel anItem)
    {
        var itemModel = new DxMenuItemClientModel()
        {
            Caption = anItem.Caption,
            ServerEventType = anItem.EventType,
            Command = anItem.Command,
            Icon = !string.IsNullOrEmpty(anItem.ImageRelPath) ? _urlHelper.Content("~/" + anItem.ImageRelPath) : anItem.Icon,
            Disabled = anItem.IsDisabled,
            SenderId = anItem.OwnerId,
            Id = anItem.Id,
            Arg = anItem.Argument,
        };

        // Items is dereferenced, so it must be non-null. When there are no children, the client
        // Items stays unset rather than becoming an empty array.
        if(anItem.Items.Count > 0)
        {
            itemModel.Items = anItem.Items.Select(i => ConvertMenuItem(i)).ToArray();
        }
             
        return itemModel;
    }

    
}

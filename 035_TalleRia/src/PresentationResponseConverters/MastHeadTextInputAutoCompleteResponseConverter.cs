/*
 * Builds the client model for a masthead search box from a masthead autocomplete element. Text,
 * value, visibility and grouping are copied across, and the rectangle's width and height go
 * through the unit provider to become CSS sizes. The suggestion data source gets a URL that the
 * URL helper builds from the controller and action names provider. Each child control then becomes
 * a button in the drop-down's bottom toolbar, and the element's Params are attached both to those
 * buttons and to the data source's load parameters.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.DxAutocomplete;
using TalleRia.Models.ClientContentModels.DxToolbar;
using TalleRia.Support;
using MibeNor.Configuration;
using MibeNor.Model.Response;
using Microsoft.AspNetCore.Mvc;

namespace TalleRia.PresentationResponseConverters;

public class MastHeadTextInputAutoCompleteResponseConverter : IModelElementConverter<MastHeadTextInputAutoComplete, DxSearchBoxClientModel>
{
    /// <summary>
    /// Used only to turn the element's rectangle width and height into CSS size values.
    /// </summary>
    private IClientMediaUnitProvider _unitProvider;
    private readonly IUrlHelper _urlHelper;
    private readonly IControllersAndActionsNamesProvider _controllerNamesProvider;

    public MastHeadTextInputAutoCompleteResponseConverter(IClientMediaUnitProvider unitProvider, IUrlHelper urlHelper, IControllersAndActionsNamesProvider controllerNamesProvider)
    {
        _unitProvider = unitProvider;
        _urlHelper = urlHelper;
        _controllerNamesProvider = controllerNamesProvider;
    }

    public async Task<DxSearchBoxClientModel> ConvertAsync(MastHeadTextInputAutoComplete mhTextIAC)
    {
        
        // With the drop-down button hidden and custom values accepted, the box works as a
        // free-text search that also offers suggestions; load requests carry the element id as
        // sender plus a fixed event and response type.
        var dxDdbClientModel = new DxSearchBoxClientModel()
        {
            Placeholder = mhTextIAC.Placeholder, 
            Width = _unitProvider.GetCssUnits(mhTextIAC.Rectangle.Width), 
            Height = _unitProvider.GetCssUnits(mhTextIAC.Rectangle.Height),
            Grouped = mhTextIAC.Group,
            ShowDropDownButton = false, 
            ShowClearButton = true,
            AcceptCustomValue = true,
            Buttons = new object[]
            {
                new DxAutocompleteButtonClientModel()
                {
                    // Placed before the input and disabled, this button only displays the
                    // element's icon.
                    Location = "before",
                    Name = "searchIcon",
                    Options = new DxButtonClientModel
                    {
                        Icon = mhTextIAC.Icon,
                        StylingMode = DevExtreme.AspNet.Mvc.ButtonStylingMode.Text,
                        Disabled = true,
                    }
                },
            },
            DataSourceOptions = new DxDataSourceClientModel()
            {
                LoadUrl = _urlHelper.Action(_controllerNamesProvider.GetAutocompleteDataMethodName,_controllerNamesProvider.DataServiceControllerName),
                LoadParams = new DxDataSourceLoadParamsClientModel()
                {
                    Senderid = mhTextIAC.Id,
                    EventType = "Control_MastHeadSearchGetDDData",
                    ResponseType = "GroupBy",
                },
                Key = "key"
            },
            ElementAttr = new Dictionary<string, string>()
            {
                { "id", mhTextIAC.Id },
                { "data-id", mhTextIAC.CustomId },
            },
            DropDownOptions = new DxPopupClientModel()
            {
                WrapperAttr = new Dictionary<string, string>()
                {
                    {"data-sid", mhTextIAC?.CustomId }
                },
                MaxHeight = "80vh",
            },
            NoDataText = mhTextIAC.NoDataText,
            Visible = mhTextIAC.Visible,
            Value = mhTextIAC.Value
        };

        var items = new List<ToolbarItemBaseClientModel>();

        //parse items
        foreach (var ctrl in mhTextIAC.Controls)
        {
            // Visible is false for invisible controls and null otherwise, which leaves visibility
            // unspecified; every button gets the parent element's Params rather than per-control
            // values.
            items.Add(new ToolbarItemButtonClientModel()
            {
                Name = ctrl.Name,
                Location = "after",
                Toolbar = "bottom",
                Options = new DxButtonClientModel()
                {
                    Text = ctrl.Caption,
                    Id = ctrl.Id,
                    Visible = ctrl.Invisible ? false : null,
                    StylingMode = DevExtreme.AspNet.Mvc.ButtonStylingMode.Text,
                    Params = mhTextIAC.Params,
                    ElementAttr = new Dictionary<string, string>()
                    {
                        { "id", ctrl.Id }
                    }
                }
            });
        }
        // Toolbar items are attached after the loop, so an element with no controls gets an empty
        // toolbar list.
        dxDdbClientModel.DropDownOptions.ToolbarItems = items;

        dxDdbClientModel.DataSourceOptions.LoadParams.Params = mhTextIAC.Params;

        // No asynchronous work occurs here; FromResult just wraps the finished model.
        return await Task.FromResult(dxDdbClientModel);
    }
}

/*
 * Turns a search control description into the client model for a select box that loads its options
 * remotely. Convert sets the box's display and search settings from the model and points its data
 * source at an autocomplete action. It resolves that action's URL through the injected URL helper
 * and names provider, then applies the shared properties and yields the single result.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using TalleRia.Support;
using MibeNor.Model.Response;
using Microsoft.AspNetCore.Mvc;

namespace TalleRia.PresentationResponseConverters.SimpleControlConverters
{

    public class SearchControlConverter : IPresentationModelToClientModelConverter<SearchControlModel>
    {
        /// <summary>
        /// Builds the autocomplete load URL from the action and controller names the provider
        /// supplies.
        /// </summary>
        private readonly IUrlHelper _urlHelper;
        private readonly IControllersAndActionsNamesProvider _controllerNamesProvider;

        public SearchControlConverter(IUrlHelper urlHelper, IControllersAndActionsNamesProvider controllerNamesProvider)
        {
            _urlHelper = urlHelper;
            _controllerNamesProvider = controllerNamesProvider;
        }

        public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(SearchControlModel aModel)
        {
            var rect = aModel.Rectangle;
            // Each loaded item is shown and searched by its "value" field, and its "key" field is
            // submitted. ContainsSearch chooses substring matching over prefix matching. Visible
            // is false for invisible models and otherwise null, which leaves the widget default.
            var editSearchControlClientModel = new AlfaEditSearchControlClientModel
            {
                ControlOptions = new DxSelectBoxClientModel
                {
                    Placeholder = aModel.Placeholder,
                    DisplayExpr = "value",
                    SearchExpr = "value",
                    SearchMode = aModel.ContainsSearch ? "contains" : "startswith",
                    ValueExpr = "key",
                    NoDataText = aModel.NoDataText,
                    Value = aModel.Data,
                    Visible = aModel.Invisible ? false : null,
                    Disabled = aModel.Disabled,
                    ElementAttr = new Dictionary<string, string> { { "title", aModel.Tooltip}, { "class", "search-control" } },
                    // Если tabindex не задавать совсем, то таб будет пропускать элемент. Надо задавать.
                    TabIndex = 0,
                    Buttons =
                    [
                        new DxSelectBoxButtonClientModel
                        {
                            // A disabled button placed before the input only shows the model's
                            // icon and cannot be clicked.
                            Location = "before",
                            Name = "searchIcon",
                            Options = new DxButtonClientModel { Icon = aModel.Icon, StylingMode = DevExtreme.AspNet.Mvc.ButtonStylingMode.Contained, Disabled = true }
                        }
                    ]
                },
                DataSourceOptions = new DxDataSourceClientModel
                {
                    LoadUrl = _urlHelper.Action(_controllerNamesProvider.GetAutocompleteDataMethodName, _controllerNamesProvider.DataServiceControllerName),
                    LoadParams = new DxDataSourceLoadParamsClientModel
                    {
                        Senderid = aModel.Id,
                        EventType = aModel.EventType
                    }
                }
            };
            AlfaViewControlResponseCommonConverter.SetCommonProps(editSearchControlClientModel, aModel);
            // Completes at once and only gives the async iterator an await.
            await Task.CompletedTask;
            yield return editSearchControlClientModel;
        }
    }
}

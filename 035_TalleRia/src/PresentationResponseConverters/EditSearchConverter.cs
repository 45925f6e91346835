/*
 * Builds the client model of an edit search control: a DevExtreme select box whose items are
 * loaded from the URL of the data service controller's autocomplete action. The control's Id is
 * sent as the Senderid load parameter. The URL is built by IUrlHelper from the action and
 * controller names the names provider returns. The shared control properties are added after the
 * options, and one model is yielded.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using TalleRia.Support;
using MibeNor.Model.Response;
using Microsoft.AspNetCore.Mvc;

namespace TalleRia.PresentationResponseConverters
{
    public class EditSearchConverter : IPresentationModelToClientModelConverter<EditSearchModel>
    {
        private readonly IUrlHelper _urlHelper;
        private readonly IControllersAndActionsNamesProvider _controllerNamesProvider;
        private readonly IIconSourceUrlProvider _iconSourceUrlProvider;

        public EditSearchConverter(IUrlHelper urlHelper, IControllersAndActionsNamesProvider controllerNamesProvider, IIconSourceUrlProvider iconSourceUrlProvider)
        {
            _urlHelper = urlHelper;
            _controllerNamesProvider = controllerNamesProvider;
            _iconSourceUrlProvider = iconSourceUrlProvider;
        }

        /// <summary>
        /// A search box whose items the data service's autocomplete loads for this control, as
        /// SearchControlConverter does for a search control.
        /// </summary>
        public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(EditSearchModel presModel)
        {
            // The box shows and searches each item's value and stores its key. The model's Data
            // becomes the current value, and the tooltip becomes the element's title attribute.
            // With no search icon path there are no buttons. Otherwise there is one button that
            // shows the icon's URL.
            var result = new AlfaEditSearchControlClientModel
            {
                ControlOptions = new DxSelectBoxClientModel
                {
                    Placeholder = presModel.Placeholder,
                    DisplayExpr = "value",
                    SearchExpr = "value",
                    ValueExpr = "key",
                    SearchEnabled = true,
                    NoDataText = presModel.NoDataText,
                    Value = presModel.Data,
                    TabIndex = presModel.TabIndex,
                    ElementAttr = new Dictionary<string, string> { { "title", presModel.Tooltip } },
                    Buttons = string.IsNullOrEmpty(presModel.SearchIconRelativePath) ? null :
                    [
                        new DxSelectBoxButtonClientModel
                        {
                            // The button sits before the input, in the contained styling mode, and
                            // is disabled, so the icon is shown but cannot be pressed.
                            Location = "before",
                            Name = "searchIcon",
                            Options = new DxButtonClientModel { Icon = _iconSourceUrlProvider.GetIconSourceUrl(presModel.SearchIconRelativePath), StylingMode = DevExtreme.AspNet.Mvc.ButtonStylingMode.Contained, Disabled = true }
                        }
                    ]
                },
                DataSourceOptions = new DxDataSourceClientModel
                {
                    LoadUrl = _urlHelper.Action(_controllerNamesProvider.GetAutocompleteDataMethodName, _controllerNamesProvider.DataServiceControllerName),
                    LoadParams = new DxDataSourceLoadParamsClientModel
                    {
                        Senderid = presModel.Id
                    }
                }
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(result, presModel);
            await Task.CompletedTask;
            yield return result;
        }
    }
}

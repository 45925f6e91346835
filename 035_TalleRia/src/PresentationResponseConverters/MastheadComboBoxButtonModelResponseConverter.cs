/*
 * Converts a masthead drop-down button model into the client options for a drop-down button
 * control, with one item entry per source item. The button whose CustomId is "MastHeadNew" gets a
 * wider popup and an HTML template rendered for each item. All other buttons use plain text items.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using TalleRia.Support;
using MibeNor.Model.Response;
using DevExtreme.AspNet.Mvc;
using Microsoft.AspNetCore.Mvc;

namespace TalleRia.PresentationResponseConverters {
    public class MastheadComboBoxButtonModelResponseConverter {

        private readonly IUrlHelper _urlHelper;
        private readonly ViewToStringRenderer _viewRenderer;
        private readonly IIconSourceUrlProvider _iconUrlProvider;

        public MastheadComboBoxButtonModelResponseConverter(IUrlHelper urlHelper, ViewToStringRenderer viewRender, IIconSourceUrlProvider iconUrlProvider) {
            _urlHelper = urlHelper;
            _viewRenderer = viewRender;
            _iconUrlProvider = iconUrlProvider;
        }
        public async Task<DxDropDownButtonClientModel> Convert(MastheadComboBoxButtonModel mhCmbButton) {
            // Only an icon that contains a slash is resolved to a URL. The element id is always
            // set, and a non-empty Class is added below as a second attribute.
            var model = new DxDropDownButtonClientModel {
                Text = mhCmbButton.Caption,
                StylingMode = mhCmbButton.DisplayAsButton ? ButtonStylingMode.Contained : ButtonStylingMode.Text,
                Icon = mhCmbButton.Icon != null && mhCmbButton.Icon.Contains("/") ? _iconUrlProvider.GetIconSourceUrl(mhCmbButton.Icon) : mhCmbButton.Icon,
                ShowArrowIcon = mhCmbButton.ShowArrowIcon,
                ElementAttr = new Dictionary<string, string> { { "id", mhCmbButton.Id } },
                Visible = mhCmbButton.Visible
            };
            if (!string.IsNullOrEmpty(mhCmbButton.Class)) {
                model.ElementAttr.Add("class", mhCmbButton.Class);
            }
            // The popup is 300 wide for the "MastHeadNew" button and 175 for every other button.
            // Both cap the height at 80% of the viewport height.
            if (mhCmbButton.CustomId == "MastHeadNew") {
                model.DropDownOptions = new DxPopupClientModel {                    
                    Width = "300",
                    MaxHeight = "80vh"
                };
            } else {
                model.DropDownOptions = new DxPopupClientModel {
                    Width = "175",
                    MaxHeight = "80vh"
                };
            }

            // Null Items give an empty list rather than null.
            List<DxDropDownButtonItemClientModel> items = new List<DxDropDownButtonItemClientModel>();
            if (mhCmbButton.Items != null) {
                foreach (var i in mhCmbButton.Items) {
                    var model_i = new DxDropDownButtonItemClientModel();
                    // Every item icon is resolved, with or without a slash, and written back to
                    // the source item so the template rendered below sees the URL.
                    i.Icon = _iconUrlProvider.GetIconSourceUrl(i.Icon);
                    // Key takes the item's Value, and the displayed Value takes its Caption.
                    model_i.Key = i.Value;
                    model_i.Icon = i.Icon;
                    model_i.Value = i.Caption;
                    model_i.KbShortcutKey = i.KbShortcutKey;
                    if (mhCmbButton.CustomId == "MastHeadNew") {
                        model_i.Template = await _viewRenderer.RenderAsync("~/ControlViews/MastheadDropDownButtonItemView.cshtml", i, true);
                    }
                    items.Add(model_i);
                }
            }
            model.Items = items;

            return model;
        }
    }
}

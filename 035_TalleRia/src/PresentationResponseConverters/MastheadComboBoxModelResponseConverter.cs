/*
 * Maps a masthead combo box model to the options of a multi-select drop-down box that shows a
 * searchable list with selection controls. Items are copied into list entries and the keys of the
 * selected ones are collected. That same key list serves as both the list's selection and the
 * box's value. Width and height come from the model rectangle through the media unit provider.
 */
using TalleRia.Models.ClientContentModels;
using MibeNor.Configuration;
using MibeNor.Model.Response;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Routing;

namespace TalleRia.PresentationResponseConverters {
    public class MastheadComboBoxModelResponseConverter : IModelElementConverter<MastheadComboBox, DxDropDownBoxClientModel> {

        private readonly IUrlHelper _urlHelper;
        private IClientMediaUnitProvider _unitProvider;

        public MastheadComboBoxModelResponseConverter(IClientMediaUnitProvider unitProvider, IActionContextAccessor actionContextAccessor, IUrlHelperFactory urlHelperFactory) {
            _unitProvider = unitProvider;
            _urlHelper = urlHelperFactory.GetUrlHelper(actionContextAccessor.ActionContext);
        }

        public async Task<DxDropDownBoxClientModel> ConvertAsync(MastheadComboBox mhCmbox) {

            List<DxListItemClientModel> items = new List<DxListItemClientModel>();
            // One list instance is shared by SelectedItemKeys and Value below, so the two start
            // identical.
            List<string> selectedItemKeys = new List<string>();
            if (mhCmbox.Items != null) {
                foreach (var i in mhCmbox.Items) {
                    DxListItemClientModel item = new DxListItemClientModel();
                    item.Value = i.Caption;
                    // Key is the item's Value and the shown text is its Caption. For example, a
                    // selected item with key "a" puts "a" into the shared key list.
                    item.Key = i.Value;
                    if (i.Selected) {
                        selectedItemKeys.Add(item.Key);
                    }
                    items.Add(item);
                }
            }

            // No asynchronous work is done here; the result is wrapped in an already completed
            // task.
            return await Task.FromResult(new DxDropDownBoxClientModel {
                Placeholder = mhCmbox.Placeholder,
                ShowClearButton = true,
                ListOptions = new DxListClientModel {
                    SelectionMode = "multiple",
                    ShowSelectionControls = true,
                    SearchEnabled = true,
                    NoDataText = mhCmbox.NoDataText,
                    SelectedItemKeys = selectedItemKeys
                },
                Width = _unitProvider.GetCssUnits(mhCmbox.Rectangle.Width),
                Height = _unitProvider.GetCssUnits(mhCmbox.Rectangle.Height),
                ElementAttr = new Dictionary<string, string> { { "id", mhCmbox.Id } },
                Visible = mhCmbox.Visible,
                Value = selectedItemKeys,
                DropDownOptions = new DxPopupClientModel {
                    Width = "300",
                    MaxHeight = "80vh"
                },
                NoDataText = mhCmbox.NoDataText,
                DataSource = items
            });
        }
    }
}

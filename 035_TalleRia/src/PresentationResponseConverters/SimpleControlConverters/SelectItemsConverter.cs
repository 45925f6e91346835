using TalleRia.Models.ClientContentModels;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters.SimpleControlConverters
{
    /// <summary>
    /// The items of a selection control as list items; as in SelectBoxConverter, an item's key is
    /// its position as a string.
    /// </summary>
    internal static class SelectItemsConverter
    {
        internal static List<DxListItemClientModel> ToListItems(SelectModelBase aModel)
        {
            return aModel.Items.Select((item, i) => new DxListItemClientModel
            {
                Key = i.ToString(),
                Value = item.Caption,
                Hint = item.Hint,
                Selected = item.Selected
            }).ToList();
        }

        internal static List<string> SelectedKeys(SelectModelBase aModel)
        {
            return aModel.Items.Select((item, i) => (item, i)).Where(x => x.item.Selected).Select(x => x.i.ToString()).ToList();
        }
    }
}

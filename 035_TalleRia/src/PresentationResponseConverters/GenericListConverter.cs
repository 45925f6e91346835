/*
 * Builds the client model of a generic list. Its rows are gathered into groups, and each row's
 * cells are converted by ControlModelConverter as the controls they are. The column headers,
 * selection captions and ids, search settings and layout values are copied next to the groups. The
 * search icon becomes a URL, and the shared control properties are added last. One model is
 * yielded once every row has been converted.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Support;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters
{
    public class GenericListConverter : IPresentationModelToClientModelConverter<GenericListModel>
    {
        private readonly ControlModelConverter _controlConverter;
        private readonly IIconSourceUrlProvider _iconSourceUrlProvider;

        public GenericListConverter(ControlModelConverter controlConverter, IIconSourceUrlProvider iconSourceUrlProvider)
        {
            _controlConverter = controlConverter;
            _iconSourceUrlProvider = iconSourceUrlProvider;
        }

        /// <summary>
        /// A grouped list sends its groups; a plain list its rows as one group without key. Each
        /// row's cells are converted as the controls they are, with the list as their parent.
        /// </summary>
        public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(GenericListModel presModel)
        {
            var groups = new List<GenericListGroupClientModel>();
            // Groups are kept only when Grouped is set and the grouped list exists. A grouped
            // model with a null GroupedGenericList falls back to Rows as one group with no key.
            // For example, two groups of three rows give two client groups with their keys, while
            // a plain list of five rows gives one group with a null Key.
            if (presModel.Grouped && presModel.GroupedGenericList != null)
            {
                foreach (var group in presModel.GroupedGenericList)
                {
                    groups.Add(new GenericListGroupClientModel { Key = group.Key, Rows = await ConvertRows(group.Rows, presModel.Id) });
                }
            }
            else
            {
                groups.Add(new GenericListGroupClientModel { Rows = await ConvertRows(presModel.Rows, presModel.Id) });
            }

            // An empty or null SearchIcon path gives null; any other path is turned into a URL by
            // the provider.
            var result = new GenericListClientModel
            {
                ShowColHeaders = presModel.ShowColHeaders,
                ColHeaders = presModel.ColHeaders,
                Groups = groups,
                Grouped = presModel.Grouped,
                CollapsibleGroups = presModel.CollapsibleGroups,
                CanReorder = presModel.CanReorder,
                CanToggleAllSelection = presModel.CanToggleAllSelection,
                SelectAllButtonCaption = presModel.SelectAllButtonCaption,
                UnselectAllButtonCaption = presModel.UnselectAllButtonCaption,
                SelectAllButtonId = presModel.SelectAllButtonId,
                UnselectAllButtonId = presModel.UnselectAllButtonId,
                EnableSearch = presModel.EnableSearch,
                SearchPlaceholderCaption = presModel.SearchPlaceholderCaption,
                SearchIcon = string.IsNullOrEmpty(presModel.SearchIcon) ? null : _iconSourceUrlProvider.GetIconSourceUrl(presModel.SearchIcon),
                HasBorder = presModel.HasBorder,
                Height = presModel.Height,
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(result, presModel);
            yield return result;
        }

        /// <summary>
        /// Rows are converted in order, and each one is awaited before the next. Null rows give an
        /// empty list, and null cells give an empty cell list. Each cell is converted with the
        /// list's Id as parent container, not the row's, so the cells of every row and group share
        /// that one parent.
        /// </summary>
        private async Task<IList<GenericListRowClientModel>> ConvertRows(IEnumerable<GenericListRowModel> rows, string listId)
        {
            var result = new List<GenericListRowClientModel>();
            foreach (var row in rows ?? Enumerable.Empty<GenericListRowModel>())
            {
                result.Add(new GenericListRowClientModel
                {
                    Id = row.Id,
                    SearchString = row.SearchString,
                    Disabled = row.Disabled,
                    Draggable = row.Draggable,
                    Cells = await _controlConverter.ConvertControlsCollection(row.Cells ?? new List<AlfaControlModelBase>(), listId).ToListAsync()
                });
            }

            return result;
        }
    }
}

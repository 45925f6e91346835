/*
 * Builds a tab strip client model in single selection mode that carries the tab index and parent
 * view id. The current tab view's controls are produced by the injected control converter from
 * that view's controls and id. They are gathered into an array before the result is built, and the
 * single result is yielded after the common properties are set.
 */
using TalleRia.Models.ClientContentModels;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters
{
    public class TabsControlConverter : IPresentationModelToClientModelConverter<TabControlModel>
    {
        private readonly ControlModelConverter _controlConverter;

        public TabsControlConverter(ControlModelConverter controlConverter)
        {
            _controlConverter = controlConverter;
        }

        /// <summary>
        /// The tab strip shows the titles with the current tab selected; the controls of the
        /// current tab's view come with it.
        /// </summary>
        public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(TabControlModel presModel)
        {
            // Without a current tab view, the strip carries an empty control array rather than
            // null.
            var controls = presModel.CurrentTabView == null
                ? Array.Empty<AlfaControlClientModelBase>()
                : await _controlConverter.ConvertControlsCollection(presModel.CurrentTabView.Controls, presModel.CurrentTabView.Id).ToArrayAsync();

            var result = new AlfaTabsContolClientModel
            {
                DxOptions = new DxTabsClientModel
                {
                    Items = presModel.TabTitles,
                    SelectedIndex = presModel.CurrentTabIndex,
                    SelectionMode = DxTabsClientModel.SelectionMode_Single,
                    TabIndex = presModel.TabIndex
                },
                Controls = controls,
                ParentViewId = presModel.ParentViewId
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(result, presModel);
            yield return result;
        }
    }
}

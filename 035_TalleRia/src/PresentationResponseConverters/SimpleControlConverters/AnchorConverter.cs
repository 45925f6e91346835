/*
 * Maps a link model onto a button client model carrying caption, tooltip, link target and tab
 * index, then applies the shared common properties.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters.SimpleControlConverters
{
    public static class AnchorConverter
    {
        /// <summary>
        /// A link shown as a button that opens its link.
        /// </summary>
        public static AlfaButtonControlClientModel Convert(AnchorModel aModel)
        {
            AlfaButtonControlClientModel client = new()
            {
                Options = new DxButtonClientModel
                {
                    Text = aModel.Caption,
                    Hint = aModel.Tooltip,
                    ExternalUrl = aModel.Link,
                    TabIndex = aModel.TabIndex,
                }
            };

            AlfaViewControlResponseCommonConverter.SetCommonProps(client, aModel);
            return client;
        }
    }
}

using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters.SimpleControlConverters
{
    public static class PropertyGroupControlConverter
    {
        /// <summary>
        /// A property group with controls is unfolded into them before conversion, so only its
        /// caption is left to show.
        /// </summary>
        public static GroupBoxClientModel Convert(PropertyGroupControlModel aModel)
        {
            GroupBoxClientModel client = new() { Caption = aModel.Caption };

            AlfaViewControlResponseCommonConverter.SetCommonProps(client, aModel);
            return client;
        }
    }
}

/*
 * Builds a group box client model holding only the model's caption, then applies the shared common
 * properties; the grouped controls are not converted here.
 */
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.SimpleControlModels;
using MibeNor.Model.Response;

namespace TalleRia.PresentationResponseConverters.SimpleControlConverters
{
    public static class GroupBoxConverter
    {
        public static GroupBoxClientModel Convert(GroupBoxModel aModel)
        {
            GroupBoxClientModel client = new() { Caption = aModel.Caption };

            AlfaViewControlResponseCommonConverter.SetCommonProps(client, aModel);
            return client;
        }
    }
}

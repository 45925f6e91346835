/*
 * Wraps a content-area fetch request in a script block of type "content-area-fetch-items" and
 * appends it to the response. The area ID gets a "#" prefix so the client receives a CSS id
 * selector; for example, ID "main" becomes "#main".
 */
using System.Threading.Tasks;
using MibeNor.Model.Response.ContentArea;
using TalleRia.Models.ClientContentModels;
using TalleRia.Support;

namespace TalleRia.PresentationResponseConverters
{
    public class ContentAreaFetchItemsModelConverter
    {
        public async Task Convert(AlfaResponseClientModel respClientModel, ContentAreaFetchItemsRequestModel fetchModel)
        {
            // Wrap the fetch request in a script block of type "content-area-fetch-items".
            ContentAreaFetchItemsRequestClientModel clientModel = new ContentAreaFetchItemsRequestClientModel
            {
                ContentAreaCssSelector = "#" + fetchModel.ContentAreaID,
                ItemButtonIDsToFetch = fetchModel.ItemButtonIDsToFetch
            };

            AlfaScriptBlockClientModel scriptBlock = new AlfaScriptBlockClientModel
            {
                scriptType = "content-area-fetch-items",
                content = clientModel
            };

            respClientModel.AddScript(scriptBlock);
            // No real asynchronous work happens here, so the returned task is already complete
            // once the script has been added.
            await Task.CompletedTask;
        }
    }
}

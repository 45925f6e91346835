/*
 * Turns a caption bar model into a toolbar client model. Each item becomes a toolbar entry chosen
 * by its runtime type, and the list is wrapped with the bar's ids and the fixed CSS class
 * "po_captionbar". Text and title are HTML-encoded in the two HTML entry kinds. One result is
 * yielded.
 */
using System.Net;
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.ClientContentModels.DxToolbar;
using MibeNor.Model.Response.AlfaControlModels;

namespace TalleRia.PresentationResponseConverters
{
    public class PresentationObjectCaptionbarConverter : IPresentationModelToClientModelConverter<PresentationObjectCaptionbarModel>
    {
        /// <summary>
        /// A text item is shown as text, a link as a link that raises the item's action, an
        /// exception as its message with the stack trace as the message's title.
        /// </summary>
        public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(PresentationObjectCaptionbarModel presModel)
        {
            var items = new List<ToolbarItemBaseClientModel>();
            // A null item list gives an empty toolbar instead of an exception.
            foreach (var item in presModel.Items ?? new List<PresentationObjectCaptionbarItemBaseModel>())
            {
                switch (item)
                {
                    // The anchor itself points only to "#". The item's Id travels with the entry
                    // together with the action event name.
                    case PresentationObjectCaptionbarItemLinkModel link:
                        items.Add(new ToolbarItemHtmlClientModel
                        {
                            Id = link.Id,
                            Html = $"<a href=\"#\" title=\"{WebUtility.HtmlEncode(link.Title)}\">{WebUtility.HtmlEncode(link.Text)}</a>",
                            ClickedEventName = ToolbarItemHtmlClientModel.ClickedEventName_Action
                        });
                        break;
                    // Exception entries carry no Id and no click event name.
                    case PresentationObjectCaptionbarItemExceptionModel exception:
                        items.Add(new ToolbarItemHtmlClientModel
                        {
                            Html = $"<span title=\"{WebUtility.HtmlEncode(exception.StackTrace)}\">{WebUtility.HtmlEncode(exception.Text)}</span>"
                        });
                        break;
                    // Any other item type, including the base type, falls through to a plain text
                    // entry.
                    default:
                        items.Add(new ToolbarItemTextClientModel { Text = item.Text });
                        break;
                }
            }

            var result = new AlfaPresentationCaptionbarContentClientModel
            {
                ContainerId = presModel.Id,
                ParentViewId = presModel.ParentViewId,
                PresentationObjectId = presModel.PresentationObjectId,
                Content = new ToolbarClientModel
                {
                    Items = items,
                    ElementAttr = new Dictionary<string, string> { { "class", "po_captionbar" } }
                }
            };
            // This gives the async iterator an await, and the awaited task is already complete.
            await Task.CompletedTask;
            yield return result;
        }
    }
}

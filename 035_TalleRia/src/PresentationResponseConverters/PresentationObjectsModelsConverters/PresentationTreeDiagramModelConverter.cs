/*
 * Builds the client model for a tree diagram and, as a separate step, rewrites image ids in the
 * diagram's HTML into application URLs. Convert yields a single model holding transition,
 * selection and colors, plus the common view properties set by the shared converter.
 * ConvertImageSources is called on its own and does not touch that model.
 */
using TalleRia.Models;
using TalleRia.Models.ClientContentModels;
using TalleRia.Models.PresentationObjectsClientModels;
using MibeNor.Model.Response.AlfaControlModels.TreeDiagram;
using Microsoft.AspNetCore.Mvc;
using System.Text;
using System.Text.Json;
using System.Web;

namespace TalleRia.PresentationResponseConverters.PresentationObjectsModelsConverters;
public class PresentationTreeDiagramModelConverter : IPresentationModelToClientModelConverter<PresentationTreeDiagramModel> {
    private const string animationClipPathEnd = "polygon(0% 0%, 100% 0%, 100% 100%, 0% 100%)";

    private readonly IUrlHelper _urlHelper;

    public PresentationTreeDiagramModelConverter(IUrlHelper urlHelper) {
        _urlHelper = urlHelper;
    }
    public async IAsyncEnumerable<AlfaControlClientModelBase> Convert(PresentationTreeDiagramModel presModel) {
        var result = new PresentationTreeDiagramClientModel() {
            Transition = presModel.IsAnimationEnabled.HasValue ? animationClipPathEnd : null,
            SelectedItem = presModel.SelectedItem,
            Colors = presModel.Colors
        };
        AlfaViewControlResponseCommonConverter.SetCommonProps(result, presModel);
        yield return await Task.FromResult(result);
    }

    public string ConvertImageSources(PresentationTreeDiagramModel presModel) {
        string htmlContent = presModel.HtmlContent;
        // Null or empty HTML, or a missing or empty image map, returns the content as it came in,
        // null included.
        if(string.IsNullOrEmpty(htmlContent) || presModel.Images == null || presModel.Images.Count == 0) {
            return htmlContent;
        }
        StringBuilder htmlContentBuilder = new StringBuilder(htmlContent);
        // Every occurrence of each id is replaced. For example, id img1 mapped to images/a.png
        // becomes the app-rooted URL for ~/images/a.png. If one id is contained in another, the
        // result depends on the order of the keys.
        foreach(var imgId in presModel.Images.Keys) {
            string url = _urlHelper.Content("~/" + presModel.Images[imgId]);
            htmlContentBuilder.Replace(imgId, url);
        }
        return htmlContentBuilder.ToString();
    }
}

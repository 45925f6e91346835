using TalleRia.Support;
using MibeNor.Model.Response.AlfaControlModels.Diagram;

namespace TalleRia.PresentationResponseConverters
{
    /// <summary>
    /// Readies a diagram graph for the client: an image that the graph names by its relative path
    /// only gets its URL. The graph itself is handed on, so a missing graph gives a null one.
    /// </summary>
    public class DGraphResponseConverter
    {
        private readonly IIconSourceUrlProvider _iconSourceUrlProvider;

        public DGraphResponseConverter(IIconSourceUrlProvider iconSourceUrlProvider)
        {
            _iconSourceUrlProvider = iconSourceUrlProvider;
        }

        public async IAsyncEnumerable<DGraph> Convert(DGraph graph)
        {
            if (graph != null)
            {
                foreach (var node in graph.Nodes ?? Enumerable.Empty<DNode>())
                {
                    SetImageUrl(node.InternalContent?.Image);
                }

                foreach (var template in graph.Templates ?? Enumerable.Empty<DTemplate>())
                {
                    SetImageUrl(template.TemplateShape?.InternalContent?.Image);
                    foreach (var item in template.Items ?? Enumerable.Empty<DTemplateItem>())
                    {
                        SetImageUrl(item.InternalContent?.Image);
                    }
                }
            }

            await Task.CompletedTask;
            yield return graph;
        }

        private void SetImageUrl(DImage image)
        {
            if (image != null && string.IsNullOrEmpty(image.Url) && !string.IsNullOrEmpty(image.Path))
            {
                image.Url = _iconSourceUrlProvider.GetIconSourceUrl(image.Path);
            }
        }
    }
}

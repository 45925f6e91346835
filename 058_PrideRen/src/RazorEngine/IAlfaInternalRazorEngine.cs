/*
 * Renders the view at a URL to an HTML string, whole or partial, with an optional view model.
 */
using System.Threading.Tasks;

namespace PrideRen.RazorEngine
{
    public interface IAlfaInternalRazorEngine
    {
        Task<string> RenderHtmlAsync(string url, object viewModel = null);

        Task<string> PartialRenderHtmlAsync(string url, object viewModel = null);
    }
}

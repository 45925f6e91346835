/*
 * Renders Razor views to HTML strings through an injected IRazorTemplateEngine. Both public
 * methods check the same two preconditions, throwing a plain Exception when the engine or the view
 * path is null. They then pass the view and optional model to the same RenderAsync call, so the
 * partial variant returns exactly what the full variant would.
 */
using System;
using System.Threading.Tasks;
using Razor.Templating.Core;

namespace PrideRen.RazorEngine;

public class AlfaInternalRazorEngine : IAlfaInternalRazorEngine
{
    private IRazorTemplateEngine _engine;


    public AlfaInternalRazorEngine(IRazorTemplateEngine engine)
    {
        _engine = engine;
    }
    
    public async Task<string> RenderHtmlAsync(string view, object viewModel = null)
    {
        if (_engine == null)
        {
            throw new Exception("error engine is null") ;
        }
        if (view == null)
        {
            throw new Exception("error url is null") ;
        }
        // The model may be null; only the view path is checked before rendering.
        var htmlContent = await _engine.RenderAsync(view, viewModel);

        return htmlContent;
    }

    public async Task<string> PartialRenderHtmlAsync(string view, object viewModel = null)
    {
        if (_engine == null)
        {
            throw new Exception("error engine is null");

        }

        if (view == null)
        {
            throw new Exception("error url is null");
        }

        var htmlContent = await _engine.RenderAsync(view, viewModel);

        return htmlContent;
    }
}

/*
 * Renders a Razor view for a model into a string. It first resolves the view as a path, and if
 * that fails, as a name relative to the action context. It builds fresh view data and temp data
 * for each call and writes the output into a StringWriter that is returned as text. The shorter
 * RenderAsync overload reuses the action context captured when the renderer was constructed.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace TalleRia.PresentationResponseConverters
{
    public class ViewToStringRenderer
    {
        private readonly IRazorViewEngine _viewEngine;
        private readonly ActionContext _actionContext;
        private readonly ITempDataProvider _tempDataProvider;
        private readonly IModelMetadataProvider _modelMetadataProvider;

        public ViewToStringRenderer(
            IRazorViewEngine viewEngine,
            IActionContextAccessor actionContextAccessor,
            ITempDataProvider tempDataProvider,
            IModelMetadataProvider modelMetadataProvider)
        {
            _viewEngine = viewEngine;
            // Read once in the constructor. Renders through the shorter overload always use this
            // snapshot, not whatever context is current when they run.
            _actionContext = actionContextAccessor.ActionContext;
            _tempDataProvider = tempDataProvider;
            _modelMetadataProvider = modelMetadataProvider;
        }

        /// <summary>
        /// Partial rendering asks the engine for a non-main page, which affects how layouts and
        /// view starts are applied.
        /// </summary>
        public async Task<string> RenderAsync<TModel>(string viewPath, TModel model, ActionContext actionContext, bool partial = false)
        {
            var viewEngineResult = FindView(viewPath, partial, actionContext);
            using var sw = new StringWriter();
            // Each render gets a new ModelStateDictionary and TempDataDictionary, so no validation
            // state or view data carries over between renders.
            var viewContext = new ViewContext(
                actionContext,
                viewEngineResult,
                new ViewDataDictionary<TModel>(_modelMetadataProvider, new ModelStateDictionary())
                {
                    Model = model
                },
                new TempDataDictionary(actionContext.HttpContext, _tempDataProvider),
                sw,
                new HtmlHelperOptions()
            );
            await viewEngineResult.RenderAsync(viewContext);
            // Flushes the writer so the returned string holds everything the view wrote.
            await sw.FlushAsync();
            return sw.ToString();
        }

        public async Task<string> RenderAsync<TModel>(string viewPath, TModel model, bool partial = false)
        {
            return await this.RenderAsync(viewPath, model , this._actionContext, partial);
        }

        private IView FindView(string viewPath, bool partial, ActionContext actionContext)
        {
            bool IsMainPage = !partial;
            // GetView with a null executing path succeeds for app-relative paths such as
            // "~/Views/UpdateView.cshtml".
            var getViewResult = _viewEngine.GetView(null, viewPath, IsMainPage);
            if (getViewResult.Success)
            {
                return getViewResult.View;
            }
            // FindView resolves bare names such as "AlfaView" against the engine's view locations
            // for the given action context.
            var findViewResult = _viewEngine.FindView(actionContext, viewPath, IsMainPage);
            if (findViewResult.Success)
            {
                return findViewResult.View;
            }
            // On failure, the exception lists the locations searched by both lookups, one per
            // line, after the header line.
            var searchedLocations = getViewResult.SearchedLocations.Concat(findViewResult.SearchedLocations);
            var errorMessage = string.Join(
                Environment.NewLine,
                new[] { $"Unable to find view '{viewPath}'. The following locations were searched:" }.Concat(searchedLocations)); ;

            throw new InvalidOperationException(errorMessage);
        }
    }
}

/*
 * Renders a script view to a string and returns only the JavaScript between two delimiters. The
 * model is wrapped in a DynamicScriptModel that carries the delimiters, so the view can write them
 * around its script. Missing or misordered delimiters throw InvalidOperationException.
 */
using MibeNor.ServiceProviders;
using TalleRia.Models;
using TalleRia.PresentationResponseConverters;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Threading.Tasks;

namespace TalleRia.Support
{
    internal class DynamicJScriptRenderer : IDynamicJavaScriptRenderer
    {
        private readonly ViewToStringRenderer _viewRender;
        private readonly IActionContextAccessor _actionContextAccessor;

        public DynamicJScriptRenderer(ViewToStringRenderer viewRender, IActionContextAccessor actionContextAccessor)
        {
            _viewRender = viewRender;
            _actionContextAccessor = actionContextAccessor;
        }

        public async Task<string> RenderScript(string viewPath, object modelObj)
        {
            // A fresh GUID on each call makes it very unlikely that the delimiters also appear
            // inside the view's own text.
            string suffix = Guid.NewGuid().ToString("N"); //generated UUID without '-', i.e. like:"1bc3c7da43634c4bb91f9a1d12a60d02"
            string topDelimiter = "Top" + suffix;
            string bottomDelimiter = "Bottom" + suffix;

            DynamicScriptModel scriptModel = new()
            {
                TopDelimiter = topDelimiter,
                BottomDelimiter = bottomDelimiter,
                ModelObject = modelObj
            };
            string viewWithDelimiters = await _viewRender.RenderAsync(viewPath, scriptModel, true);

            // The search uses the first occurrence of the top delimiter.
            int startIndex = viewWithDelimiters.IndexOf(topDelimiter);
            if (startIndex < 0)
            {
                throw new InvalidOperationException("Script view content is incorrect.");
            }

            // The bottom delimiter is only recognized when "//" comes right before it, so the
            // extracted script ends just before that "//". For example, "TopX alert(1);//BottomX"
            // yields " alert(1);".
            int endIndex = viewWithDelimiters.IndexOf("//" + bottomDelimiter);
            if ((endIndex < 0) || (endIndex < startIndex))
            {
                throw new InvalidOperationException("Script view content is incorrect.");
            }

            startIndex += topDelimiter.Length; //now start on script
            int scriptLen = endIndex - startIndex;
            string jsScript = viewWithDelimiters.Substring(startIndex, scriptLen);
            return jsScript;
        }
    }
}

/*
 * Result filter that checks, after any result runs, whether it was an antiforgery validation
 * failure. If so, it reports an AntiforgeryValidationException through
 * ExceptionVisualizationHelper.
 */
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Mvc.Core.Infrastructure;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;

namespace ZalvaLix.Support
{
    public class ResultFilterAntiforgeryValidationFailed : IAlwaysRunResultFilter
    {

        private IAntiforgery _antiforgery;
        public ResultFilterAntiforgeryValidationFailed(IAntiforgery antiforgery)
        {
            _antiforgery = antiforgery;
        }

        public void OnResultExecuting(ResultExecutingContext context)
        {
        }

        /// <summary>
        /// As an always-run filter, it also sees results set by short-circuiting filters such as
        /// the antiforgery check.
        /// </summary>
        public void OnResultExecuted(ResultExecutedContext context)
        {
            var validationFailed = context.Result as IAntiforgeryValidationFailedResult;
            if (validationFailed != null)
            {
                var serviceProvider = context.HttpContext.RequestServices;
                // Resolved from the request services, so it must be registered in the container or
                // this call throws.
                ExceptionVisualizationHelper exceptionHelper = serviceProvider.GetRequiredService<ExceptionVisualizationHelper>();


                exceptionHelper.ReportException(context.HttpContext, new AntiforgeryValidationException(@"Antiforgery validation failed."));
            }
        }
    }
}

using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace TalriVio.Code.Filters;

/// <summary>
/// Development only filter
/// </summary>
public class DevelopmentOnlyFilter : Attribute, IResourceFilter
{
    /// <summary>
    /// On resource executing
    /// </summary>
    /// <param name="context">Context</param>
    public void OnResourceExecuting(ResourceExecutingContext context)
    {
        var env = context.HttpContext.RequestServices.GetService<IWebHostEnvironment>();

        if (env.IsDevelopment() == false)
        {
            context.Result = new NotFoundResult();
        }
    }

    /// <summary>
    /// On resource executed
    /// </summary>
    /// <param name="context">Context</param>
    public void OnResourceExecuted(ResourceExecutedContext context)
    {
        // not used for anything
    }
}

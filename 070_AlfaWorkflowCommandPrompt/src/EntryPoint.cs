/*
 * Builds a standalone Windows app service scope named after the executing assembly, then resolves
 * the workflow prompt manager from it. ExecuteMain's return value becomes the process exit code,
 * and the scope is disposed when Main returns.
 */
using Microsoft.Extensions.DependencyInjection;
using PrideRen.Infrastructure;
using System.Reflection;

namespace AlfaWorkflowCommandPrompt
{
    class EntryPoint
    {
        static int Main(string[] args)
        {
            using (IServiceScope scope = PresentationServicesBuilder.CreateStandaloneWindowsAppScope<WorkflowCommandPromptManager>(Assembly.GetExecutingAssembly().GetName().Name))
            {
                WorkflowCommandPromptManager manager = scope.ServiceProvider.GetRequiredService<WorkflowCommandPromptManager>();
                return manager.ExecuteMain(args);
            }
        }
    }
}

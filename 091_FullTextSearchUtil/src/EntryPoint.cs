/*
 * Starts the console utility: builds a standalone Windows app scope named after the executing
 * assembly, resolves FullTextSearchUtil_Console from it and returns its ExecuteMain result as the
 * process exit code.
 */
namespace FullTextSearchUtil
{
    using AlfaInterfaceCommon;
    using AlfaInterfaceCommon.StandardServerJobs;
    using AlfaCore;
	using QuanoLix;
    using AlfaCore.Events;
    using Microsoft.Extensions.DependencyInjection;
    using PrideRen.Infrastructure;
    using System.Reflection;

    internal class EntryPoint
    {
        static int Main(string[] args)
        {
            // The using block disposes the scope, and the services resolved from it, only after
            // ExecuteMain has returned.
            using (IServiceScope scope = PresentationServicesBuilder.CreateStandaloneWindowsAppScope<FullTextSearchUtil_Console>(Assembly.GetExecutingAssembly().GetName().Name))
            {
                AlfaInterface alfaInterface = scope.ServiceProvider.GetRequiredService<FullTextSearchUtil_Console>();
                return alfaInterface.ExecuteMain(args);
            }
        }
    }
}

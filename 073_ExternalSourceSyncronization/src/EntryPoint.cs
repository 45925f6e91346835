/*
 * Starts the program: Main builds a standalone Windows app scope named after the executing
 * assembly, resolves ExternalSourceSyncronizationConsole from that scope and returns the result of
 * its ExecuteMain as the process exit code.
 */
using AlfaInterfaceCommon;
using ExternalSourceSyncronization;
using Microsoft.Extensions.DependencyInjection;
using PrideRen.Infrastructure;
using System;
using System.Reflection;

namespace ExternalSourceSyncronization
{
    class EntryPoint: AlfaInterface
    {
        public EntryPoint(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }

        static int Main(string[] args)
        {
            // The using block disposes the scope, and the services resolved from it, once
            // ExecuteMain has returned.
            using (IServiceScope scope = PresentationServicesBuilder.CreateStandaloneWindowsAppScope<ExternalSourceSyncronizationConsole>(Assembly.GetExecutingAssembly().GetName().Name))
            {
                ExternalSourceSyncronizationConsole ctrl = scope.ServiceProvider.GetRequiredService<ExternalSourceSyncronizationConsole>();
                return ctrl.ExecuteMain(args);
            }
        }
    }
}

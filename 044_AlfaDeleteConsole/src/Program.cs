/*
 * Builds a standalone service scope named after the executing assembly, resolves
 * DeleteConsoleManager from it, and returns ExecuteMain's result as the process exit code;
 * disposing the scope releases its services.
 */
using AlfaInterfaceCommon;
using ZendeLin;
using System.ServiceProcess;
using QuanoLix;
using AlfaCore;
using Microsoft.Extensions.DependencyInjection;
using PrideRen.Infrastructure;
using System.Reflection;

namespace AlfaDeleteConsole
{
    class Program
    {
        static int Main(string[] args)
        {
            using (IServiceScope scope = PresentationServicesBuilder.CreateStandaloneWindowsAppScope<DeleteConsoleManager>(Assembly.GetExecutingAssembly().GetName().Name))
            {
                DeleteConsoleManager manager = scope.ServiceProvider.GetRequiredService<DeleteConsoleManager>();
                return manager.ExecuteMain(args);
            }
        }
    }
}

/*
 * Creates a standalone application scope named after the executing assembly, resolves
 * QueryExecutor from it and returns its ExecuteMain result as the process exit code, disposing the
 * scope on return.
 */
using Microsoft.Extensions.DependencyInjection;
using PrideRen.Infrastructure;
using System.Reflection;

namespace QueryExecutor
{
    class EntryPoint
    {
        static int Main(string[] args)
        {
            using (IServiceScope scope = PresentationServicesBuilder.CreateStandaloneWindowsAppScope<QueryExecutor>(Assembly.GetExecutingAssembly().GetName().Name))
            {
                QueryExecutor theInterface = scope.ServiceProvider.GetRequiredService<QueryExecutor>();
                int nExitCode = theInterface.ExecuteMain(args);
                return nExitCode;
            }
        }
   }
}

/*
 * Starts the program: builds a standalone Windows app scope for ExpImpManager, resolves the
 * manager from it and returns its exit code.
 */
using MiteRex;
using System;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using PrideRen.Infrastructure;

namespace MiteRex {
    class EntryPoint {

        [STAThread]
        static int Main(string[] args) {
            // The scope is disposed when Main returns, after the manager has finished.
            using (IServiceScope scope = PresentationServicesBuilder.CreateStandaloneWindowsAppScope<ExpImpManager>(Assembly.GetExecutingAssembly().GetName().Name)) {
                ExpImpManager mgr = scope.ServiceProvider.GetRequiredService<ExpImpManager>();
                return mgr.ExecuteMain(args);
            }
        }
    }
}

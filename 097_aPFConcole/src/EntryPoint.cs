/*
 * Starts the console program: Main builds a standalone app scope named after the executing
 * assembly, resolves PublicationConsole from it and returns that object's ExecuteMain result as
 * the exit code.
 */
using AlfaInterfaceCommon;
using System;
using Microsoft.Extensions.DependencyInjection;
using PrideRen.Infrastructure;
using System.Reflection;

namespace aPFConcole {
	class EntryPoint : AlfaInterface {
		public EntryPoint(IServiceProvider serviceProvider) : base(serviceProvider) {
		}


        static Int32 Main(string[] args) {
			using (IServiceScope scope = PresentationServicesBuilder.CreateStandaloneWindowsAppScope<PublicationConsole>(Assembly.GetExecutingAssembly().GetName().Name)) {
				PublicationConsole exe = scope.ServiceProvider.GetRequiredService<PublicationConsole>();
				return exe.ExecuteMain(args);
			}
		}
	}
}

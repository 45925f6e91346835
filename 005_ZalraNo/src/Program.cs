using PrideRen.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;

namespace ZalraNo
{
    /// <summary> 
    /// The start class. 
    /// </summary> 
    static class Program
    {
        /// <summary> 
        /// The main entry point for the application. 
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Must run before any window is created; SetCompatibleTextRenderingDefault throws
            // afterwards.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            using IServiceScope scope = PresentationServicesBuilder.CreateStandaloneWindowsAppScope<ZalraNoForm>(Assembly.GetExecutingAssembly().GetName().Name!, null);
            // The scope is disposed only after Run returns, so its services outlive the main form.
            Application.Run(scope.ServiceProvider.GetRequiredService<ZalraNoForm>());
        }
    }
}

#region Using directives

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

#endregion Using directives

namespace MibeNor
{
    /// <summary>
    /// Specifies the interface for the objects being capable to initialize a particular set of services into a DependencyInjection collection container
    /// </summary>
    public interface IPresentationSessionManagerBuilder
    {
        /// <summary>
        /// Registers the services into a service collections
        /// </summary>
        /// <param name="services"></param>
        /// <param name="configuration"></param>
        void Build(IServiceCollection services, IConfiguration configuration, System.Action onUseNLogAction);
    }
}

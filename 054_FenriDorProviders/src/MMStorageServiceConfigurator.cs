/*
 * Provides a Build method that takes the service collection and configuration and registers
 * nothing.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace FenriDor.Providers
{
    public class MMStorageServiceConfigurator
    {
        public void Build(IServiceCollection services, IConfiguration configuration)
        {
        }
    }
}

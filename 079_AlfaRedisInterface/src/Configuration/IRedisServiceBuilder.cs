/*
 * Defines one step that registers services into a collection using application configuration.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
namespace AlfaRedisInterface.Configuration
{
    public interface IRedisServiceBuilder
    {
        void Build(IServiceCollection services, IConfiguration configuration);
    }
}

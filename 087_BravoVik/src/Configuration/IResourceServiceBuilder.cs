/*
 * Declares the single step that adds resource-service registrations to a dependency-injection
 * service collection, with the application configuration available to it.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace BravoVik.Configuration
{
    public interface IResourceServiceBuilder
    {
        void Build(IServiceCollection services, IConfiguration configuration); 
    }
}

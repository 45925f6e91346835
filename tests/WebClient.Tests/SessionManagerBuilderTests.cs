/*
 * Each builder type is resolved by name, created with Activator and asked to register its services
 * into a fresh ServiceCollection from an in-memory configuration. The tests then inspect the
 * registrations and the options resolved from them. BuildWith also checks that the builder invoked
 * the NLog callback it was given. Settings varies only whether the alias file key is present,
 * which decides whether the session options can be read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MibeNor;
using MibeNor.Model.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Xunit;

namespace WebClient.Tests
{
    /// <summary>
    /// The web client host (034) reads BriritorWebConfig:presentationSessionManagerBuilder, creates
    /// that builder by name and lets it register the presentation session manager with 058's
    /// presentation services. These tests run the builders the same way, without a repository.
    /// </summary>
    public class SessionManagerBuilderTests
    {
        /// <summary>
        /// Every configuration sets alias TEST and UseNLog true. The msfile path points into the
        /// temp folder and is not created here.
        /// </summary>
        private static IConfiguration Settings(bool withAliasFile)
        {
            var values = new Dictionary<string, string>
            {
                ["BriritorPresentationSessionServiceConfig:alias"] = "TEST",
                ["BriritorRuntimeConfig:UseNLog"] = "true",
            };
            if (withAliasFile)
                values["BriritorPresentationSessionServiceConfig:msfile"] = Path.Combine(Path.GetTempPath(), "no-such-briritorms.xml");
            return new ConfigurationBuilder().AddInMemoryCollection(values).Build();
        }

        /// <summary>
        /// Type.GetType needs an assembly-qualified name for types outside the calling assembly and
        /// the core library. A null result fails the assertion instead of surfacing later, and
        /// Activator needs a public parameterless constructor.
        /// </summary>
        private static ServiceCollection BuildWith(string builderTypeName, IConfiguration configuration)
        {
            // As 034's Configure.GetPresentationSessionManagerBuilder does it.
            var type = Type.GetType(builderTypeName);
            Assert.NotNull(type);
            var builder = Assert.IsAssignableFrom<IPresentationSessionManagerBuilder>(Activator.CreateInstance(type));
            var services = new ServiceCollection();
            bool nlogCallbackCalled = false;
            // The lambda only sets a local flag; the assertion below proves the builder called it
            // during Build.
            builder.Build(services, configuration, () => nlogCallbackCalled = true);
            Assert.True(nlogCallbackCalled);
            return services;
        }

        [Fact]
        public void IntegratedBuilder_registers_the_integrated_session_manager()
        {
            // The default builder that BriritorWebOptions names.
            var services = BuildWith(BriritorWebOptions.DefaultOptions.presentationSessionManagerBuilder, Settings(true));

            // When several descriptors register the same service, resolution returns the last one,
            // so the last IPresentationSessionManager descriptor is the one checked.
            var manager = services.Last(d => d.ServiceType == typeof(IPresentationSessionManager));
            Assert.Equal("QualeRex.Integrated.IntegratedPresentationSessionManager", manager.ImplementationType.FullName);
            Assert.Equal(ServiceLifetime.Singleton, manager.Lifetime);

            using var provider = services.BuildServiceProvider();
            // The integrated builder sets the Integrated runtime mode. Its session options carry
            // Runtime as the runtime files root and a session timeout.
            Assert.Equal(RuntimeMode.Integrated, provider.GetRequiredService<IOptions<BriritorRuntimeOptions>>().Value.ApplicationRuntimeMode);
            var sessionOptions = provider.GetRequiredService<IOptions<BriritorPresentationSessionServiceOptions>>().Value;
            Assert.Equal("Runtime", sessionOptions.runtimeFilesVirtualRoot);
            Assert.NotNull(sessionOptions.sessionTimeout);
        }

        [Fact]
        public void Session_options_without_an_alias_file_are_refused()
        {
            var services = BuildWith(BriritorWebOptions.DefaultOptions.presentationSessionManagerBuilder, Settings(false));
            using var provider = services.BuildServiceProvider();

            // Building the provider succeeds. The missing alias file only fails when the options
            // Value is read.
            var ex = Assert.Throws<InvalidOperationException>(() => provider.GetRequiredService<IOptions<BriritorPresentationSessionServiceOptions>>().Value);
            Assert.Equal("Briritor Alias File Path was not configured.", ex.Message);
        }

        [Fact]
        public void ExternalBuilder_registers_the_service_client_session_manager()
        {
            // The type name comes first, then the assembly name after the comma.
            var services = BuildWith("AlfaPsmPresentationInterfaceImpl.Services.ExternalPresentationSessionManagerServiceBuilder, AlfaPsmPresentationInterfaceImpl", Settings(true));

            var manager = services.Last(d => d.ServiceType == typeof(IPresentationSessionManager));
            // Only the implementation type's short name is compared here.
            Assert.Equal("ExternalPresentationSessionManagerService", manager.ImplementationType.Name);
            using var provider = services.BuildServiceProvider();
            // The external builder switches the runtime mode to Client.
            Assert.Equal(RuntimeMode.Client, provider.GetRequiredService<IOptions<BriritorRuntimeOptions>>().Value.ApplicationRuntimeMode);
        }
    }
}

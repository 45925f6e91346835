using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlfaCore;
using AlfaCore.Design;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PrideRen.Expand;
using PrideRen.Infrastructure;
using QuanoLix;
using Xunit;

namespace WebClient.Tests
{
    /// <summary>
    /// 058's presentation services load ZendeLin's services builder by name
    /// ("ZendeLin.ZendeLinServicesBuilder,ZendeLin"); it registers the factory of the Expand designers
    /// that the views resolve (AlfaView.PrepareExpandDesignerViewDef).
    /// </summary>
    public class ExpandDesignerFactoryTests
    {
        [Fact]
        public void Presentation_services_register_ZendeLins_expand_designer_factory()
        {
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["BriritorPresentationSessionServiceConfig:alias"] = "TEST",
                ["BriritorPresentationSessionServiceConfig:msfile"] = Path.Combine(Path.GetTempPath(), "no-such-briritorms.xml"),
            }).Build();
            var services = new ServiceCollection();
            PresentationServicesBuilder.BuildPresentationServices(services, configuration);

            var registration = services.Last(d => d.ServiceType == typeof(IExpandDesignerFactory));
            Assert.Equal(ServiceLifetime.Singleton, registration.Lifetime);
            using var provider = services.BuildServiceProvider();
            var factory = provider.GetRequiredService<IExpandDesignerFactory>();
            Assert.Equal("ZendeLin.Expand.ExpandDesignerFactory", factory.GetType().FullName);
            Assert.Same(factory, provider.GetRequiredService<IExpandDesignerFactory>());
        }

        [Fact]
        public void A_designer_type_without_an_expand_designer_is_refused()
        {
            // Users, Mandate and the other admin designers have no Expand designer: the factory
            // throws instead of handing back no designer.
            Assert.Throws<AlfaSystemException>(() => ZendeLin.Expand.ExpandDesignerFactory.CreateDesigner(null, ExpandModule.Designers.Users));
        }
    }
}

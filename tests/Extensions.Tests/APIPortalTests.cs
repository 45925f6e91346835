using System;
using AlfaCore;
using Briritor.Extensions.APIPortalInterface;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 011: the API Portal's import step, found as the engine finds the import handler of the
    /// extension APIP, refreshes the synchronized services through the portal's service-registry
    /// manager, which stops with the name of the configuration it lacks before it calls the portal.
    /// </summary>
    public class APIPortalTests
    {
        [Fact]
        public void ServiceRefreshStopsNamingTheMissingPortalConfiguration()
        {
            var host = new ExtensionHost();
            host.DefineExtension(AlfaExtensions.APIP, typeof(APIPortalManager).Assembly);
            AlfaExecutable handler = host.Extensions.CreateCodeHandler<AlfaExecutable>(AlfaExtensions.APIP, "ADIF_ImportHandler", "");
            var import = new LoggedImport(host.MS);
            import.SetContext(host.MS.Context);

            var ex = Assert.ThrowsAny<Exception>(() =>
                ExtensionHost.CallJob(handler, "ADIF_ImportHandler", "OnProcess", import, new ADIF_ImportEntry(new ADIF_ImportScheme { Name = "API Portal services" })));
            Assert.Contains("APIPortalConfig", ex.Message);
        }
    }
}

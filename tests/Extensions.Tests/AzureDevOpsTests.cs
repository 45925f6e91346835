using System;
using AlfaCore;
using AzureDevOpsInterface;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 016: the Azure DevOps import handler, found as the engine finds the import handler of the
    /// extension ADO, reads the scheme's execution instructions and stops with the name of the
    /// configuration it lacks before it calls the service.
    /// </summary>
    public class AzureDevOpsTests
    {
        /// <summary>An import of the given scheme, as the ADIF run starts it.</summary>
        private class SchemeImport : ADIF_Import
        {
            public SchemeImport(ADIF_ImportScheme aScheme)
            {
                scheme = aScheme;
            }
        }

        [Fact]
        public void ImportStopsNamingTheMissingAzureDevOpsConfiguration()
        {
            var host = new ExtensionHost();
            host.DefineExtension(AlfaExtensions.ADO, typeof(ADO_ADIF_ImportHandler).Assembly);
            AlfaExecutable handler = host.Extensions.CreateCodeHandler<AlfaExecutable>(AlfaExtensions.ADO, "ADIF_ImportHandler", "");
            var scheme = new ADIF_ImportScheme { Name = "Azure DevOps import", ExecutionInstructions = "{\"DatabaseConnection\":\"ADO1\"}" };
            var importSet = new ADIF_XmlImportSet(scheme) { ImportFile = "ado.json" };

            var ex = Assert.ThrowsAny<Exception>(() =>
                ExtensionHost.CallJob(handler, "ADIF_ImportHandler", "OnGetImportData", new SchemeImport(scheme), importSet, "."));
            Assert.Contains("AzureDevOpsConfig", ex.Message);
        }
    }
}

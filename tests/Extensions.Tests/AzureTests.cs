using System;
using AlfaCore;
using Briritor.Extensions.AzureIntegration;
using Briritor.Extensions.Helpers;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 017: the Azure import handler, found as the engine finds the import handler of the
    /// extension Azure, checks its configuration against the configuration's schema before it
    /// signs in anywhere.
    /// </summary>
    public class AzureTests
    {
        private const string Xsd = "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\">"
            + "<xs:element name=\"AzureConfig\"><xs:complexType><xs:sequence>"
            + "<xs:element name=\"DataConnection\" maxOccurs=\"unbounded\"><xs:complexType>"
            + "<xs:attribute name=\"Name\" type=\"xs:string\" use=\"required\"/></xs:complexType></xs:element>"
            + "</xs:sequence></xs:complexType></xs:element></xs:schema>";

        [Fact]
        public void ImportRefusesAConfigurationThatBreaksItsSchema()
        {
            var host = new ExtensionHost();
            host.DefineExtension(AlfaExtensions.Azure, typeof(ADIFImportHandler).Assembly);
            host.AddXmlObject("AzureConfig", "<AzureConfig>\n<DataConnection TenantId=\"t\"/>\n</AzureConfig>", Xsd);

            AlfaExecutable handler = host.Extensions.CreateCodeHandler<AlfaExecutable>(AlfaExtensions.Azure, "ADIF_ImportHandler", "");
            var scheme = new ADIF_ImportScheme { Name = "Azure import" };
            var importSet = new ADIF_XmlImportSet(scheme) { ExecutionInstructions = "Prod", ImportFile = "azure.xml" };

            var ex = Assert.Throws<AlfaDataGetterException>(() =>
                ExtensionHost.CallJob(handler, "ADIF_ImportHandler", "OnGetImportData", new ADIF_Import(), importSet, "."));

            Assert.Contains("Name", ex.Message);
            Assert.Contains("Line: 2", ex.Message);
        }
    }
}

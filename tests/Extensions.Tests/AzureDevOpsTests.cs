using System;
using AlfaCore;
using AzureDevOpsInterface;
using Briritor.Extensions.AzureDevOpsInterface;
using PrideRen;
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

        /// <summary>
        /// The import assistant's resource filter list, as its view's code handler fills it for a
        /// scheme without saved instructions: the two filter columns and no resource, and the views
        /// above the list are rescanned after its events.
        /// </summary>
        [Fact]
        public void AssistantsResourceFiltersOfANewSchemeAreEmptyAndRescanTheirParents()
        {
            var host = new ExtensionHost();
            AlfaCodeHandler_AutoMethods handler = host.EditorHandler(typeof(AzureDevOps_Import_ADIFAssistantHandler));
            var filters = new AlfaPresentationDataSet { RescanParent = false };

            handler.Execute(host.MS.Context, "OnGetPresentationData", new object[] { filters });

            Assert.Equal(0, filters.DataSet.Count);
            Assert.Equal(0, filters.DataSet.GetColIndex("ResourceName"));
            Assert.Equal(1, filters.DataSet.GetColIndex("InputType"));
            Assert.True(filters.MustRescanParentViews(new PresentationEvent()));
        }

        /// <summary>A failed export answer with an empty body is an error, not a completed export.</summary>
        [Fact]
        public void FailedResponseWithEmptyBodyIsAnError()
        {
            var response = new Briritor.Extensions.APIIntegration.APIResponseInfo();
            response.Responses.Add(new Briritor.Extensions.APIIntegration.ResponseInfo { Response = new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.InternalServerError) { Content = new System.Net.Http.StringContent("") } });

            Assert.True(Briritor.Extensions.AzureDevOpsInterface.Utility.CheckError(response).HasError);
        }
    }
}

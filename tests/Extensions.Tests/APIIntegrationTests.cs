using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using AlfaCore;
using Briritor.Extensions.APIIntegration;
using Microsoft.OpenApi.Models;
using PrideRen;
using QuanoLix;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 010: the REST API integration import handler, found as ADIF finds a scheme's code (the
    /// scheme's assembly and class), writes into the import's log that the scheme's instructions
    /// name no database connection, and calls no service.
    /// </summary>
    public class APIIntegrationTests
    {
        /// <summary>An import of the given scheme with its session log, as the ADIF run starts it.</summary>
        private class LoggedSchemeImport : ADIF_Import
        {
            public LoggedSchemeImport(AlfaModelSource aMS, ADIF_ImportScheme aScheme)
            {
                scheme = aScheme;
                logWriter = new ADIF_LogWriter(aMS, null, Arguments);
                logWriter.Open();
            }
        }

        [Fact]
        public void ImportWithoutDatabaseConnectionIsLoggedAndStops()
        {
            var host = new ExtensionHost();
            host.MS.AssemblyManager.AddAssembly(typeof(GAI_ADIF_ImportHandler).Assembly);
            var scheme = new ADIF_ImportScheme { Name = "REST import", ExecutionInstructions = "{\"APIExecInfo\":null}" };
            AlfaExecutable handler = (AlfaExecutable)System.Activator.CreateInstance(host.MS.AssemblyManager.GetClass(
                typeof(GAI_ADIF_ImportHandler).Assembly.GetName().Name, typeof(GAI_ADIF_ImportHandler).FullName));
            handler.SetContext(host.MS.Context);
            var import = new LoggedSchemeImport(host.MS, scheme);

            ExtensionHost.CallJob(handler, "ADIF_ImportHandler", "OnGetImportData", import, new ADIF_XmlImportSet(scheme) { ImportFile = "rest.json" }, ".");

            Assert.Contains(import.LogWriter.Errors, e => e.Contains("doesn't exist"));
        }

        /// <summary>The sample of an allOf schema holds the properties of every member.</summary>
        [Fact]
        public void AllOfSampleHoldsEveryMember()
        {
            var schema = new OpenApiSchema { AllOf = new List<OpenApiSchema>
            {
                new OpenApiSchema { Type = "object", Properties = new Dictionary<string, OpenApiSchema> { ["id"] = new OpenApiSchema { Type = "integer" } } },
                new OpenApiSchema { Type = "object", Properties = new Dictionary<string, OpenApiSchema> { ["name"] = new OpenApiSchema { Type = "string" } } }
            } };

            var sample = RestNode.Generate(schema).Item1;

            Assert.NotNull(sample["id"]);
            Assert.NotNull(sample["name"]);
        }

        /// <summary>An OAuth2 token URL without a query string is taken as it is.</summary>
        [Fact]
        public void TokenRequestFromOASKeepsAPlainTokenUrl()
        {
            var scheme = new OpenApiSecurityScheme { Type = SecuritySchemeType.OAuth2, Flows = new OpenApiOAuthFlows { AuthorizationCode = new OpenApiOAuthFlow
            {
                AuthorizationUrl = new System.Uri("https://auth.example.com/authorize?client_id=app"),
                TokenUrl = new System.Uri("https://auth.example.com/token")
            } } };
            var oas = new OpenApiDocument { SecurityRequirements = new List<OpenApiSecurityRequirement> { new OpenApiSecurityRequirement { [scheme] = new List<string>() } } };

            Assert.Equal("https://auth.example.com/token", RestApiManager.GetOAuth2TokenRequestFromOAS(oas).Url);
        }

        /// <summary>A failed response with an empty body is an error, named by its status.</summary>
        [Fact]
        public void FailedResponseWithEmptyBodyIsAnError()
        {
            var response = new APIResponseInfo();
            response.Responses.Add(new ResponseInfo { Response = new HttpResponseMessage(HttpStatusCode.InternalServerError) { Content = new StringContent("") } });

            GAIError error = RestApiUtilityManager.CheckError(response);

            Assert.True(error.HasError);
            Assert.Equal("InternalServerError", error.HttpError.Message);
        }

        /// <summary>
        /// Cancelling the REST import assistant, as its view's code handler runs it, ends the
        /// in-memory transaction that entering it started.
        /// </summary>
        [Fact]
        public void CancellingTheAssistantEndsItsTransaction()
        {
            var host = new ExtensionHost();
            AlfaCodeHandler_AutoMethods handler = host.EditorHandler(typeof(RESTImport_ADIFAssistantHandler));
            var view = new AlfaView(host.MS, new AlfaViewDef(), "1");
            view.Globals["ASSISTANT_OWNER"] = new ADIF_ImportScheme { Name = "REST import" };

            handler.Execute(host.MS.Context, "OnEnterView", new object[] { view });
            Assert.NotNull(host.MS.GetActiveTransaction());
            handler.Execute(host.MS.Context, "OnExitView", new object[] { view, false });

            Assert.Null(host.MS.GetActiveTransaction());
        }
    }
}

/*
 * Holds two JIRA integration checks. The first defines the JIRA extension against a
 * LocalHttpService that answers every request with 401 and an error body, gets the import handler
 * through the extension manager and calls its OnGetImportData job; the job must throw
 * AlfaDataGetterException with the server's message, after a first request to the project
 * endpoint. The second writes a bulk-create reply to a temp file and checks the unmarshalled issue
 * and error.
 */
using System;
using System.IO;
using System.Linq;
using AlfaCore;
using Briritor.Extensions.Helpers;
using Briritor.Extensions.JIRAIntegration;
using Briritor.Extensions.JIRAIntegration.Data.Unmarshallers;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 024: the JIRA import handler, found as the engine finds the import handler of the
    /// extension JIRA, asks the selected data connection's server for its projects and stops the
    /// import with the server's answer when the server refuses it; a bulk-create answer gives the
    /// elements the server failed.
    /// </summary>
    public class JiraTests
    {
        /// <summary>
        /// A schema that declares only the root element, stored with the configuration XML object.
        /// </summary>
        private const string Xsd = "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element name=\"JIRAIntegrationConfig\"/></xs:schema>";

        /// <summary>An import whose session log the handler writes to, as the ADIF run gives it.</summary>
        private class LoggedImport : ADIF_Import
        {
            /// <summary>
            /// Sets the inherited logWriter, so that the handler has a writer for its session log
            /// during OnGetImportData.
            /// </summary>
            public LoggedImport(AlfaModelSource aMS)
            {
                logWriter = new ADIF_LogWriter(aMS, null, Arguments);
            }
        }

        [Fact]
        public void ImportStopsWithTheServersAnswerWhenTheProjectsAreRefused()
        {
            using (var service = new LocalHttpService(r => (401, "{\"errorMessages\":[\"Login required\"]}")))
            {
                var host = new ExtensionHost();
                host.DefineExtension(AlfaExtensions.JIRA, typeof(ADIFImportHandler).Assembly);
                // ServerUrl is the local service's base URL without its trailing slash; the
                // scheme's ExecutionInstructions below pick this connection by its name, Jira1.
                host.AddXmlObject("JIRAIntegrationConfig",
                    "<JIRAIntegrationConfig><DataConnections>"
                    + "<DataConnection Name=\"Jira1\" MajorVersion=\"8\" ServerUrl=\"" + service.BaseUrl.TrimEnd('/') + "\" Username=\"reader\" Password=\"pw\" IsActive=\"true\" Proxy=\"none\"></DataConnection>"
                    + "</DataConnections></JIRAIntegrationConfig>", Xsd);

                AlfaExecutable handler = host.Extensions.CreateCodeHandler<AlfaExecutable>(AlfaExtensions.JIRA, "ADIF_ImportHandler", "");
                var scheme = new ADIF_ImportScheme { Name = "JIRA import", ExecutionInstructions = "{\"DataConnection\":\"Jira1\"}" };
                var importSet = new ADIF_XmlImportSet(scheme) { ImportFile = "jira.xml" };
                // A unique directory ending in a separator, passed to the job as its working
                // directory and deleted with its contents in finally.
                string dir = Path.Combine(Path.GetTempPath(), "jira" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
                Directory.CreateDirectory(dir);
                try
                {
                    var ex = Assert.Throws<AlfaDataGetterException>(() =>
                        ExtensionHost.CallJob(handler, "ADIF_ImportHandler", "OnGetImportData", new LoggedImport(host.MS), importSet, dir));

                    Assert.Contains("Login required", ex.Message);
                }
                finally
                {
                    Directory.Delete(dir, true);
                }
                // Checked after the throw: the handler did reach the server, and its first request
                // asked for the project list.
                Assert.StartsWith("/rest/api/2/project", service.RequestUrls.First());
            }
        }

        [Fact]
        public void BulkCreateAnswerGivesItsFailedElements()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "{\"issues\":[{\"id\":\"10000\",\"key\":\"ED-24\"}],\"errors\":[{\"status\":400,"
                + "\"elementErrors\":{\"errorMessages\":[],\"errors\":{\"issuetype\":\"The issue type selected is invalid.\"}},\"failedElementNumber\":1}]}");
            try
            {
                var response = new CreateIssuesBulkUnmarshaller().Unmarshall(file);

                // The single error's elementErrors object, with one issuetype message, must come
                // out as that one message.
                var error = Assert.Single(response.Errors);
                Assert.Equal(1, error.FailedElementNumber);
                Assert.Equal(new[] { "The issue type selected is invalid." }, error.ElementErrors);
                Assert.Equal("ED-24", Assert.Single(response.Issues).Key);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}

using System.IO;
using System.Linq;
using AlfaCore;
using QuanoLix;
using Briritor.Extensions.CommandCentralDataImport.Data.CommandCentralModels;
using Briritor.Extensions.CommandCentralDataImport.Data.Unmarshallers;
using Briritor.Extensions.CommandCentralDataImport.Handlers.Assistants;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 020: the Command Central import assistant, started as the engine's assistant manager starts it (the
    /// assistant's editor view names the handler), asks before it rewrites a scheme that already
    /// holds import sets, and starts a new scheme without asking.
    /// </summary>
    public class CommandCentralTests
    {
        [Fact]
        public void AssistantAsksBeforeItRewritesAnExistingScheme()
        {
            var host = new ExtensionHost();
            var scheme = new ADIF_ImportScheme { Name = "Command Central import" };
            Assert.NotEqual(AppError.Warning, host.StartAssistant("CommandCentralImport_Assistant", typeof(ADIF_CommandCentralImportAssistantHandler), scheme).Error);

            scheme.Items.Add(new ADIF_XmlImportSet(scheme) { ImportFile = "data.json" });
            ErrorState state = host.StartAssistant("CommandCentralImport_Assistant", typeof(ADIF_CommandCentralImportAssistantHandler), scheme);

            Assert.Equal(AppError.Warning, state.Error);
            Assert.Contains("Command Central", state.Message);
        }

        /// <summary>
        /// A page holding one runtime component gives it as a single object: the component is
        /// read and the next-page link after it still is.
        /// </summary>
        [Fact]
        public void RuntimeComponentsPageWithOneComponentKeepsItsNextPageLink()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "{\"runtimeComponentInfos\":{\"runtimeComponentInfo\":{\"id\":\"c1\",\"displayName\":\"IS\",\"nodeAlias\":\"n1\"}},"
                + "\"atom.link\":{\"@rel\":\"next\",\"@href\":\"https://cce:8091/cce/inventory/components?start=50&size=50\"}}");
            try
            {
                var response = new ListOfRuntimeComponentsJsonUnmarshaller().Unmarshall(file);

                Assert.Single(response.Data);
                Assert.True(response.NextPageAvailable);
                Assert.Equal(50, response.NextStartPage);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Each platform of a platform-list page is in the response, as the platform importer reads it.
        /// </summary>
        [Fact]
        public void PlatformsPageGivesItsPlatforms()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "{\"platformInfos\":{\"platformInfo\":[{\"nodeAlias\":\"n1\",\"code\":\"LNXAMD64\"},{\"nodeAlias\":\"n2\",\"code\":\"W64\"}]}}");
            try
            {
                var response = new ListOfPlatformsJsonUnmarshaller().Unmarshall(file);

                Assert.Equal(new[] { "n1", "n2" }, response.Data.Cast<Platform>().Select(p => p.NodeAlias));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}

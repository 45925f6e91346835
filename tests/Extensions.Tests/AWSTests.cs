using AlfaCore;
using QuanoLix;
using Briritor.Extensions.AWSDataGetter.Handlers.Assistants;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 015: the AWS import assistant, started as the engine's assistant manager starts it (the
    /// assistant's editor view names the handler), asks before it rewrites a scheme that already
    /// holds import sets, and starts a new scheme without asking.
    /// </summary>
    public class AWSTests
    {
        [Fact]
        public void AssistantAsksBeforeItRewritesAnExistingScheme()
        {
            var host = new ExtensionHost();
            var scheme = new ADIF_ImportScheme { Name = "AWS import" };
            Assert.NotEqual(AppError.Warning, host.StartAssistant("AWSImport_Assistant", typeof(ADIF_AWSImportAssistantHandler), scheme).Error);

            scheme.Items.Add(new ADIF_XmlImportSet(scheme) { ImportFile = "data.json" });
            ErrorState state = host.StartAssistant("AWSImport_Assistant", typeof(ADIF_AWSImportAssistantHandler), scheme);

            Assert.Equal(AppError.Warning, state.Error);
            Assert.Contains("AWS", state.Message);
        }
    }
}

using AlfaCore;
using QuanoLix;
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
    }
}

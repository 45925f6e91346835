using AlfaCore;
using QuanoLix;
using Briritor.Extensions.Apptio;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 012: the Apptio import assistant, started as the engine's assistant manager starts it (the
    /// assistant's editor view names the handler), asks before it rewrites a scheme that already
    /// holds import sets, and starts a new scheme without asking.
    /// </summary>
    public class ApptioTests
    {
        [Fact]
        public void AssistantAsksBeforeItRewritesAnExistingScheme()
        {
            var host = new ExtensionHost();
            var scheme = new ADIF_ImportScheme { Name = "Apptio import" };
            Assert.NotEqual(AppError.Warning, host.StartAssistant("ApptioImport_Assistant", typeof(ApptioImportAssistantHandler), scheme).Error);

            scheme.Items.Add(new ADIF_XmlImportSet(scheme) { ImportFile = "data.json" });
            ErrorState state = host.StartAssistant("ApptioImport_Assistant", typeof(ApptioImportAssistantHandler), scheme);

            Assert.Equal(AppError.Warning, state.Error);
            Assert.Contains("Apptio", state.Message);
        }

        /// <summary>
        /// The project settings read from Apptio are stored on the data connection as XML and read
        /// back for every export; the available time periods come back whole.
        /// </summary>
        [Fact]
        public void ProjectSettingsKeepTheirTimePeriodsThroughTheStoredXml()
        {
            var settings = new ApptioProjectSettings { DefaultTimePeriod = "Jan 2024", AvailableTimePeriods = new System.Collections.Generic.List<string> { "Jan 2024", "Feb 2024" } };

            string xml = XmlSerializableUtils.SerializeToXml(settings, System.Text.Encoding.UTF8);
            ApptioProjectSettings read = XmlSerializableUtils.DeserializeFromXml<ApptioProjectSettings>(xml);

            Assert.Equal(new[] { "Jan 2024", "Feb 2024" }, read.AvailableTimePeriods);
        }
    }
}

using System;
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

        /// <summary>A connector that reads the period to query as the table and report reads do.</summary>
        private class PeriodReader : ApptioConnector
        {
            public PeriodReader(IAlfaContext aCntx, AlfaReference aDbCon) : base(aCntx, aDbCon) { }

            public string ReadPeriod(AlfaReference aDbCon, string aPeriod)
            {
                return GetDefaultTimePeriod(aDbCon, aPeriod, out string sMsg);
            }
        }

        /// <summary>
        /// A requested period that the project does not offer gives no period to query (the
        /// callers' blank check), while an offered one is taken as it is.
        /// </summary>
        [Fact]
        public void PeriodTheProjectLacksGivesNoPeriod()
        {
            var host = new ExtensionHost();
            var dbCon = new AlfaClass("ApptioConnection", 2001);
            dbCon.AddProperty(new AlfaProperty("DataTransferName", AlfaValueType.String, false));
            dbCon.AddProperty(new AlfaProperty("ProjectSettings", AlfaValueType.Text, false));
            dbCon.AddProperty(new AlfaProperty("LAST_UPDATE", AlfaValueType.DateTime, false));
            dbCon.CreateGlobalProperties();
            host.MS.Classes.Add(dbCon);
            AlfaInstance con = host.MS.CreateTmpInstance(dbCon);
            var settings = new ApptioProjectSettings { DefaultTimePeriod = "Jan 2024", AvailableTimePeriods = new System.Collections.Generic.List<string> { "Jan 2024", "Feb 2024" } };
            con.PutValue("ProjectSettings", XmlSerializableUtils.SerializeToXml(settings, System.Text.Encoding.UTF8));
            con.PutValue("LAST_UPDATE", DateTime.Now);
            var reader = new PeriodReader(host.MS.Context, con.Reference);

            Assert.Equal("Feb 2024", reader.ReadPeriod(con.Reference, "Feb 2024"));
            Assert.True(string.IsNullOrWhiteSpace(reader.ReadPeriod(con.Reference, "Mar 2024")));
        }
    }
}

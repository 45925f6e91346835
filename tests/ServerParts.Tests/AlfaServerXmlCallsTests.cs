using System.IO;
using System.Xml;
using AlfaCore;
using QuanoLix.Cryptography;
using Xunit;

namespace ServerParts.Tests
{
    /// <summary>
    /// The server's XML calls that 069's web services hand on: a server that has not started
    /// (or was refused at its start, e.g. for want of a licence) answers none of them.
    /// </summary>
    public class AlfaServerXmlCallsTests
    {
        [Fact]
        public void AServerThatIsNotReadyRefusesQueries()
        {
            AlfaServer.IsServerReady = false;
            AlfaServer server = new AlfaServer(null);

            AlfaCoreException ex = Assert.Throws<AlfaCoreException>(() => server.XmlGetDataSet("user", "pwd", "", "BRIRITOR_QUERY_400 SELECT NAME FROM APPLICATION"));

            Assert.Contains("not ready", ex.Message);
        }

        [Fact]
        public void AnImportExportRequestComesBackWithTheServersRefusal()
        {
            AlfaServer.IsServerReady = false;
            AlfaServer server = new AlfaServer(null);

            // as 069's XmlImportExport.XmlExportADIF sends it: the request XML, the password encrypted
            AlfaServerImpExpRequest sent = new AlfaServerImpExpRequest { UserName = "user", ADIFScheme = "ExportApplications", Args = "a=1" };
            sent.Password = AlfaSymmetricCryptographyManager.EncryptDataToString("pwd", "", false);
            AlfaServerImpExpRequest request = new AlfaServerImpExpRequest();
            request.CreateFromString(sent.GetXmlString());

            AlfaServerImpExpRequest answer = new AlfaServerImpExpRequest();
            answer.CreateFromString(server.XmlExportADIF(request).GetXmlString());

            Assert.Contains("not ready", answer.Error);
            Assert.Equal("ExportApplications", answer.ADIFScheme);
            Assert.Equal("", answer.XmlData);
        }

        [Fact]
        public void AnUpdateInstanceThatNamesNeitherClassNorQueryIsRefused()
        {
            // as XmlUpdateData hands the caller's XML on to the engine's data update
            AlfaDataUpdate update = new AlfaDataUpdate(new AlfaModelSource(true));
            update.Init();

            AlfaCoreException ex = Assert.Throws<AlfaCoreException>(() => update.ReadXml(new XmlTextReader(new StringReader("<AlfaDataUpdate><UpdateInstance Guid=\"G1\"/></AlfaDataUpdate>"))));

            Assert.Contains("class or a query", ex.Message);
        }
    }
}

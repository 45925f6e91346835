using AlfaCore;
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
    }
}

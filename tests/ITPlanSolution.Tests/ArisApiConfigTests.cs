using QuanoLix;
using Xunit;

namespace ITPlanSolution.Tests
{
    /// <summary>
    /// The ARIS configuration is saved as its XML and read back from it.
    /// </summary>
    public class ArisApiConfigTests
    {
        [Fact]
        public void AConnectionsAuthorizationSurvivesASaveAndReload()
        {
            ArisApiConfig config = ArisApiConfig.GetConfig(
                "<ArisApiConfig active=\"true\"><ArisApiConnection name=\"Prod\" service=\"http://aris.local/\" authorization=\"abc\" /></ArisApiConfig>");

            ArisApiConfig reloaded = ArisApiConfig.GetConfig(XmlSerializableUtils.WriteXml(config));

            Assert.Equal("abc", reloaded.FindConnection("Prod").Authorization);
        }
    }
}

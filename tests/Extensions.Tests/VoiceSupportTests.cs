/*
 * Sets up an extension host with the ExtensionManager object and the two voice configuration
 * objects, then asks VoiceSupportManager for the CHAT_BOT usage. The expected usage takes the URL
 * of the active en-US endpoint, not the inactive one listed first, and the key and timeout from
 * the Info element. Dictation, which the configuration does not name, gives null.
 */
using System.Globalization;
using System.Threading;
using AlfaCore;
using AlfaCore.Voice;
using Briritor.Extensions.Core.ChatBot.Speech;
using Xunit;

namespace Extensions.Tests
{
    /// <summary>
    /// 021: the core's voice support finds the extension's voice support handler through the
    /// extension definition (ExtensionManager: AlfaInDev in Briritor.Extensions.Core) and gets a
    /// usage's endpoint, key and timeout from the extension's two configuration objects.
    /// </summary>
    public class VoiceSupportTests
    {
        [Fact]
        public void VoiceSupportGivesTheActiveEndpointOfAConfiguredUsage()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Both endpoints are given for the en-US locale, so the thread runs under en-US;
            // finally restores the previous culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                var host = new ExtensionHost();
                // Registers the assembly of VoiceSupportConfig, the Briritor.Extensions.Core
                // assembly that the ExtensionManager entry names for AlfaInDev.
                host.MS.AssemblyManager.AddAssembly(typeof(VoiceSupportConfig).Assembly);
                host.AddXmlObject("ExtensionManager", "<ExtensionManager><Extension Name=\"AlfaInDev\" Assembly=\"Briritor.Extensions.Core\"/></ExtensionManager>");
                host.AddXmlObject("AlfaVoiceIntegrationConfig",
                    "<AlfaVoiceIntegrationConfig><Info SubscriptionKey=\"key1\" Region=\"westeurope\"><Usage Type=\"CHAT_BOT\" Timeout=\"30\"/></Info></AlfaVoiceIntegrationConfig>");
                host.AddXmlObject("AlfaVoiceIntegrationData",
                    "<AlfaVoiceIntegrationData><Endpoints>"
                    + "<Endpoint IsActive=\"false\" Locale=\"en-US\"><Url UsageType=\"CHAT_BOT\">wss://old</Url></Endpoint>"
                    + "<Endpoint IsActive=\"true\" Locale=\"en-US\"><Url UsageType=\"CHAT_BOT\">wss://chat</Url></Endpoint>"
                    + "</Endpoints></AlfaVoiceIntegrationData>");

                var voice = new VoiceSupportManager(host.MS);
                VoiceSupportManager.VoiceUsage usage = voice.GetUsage(VoiceSupportManager.UsageType.CHAT_BOT);

                Assert.Equal("wss://chat", usage.Url);
                Assert.Equal("key1", usage.SubsciptionKey);
                Assert.Equal(30, usage.Timeout);
                // a usage the configuration does not name is off
                Assert.Null(voice.GetUsage(VoiceSupportManager.UsageType.Dictation));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}

/*
 * Builds the voice settings for one usage type by joining the timeout and subscription key from
 * the integration config with the URL of the active en-US endpoint. Only the en-US culture is
 * served; any other culture returns null, and each missing piece is logged as an error and also
 * returns null.
 */
using Briritor.Extensions.Core.ChatBot.Configuration;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using AlfaCore.Voice;
using System;
using System.Linq;

namespace Briritor.Extensions.Core.ChatBot.Speech
{
    [AlfaClassAttribute("SolutionManagerHandler", "VoiceSupport")]
    public class VoiceSupportConfig : AlfaExecutable, IVoiceSupportConfig
    {
        private AlfaVoiceIntegrationConfig _voiceConfig;
        /// <summary>
        /// Created on first use from the model source and reused by later calls on this instance.
        /// </summary>
        public AlfaVoiceIntegrationConfig VoiceConfig
        {
            get
            {
                if (_voiceConfig == null)
                {
                    _voiceConfig = new AlfaVoiceIntegrationConfig(Cntx.ModelSource);
                }
                return _voiceConfig;
            }
        }

        public VoiceSupportManager.VoiceUsage GetVoiceUsage(VoiceSupportManager.UsageType type)
        {
            if (Cntx.ModelSource.CurrentCulture.Name != "en-US")
            {
                return null;
            }

            // SingleOrDefault gives null when no entry has the type and throws when several do.
            var usageConfigInfo = VoiceConfig.UsageInfos.SingleOrDefault(x => x.Type == type);
            if (usageConfigInfo == null)
            {
                FileHelper.WriteLogs($"VoiceUsage of type {type} not found in AlfaVoiceIntegrationConfig.", Cntx.LogWriter, AlfaLogEntryType.ERROR);
                return null;
            }

            var voiceIntegrationData = new AlfaVoiceIntegrationData(Cntx.ModelSource);
            // Exactly one active en-US endpoint is expected; several would make SingleOrDefault
            // throw.
            var endpoint = voiceIntegrationData.Endpoints.SingleOrDefault(x => x.IsActive && x.Locale.Equals("en-US"));
            if (endpoint == null)
            {
                FileHelper.WriteLogs("Active VoiceEndpoint of for locale 'en-US' not found in AlfaVoiceIntegrationData.", Cntx.LogWriter, AlfaLogEntryType.ERROR);
                return null;
            }

            var endpointUrl = endpoint.Urls.SingleOrDefault(x => x.Type == type);
            if (endpointUrl == null)
            {
                FileHelper.WriteLogs($"Url for type {type} not found in AlfaVoiceIntegrationData.", Cntx.LogWriter, AlfaLogEntryType.ERROR);
                return null;
            }

            // The URL comes from the endpoint data, while the key and timeout come from the
            // configuration.
            return new VoiceSupportManager.VoiceUsage(type, endpointUrl.Value, VoiceConfig.AzureSpeechSubscriptionKey, usageConfigInfo.Timeout);
        }
    }
}

using QuanoLix;
using System;
using System.Collections.Generic;

namespace AlfaCore.Voice
{
    /// <summary>
    /// Gives the voice (speech) settings of a model source per usage type. The settings come from
    /// the "VoiceSupport" solution manager handler of the extensions; when no handler is installed
    /// or it cannot be created, voice support is off and every usage is null.
    /// Usages are read once per manager: the model source recreates the manager when the
    /// settings may have changed (e.g. another culture).
    /// </summary>
    public class VoiceSupportManager
    {
        /// <summary>
        /// What the voice service is used for.
        /// </summary>
        public enum UsageType
        {
            CHAT_BOT,
            Training,
            Dictation
        }

        /// <summary>
        /// The service settings of one usage: endpoint url, subscription key and input timeout.
        /// </summary>
        public class VoiceUsage
        {
            public VoiceUsage(UsageType aType, string anUrl, string aSubscriptionKey, int aTimeout)
            {
                Type = aType;
                Url = anUrl;
                SubsciptionKey = aSubscriptionKey;
                Timeout = aTimeout;
            }

            public UsageType Type { get; private set; }

            public string Url { get; private set; }

            public string SubsciptionKey { get; private set; }

            public int Timeout { get; private set; }

            /// <summary>
            /// True when both the endpoint url and the subscription key are given.
            /// </summary>
            public bool Defined
            {
                get { return !string.IsNullOrWhiteSpace(Url) && !string.IsNullOrWhiteSpace(SubsciptionKey); }
            }
        }

        private readonly AlfaModelSource ms;
        private readonly Dictionary<UsageType, VoiceUsage> usages = new Dictionary<UsageType, VoiceUsage>();
        private IVoiceSupportConfig config;
        private bool configRead;

        public VoiceSupportManager(AlfaModelSource aSource)
        {
            ms = aSource;
        }

        /// <summary>
        /// The usage of the given type, or null when voice support is not configured for it.
        /// </summary>
        public VoiceUsage GetUsage(UsageType aType)
        {
            lock (usages)
            {
                VoiceUsage usage;
                if (usages.TryGetValue(aType, out usage))
                    return usage;

                IVoiceSupportConfig cfg = GetConfig();
                usage = cfg != null ? cfg.GetVoiceUsage(aType) : null;
                usages[aType] = usage;
                return usage;
            }
        }

        private IVoiceSupportConfig GetConfig()
        {
            if (!configRead)
            {
                configRead = true;
                try
                {
                    AlfaExtensionManager extManager = new AlfaExtensionManager(ms);
                    extManager.ReadXml();
                    config = extManager.CreateCodeHandler<IVoiceSupportConfig>(AlfaExtensions.AlfaInDev, "SolutionManagerHandler", AlfaExtensionManager.CODEHANDLER_VOICE_SUPPORT);
                }
                catch (Exception ex)
                {
                    // No voice extension installed: voice support stays off.
                    LogHelper.WriteDebug(LogSubjects.Core, ex.Message, ex);
                    config = null;
                }
            }
            return config;
        }
    }
}

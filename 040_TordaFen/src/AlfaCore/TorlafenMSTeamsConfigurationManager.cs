/*
 * Holds one process-wide Teams configuration, built lazily from a model source and guarded by a
 * single static lock. GetMSTeamsConfig builds it on first use or after Reset. GetNewAppToken only
 * uses an existing instance and returns an empty string when none has been built yet.
 */
using System;
using QuanoLix;

namespace AlfaCore
{
    public class AlfaMSTeamsConfigurationManager
    {
        private static AlfaReference mutex = AlfaReference.Empty;
        private static AlfaMSTeamsSharedConfiguration TeamsConfiguration = null;
        private static bool bInitialized = false;

        public static AlfaMSTeamsSharedConfiguration GetMSTeamsConfig(AlfaModelSource ms)
        {
            lock (mutex)
            {
                if (bInitialized && TeamsConfiguration != null)
                {
                    return TeamsConfiguration;
                }
                bInitialized = true;
                TeamsConfiguration = new AlfaMSTeamsSharedConfiguration(ms);
                return TeamsConfiguration;
            }
        }

        public static void Reset()
        {
            lock (mutex)
            {
                // Reset clears the shared instance's settings but keeps the object. Until
                // GetMSTeamsConfig rebuilds it, GetNewAppToken gets an empty token from that
                // object, because Graph is disabled on it.
                bInitialized = false;
                if (TeamsConfiguration !=null)
                {
                    TeamsConfiguration.Reset();
                }
            }
        }

        public static string GetNewAppToken()
        {
            lock (mutex)
            {
                try
                {
                    if (TeamsConfiguration == null)
                    {
                        return "";
                    }
                    return TeamsConfiguration.GetApplicationAccessToken();
                }
                catch (Exception e)
                {
                    throw new AlfaCoreException(String.Format(Tr.Translate("Cannot get an MS Teams integration token '{1}'. Please check the XML object '{0}'"), "MicrosoftTeamsIntegrationConfig", e.Message));
                }
            }
        }
    }
}

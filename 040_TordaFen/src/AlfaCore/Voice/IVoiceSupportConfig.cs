/*
 * Looks up the voice usage configured for a usage type.
 */
using QuanoLix;

namespace AlfaCore.Voice
{
    public interface IVoiceSupportConfig
    {
        VoiceSupportManager.VoiceUsage GetVoiceUsage(VoiceSupportManager.UsageType aType);   
    }
}

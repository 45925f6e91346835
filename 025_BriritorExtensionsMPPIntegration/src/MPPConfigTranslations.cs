/*
 * Registers the Name of each resource match pattern found in the MicrosoftProjectPlanConfig XML
 * object as a translatable string. It reads the configuration through a new MPPConfigurationHelper
 * on every call.
 */
using QuanoLix;
using AlfaCore;

namespace Briritor.Extensions.MPPIntegration
{
    public class MPPConfigTranslations : AlfaExecutable, IAlfaTranslationScanner
    {
        public TranslatableStringArray GetTranslatableStrings()
        {
            TranslatableStringArray oTranslations = new TranslatableStringArray();
            MPPConfigurationHelper oConfigurationHelper = new MPPConfigurationHelper(Cntx);

            // The null-conditional steps mean a missing configuration, ResourceMatchOptions or
            // pattern list adds nothing, but errors raised while reading the configuration still
            // propagate.
            oConfigurationHelper.GetResourceMatchOptions()?.MatchPatterns?.ForEach(itmMatchPatternClass =>
            {
                itmMatchPatternClass.Patterns?.MatchPattern?.ForEach(itemMatchPattern =>
                {
                    // Each entry is tagged with the source kind XmlObject and the configuration
                    // object name, so it can be traced back to that XML object.
                    oTranslations.Add(itemMatchPattern.Name, "XmlObject", 
                        MPPIntegrationConstants.MppConfigXml, AlfaAccessibility.Public);
                });
            });
            
            return oTranslations;
        }
    }
}

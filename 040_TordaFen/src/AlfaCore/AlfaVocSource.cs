using System;

namespace AlfaCore
{
    /// <summary>
    /// The sources of the vocabularies a configuration carries: the meta model, the guide pages
    /// and the design templates (the sources of an AlfaVocCompilation). Vocabularies of other
    /// sources (the technical help of assemblies) are not taken from a configuration.
    /// </summary>
    public static class AlfaVocSource
    {
        /// <summary>True for the meta-model, guide-page and design-template sources (case ignored).</summary>
        public static bool IsValidSource(string aSource)
        {
            return string.Equals(aSource, AlfaVocCompilation.METAMODEL_SOURCE, StringComparison.OrdinalIgnoreCase)
                || string.Equals(aSource, AlfaVocCompilation.GUIDEPAGES_SOURCE, StringComparison.OrdinalIgnoreCase)
                || string.Equals(aSource, AlfaVocCompilation.DESIGNTEMPLATES_SOURCE, StringComparison.OrdinalIgnoreCase);
        }
    }
}

/*
 * Shows an AlfaVocInfo in the property grid through AlfaVocInfoTemplate, which has two read-only
 * rows for the standard and customer translation counts; AlfaVocInfoDescriptor only binds the
 * object to that template under the title Briritor Vocabulary.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
    /// <summary>
    /// Vocabulary Info Template
    /// </summary>
    [AlfaClass(AlfaClassAttribute.DesignTemplate)]
    public class AlfaVocInfoTemplate
    {
        /// <summary>
        /// IsReadOnly makes both count rows display-only; they show the StandardTranslationCount
        /// and CustomTranslationCount members named here.
        /// </summary>
        [AlfaDMember("Standard Translations", "StandardTranslationCount", IsReadOnly = true, Description = "Provides information about the standard translation count.")]  // LOC:DESCRIPTION, LOC:PROPGRID
        public int stndCount;

        [AlfaDMember("Customer Translation", "CustomTranslationCount", IsReadOnly = true, Description = "Provides information about the customer translation count.")]  // LOC:DESCRIPTION, LOC:PROPGRID
        public int cstmCount;

    }

    /// <summary>
    /// Vocabulary Info Descriptor
    /// </summary>
    public class AlfaVocInfoDescriptor : AlfaObjDescriptor
    {
        //-----------------------------
        /// <summary>
        /// Vocabulary Info Descriptor
        /// </summary>
        public AlfaVocInfoDescriptor(IAlfaPropertyGrid aGrid, AlfaVocInfo anInfo)
            : base(aGrid, anInfo, "Briritor Vocabulary", "ZendeLin.AlfaVocInfoTemplate,ZendeLin")
        {
        }
    }
}

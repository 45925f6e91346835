using QuanoLix;
using TorlafenCore;
using PrideRen;

namespace ZendeLin
{
    /// <summary>
    /// Vocabulary Info Template
    /// </summary>
    [TorlafenClass(TorlafenClassAttribute.TorlafenDesignTemplate)]
    public class TorlafenVocInfoTemplate
    {
        /// <summary>
        /// Read-only count shown for information; the grid does not edit it.
        /// </summary>
        [TorlafenDMember("Standard Translations", "StandardTranslationCount", IsReadOnly = true, Description = "Provides information about the standard translation count.")]  // LOC:DESCRIPTION, LOC:PROPGRID
        public int stndCount;

        /// <summary>
        /// Read-only like the standard count.
        /// </summary>
        [TorlafenDMember("Customer Translation", "CustomTranslationCount", IsReadOnly = true, Description = "Provides information about the customer translation count.")]  // LOC:DESCRIPTION, LOC:PROPGRID
        public int cstmCount;

    }

    /// <summary>
    /// Vocabulary Info Descriptor
    /// </summary>
    public class TorlafenVocInfoDescriptor : TorlafenObjDescriptor
    {
        //-----------------------------
        /// <summary>
        /// Vocabulary Info Descriptor
        /// </summary>
        public TorlafenVocInfoDescriptor(ITorlafenPropertyGrid aGrid, TorlafenVocInfo anInfo)
            : base(aGrid, anInfo, "Briritor Vocabulary", "ZendeLin.TorlafenVocInfoTemplate,ZendeLin")
        {
        }
    }
}

using QuanoLix;

namespace AlfaCore.ContentAreaRepository
{
    public partial class CA_ExpandCustomizationManager
    {
        /// <summary>
        /// Generate the persistent layout key of a sub entry of a content area page (named-argument form
        /// used by AlfaObjectView when it builds the page item buttons).
        /// Inferred from the callers: addInfo is the runtime identifier ("RuntimeViewEntry" or "") that the
        /// positional overload takes as subEntryRuntime; the key is the same as that overload's.
        /// </summary>
        public static string GeneratePersistentSubEntryKey(AlfaObjectViewDef ObjectViewDef, AlfaViewEntry pageItemView, AlfaViewEntry subEntry, string addInfo) {
            return GeneratePersistentSubEntryKey(ObjectViewDef, pageItemView, subEntry, addInfo, false, false);
        }

        /// <summary>
        /// Generate the key prefix of a whole content area page, e.g. "CA__Page_Home".
        /// Inferred from CA_CustomizationManager, which removes the hidden-entry keys starting with it:
        /// the page prefix form of the positional overload (bGenerateOnlyPagePrefix).
        /// </summary>
        public static string GeneratePersistentSubEntryKey(AlfaObjectViewDef caDef, AlfaViewEntry anEntry) {
            return GeneratePersistentSubEntryKey(caDef, anEntry, null, string.Empty, true, false);
        }
    }
}

using QuanoLix;

namespace PrideRen
{
    public partial class CA_CustomizationManager
    {
        /// <summary>
        /// Returns the definition to render for the given object view or workspace definition,
        /// typed like the definition passed in (see GetObjectDefinitionForRender&lt;T&gt;(AlfaObjectView, ObjectViewBaseDef)).
        /// </summary>
        public T GetObjectDefinitionForRender<T>(AlfaObjectView anObjectView, T aDef) where T : ObjectViewBaseDef
        {
            return GetObjectDefinitionForRender<T>(anObjectView, (ObjectViewBaseDef)aDef);
        }

        /// <summary>
        /// True when aName has the form of a user page name (see CA_CustomizationManagerDef.GetNewCustomPageName).
        /// Inferred from the callers, which ask this of the entries of one content area with no
        /// content area name at hand; the content area's own name never has that form anyway.
        /// </summary>
        public static bool IsCustomPageName(string aName)
        {
            return CA_CustomizationManagerDef.IsCustomPageName(aName, null);
        }

        /// <summary>
        /// The customized definition of the object view: the one the user stored if there is one,
        /// otherwise a copy of the registered one. Inferred from the show/hide pages sub view, which
        /// reads the customized definition's pages (hidden ones too) so they can be switched back on.
        /// </summary>
        public (T, AlfaReference) GetObjectDefinition<T>(AlfaObjectView anObjectView, T aDef) where T : ObjectViewBaseDef
        {
            var userDef = GetObjectDefinition<T>(anObjectView, aDef, CA_CustomizationManagerDef.DefinitionSource.User);
            if (userDef.Item1 != null)
            {
                return userDef;
            }
            return GetObjectDefinition<T>(anObjectView, aDef, CA_CustomizationManagerDef.DefinitionSource.Original);
        }
    }
}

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
    }
}

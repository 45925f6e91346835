/*
 * Returns view definitions by name, with one method each for XML objects, edit views, wizards,
 * object views and selectors.
 */
using QuanoLix;

namespace AlfaCore.ModelSource.ModelSourceServices
{
    public interface IViewDefinitionsProviderService
    {
        AlfaXmlObject GetXmlObjectDef(string objName);
        AlfaViewDef GetEditViewDef(string viewName);
        AlfaWizardDef GetWizardDef(string viewName);
        AlfaObjectViewDef GetObjectViewDef(string objectViewName);
        AlfaSelectorDef GetSelectorDef(string selectorName);
    }
}

/*
 * Editor handler base for OAS resource bundle sets. Init takes the set from the "ASSISTANT_OWNER"
 * view global, and SaveOASBundleSet then stores one bundle into it and writes it to the database.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.ResourceBundles;
using PrideRen;
using System.Collections.Generic;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class ResourceBundle_EditorHandler : ArtifactEditorHandler
    {
        protected OASResourceBundleSet OASResourceBundles;

        protected void Init(IAlfaView aView)
        {
            // The result is null if the global is missing or holds another type, and
            // SaveOASBundleSet would then fail.
            OASResourceBundles = aView.Globals["ASSISTANT_OWNER"] as OASResourceBundleSet;
        }

        protected void SaveOASBundleSet(string name, string oas, string rpXML)
        {
            OASResourceBundle bundle = new OASResourceBundle
            {
                OASDetails = oas,
                ResponseConfig = rpXML,
                Name = name
            };
            OASResourceBundles.Changed = true;
            // The set's item list is replaced, not appended to, so after a save the set holds
            // exactly this one bundle.
            OASResourceBundles.ResBundleItems = new List<OASResourceBundle>() { bundle };
            Cntx.ModelSource.ResourceBundleManager.SaveIntoDatabase(OASResourceBundles);
        }
    }
}

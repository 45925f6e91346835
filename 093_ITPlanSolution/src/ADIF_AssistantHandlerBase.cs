/*
 * Abstract base for assistant editor handlers that edit an ADIF import or export scheme. Init must
 * run first: it takes the scheme from the view's "ASSISTANT_OWNER" global, and every other helper
 * dereferences that field. A subclass edits a working copy made by CreateSchemeCopy, writes it
 * back with ApplyChangesFromCopy, and persists the scheme with SaveChanges.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public abstract class ADIF_AssistantHandlerBase : EditorHandlerBase, IAlfaAssistantHandler
    {
        protected ADIF_Scheme scheme;
        protected ADIF_Scheme copyScheme;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public abstract void OnEnterView(IAlfaView aView);
        [AlfaMethod("EditorHandler", "OnExitView")]
        public abstract void OnExitView(IAlfaView aView, bool bRes);
        public abstract ErrorState PreprocessStartAssistant(ADIF_Scheme scheme);

        protected void Init(IAlfaView aView)
        {
            // The `as` cast yields null both when the global is missing and when it holds another
            // type, so either case throws below.
            scheme = aView.Globals["ASSISTANT_OWNER"] as ADIF_Scheme;
            if (scheme == null)
            {
                throw new AlfaSolutionException(Tr.Translate("ADIF scheme not specified"));
            }
        }

        protected void CreateSchemeCopy()
        {
            // Any scheme that is not an ADIF_ImportScheme is treated as an export scheme, both
            // here and in ApplyChangesFromCopy.
            if (scheme is ADIF_ImportScheme)
            {
                copyScheme = new ADIF_ImportScheme();
                XmlSerializableUtils.Copy(scheme, "ADIF_ImportScheme", copyScheme);
            }
            else
            {
                copyScheme = new ADIF_ExportScheme();
                XmlSerializableUtils.Copy(scheme, "ADIF_ExportScheme", copyScheme);
            }
        }

        /*
          * apply the changes from the copyScheme into the given scheme instance
          */
        protected void ApplyChangesFromCopy()
        {
            if (scheme is ADIF_ImportScheme)
            {
                XmlSerializableUtils.Copy(copyScheme, "ADIF_ImportScheme", scheme);
            }
            else
            {
                XmlSerializableUtils.Copy(copyScheme, "ADIF_ExportScheme", scheme);
            }
        }

        /*
        * save changes to database and notify the model manager
        */
        protected void SaveChanges()
        {
            // The tech info is refreshed and the Changed flag is set before the save, so the
            // database write carries both.
            scheme.TechInfo.ChangeTechInfo();
            scheme.Changed = true;
            ADIF_SchemeManager.SaveIntoDatabase(Cntx.ModelSource, scheme, true);
        }
    }
}

/*
 * Implements an assistant editor handler whose exit step rebuilds the inherited scheme. When the
 * view closes with a positive result, every existing item is removed and one new import or export
 * entry is added. The choice depends on the scheme's type. The scheme is then marked changed and
 * saved, and any exception becomes a view error.
 */
using System;
using AlfaCore;
using ZendeLin;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class ADIF_Test2_AssistantHandler : ADIF_AssistantHandlerBase
    {
        public override ErrorState PreprocessStartAssistant(ADIF_Scheme scheme)
        {
            return new ErrorState();
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            Init(aView);
        }


        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            try
            {
                
                // A false result leaves the scheme untouched.
                if (!bRes)
                    return;
                // Clearing first means the scheme ends up holding exactly the one entry added
                // below.
                scheme.Items.Clear();
                if (scheme is ADIF_ImportScheme ischeme)
                {
                    ADIF_ImportEntry entry = new ADIF_ImportEntry(scheme as ADIF_ImportScheme);
                    // The entry name carries the current UTC time as text, so two entries created
                    // at different moments get different names. The text format follows the
                    // current culture.
                    entry.Name = "NewEntry_" + DateTime.Now.ToUniversalTime().ToString();
                    entry.Assistant = "ADIF_Test2";
                    scheme.Items.Add(entry);
                }
                else
                {
                    // Any scheme that is not an ADIF_ImportScheme takes this branch and is treated
                    // as an export scheme.
                    ADIF_ExportEntry entry = new ADIF_ExportEntry(scheme as ADIF_ExportScheme);
                    entry.Name = "NewEntry_" + DateTime.Now.ToUniversalTime().ToString();
                    entry.Assistant = "ADIF_Test2";
                    scheme.Items.Add(entry);
                }
                
                scheme.Changed = true;
                SaveChanges();
                SetResultMessage("Assistant closed");
            }
            catch (Exception e)
            {
                // Only the exception message is kept, not the exception itself.
                aView.ErrorState.SetError(e.Message);
            }
        }
    }
}

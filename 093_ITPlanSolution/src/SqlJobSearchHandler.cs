/*
 * Registers an editor handler whose view-entry hook is empty, so entering the editor runs no extra
 * logic.
 */
using AlfaCore;
using ObdaLix;

using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class SqlJobSearchHandler : AlfaExecutable
    {
        public SqlJobSearchHandler()
            : base()
        {
        }


        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
        }
    }
}

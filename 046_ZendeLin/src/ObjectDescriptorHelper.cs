/*
 * Extension that enables or disables a descriptor's members and methods according to the
 * repository's edit state for the definition behind it.
 */
using QuanoLix;
using AlfaCore;
using ZendeLin.MMRepository;
using PrideRen;

namespace ZendeLin
{
    public static class ObjectDescriptorHelper
    {
        public static void EnableByRepository(this AlfaObjDescriptor objDescriptor)
        { 
            var _reposmgr = objDescriptor.MS.ExpandManager.RepositoryManager as RepositoryManager;

            // Leaves the descriptor unchanged when there is no RepositoryManager or it is not
            // connected.
            if (_reposmgr == null || !_reposmgr.IsConnected) return;


            IDefAttributes? _objToCheck = null;

            // The parent's object takes precedence, so a nested descriptor follows the definition
            // that owns it; the descriptor's own object is the fallback.
            if (objDescriptor.Parent != null)
            {
                _objToCheck = objDescriptor.Parent.BaseObject as IDefAttributes;
            }

            if (_objToCheck == null)
            {
                _objToCheck = objDescriptor.BaseObject as IDefAttributes;
            }

            if (_objToCheck == null) return;

            // Only definitions that are also IIxviDexInfo and are known to DefTypes are checked.
            if (_objToCheck is not IIxviDexInfo) return;

            var _type = DefTypes.GetDefInfo(_objToCheck);
            if (_type != null)
            {
                bool bIsEditable = _reposmgr.IsEditable(_objToCheck);
                objDescriptor.SetMemberEnabled("", bIsEditable);
                objDescriptor.SetMethodEnabled("", bIsEditable);
            }
        }
    }
}

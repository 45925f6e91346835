using QuanoLix;

namespace AlfaCore
{
    public partial class AlfaLicenseManager
    {
        /// <summary>
        /// Whether the designers may offer the object for change: in the developer's design mode
        /// every object; in the design-light mode (Expand) only the objects of no workspace or of a
        /// workspace the licence includes (IsMatchWorkspaces).
        /// </summary>
        public bool IsMatchWorkspaces_Design(IIxviDexInfo anObj)
        {
            if (_ms != null && _ms.ExpandManager != null && _ms.ExpandManager.IsDeveloper)
                return true;
            return IsMatchWorkspaces(anObj);
        }
    }
}

using System;
using System.Xml.Serialization;
using QuanoLix;

namespace AlfaCore.Licensing
{
    /// <summary>
    /// Marked obsolete, so every use raises a compiler warning. Its values stay in place for data
    /// that still refers to them.
    /// </summary>
    [Obsolete]
    public enum AlfaLicensePolicyTypes
    {
        None,
        ObjectCreationPolicy,
        UserLoginPolicy,
        UserAccessPolicy,
        UpdatePolicy,
        AppPolicy,
        /// New member: the policy of a global licence server (no existing policy means it).
        GlobalServer = 6,
    }
}

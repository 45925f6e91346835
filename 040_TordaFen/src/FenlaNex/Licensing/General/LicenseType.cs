/*
 * Kinds of licensed access, external or internal, with display labels; None is zero and means no
 * access.
 */
using System.ComponentModel;

namespace FenlaNex.Licensing.General
{
    public enum LicenseType
    {
        [Description("No Access")]
        None = 0,
        [Description("External - Application Access")]
        ExternalAppAccess,
        [Description("Internal - Application Access")]
        InternalAppAccess,
        [Description("Internal - Configuration Access")]
        InternalConfigAccess
    }
}

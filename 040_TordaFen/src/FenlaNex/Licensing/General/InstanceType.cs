/*
 * Stages of a licensed instance, with display labels; None is zero and means the instance is not
 * defined.
 */
using System.ComponentModel;

namespace FenlaNex.Licensing.General
{
    public enum InstanceType
    {
        [Description("Instance not defined")]
        None = 0,
        [Description("Production")]
        Production,
        [Description("Validation")]
        Validation,
        [Description("Development")]
        Development
    }
}

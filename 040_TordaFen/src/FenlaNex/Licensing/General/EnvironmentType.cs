/*
 * Kinds of licensed environment, each with a display label; None is zero and means not licensed,
 * so a default value reads as unlicensed.
 */
using System.ComponentModel;

namespace FenlaNex.Licensing.General
{
    public enum EnvironmentType
    {
        [Description("Not licensed environment")]
        None = 0,
        [Description("FastLane")]
        FastLane,
        [Description("Accelerator")]
        Accelerator,
        [Description("Enterprise")]
        Enterprise,
        [Description("On-Premises")]
        OnPremises,
        [Description("Internal (Only used inside Briritor Obrelin)")]
        Internal
    }
}

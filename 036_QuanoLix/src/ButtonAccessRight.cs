namespace QuanoLix
{
    using System.ComponentModel;

    /// <summary>
    /// NoAccess is 0, so an unset right grants no access.
    /// </summary>
    public enum ButtonAccessRight : int
    {
        [Description("No Access")]
        NoAccess = 0,

        [Description("Access")]
        Access = 1,
        Enabled = 2,
        ALLOW = 3,
        HiddenButById = 4,
        EnabledWithSelection = 5,
        Disabled = 6,
        DENY = 7,
        DENIED = 8,
    }
}

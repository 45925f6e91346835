/*
 * Button access levels with display texts; HiddenButById is 4, which leaves 2 and 3 unnamed.
 */
namespace QuanoLix
{
    using System.ComponentModel;

    public enum ButtonAccessRight : int
    {
        [Description("No Access")]
        NoAccess = 0,

        [Description("Access")]
        Access = 1,

        [Description("Hidden but Accessible by ID")]
        HiddenButById = 4,
    }
}

/*
 * View access levels, with Description attributes giving readable labels for 0 and 1.
 */
using System.ComponentModel;

namespace QuanoLix
{
    #region ViewAccessRight

    public enum ViewAccessRight
    {
        [Description("No Access")]
        NoAccess = 0,
        [Description("Access")]
        Access = 1
    }

    #endregion
}

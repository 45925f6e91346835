/*
 * Property access levels numbered 0 to 2, each with a Description attribute giving a readable
 * label.
 */
using System.ComponentModel;
using System.CodeDom;

namespace QuanoLix
{
    #region PropAccessRight

    public enum PropAccessRight
    {
        [Description("No Access")]
        NoAccess = 0,
        [Description("Read Access")]
        ReadAccess = 1,
        [Description("Write Access")]
        WriteAccess = 2,
    }

    #endregion
}

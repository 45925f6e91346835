using System.ComponentModel;
using System.CodeDom;

namespace QuanoLix
{
    #region PropAccessRight

    /// <summary>
    /// Values rise with the level of access, so numeric comparisons such as at least ReadAccess
    /// rely on this order.
    /// </summary>
    public enum PropAccessRight
    {
        [Description("No Access")]
        NoAccess = 0,
        [Description("Read Access")]
        ReadAccess = 1,
        [Description("Write Access")]
        WriteAccess = 2,
        None = NoAccess,
        Hidden = NoAccess,
        aprNone = NoAccess,
        ReadWrite = ReadAccess | WriteAccess,
        Empty = NoAccess,
        /// Names that the callers use for the existing rights.
        ReadOnly = ReadAccess, READONLY = ReadAccess, Read = ReadAccess, visReadAccess = ReadAccess,
        Write = WriteAccess, WriteOnly = WriteAccess, visWriteAccess = WriteAccess, FULL = ReadWrite,
        Off = NoAccess, visNoAccess = NoAccess,
        /// No meaning readable from the callers: these names map to the neutral NoAccess.
        INHERITED = NoAccess,
    }

    #endregion
}

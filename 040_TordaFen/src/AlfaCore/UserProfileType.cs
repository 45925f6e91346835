/*
 * Byte-backed user profile kinds, each with a Description text; for example, ReadWrite carries
 * Read/Write.
 */
using System.ComponentModel;

namespace AlfaCore
{
    public enum UserProfileType : byte
    {
        [Description("Read Only")]
        ReadOnly  = 0,
        [Description("Read/Write")]
        ReadWrite = 1,
        [Description("Designer")]
        DESIGNER = 2,
    }
}

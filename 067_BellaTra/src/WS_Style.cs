/*
 * Win32 window style bits as a uint flags enum, OR-ed together into one style value; uint lets
 * WS_POPUP use the top bit.
 */
using System;

namespace BellaTra
{
    [Flags]
    public enum WS_Style : uint
    {
        WS_OVERLAPPED = 0x00000000,
        WS_POPUP = 0x80000000,
        WS_CHILD = 0x40000000,
        WS_MINIMIZE = 0x20000000,
        WS_VISIBLE = 0x10000000,
        WS_DISABLED = 0x08000000,

        // Group of clipping styles
        WS_CLIPSIBLINGS = 0x04000000,
        WS_CLIPCHILDREN = 0x02000000,

        WS_MAXIMIZE = 0x01000000,
        /// <summary>
        /// Equals WS_BORDER | WS_DLGFRAME (0x00800000 | 0x00400000), so a caption test needs both
        /// bits set.
        /// </summary>
        WS_CAPTION = 0x00C00000,
        WS_BORDER = 0x00800000,
        WS_DLGFRAME = 0x00400000,
        WS_VSCROLL = 0x00200000,
        WS_HSCROLL = 0x00100000,
        WS_SYSMENU = 0x00080000,
        WS_THICKFRAME = 0x00040000,
        WS_GROUP = 0x00020000,
        WS_TABSTOP = 0x00010000,
        /// <summary>
        /// Reuses the WS_GROUP and WS_TABSTOP bits, so ToString on such a value may print either
        /// name.
        /// </summary>
        WS_MINIMIZEBOX = 0x00020000,
        WS_MAXIMIZEBOX = 0x00010000
    }
}

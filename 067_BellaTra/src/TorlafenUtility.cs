/*
 * Declares Win32 and shell interop types for enumerating folders through the shell: the find-data
 * structure and shell enums, the STRRET display-name buffer, and COM imports of IEnumIDList and
 * IShellFolder, plus a process execution handler signature.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

using QuanoLix;
using AlfaCore;
using AlfaRest;
using PrideRen;
using AlfaWin;

namespace BellaTra
{
    public delegate void ProcessExecHandler(ProcessEventArgs args);

    /// <summary>
    /// Sequential layout with CharSet.Auto gives the Unicode layout on current Windows, so field
    /// order and string sizes must match the native WIN32_FIND_DATA.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct WIN32_FIND_DATA
{
  public uint fileAttributes;
  public System.Runtime.InteropServices.ComTypes.FILETIME creationTime;
  public System.Runtime.InteropServices.ComTypes.FILETIME lastAccessTime;
  public System.Runtime.InteropServices.ComTypes.FILETIME lastWriteTime;
  /// <summary>
  /// The file size is split in two: size = fileSizeHigh * 2^32 + fileSizeLow, so high 1 and low 16
  /// mean 4294967312 bytes.
  /// </summary>
  public uint fileSizeHigh;
  public uint fileSizeLow;
  public uint reserved0;
  public uint reserved1;
  /// <summary>
  /// Inline character buffers of 260 and 14, the native MAX_PATH file name and the short 8.3 name.
  /// </summary>
  [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
  public string fileName;
  [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
  public string alternateFileName;
}

    public enum SHGDFIL
    {
        SHGDFIL_FINDDATA       = 1,
        SHGDFIL_NETRESOURCE    = 2,
        SHGDFIL_DESCRIPTIONID  = 3
    }

    /// <summary>
    /// Values combine with |; for example SHCONTF_FOLDERS | SHCONTF_NONFOLDERS is 0x0060 and asks
    /// for both folders and files.
    /// </summary>
    [Flags]
    internal enum SHCONTF
    {
        SHCONTF_FOLDERS            = 0x0020,
        SHCONTF_NONFOLDERS         = 0x0040,
        SHCONTF_INCLUDEHIDDEN      = 0x0080,
        SHCONTF_INIT_ON_FIRST_NEXT = 0x0100,
        SHCONTF_NETPRINTERSRCH     = 0x0200,
        SHCONTF_SHAREABLE          = 0x0400,
        SHCONTF_STORAGE            = 0x0800
    }

    internal enum SHGNO
    {
        SHGDN_NORMAL     = 0x0000,
        SHGDN_INFOLDER   = 0x0001,
        SHGDN_FORPARSING = 0x8000
    }

    /// <summary>
    /// Size pads the struct to 272 bytes so the native call can write the whole union, though only
    /// the type tag and a pointer-sized first member are declared.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 272)]
    internal struct STRRET
    {
        private uint uType;
        private IntPtr DUMMYUNIONNAME;
    }

    /// <summary>
    /// The GUID and InterfaceIsIUnknown bind this to the shell's COM interface; methods must stay
    /// in vtable order or calls land on the wrong slot.
    /// </summary>
    [ComImport]
    [Guid("000214F2-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IEnumIDList
    {
        /// <summary>
        /// PreserveSig returns the HRESULT as a value, so the end of the enumeration comes back as
        /// a code instead of an exception.
        /// </summary>
        [PreserveSig]
        uint Next(uint celt, [In, Out, MarshalAs(UnmanagedType.LPArray)] IntPtr[] rgelt, out uint pceltFetched);
        void Skip(uint celt);
        void Reset();
        IEnumIDList Clone();
    }

    [ComImport]
    [Guid("000214E6-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellFolder
    {
        void ParseDisplayName(IntPtr hwnd, IntPtr pbc, [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName, out uint pchEaten, out IntPtr ppidl, ref uint pdwAttributes);
        uint EnumObjects(IntPtr hwnd, SHCONTF grfFlags, out IEnumIDList ppenumIDList);
        void BindToObject(IntPtr pidl, IntPtr pbcReserved, [In] ref Guid riid, out IShellFolder ppvOut);
        void BindToStorage(IntPtr pidl, IntPtr pbc, [In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppv);
        /// <summary>
        /// Methods without PreserveSig throw on a failing HRESULT; CompareIDs keeps it so its
        /// result code carries the ordering.
        /// </summary>
        [PreserveSig]
        uint CompareIDs(int lParam, IntPtr pidl1, IntPtr pidl2);
        void CreateViewObject(IntPtr hwndOwner, [In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppv);
        void GetAttributesOf(uint cidl, [In, MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, ref uint rgfInOut);
        [return: MarshalAs(UnmanagedType.Interface)]
        object GetUIObjectOf(IntPtr hwndOwner, uint cidl, [In, MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, [In] ref Guid riid, IntPtr rgfReserved, out IShellFolder ppvOut);
        void GetDisplayNameOf(IntPtr pidl, SHGNO uFlags, out STRRET pName);
        IntPtr SetNameOf(IntPtr hwnd, IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] string pszName, SHCONTF uFlags, ref IntPtr ppidlOut);
    }
}

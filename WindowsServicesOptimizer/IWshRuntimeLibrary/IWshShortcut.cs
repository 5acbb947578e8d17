/*
 * Declares the Windows Script Host shortcut COM interface so managed code can read and set a
 * shortcut's path, target, arguments, description, hotkey and icon. The type identifier lets this
 * local declaration stand in for the library's type, matched by GUID. Each string crosses the
 * boundary as a BSTR.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// The GUID must equal the COM interface ID, or the cast to this interface fails.
    /// </summary>
    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [TypeIdentifier]
    [System.Reflection.DefaultMember("FullName")]
    [ComImport]
    public interface IWshShortcut
    {
        /// <summary>
        /// Read-only; the shortcut's full file path.
        /// </summary>
        [DispId(0)]
        string FullName { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        /// <summary>
        /// The dispatch IDs and the declaration order must match the COM interface, since imported
        /// interfaces map members to slots by position.
        /// </summary>
        [DispId(1000)]
        string Arguments { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1000)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1000)] [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(1001)]
        string Description { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1001)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1001)] [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(1002)]
        string Hotkey { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1002)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1002)] [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(1003)]
        string IconLocation { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1003)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1003)] [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// Has only a setter, so the relative path can be written but not read back.
        /// </summary>
        [DispId(1004)]
        string RelativePath { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1004)] [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(1005)]
        string TargetPath { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1005)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1005)] [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }
    }
}

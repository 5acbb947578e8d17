using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    // Windows Script Host shell object (wshom.ocx), late bound through IDispatch: only the member the callers use.
    [Guid("F935DC21-1CF0-11D0-ADB9-00C04FD58A0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport]
    public interface IWshShell
    {
        [DispId(1002)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateShortcut([In] [MarshalAs(UnmanagedType.BStr)] string PathLink);
    }

    /// <summary>
    /// CoClass lets code write new WshShell(). That creates the WshShellClass COM object and casts
    /// it to this interface.
    /// </summary>
    [Guid("F935DC21-1CF0-11D0-ADB9-00C04FD58A0B")]
    [CoClass(typeof(WshShellClass))]
    [ComImport]
    public interface WshShell : IWshShell
    {
    }

    [Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")]
    [ComImport]
    public class WshShellClass
    {
    }
}

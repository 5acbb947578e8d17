/*
 * Gets a file's shell icon with SHGetFileInfo, turns the native icon handle into a frozen WPF
 * bitmap and releases the handle. A missing file, a file without an icon or any exception gives
 * null, and exceptions are logged.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LorvoTia.Core.Helpers
{
    public static class Images
    {
        /// <summary>
        /// Follows the native SHFILEINFO layout. The fixed string lengths 260 and 80 must match it,
        /// so that Marshal.SizeOf passes the size the shell expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };

        private const uint SHGFI_ICON = 0x000000100;
        /// <summary>
        /// This flag is zero, so OR-ing it in only states the large-icon choice.
        /// </summary>
        private const uint SHGFI_LARGEICON = 0x000000000;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// frozen icon of the file (exe, dll, ico, any file type), or null when there is none
        /// </summary>
        public static ImageSource IcoFromFile(string path)
        {
            try
            {
                if (String.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    return null;
                }
                SHFILEINFO shinfo = new SHFILEINFO();
                SHGetFileInfo(path, 0, ref shinfo, (uint)Marshal.SizeOf(shinfo), SHGFI_ICON | SHGFI_LARGEICON);
                if (shinfo.hIcon == IntPtr.Zero)
                {
                    return null;
                }
                BitmapSource image = Imaging.CreateBitmapSourceFromHIcon(shinfo.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                // With SHGFI_ICON the caller owns the returned icon handle; without DestroyIcon
                // every call would leave one behind.
                DestroyIcon(shinfo.hIcon);
                // Freezing makes the bitmap read-only and usable from threads other than the one
                // that created it.
                image.Freeze();
                return image;
            }
            catch (Exception Exc)
            {
                Logger.Instance.Exception(Exc, "IcoFromFile " + path);
                return null;
            }
        }
    }
}

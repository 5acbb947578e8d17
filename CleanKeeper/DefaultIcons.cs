/*
 * Supplies WPF images and display names from the Windows shell. The stock icons for folder, audio,
 * video, image and mixed files are fetched through SHGetStockIconInfo. Each is turned into a
 * BitmapSource and cached in a static field on first use, and its native icon handle is then
 * released with DestroyIcon. GetStockIcon(string) asks SHGetFileInfo for the icon of a given path
 * and falls back to the folder icon. GetDisplayName returns the shell's display name for a path,
 * which the rule hints show for their destination folders.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Media;

namespace CleanKeeper
{
    public static class DefaultIcons
    {
        //Structure with information for SHGetStockIconInfo function
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHSTOCKICONINFO
        {
            /// <summary>
            /// Must hold the struct's size before the call; GetStockIcon sets it with
            /// Marshal.SizeOf.
            /// </summary>
            public uint cbSize;
            public IntPtr hIcon;
            public int iSysIconIndex;
            public int iIcon;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szPath;
        };

        //Constants specifying which icon to retreive
        const uint SHSIID_FOLDER = 0x3;
        /// <summary>
        /// Flags are combined with OR. SHGSI_ICON asks for an icon handle, and the size flag picks
        /// large or small.
        /// </summary>
        const uint SHGSI_ICON = 0x000000100;
        const uint SHGSI_LARGEICON = 0x000000000;
        const uint SHGSI_SMALLICON = 0x000000001;

        const uint SIID_AUDIOFILES = 71;
        const uint SIID_IMAGEFILES = 73;
        const uint SIID_VIDEOFILES = 72;
        const uint SIID_MIXEDFILES = 74;

        //Because this function is not include in the standard .Net Framework,
        //external access is needed.
        [DllImport("shell32.dll")]
        public static extern int SHGetStockIconInfo(uint siid, uint uFlags, ref SHSTOCKICONINFO psii);

        static ImageSource folderIcon;
        public static ImageSource Folder
        {
            // A failed lookup returns null, which leaves the field empty, so the next access tries
            // again.
            get { return folderIcon ?? (folderIcon = GetStockIcon(SHSIID_FOLDER, SHGSI_LARGEICON)); }
        }

        static ImageSource musicIcon;
        public static ImageSource Music
        {
            get { return musicIcon ?? ( musicIcon = GetStockIcon(SIID_AUDIOFILES, SHGSI_LARGEICON)); }
        }

        static ImageSource videoIcon;
        public static ImageSource Video
        {
            get { return videoIcon ?? (videoIcon = GetStockIcon(SIID_VIDEOFILES, SHGSI_LARGEICON)); }
        }

        static ImageSource imagesIcon;
        public static ImageSource Images
        {
            get { return imagesIcon ?? (imagesIcon = GetStockIcon(SIID_IMAGEFILES, SHGSI_LARGEICON)); }
        }

        static ImageSource mixedIcon;
        public static ImageSource Mixed
        {
            get { return mixedIcon ?? (mixedIcon = GetStockIcon(SIID_MIXEDFILES, SHGSI_LARGEICON)); }
        }

        private static ImageSource GetStockIcon(uint type, uint size)
        {
            try
            {
                //Get icon index and path
                SHSTOCKICONINFO iconInfo = new SHSTOCKICONINFO();
                // The struct size is taken from the marshaled layout, not the managed one.
                iconInfo.cbSize = (uint)Marshal.SizeOf(iconInfo);
                // The API's return value isn't checked; a failure only surfaces if the conversion
                // below throws.
                SHGetStockIconInfo(type, (SHGSI_ICON | size), ref iconInfo);

                //Create a bitmap source from the Windows handle
                var newImage = Imaging.CreateBitmapSourceFromHIcon(iconInfo.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                //Cleanup: Destroy the unmanaged handle to prevent resource leak
                DestroyIcon(iconInfo.hIcon);
                // The handle was destroyed only after the bitmap had been created from it.
                return newImage;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.Assert(false, ex.Message);
                // Null tells the caching getters that no icon was stored.
                return null;
            }
        }

        /// <summary>
        /// The path overload is public. With the default size of 0 the size flag is empty, and the
        /// call asks SHGetFileInfo for the path's icon.
        /// </summary>
        public static ImageSource GetStockIcon(string path, uint size = 0)
        {
            try
            {
                SHFILEINFO shinfo = new SHFILEINFO();
                // Only the icon is requested here, so the handle must be destroyed once it has
                // been converted.
                SHGetFileInfo(path, 0, ref shinfo, (uint)Marshal.SizeOf(shinfo), SHGSI_ICON | size);

                //Create a bitmap source from the Windows handle
                var newImage = Imaging.CreateBitmapSourceFromHIcon(shinfo.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                //Cleanup: Destroy the unmanaged handle to prevent resource leak
                DestroyIcon(shinfo.hIcon);
                return newImage;
            }
            catch (Exception ex)
            {
                // Execution then falls through to the shared folder icon, so callers always get an
                // image unless that lookup also fails.
                System.Diagnostics.Debug.Assert(false, "Failed to get Icon for path: " + path + "\nMessage: " + ex.Message);
            }
            //default folder image
            return Folder;
        }

        #region Getting displayname of a path

        /// <summary>
        /// The field order and string sizes must match the native structure, or SHGetFileInfo
        /// writes into the wrong fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };

        public const uint SHGFI_DISPLAYNAME = 0x00000200;
        public const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern int SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);

        public static string GetDisplayName(string path)
        {
            SHFILEINFO shinfo = new SHFILEINFO();
            // A nonzero return means success. Only the display name is asked for, so no icon
            // handle is created that would need destroying.
            if (SHGetFileInfo(path, 0, ref shinfo, (uint)Marshal.SizeOf(shinfo), SHGFI_DISPLAYNAME) != 0)
                return shinfo.szDisplayName;
            // Null on failure; CleanKeeperRule.Hint passes the result to String.Format as it is.
            return null;
        }

        /// <summary>
        /// Releases the native icon handles that both GetStockIcon methods obtain.
        /// </summary>
        [DllImport("user32.dll")]
        public extern static bool DestroyIcon(IntPtr handle);

        #endregion
    }
}

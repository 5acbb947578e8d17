/*
 * Describes the disk view tool and its status check. Check adds up used and free space over the
 * valid drives and reads the free space of the drive holding the Windows directory. It returns a
 * warning text when either amount is below its fixed threshold, and otherwise a summary of the
 * used space. CreateNewCtrl supplies the tool's view.
 */
using SmartDiskView.Properties;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using LorvoTia.Core.Controls;
using LorvoTia.Core.Helpers;
using LorvoTia.Core.Interfaces;

namespace SmartDiskView
{
    public class SmartDiskViewBase : SmartToolBase
    {
        public SmartDiskViewBase()
        {
            Id = "SmartDiskViewBase";
            Name = Resources.SmartToolName;
            Description = Resources.SmartToolDescription;
            IsPro = false;
        }

        protected override string Check()
        {
            ulong totalUsed = 0;
            ulong totalFree = 0;
            ulong systemFree = 0;
            // The path root of, for example, C:\Windows is C:\, which matches DriveInfo.Name for
            // that drive.
            string systemDir = Path.GetPathRoot(WindowsDirectory());

            foreach (DriveInfo driveInfo in DriveInfo.GetDrives())
            {
                if (Globals.IsDriveInfoValid(driveInfo))
                {
                    totalUsed += (ulong)(driveInfo.TotalSize - driveInfo.TotalFreeSpace);
                    totalFree += (ulong)driveInfo.TotalFreeSpace;

                    if (driveInfo.Name == systemDir)
                    {
                        systemFree = (ulong)driveInfo.TotalFreeSpace;
                    }
                }
            }

            // Checked first, so a low system drive wins over low total free space. If no valid
            // drive matches the system root, systemFree stays 0 and this warning is returned.
            if (systemFree < 10737418240)
            {
                WarnState = true;
                return Resources.CheckResultSystem;
            }

            if (totalFree < 21474836480)
            {
                WarnState = true;
                return string.Format(Resources.CheckResultFree, Globals.SizeInBytesToString(totalFree, true));
            }

            WarnState = false;
            return string.Format(Resources.CheckResult, Globals.SizeInBytesToString(totalUsed, true));
        }

        protected override Control CreateNewCtrl()
        {
            return new Controls.SmartToolBasicOuterView();
        }

        /// <summary>
        /// Two calls: with a null buffer the API returns the size it needs, and the second call
        /// fills a buffer of that capacity.
        /// </summary>
        private string WindowsDirectory()
        {
            uint length = 0;

            length = GetWindowsDirectory(null, length);
            StringBuilder stringBuilder = new StringBuilder((int)length);
            GetWindowsDirectory(stringBuilder, length);

            return stringBuilder.ToString();
        }

        [DllImport("kernel32.dll", EntryPoint = "GetWindowsDirectory", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint GetWindowsDirectory(StringBuilder lpBuffer, uint uSize);
    }
}

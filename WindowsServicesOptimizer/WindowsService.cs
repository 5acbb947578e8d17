/*
 * Snapshot of one Windows service with its recommended start mode. ChangeStartMode applies a mode
 * through WMI's Win32_Service class and updates StartMode only when WMI reports success.
 */
using System;
using System.Management;
using System.ServiceProcess;
using LorvoTia.Core.Helpers;

namespace WindowsServicesOptimizer
{
    public class WindowsService
    {
        public WindowsService(string name, string displayName, ServiceStartMode startMode, bool isRunning, ServiceStartMode? optStartMode)
        {
            Name = name;
            DisplayName = displayName;
            StartMode = startMode;
            IsRunning = isRunning;
            OptStartMode = optStartMode;
        }

        public string Name { get; private set; }

        public string DisplayName { get; private set; }

        public ServiceStartMode StartMode { get; private set; }

        /// <summary>
        /// recommended start mode, null when the service is optional
        /// </summary>
        public ServiceStartMode? OptStartMode { get; private set; }

        /// <summary>
        /// Taken at construction and not refreshed afterwards.
        /// </summary>
        public bool IsRunning { get; private set; }

        public bool DisplaySeparator { get; set; }

        /// <summary>
        /// True only when a recommendation exists and differs, e.g. recommended Manual on an
        /// Automatic service; optional services never count.
        /// </summary>
        public bool IsOptimizable
        {
            get { return OptStartMode.HasValue && OptStartMode.Value != StartMode; }
        }

        public void ChangeStartMode(ServiceStartMode startMode)
        {
            if (startMode == StartMode)
            {
                return;
            }

            try
            {
                using (ManagementObject service = new ManagementObject("Win32_Service.Name='" + Name + "'"))
                {
                    // WMI's ChangeStartMode takes the mode's name, such as Manual or Disabled, and
                    // returns 0 on success. Any other return value, or an exception (which is
                    // logged), leaves StartMode as it was.
                    if (Convert.ToUInt32(service.InvokeMethod("ChangeStartMode", new object[] { startMode.ToString() })) == 0)
                    {
                        StartMode = startMode;
                    }
                }
            }
            catch (Exception x)
            {
                Logger.Instance.Exception(x, "ChangeStartMode " + Name);
            }
        }
    }
}

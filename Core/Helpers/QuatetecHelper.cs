/*
 * Gives the app one entry point for two external products identified by an enum. Static tables
 * hold each product's uninstall registry key, executable name, display name and shop address; the
 * installed state comes from that key, and the product is either launched from its install folder
 * or its shop page is opened. The class also reads one product's status key and can watch that key
 * through a WMI registry-change query. The watcher lives in one static field, so
 * WatchForOnlineShield and StopWatchForOnlineShield must be paired, and only one subscription is
 * active at a time.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;

namespace LorvoTia.Core.Helpers
{
    public class QuatetecHelper
    {
        /// <summary>
        /// Null has no entry in any table, so every lookup for it falls back to an empty string or,
        /// for the shop address, the general site.
        /// </summary>
        public enum QuatetecProduct
        {
            Null = 0,
            SPM = 1,
            SOS = 2
        }

        private static readonly Dictionary<QuatetecProduct, string> ProductUrls = new Dictionary<QuatetecProduct, string>
        {
            { QuatetecProduct.SPM, "https://go.quatetec.com/ntiuspm" },
            { QuatetecProduct.SOS, "https://go.quatetec.com/ntiusos" }
        };
        /// <summary>
        /// Uninstall entries under the 32-bit registry view of 64-bit Windows, opened below
        /// HKEY_LOCAL_MACHINE by IsInstalled and OpenProductOrShowUrl.
        /// </summary>
        private static readonly Dictionary<QuatetecProduct, string> ProductKeys = new Dictionary<QuatetecProduct, string>
        {
            { QuatetecProduct.SPM, @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{217036D3-7408-49B5-9C1E-6D1CFDF39721}" },
            { QuatetecProduct.SOS, @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{896614ED-00BD-4E0C-99AB-01C76EE416D9}" }
        };
        private static readonly Dictionary<QuatetecProduct, string> ExeNames = new Dictionary<QuatetecProduct, string>
        {
            { QuatetecProduct.SPM, "PasswordManager.exe" },
            { QuatetecProduct.SOS, "OnlineShieldClient.exe" }
        };
        private static readonly Dictionary<QuatetecProduct, string> DisplayNames = new Dictionary<QuatetecProduct, string>
        {
            { QuatetecProduct.SPM, "Quatetec Password Manager" },
            { QuatetecProduct.SOS, "Quatetec Online Shield" }
        };

        public static string GetDisplayName(QuatetecProduct quatetecProduct)
        {
            if (DisplayNames.ContainsKey(quatetecProduct))
            {
                return DisplayNames[quatetecProduct];
            }

            return string.Empty;
        }

        private static string GetShopUrl(QuatetecProduct quatetecProduct)
        {
            if (ProductUrls.ContainsKey(quatetecProduct))
            {
                return ProductUrls[quatetecProduct];
            }
            else
            {
                return @"https://www.quatetec.com";
            }
        }

        private static string GetProductKey(QuatetecProduct quatetecProduct)
        {
            if (ProductKeys.ContainsKey(quatetecProduct))
            {
                return ProductKeys[quatetecProduct];
            }

            return string.Empty;
        }

        private static string GetExeName(QuatetecProduct quatetecProduct)
        {
            if (ExeNames.ContainsKey(quatetecProduct))
            {
                return ExeNames[quatetecProduct];
            }

            return string.Empty;
        }

        /// <summary>
        /// A product counts as installed only when its uninstall key opens and carries a non-empty
        /// InstallLocation string; a key without that value reads as not installed.
        /// </summary>
        public static bool IsInstalled(QuatetecProduct quatetecProduct)
        {
            using var oRegKey = Registry.LocalMachine.OpenSubKey(GetProductKey(quatetecProduct));
            if (oRegKey != null)
            {
                string sInstallLocation = (string)oRegKey.GetValue("InstallLocation");
                if (!string.IsNullOrEmpty(sInstallLocation))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the DWORD ovpnpid and reports true when it is non-zero. If that value is missing,
        /// the result is false without looking further. Only when reading or casting it throws does
        /// the method fall back to openvpnid, with the same non-zero rule, and a second failure
        /// also gives false.
        /// </summary>
        public static bool IsOnlineShieldActice()
        {
            using var oRegKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Quatetec\SOS");
            if (oRegKey != null)
            {
                try
                {
                    if (oRegKey.GetValue("ovpnpid") != null)
                    {
                        return ((int)oRegKey.GetValue("ovpnpid") != 0) ? true : false;
                    }
                }
                catch (System.Exception)
                {
                    try
                    {
                        if (oRegKey.GetValue("openvpnid") != null)
                        {
                            return ((int)oRegKey.GetValue("openvpnid") != 0) ? true : false;
                        }
                    }
                    catch (System.Exception)
                    {
                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same signature as EventArrivedEventHandler, so Invoke can be attached directly to
        /// EventArrived.
        /// </summary>
        public delegate void HandleWatchForOnlineShieldEvent(object sender, EventArrivedEventArgs e);

        private static ManagementEventWatcher _onlineShieldWatcher = null;
        /// <summary>
        /// Starts a watcher only when none exists; a call while one is running is ignored,
        /// including its handler. If building or starting the query throws, the field is reset to
        /// null so a later call can try again.
        /// </summary>
        public static void WatchForOnlineShield(HandleWatchForOnlineShieldEvent eventHandler)
        {
            if (_onlineShieldWatcher == null)
            {
                try
                {
                    _onlineShieldWatcher = new ManagementEventWatcher(
                    new WqlEventQuery(
                        @"SELECT * FROM RegistryKeyChangeEvent WHERE Hive = 'HKEY_LOCAL_MACHINE'AND KeyPath = 'SOFTWARE\\WOW6432Node\\Quatetec\\SOS'"));
                    if (_onlineShieldWatcher != null)
                    {
                        _onlineShieldWatcher.EventArrived += eventHandler.Invoke;
                        _onlineShieldWatcher.Start();
                    }
                }
                catch (System.Exception)
                {
                    _onlineShieldWatcher = null;
                }
            }
        }

        public static void StopWatchForOnlineShield()
        {
            if (_onlineShieldWatcher != null)
            {
                _onlineShieldWatcher.Stop();
                _onlineShieldWatcher.Dispose();
                _onlineShieldWatcher = null; // a later WatchForOnlineShield starts a new one
            }
        }

        /// <summary>
        /// An installed product is launched by passing InstallLocation joined with the exe name to
        /// explorer.exe. Otherwise the shop page opens, and GetShopUrl always yields a non-empty
        /// address because unknown products fall back to the general site.
        /// </summary>
        public static void OpenProductOrShowUrl(QuatetecProduct quatetecProduct)
        {
            if (IsInstalled(quatetecProduct))
            {
                string sExeName = GetExeName(quatetecProduct);
                if (!string.IsNullOrEmpty(sExeName))
                {
                    using var oRegKey = Registry.LocalMachine.OpenSubKey(GetProductKey(quatetecProduct));
                    if (oRegKey != null)
                    {
                        string sInstallLocation = (string)oRegKey.GetValue("InstallLocation");
                        System.Diagnostics.Process.Start("explorer.exe", Path.Combine(sInstallLocation, sExeName));
                    }
                }
            }
            else
            {
                string sShopUrl = GetShopUrl(quatetecProduct);
                if (!string.IsNullOrEmpty(sShopUrl))
                {
                    Globals.OpenUrl(sShopUrl);
                }
            }
        }
    }
}

/*
 * Builds a map of installed programs from the Windows Uninstall registry keys, keyed by
 * lower-cased install location with the display name as value. The scan runs only on the first
 * read of InstalledSoftware; later reads return the cached dictionary, so programs installed
 * afterwards do not appear.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace LorvoTia.Core
{
    public class SoftwareProducts
    {
        private static Dictionary<string, string> _internalInstalledSoftware;
        /// <summary>
        /// returns a dictionary with Key "Location" and Value "Name"
        /// </summary>
        public static Dictionary<string, string> InstalledSoftware
        {
            get
            {
                if (_internalInstalledSoftware == null)
                {
                    _internalInstalledSoftware = new Dictionary<string, string>();

                    RegistryKey localMachine = Registry.LocalMachine;
                    // On a 64-bit OS, the 32-bit view under WOW6432Node is scanned first and then
                    // the native key; a 32-bit OS has only the native key. A key that does not
                    // exist opens as null and is skipped below.
                    RegistryKey[] regKeys = {
                        localMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"),
                        localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall") };
                    if (!Environment.Is64BitOperatingSystem)
                        regKeys = new RegistryKey[] { localMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall") };

                    foreach (RegistryKey rk in regKeys)
                        if (rk != null)
                        {
                            foreach (string skName in rk.GetSubKeyNames())
                            {
                                using RegistryKey sk = rk.OpenSubKey(skName);

                                string location = (string)sk.GetValue("InstallLocation");
                                // If InstallLocation is missing, the UninstallString is used as
                                // the location, except for Windows Installer entries. A string
                                // such as "MsiExec.exe /X..." contains "msiexec" once lower-cased,
                                // so it is dropped.
                                if (string.IsNullOrEmpty(location))
                                {
                                    location = (string)sk.GetValue("UninstallString");
                                    if (!string.IsNullOrEmpty(location) && location.ToLower().Contains("msiexec"))
                                        location = "";
                                }
                                string name = (string)sk.GetValue("DisplayName");
                                // Entries that lack either a location or a display name are
                                // skipped.
                                if (!string.IsNullOrEmpty(location) && !string.IsNullOrEmpty(name))
                                {
                                    string loc = location.ToLower();
                                    // Because the keys are lower-cased, locations that differ only
                                    // in case collide, and the first one found keeps its name.
                                    if (!_internalInstalledSoftware.ContainsKey(loc))
                                        _internalInstalledSoftware.Add(loc, name);
                                }
                            }
                            rk.Dispose();
                        }
                }
                
                return _internalInstalledSoftware;
            }
        }
    }
}

/*
 * Scans five kinds of registry entries for leftovers and deletes the ones it found. Check clears
 * the shared FoundKeys list, runs one scanner per category through DoCategory, and stores each
 * category's count as a setting. Every scanner passes its candidates through CheckAndAddFoundKey,
 * which drops any whose lowercased name contains a blacklist entry. Solve then deletes the found
 * keys or values of active categories, adds names that fail to delete to the blacklist, lowers the
 * stored counts and saves the blacklist, so it needs an earlier Check on the same instance.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using RegistryCleaner.Interfaces;
using RegistryCleaner.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorvoTia.Core.Helpers;

namespace RegistryCleaner
{
    public class RegistryCleanerCore
    {
        /// <summary>
        /// Polled by every scanner and by Solve; returning true ends the current loop early.
        /// </summary>
        public delegate bool IsCancelDelegate();

        /// <summary>
        /// Receives a fraction from 0 to 1, e.g. 0.4 after two of the five categories in Check.
        /// </summary>
        public delegate void SetProgressDelegate(double progress);

        public enum eRegistryCleanerCategories
        {
            InvalidUninstalls,
            MissingSharedDll,
            EmptyFileExtensions,
            UnusedExplorerFileTypes,
            InvalidInprocServer32
        }

        /// <summary>
        /// Wraps one category for the detail view: name and description come from resources, while
        /// the count and active flag are app settings keyed by the enum name.
        /// </summary>
        public class RegistryCleanerCategory: IDetailCtrlItem
        {
            public readonly eRegistryCleanerCategories Type;

            public RegistryCleanerCategory(RegistryCleanerCore.eRegistryCleanerCategories type)
            {
                Type = type;
            }

            public string DisplayName
            {
                get
                {
                    // Looks up the enum name plus a suffix, e.g. MissingSharedDll gives the
                    // resource MissingSharedDllName.
                    return Properties.Resources.ResourceManager.GetString(this.Type.ToString()+"Name");
                }
            }

            public string Description
            {
                get
                {
                    return Properties.Resources.ResourceManager.GetString(this.Type.ToString() + "Description");
                }
            }

            public string LastCount
            {
                get
                {
                    // Stored as text and empty until a Check has run; an empty value makes Solve's
                    // TryParse fail, so Solve leaves the count as it is.
                    return AppSettings.GetSetting("RegistryCleaner.Result." + this.Type.ToString(), "");
                }

                set
                {
                    AppSettings.SetSetting("RegistryCleaner.Result." + this.Type.ToString(), value);
                }
            }

            public bool IsActive
            {
                get
                {
                    // Defaults to true when no setting exists, so a category is active until
                    // switched off.
                    return Boolean.Parse(AppSettings.GetSetting("RegistryCleaner.Active." + this.Type.ToString(), Boolean.TrueString));
                }

                set
                {
                    AppSettings.SetSetting("RegistryCleaner.Active." + this.Type.ToString(), value.ToString());
                }
            }
        }

        /// <summary>
        /// One entry to delete: an empty ValueName means the whole key, otherwise only that value
        /// inside KeyName.
        /// </summary>
        private class RegCleanerKey
        {
            public string KeyName;
            public string ValueName;
            /// <summary>
            /// Solve sets this once the entry is handled, even when the key no longer exists, and
            /// then drops all such entries.
            /// </summary>
            public bool Deleted = false;
            public eRegistryCleanerCategories Category;

            public RegCleanerKey(eRegistryCleanerCategories category, string keyName, string valueName="")
            {
                this.KeyName = keyName; 
                this.ValueName = valueName;
                this.Category = category;
            }
        }

        /// <summary>
        /// Loaded on first use by Blacklist and null until then, which SaveBlacklist checks.
        /// </summary>
        List<String> _Blacklist = null;

        internal static string BlacklistFile = Globals.AbsoluteResourcesDirectory + "RegistryCleanerBlacklist.json";

        public List<RegistryCleanerCategory> RegistryCleanerCategories = new List<RegistryCleanerCategory>();

        /// <summary>
        /// Result of the last Check; each scanner measures its own count as how much this list
        /// grew.
        /// </summary>
        private List<RegCleanerKey> FoundKeys = new List<RegCleanerKey>();

        public RegistryCleanerCore()
        {
            this.RegistryCleanerCategories.Add(new RegistryCleanerCategory(eRegistryCleanerCategories.EmptyFileExtensions));
            this.RegistryCleanerCategories.Add(new RegistryCleanerCategory(eRegistryCleanerCategories.MissingSharedDll));
            this.RegistryCleanerCategories.Add(new RegistryCleanerCategory(eRegistryCleanerCategories.InvalidUninstalls));
            this.RegistryCleanerCategories.Add(new RegistryCleanerCategory(eRegistryCleanerCategories.UnusedExplorerFileTypes));
            this.RegistryCleanerCategories.Add(new RegistryCleanerCategory(eRegistryCleanerCategories.InvalidInprocServer32));
        }

        ~RegistryCleanerCore()
        {
            this.SaveBlacklist();
        }

        public int Check(IsCancelDelegate isCancel, SetProgressDelegate setProgress)
        {
            // Starts from an empty list. Every category is scanned, even an inactive one; only
            // GetCurrentCount and Solve filter by IsActive.
            FoundKeys.Clear();
            int step = 0;
            foreach (var category in RegistryCleanerCategories)
            {
                step++;
                try
                {
                    // A scanner that stops on cancel returns 0, so LastCount becomes "0" while the
                    // keys it already added stay in FoundKeys.
                    category.LastCount = DoCategory(category.Type, isCancel).ToString();
                }
                catch (Exception ex)
                {
                    // A failing category keeps its previous LastCount plus any keys it added
                    // before the error, and the next category still runs.
                    Logger.Instance.Error("Error RegistryCleaner CHECK Category " + category.Type.ToString());
                    Logger.Instance.Exception(ex, "RegistryCleaner Check");
                }
                setProgress((double)step / RegistryCleanerCategories.Count);
            }

            return GetCurrentCount();
        }

        public int GetCurrentCount()
        {
            int result = 0;
            foreach (var category in RegistryCleanerCategories)
            {
                if (category.IsActive)
                {
                    // Example: 4 MissingSharedDll keys and 2 EmptyFileExtensions keys, with the
                    // latter inactive, give 4.
                    result += this.FoundKeys.Count(m => m.Category == category.Type);
                }
            }

            return result;
        }

        internal void SaveBlacklist()
        {
            if (this._Blacklist != null) // the field: a blacklist never loaded is not read now (the finalizer saves too)
            {
                File.WriteAllText(AppSettings.AppDataPath + "reg_blacklist.json", JsonConvert.SerializeObject(this.Blacklist));
            }
        }

        public int Solve(IsCancelDelegate isCancel, SetProgressDelegate setProgress)
        {
            Report report = Report.GetReport(Properties.Resources.SmartCheckName, Properties.Resources.SmartCheckDescription);

            foreach (var category in RegistryCleanerCategories)
            {
                if (!category.IsActive)
                {
                    // Entries of inactive categories are discarded before deleting, so they are
                    // not removed now and only come back with a later Check.
                    this.FoundKeys.RemoveAll(m => m.Category == category.Type);
                }
            }

            int step = 0;
            foreach (RegCleanerKey key in this.FoundKeys)
            {
                step++;
                try
                {
                    using RegistryKey regKey = RegHelper.OpenRegistryKeyByFullName(key.KeyName);
                    // A key that can no longer be opened counts as handled and is marked Deleted
                    // below.
                    if (regKey != null)
                    {
                        if (String.IsNullOrEmpty(key.ValueName))
                        {
                            // No value name means the whole key is deleted by its full name.
                            RegHelper.DeleteRegistryKeyByFullName(key.KeyName);
                            report.AddLine(Properties.Resources.SmartCheckBtnSolve + ": " + key.KeyName);
                        }
                        else
                        {
                            regKey.DeleteValue(key.ValueName);
                            report.AddLine(Properties.Resources.SmartCheckBtnSolve + ": " + key.KeyName + "\\" + key.ValueName);
                        }
                    }
                    key.Deleted = true;
                }
                catch (Exception ex)
                {
                    Logger.Instance.Exception(ex, "RegKey delete error");
                    // A failed deletion puts the lowercased key name on the blacklist, so later
                    // checks skip this key and any key whose name contains it. The entry stays in
                    // FoundKeys because Deleted is not set.
                    this.Blacklist.Add(key.KeyName.ToLower());
                }
                // Progress is per key, e.g. the third of twelve reports 0.25. The cancel check
                // comes after it, so the current key is always finished first.
                setProgress((double)step / this.FoundKeys.Count);

                if (isCancel()) break;
            }

            foreach (var category in RegistryCleanerCategories)
            { 
                int deleted = this.FoundKeys.Count(m => m.Category == category.Type && m.Deleted);
                // Example: LastCount "5" with 3 deleted becomes "2"; a value that does not parse
                // is left as is.
                if (int.TryParse(category.LastCount, out int lastCount)) category.LastCount = (lastCount - deleted).ToString();
            }
            // What remains are failures and keys skipped by a cancel; they make up the returned
            // count.
            this.FoundKeys.RemoveAll(m => m.Deleted);
            this.SaveBlacklist();

            return this.GetCurrentCount();
        }

        /// <summary>
        /// Maps a category to its scanner; each scanner returns how many entries it added to
        /// FoundKeys.
        /// </summary>
        private int DoCategory(eRegistryCleanerCategories category, IsCancelDelegate isCancel)
        {
            switch (category)
            {
                case eRegistryCleanerCategories.EmptyFileExtensions:
                    return DoEmptyFileExtensions(isCancel);
                case eRegistryCleanerCategories.InvalidInprocServer32:
                    return DoInvalidInprocServer(isCancel);
                case eRegistryCleanerCategories.InvalidUninstalls:
                    return DoInvalidUninstalls(isCancel);
                case eRegistryCleanerCategories.MissingSharedDll:
                    return DoMissingSharedDll(isCancel);
                case eRegistryCleanerCategories.UnusedExplorerFileTypes:
                    return DoUnusedExplorerFileTypes(isCancel);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Built on first use from the JSON file at BlacklistFile. Its entries are turned to
        /// backslashes and lowercase so they can match lowercased registry names. The list is then
        /// extended with the user file that SaveBlacklist writes, skipping entries already present.
        /// </summary>
        internal List<String> Blacklist
        {
            get
            {
                if (this._Blacklist == null)
                {
                    this._Blacklist = JsonConvert.DeserializeObject<List<String>>(File.ReadAllText(BlacklistFile));
                    for (int i = 0; i < this._Blacklist.Count; i ++)
                    {
                        this._Blacklist[i] = this._Blacklist[i].Replace("/", "\\").ToLower();
                    }
                    string fileName = AppSettings.AppDataPath + "reg_blacklist.json";
                    if (File.Exists(fileName))
                    {
                        List<string> user_blist = JsonConvert.DeserializeObject<List<String>>(File.ReadAllText(fileName));
                        if (user_blist != null)
                        {
                            this._Blacklist.AddRange(user_blist.Except(this._Blacklist));
                        }
                    }
                }
                return this._Blacklist;
            }
        }

        /// <summary>
        /// Matches by substring. For example, an entry foo excludes any key whose lowercased full
        /// name contains foo, such as one ending in \FooTool. A blacklisted candidate is neither
        /// stored nor counted.
        /// </summary>
        internal void CheckAndAddFoundKey(eRegistryCleanerCategories category, string keyName, string valueName = "")
        {
            foreach (var bl_string in this.Blacklist)
            {
                if (keyName.ToLower().Contains(bl_string))
                {
                    return;
                }
            }
            this.FoundKeys.Add(new RegCleanerKey(category, keyName, valueName));
        }

        /// <summary>
        /// Flags uninstall entries that have no UninstallString, or whose program file, as found by
        /// UninstallFileName, does not exist. Strings containing msiexec or a comma are not
        /// checked. On 64-bit Windows both the native and the WOW6432Node keys are scanned.
        /// </summary>
        public int DoInvalidUninstalls(IsCancelDelegate isCancel)
        {
            int count = this.FoundKeys.Count;

            RegistryKey HKLM = Registry.LocalMachine;
            RegistryKey[] key = new RegistryKey[]
                {
                    HKLM.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"),
                    HKLM.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall")
                };

            if (!Environment.Is64BitOperatingSystem)
            {
                key = new RegistryKey[]
                {
                    HKLM.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall")
                };
            }

            foreach (var regKey in key)
            {
                using (regKey)
                {
                    // If an uninstall key is missing, OpenSubKey gave null and this call throws;
                    // Check catches that for the whole category.
                    foreach (string subKey in regKey.GetSubKeyNames())
                    {
                        using RegistryKey uninstallKey = regKey.OpenSubKey(subKey);
                        string uninstallString = (string)uninstallKey.GetValue("UninstallString");
                        if (uninstallString == null)
                        {
                            this.CheckAndAddFoundKey(eRegistryCleanerCategories.InvalidUninstalls, uninstallKey.Name);
                        }
                        else if (!uninstallString.ToLower().Contains("msiexec") && !uninstallString.Contains(","))
                        {
                            string fileName = UninstallFileName(uninstallString);

                            // An empty file name, as for a command without quotes or .exe, is
                            // never flagged.
                            if (!String.IsNullOrEmpty(fileName) && !File.Exists(fileName))
                            {
                                Logger.Instance.Debug(fileName);
                                this.CheckAndAddFoundKey(eRegistryCleanerCategories.InvalidUninstalls, uninstallKey.Name);
                            }
                        }
                        if (isCancel())
                        {
                            return 0;
                        }
                    }
                }
            }

            return this.FoundKeys.Count - count;
        }

        /// <summary>
        /// the program an uninstall string starts: the quoted path, else all up to ".exe", else ""
        /// </summary>
        internal static string UninstallFileName(string uninstallString)
        {
            string fileName = "";
            int posStr = uninstallString.IndexOf("\"");
            int posStr2 = uninstallString.IndexOf("\"", posStr + 1);
            if (posStr2 > posStr && posStr >= 0)
            {
                fileName = uninstallString.Substring(posStr + 1, posStr2 - (posStr + 1));
            }
            else if (uninstallString.Contains(".exe"))
            {
                fileName = uninstallString.Substring(0, uninstallString.IndexOf(".exe") + 4);
            }
            return fileName;
        }

        /// <summary>
        /// Each value name under SharedDlls is a file path. A path that does not exist is recorded
        /// with its value name, so Solve deletes only that value and keeps the SharedDlls key.
        /// </summary>
        public int DoMissingSharedDll(IsCancelDelegate isCancel)
        {
            int count = this.FoundKeys.Count;

            RegistryKey HKLM = Registry.LocalMachine;
            RegistryKey[] key = new RegistryKey[]
                {
                    HKLM.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\SharedDlls"),
                    HKLM.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\SharedDlls")
                };

            if (!Environment.Is64BitOperatingSystem)
            {
                key = new RegistryKey[]
                {
                    HKLM.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\SharedDlls")
                };
            }

            foreach (var regKey in key)
            {
                using (regKey)
                {
                    foreach (string valueName in regKey.GetValueNames())
                    {
                        if (!File.Exists(valueName))
                        {
                            this.CheckAndAddFoundKey(eRegistryCleanerCategories.MissingSharedDll, regKey.Name, valueName);
                        }
                        if (isCancel())
                        {
                            return 0;
                        }
                    }
                }
            }

            return this.FoundKeys.Count - count;
        }

        /// <summary>
        /// Flags HKCR extension keys that have an empty default value, no subkeys and none of four
        /// listed value names, such as a bare .xyz key holding nothing. Cancel is polled only for
        /// extension keys.
        /// </summary>
        public int DoEmptyFileExtensions(IsCancelDelegate isCancel)
        {
            int count = this.FoundKeys.Count;

            RegistryKey classesRoot = Registry.ClassesRoot;

            foreach (string subKeyName in classesRoot.GetSubKeyNames())
            {
                if (subKeyName.StartsWith("."))
                {
                    using RegistryKey ext = classesRoot.OpenSubKey(subKeyName);
                    if (String.IsNullOrEmpty((string)ext.GetValue("")) && ext.GetSubKeyNames().Length == 0)
                    {
                        string[] valueNames = ext.GetValueNames();
                        if (!valueNames.Contains("Content Type") &&
                            !valueNames.Contains("PerceivedType") &&
                            !valueNames.Contains("NoOpen") &&
                            !valueNames.Contains("DontCompressInPackage"))
                        {
                            this.CheckAndAddFoundKey(eRegistryCleanerCategories.EmptyFileExtensions, ext.Name);
                        }
                    }
                    if (isCancel())
                    {
                        return 0;
                    }
                }
            }

            return this.FoundKeys.Count - count;
        }

        /// <summary>
        /// Flags per-user Explorer extension entries that show no sign of use. One qualifying child
        /// is enough to count the entry as used: OpenWithList with more than one value and a
        /// non-empty MRUList, UserChoice with a non-empty ProgId, or OpenWithProgids naming a
        /// ProgId that exists under HKCR.
        /// </summary>
        public int DoUnusedExplorerFileTypes(IsCancelDelegate isCancel)
        {
            int count = this.FoundKeys.Count;

            using RegistryKey fileExts = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts");

            foreach (string subKeyName in fileExts.GetSubKeyNames())
            {
                // Skips a key named just ".".
                if (subKeyName.StartsWith(".") && subKeyName.Length > 1)
                {
                    using RegistryKey ext = fileExts.OpenSubKey(subKeyName);
                    string[] childNames = ext.GetSubKeyNames();
                    bool found = false;
                    foreach (var childName in childNames)
                    {
                        using RegistryKey child = ext.OpenSubKey(childName);
                        if (childName.Equals("OpenWithList"))
                        {
                            // found is overwritten for each child, but the loop breaks on the
                            // first true, so the result is true if any child qualifies. For
                            // example, OpenWithList holding only MRUList has one value and does
                            // not qualify.
                            found = child.GetValueNames().Length > 1 && !String.IsNullOrEmpty((string)child.GetValue("MRUList"));
                        }
                        else if (childName.Equals("UserChoice"))
                        {
                            found = child.GetValueNames().Length != 0 && !String.IsNullOrEmpty((string)child.GetValue("ProgId"));
                        }
                        else if (childName.Equals("OpenWithProgids") && child.GetValueNames().Length != 0)
                        {
                            foreach (string objType in child.GetValueNames())
                            {
                                using (RegistryKey objKey = Registry.ClassesRoot.OpenSubKey(objType))
                                {
                                    found = objKey != null;
                                }
                                if (found)
                                {
                                    break;
                                }
                            }
                        }
                        if (found)
                        {
                            break;
                        }
                    }
                    if (!found)
                    {
                        this.CheckAndAddFoundKey(eRegistryCleanerCategories.UnusedExplorerFileTypes, ext.Name);
                    }
                    if (isCancel())
                    {
                        return 0;
                    }
                }
            }

            return this.FoundKeys.Count - count;
        }

        /// <summary>
        /// Flags CLSID entries whose InprocServer32 default, after expanding environment variables,
        /// is a rooted path with an extension to a missing file. For example, %SystemRoot%\x.dll
        /// becomes a full path, while a bare x.dll is not rooted and is skipped.
        /// </summary>
        public int DoInvalidInprocServer(IsCancelDelegate isCancel)
        {
            int count = this.FoundKeys.Count;

            using RegistryKey clsidRoot = Registry.ClassesRoot.OpenSubKey(@"CLSID");

            foreach (string subKeyName in clsidRoot.GetSubKeyNames())
            {
                using RegistryKey clsid = clsidRoot.OpenSubKey(subKeyName);
                if (clsid != null)
                {
                    using RegistryKey inproc = clsid.OpenSubKey(@"InprocServer32");
                    if (inproc != null)
                    {
                        string dll = (string)inproc.GetValue("");
                        if (!String.IsNullOrEmpty(dll))
                        {
                            // Errors from expanding or inspecting the path are ignored, so such an
                            // entry is not flagged.
                            try
                            {
                                dll = Environment.ExpandEnvironmentVariables(dll);

                                if (Path.HasExtension(dll) && Path.IsPathRooted(dll) && !File.Exists(dll))
                                {
                                    this.CheckAndAddFoundKey(eRegistryCleanerCategories.InvalidInprocServer32, clsid.Name);
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                }
                // Cancel is polled once per CLSID.
                if (isCancel())
                {
                    return 0;
                }
            }

            return FoundKeys.Count - count;
        }
    }
}
